/*
 * Base window for dialogs tied to a session. It subscribes to the session's disconnect event when
 * constructed, unsubscribes when the form closes, and on disconnect calls the overridable
 * disableForm hook. It also owns a hidden error strip and an ErrorProvider, which are filled
 * either directly or marshalled onto the UI thread through Invoke.
 */
using System;
using System.Windows.Forms;
using EvbeDex.RenleTec;
using EvbeDex.Interface;

namespace EvbeDex
{
    public class EditGridForm : Form
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(EditGridForm));
        public EditGridSession egSession;

        /// <summary>
        /// Protected internal so that subclasses can move the strip in their own layout code, which
        /// runs after this class has built it.
        /// </summary>
        protected internal Panel errorMsgPanel;
        private Label errorMsg;
        private PictureBox pictureBox1;
        private ErrorProvider errorNotifier;
        private System.ComponentModel.IContainer components;

        public EditGridForm()
        {
            InitializeComponent();
        }

        public EditGridForm(EditGridSession egSession)
        {
            logger.Debug("creating EditGridForm with session");
            InitializeComponent();
            this.egSession = egSession;
            // Removed again in onFormClosed; otherwise the session's event would keep referencing
            // this form and calling it after it closed.
            this.egSession.OnDisconnected += new EditGridSession.ConnectedHandler(this.onServerDisconnected);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.onFormClosed);
            logger.Debug("Created");

        }

        protected void onFormClosed(object sender, FormClosedEventArgs e)
        {
            logger.Debug("EditGrid Form Deteching delegates ...................");
            // A new delegate for the same target and method compares equal, so this removes the
            // handler added in the constructor.
            this.egSession.OnDisconnected -= new EditGridSession.ConnectedHandler(this.onServerDisconnected);

        }

        protected virtual void onServerDisconnected()
        {
            logger.Debug("== EditGrid form detected server Disconnection ==");
            disableForm();                       
        }

        /// <summary>
        /// Empty hook that subclasses override to lock their controls once the server is gone.
        /// </summary>
        protected virtual void disableForm() { }

        #region Private Methods
        #region ErrorMsg related function
        protected void clearErrorMsg()
        {
            errorNotifier.Clear();
            errorMsg.Text = "";
            errorMsgPanel.Visible = false;
        }

        /// <summary>
        /// Invoke blocks the caller until the lambda has run on the thread owning the form's
        /// handle, so worker threads can report errors through this.
        /// </summary>
        protected void InvokeShowErrorMsg(String msg)
        {
            Invoke(new EditGridMenu.UpdateUIDelegate(()=>
            {
                errorMsg.Text = msg;
                errorMsgPanel.Visible = true;
                return;
            }));

        }


        protected void InvokeShowErrorMsg(String msg, System.Windows.Forms.Control control)
        {
            Invoke(new EditGridMenu.UpdateUIDelegate(() =>
            {
                if (control != null)
                {
                    errorNotifier.SetError(control, msg);
                }
                errorMsg.Text = msg;
                errorMsgPanel.Visible = true;
                return;
            }));

        }

        /// <summary>
        /// Must be called on the UI thread; a null control skips the ErrorProvider icon but still
        /// shows the strip.
        /// </summary>
        protected void ShowErrorMsg(String msg, System.Windows.Forms.Control control)
        {
            if (control != null)
            {
                errorNotifier.SetError(control, msg);
            }
            errorMsg.Text = msg;
            errorMsgPanel.Visible = true;
        }
        #endregion

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditGridForm));
            this.errorMsgPanel = new System.Windows.Forms.Panel();
            this.errorMsg = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.errorNotifier = new System.Windows.Forms.ErrorProvider(this.components);
            this.errorMsgPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorNotifier)).BeginInit();
            this.SuspendLayout();
            // 
            // errorMsgPanel
            // 
            this.errorMsgPanel.Controls.Add(this.errorMsg);
            this.errorMsgPanel.Controls.Add(this.pictureBox1);
            this.errorMsgPanel.Location = new System.Drawing.Point(12, 225);
            this.errorMsgPanel.Name = "errorMsgPanel";
            this.errorMsgPanel.Size = new System.Drawing.Size(419, 22);
            this.errorMsgPanel.TabIndex = 29;
            this.errorMsgPanel.Visible = false;
            // 
            // errorMsg
            // 
            this.errorMsg.AutoSize = true;
            this.errorMsg.Location = new System.Drawing.Point(21, 5);
            this.errorMsg.Name = "errorMsg";
            this.errorMsg.Size = new System.Drawing.Size(32, 13);
            this.errorMsg.TabIndex = 27;
            this.errorMsg.Text = "Error ";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(1, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(17, 19);
            this.pictureBox1.TabIndex = 26;
            this.pictureBox1.TabStop = false;
            // 
            // errorNotifier
            // 
            this.errorNotifier.ContainerControl = this;
            // 
            // EditGridForm
            // 
            this.ClientSize = new System.Drawing.Size(451, 259);
            this.Controls.Add(this.errorMsgPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "EditGridForm";
            this.errorMsgPanel.ResumeLayout(false);
            this.errorMsgPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorNotifier)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}

/*
 * A fixed, centred dialog without a control box that shows an initializing message for the
 * mappings. The caller fills its public fields, and any attempt to close it first asks for
 * confirmation.
 */
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

using log4net;

using EvbeDex.RenleTec;
using EvbeDex.Utils;
using EvbeDex.Entity;
using EvbeDex.Control;

namespace EvbeDex
{
    /// <summary>
    /// Summary description for InitializingForm.
    /// </summary>
    public class InitializingForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label messageLabel;
        private System.Windows.Forms.ErrorProvider errorMsgBlock;
        /// <summary>
        /// Set by the caller. The form itself never reads workbookConfig or wb after construction.
        /// </summary>
        public WorkbookConfig workbookConfig;
        public Excel.Workbook wb;

        private System.ComponentModel.IContainer components;
        #region "constructor"

        /// <summary>
        /// The workbook is stored before InitializeComponent creates the label and error provider.
        /// </summary>
        public InitializingForm(Excel.Workbook workbook)
        {
            this.wb = workbook;
            InitializeComponent();
        }

        #endregion
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.messageLabel = new System.Windows.Forms.Label();
            this.errorMsgBlock = new System.Windows.Forms.ErrorProvider();
            ((System.ComponentModel.ISupportInitialize)(this.errorMsgBlock)).BeginInit();
            this.SuspendLayout();
            // 
            // messageLabel
            // 
            this.messageLabel.Location = new System.Drawing.Point(43, 35);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new System.Drawing.Size(315, 42);
            this.messageLabel.TabIndex = 0;
            this.messageLabel.Text = "Initializing the mappings....";
            // 
            // errorMsgBlock
            // 
            this.errorMsgBlock.ContainerControl = this;
            // 
            // InitializingForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 17);
            this.CausesValidation = false;
            this.ClientSize = new System.Drawing.Size(411, 107);
            this.ControlBox = false;
            this.Controls.Add(this.messageLabel);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "InitializingForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Initializing";
            ((System.ComponentModel.ISupportInitialize)(this.errorMsgBlock)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
        #region"Handler"
        /// <summary>
        /// OK lets the form close and blanks the message, while Cancel keeps it open. As the prompt
        /// says, closing does not remove the add-in.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (MessageBox.Show("Do you want to close/cancel this form? " + "Closing the form will not remove the EditGridExcel Addin from your spreadsheet.", "Exit", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
            {
                e.Cancel = true;
                return;
            }
            else
            {
                e.Cancel = false;
                this.messageLabel.Text = "";
                return;
            }
        }
        #endregion
    }
}

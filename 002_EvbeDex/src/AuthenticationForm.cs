/*
 * Collects a user name, password and remember-password flag in a small dialog, and reports them
 * through caller-set delegates rather than a DialogResult. The OK button, or Enter in a field,
 * runs submit, which passes the three values to OnOK and hides the form only if OnOK returns true.
 * The Cancel button, or Escape, runs cancel, which invokes OnCancel and hides the form. Closing
 * the window from its frame also raises OnCancel, unless a submit was accepted first; isFinished
 * tracks this. Callers set OnOK and OnCancel, and may prefill the fields with fillData, before
 * showing the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EvbeDex
{
    public class AuthenticationForm : Form
    {
        public delegate void CancelHandler();
        /// <summary>
        /// The bool the OK handler returns decides the outcome: true accepts the input and hides
        /// the form, and false keeps it open so the user can correct the values and retry.
        /// </summary>
        public delegate bool OKHandler(string username, string password, bool rememberPassword);
        /// <summary>
        /// Registering to OnOK event handler in order to handle ok button clicking
        /// </summary>
        public OKHandler OnOK;

        /// <summary>
        /// Registering to OnCancel event handler in order to handle cancel button clicking
        /// </summary>
        public CancelHandler OnCancel;

        /// <summary>
        ///  Flag indicating that user successfully finished providing authentication data
        /// </summary>
        private bool isFinished = false;

        private IContainer components;
        private Button okButton;
        private Button cancelButton;

        private TextBox usernameTextBox;
        private TextBox passwordTextBox;

        private Label usernameLabel;
        private Label passwordLabel;
        private CheckBox rememberPasswordCheckBox;
        private FlowLayoutPanel flowLayoutPanel1;
        private Panel panel1;
        private Label descriptionLabel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AuthenticationForm));
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.usernameTextBox = new System.Windows.Forms.TextBox();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.usernameLabel = new System.Windows.Forms.Label();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.rememberPasswordCheckBox = new System.Windows.Forms.CheckBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.flowLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(116, 97);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 3;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(197, 97);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 4;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // usernameTextBox
            // 
            this.usernameTextBox.Location = new System.Drawing.Point(104, 13);
            this.usernameTextBox.Name = "usernameTextBox";
            this.usernameTextBox.Size = new System.Drawing.Size(168, 20);
            this.usernameTextBox.TabIndex = 0;
            // 
            // passwordTextBox
            // 
            this.passwordTextBox.Location = new System.Drawing.Point(104, 39);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.Size = new System.Drawing.Size(168, 20);
            this.passwordTextBox.TabIndex = 1;
            this.passwordTextBox.UseSystemPasswordChar = true;
            // 
            // usernameLabel
            // 
            this.usernameLabel.AutoSize = true;
            this.usernameLabel.Location = new System.Drawing.Point(13, 15);
            this.usernameLabel.Name = "usernameLabel";
            this.usernameLabel.Size = new System.Drawing.Size(61, 13);
            this.usernameLabel.TabIndex = 4;
            this.usernameLabel.Text = "User name:";
            // 
            // passwordLabel
            // 
            this.passwordLabel.AutoSize = true;
            this.passwordLabel.Location = new System.Drawing.Point(13, 42);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new System.Drawing.Size(56, 13);
            this.passwordLabel.TabIndex = 5;
            this.passwordLabel.Text = "Password:";
            // 
            // rememberPasswordCheckBox
            // 
            this.rememberPasswordCheckBox.AutoSize = true;
            this.rememberPasswordCheckBox.Location = new System.Drawing.Point(104, 74);
            this.rememberPasswordCheckBox.Name = "rememberPasswordCheckBox";
            this.rememberPasswordCheckBox.Size = new System.Drawing.Size(141, 17);
            this.rememberPasswordCheckBox.TabIndex = 2;
            this.rememberPasswordCheckBox.Text = "Remember my password";
            this.rememberPasswordCheckBox.UseVisualStyleBackColor = true;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.Controls.Add(this.descriptionLabel);
            this.flowLayoutPanel1.Controls.Add(this.panel1);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(296, 178);
            this.flowLayoutPanel1.TabIndex = 8;
            this.flowLayoutPanel1.Paint += new System.Windows.Forms.PaintEventHandler(this.flowLayoutPanel1_Paint);
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.AutoSize = true;
            this.descriptionLabel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.descriptionLabel.Location = new System.Drawing.Point(3, 0);
            this.descriptionLabel.MaximumSize = new System.Drawing.Size(290, 0);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Padding = new System.Windows.Forms.Padding(10, 10, 10, 0);
            this.descriptionLabel.Size = new System.Drawing.Size(287, 36);
            this.descriptionLabel.TabIndex = 9;
            this.descriptionLabel.Text = "The resource you are accessing require authentication.\r\nPlease input username an" +
                "d password.\r\n";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.passwordTextBox);
            this.panel1.Controls.Add(this.okButton);
            this.panel1.Controls.Add(this.rememberPasswordCheckBox);
            this.panel1.Controls.Add(this.cancelButton);
            this.panel1.Controls.Add(this.passwordLabel);
            this.panel1.Controls.Add(this.usernameTextBox);
            this.panel1.Controls.Add(this.usernameLabel);
            this.panel1.Location = new System.Drawing.Point(3, 39);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(0, 20, 0, 0);
            this.panel1.Size = new System.Drawing.Size(287, 136);
            this.panel1.TabIndex = 0;
            // 
            // AuthenticationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(296, 178);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "AuthenticationForm";
            this.ShowInTaskbar = false;
            this.Text = "Authentication";
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public AuthenticationForm()
        {
            InitializeComponent();
            // Only these three controls send Enter and Escape through keypressed. The form sets no
            // AcceptButton or CancelButton, so pressing those keys while a button has focus does
            // not submit or cancel.
            usernameTextBox.KeyPress += new KeyPressEventHandler(keypressed);
            passwordTextBox.KeyPress += new KeyPressEventHandler(keypressed);
            rememberPasswordCheckBox.KeyPress += new KeyPressEventHandler(keypressed);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(form_Closing);
            
        }

        /// <summary>
        /// Replaces the default title and description after the normal setup. The description label
        /// wraps at 290 pixels wide, and the label, panel and form all auto-size, so a longer text
        /// makes the form taller.
        /// </summary>
        public AuthenticationForm(string title, string description)
            : this()
        {
            this.Text = title;
            this.descriptionLabel.Text = description;
        }

        /// <summary>
        /// This method fill out the data on a new created AuthenticationForm instance, with the supplied data.
        /// Don't forget to show the form in order to open the saved data 
        /// </summary>
        /// <param name="login">Username for authentication</param>
        /// <param name="password">Password for authentication</param>
        /// <param name="rememberPassword">Remember password state</param>
        public void fillData(string login, string password, bool rememberPassword)
        {
            // Only sets the controls. Nothing reaches OnOK until the user submits, and the user
            // can still edit these values first.
            this.usernameTextBox.Text = login;
            this.passwordTextBox.Text = password;
            this.rememberPasswordCheckBox.Checked = rememberPassword;
        }

        private void keypressed(object o, KeyPressEventArgs e)
        {
            //Enter submits the form, Escape cancels it
            if (e.KeyChar == 13)
            {
                // Marking the key as handled stops the focused control from also acting on Enter
                // or Escape.
                e.Handled = true;
                submit();
            }
            else if(e.KeyChar == 27)
            {
                e.Handled = true;
                cancel();
            }
        }

        /// <summary>
        /// This method will be called on a form closing event.
        /// In this case when user presses cross icon to close the window, the OnCancel method will be called.
        /// </summary>
        private void form_Closing(object sender, FormClosingEventArgs e)
        {
            // Only an accepted submit sets isFinished. So closing the window without submitting,
            // or after OnOK returned false, counts as a cancel.
            if (!isFinished)
            {
                if (OnCancel != null)
                {
                    OnCancel();
                }
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            cancel();
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            submit();
        }

        private void submit()
        {
            // Defaults to false, so with no OnOK handler attached, pressing OK leaves the form
            // open and does nothing.
            bool hide = false;
            if (OnOK != null)
            {
                hide = OnOK(usernameTextBox.Text, passwordTextBox.Text, rememberPasswordCheckBox.Checked);
            }
            if (hide)
            {
                isFinished = true;
                // Hiding keeps the instance alive, so the caller can show it again or read it
                // later. No FormClosing is raised here.
                this.Hide();
            }
        }

        private void cancel()
        {
            if (OnCancel != null)
            {
                OnCancel();
            }
            // Hides the form whether or not a handler is attached, and leaves isFinished false.
            this.Hide();
        }

        private void flowLayoutPanel1_Paint(object sender, PaintEventArgs e)
        {

        }
    }
}

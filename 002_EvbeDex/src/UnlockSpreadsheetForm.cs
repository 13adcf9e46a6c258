/*
 * Asks for a spreadsheet's password and, on OK, passes it to the add-in's shared session to unlock
 * the spreadsheet; unlocked stays false if the form is cancelled or closed without a correct
 * password.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RenleTec.API.Client;
using EvbeDex.RenleTec;

namespace EvbeDex
{
    /// <summary>
    /// Asks for the password of a protected spreadsheet; unlocked tells whether the session
    /// unlocked it.
    /// </summary>
    public class UnlockSpreadsheetForm : Form
    {
        public bool unlocked = false;

        private Label messageLabel;
        private TextBox passwordTextBox;
        private Button okButton;
        private Button cancelButton;
        private Spreadsheet spreadsheet;

        public UnlockSpreadsheetForm(Spreadsheet spreadsheet)
        {
            this.spreadsheet = spreadsheet;
            // The label exists only after InitializeComponent, so its text is set afterwards.
            InitializeComponent();
            this.messageLabel.Text = "The spreadsheet " + spreadsheet.ResourcePath + " is protected. Please input its password:";
        }

        private void InitializeComponent()
        {
            this.messageLabel = new Label();
            this.passwordTextBox = new TextBox();
            this.okButton = new Button();
            this.cancelButton = new Button();

            this.messageLabel.Location = new Point(12, 14);
            this.messageLabel.Size = new Size(300, 32);

            this.passwordTextBox.Location = new Point(12, 50);
            this.passwordTextBox.Size = new Size(300, 20);
            this.passwordTextBox.UseSystemPasswordChar = true;

            this.okButton.Location = new Point(156, 80);
            this.okButton.Size = new Size(75, 23);
            this.okButton.Text = "OK";
            this.okButton.Click += new EventHandler(this.okButton_Click);

            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(237, 80);
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.Text = "Cancel";

            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(324, 115);
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.passwordTextBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Unlock Spreadsheet";
        }

        /// <summary>
        /// A wrong password keeps the form open for another try.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            // Only the exact success code counts; any other result from the session is reported as
            // a wrong password.
            if (EditGridExcelAddin.Session.UnlockWorkbook(spreadsheet, passwordTextBox.Text).Equals(EditGridSession.OPERATION_SUCCESS))
            {
                unlocked = true;
                // Close runs only after unlocked is set, so anything that reads the field once the
                // form has closed sees true.
                Close();
            }
            else
            {
                MessageBox.Show("The password is incorrect, please try again.", "Unlock Spreadsheet");
            }
        }
    }
}

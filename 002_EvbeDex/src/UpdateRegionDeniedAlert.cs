/*
 * Shows a one-button notice naming the mapping and, however the form is closed, has the entry
 * write the stored sub-commands back into the target range.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json;
using EvbeDex.Entity;
using Excel = Microsoft.Office.Interop.Excel;

namespace EvbeDex
{
    /// <summary>
    /// Tells that a mapping's spreadsheet is read-only; when it closes, the changed cells get
    /// back the spreadsheet's content.
    /// </summary>
    public class UpdateRegionDeniedAlert : Form
    {
        private Label messageLabel;
        private Button okButton;
        private ConfigEntry entry;
        private Excel.Range target;
        private JavaScriptArray subCommands;

        public UpdateRegionDeniedAlert(ConfigEntry entry, Excel.Range target, JavaScriptArray subCommands)
        {
            this.entry = entry;
            this.target = target;
            this.subCommands = subCommands;
            InitializeComponent();
            // The label exists only after InitializeComponent, so its text is set afterwards.
            this.messageLabel.Text = "You have read-only access to the EditGrid spreadsheet of mapping (" + entry.Name
                + "). Your changes cannot be saved, and the cells will be restored.";
        }

        private void InitializeComponent()
        {
            this.messageLabel = new Label();
            this.okButton = new Button();

            this.messageLabel.Location = new Point(12, 14);
            this.messageLabel.Size = new Size(340, 48);

            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(277, 70);
            this.okButton.Size = new Size(75, 23);
            this.okButton.Text = "OK";

            this.AcceptButton = this.okButton;
            this.ClientSize = new Size(364, 105);
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Update Denied";
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // This runs after the base handlers and on every close, so the cells are restored
            // whether OK, Enter or the window's close box ended the dialog.
            entry.WriteToRegion(target, subCommands);
        }
    }
}

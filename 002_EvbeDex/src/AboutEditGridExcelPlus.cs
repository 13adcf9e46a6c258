/*
 * A fixed-size About dialog; the constructor builds the controls first, so the version label
 * exists before it gets "Version " plus the given string, and OK or Enter closes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EvbeDex
{
    /// <summary>
    /// Shows the name and version of the add-in.
    /// </summary>
    public class AboutEditGridExcelPlus : Form
    {
        private Label titleLabel;
        private Label versionLabel;
        private Button okButton;

        public AboutEditGridExcelPlus(string version)
        {
            InitializeComponent();
            this.versionLabel.Text = "Version " + version;
        }

        private void InitializeComponent()
        {
            this.titleLabel = new Label();
            this.versionLabel = new Label();
            this.okButton = new Button();

            this.titleLabel.AutoSize = true;
            this.titleLabel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold);
            this.titleLabel.Location = new Point(20, 20);
            this.titleLabel.Text = "EditGrid Excel Plus";

            this.versionLabel.AutoSize = true;
            this.versionLabel.Location = new Point(22, 52);

            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(180, 80);
            this.okButton.Size = new Size(75, 23);
            this.okButton.Text = "OK";

            this.AcceptButton = this.okButton;
            this.ClientSize = new Size(270, 115);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "About EditGrid Excel Plus";
        }
    }
}

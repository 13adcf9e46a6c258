/*
 * Notice that a newer version exists. The Download button opens the download URL and closes the
 * form, and the link opens the information page. When an upgrade is forced, the Later button is
 * removed. Failures to open either address are shown in a message box rather than thrown.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using EvbeDex.RenleTec;

namespace EvbeDex
{
    /// <summary>
    /// Announces a newer version of the add-in, with links to its information page and its
    /// download.
    /// </summary>
    public class DownloadNewerVersionForm : Form
    {
        private Label messageLabel;
        private LinkLabel infoLink;
        private Button downloadButton;
        private Button laterButton;
        private URLInfo downloadURL;
        private string infoSite;

        public DownloadNewerVersionForm(string latestVersion, bool forceUpgrade, URLInfo downloadURL, string infoSite)
        {
            this.downloadURL = downloadURL;
            this.infoSite = infoSite;
            InitializeComponent();
            this.messageLabel.Text = "A newer version (" + latestVersion.Trim() + ") of EditGrid Excel Plus is available."
                + (forceUpgrade ? " This version must be upgraded." : "");
            if (forceUpgrade)
            {
                // A required upgrade can't be put off.
                this.Controls.Remove(this.laterButton);
                // Without this, Escape would still trigger the removed Later button and close the
                // form.
                this.CancelButton = null;
            }
        }

        private void InitializeComponent()
        {
            this.messageLabel = new Label();
            this.infoLink = new LinkLabel();
            this.downloadButton = new Button();
            this.laterButton = new Button();

            this.messageLabel.Location = new Point(12, 14);
            this.messageLabel.Size = new Size(340, 36);

            this.infoLink.AutoSize = true;
            this.infoLink.Location = new Point(12, 54);
            this.infoLink.Text = "What's new";
            this.infoLink.LinkClicked += new LinkLabelLinkClickedEventHandler(this.infoLink_LinkClicked);

            this.downloadButton.Location = new Point(196, 80);
            this.downloadButton.Size = new Size(75, 23);
            this.downloadButton.Text = "Download";
            this.downloadButton.Click += new EventHandler(this.downloadButton_Click);

            this.laterButton.DialogResult = DialogResult.Cancel;
            this.laterButton.Location = new Point(277, 80);
            this.laterButton.Size = new Size(75, 23);
            this.laterButton.Text = "Later";

            this.CancelButton = this.laterButton;
            this.ClientSize = new Size(364, 115);
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.infoLink);
            this.Controls.Add(this.downloadButton);
            this.Controls.Add(this.laterButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "New Version of EditGrid Excel Plus";
        }

        private void infoLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            open(infoSite);
        }

        private void downloadButton_Click(object sender, EventArgs e)
        {
            // The form closes even if opening fails, since open only reports the error.
            open(downloadURL.URL);
            Close();
        }

        /// <summary>
        /// Process.Start hands the URL to the system's default handler; any exception becomes a
        /// message box, so callers go on regardless.
        /// </summary>
        private void open(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Cannot open " + url + "\n\nError: " + ex.Message);
            }
        }
    }
}

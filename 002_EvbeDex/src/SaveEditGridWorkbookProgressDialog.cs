/*
 * Lays out a fixed-border progress window with no control box, in which the check and error icons
 * sit hidden at the loading icon's position so that whichever is shown takes its place.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EvbeDex
{
    /// <summary>
    /// Progress of saving a workbook to EditGrid; SaveEditGridWorkbookController drives the
    /// public controls through Invoke and enables the OK button when it is done.
    /// </summary>
    public class SaveEditGridWorkbookProgressDialog : Form
    {
        public Label StatusMsg;
        public Label spreadsheetPermalink;
        public PictureBox checkIcon;
        public PictureBox errorImg;
        public PictureBox loadingImage;
        public Button okButton;

        public SaveEditGridWorkbookProgressDialog()
        {
            InitializeComponent();
            // The controller may Invoke before ShowDialog has made the handle.
            CreateHandle();
        }

        private void InitializeComponent()
        {
            this.StatusMsg = new Label();
            this.spreadsheetPermalink = new Label();
            this.checkIcon = new PictureBox();
            this.errorImg = new PictureBox();
            this.loadingImage = new PictureBox();
            this.okButton = new Button();

            this.loadingImage.Location = new Point(12, 14);
            this.loadingImage.Size = new Size(16, 16);
            this.checkIcon.Location = new Point(12, 14);
            this.checkIcon.Size = new Size(16, 16);
            this.checkIcon.Visible = false;
            this.errorImg.Location = new Point(12, 14);
            this.errorImg.Size = new Size(16, 16);
            this.errorImg.Visible = false;

            this.StatusMsg.Location = new Point(36, 14);
            this.StatusMsg.Size = new Size(330, 44);
            this.StatusMsg.Text = "Saving workbook to EditGrid ....";

            this.spreadsheetPermalink.Location = new Point(36, 62);
            this.spreadsheetPermalink.Size = new Size(330, 18);

            this.okButton.Enabled = false;
            this.okButton.Location = new Point(291, 88);
            this.okButton.Size = new Size(75, 23);
            this.okButton.Text = "Please wait";
            this.okButton.Click += new EventHandler(this.okButton_Click);

            this.ControlBox = false;
            this.Controls.Add(this.loadingImage);
            this.Controls.Add(this.checkIcon);
            this.Controls.Add(this.errorImg);
            this.Controls.Add(this.StatusMsg);
            this.Controls.Add(this.spreadsheetPermalink);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Save EditGrid Workbook";
            // Last: mono sizes the window for the client area from the border and caption set so far.
            this.ClientSize = new Size(380, 122);
        }

        /// <summary>
        /// The button starts disabled, and the window has no control box, so it can only be closed
        /// this way once it has been enabled.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}

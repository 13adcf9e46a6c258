/*
 * Loads the help page if the path from GetHelpContentFile exists as a file; otherwise that path is
 * shown as an online address. The link opens the same path, file or URL, with the system's default
 * handler.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace EvbeDex
{
    /// <summary>
    /// Shows the help page of the install folder as plain text, which needs no browser control;
    /// without the page it names the documentation URL. The link opens either in the browser.
    /// </summary>
    public class HelpDialog : Form
    {
        private TextBox contentTextBox;
        private LinkLabel openLink;
        private string helpContent;

        public HelpDialog()
        {
            InitializeComponent();
            helpContent = EditGridExcelAddin.GetHelpContentFile();
            if (File.Exists(helpContent))
            {
                // Singleline lets ".*?" cross newlines, so a multi-line head block goes whole; the
                // lazy match stops at the first closing tag, and every other tag is dropped.
                string text = Regex.Replace(File.ReadAllText(helpContent), "<head>.*?</head>|<[^>]+>", "", RegexOptions.Singleline);
                // Entities are decoded after tags are gone; whitespace around each newline
                // collapses to one CRLF, the break a multiline TextBox shows.
                contentTextBox.Text = Regex.Replace(WebUtility.HtmlDecode(text).Trim(), @"\s*\n\s*", "\r\n");
            }
            else
            {
                contentTextBox.Text = "The documentation is online at " + helpContent;
            }
        }

        private void InitializeComponent()
        {
            this.contentTextBox = new TextBox();
            this.openLink = new LinkLabel();

            this.contentTextBox.Location = new Point(12, 12);
            this.contentTextBox.Multiline = true;
            this.contentTextBox.ReadOnly = true;
            this.contentTextBox.ScrollBars = ScrollBars.Vertical;
            this.contentTextBox.Size = new Size(460, 300);
            this.contentTextBox.TabStop = false;

            this.openLink.AutoSize = true;
            this.openLink.Location = new Point(12, 322);
            this.openLink.Text = "Open in web browser";
            this.openLink.LinkClicked += new LinkLabelLinkClickedEventHandler(this.openLink_LinkClicked);

            this.ClientSize = new Size(484, 345);
            this.Controls.Add(this.contentTextBox);
            this.Controls.Add(this.openLink);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "EditGrid Excel Plus Help";
        }

        private void openLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start(helpContent);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Cannot open " + helpContent + "\n\nError: " + ex.Message);
            }
        }
    }
}

/*
 * Dialog that asks for a username, plus an organisation for organisation users, and checks on a
 * pool thread that the account exists before accepting it. submit validates the inputs and locks
 * the controls. On success it stores organisationName, workspaceName and resourcesPath, clears
 * ignoreInput and calls onSubmitCompleted, then resets the inputs and hides with DialogResult OK.
 * Cancelling hides the form with DialogResult Cancel instead. The form hides rather than closes,
 * so one instance can be shown again and its public fields read after it returns.
 */
namespace EvbeDex {
    using EvbeDex.Interface;
    using log4net;
    using Microsoft.Office.Core;
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class OpenPublicWorkspaceForm : Form {
        private IContainer components;
        protected readonly ILog logger = LogManager.GetLogger(typeof(OpenPublicWorkspaceForm));
        /// <summary>
        /// Starts true and is set false only after a lookup succeeds, just before onSubmitCompleted
        /// runs.
        /// </summary>
        public bool ignoreInput = true;
        private Panel panel1;
        private TextBox username;
        private Label username_label;
        private TextBox organisation;
        private Label organisation_label;
        internal ComboBox classificationComboBox;
        private Label classification_label;
        private Label descriptionLabel;
        private Button cancelButton;
        private ErrorProvider errorMsg;
        public Button openButton;
        /// <summary>
        /// Set to "user" in personal mode, otherwise to the typed organisation. It is set once the
        /// input passes validation, even if the lookup then fails.
        /// </summary>
        public string organisationName;
        private PictureBox loadingImage;
        /// <summary>
        /// Holds organisationName/workspaceName, for example "team/alpha", or "user/alpha" for a
        /// personal user; it is set only when the user exists.
        /// </summary>
        public string resourcesPath;
        public string workspaceName;
        /// <summary>
        /// Called on the pool thread before the form is hidden, so a handler that touches controls
        /// has to marshal to the UI thread itself.
        /// </summary>
        public OnSubmitCompletedHandler onSubmitCompleted;

        /// <summary>
        /// Index 0 of the classification list is personal users, who need no organisation, so the
        /// organisation box starts disabled. Enter and Esc in any of the three inputs submit or
        /// cancel the form.
        /// </summary>
        public OpenPublicWorkspaceForm() {
            this.InitializeComponent();
            this.classificationComboBox.DataSource = new ArrayList {
                "Personal Users",
                "Organisation Users"
            };
            this.classificationComboBox.SelectedIndex = 0;
            classificationComboBox.KeyPress += new KeyPressEventHandler(keypressed);
            organisation.KeyPress += new KeyPressEventHandler(keypressed);
            username.KeyPress += new KeyPressEventHandler(keypressed);
            this.organisation.Enabled = false;
        }

        private void cancelButton_Click(object sender, EventArgs e) {
           cancel();
        }

        private void classificationComboBox_SelectedIndexChanged(object sender, EventArgs e) {
                if (classificationComboBox.SelectedIndex.Equals(0)) {
                    this.organisation.Enabled = false;
                } else {
                    this.organisation.Enabled = true;
                }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(OpenPublicWorkspaceForm));
            this.panel1 = new Panel();
            this.username = new TextBox();
            this.username_label = new Label();
            this.organisation = new TextBox();
            this.organisation_label = new Label();
            this.classificationComboBox = new ComboBox();
            this.classification_label = new Label();
            this.descriptionLabel = new Label();
            this.openButton = new Button();
            this.cancelButton = new Button();
            this.errorMsg = new ErrorProvider(this.components);
            this.loadingImage = new PictureBox();
            this.panel1.SuspendLayout();
            ((ISupportInitialize)this.errorMsg).BeginInit();
            ((ISupportInitialize)this.loadingImage).BeginInit();
            this.SuspendLayout();
            this.panel1.Controls.Add(this.username);
            this.panel1.Controls.Add(this.username_label);
            this.panel1.Controls.Add(this.organisation);
            this.panel1.Controls.Add(this.organisation_label);
            this.panel1.Controls.Add(this.classificationComboBox);
            this.panel1.Controls.Add(this.classification_label);
            this.panel1.Location = new Point(14, 34);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(354, 131);
            this.panel1.TabIndex = 12;
            this.username.Location = new Point(98, 90);
            this.username.Name = "username";
            this.username.Size = new Size(229, 20);
            this.username.TabIndex = 3;
            this.username_label.AutoSize = true;
            this.username_label.Location = new Point(4, 93);
            this.username_label.Name = "username_label";
            this.username_label.Size = new Size(55, 13);
            this.username_label.TabIndex = 4;
            this.username_label.Text = "Username";
            this.organisation.Enabled = false;
            this.organisation.Location = new Point(98, 52);
            this.organisation.Name = "organisation";
            this.organisation.Size = new Size(229, 20);
            this.organisation.TabIndex = 2;
            this.organisation_label.AutoSize = true;
            this.organisation_label.Location = new Point(4, 56);
            this.organisation_label.Name = "organisation_label";
            this.organisation_label.Size = new Size(66, 13);
            this.organisation_label.TabIndex = 2;
            this.organisation_label.Text = "Organisation";
            this.classificationComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.classificationComboBox.FormattingEnabled = true;
            this.classificationComboBox.Location = new Point(98, 15);
            this.classificationComboBox.Name = "classificationComboBox";
            this.classificationComboBox.Size = new Size(230, 21);
            this.classificationComboBox.TabIndex = 1;
            this.classificationComboBox.SelectedIndexChanged += new EventHandler(this.classificationComboBox_SelectedIndexChanged);
            this.classification_label.AutoSize = true;
            this.classification_label.Location = new Point(4, 19);
            this.classification_label.Name = "classification_label";
            this.classification_label.Size = new Size(68, 13);
            this.classification_label.TabIndex = 0;
            this.classification_label.Text = "Classification";
            this.descriptionLabel.AutoSize = true;
            this.descriptionLabel.FlatStyle = FlatStyle.Flat;
            this.descriptionLabel.Location = new Point(5, -1);
            this.descriptionLabel.MaximumSize = new Size(350, 0);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Padding = new Padding(10, 10, 10, 0);
            this.descriptionLabel.Size = new Size(319, 23);
            this.descriptionLabel.TabIndex = 13;
            this.descriptionLabel.Text = "Please input the following to find a user's public spreadsheets";
            this.openButton.Location = new Point(181, 169);
            this.openButton.Name = "openButton";
            this.openButton.Size = new Size(77, 23);
            this.openButton.TabIndex = 14;
            this.openButton.Text = "Open";
            this.openButton.UseVisualStyleBackColor = true;
            this.openButton.Click += new EventHandler(this.openButton_Click);
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(264, 169);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(77, 23);
            this.cancelButton.TabIndex = 15;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            this.errorMsg.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            this.errorMsg.ContainerControl = this;
            this.loadingImage.Image = (Image)resources.GetObject("loadingImage.Image");
            this.loadingImage.Location = new Point(155, 171);
            this.loadingImage.Name = "loadingImage";
            this.loadingImage.Size = new Size(20, 21);
            this.loadingImage.TabIndex = 20;
            this.loadingImage.TabStop = false;
            this.loadingImage.Visible = false;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            base.ClientSize = new Size(380, 203);
            base.Controls.Add(this.loadingImage);
            base.Controls.Add(this.cancelButton);
            base.Controls.Add(this.openButton);
            base.Controls.Add(this.descriptionLabel);
            base.Controls.Add(this.panel1);
            base.Icon = (Icon)resources.GetObject("$this.Icon");
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "OpenPublicWorkspaceForm";
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Open User's Public Workspace";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((ISupportInitialize)this.errorMsg).EndInit();
            ((ISupportInitialize)this.loadingImage).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void openButton_Click(object sender, EventArgs e) {
            submit();
        }

        private void submit() {
            this.lockForm();
            this.errorMsg.Clear();
            // Index 1 is organisation users; only they must fill in the organisation box.
            bool organisationLogin = this.classificationComboBox.SelectedIndex == 1;
            bool inputValid = true;
            if (organisationLogin && this.organisation.Text.Equals(string.Empty)) {
                this.errorMsg.SetError(this.organisation, "Please specify organisation");
                inputValid = false;
            }
            if (this.username.Text.Equals(string.Empty)) {
                this.errorMsg.SetError(this.username, "Please specify username");
                inputValid = false;
            }
            if (inputValid) {
                this.organisationName = organisationLogin ? this.organisation.Text : "user";
                this.workspaceName = this.username.Text;
                // lockForm keeps the inputs disabled while this runs, so no second submit can
                // start until a branch below calls unlockForm.
                MethodInvoker invoker = delegate {
                    // Runs off the UI thread, so it reads the name taken above, not the text box.
                    try {
                        if (EditGridExcelAddin.Session.isUserExist(this.organisationName, this.workspaceName)) {
                            this.resourcesPath = this.organisationName + "/" + this.workspaceName;
                            this.ignoreInput = false;
                            if (this.onSubmitCompleted != null) {
                                this.onSubmitCompleted.Invoke();
                            }
                            // Back on the UI thread, clearing the inputs and hiding the form leave
                            // it ready for its next ShowDialog.
                            this.Invoke(new EditGridMenu.UpdateUIDelegate(delegate {
                                this.unlockForm();
                                this.ClearFormValue();
                                this.DialogResult = DialogResult.OK;
                                this.Hide();
                            }));
                        } else {
                            this.Invoke(new EditGridMenu.UpdateUIDelegate(delegate {
                                // In organisation mode the message names organisation/username,
                                // for example "User team/alpha does not exist"; otherwise it names
                                // just the username.
                                string userstring = organisationLogin ? (this.organisationName + "/" + this.username.Text) : this.username.Text;
                                this.errorMsg.SetError(this.username, "User " + userstring + " does not exist");
                                this.unlockForm();
                                // unlockForm enables the organisation box in every mode, so it is
                                // set back to match the chosen classification.
                                this.organisation.Enabled = organisationLogin;
                            }));
                        }
                    } catch (Exception ex) {
                        this.Invoke(new EditGridMenu.UpdateUIDelegate(delegate {
                            this.errorMsg.SetError(this.username, ex.Message);
                            this.unlockForm();
                            this.organisation.Enabled = organisationLogin;
                        }));
                    }
                };
                // BeginInvoke returns at once, so the handler finishes while the lookup still
                // runs.
                invoker.BeginInvoke(null, null);
            } else {
                this.unlockForm();
                this.organisation.Enabled = organisationLogin;
            }
        }

        private void cancel() {
            ClearFormValue();
            this.DialogResult = DialogResult.Cancel;
            this.Hide();
        }

        private void ClearFormValue() {
            this.organisation.Text = "";
            this.username.Text = "";
            // Index 0 needs no organisation box; SelectedIndexChanged does not fire when the index
            // already is 0, so the box is disabled here too.
            this.classificationComboBox.SelectedIndex = 0;
            this.organisation.Enabled = false;
        }

        /// <summary>
        /// Enter ('\r') submits and Esc (27) cancels; Handled stops the text box or combo box from
        /// also taking the key.
        /// </summary>
        private void keypressed(object o, KeyPressEventArgs e) {
            if (e.KeyChar == '\r') {
                e.Handled = true;
                submit();
            } else if (e.KeyChar == (char)27) {
                e.Handled = true;
                cancel();
            }
        }

        /// <summary>
        /// Cancel is disabled too, so the form cannot be hidden through its button while a lookup
        /// is pending.
        /// </summary>
        private void lockForm() {
            this.loadingImage.Visible = true;
            this.classificationComboBox.Enabled = false;
            this.username.Enabled = false;
            this.organisation.Enabled = false;
            this.openButton.Enabled = false;
            this.cancelButton.Enabled = false;
        }

        private void unlockForm() {
            this.loadingImage.Visible = false;
            this.classificationComboBox.Enabled = true;
            this.username.Enabled = true;
            this.organisation.Enabled = true;
            this.openButton.Enabled = true;
            this.cancelButton.Enabled = true;
        }

        public delegate void OnSubmitCompletedHandler();
    }
}

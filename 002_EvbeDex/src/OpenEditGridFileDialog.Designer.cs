namespace EvbeDex
{
	partial class OpenEditGridFileDialog
	{
		private System.ComponentModel.IContainer components;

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
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OpenEditGridFileDialog));
			this.WorkspaceLabel = new System.Windows.Forms.Label();
			this.WorkspaceComboBox = new System.Windows.Forms.ComboBox();
			this.SpreadsheetListView = new System.Windows.Forms.ListView();
			this.SpreadsheetColumn = new System.Windows.Forms.ColumnHeader();
			this.PermissionColumn = new System.Windows.Forms.ColumnHeader();
			this.ItemIconList = new System.Windows.Forms.ImageList(this.components);
			this.permalinkLabel = new System.Windows.Forms.Label();
			this.Permalink = new System.Windows.Forms.TextBox();
			this.okayButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SpeadsheetFilterPanel = new System.Windows.Forms.Panel();
			this.ShowActiveSpreadsheetButton = new System.Windows.Forms.Button();
			this.largeIconList = new System.Windows.Forms.ImageList(this.components);
			this.ShowAllSpreadsheetsButton = new System.Windows.Forms.Button();
			this.EnabledBackButton = new System.Windows.Forms.PictureBox();
			this.EnabledAddSpeadsheetButton = new System.Windows.Forms.PictureBox();
			this.EnabledFindUserButton = new System.Windows.Forms.PictureBox();
			this.ToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.EnabledLoginButton = new System.Windows.Forms.PictureBox();
			this.DisabledBackButton = new System.Windows.Forms.PictureBox();
			this.DisabledLoginButton = new System.Windows.Forms.PictureBox();
			this.DisabledAddSpeadsheetButton = new System.Windows.Forms.PictureBox();
			this.DisabledFindUserButton = new System.Windows.Forms.PictureBox();
			this.WorksheetListView = new System.Windows.Forms.ListView();
			this.WorksheetColumn = new System.Windows.Forms.ColumnHeader();
			this.SpeadsheetFilterPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.EnabledBackButton)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.EnabledAddSpeadsheetButton)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.EnabledFindUserButton)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.EnabledLoginButton)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.DisabledBackButton)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.DisabledLoginButton)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.DisabledAddSpeadsheetButton)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.DisabledFindUserButton)).BeginInit();
			this.SuspendLayout();
			// 
			// errorMsgPanel
			// 
			this.errorMsgPanel.Location = new System.Drawing.Point(16, 297);
			// 
			// WorkspaceLabel
			// 
			this.WorkspaceLabel.AutoSize = true;
			this.WorkspaceLabel.Location = new System.Drawing.Point(13, 17);
			this.WorkspaceLabel.Name = "WorkspaceLabel";
			this.WorkspaceLabel.Size = new System.Drawing.Size(103, 13);
			this.WorkspaceLabel.TabIndex = 0;
			this.WorkspaceLabel.Text = "Look in Workspace:";
			// 
			// WorkspaceComboBox
			// 
			this.WorkspaceComboBox.FormattingEnabled = true;
			this.WorkspaceComboBox.Location = new System.Drawing.Point(116, 14);
			this.WorkspaceComboBox.MaxDropDownItems = 20;
			this.WorkspaceComboBox.Name = "WorkspaceComboBox";
			this.WorkspaceComboBox.Size = new System.Drawing.Size(348, 21);
			this.WorkspaceComboBox.TabIndex = 1;
			this.WorkspaceComboBox.SelectionChangeCommitted += new System.EventHandler(this.WorkspaceSelectionChange);
			// 
			// SpreadsheetListView
			// 
			this.SpreadsheetListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.SpreadsheetColumn,
			this.PermissionColumn});
			this.SpreadsheetListView.FullRowSelect = true;
			this.SpreadsheetListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.SpreadsheetListView.LargeImageList = this.ItemIconList;
			this.SpreadsheetListView.Location = new System.Drawing.Point(116, 45);
			this.SpreadsheetListView.MultiSelect = false;
			this.SpreadsheetListView.Name = "SpreadsheetListView";
			this.SpreadsheetListView.Size = new System.Drawing.Size(461, 212);
			this.SpreadsheetListView.SmallImageList = this.ItemIconList;
			this.SpreadsheetListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.SpreadsheetListView.TabIndex = 2;
			this.SpreadsheetListView.UseCompatibleStateImageBehavior = false;
			this.SpreadsheetListView.View = System.Windows.Forms.View.Details;
			this.SpreadsheetListView.DoubleClick += new System.EventHandler(this.OpenPermalink);
			this.SpreadsheetListView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.SpeadsheetListSelectionChanged);
			// 
			// SpreadsheetColumn
			// 
			this.SpreadsheetColumn.Text = "Spreadsheet";
			this.SpreadsheetColumn.Width = 273;
			// 
			// PermissionColumn
			// 
			this.PermissionColumn.Text = "Permission";
			this.PermissionColumn.Width = 121;
			// 
			// ItemIconList
			// 
			this.ItemIconList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ItemIconList.ImageStream")));
			this.ItemIconList.TransparentColor = System.Drawing.Color.Transparent;
			this.ItemIconList.Images.SetKeyName(0, "iconEditGrid.png");
			this.ItemIconList.Images.SetKeyName(1, "error.png");
			// 
			// permalinkLabel
			// 
			this.permalinkLabel.AutoSize = true;
			this.permalinkLabel.Location = new System.Drawing.Point(113, 272);
			this.permalinkLabel.Name = "permalinkLabel";
			this.permalinkLabel.Size = new System.Drawing.Size(56, 13);
			this.permalinkLabel.TabIndex = 3;
			this.permalinkLabel.Text = "Permalink:";
			// 
			// Permalink
			// 
			this.Permalink.Location = new System.Drawing.Point(171, 266);
			this.Permalink.Name = "Permalink";
			this.Permalink.Size = new System.Drawing.Size(406, 20);
			this.Permalink.TabIndex = 4;
			// 
			// okayButton
			// 
			this.okayButton.Location = new System.Drawing.Point(441, 298);
			this.okayButton.Name = "okayButton";
			this.okayButton.Size = new System.Drawing.Size(63, 22);
			this.okayButton.TabIndex = 13;
			this.okayButton.Text = "Open";
			this.okayButton.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.okayButton.UseVisualStyleBackColor = true;
			this.okayButton.Click += new System.EventHandler(this.OpenPermalink);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(510, 298);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(67, 22);
			this.cancelButton.TabIndex = 14;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// SpeadsheetFilterPanel
			// 
			this.SpeadsheetFilterPanel.BackColor = System.Drawing.Color.White;
			this.SpeadsheetFilterPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.SpeadsheetFilterPanel.Controls.Add(this.ShowActiveSpreadsheetButton);
			this.SpeadsheetFilterPanel.Controls.Add(this.ShowAllSpreadsheetsButton);
			this.SpeadsheetFilterPanel.Location = new System.Drawing.Point(16, 45);
			this.SpeadsheetFilterPanel.Name = "SpeadsheetFilterPanel";
			this.SpeadsheetFilterPanel.Size = new System.Drawing.Size(90, 241);
			this.SpeadsheetFilterPanel.TabIndex = 16;
			// 
			// ShowActiveSpreadsheetButton
			// 
			this.ShowActiveSpreadsheetButton.AutoEllipsis = true;
			this.ShowActiveSpreadsheetButton.BackColor = System.Drawing.Color.White;
			this.ShowActiveSpreadsheetButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.ShowActiveSpreadsheetButton.Enabled = false;
			this.ShowActiveSpreadsheetButton.FlatAppearance.BorderColor = System.Drawing.Color.SteelBlue;
			this.ShowActiveSpreadsheetButton.FlatAppearance.BorderSize = 0;
			this.ShowActiveSpreadsheetButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
			this.ShowActiveSpreadsheetButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
			this.ShowActiveSpreadsheetButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.ShowActiveSpreadsheetButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.ShowActiveSpreadsheetButton.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
			this.ShowActiveSpreadsheetButton.ImageIndex = 1;
			this.ShowActiveSpreadsheetButton.ImageList = this.largeIconList;
			this.ShowActiveSpreadsheetButton.Location = new System.Drawing.Point(3, 10);
			this.ShowActiveSpreadsheetButton.Margin = new System.Windows.Forms.Padding(0);
			this.ShowActiveSpreadsheetButton.Name = "ShowActiveSpreadsheetButton";
			this.ShowActiveSpreadsheetButton.Padding = new System.Windows.Forms.Padding(3);
			this.ShowActiveSpreadsheetButton.Size = new System.Drawing.Size(80, 80);
			this.ShowActiveSpreadsheetButton.TabIndex = 27;
			this.ShowActiveSpreadsheetButton.Text = "Active";
			this.ShowActiveSpreadsheetButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.ToolTip.SetToolTip(this.ShowActiveSpreadsheetButton, "See Active Spreadsheets in this Workspace");
			this.ShowActiveSpreadsheetButton.UseVisualStyleBackColor = false;
			this.ShowActiveSpreadsheetButton.MouseLeave += new System.EventHandler(this.FilterActiveSpreadButton_MouseLeave);
			this.ShowActiveSpreadsheetButton.Click += new System.EventHandler(this.ShowActiveSpreadsheets);
			this.ShowActiveSpreadsheetButton.MouseHover += new System.EventHandler(this.FilterActiveSpreadButton_MouseHover);
			// 
			// largeIconList
			// 
			this.largeIconList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("largeIconList.ImageStream")));
			this.largeIconList.TransparentColor = System.Drawing.Color.Transparent;
			this.largeIconList.Images.SetKeyName(0, "show_active.gif");
			this.largeIconList.Images.SetKeyName(1, "show_active_gray.gif");
			this.largeIconList.Images.SetKeyName(2, "show_all.gif");
			this.largeIconList.Images.SetKeyName(3, "show_all_gray.gif");
			// 
			// ShowAllSpreadsheetsButton
			// 
			this.ShowAllSpreadsheetsButton.AutoEllipsis = true;
			this.ShowAllSpreadsheetsButton.BackColor = System.Drawing.Color.White;
			this.ShowAllSpreadsheetsButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.ShowAllSpreadsheetsButton.Enabled = false;
			this.ShowAllSpreadsheetsButton.FlatAppearance.BorderColor = System.Drawing.Color.SteelBlue;
			this.ShowAllSpreadsheetsButton.FlatAppearance.BorderSize = 0;
			this.ShowAllSpreadsheetsButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
			this.ShowAllSpreadsheetsButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
			this.ShowAllSpreadsheetsButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.ShowAllSpreadsheetsButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.ShowAllSpreadsheetsButton.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
			this.ShowAllSpreadsheetsButton.ImageIndex = 3;
			this.ShowAllSpreadsheetsButton.ImageList = this.largeIconList;
			this.ShowAllSpreadsheetsButton.Location = new System.Drawing.Point(3, 96);
			this.ShowAllSpreadsheetsButton.Margin = new System.Windows.Forms.Padding(0);
			this.ShowAllSpreadsheetsButton.Name = "ShowAllSpreadsheetsButton";
			this.ShowAllSpreadsheetsButton.Padding = new System.Windows.Forms.Padding(3);
			this.ShowAllSpreadsheetsButton.Size = new System.Drawing.Size(80, 80);
			this.ShowAllSpreadsheetsButton.TabIndex = 26;
			this.ShowAllSpreadsheetsButton.Text = "All";
			this.ShowAllSpreadsheetsButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.ToolTip.SetToolTip(this.ShowAllSpreadsheetsButton, "See All Spreadsheets in this Workspace");
			this.ShowAllSpreadsheetsButton.UseVisualStyleBackColor = false;
			this.ShowAllSpreadsheetsButton.MouseLeave += new System.EventHandler(this.FilterAllSpreadButton_MouseLeave);
			this.ShowAllSpreadsheetsButton.Click += new System.EventHandler(this.ShowAllSpreadsheets);
			this.ShowAllSpreadsheetsButton.MouseHover += new System.EventHandler(this.FilterAllSpreadButton_MouseHover);
			// 
			// EnabledBackButton
			// 
			this.EnabledBackButton.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.EnabledBackButton.Image = ((System.Drawing.Image)(resources.GetObject("EnabledBackButton.Image")));
			this.EnabledBackButton.Location = new System.Drawing.Point(469, 13);
			this.EnabledBackButton.Name = "EnabledBackButton";
			this.EnabledBackButton.Size = new System.Drawing.Size(25, 26);
			this.EnabledBackButton.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.EnabledBackButton.TabIndex = 17;
			this.EnabledBackButton.TabStop = false;
			this.ToolTip.SetToolTip(this.EnabledBackButton, "Back");
			this.EnabledBackButton.MouseLeave += new System.EventHandler(this.ButtonOnMouseLeave);
			this.EnabledBackButton.Click += new System.EventHandler(this.Back);
			this.EnabledBackButton.MouseHover += new System.EventHandler(this.ButtonOnMouseHover);
			// 
			// EnabledAddSpeadsheetButton
			// 
			this.EnabledAddSpeadsheetButton.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.EnabledAddSpeadsheetButton.Image = ((System.Drawing.Image)(resources.GetObject("EnabledAddSpeadsheetButton.Image")));
			this.EnabledAddSpeadsheetButton.Location = new System.Drawing.Point(547, 13);
			this.EnabledAddSpeadsheetButton.Name = "EnabledAddSpeadsheetButton";
			this.EnabledAddSpeadsheetButton.Size = new System.Drawing.Size(25, 12);
			this.EnabledAddSpeadsheetButton.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.EnabledAddSpeadsheetButton.TabIndex = 18;
			this.EnabledAddSpeadsheetButton.TabStop = false;
			this.ToolTip.SetToolTip(this.EnabledAddSpeadsheetButton, "New Spreadsheet");
			this.EnabledAddSpeadsheetButton.Visible = false;
			this.EnabledAddSpeadsheetButton.MouseLeave += new System.EventHandler(this.ButtonOnMouseLeave);
			this.EnabledAddSpeadsheetButton.MouseHover += new System.EventHandler(this.ButtonOnMouseHover);
			// 
			// EnabledFindUserButton
			// 
			this.EnabledFindUserButton.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.EnabledFindUserButton.Image = ((System.Drawing.Image)(resources.GetObject("EnabledFindUserButton.Image")));
			this.EnabledFindUserButton.Location = new System.Drawing.Point(521, 13);
			this.EnabledFindUserButton.Name = "EnabledFindUserButton";
			this.EnabledFindUserButton.Size = new System.Drawing.Size(25, 26);
			this.EnabledFindUserButton.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.EnabledFindUserButton.TabIndex = 19;
			this.EnabledFindUserButton.TabStop = false;
			this.ToolTip.SetToolTip(this.EnabledFindUserButton, "Find public spreadsheets");
			this.EnabledFindUserButton.MouseLeave += new System.EventHandler(this.ButtonOnMouseLeave);
			this.EnabledFindUserButton.Click += new System.EventHandler(this.OpenOthersPublicWorkspace);
			this.EnabledFindUserButton.MouseHover += new System.EventHandler(this.ButtonOnMouseHover);
			// 
			// ToolTip
			// 
			this.ToolTip.AutomaticDelay = 100;
			// 
			// EnabledLoginButton
			// 
			this.EnabledLoginButton.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.EnabledLoginButton.Image = ((System.Drawing.Image)(resources.GetObject("EnabledLoginButton.Image")));
			this.EnabledLoginButton.Location = new System.Drawing.Point(495, 13);
			this.EnabledLoginButton.Name = "EnabledLoginButton";
			this.EnabledLoginButton.Size = new System.Drawing.Size(25, 26);
			this.EnabledLoginButton.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.EnabledLoginButton.TabIndex = 20;
			this.EnabledLoginButton.TabStop = false;
			this.ToolTip.SetToolTip(this.EnabledLoginButton, "Login");
			this.EnabledLoginButton.MouseLeave += new System.EventHandler(this.ButtonOnMouseLeave);
			this.EnabledLoginButton.Click += new System.EventHandler(this.EnabledLoginButton_Click);
			this.EnabledLoginButton.MouseHover += new System.EventHandler(this.ButtonOnMouseHover);
			// 
			// DisabledBackButton
			// 
			this.DisabledBackButton.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.DisabledBackButton.Image = ((System.Drawing.Image)(resources.GetObject("DisabledBackButton.Image")));
			this.DisabledBackButton.Location = new System.Drawing.Point(469, 13);
			this.DisabledBackButton.Name = "DisabledBackButton";
			this.DisabledBackButton.Size = new System.Drawing.Size(25, 26);
			this.DisabledBackButton.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.DisabledBackButton.TabIndex = 22;
			this.DisabledBackButton.TabStop = false;
			this.ToolTip.SetToolTip(this.DisabledBackButton, " Back");
			this.DisabledBackButton.MouseLeave += new System.EventHandler(this.ButtonOnMouseLeave);
			this.DisabledBackButton.MouseHover += new System.EventHandler(this.ButtonOnMouseHover);
			// 
			// DisabledLoginButton
			// 
			this.DisabledLoginButton.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.DisabledLoginButton.Image = ((System.Drawing.Image)(resources.GetObject("DisabledLoginButton.Image")));
			this.DisabledLoginButton.Location = new System.Drawing.Point(495, 13);
			this.DisabledLoginButton.Name = "DisabledLoginButton";
			this.DisabledLoginButton.Size = new System.Drawing.Size(25, 26);
			this.DisabledLoginButton.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.DisabledLoginButton.TabIndex = 23;
			this.DisabledLoginButton.TabStop = false;
			this.ToolTip.SetToolTip(this.DisabledLoginButton, "Login");
			this.DisabledLoginButton.MouseLeave += new System.EventHandler(this.ButtonOnMouseLeave);
			this.DisabledLoginButton.MouseHover += new System.EventHandler(this.ButtonOnMouseHover);
			// 
			// DisabledAddSpeadsheetButton
			// 
			this.DisabledAddSpeadsheetButton.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.DisabledAddSpeadsheetButton.Image = ((System.Drawing.Image)(resources.GetObject("DisabledAddSpeadsheetButton.Image")));
			this.DisabledAddSpeadsheetButton.Location = new System.Drawing.Point(547, 13);
			this.DisabledAddSpeadsheetButton.Name = "DisabledAddSpeadsheetButton";
			this.DisabledAddSpeadsheetButton.Size = new System.Drawing.Size(25, 26);
			this.DisabledAddSpeadsheetButton.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.DisabledAddSpeadsheetButton.TabIndex = 24;
			this.DisabledAddSpeadsheetButton.TabStop = false;
			this.ToolTip.SetToolTip(this.DisabledAddSpeadsheetButton, "New Spreadsheet");
			this.DisabledAddSpeadsheetButton.Visible = false;
			this.DisabledAddSpeadsheetButton.MouseLeave += new System.EventHandler(this.ButtonOnMouseLeave);
			this.DisabledAddSpeadsheetButton.MouseHover += new System.EventHandler(this.ButtonOnMouseHover);
			// 
			// DisabledFindUserButton
			// 
			this.DisabledFindUserButton.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.DisabledFindUserButton.Image = ((System.Drawing.Image)(resources.GetObject("DisabledFindUserButton.Image")));
			this.DisabledFindUserButton.Location = new System.Drawing.Point(521, 13);
			this.DisabledFindUserButton.Name = "DisabledFindUserButton";
			this.DisabledFindUserButton.Size = new System.Drawing.Size(25, 26);
			this.DisabledFindUserButton.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.DisabledFindUserButton.TabIndex = 28;
			this.DisabledFindUserButton.TabStop = false;
			this.ToolTip.SetToolTip(this.DisabledFindUserButton, "Find public spreadsheets");
			// 
			// WorksheetListView
			// 
			this.WorksheetListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.WorksheetColumn});
			this.WorksheetListView.FullRowSelect = true;
			this.WorksheetListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.WorksheetListView.LargeImageList = this.ItemIconList;
			this.WorksheetListView.Location = new System.Drawing.Point(116, 45);
			this.WorksheetListView.MultiSelect = false;
			this.WorksheetListView.Name = "WorksheetListView";
			this.WorksheetListView.Size = new System.Drawing.Size(461, 212);
			this.WorksheetListView.SmallImageList = this.ItemIconList;
			this.WorksheetListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.WorksheetListView.TabIndex = 21;
			this.WorksheetListView.UseCompatibleStateImageBehavior = false;
			this.WorksheetListView.View = System.Windows.Forms.View.Details;
			this.WorksheetListView.Visible = false;
			this.WorksheetListView.DoubleClick += new System.EventHandler(this.OpenPermalink);
			this.WorksheetListView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.WorksheetListSelectionChanged);
			// 
			// WorksheetColumn
			// 
			this.WorksheetColumn.Text = "Worksheet";
			this.WorksheetColumn.Width = 386;
			// 
			// OpenEditGridFileDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(589, 331);
			this.Controls.Add(this.EnabledFindUserButton);
			this.Controls.Add(this.DisabledFindUserButton);
			this.Controls.Add(this.DisabledAddSpeadsheetButton);
			this.Controls.Add(this.DisabledLoginButton);
			this.Controls.Add(this.DisabledBackButton);
			this.Controls.Add(this.WorksheetListView);
			this.Controls.Add(this.EnabledLoginButton);
			this.Controls.Add(this.EnabledAddSpeadsheetButton);
			this.Controls.Add(this.EnabledBackButton);
			this.Controls.Add(this.SpeadsheetFilterPanel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okayButton);
			this.Controls.Add(this.Permalink);
			this.Controls.Add(this.permalinkLabel);
			this.Controls.Add(this.SpreadsheetListView);
			this.Controls.Add(this.WorkspaceComboBox);
			this.Controls.Add(this.WorkspaceLabel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.ImeMode = System.Windows.Forms.ImeMode.Off;
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(597, 365);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(597, 336);
			this.Name = "OpenEditGridFileDialog";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Link EditGrid Worksheet";
			this.Load += new System.EventHandler(this.OnOpenDialog);
			this.Controls.SetChildIndex(this.WorkspaceLabel, 0);
			this.Controls.SetChildIndex(this.WorkspaceComboBox, 0);
			this.Controls.SetChildIndex(this.SpreadsheetListView, 0);
			this.Controls.SetChildIndex(this.permalinkLabel, 0);
			this.Controls.SetChildIndex(this.Permalink, 0);
			this.Controls.SetChildIndex(this.okayButton, 0);
			this.Controls.SetChildIndex(this.cancelButton, 0);
			this.Controls.SetChildIndex(this.SpeadsheetFilterPanel, 0);
			this.Controls.SetChildIndex(this.EnabledBackButton, 0);
			this.Controls.SetChildIndex(this.EnabledAddSpeadsheetButton, 0);
			this.Controls.SetChildIndex(this.EnabledLoginButton, 0);
			this.Controls.SetChildIndex(this.WorksheetListView, 0);
			this.Controls.SetChildIndex(this.DisabledBackButton, 0);
			this.Controls.SetChildIndex(this.DisabledLoginButton, 0);
			this.Controls.SetChildIndex(this.DisabledAddSpeadsheetButton, 0);
			this.Controls.SetChildIndex(this.DisabledFindUserButton, 0);
			this.Controls.SetChildIndex(this.errorMsgPanel, 0);
			this.Controls.SetChildIndex(this.EnabledFindUserButton, 0);
			this.SpeadsheetFilterPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.EnabledBackButton)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.EnabledAddSpeadsheetButton)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.EnabledFindUserButton)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.EnabledLoginButton)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.DisabledBackButton)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.DisabledLoginButton)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.DisabledAddSpeadsheetButton)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.DisabledFindUserButton)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.Label WorkspaceLabel;
		private System.Windows.Forms.ComboBox WorkspaceComboBox;
		private System.Windows.Forms.Label permalinkLabel;
		private System.Windows.Forms.TextBox Permalink;
		public System.Windows.Forms.Button okayButton;
		public System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.ColumnHeader SpreadsheetColumn;
		private System.Windows.Forms.ColumnHeader PermissionColumn;
		public System.Windows.Forms.ListView SpreadsheetListView;
		public System.Windows.Forms.ImageList ItemIconList;
		private System.Windows.Forms.Panel SpeadsheetFilterPanel;
		private System.Windows.Forms.PictureBox EnabledBackButton;
		private System.Windows.Forms.PictureBox EnabledAddSpeadsheetButton;
		private System.Windows.Forms.PictureBox EnabledFindUserButton;
		private System.Windows.Forms.ToolTip ToolTip;
		private System.Windows.Forms.PictureBox EnabledLoginButton;
		public System.Windows.Forms.ListView WorksheetListView;
		private System.Windows.Forms.ColumnHeader WorksheetColumn;
		private System.Windows.Forms.PictureBox DisabledBackButton;
		private System.Windows.Forms.PictureBox DisabledLoginButton;
		private System.Windows.Forms.PictureBox DisabledAddSpeadsheetButton;
		private System.Windows.Forms.Button ShowAllSpreadsheetsButton;
		private System.Windows.Forms.ImageList largeIconList;
		private System.Windows.Forms.Button ShowActiveSpreadsheetButton;
		private System.Windows.Forms.PictureBox DisabledFindUserButton;
	}
}

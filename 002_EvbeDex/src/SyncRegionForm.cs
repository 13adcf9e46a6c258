/*
 * Links the range currently selected in Excel to a worksheet of a remote spreadsheet. The
 * constructor captures the active workbook and selection, checks the cell count against
 * SyncedRegionEntry.MAX_CELLS_COUNT and shows the range address. The Browse button fills the URL
 * box through a callback from the file dialog. On OK the URL is stripped of the session's base URI
 * and split into a spreadsheet path and a sheet name, and the spreadsheet's permission and sheets
 * are checked. A matching sheet is then handed, with the range and workbook, to
 * SyncReginController in a Hashtable, and the form closes.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using EvbeDex.Controller;
using Excel = Microsoft.Office.Interop.Excel;
using EvbeDex.RenleTec;
using EvbeDex.Interface;
using EvbeDex.Utils;
using EvbeDex.Entity;
using global::RenleTec.API.Client;

namespace EvbeDex
{
	public class SyncRegionForm : EditGridForm
	{
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(SyncRegionForm));
        public EditGridMenu editgridMenu;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox LocalWorksheetGroup;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label Worksheet;
		private System.Windows.Forms.Label selectedRange;
		private System.Windows.Forms.GroupBox EGWorksheetGroup;
		private System.Windows.Forms.Button browseWorksheetButton;
		private System.Windows.Forms.TextBox worksheetURLTextBox;
		private System.Windows.Forms.Label label1;
		public System.Windows.Forms.Button cancelButton;
		public System.Windows.Forms.Button okayButton;
        private System.Windows.Forms.Label label3;
        private ErrorProvider errorMsg;

        private OpenEditGridFileDialog openWorksheetDialog;
        private SyncReginController controller;
        /// <summary>
        /// The workbook and the selection are read once in the constructor; later changes to the
        /// Excel selection are not picked up.
        /// </summary>
        private Excel.Workbook selectedWorkbook;
        private Excel.Range selectedRegion;


        public SyncRegionForm()
        {
            InitializeComponent();
        }

        public SyncRegionForm(EditGridSession egSession, EditGridMenu egMenu):base(egSession)
        {
            // The base constructor has already run its own InitializeComponent, so errorMsgPanel
            // exists when this class's layout code repositions it.
            InitializeComponent();

            this.egSession = egSession;

            this.editgridMenu = egMenu;
            this.controller = new SyncReginController(this.editgridMenu, egSession);

            this.selectedWorkbook = egMenu.getCurrentWorkbook();
            // A shape, chart or picture selected instead of cells leaves no region.
            this.selectedRegion = egMenu.getCurrentWorkbook().Application.Selection as Excel.Range;

            if (this.selectedRegion != null)
            {
                // When the region is too large, the label keeps its "N/A" text and OK is disabled,
                // so the dialog can only be cancelled.
                if (this.selectedRegion.Cells.Count > SyncedRegionEntry.MAX_CELLS_COUNT)
                {
                    // A failure while showing the error is only logged; OK is still disabled
                    // afterwards.
                    try
                    {
                        this.ShowErrorMsg("The region size exceeds to maximum number of cells, which is " + SyncedRegionEntry.MAX_CELLS_COUNT, this.selectedRange);                                        
                    }
                    catch (Exception ex)
                    {
                        logger.Debug(ex.Message);
                        logger.Debug(ex.StackTrace);
                    }
                    this.okayButton.Enabled = false;
                }
                else
                {
                    this.selectedRegion = selectedRegion.Cells;
                    // Address is first cell to last cell, e.g. Column 2, Row 3 with 4 columns and
                    // 5 rows gives end column 2+4-1=5 and end row 3+5-1=7, with each column number
                    // converted by ConvertColumnNoToAB.
                    this.selectedRange.Text = this.selectedRegion.Worksheet.Name + "!"
                                    + ExcelUtils.ConvertColumnNoToAB(this.selectedRegion.Column) + this.selectedRegion.Row + ":"
                                    + ExcelUtils.ConvertColumnNoToAB(this.selectedRegion.Column + this.selectedRegion.Columns.Count - 1)
                                    + (this.selectedRegion.Row + this.selectedRegion.Rows.Count - 1);
                }
            }
        }

		private void browseWorksheetButton_Click(object sender, System.EventArgs e)
		{
            EditGridProcessController.ProcessDelegate processAfterChoosingEditGridFile = (worksheetPath) => {
                // The base URI prefix is put back so that okayButton_Click can strip it again by
                // length; "%20" is turned back into spaces for display.
                this.worksheetURLTextBox.Text = egSession.EditGridBaseURI + worksheetPath.Replace("%20", " ");
            };

            this.openWorksheetDialog = new OpenEditGridFileDialog("Browse EditGrid Worksheet", "OK", egSession, this.editgridMenu, processAfterChoosingEditGridFile, true, EditGridEntityType.WORKSHEET);
            this.openWorksheetDialog.ShowDialog();
		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
            this.Close();
		}

		private void okayButton_Click(object sender, System.EventArgs e)
        {
            if (this.selectedRegion == null)
            {
                MessageBox.Show("Please select range on Excel to synchronize with EditGrid");
                return;
            }

            // Checked again here as well as in the constructor, so the limit holds even if OK is
            // enabled.
            if (this.selectedRegion.Cells.Count > SyncedRegionEntry.MAX_CELLS_COUNT)
            {
                this.ShowErrorMsg("The region size exceeds to maximum number of cells, which is " + SyncedRegionEntry.MAX_CELLS_COUNT, this.selectedRange);
                return;
            }
            
            string worksheetPath = this.worksheetURLTextBox.Text;

            if (worksheetPath.Equals(string.Empty))
            {
                MessageBox.Show("Please type the URL of the EditGrid worksheet which you would like to link with. Or click \"Browse\" to find it");
                return;
            }

            // Only protects the Remove below, which throws when asked to remove more characters
            // than the text has; the prefix text itself is not compared.
            if (worksheetPath.Length < this.egSession.EditGridBaseURI.Length)
            {
                MessageBox.Show("The URL is not pointing to a valid EditGrid Worksheet, please check the URL and try again.");
                return;
            }

            // After the base URI, "a/b/c/Sheet1" splits into four parts: "a/b/c" becomes the
            // spreadsheet path and "Sheet1" the sheet name; any parts after the fourth are
            // ignored.
            String[] splitPath = worksheetPath.Remove(0, this.egSession.EditGridBaseURI.Length).Split('/');

            if (splitPath.Length < 4)
            {
                MessageBox.Show("The URL is not pointing to a valid EditGrid Worksheet, please check the URL and try again.");
                return;
            }
            string spreadsheetPath = splitPath[0] + "/" + splitPath[1] + "/" + splitPath[2];
            string worksheetName = splitPath[3];

            try
            {
                Spreadsheet egSpreadsheet = egSession.GetSpreadsheetByResourcePath(spreadsheetPath);
                string permission = ExcelUtils.ReadEditGridSpreadsheetPermission(egSpreadsheet);
                // Only a spreadsheet whose permission equals Constants.READ_WRITE can be linked.
                if (permission.Equals(Constants.READ_WRITE))
                {
                    bool worksheetExist = false;
                    // The first sheet whose name matches exactly, case included, is synchronised,
                    // and the loop stops there.
                    foreach (Sheet _worksheet in egSpreadsheet.GetSheets())
                    {
                        if (_worksheet.SheetName.Equals(worksheetName))
                        {
                            worksheetExist = true;
                            // The buttons are disabled before the synchronous call, and the form
                            // closes once the controller returns.
                            showLoadingImage();
                            this.syncRegion(selectedRegion, egSpreadsheet, _worksheet);
                            this.Close();
                            break;
                        }
                    }
                    if (!worksheetExist)
                    {
                        MessageBox.Show("The URL is not pointing to a valid EditGrid Worksheet, please check the URL and try again.");
                    }
                }
                else
                {
                    MessageBox.Show("Sorry you can only link to a writable spreadsheet");
                }
            }
            catch (RenleTecServiceException egex)
            {
                if (egex.Type == RenleTecServiceExceptionType.PermissionDenied)
                {
                    MessageBox.Show("Sorry you do not have permission to access the specified EditGrid Spreadsheet, please login and try again");
                }
                else
                {
                    MessageBox.Show("The URL is not pointing to a valid EditGrid Worksheet, please check the URL and try again.");
                }
            }
		}


		/// <summary>
		/// Calls SyncRegionController to handle linking the selected range with the spreadsheet range
		/// </summary>
		/// <param name="range">Excel Range</param>
		/// <param name="egSpreadsheet">EditGrid Spreadsheet object</param>
        private void syncRegion(Excel.Range range, Spreadsheet egSpreadsheet, Sheet egWorksheet)
		{
            logger.Debug("Calling Sync Region ");
            // The controller receives everything through these four string keys, so any key
            // renamed here must change in the controller too.
            Hashtable args = new Hashtable();

            args.Add("SelectedRange", range);
            args.Add("SelectedWorkbook", selectedWorkbook);
            args.Add("SpreadsheetObject", egSpreadsheet);
            args.Add("SheetObject", egWorksheet);

			controller.Process(args);
		}
        private void showLoadingImage()
		{
			// The busy state is shown only by disabling both buttons; nothing re-enables them,
			// because the form closes afterwards.
			this.cancelButton.Enabled = false;
			this.okayButton.Enabled = false;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Disposes this class's own components container, which holds its ErrorProvider, then
			// lets the base form release its controls.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SyncRegionForm));
            this.LocalWorksheetGroup = new System.Windows.Forms.GroupBox();
            this.selectedRange = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.Worksheet = new System.Windows.Forms.Label();
            this.EGWorksheetGroup = new System.Windows.Forms.GroupBox();
            this.browseWorksheetButton = new System.Windows.Forms.Button();
            this.worksheetURLTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.cancelButton = new System.Windows.Forms.Button();
            this.okayButton = new System.Windows.Forms.Button();
            this.errorMsg = new System.Windows.Forms.ErrorProvider(this.components);
            this.LocalWorksheetGroup.SuspendLayout();
            this.EGWorksheetGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorMsg)).BeginInit();
            this.SuspendLayout();
            // 
            // errorMsgPanel
            // 
            this.errorMsgPanel.Location = new System.Drawing.Point(19, 231);
            this.errorMsgPanel.Size = new System.Drawing.Size(423, 22);
            // 
            // LocalWorksheetGroup
            // 
            this.LocalWorksheetGroup.Controls.Add(this.selectedRange);
            this.LocalWorksheetGroup.Controls.Add(this.label2);
            this.LocalWorksheetGroup.Controls.Add(this.Worksheet);
            this.LocalWorksheetGroup.Location = new System.Drawing.Point(19, 52);
            this.LocalWorksheetGroup.Name = "LocalWorksheetGroup";
            this.LocalWorksheetGroup.Size = new System.Drawing.Size(565, 81);
            this.LocalWorksheetGroup.TabIndex = 18;
            this.LocalWorksheetGroup.TabStop = false;
            this.LocalWorksheetGroup.Text = "Excel Range";
            // 
            // selectedRange
            // 
            this.selectedRange.AutoSize = true;
            this.selectedRange.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.selectedRange.Location = new System.Drawing.Point(105, 52);
            this.selectedRange.Name = "selectedRange";
            this.selectedRange.Size = new System.Drawing.Size(30, 13);
            this.selectedRange.TabIndex = 6;
            this.selectedRange.Text = "N/A";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(8, 21);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(395, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Please select range on an Excel worksheet which contains no more than 200 cells";
            // 
            // Worksheet
            // 
            this.Worksheet.AutoSize = true;
            this.Worksheet.Location = new System.Drawing.Point(9, 52);
            this.Worksheet.Name = "Worksheet";
            this.Worksheet.Size = new System.Drawing.Size(90, 13);
            this.Worksheet.TabIndex = 4;
            this.Worksheet.Text = "Selected Range :";
            // 
            // EGWorksheetGroup
            // 
            this.EGWorksheetGroup.Controls.Add(this.browseWorksheetButton);
            this.EGWorksheetGroup.Controls.Add(this.worksheetURLTextBox);
            this.EGWorksheetGroup.Controls.Add(this.label1);
            this.EGWorksheetGroup.Location = new System.Drawing.Point(19, 149);
            this.EGWorksheetGroup.Name = "EGWorksheetGroup";
            this.EGWorksheetGroup.Size = new System.Drawing.Size(565, 71);
            this.EGWorksheetGroup.TabIndex = 19;
            this.EGWorksheetGroup.TabStop = false;
            this.EGWorksheetGroup.Text = "EditGrid Worksheet";
            // 
            // browseWorksheetButton
            // 
            this.browseWorksheetButton.Location = new System.Drawing.Point(493, 30);
            this.browseWorksheetButton.Name = "browseWorksheetButton";
            this.browseWorksheetButton.Size = new System.Drawing.Size(63, 21);
            this.browseWorksheetButton.TabIndex = 7;
            this.browseWorksheetButton.Text = "Browse ...";
            this.browseWorksheetButton.UseVisualStyleBackColor = true;
            this.browseWorksheetButton.Click += new System.EventHandler(this.browseWorksheetButton_Click);
            // 
            // worksheetURLTextBox
            // 
            this.worksheetURLTextBox.Location = new System.Drawing.Point(120, 30);
            this.worksheetURLTextBox.Name = "worksheetURLTextBox";
            this.worksheetURLTextBox.Size = new System.Drawing.Size(367, 20);
            this.worksheetURLTextBox.TabIndex = 6;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(14, 33);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(90, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "Worksheet URL :";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(16, 19);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(389, 13);
            this.label3.TabIndex = 20;
            this.label3.Text = "Synchronize a maximum of 200-cell region on Excel with spreadsheet on EditGrid.";
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(517, 231);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(67, 22);
            this.cancelButton.TabIndex = 22;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // okayButton
            // 
            this.okayButton.Location = new System.Drawing.Point(448, 231);
            this.okayButton.Name = "okayButton";
            this.okayButton.Size = new System.Drawing.Size(63, 22);
            this.okayButton.TabIndex = 21;
            this.okayButton.Text = "OK";
            this.okayButton.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.okayButton.UseVisualStyleBackColor = true;
            this.okayButton.Click += new System.EventHandler(this.okayButton_Click);
            // 
            // errorMsg
            // 
            this.errorMsg.ContainerControl = this;
            // 
            // SyncRegionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(599, 266);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okayButton);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.EGWorksheetGroup);
            this.Controls.Add(this.LocalWorksheetGroup);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SyncRegionForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Synchronize Region with EditGrid";
            this.Controls.SetChildIndex(this.LocalWorksheetGroup, 0);
            this.Controls.SetChildIndex(this.EGWorksheetGroup, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.okayButton, 0);
            this.Controls.SetChildIndex(this.cancelButton, 0);
            this.Controls.SetChildIndex(this.errorMsgPanel, 0);
            this.LocalWorksheetGroup.ResumeLayout(false);
            this.LocalWorksheetGroup.PerformLayout();
            this.EGWorksheetGroup.ResumeLayout(false);
            this.EGWorksheetGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorMsg)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion
	}
}

/*
 * Lists the current workbook's worksheet links to remote spreadsheets and uploads the checked
 * worksheets to them. On construction the link list loads on a background delegate. Enabled config
 * entries are checked against the remote session, entries that fail a check are disabled with a
 * reason, and the rest are shown checked, each carrying its ConfigEntry in the item's Tag.
 * Publishing takes a snapshot of the checked items, groups them by Excel worksheet, writes a
 * values-only copy of each worksheet to a temporary .xls file, and replaces every linked remote
 * sheet with that file. Each control change made from a worker thread goes through Invoke, so the
 * window handle must exist before loading starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using log4net;
using EvbeDex.Interface;
using EvbeDex.Utils;
using EvbeDex.RenleTec;
using RenleTec.API.Client;
using System.IO;
using Excel = Microsoft.Office.Interop.Excel;
using EvbeDex.Entity;

namespace EvbeDex
{
    public class PublishWorksheetDialog : Form
    {
        protected readonly ILog logger = LogManager.GetLogger(typeof(PublishWorksheetDialog));
        /// <summary>
        /// Shared add-in service used for every workbook and worksheet operation during publishing.
        /// </summary>
        private ExcelService excelService = EditGridExcelAddin.excelService;
        private EditGridMenu egMenu;
        private EditGridSession egSession;
        /// <summary>
        /// Captured once at construction; refreshLinkageList reloads only when the added entry
        /// belongs to this workbook, and all link lookups are filtered by it.
        /// </summary>
        private Excel.Workbook openingWorkbook;
        private List<LinkedSheetEntry> linkageEntry = new List<LinkedSheetEntry>();
        private CreateLinkageDialog createLinkageDialog;

        /// <summary>
        /// Builds the controls only. The menu, session and workbook stay null and no link list is
        /// loaded, so this form cannot publish.
        /// </summary>
        public PublishWorksheetDialog()
        {
            InitializeComponent();
        }

        public PublishWorksheetDialog(EditGridMenu menu, EditGridSession session)
        {
            this.egMenu = menu;
            this.egSession = session;
            this.openingWorkbook = menu.getCurrentWorkbook();
            // The handle is forced before InitializeLinkageList starts its worker, because that
            // worker calls Invoke, which needs an existing window handle to marshal to.
            if (!this.IsHandleCreated)
                CreateHandle();
            InitializeComponent();
            InitializeLinkageList();
            // Plain assignment rather than += makes this dialog's handler the one ConfigTable
            // calls when an entry is added, replacing any handler set before.
            EditGridExcelAddin.ConfigTable.OnEntryAdded = new ConfigTable.OnEntryAddedHandler(refreshLinkageList);            
        }

        /// <summary>
        /// May be raised from a thread other than the UI thread, so the reload and the reset of the
        /// summary pane and cancel button text run through Invoke. Entries for other workbooks are
        /// ignored.
        /// </summary>
        private void refreshLinkageList(Excel.Workbook workbook) {
            logger.Debug("Refreashing linkage list ?");
            if (workbook.Equals(openingWorkbook)) {
                this.Invoke(new EditGridMenu.UpdateUIDelegate(() =>
                {
                    InitializeLinkageList();
                    SummaryPane.Visible = false;
                    this.cancelButton.Text = "Cancel";
                }));
            }
        }

        /// <summary>
        /// Puts a "Loading" placeholder in the list, then returns at once while a thread-pool
        /// delegate validates the links. Each rejected entry is disabled with a reason and left out
        /// of the list. Entries whose check throws a service exception of another type are left out
        /// without being disabled, and are checked again on the next load.
        /// </summary>
        private void InitializeLinkageList()
        {
            // Clear all items begin with
            this.LinkageListView.Items.Clear(); 
            this.LinkageListView.Items.Add(new ListViewItem("Loading ... "));
            this.NoLinkageNoticePane.Visible = false;
            MethodInvoker invoker = delegate
            {
                // Get existing link book-sheet pairs from ConfigTable
                List<ConfigEntry> bookSheetEntryList = EditGridExcelAddin.ConfigTable.getBookEntryListByType(openingWorkbook, ConfigEntry.LINKED_SHEET);
                if (bookSheetEntryList != null && bookSheetEntryList.Count > 0)
                {
                    List<ListViewItem> finalizedItemList = new List<ListViewItem>();
                    foreach(ConfigEntry entry in bookSheetEntryList) { 
                        // DisableEntry marks an entry so that it is skipped here, so an entry
                        // rejected once is not checked or listed again.
                        if(entry.Disabled) continue;
                        try
                        {
                            Spreadsheet spreadsheet = egSession.GetSpreadsheetByBookId(entry.BookId);  
                            // Check if spreadsheet is writable
                            if (!ExcelUtils.ReadEditGridSpreadsheetPermission(spreadsheet).Equals(Constants.READ_WRITE)) {
                                entry.DisableEntry("The linked EditGrid spreadsheet is not writable.");
                                continue;
                            }
                            Sheet sheet = null;
                            // Check if worksheet has been deleted
                            if (entry.isWorksheetNotFound()) {
                                logger.Debug("Worksheet not found, pls disable the publish sheet mapping ++");
                                entry.DisableEntry("Worksheet on Excel has been deleted");
                                continue;
                            }
                            Excel.Worksheet excelWorksheet = entry.GetWorksheet();
                            logger.Debug("Worksheet should be there, excel worksheet = "+excelWorksheet);
                            List<Sheet> sheetList = spreadsheet.GetSheets();
                            foreach (Sheet s in sheetList)
                            {
                                // The loop does not stop at the first match; if several sheets
                                // share the id, the last one wins.
                                if (s.SheetId == entry.SheetId) { sheet = s; }
                            }

                            if (sheet!=null && excelWorksheet!=null) {
                                ListViewItem item = new ListViewItem(excelWorksheet.Name);
                                // The second column shows the session's base URI joined to the
                                // sheet's resource path, with encoded spaces turned back into
                                // spaces for display.
                                item.SubItems.Add(egSession.EditGridBaseURI+sheet.ResourcePath.Replace("%20", " "));
                                item.Checked = true;
                                // PublishCheckedWorksheet casts this Tag to LinkedSheetEntry, so
                                // entries of type LINKED_SHEET must be that subclass.
                                item.Tag = entry;
                                finalizedItemList.Add(item);
                            }else{
                                entry.DisableEntry("The linked EditGrid spreadsheet may have been moved or deleted");
                                continue;
                            }
                        }
                        catch (RenleTecServiceException e){
                            if (e.Type == RenleTecServiceExceptionType.PermissionDenied)
                            {
                                entry.DisableEntry("No Permission to publish to the selected spreadsheet");
                            }
                            else if (e.Type == RenleTecServiceExceptionType.ResourceNotFound)
                            {
                                entry.DisableEntry("The linked EditGrid spreadsheet may have been moved or deleted");
                            }
                        }
                    }
                    // All control updates after the network checks are marshalled back to the UI
                    // thread here. If every entry was rejected, the list falls back to the
                    // no-linkage notice.
                    this.Invoke(new EditGridMenu.UpdateUIDelegate(() =>
                    {
                        if (finalizedItemList.Count > 0)
                        {
                            ListViewItem[] items = new ListViewItem[(finalizedItemList.Count)];
                            for (int i = 0; i < finalizedItemList.Count; i++)
                            {
                                items[i] = finalizedItemList[i];
                            }
                            this.okayButton.Enabled = true;
                            this.LinkageListView.Enabled = true;
                            // Checkboxes, the list and the Publish button are turned on only when
                            // at least one link survived validation, and every listed item starts
                            // checked.
                            this.LinkageListView.CheckBoxes = true;
                            this.LinkageListView.Items.Clear();
                            this.LinkageListView.Items.AddRange(items);
                            this.NoLinkageNoticePane.Visible = false;
                        }
                        else { 
                            // Finanlly no available spreadsheet to publish
                            this.showNoLinkageWarning();
                        }
                    }));
                }
                else
                {
                    // The same handle guard as in the constructor, so that Invoke below has a
                    // handle even on the empty path.
                    if (!this.IsHandleCreated)
                        this.CreateHandle();
                    this.Invoke(new EditGridMenu.UpdateUIDelegate(this.showNoLinkageWarning));
                }
            };
            // Asynchronous delegate invocation runs the loader on a thread-pool thread; nothing
            // waits for it or reads its result.
            invoker.BeginInvoke(null,null);
        }

        /// <summary>
        /// Must run on the UI thread. It empties the list, including the "Loading" placeholder, and
        /// shows the notice instead.
        /// </summary>
        private void showNoLinkageWarning()
        {
            this.LinkageListView.Items.Clear();
            this.LinkageListView.Enabled = false;
            this.NoLinkageNoticePane.Visible = true;
        }

        /// <summary>
        /// Opens modally. A link added there raises ConfigTable.OnEntryAdded, which reloads this
        /// list through refreshLinkageList.
        /// </summary>
        private void AddLinkageButton_Click(object sender, EventArgs e)
        {
            createLinkageDialog = new CreateLinkageDialog(egMenu.getCurrentWorkbook(), egSession,egMenu);
            createLinkageDialog.ShowDialog();
        }

        /// <summary>
        /// Wired to the Cancel/Done button's Click, so the handler is detached only when the dialog
        /// is closed with that button.
        /// </summary>
        private void ClosingForm(object sender, EventArgs e)
        {
            EditGridExcelAddin.ConfigTable.OnEntryAdded -= new ConfigTable.OnEntryAddedHandler(refreshLinkageList);  
        }

        /// <summary>
        /// Locks the buttons, then publishes on a worker thread. Checked items are grouped by
        /// worksheet so that each worksheet is copied once, however many links it has. For example,
        /// sheet A linked to two remote sheets and sheet B linked to one give two temp files and
        /// three uploads.
        /// </summary>
        private void PublishCheckedWorksheet(object sender, EventArgs e)
        {
            if (LinkageListView.CheckedItems.Count == 0){
                MessageBox.Show("Please select at least one item to publish");
                return;
            }

            this.loadingImage.Visible = true;
            this.okayButton.Enabled = false;
            this.cancelButton.Enabled = false;            

            // Populate worksheet mapping table
            Hashtable worksheetItemTable = new Hashtable();
            // The checked items are copied on the UI thread, so the worker iterates a fixed
            // snapshot rather than the control's live collection.
            List<ListViewItem> checkedItemList = new List<ListViewItem>();
            foreach (ListViewItem item in this.LinkageListView.CheckedItems) {
                  checkedItemList.Add(item);
            }            
           
            MethodInvoker invoker  = delegate {
                foreach (ListViewItem item in checkedItemList)
                {
                    LinkedSheetEntry entry = (LinkedSheetEntry)item.Tag;
                    Excel.Worksheet excelWorksheet = entry.GetWorksheet();
                    // Grouping depends on the Hashtable finding equal keys, so two links share one
                    // copy only when GetWorksheet returns equal objects for the same worksheet.
                    if (worksheetItemTable.ContainsKey(excelWorksheet))
                    {
                        List<ListViewItem> itemlist = (List<ListViewItem>)worksheetItemTable[excelWorksheet];
                        itemlist.Add(item);
                    }
                    else
                    {
                        List<ListViewItem> itemlist = new List<ListViewItem>();
                        itemlist.Add(item);
                        worksheetItemTable.Add(excelWorksheet, itemlist);
                    }
                }

                // Now loop through mapping table, duplicate sheet and publish to linked spreadsheets
                List<ListViewItem> failedItems = new List<ListViewItem>();
                List<ListViewItem> publishedItems = new List<ListViewItem>();                
                IDictionaryEnumerator worksheetItemTableEnum = worksheetItemTable.GetEnumerator();                

                while (worksheetItemTableEnum.MoveNext())
                {
                    // Duplicate the worksheet first into a temporary workbook
                    Excel.Worksheet sourceSheet = (Excel.Worksheet)worksheetItemTableEnum.Key;
                    // Each temp file goes under the per-user application data folder, and a random
                    // suffix keeps the names of two copies of one sheet name apart. For example,
                    // sheet "Sales" becomes tmp_Sales_ followed by five random characters and
                    // .xls.
                    string tmpFilename = Application.LocalUserAppDataPath + "\\tmp_" + sourceSheet.Name + "_" + ExcelUtils.RandomString(5) + ".xls";
                    
                    // Create a temp excel workbook and copy source sheet to the workbook
                    Excel.Workbook tmpWorkbook = EditGridExcelAddin.excelService.AddWorkbook(tmpFilename);

                    Excel.Worksheet tmpSheet = excelService.GetWorksheetByIndex(tmpWorkbook, 1);
                    // The source sheet is copied in after sheet 1 of the new workbook. The copy
                    // therefore becomes sheet 2 (destSheet), which gets the values and is the one
                    // published.
                    excelService.CopyWorksheet(sourceSheet, Type.Missing, tmpSheet);
                    Excel.Worksheet destSheet = excelService.GetWorksheetByIndex(tmpWorkbook, 2);
                    // A null used range skips the value paste, and the sheet is published as
                    // copied.
                    Excel.Range usedRange = excelService.GetUsedRange(sourceSheet);
                    // Copy by value
                    if (usedRange != null)
                    {
                        // Pasting with xlPasteValues over the copied sheet leaves computed values
                        // in destSheet instead of formulas that could refer to other sheets of the
                        // source workbook.
                        excelService.Copy(usedRange, Type.Missing);

                        // Both properties are cast to int for Get_Cells. For example, a used range
                        // starting at C5 gives row 5 and column 3, so values land at C5 of
                        // destSheet and keep their positions.
                        object column = excelService.GetCellProperty(usedRange,ExcelService.COLUMN);
                        object row = excelService.GetCellProperty(usedRange,ExcelService.ROW);
                        // The values go to the same row and column as the used range's top-left cell.
                        excelService.PasteSpecial(excelService.Get_Cells(destSheet,(int)row,(int)column), Excel.XlPasteType.xlPasteValues, Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone, Type.Missing, Type.Missing);
                    }

                    // Save and close temp workbook
                    excelService.SaveWorkbook(tmpWorkbook, tmpFilename, Excel.XlSaveAsAccessMode.xlShared);
                    // The workbook is saved and closed before the FileStream below opens the saved
                    // file for the uploads.
                    excelService.CloseWorkbook(tmpWorkbook);                    

                    // Now publishing to all selected spreadhsheets
                    Stream fileStream = new FileStream(tmpFilename, FileMode.Open, FileAccess.Read);                    
                    // All links that share this worksheet upload the same temp file in turn.
                    List<ListViewItem> groupedItems = (List<ListViewItem>)worksheetItemTableEnum.Value;
                    foreach (ListViewItem item in groupedItems)
                    {
                        LinkedSheetEntry entry = (LinkedSheetEntry)item.Tag;
                        // Any failure, a service error or a linked sheet that no longer exists,
                        // counts the item failed, and the loop goes on to the next one.
                        try
                        {
                            Spreadsheet spreadsheet = egSession.GetSpreadsheetByBookId(entry.BookId);
                            Sheet sheet = null;
                            List<Sheet> sheetList = spreadsheet.GetSheets();
                            foreach (Sheet s in sheetList)
                            {
                                if (s.SheetId == entry.SheetId) { sheet = s; }
                            }
                            // Each link reads the temp file from its start.
                            fileStream.Position = 0;
                            spreadsheet.ReplaceSheetWithFile(sheet.SheetName, fileStream, "application/vnd.ms-excel", 2);
                            // A revision is marked on each remote spreadsheet right after its
                            // sheet is replaced; a failure in either call counts the item as
                            // failed.
                            spreadsheet.MarkRevision("Published by EditGrid Excel Plus");
                            publishedItems.Add(item);
                        }
                        catch (Exception exception)
                        {
                            logger.Error("Failed publishing worksheet :: " + exception.Message);
                            failedItems.Add(item);
                        }
                    }
                    // The stream is closed and the temp file deleted once per worksheet, after
                    // every link in its group has been tried.
                    fileStream.Close();
                    File.Delete(tmpFilename);
                }

                // Now update UI
                this.Invoke(new EditGridMenu.UpdateUIDelegate(() =>
                {
                    if (failedItems.Count > 0)
                    {
                        foreach (ListViewItem item in failedItems)
                        {
                            // Image indices 0 and 1 point into iconImageList, whose keys are set
                            // in InitializeComponent.
                            item.ImageIndex = 1;
                            item.ToolTipText = "Publish Failed";
                        }
                        // Publish becomes Retry only when something failed. Clicking it publishes
                        // every checked item again, including those that already succeeded.
                        this.okayButton.Text = "Retry";
                        this.okayButton.Enabled = true;
                    }
                    if (publishedItems.Count > 0)
                    {
                        foreach (ListViewItem item in publishedItems)
                        {
                            item.ImageIndex = 0;
                            item.ToolTipText = "Sucessfully Published";
                        }
                        this.cancelButton.Text = "Done";
                        this.cancelButton.Enabled = true;
                    }

                    this.FailedNum.Text = failedItems.Count + " failed";
                    this.PublishedNum.Text = publishedItems.Count + " published";
                    this.SummaryPane.Visible = true;
                    // Cancel is re-enabled whatever the outcome, while the Publish/Retry button
                    // stays disabled when no item failed.
                    this.cancelButton.Enabled = true;
                    this.LinkageListView.Refresh();
                    this.loadingImage.Visible = false;
                }));                

                // dispose application after copying process
                excelService.needDisposeExcelApplication = true;
            };
            invoker.BeginInvoke(null,null);
        }        

        /// <summary>
        /// Owns the image list and tooltip; Dispose releases it along with them.
        /// </summary>
        private IContainer components;
        private Label descriptionLabel;
        private Label LinkLabel;
        private Panel AddLinkagePane;
        public Button okayButton;
        public Button cancelButton;
        private ListView LinkageListView;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ImageList iconImageList;
        private Label NoLinkageNotice;
        private Panel NoLinkageNoticePane;
        private PictureBox pictureBox2;
        private Button button1;
        private PictureBox loadingImage;
        private ToolTip toolTip1;
        private Panel SummaryPane;
        private Label PublishedNum;
        private PictureBox pictureBox3;
        private Label FailedNum;
        private PictureBox pictureBox1;

        /// <summary>
        /// Disposes the designer container only on an explicit dispose, then lets Form release its
        /// own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a fixed-size dialog: the minimum and maximum sizes are equal and the maximize and
        /// minimize boxes are hidden. It wires Add Linkage, Publish and Cancel to this class's
        /// handlers. The Cancel button's DialogResult closes the modal dialog after ClosingForm has
        /// run.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PublishWorksheetDialog));
            this.descriptionLabel = new Label();
            this.LinkLabel = new Label();
            this.AddLinkagePane = new Panel();
            this.button1 = new Button();
            this.okayButton = new Button();
            this.cancelButton = new Button();
            this.LinkageListView = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.columnHeader2 = new ColumnHeader();
            this.iconImageList = new ImageList(this.components);
            this.NoLinkageNotice = new Label();
            this.NoLinkageNoticePane = new Panel();
            this.pictureBox2 = new PictureBox();
            this.loadingImage = new PictureBox();
            this.toolTip1 = new ToolTip(this.components);
            this.SummaryPane = new Panel();
            this.PublishedNum = new Label();
            this.pictureBox3 = new PictureBox();
            this.FailedNum = new Label();
            this.pictureBox1 = new PictureBox();
            this.AddLinkagePane.SuspendLayout();
            this.NoLinkageNoticePane.SuspendLayout();
            ((ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((ISupportInitialize)(this.loadingImage)).BeginInit();
            this.SummaryPane.SuspendLayout();
            ((ISupportInitialize)(this.pictureBox3)).BeginInit();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.AutoSize = true;
            this.descriptionLabel.Location = new Point(11, 16);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new Size(473, 13);
            this.descriptionLabel.TabIndex = 0;
            this.descriptionLabel.Text = "You have the following worksheets linked to EditGrid, Please select which you would like to publish";
            // 
            // LinkLabel
            // 
            this.LinkLabel.AutoSize = true;
            this.LinkLabel.Location = new Point(103, 8);
            this.LinkLabel.Name = "LinkLabel";
            this.LinkLabel.Size = new Size(312, 13);
            this.LinkLabel.TabIndex = 1;
            this.LinkLabel.Text = "Click here to add linkage from worksheet  of this book to EditGrid";
            // 
            // AddLinkagePane
            // 
            this.AddLinkagePane.Controls.Add(this.button1);
            this.AddLinkagePane.Controls.Add(this.LinkLabel);
            this.AddLinkagePane.Location = new Point(12, 223);
            this.AddLinkagePane.Name = "AddLinkagePane";
            this.AddLinkagePane.Size = new Size(506, 29);
            this.AddLinkagePane.TabIndex = 3;
            // 
            // button1
            // 
            this.button1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(136)));
            this.button1.Location = new Point(3, 4);
            this.button1.Margin = new Padding(3, 0, 3, 10);
            this.button1.Name = "button1";
            this.button1.Size = new Size(94, 22);
            this.button1.TabIndex = 2;
            this.button1.Text = "Add Linkage";
            this.button1.TextAlign = ContentAlignment.TopCenter;
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.AddLinkageButton_Click);
            // 
            // okayButton
            // 
            this.okayButton.Enabled = false;
            this.okayButton.Location = new Point(382, 258);
            this.okayButton.Name = "okayButton";
            this.okayButton.Size = new Size(63, 22);
            this.okayButton.TabIndex = 14;
            this.okayButton.Text = "Publish";
            this.okayButton.TextAlign = ContentAlignment.TopCenter;
            this.okayButton.UseVisualStyleBackColor = true;
            this.okayButton.Click += new EventHandler(this.PublishCheckedWorksheet);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(451, 257);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(67, 22);
            this.cancelButton.TabIndex = 15;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new EventHandler(this.ClosingForm);
            // 
            // LinkageListView
            // 
            this.LinkageListView.Columns.AddRange(new ColumnHeader[] {
                this.columnHeader1,
                this.columnHeader2});
            this.LinkageListView.Enabled = false;
            this.LinkageListView.Location = new Point(12, 40);
            this.LinkageListView.Name = "LinkageListView";
            this.LinkageListView.Size = new Size(506, 176);
            this.LinkageListView.SmallImageList = this.iconImageList;
            this.LinkageListView.TabIndex = 17;
            this.LinkageListView.UseCompatibleStateImageBehavior = false;
            this.LinkageListView.View = View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Worksheet";
            this.columnHeader1.Width = 114;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "EditGrid Worksheet";
            this.columnHeader2.Width = 359;
            // 
            // iconImageList
            // 
            this.iconImageList.ImageStream = ((ImageListStreamer)(resources.GetObject("iconImageList.ImageStream")));
            this.iconImageList.TransparentColor = Color.Transparent;
            this.iconImageList.Images.SetKeyName(0, "accept.png");
            this.iconImageList.Images.SetKeyName(1, "cancel.png");
            this.iconImageList.Images.SetKeyName(2, "ProgressBarLoader.gif");
            // 
            // NoLinkageNotice
            // 
            this.NoLinkageNotice.AutoSize = true;
            this.NoLinkageNotice.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(136)));
            this.NoLinkageNotice.ForeColor = Color.DarkRed;
            this.NoLinkageNotice.Location = new Point(21, 14);
            this.NoLinkageNotice.Name = "NoLinkageNotice";
            this.NoLinkageNotice.Size = new Size(371, 13);
            this.NoLinkageNotice.TabIndex = 18;
            this.NoLinkageNotice.Text = "Sorry, no linkages are defined. Please click \"Add Linkage\" below to add one.";
            // 
            // NoLinkageNoticePane
            // 
            this.NoLinkageNoticePane.Controls.Add(this.pictureBox2);
            this.NoLinkageNoticePane.Controls.Add(this.NoLinkageNotice);
            this.NoLinkageNoticePane.Location = new Point(59, 116);
            this.NoLinkageNoticePane.Name = "NoLinkageNoticePane";
            this.NoLinkageNoticePane.Size = new Size(407, 42);
            this.NoLinkageNoticePane.TabIndex = 19;
            this.NoLinkageNoticePane.Visible = false;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = ((Image)(resources.GetObject("pictureBox2.Image")));
            this.pictureBox2.Location = new Point(3, 12);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new Size(15, 15);
            this.pictureBox2.TabIndex = 20;
            this.pictureBox2.TabStop = false;
            // 
            // loadingImage
            // 
            this.loadingImage.Image = ((Image)(resources.GetObject("loadingImage.Image")));
            this.loadingImage.Location = new Point(356, 259);
            this.loadingImage.Name = "loadingImage";
            this.loadingImage.Size = new Size(20, 21);
            this.loadingImage.TabIndex = 20;
            this.loadingImage.TabStop = false;
            this.loadingImage.Visible = false;
            // 
            // SummaryPane
            // 
            this.SummaryPane.Controls.Add(this.PublishedNum);
            this.SummaryPane.Controls.Add(this.pictureBox3);
            this.SummaryPane.Controls.Add(this.FailedNum);
            this.SummaryPane.Controls.Add(this.pictureBox1);
            this.SummaryPane.Location = new Point(13, 257);
            this.SummaryPane.Name = "SummaryPane";
            this.SummaryPane.Size = new Size(308, 22);
            this.SummaryPane.TabIndex = 21;
            this.SummaryPane.Visible = false;
            // 
            // PublishedNum
            // 
            this.PublishedNum.AutoSize = true;
            this.PublishedNum.Location = new Point(122, 5);
            this.PublishedNum.Name = "PublishedNum";
            this.PublishedNum.Size = new Size(63, 13);
            this.PublishedNum.TabIndex = 3;
            this.PublishedNum.Text = "# Published";
            // 
            // pictureBox3
            // 
            this.pictureBox3.Image = ((Image)(resources.GetObject("pictureBox3.Image")));
            this.pictureBox3.Location = new Point(96, 3);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new Size(20, 20);
            this.pictureBox3.TabIndex = 2;
            this.pictureBox3.TabStop = false;
            // 
            // FailedNum
            // 
            this.FailedNum.AutoSize = true;
            this.FailedNum.Location = new Point(22, 5);
            this.FailedNum.Name = "FailedNum";
            this.FailedNum.Size = new Size(45, 13);
            this.FailedNum.TabIndex = 1;
            this.FailedNum.Text = "# Failed";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new Point(1, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(20, 16);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // PublishWorksheetDialog
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(532, 287);
            this.Controls.Add(this.SummaryPane);
            this.Controls.Add(this.loadingImage);
            this.Controls.Add(this.NoLinkageNoticePane);
            this.Controls.Add(this.LinkageListView);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okayButton);
            this.Controls.Add(this.AddLinkagePane);
            this.Controls.Add(this.descriptionLabel);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new Size(540, 321);
            this.MinimizeBox = false;
            this.MinimumSize = new Size(540, 321);
            this.Name = "PublishWorksheetDialog";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Publish Excel Worksheets";
            this.AddLinkagePane.ResumeLayout(false);
            this.AddLinkagePane.PerformLayout();
            this.NoLinkageNoticePane.ResumeLayout(false);
            this.NoLinkageNoticePane.PerformLayout();
            ((ISupportInitialize)(this.pictureBox2)).EndInit();
            ((ISupportInitialize)(this.loadingImage)).EndInit();
            this.SummaryPane.ResumeLayout(false);
            this.SummaryPane.PerformLayout();
            ((ISupportInitialize)(this.pictureBox3)).EndInit();
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

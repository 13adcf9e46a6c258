/*
 * Abstract base for a mapping between a rectangular Excel region and a remote grid spreadsheet,
 * identified by BookId, BookRevId and SheetId. On each login or logout the entry rechecks its
 * remote permission and enables, marks read-only or disables itself, writing its state back to its
 * row on the config sheet. Local edits go through HandleDataChange, which sends ChangeCell
 * commands, and a trailing SheetDiff pulls remote changes newer than SequenceNo. Remote cell and
 * style objects come back through writeToRegion, which converts coordinates and sets CellState
 * false during each write and true after it. Subclasses supply the region through containCell,
 * getRangeOnExcel and getRangeOnEditGrid.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Core;
using Newtonsoft.Json;
using RenleTec.API.Client;
using log4net;
using System.Drawing;

using EvbeDex.RenleTec;
using EvbeDex.Utils;

namespace EvbeDex.Entity
{
    /// <summary>
    /// Base for every mapping type. Its region lookups are defaults: containCell is false for every
    /// cell, so writes and local changes do nothing until a subclass overrides them.
    /// </summary>
    public abstract class ConfigEntry
    {
        /// <summary>
        /// Values for Type. In this class, ClearRangeContentStyle acts only for SUBSCRIBED_SHEET
        /// and ClearRangeContent only for SYNCED_SHEET; SHEET_ENTRY is 0, the default of an unset
        /// Type.
        /// </summary>
        public const int SUBSCRIBED_SHEET = 2;
        public const int LINKED_SHEET = 3;
        public const int SYNCED_SHEET = 4;
        public const int OPENED_WORKBOOK = 5;
        public const int OPENED_WORKSHEET = 6;
        public const int SYNCED_REGION = 7;
        public const int SHEET_ENTRY = 0;

        /// <summary>
        /// Remark stored by the parameterless DisableEntry. UpdateMappingStatus checks for it and
        /// skips re-checking such entries against the service.
        /// </summary>
        public const string DISABLED_BY_USER = "Disabled by user";

        //Change Checking
        public const int CHANGE_CHECK_WIDTH = 10;
        public const int CHANGE_CHECK_HEIGHT = 12;

        /// <summary>
        /// Takes its single value from ExcelService.TEXT, so the two stay equal.
        /// </summary>
        public enum CELL_PROPERT_KEY
        {
            CELL_EDITGRID_SHOW_TEXT = ExcelService.TEXT
        }

        /// <summary>
        /// Each value equals a Constants change code, so a change kind can be cast between this
        /// enum and those codes.
        /// </summary>
        public enum WORKSHEET_CHANGE_KEY
        {
            INSERT_COLUMN_OP = Constants.INSERT_COLUMN,
            DELETE_COLUMN_OP = Constants.DELETE_COLUMN,
            INSERT_ROW_OP = Constants.INSERT_ROW,
            DELETE_ROW_OP = Constants.DELETE_ROW,
            DATA_CHANGE = Constants.DATA_CHANGE
        }

        // Change Checking
        public Excel.DocEvents_ChangeEventHandler worksheetChangeEvent;
        public Excel.DocEvents_SelectionChangeEventHandler worksheetSelectionChangeEvent;
        /// <summary>
        /// Gates both aborting changeChecker and recording written text in checkChangeTable; when
        /// false, neither happens.
        /// </summary>
        public bool checkExcelChange = false;
        /// <summary>
        /// Created by CreateChangeChecker and stopped through Abort in DestroyChangeChecker,
        /// DisableEntry or DeleteEntry.
        /// </summary>
        protected ExcelChangeChecker changeChecker;
        
        /// <summary>
        /// Read from the static add-in field when the entry is built, so that service must exist
        /// before any entry is constructed.
        /// </summary>
        protected ExcelService excelService = EditGridExcelAddin.excelService;
        /// <summary>
        /// One logger is shared by all entries, so messages carry the entry's configIndex to tell
        /// them apart.
        /// </summary>
        protected static readonly ILog logger = LogManager.GetLogger(typeof(ConfigEntry));

        /// <summary>
        /// Shared with the change checker through CreateChangeChecker. A Mutex has thread affinity,
        /// so ReleaseMutex must run on the thread that called GetMutex.
        /// </summary>
        protected System.Threading.Mutex mutex = new System.Threading.Mutex();
        /// <summary>
        /// Maps getCellStateKey keys to the last text this entry wrote into each region cell. It is
        /// handed to the change checker by reference, so later updates here are visible to it.
        /// </summary>
        private Hashtable checkChangeTable = new Hashtable();

        /// <summary>
        /// Holds one of the sheet-type constants above.
        /// </summary>
        public int Type;
        public string Name;
        public string Remarks;

        /// <summary>
        /// Disabled stops HandleDataChange from sending anything. Deleted is set only by
        /// DeleteEntry, which also sets Disabled.
        /// </summary>
        public bool Disabled;
        public bool ReadOnly;
        public bool Visible = true;
        public bool Deleted;

        /// <summary>
        /// The config sheet and the row index of this entry in it. isWorksheetNotFound reads column
        /// 1 of that row, and DisableEntry and DeleteEntry write the entry back there.
        /// </summary>
        public Excel.Worksheet configSheet;
        public int configIndex;

        /// <summary>
        /// Set by isWorksheetNotFound when the config cell shows a #REF reference; GetWorksheet
        /// then returns null.
        /// </summary>
        protected bool WorksheetDeleted = false;
        protected bool initializingMapping = false;

        public string BookName;
        public string SheetName;

        public Excel.Workbook Workbook;
        /// <summary>
        /// Kept protected so callers reach it through GetWorksheet, which revalidates it by name
        /// first.
        /// </summary>
        protected Excel.Worksheet Worksheet;

        /// <summary>
        /// Excel bounds of the region. Their Value fields feed the coordinate conversions and the
        /// width and height.
        /// </summary>
        public CellInfo TopLeft_Row;
        public CellInfo TopLeft_Col;
        public CellInfo BottomRight_Row;
        public CellInfo BottomRight_Col;

        /// <summary>
        /// Remote identifiers, kept as doubles; BookRevId is refreshed on every permission check in
        /// UpdateMappingStatus.
        /// </summary>
        public double BookId;
        public double BookRevId;
        public double SheetId;

        /// <summary>
        /// Remote anchor of the region. With the row conversions below, the Excel TopLeft row maps
        /// to remote row MappedCell_Row minus one.
        /// </summary>
        public int MappedCell_Row;
        public int MappedCell_Col;
        /// <summary>
        /// Highest remote sequence number applied. It is sent as "after" in SheetDiff so only newer
        /// changes come back.
        /// </summary>
        public long SequenceNo;

        /// <summary>
        /// Keyed by getCellStateKey. A cell's entry is set false while this code writes that cell
        /// and back to true afterwards.
        /// </summary>
        public Hashtable CellState = new Hashtable();

        /// <summary>
        /// Callback type for InitRegion; the int passed back is the passingIndex the caller gave.
        /// </summary>
        public delegate void OnInitCompleted(int passingIndex);

        protected EditGridSession egSession;
		protected string mappedRange = null;

        /// <summary>
        /// Blocks until the mutex is free; pair each call with ReleaseMutex on the same thread.
        /// </summary>
        protected void GetMutex()
        {
            mutex.WaitOne();
        }

        protected void ReleaseMutex()
        {
            mutex.ReleaseMutex();
        }

        /// <summary>
        /// Needs Workbook set and the worksheet resolvable, since getRangeOnExcel dereferences
        /// GetWorksheet() and would fail on null. The checker gets this entry's mutex and
        /// checkChangeTable, so both sides share them.
        /// </summary>
        protected void CreateChangeChecker(ExcelChangeChecker.OnChangeDetectedHandler handler)
        {
            changeChecker = new ExcelChangeChecker(getRangeOnExcel(), Name + "'s Checker", mutex, checkChangeTable, GetWorksheet(), handler);
        }

        /// <summary>
        /// Does nothing unless change checking is on and a checker exists.
        /// </summary>
        public void DestroyChangeChecker()
        {
            if (checkExcelChange && changeChecker != null)
                changeChecker.Abort();
        }

        /// <summary>
        /// Cells outside the region are ignored, so the table only ever holds region cells.
        /// </summary>
        protected void UpdateChangeCheckingTable(double row, double col, string value)
        {
            if (containCell(row, col))
                checkChangeTable[getCellStateKey(row, col)] = value;
        }

        /// <summary>
        /// Subscribes to login and logout on the static session. Only DeleteEntry removes these
        /// subscriptions, so other entries stay attached to the session.
        /// </summary>
        public ConfigEntry(EditGridSession egSession)
        {
            this.egSession = egSession;

            EditGridExcelAddin.Session.OnUserLogin += UpdateMappingStatus;
            EditGridExcelAddin.Session.OnUserLogout += UpdateMappingStatus;
        }

        /// <summary>
        /// Called on every login and logout. An entry the user disabled is never re-enabled here,
        /// nor one read back disabled from the Config sheet (it has no remark); other disabled
        /// entries are checked again against the service.
        /// </summary>
        public virtual void UpdateMappingStatus()
        {
            //If the entry is disabled by user, we do not need to check its EditGrid status.
            if (Disabled && (Remarks == null || Remarks.Equals(DISABLED_BY_USER)))
                return;

            // Permission is read from the remote spreadsheet on each call; exceptions below decide
            // the disable reason.
            try
            {
                // The revision id is refreshed here before any branch, so later commands use the
                // current revision.
                Spreadsheet spreadsheet = EditGridExcelAddin.Session.GetSpreadsheetByBookId(BookId);
                BookRevId = spreadsheet.SpreadsheetRevisionId;
                string egPermission = ExcelUtils.ReadEditGridSpreadsheetPermission(spreadsheet);
                logger.Debug("Updating Entry#" + configIndex + " status :: " + egPermission);

                // Permission strings must match the text from ReadEditGridSpreadsheetPermission
                // exactly; any string not listed leaves the entry unchanged.
                if (egPermission.Equals("Read and Write"))
                {
                    // The result of EnableEntry is not used; both flags are cleared whatever it
                    // returns, though the base version returns false.
                    EnableEntry();

                    Disabled = false;
                    ReadOnly = false;
                }
                else if (egPermission.Equals("Read Only") || egPermission.Equals("Read and Protected Write"))
                {
                    // Disabled is left as it was. An entry disabled earlier for another reason
                    // stays disabled and only gains the read-only flag.
                    ReadOnly = true;
                    //We can still read EditGrid spreadsheet
                }
                else if (egPermission.Equals("Protected Read Only") || egPermission.Equals("Proected Read and Write"))
                {
                    ReadOnly = true;
                    // DisableEntry returns at once when the entry is already disabled, so an
                    // earlier remark is kept rather than replaced.
                    DisableEntry("Disabled because the subscribed EditGrid spreadsheet is password protected");
                }
            }
            catch (RenleTecServiceException edgServiceException)
            {
                // Only PermissionDenied and ResourceNotFound change the entry; other service error
                // types are caught and leave it unchanged.
                if (edgServiceException.Type == RenleTecServiceExceptionType.PermissionDenied)
                {
                    DisableEntry("Disabled because you have no permission to access data of the subscribed EditGrid spreadsheet");
                }

                if (edgServiceException.Type == RenleTecServiceExceptionType.ResourceNotFound)
                {
                    DisableEntry("Disabled because the subscribed EditGrid spreadsheet cannot be found, it might be moved or removed");
                }
            }
            catch (Network.ConnectionFailureException)
            {
                // An unreachable service disables the entry with its own remark. A later login or
                // logout re-checks it, because this remark is not DISABLED_BY_USER.
                DisableEntry("Disabled because EditGrid cannot be reached");
            }
            return;
        }

        /// <summary>
        /// Does nothing when already disabled. Otherwise it records the reason, stops change
        /// checking, and rewrites the entry's config row.
        /// </summary>
        public virtual void DisableEntry(string remarks)
        {
            if (!Disabled)
            {
                logger.Info("Entry #" + configIndex + " is going to be Disabled");

                Disabled = true;
                Remarks = remarks;
                if (checkExcelChange && changeChecker != null)
                    changeChecker.Abort();

                excelService.UpdateConfig(configSheet, this);
            }
        }

        /// <summary>
        /// User-initiated disable. The fixed remark makes UpdateMappingStatus skip this entry on
        /// later logins.
        /// </summary>
        public virtual void DisableEntry()
        {
            DisableEntry(DISABLED_BY_USER);
            return;
        }

        /// <summary>
        /// Flags are set before RemoveEntry and the event unsubscription, so the final UpdateConfig
        /// writes the row with Deleted and Disabled true.
        /// </summary>
        public virtual void DeleteEntry()
        {
            logger.Info("Entry #" + configIndex + " is going to be Deleted");

            Deleted = true;
            Disabled = true;
            EditGridExcelAddin.ConfigTable.RemoveEntry(this);
            EditGridExcelAddin.Session.OnUserLogin -= UpdateMappingStatus;
            EditGridExcelAddin.Session.OnUserLogout -= UpdateMappingStatus;
            if (checkExcelChange && changeChecker != null)
                changeChecker.Abort();

            excelService.UpdateConfig(configSheet, this);

        }

        /// <summary>
        /// Base version enables nothing and returns false; subclasses override it to re-enable.
        /// </summary>
        public virtual bool EnableEntry()
        {
            logger.Debug("ConfigEntry.EnableEntry called :: the mapping is not going to be enabled");
            return false;
        }

        /// <summary>
        /// Must be called before DisableEntry, DeleteEntry or isWorksheetNotFound, which all read
        /// configSheet and configIndex.
        /// </summary>
        public void SetConfigReference(Excel.Worksheet configSheet, int configIndex)
        {
            this.configSheet = configSheet;
            this.configIndex = configIndex;
        }

        /// <summary>
        /// Returns true only once the config cell shows a #REF reference. Any failure to look the
        /// sheet up by name drops into the catch, which tells deletion from renaming. When
        /// Worksheet is still null, the try only does the lookup and the current WorksheetDeleted
        /// is returned.
        /// </summary>
        public bool isWorksheetNotFound()
        {
            try
            {
                Excel.Worksheet sheetByName = excelService.GetWorksheetBySheetname(Workbook, SheetName);
                if (Worksheet != null)
                {
                    // A sheet no longer found by its name is a lookup failure, handled below.
                    if (sheetByName == null)
                        throw new Exception("Worksheet " + SheetName + " not found");
                    // Re-points Worksheet at the sheet found by name when the two objects differ.
                    // No event handlers are attached here.
                    if (!Worksheet.Equals(sheetByName))
                        Worksheet = sheetByName;
                    WorksheetDeleted = false;
                }

            }
            catch (Exception exception)
            {
                logger.Error(exception.Message);
                logger.Error(exception.StackTrace);

                // Column 1 of this entry's config row holds a reference to the mapped sheet; its
                // source text shows #REF once Excel loses that sheet.
                Excel.Range cell_BookSheet = excelService.Get_Cells(configSheet, configIndex, 1);
                string bookSheetName = (string)excelService.GetCellProperty(cell_BookSheet, CellInfo.Source);
                // A deleted sheet disables the entry in memory only. Unlike DisableEntry, the
                // config row is not rewritten and the checker is not aborted here.
                if (bookSheetName.StartsWith("#REF"))
                {
                    logger.Info("Worksheet deleted, disable mapping automatically");

                    Disabled = true;
                    WorksheetDeleted = true;
                    SheetName = "N/A";
                    this.Remarks = "Disabled because the worksheet is deleted";
                    
                    return WorksheetDeleted;
                }

                // The reference text is reparsed into BookName and SheetName. A changed name means
                // a rename, so the sheet is fetched under its new name.
                String originalSheetName = SheetName;
                readExcelSheetInfo(bookSheetName);

                if (!originalSheetName.Equals(SheetName))
                {
                    logger.Info("Worksheet renamed");

                    // Goes through SetWorkSheet so the change handlers are attached to the renamed
                    // sheet's object.
                    SetWorkSheet(excelService.GetWorksheetBySheetname(Workbook, SheetName));
                    WorksheetDeleted = false;
                }
            }

            return WorksheetDeleted;
        }

        /// <summary>
        /// Null means the workbook is closed or the sheet is deleted. Each call checks the sheet by
        /// name, so it can re-point Worksheet after a rename.
        /// </summary>
        public Excel.Worksheet GetWorksheet()
        {
            //If the workbook is closed, then we cannot find it
            if (Workbook == null)
                return null;

            if (isWorksheetNotFound())
                return null;

            return Worksheet;
        }

        /// <summary>
        /// change is true when no sheet was set or a different sheet object is given. Setting the
        /// same sheet again attaches nothing, so handlers are not added twice to it.
        /// </summary>
        public void SetWorkSheet(Excel.Worksheet worksheet)
        {
            bool change = !(Worksheet != null && Worksheet.Equals(worksheet));
            Worksheet = worksheet;

            if (change)
            {
                if (worksheetChangeEvent != null)
                    Worksheet.Change += worksheetChangeEvent;

                if (worksheetSelectionChangeEvent != null)
                    Worksheet.SelectionChange += worksheetSelectionChangeEvent;
            }
            return;
        }

        /// <summary>
        /// Entry point for local edits. It is skipped entirely when the entry is disabled, then
        /// branches on the remote permission text. Private disables the entry, Read Only shows a
        /// conflict dialog, and any other value pushes the edits to the remote sheet.
        /// </summary>
        protected void HandleDataChange(Excel.Range Target)
        {
            if (Disabled == true)
            {
                logger.Info("Entry #" + configIndex + " Ignore Changes :: Disabled");
                return;
            }

            try
            {
                Spreadsheet spreadsheet = egSession.GetSpreadsheetByBookId(BookId);
                string permission = ExcelUtils.ReadEditGridSpreadsheetPermission(spreadsheet);

                if (permission.Equals("Private"))
                {
                    MessageBox.Show("You do not have permission to access this spreadsheet, mapping (" + Name + ") will be disabled.");
                    DisableEntry("Permission Denied");
                }
                else if (permission.Equals("Read Only"))
                {
                    Request request = new Request();
                    Hashtable param = new Hashtable();

                    param.Add("bookRevId", BookRevId);
                    param.Add("sheetId", SheetId);
                    param.Add("range", getRangeOnEditGrid());

                    Command checkoutContentCommand = new Command("CheckOutRangeContent", param);

                    checkoutContentCommand.Handler = delegate(JavaScriptObject checkoutContentResponse)
                    {
                        // A response type of -1 means the spreadsheet is gone; the entry is
                        // disabled and no dialog is shown.
                        int type = Convert.ToInt32(((Dictionary<string, Object>)checkoutContentResponse)["type"]);
                        if (type == -1)
                        {
                            MessageBox.Show("The requested spreadsheet is no longer available, mapping (" + Name + ") will be disabled.");
                            DisableEntry("Requested spreadsheet is no longer available");
                            return;
                        }


                        JavaScriptArray subCommands = (JavaScriptArray)((Dictionary<string, Object>)checkoutContentResponse)["subCommands"];

                        UpdateRegionDeniedAlert udpDeniedAlert = new UpdateRegionDeniedAlert(
                            this, Target, subCommands);

                        udpDeniedAlert.ShowDialog();
                        return;
                    };
                    request.addCommand(checkoutContentCommand);
                    egSession.EnqueueGridRequest(request);
                }
                else
                {
                    // nonChange stays true when no edited cell lies in the region, so no request
                    // is enqueued in that case.
                    bool nonChange = true;
                    Request request = new Request();
                    foreach (Excel.Range cell in Target.Cells)
                    {
                        int row = (int)excelService.GetCellProperty(cell, CellInfo.Row);
                        int col = (int)excelService.GetCellProperty(cell, CellInfo.Column);
                        object isLocked = excelService.GetCellProperty(cell, CellInfo.Locked);

                        if (containCell(row, col))
                        {
                            // Converts an Excel cell to a remote position, the inverse of
                            // convertRow_/convertColumn_EditGridToExcel. With MappedCell 1,1 and
                            // TopLeft row 3, col 2, Excel cell (5,4) gives R(4+1-3)=R2 and
                            // C(1+4-2-1)=C2.
                            string cellPos = "R"
                                + ((row - 1) + (MappedCell_Row - TopLeft_Row.Value))
                                + "C" + ((MappedCell_Col + col - TopLeft_Col.Value) - 1);

                            // A locked cell has its formula written back onto itself while
                            // CellState is false, then its source text is still sent like any
                            // other cell.
                            if (isLocked != null && isLocked.ToString().Equals(bool.TrueString))
                            {
                                CellState[getCellStateKey(row, col)] = false;

                                object value = excelService.GetCellProperty(cell, CellInfo.Formula);
                                excelService.SetCellProperty(cell, CellInfo.Formula, value);
                                CellState[getCellStateKey(row, col)] = true;
                            }

                            // Double quotes are doubled before sending, so a value a"b is sent as
                            // a""b.
                            string newValue = Convert.ToString(excelService.GetCellProperty(cell, CellInfo.Source)).Replace("\"", "\"\"");

                            Hashtable param = new Hashtable();
                            param.Add("bookRevId", BookRevId);
                            param.Add("sheetId", SheetId);
                            param.Add("pos", cellPos);
                            param.Add("s", newValue);

                            Command cellChangeCommand = new Command("ChangeCell", param);
                            request.addCommand(cellChangeCommand);
                            logger.Debug(((Excel._Workbook)Workbook).Name + "/Entry #" + configIndex + " firing ChangeCell command to pos :: " + cellPos);

                            nonChange = false;
                        }
                    } //END: Foreach changed cell

                    // The SheetDiff is added to the same request after all ChangeCell commands.
                    // Its response writes every change newer than SequenceNo back into the region.
                    if (nonChange == false)
                    {
                        Hashtable sheetDiffParam = new Hashtable();
                        sheetDiffParam.Add("bookRevId", BookRevId);
                        sheetDiffParam.Add("after", SequenceNo);

                        Command sheetDiffCommand = new Command("SheetDiff", sheetDiffParam);
                        sheetDiffCommand.Handler = delegate(JavaScriptObject jsonResponse)
                        {
                            int type = Convert.ToInt32(((Dictionary<string, Object>)jsonResponse)["type"]);
                            // A type of -1 is ignored here without disabling the entry, unlike the
                            // read-only branch.
                            if (type == -1)
                                return;


                            JavaScriptArray subCommands = (JavaScriptArray)((Dictionary<string, Object>)jsonResponse)["subCommands"];
                            writeToRegion(subCommands);
                            return;
                        };
                        request.addCommand(sheetDiffCommand);
                        egSession.EnqueueGridRequest(request);
                    }
                }
                return;
            }
            catch (RenleTecServiceException egseException)
            {
                if (egseException.Type.Equals(RenleTecServiceExceptionType.ResourceNotFound))
                {
                    MessageBox.Show("The requested spreadsheet is no longer available, mapping (" + Name + ") will be disabled.");
                    DisableEntry("Requested spreadsheet is no longer available");
                }
                else if (egseException.Type.Equals(RenleTecServiceExceptionType.PermissionDenied))
                {
                    MessageBox.Show("You do not have permission to access this spreadsheet, mapping (" + Name + ") will be disabled.");
                    DisableEntry("Permission Denied");
                }
            }
            catch (Network.ConnectionFailureException)
            {
                MessageBox.Show("Internet Connection Closed. EditGrid Excel Plus Disconnected");
            }
        }

        /// <summary>
        /// Base handler does nothing; subclasses override it to react to worksheet Change events.
        /// </summary>
        public virtual void OnWorksheetChange(Excel.Range Target)
        {
            logger.Debug("ConfigEntry.OnWorksheetChange called :: nothing is gonna happen");
            return;
        }

        public virtual void OnEventdDisconnect(JavaScriptObject jsObject)
        {
            logger.Debug("ConfigEntry.OnEventdDisconnect called :: nothing is gonna happen");
            return;
        }

        /// <summary>
        /// Acts only when Type is SUBSCRIBED_SHEET, and nothing happens if start or end is empty.
        /// For each cell it marks that cell's CellState false, clears the style of the whole range,
        /// then sets it true.
        /// </summary>
        public void ClearRangeContentStyle(String start, String end)
        {
            if (!start.Equals(String.Empty) && !end.Equals(String.Empty))
            {
                Excel.Range cellRange = excelService.Get_Range(Worksheet, start, end);
                foreach (Excel.Range cell in cellRange)
                {
                    int row = (int)excelService.GetCellProperty(cell, CellInfo.Row);
                    int col = (int)excelService.GetCellProperty(cell, CellInfo.Column);

                    if (Type == SUBSCRIBED_SHEET)
                    {
                        CellState[getCellStateKey(row, col)] = false;
                        excelService.ClearRangeStyle(cellRange);
                        CellState[getCellStateKey(row, col)] = true;
                    }
                }
            }
        }

        /// <summary>
        /// Clears values and styles of the range in one call each, without touching CellState;
        /// empty start or end skips it.
        /// </summary>
        public void ClearRangeContentStyleAtOnce(String start, String end)
        {
            if (!start.Equals(String.Empty) && !end.Equals(String.Empty))
            {
                Excel.Range cellRange = Worksheet.get_Range(start, end);
                ClearRangeContentStyleAtOnce(cellRange);
            }
        }

        /// <summary>
        /// Writes an empty formula over the whole range and then removes its styles; CellState is
        /// not updated.
        /// </summary>
        public void ClearRangeContentStyleAtOnce(Excel.Range range)
        {
            excelService.SetCellProperty(range, CellInfo.Formula, "");
            excelService.ClearRangeStyle(range);

            return;
        }

        /// <summary>
        /// Resolves the addresses on the current Worksheet and delegates; the per-cell overload
        /// only acts for SYNCED_SHEET.
        /// </summary>
        public void ClearRangeContent(String start, String end)
        {
            if (!start.Equals(String.Empty) && !end.Equals(String.Empty))
            {
                Excel.Range cellRange = excelService.Get_Range(Worksheet, start, end);
                ClearRangeContent(cellRange);
            }
        }

        /// <summary>
        /// One call clears every cell's content; unlike ClearRangeContent it ignores Type and
        /// leaves CellState alone.
        /// </summary>
        public void ClearRangeContentAtOnce(Excel.Range range)
        {
            excelService.SetCellProperty(range, CellInfo.Formula, "");
        }

        public void ClearRangeContentAtOnce(String start, String end)
        {
            if (!start.Equals(String.Empty) && !end.Equals(String.Empty))
            {
                logger.Debug("Clearing Content at once");
                Excel.Range cellRange = excelService.Get_Range(Worksheet, start, end);
                ClearRangeContentAtOnce(cellRange);
            }
        }

        /// <summary>
        /// Clears cells one at a time, only when Type is SYNCED_SHEET, with CellState false around
        /// each write. For any other type it walks the range and changes nothing.
        /// </summary>
        public void ClearRangeContent(Excel.Range cellRange)
        {
            foreach (Excel.Range cell in cellRange)
            {
                int row = (int)excelService.GetCellProperty(cell, CellInfo.Row);
                int col = (int)excelService.GetCellProperty(cell, CellInfo.Column);

                if (Type == SYNCED_SHEET)
                {
                    CellState[getCellStateKey(row, col)] = false;
                    excelService.SetCellProperty(cell, CellInfo.Formula, "");
                    CellState[getCellStateKey(row, col)] = true;
                }
            }
            return;
        }

        /// <summary>
        /// Base version logs and returns without calling onComplete or onFailure; subclasses
        /// override it.
        /// </summary>
        public virtual void InitRegion(OnInitCompleted onComplete, Request.onFailureHandler onFailure, int passingIndex)
        {
            logger.Debug("ConfigEntry.InitRegoin called :: nothing is gonna happen");
            return;
        }

        /// <summary>
        /// Queues a SheetDiff for changes after SequenceNo. Its handler writes the returned
        /// subCommands without checking the response type.
        /// </summary>
        protected void UpdateRegion()
        {
            Request request = new Request();

            Hashtable sheetDiffParam = new Hashtable();
            sheetDiffParam.Add("bookRevId", BookRevId);
            sheetDiffParam.Add("after", SequenceNo);

            Command sheetDiffCommand = new Command("SheetDiff", sheetDiffParam);
            sheetDiffCommand.Handler = delegate(JavaScriptObject jsonResponse)
            {
                JavaScriptArray subCommands = (JavaScriptArray)jsonResponse["subCommands"];
                writeToRegion(subCommands);
                return;
            };

            request.addCommand(sheetDiffCommand);
            egSession.EnqueueGridRequest(request);
        }

        /// <summary>
        /// Fetches the remote content of the given range in remote coordinates and writes it
        /// through writeToRegion with formulas disallowed.
        /// </summary>
        protected void writeSelectedRegion(String rangeOnEditGrid)
        {
            Request request = new Request();

            Hashtable checkoutContentParam = new Hashtable();
            checkoutContentParam.Add("bookRevId", BookRevId);
            checkoutContentParam.Add("sheetId", SheetId);
            checkoutContentParam.Add("range", rangeOnEditGrid);

            Command checkoutContentCommand = new Command("CheckOutRangeContent", checkoutContentParam);
            checkoutContentCommand.Handler = delegate(JavaScriptObject jsonResponse)
            {
                JavaScriptArray subCommands = (JavaScriptArray)jsonResponse["subCommands"];
                writeToRegion(subCommands);
                return;
            };

            request.addCommand(checkoutContentCommand);
            egSession.EnqueueGridRequest(request);
        }

        /// <summary>
        /// Applies one remote object. A cell value inside the region is written as a hyperlink,
        /// source text or formula, and a style object is applied clipped to the region. Other types
        /// are ignored.
        /// </summary>
        protected void writeJavaScriptObjToRegion(JavaScriptObject cellObj, bool allowFormula)
        {
            int type = Convert.ToInt32(((Dictionary<string, Object>)cellObj)["type"]);
            switch (type)
            {
                case EditGridSpreadsheet.EG_TYPE_CELL_VALUE:
                    // Remote indices are converted with the mapping offsets, so the same object
                    // lands in different Excel cells for different anchors.
                    double row = convertRow_EditGridToExcel((long)((Dictionary<string, Object>)cellObj)["row"]);
                    double col = convertColumn_EditGridToExcel((long)((Dictionary<string, Object>)cellObj)["col"]);

                    // Cell values outside the region are dropped, and SequenceNo is not updated
                    // for them.
                    if (containCell(row, col))
                    {
                        string text = (string)((Dictionary<string, Object>)cellObj)["text"];

                        // CellState is false through every write branch below and reset to true
                        // after them.
                        CellState[getCellStateKey(row, col)] = false;
                        if (text.StartsWith("http://"))
                        {
                            Hashtable propVal = new Hashtable();
                            propVal.Add("address", text);
                            propVal.Add("displayText", text);

                            excelService.SetCellProperty(Worksheet, row, col, CellInfo.Hyperlink, propVal);

                            if (checkExcelChange)
                                UpdateChangeCheckingTable(row, col, text);
                        }
                        else if (text.StartsWith("=hyperlink"))
                        {
                            String displayText = "";

                            // vtype 50, or a formula with no quoted argument, makes the cell's
                            // rtext be written as the source text, with no hyperlink made.
                            if (((Dictionary<string, Object>)cellObj).ContainsKey("vtype")
                                && (long)((Dictionary<string, Object>)cellObj)["vtype"] == 50L
                                || text.IndexOf('"') < 0)
                            {
                                displayText = Convert.ToString(((Dictionary<string, Object>)cellObj)["rtext"]);
                                excelService.SetCellProperty(Worksheet, row, col, CellInfo.Source, displayText);
                            }
                            else
                            {
                                // Splits a =hyperlink("url","label") formula on quotes: parts[1]
                                // is the address and parts[3] the label. With only one quoted
                                // argument (fewer than 4 parts) the address is shown as the label.
                                string[] parts = text.Split('"');
                                
                                displayText = parts.Length < 4 ? parts[1] : parts[3];
                                Hashtable propVal = new Hashtable();
                                propVal.Add("address", parts[1]);
                                propVal.Add("displayText", displayText);
							
	                            excelService.SetCellProperty(Worksheet, row, col, CellInfo.Hyperlink, propVal);
                            }

                            if (checkExcelChange)
                                UpdateChangeCheckingTable(row, col, displayText);
                        }
                        else
                        {
                            string checkText = text;
                            // With formulas allowed, text starting with = or ' is written
                            // unchanged as a formula. Anything else, including empty text, is
                            // replaced by rtext first, so the value 5 is written from rtext.
                            if (allowFormula)
                            {
                                // = or '
                                string firstChar = text.Length > 0 ? text.Substring(0, 1) : String.Empty;
                                if (!firstChar.Equals("=") && !firstChar.Equals("'"))
                                    text = (string)((Dictionary<string, Object>)cellObj)["rtext"];

                                checkText = text;
                                excelService.SetCellProperty(Worksheet, row, col, CellInfo.Formula, text);
                            }
                            else
                            {
                                //Keep leading zero
                                if (text != String.Empty
                                    && (text.Substring(0, 1) == "'"
                                    || ((Dictionary<string, Object>)cellObj).ContainsKey("vtype")
                                    && (long)((Dictionary<string, Object>)cellObj)["vtype"] == 50L))
                                {
                                    checkText = (string)((Dictionary<string, Object>)cellObj)["rtext"];
                                    excelService.SetCellProperty(Worksheet, row, col, CellInfo.Source, text);
                                }
                                else
                                {
                                    // Every other value, including empty text, is replaced by
                                    // rtext and written as the cell formula; that same text is
                                    // recorded for change checking.
                                    checkText = text = (string)((Dictionary<string, Object>)cellObj)["rtext"];
                                    excelService.SetCellProperty(Worksheet, row, col, CellInfo.Formula, text);
                                }
                            }
                            if (checkExcelChange)
                                UpdateChangeCheckingTable(row, col, checkText);
                        }

                        // Reset after any of the write branches above.
                        CellState[getCellStateKey(row, col)] = true;

                        // When the object carries seq, SequenceNo takes that value, so the next
                        // SheetDiff asks only for later changes.
                        if (((Dictionary<string, Object>)cellObj).ContainsKey("seq"))
                        {
                            SequenceNo = (long)((Dictionary<string, Object>)cellObj)["seq"];
                            return;
                        }
                    }
                    break;
                // Style objects are not checked with containCell; HandleStyleUpdate clips them to
                // the whole getRangeOnExcel range instead.
                case EditGridSpreadsheet.EG_TYPE_STYLE:
                    HandleStyleUpdate(cellObj, getRangeOnExcel());
                    break;
            }
            return;
        }

        /// <summary>
        /// Defaults to allowFormula false, so remote values are written as their result text unless
        /// they start with ' or have vtype 50.
        /// </summary>
        protected void writeToRegion(JavaScriptArray cellArray)
        {
            writeToRegion(cellArray, false);
        }

        /// <summary>
        /// Null arrays write nothing. Only objects with no seq key, or seq equal to -1, are
        /// applied; every other object in the array is skipped.
        /// </summary>
        protected void writeToRegion(JavaScriptArray cellArray, bool allowFormula)
        {
            logger.Debug("Entry # " + configIndex + " Calling Write To Region :: " + (cellArray != null ? cellArray.Count : 0));
            if (cellArray != null)
            {   
                foreach (JavaScriptObject cellObj in cellArray)
                {
                    long seq = -1;
                    if (((Dictionary<string, Object>)cellObj).ContainsKey("seq"))
                        seq = (long)((Dictionary<string, Object>)cellObj)["seq"];

                    if (seq == -1)
                        writeJavaScriptObjToRegion(cellObj, allowFormula);
                }
            }

            return;
        }

        /// <summary>
        /// Order matters: the range is cleared (for SYNCED_SHEET only), the given content is
        /// written, then a SheetDiff fetches remote changes newer than SequenceNo.
        /// </summary>
        public void WriteToRegion(Excel.Range range, JavaScriptArray content)
        {
            ClearRangeContent(range);
            writeToRegion(content);
            UpdateRegion();
        }

        /// <summary>
        /// Inverse of the column part of cellPos. With MappedCell_Col 1 and TopLeft_Col 2, remote
        /// column 2 gives 2-(1-2-1)=4.
        /// </summary>
        protected int convertColumn_EditGridToExcel(long columnOnEditGrid)
        {
            return (int)(columnOnEditGrid - (MappedCell_Col - TopLeft_Col.Value - 1));
        }

        /// <summary>
        /// Inverse of the row part of cellPos. With MappedCell_Row 1 and TopLeft_Row 3, remote row
        /// 2 gives (2+1)-(1-3)=5.
        /// </summary>
        protected int convertRow_EditGridToExcel(long rowOnEditGrid)
        {
            return (int)((rowOnEditGrid + 1) - (MappedCell_Row - TopLeft_Row.Value));
        }

        /// <summary>
        /// Remote address of the region; base returns null, so subclasses must override it before
        /// the read-only branch or writeSelectedRegion use it.
        /// </summary>
        public virtual String getRangeOnEditGrid() //EditGrid Coordinate
        {
            return null;
        }

        /// <summary>
        /// Base region is every cell of the sheet. GetWorksheet returns null when the workbook is
        /// closed or the sheet is deleted, and that null is dereferenced here.
        /// </summary>
        public virtual Excel.Range getRangeOnExcel()
        {
            return GetWorksheet().Cells;
        }

        /// <summary>
        /// Decides which cells this entry owns; writes, change pushes and change-table updates all
        /// filter on it.
        /// </summary>
        public virtual bool containCell(double row, double col)
        {
            return false;
        }

        /// <summary>
        /// A difference of bounds, not a cell count: columns 2 to 5 give 3.
        /// </summary>
        public double getRegionWidth()
        {
            return BottomRight_Col.Value - TopLeft_Col.Value;
        }

        public double getRegionHeight()
        {
            return BottomRight_Row.Value - TopLeft_Row.Value;
        }

        /// <summary>
        /// Builds keys like R5C4. A double such as 5.0 prints as 5, so int and double callers
        /// produce the same key.
        /// </summary>
        public static String getCellStateKey(double row, double column)
        {
            return "R" + row + "C" + column;
        }

        /// <summary>
        /// Parses an Excel reference: text between [ and ] becomes the book name, and text ending
        /// at ! or ' becomes the sheet name. Trailing text is dropped, so '[Book1.xlsx]Data'!A1
        /// gives book Book1.xlsx and sheet Data.
        /// </summary>
        public void readExcelSheetInfo(string cellFuncResult)
        {
            String bookName = "";
            String buffer = "";
            String sheetName = "";
            char[] bookSheetChars = cellFuncResult.ToCharArray();

            foreach (char bookSheetChar in bookSheetChars)
            {
                if (bookSheetChar.CompareTo('[') == 0)
                {
                    continue;
                }
                else if (bookSheetChar.CompareTo(']') == 0)
                {
                    bookName += buffer;
                    buffer = "";
                }
                else if (bookSheetChar.CompareTo('!') == 0 || bookSheetChar.CompareTo('\'') == 0)
                {
                    sheetName += buffer;
                    buffer = "";
                }
                else
                    buffer += bookSheetChar;
            }
            BookName = bookName;
            SheetName = sheetName;
        }

        /// <summary>
        /// Double values are rounded by Convert.ToInt32, with halves going to the even neighbour
        /// (2.5 gives 2); Int32 values map to -1; any other type is cast directly.
        /// </summary>
        protected int getConfigCellValue(Object value)
        {
            if (value.GetType().Name.Equals("Double"))
                return Convert.ToInt32(value);

            if (value.GetType().Name.Equals("Int32"))
                return -1;

            return (int)value;
        }

        /// <summary>
        /// Resizes whole columns or rows, only when the object's sheetId matches this entry. start
        /// and end are zero-based remote indices shifted by one, with no mapping offset: a column
        /// update from 0 to 2 targets A1:C1, intersected with the region.
        /// </summary>
        protected void HandleCellSizeUpdate(JavaScriptObject cellObject)
        {
            int sheetIdOfObj = Convert.ToInt32(((Dictionary<string, Object>)cellObject)["sheetId"]);
            if (sheetIdOfObj == SheetId)
            {
                Boolean col = Convert.ToBoolean(((Dictionary<string, Object>)cellObject)["isCol"]);
                int start = Convert.ToInt32(((Dictionary<string, Object>)cellObject)["start"]);
                int end = Convert.ToInt32(((Dictionary<string, Object>)cellObject)["end"]);
                int size = Convert.ToInt32(((Dictionary<string, Object>)cellObject)["size"]);

                if (col)
                {
                    string start_convert = ExcelUtils.ConvertColumnNoToAB(start + 1) + "1";
                    string end_convert = ExcelUtils.ConvertColumnNoToAB(end + 1) + "1";

                    Excel.Range selectedRange = excelService.Get_Range(Worksheet, start_convert, end_convert);
                    Excel.Range updateRange = excelService.getIntersection(getRangeOnExcel(), selectedRange);

                    excelService.SetCellProperty(updateRange, CellInfo.Width, size);
                    return;
                }
                else
                {
                    Excel.Range selectedRange = excelService.Get_Range(Worksheet, "A" + (start + 1),
                        "A" + (end + 1));
                    Excel.Range updateRange = excelService.getIntersection(getRangeOnExcel(), selectedRange);

                    excelService.SetCellProperty(updateRange, CellInfo.Height, size);
                }
            }
        }

        /// <summary>
        /// Converts the style block's corners with the mapping offsets, clips the block to
        /// updateRange, and skips it entirely when they do not overlap. Each property is applied
        /// only if its key is present, so absent keys leave Excel formatting untouched.
        /// </summary>
        protected void HandleStyleUpdate(JavaScriptObject cellObject, Excel.Range updateRange)
        {
            int startCol = convertColumn_EditGridToExcel((long)((Dictionary<string, Object>)cellObject)["startCol"]);
            int startRow = convertRow_EditGridToExcel((long)((Dictionary<string, Object>)cellObject)["startRow"]);
            int endCol = convertColumn_EditGridToExcel((long)((Dictionary<string, Object>)cellObject)["endCol"]);
            int endRow = convertRow_EditGridToExcel((long)((Dictionary<string, Object>)cellObject)["endRow"]);

            String startRange = ExcelUtils.ConvertColumnNoToAB(startCol) + startRow;
            String endRange = ExcelUtils.ConvertColumnNoToAB(endCol) + endRow;

            Excel.Range range = excelService.Get_Range(Worksheet, startRange, endRange);
            Excel.Range excelRange = excelService.getIntersection(updateRange, range);

            if (excelRange != null)
            {
                logger.Debug("Handling style update :: "
                    + ExcelUtils.ConvertColumnNoToAB(startCol) + startRow
                        + ":" + ExcelUtils.ConvertColumnNoToAB(endCol) + endRow);

                if (((Dictionary<string, Object>)cellObject).ContainsKey("fontName"))
                {
                    excelService.SetCellProperty(excelRange, CellInfo.Font,
                        Convert.ToString(((Dictionary<string, Object>)cellObject)["fontName"]));
                }

                if (((Dictionary<string, Object>)cellObject).ContainsKey("fontSize"))
                {
                    excelService.SetCellProperty(excelRange, CellInfo.Size,
                        Convert.ToDouble(((Dictionary<string, Object>)cellObject)["fontSize"]));
                }

                if (((Dictionary<string, Object>)cellObject).ContainsKey("fontColor"))
                {
                    excelService.SetCellProperty(excelRange, CellInfo.Color,
                        Convert.ToInt64(((Dictionary<string, Object>)cellObject)["fontColor"]));
                }


                if (((Dictionary<string, Object>)cellObject).ContainsKey("backColor"))
                {
                    excelService.SetCellProperty(excelRange, CellInfo.Background,
                        Convert.ToInt64(((Dictionary<string, Object>)cellObject)["backColor"]));
                }


                if (((Dictionary<string, Object>)cellObject).ContainsKey("format"))
                {
                    excelService.SetCellProperty(excelRange, CellInfo.Format,
                        Convert.ToString(((Dictionary<string, Object>)cellObject)["format"]));
                }


                // Flag styles need both mask and style keys; one without the other changes
                // nothing.
                if (((Dictionary<string, Object>)cellObject).ContainsKey("mask")
                    &&
                    ((Dictionary<string, Object>)cellObject).ContainsKey("style"))
                {
                    long mask = Convert.ToInt64(((Dictionary<string, Object>)cellObject)["mask"]);
                    long style = Convert.ToInt64(((Dictionary<string, Object>)cellObject)["style"]);

                    applyStyleToExcel(excelRange, mask, style);
                }

                // A border colour is applied only together with its border key; a colour key alone
                // is ignored.
                if (((Dictionary<string, Object>)cellObject).ContainsKey("btop"))
                {
                    excelService.SetCellProperty(excelRange, CellInfo.BorderTop,
                        Convert.ToInt64(((Dictionary<string, Object>)cellObject)["btop"]));

                    if (((Dictionary<string, Object>)cellObject).ContainsKey("bcolortop"))
                    {
                        excelService.SetCellProperty(excelRange, CellInfo.BorderTopColor,
                        Convert.ToInt64(((Dictionary<string, Object>)cellObject)["bcolortop"]));
                    }
                }

                if (((Dictionary<string, Object>)cellObject).ContainsKey("bbottom"))
                {
                    excelService.SetCellProperty(excelRange, CellInfo.BorderBottom,
                        Convert.ToInt64(((Dictionary<string, Object>)cellObject)["bbottom"]));

                    if (((Dictionary<string, Object>)cellObject).ContainsKey("bcolorbottom"))
                    {
                        excelService.SetCellProperty(excelRange, CellInfo.BorderBottomColor,
                        Convert.ToInt64(((Dictionary<string, Object>)cellObject)["bcolorbottom"]));
                    }
                }

                if (((Dictionary<string, Object>)cellObject).ContainsKey("bleft"))
                {
                    excelService.SetCellProperty(excelRange, CellInfo.BorderLeft,
                        Convert.ToInt64(((Dictionary<string, Object>)cellObject)["bleft"]));

                    if (((Dictionary<string, Object>)cellObject).ContainsKey("bcolorleft"))
                    {
                        excelService.SetCellProperty(excelRange, CellInfo.BorderLeftColor,
                        Convert.ToInt64(((Dictionary<string, Object>)cellObject)["bcolorleft"]));
                    }
                }

                if (((Dictionary<string, Object>)cellObject).ContainsKey("bright"))
                {
                    excelService.SetCellProperty(excelRange, CellInfo.BorderRight,
                        Convert.ToInt64(((Dictionary<string, Object>)cellObject)["bright"]));

                    if (((Dictionary<string, Object>)cellObject).ContainsKey("bcolorright"))
                    {
                        excelService.SetCellProperty(excelRange, CellInfo.BorderRightColor,
                        Convert.ToInt64(((Dictionary<string, Object>)cellObject)["bcolorright"]));
                    }
                }
            }
        }

        /// <summary>
        /// Uses only the first merge object in the array. Positions are remote indices plus one,
        /// with no mapping offset, clipped to updateRange before merging.
        /// </summary>
        protected void MergeExcelRange(JavaScriptArray mergeCellArray, Excel.Range updateRange)
        {
            JavaScriptObject mergeCellObj = (JavaScriptObject)mergeCellArray[0];

            int startCol = Convert.ToInt32(((Dictionary<string, Object>)mergeCellObj)["startCol"]) + 1;
            int startRow = Convert.ToInt32(((Dictionary<string, Object>)mergeCellObj)["startRow"]) + 1;
            int endCol = Convert.ToInt32(((Dictionary<string, Object>)mergeCellObj)["endCol"]) + 1;
            int endRow = Convert.ToInt32(((Dictionary<string, Object>)mergeCellObj)["endRow"]) + 1;

            String startRange = ExcelUtils.ConvertColumnNoToAB(startCol) + startRow;
            String endRange = ExcelUtils.ConvertColumnNoToAB(endCol) + endRow;

            Excel.Range range = excelService.Get_Range(Worksheet, startRange, endRange);
            Excel.Range excelRange = excelService.getIntersection(updateRange, range);

            excelService.MergeCell(excelRange);
        }

        /// <summary>
        /// Mirrors MergeExcelRange: first object only, remote indices plus one, clipped to
        /// updateRange, then unmerged.
        /// </summary>
        protected void UnmergeExcelRange(JavaScriptArray mergeCellArray, Excel.Range updateRange)
        {
            JavaScriptObject mergeCellObj = (JavaScriptObject)mergeCellArray[0];

            int startCol = Convert.ToInt32(((Dictionary<string, Object>)mergeCellObj)["startCol"]) + 1;
            int startRow = Convert.ToInt32(((Dictionary<string, Object>)mergeCellObj)["startRow"]) + 1;
            int endCol = Convert.ToInt32(((Dictionary<string, Object>)mergeCellObj)["endCol"]) + 1;
            int endRow = Convert.ToInt32(((Dictionary<string, Object>)mergeCellObj)["endRow"]) + 1;

            String startRange = ExcelUtils.ConvertColumnNoToAB(startCol) + startRow;
            String endRange = ExcelUtils.ConvertColumnNoToAB(endCol) + endRow;

            Excel.Range range = excelService.Get_Range(Worksheet, startRange, endRange);
            Excel.Range excelRange = excelService.getIntersection(updateRange, range);

            excelService.UnmergeCell(excelRange);
        }

        /// <summary>
        /// Bit 0 is bold, 1 underline, 2 strikethrough, 3 and 4 horizontal alignment, 5 wrap and 6
        /// italic, read from 14-digit binary strings. A flag changes only when its mask bit is set,
        /// taking the style bit's value; a clear mask bit leaves it as it is.
        /// </summary>
        private void applyStyleToExcel(Excel.Range range, long mask, long style)
        {
            long originStyle = mask & style;

            string maskBinary = ExcelUtils.ToBinary(mask).PadLeft(14, '0');
            string bold = maskBinary.Substring(13, 1);
            string underline = maskBinary.Substring(12, 1);
            string strikethrough = maskBinary.Substring(11, 1);
            string wrapText = maskBinary.Substring(8, 1);
            string italic = maskBinary.Substring(7, 1);

            string styleStatusBinary = ExcelUtils.ToBinary(originStyle).PadLeft(14, '0');
            string boldStatus = styleStatusBinary.Substring(13, 1);
            string underlineStatus = styleStatusBinary.Substring(12, 1);
            string strikethroughStatus = styleStatusBinary.Substring(11, 1);
            string alignHStatus = styleStatusBinary.Substring(9, 2);
            string wrapTextStatus = styleStatusBinary.Substring(8, 1);
            string italicStatus = styleStatusBinary.Substring(7, 1);

            // Vertical alignment is set to top on every call, whatever the mask says.
            excelService.SetCellProperty(range, CellInfo.AlignV, Excel.XlVAlign.xlVAlignTop);

            if (bold.Equals("1") && boldStatus.Equals("1"))
                excelService.SetCellProperty(range, CellInfo.Bold, true);
            else if (bold.Equals("1") && boldStatus.Equals("0"))
                excelService.SetCellProperty(range, CellInfo.Bold, false);


            if (underline.Equals("1") && underlineStatus.Equals("1"))
                excelService.SetCellProperty(range, CellInfo.Underline, true);
            else if (underline.Equals("1") && underlineStatus.Equals("0"))
                excelService.SetCellProperty(range, CellInfo.Underline, false);


            if (strikethrough.Equals("1") && strikethroughStatus.Equals("1"))
                excelService.SetCellProperty(range, CellInfo.Strikethrough, true);
            else if (strikethrough.Equals("1") && strikethroughStatus.Equals("0"))
                excelService.SetCellProperty(range, CellInfo.Strikethrough, false);

            if (wrapText.Equals("1") && wrapTextStatus.Equals("1"))
                excelService.SetCellProperty(range, CellInfo.WrapText, true);
            else if (wrapText.Equals("1") && wrapTextStatus.Equals("0"))
                excelService.SetCellProperty(range, CellInfo.WrapText, false);

            if (italic.Equals("1") && italicStatus.Equals("1"))
                excelService.SetCellProperty(range, CellInfo.Italic, true);
            else if(italic.Equals("1") && italicStatus.Equals("0"))
                excelService.SetCellProperty(range, CellInfo.Italic, false);

            // Alignment is read from mask AND style, so bits 3 and 4 both zero leave it unchanged.
            // A masked value of 8 gives left, 16 center and 24 right.
            switch (alignHStatus)
            {
                case "01":
                    excelService.SetCellProperty(range, CellInfo.AlignH, Excel.XlHAlign.xlHAlignLeft);
                    break;
                case "10":
                    excelService.SetCellProperty(range, CellInfo.AlignH, Excel.XlHAlign.xlHAlignCenter);
                    break;
                case "11":
                    excelService.SetCellProperty(range, CellInfo.AlignH, Excel.XlHAlign.xlHAlignRight);
                    break;
            }
        }

    }
}

/*
 * Mirrors one remote grid sheet into an Excel worksheet as a read-only mapped entry, and sends
 * local row and column inserts and deletes back to the grid session. InitRegion clears the
 * worksheet and requests the sheet layout. The layout sets the mapped region, at least 50 by 50
 * cells. Only then is the range content requested and written, while initializingMapping keeps
 * change events from being handled. OnEventdDisconnect applies pushed sub-commands numbered above
 * SequenceNo. OnWorksheetChange turns local structural edits into InsCol/InsRow/DelRow/DelCol
 * requests, using the selection size recorded earlier by OnSelectionChange. RowState and
 * ColumnState mark rows and columns as busy while such a change is pending in either direction.
 */
using System;
using EvbeDex.RenleTec;
using log4net;
using Newtonsoft.Json;
using Excel = Microsoft.Office.Interop.Excel;
using EvbeDex.Utils;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace EvbeDex.Entity
{
    public class OpenedSheetEntry : ConfigEntry
    {
        /// <summary>
        /// Number of rows in the last selection seen by OnSelectionChange, used as the row count of
        /// a local insert or delete; it stays zero until the first selection event, and while it is
        /// zero row changes are ignored.
        /// </summary>
        int selectedRowCount;

        /// <summary>
        /// Column counterpart of selectedRowCount, used as the column count of a local column
        /// insert or delete.
        /// </summary>
        int selectedColumnCount;

        /// <summary>
        /// Keyed by 1-based Excel column number. False means a structural change covering that
        /// column is in progress, true means it finished. A missing key counts as available in
        /// isColumnStateAvailable.
        /// </summary>
        private Hashtable ColumnState = new Hashtable();

        /// <summary>
        /// Row counterpart of ColumnState, keyed by 1-based Excel row number with the same
        /// false/true/missing meaning.
        /// </summary>
        private Hashtable RowState = new Hashtable();

        /// <summary>
        /// Lower bound on the layout column extent: a remote extent of 30 is raised to 50, so the
        /// mapped region still reaches column 51 (AY).
        /// </summary>
        private int minExtendCol = 50;

        /// <summary>
        /// Lower bound on the layout row extent, applied the same way as minExtendCol: an extent of
        /// 10 becomes 50 and the region reaches row 51.
        /// </summary>
        private int minExtendRow = 50;
        /// <summary>
        /// When true, the worksheet is protected after the content load in InitRegion completes;
        /// only the third constructor can set it to false.
        /// </summary>
        public bool protectWorksheet = true;

        /// <summary>
        /// Creates an unbound entry whose mapping starts at row 1, column 1 (A1); no config sheet
        /// row is attached.
        /// </summary>
        public OpenedSheetEntry(EditGridSession egSession) : base(egSession)
        {
            Type = Constants.EntryType_OpenService;
            ReadOnly = true;
            MappedCell_Row = 1;
            MappedCell_Col = 1;

        }

        /// <summary>
        /// Same as the first constructor, but also binds the entry to row configIndex of the config
        /// sheet, which holds its stored properties.
        /// </summary>
        public OpenedSheetEntry(EditGridSession egSession, Excel.Worksheet configSheet, int configIndex) : base(egSession)
        {
            Type = Constants.EntryType_OpenService;
            ReadOnly = true;
            MappedCell_Row = 1;
            MappedCell_Col = 1;
            SetConfigReference(configSheet, configIndex);
        }

        /// <summary>
        /// Lets the caller turn off worksheet protection. Unlike the other two constructors, it
        /// leaves MappedCell_Row and MappedCell_Col as the base constructor sets them.
        /// </summary>
        public OpenedSheetEntry(EditGridSession egSession, Excel.Worksheet configSheet, int configIndex, bool protectWorksheet) : base(egSession)
        {
            Type = Constants.EntryType_OpenService;
            ReadOnly = true;
            this.protectWorksheet = protectWorksheet;
            SetConfigReference(configSheet, configIndex);
        }

        /// <summary>
        /// Stores the selection size so a following insert or delete knows how many rows or columns
        /// it covered; it must run before the change event for the counts to be current.
        /// </summary>
        public void OnSelectionChange(Excel.Range Target)
        {
            selectedColumnCount = Target.Columns.Count;
            selectedRowCount = Target.Rows.Count;
        }

        #region On worksheet events

        /// <summary>
        /// Reads four tracked positions from the config sheet and passes them with this entry to
        /// ExcelUtils.CheckActionMadeOnWorksheet, which returns the action code that picks the case
        /// below.
        /// </summary>
        public override void OnWorksheetChange(Excel.Range Target)
        {
            // During initialization the clear and bulk writes raise change events too; returning
            // here keeps them from being forwarded as edits.
            if (initializingMapping)
            {
                return;
            }

            try
            {
                int configCurrentRow = getConfigCellValue(excelService.GetCellProperty(configSheet, configIndex, Constants.PropCol_CurrentRow, Constants.PropCol_Value));
                int configCurrentCol = getConfigCellValue(excelService.GetCellProperty(configSheet, configIndex, Constants.PropCol_CurrentColumn, Constants.PropCol_Value));
                int configRightMostRow = getConfigCellValue(excelService.GetCellProperty(configSheet, configIndex, Constants.PropCol_RightMostRow, Constants.PropCol_Value));
                int configRightMostCol = getConfigCellValue(excelService.GetCellProperty(configSheet, configIndex, Constants.PropCol_RightMostColumn, Constants.PropCol_Value));
                int action = ExcelUtils.CheckActionMadeOnWorksheet(configCurrentRow, configCurrentCol, configRightMostRow, configRightMostCol, this);
                switch (action)
                {
                    case Constants.InsertCol:
                        // With no recorded column selection nothing is sent, and the references
                        // below are not reset either.
                        if (selectedColumnCount <= 0)
                        {
                            return;
                        }
                        // If any column in the range is still busy, no request is sent but
                        // references are still reset. Example: 3 columns selected at column 4
                        // checks columns 4 to 6.
                        if (isColumnStateAvailable(Target.Column, Target.Column + selectedColumnCount - 1))
                        {
                            // Marks the columns busy until the response handler runs, so a
                            // repeated change on them is not sent twice.
                            for (int i = Target.Column; i < Target.Column + selectedColumnCount; i++)
                            {
                                ColumnState[i] = false;
                            }

                            Hashtable insColHashtable = new Hashtable();
                            insColHashtable.Add("bookRevId", BookRevId);
                            insColHashtable.Add("sheetId", SheetId);
                            // The grid side counts columns from zero: inserting at column D (4)
                            // sends col 3.
                            insColHashtable.Add("col", Target.Column - 1);
                            insColHashtable.Add("count", selectedColumnCount);

                            // Copied into a local so the handler releases exactly the columns
                            // requested, even if another selection event changes
                            // selectedColumnCount before the response arrives.
                            int columnCount = selectedColumnCount;
                            Command getInsertCommand = new Command("InsCol", insColHashtable);
                            // On response, refreshes the region and adds one to SequenceNo, so a
                            // pushed sub-command numbered at or below the new value is skipped in
                            // OnEventdDisconnect; then frees the columns.
                            getInsertCommand.Handler = delegate (JavaScriptObject jsonResponse)
                            {
                                UpdateRegion();
                                SequenceNo++;
                                for (int j = Target.Column; j < Target.Column + columnCount; j++)
                                {
                                    ColumnState[j] = true;
                                }
                            };
                            Request colRequest = new Request(getInsertCommand);
                            this.egSession.EnqueueGridRequest(colRequest);
                        }
                        // Runs whether or not a request was sent: the tracking formulas are
                        // re-anchored to A1, and the bottom-right values read before the action
                        // are stored with fresh references.
                        resetReferenceToA1();
                        updateBottomRightReference(configRightMostRow, configRightMostCol);
                        break;
                    // Row version of the column insert: same busy marking, zero-based row in the
                    // request, and count copied for the handler.
                    case Constants.InsertRow:
                        if (selectedRowCount <= 0)
                        {
                            return;
                        }
                        // Skips sending if any row from Target.Row to Target.Row +
                        // selectedRowCount - 1 is still busy; the references are still reset.
                        if (isRowStateAvailable(Target.Row, Target.Row + selectedRowCount - 1))
                        {
                            for (int i = Target.Row; i < Target.Row + selectedRowCount; i++)
                            {
                                RowState[i] = false;
                            }

                            Hashtable insRowHashtable = new Hashtable();
                            insRowHashtable.Add("bookRevId", BookRevId);
                            insRowHashtable.Add("sheetId", SheetId);
                            // Excel row 10 is sent as row 9.
                            insRowHashtable.Add("row", Target.Row - 1);
                            insRowHashtable.Add("count", selectedRowCount);

                            int rowCount = selectedRowCount;
                            Command getInsertCommand = new Command("InsRow", insRowHashtable);
                            getInsertCommand.Handler = delegate (JavaScriptObject jsonResponse)
                            {
                                // Refreshes the region, advances SequenceNo by one and frees the
                                // inserted rows.
                                UpdateRegion();
                                SequenceNo++;
                                for (int j = Target.Row; j < Target.Row + rowCount; j++)
                                {
                                    RowState[j] = true;
                                }
                            };
                            Request request = new Request(getInsertCommand);
                            this.egSession.EnqueueGridRequest(request);
                        }
                        resetReferenceToA1();
                        updateBottomRightReference(configRightMostRow, configRightMostCol);
                        break;
                    // Row deletion follows the same pattern as row insertion, but sends a DelRow
                    // command.
                    case Constants.DeleteRow:
                        if (selectedRowCount <= 0)
                        {
                            return;
                        }
                        // A deletion overlapping rows still busy from an earlier change is not
                        // forwarded.
                        if (isRowStateAvailable(Target.Row, Target.Row + selectedRowCount - 1))
                        {
                            for (int i = Target.Row; i < Target.Row + selectedRowCount; i++)
                            {
                                RowState[i] = false;
                            }
                            Hashtable delRowHashtable = new Hashtable();
                            delRowHashtable.Add("bookRevId", BookRevId);
                            delRowHashtable.Add("sheetId", SheetId);
                            delRowHashtable.Add("row", Target.Row - 1);
                            delRowHashtable.Add("count", selectedRowCount);

                            int rowCount = selectedRowCount;
                            Command getDeleteCommand = new Command("DelRow", delRowHashtable);
                            getDeleteCommand.Handler = delegate (JavaScriptObject jsonResponse)
                            {
                                // Refreshes the region, advances SequenceNo by one and frees the
                                // rows.
                                UpdateRegion();
                                SequenceNo++;
                                for (int j = Target.Row; j < Target.Row + rowCount; j++)
                                {
                                    RowState[j] = true;
                                }
                            };
                            Request request = new Request(getDeleteCommand);
                            this.egSession.EnqueueGridRequest(request);
                        }
                        resetReferenceToA1();
                        updateBottomRightReference(configRightMostRow, configRightMostCol);
                        break;
                    // Column deletion mirrors column insertion, but sends a DelCol command.
                    case Constants.DeleteCol:
                        if (selectedColumnCount <= 0)
                        {
                            return;
                        }
                        if (isColumnStateAvailable(Target.Column, Target.Column + selectedColumnCount - 1))
                        {
                            for (int i = Target.Column; i < Target.Column + selectedColumnCount; i++)
                            {
                                ColumnState[i] = false;
                            }
                            Hashtable delColHashtable = new Hashtable();
                            delColHashtable.Add("bookRevId", BookRevId);
                            delColHashtable.Add("sheetId", SheetId);
                            delColHashtable.Add("col", Target.Column - 1);
                            delColHashtable.Add("count", selectedColumnCount);

                            int columnCount = selectedColumnCount;
                            Command getDeleteCommand = new Command("DelCol", delColHashtable);
                            getDeleteCommand.Handler = delegate (JavaScriptObject jsonResponse)
                            {
                                // Refreshes the region, advances SequenceNo by one and frees the
                                // columns.
                                UpdateRegion();
                                SequenceNo++;
                                for (int j = Target.Column; j < Target.Column + columnCount; j++)
                                {
                                    ColumnState[j] = true;
                                }
                            };
                            Request colRequest = new Request(getDeleteCommand);
                            this.egSession.EnqueueGridRequest(colRequest);
                        }
                        resetReferenceToA1();
                        updateBottomRightReference(configRightMostRow, configRightMostCol);
                        break;
                    // Value edits skip the selection and busy checks and go to HandleDataChange.
                    case Constants.SetValue:
                        HandleDataChange(Target);
                        break;
                }
            }
            catch (Exception e)
            {
                // Any exception is logged at info level and not rethrown, so Excel keeps the local
                // change.
                logger.Info(e.Message);
                logger.Info(e.StackTrace);
            }
        }
        #endregion

        #region Response handler
        /// <summary>
        /// Applies the sub-commands pushed for this entry. A disabled entry ignores them. If the
        /// worksheet is gone, the entry disables itself with a remark and applies nothing.
        /// </summary>
        public override void OnEventdDisconnect(JavaScriptObject jsObject)
        {
            if (Disabled)
            {
                return;
            }
            if (isWorksheetNotFound())
            {
                Disabled = true;
                Remarks = "Disabled because the excel worksheet has been deleted";
                return;
            }
            logger.Debug(BookName + "." + SheetName+ " :: Entry #" + configIndex + " eventd disconnected");
            JavaScriptArray subCmds = (JavaScriptArray)jsObject["subCommands"];
            logger.Debug("Cell array = " + subCmds);
            if ((subCmds != null) && subCmds.Count > 0)
            {
                foreach (JavaScriptObject subCmd in subCmds)
                {
                    // Only newer sub-commands are applied: with SequenceNo at 10, seq 10 is
                    // skipped and seq 11 is applied.
                    long seq = (long)subCmd["seq"];
                    if (seq > SequenceNo)
                    {
                        string topLeftCell = String.Empty;
                        string bottomRightCell = String.Empty;
                        int type = Convert.ToInt32(subCmd["type"]);
                        switch (type)
                        {
                            case Constants.UpdateCell:
                                long sheetId = (long)subCmd["sheetId"];
                                // Cell updates for other sheets of the same book are ignored.
                                if (sheetId == SheetId)
                                {
                                    int rowIndex = convertRow_EditGridToExcel((long)subCmd["row"]);
                                    int colIndex = convertColumn_EditGridToExcel((long)subCmd["col"]);
                                    // containCell always returns true here, so every cell of the
                                    // sheet is accepted.
                                    if(containCell(rowIndex, colIndex))
                                    {
                                        // A cell outside the current region grows it. With the
                                        // bottom-right at row 51, column 51, an update at row 60,
                                        // column 5 moves it to AY60.
                                        if (rowIndex > BottomRight_Row.Value || colIndex > BottomRight_Col.Value)
                                        {
                                            int newBottomRightRow = rowIndex > BottomRight_Row.Value ? rowIndex : BottomRight_Row.Value;
                                            int newBottomRightColumn = colIndex > BottomRight_Col.Value ? colIndex : BottomRight_Col.Value;
                                            String newBottomRightCell = ExcelUtils.ConvertColumnNoToAB(newBottomRightColumn) + newBottomRightRow;
                                            // The bottom-right is stored as CELL formulas, so
                                            // Excel keeps it pointing at the same cell when rows
                                            // or columns shift; doubling apostrophes keeps a sheet
                                            // name like Q1's Data valid as 'Q1''s Data'!.
                                            excelService.SetCellProperty(configSheet, configIndex, Constants.PropCol_RightMostRow, Constants.PropCol_Value, "=CELL(\"row\", '" + Worksheet.Name.Replace("'", "''") + "'!" + newBottomRightCell + ")");
                                            excelService.SetCellProperty(configSheet, configIndex, Constants.PropCol_RightMostColumn, Constants.PropCol_Value, "=CELL(\"col\", '" + Worksheet.Name.Replace("'", "''") + "'!" + newBottomRightCell + ")");
                                            updateBottomRightReference(newBottomRightRow, newBottomRightColumn);
                                        }
                                        // The cell key is false while the value is written and
                                        // true afterwards; if the write throws, it stays false and
                                        // the exception leaves this method.
                                        CellState[ConfigEntry.getCellStateKey(rowIndex, colIndex)] = false;
                                        String updatedText = (string)subCmd["text"];
                                        long valueType = subCmd.ContainsKey("vtype") ? (long)subCmd["vtype"] : -1;
                                        // Keeps "text" when it is non-empty and starts with an
                                        // apostrophe, or when vtype is 60; otherwise takes
                                        // "rtext". A missing vtype counts as -1, and empty text
                                        // always falls back to "rtext".
                                        updatedText = (updatedText != string.Empty && ((updatedText.Substring(0, 1) == "'") || (valueType == 60))) ? updatedText : (string)subCmd["rtext"];
                                        excelService.SetCellProperty(Worksheet, rowIndex, colIndex, Constants.PropCol_Value, updatedText);
                                        CellState[ConfigEntry.getCellStateKey(rowIndex, colIndex)] = true;
                                    }
                                }
                                break;
                            case Constants.ResizeCell:
                                HandleCellSizeUpdate(subCmd);
                                break;
                            case Constants.ChgAttr:
                                // Style changes are applied against the whole mapped Excel range.
                                HandleStyleUpdate(subCmd, getRangeOnExcel());
                                break;
                            case Constants.ClearRange:
                                // Bounds are converted to Excel numbers and joined into A1 form:
                                // column 3, row 5 becomes C5.
                                int startColumn = convertColumn_EditGridToExcel((long)subCmd["startCol"]);
                                int startRow = convertRow_EditGridToExcel((long)subCmd["startRow"]);
                                int endColumn = convertColumn_EditGridToExcel((long)subCmd["endCol"]);
                                int endRow = convertRow_EditGridToExcel((long)subCmd["endRow"]);
                                long clearType = (long)subCmd["clearType"];
                                topLeftCell = ExcelUtils.ConvertColumnNoToAB(startColumn) + startRow;
                                bottomRightCell = ExcelUtils.ConvertColumnNoToAB(endColumn) + endRow;
                                // Any clear type other than these two is ignored.
                                switch (clearType)
                                {
                                    case EditGridSpreadsheet.EG_RANGE_CLEAR_TYPE_CONTENT_ONLY:
                                        ClearRangeContentAtOnce(topLeftCell, bottomRightCell);
                                        break;
                                    case EditGridSpreadsheet.EG_RANGE_CLEAR_TYPE_CONTENT_STYLE:
                                        ClearRangeContentStyleAtOnce(topLeftCell, bottomRightCell);
                                        break;
                                }
                                break;
                            case Constants.DelRow:
                                // Compares the converted from and to. From 8, to 5 deletes 3 rows
                                // starting at row 5. From 5, to 8 inserts 3 rows at row 5. Equal
                                // values change nothing.
                                double editGridFromRow = convertRow_EditGridToExcel((long)subCmd["from"]);
                                double editGridToRow = convertRow_EditGridToExcel((long)subCmd["to"]);
                                if (editGridFromRow > editGridToRow)
                                {
                                    // The affected rows are busy during the Excel call, so the
                                    // change event it raises fails isRowStateAvailable and is not
                                    // sent back as a new request.
                                    for (int i = (int)(editGridToRow); i < (int)(editGridFromRow); i++)
                                    {
                                        RowState[i] = false;
                                    }
                                    excelService.DeleteRows(Worksheet, editGridToRow, editGridFromRow - editGridToRow, Excel.XlDeleteShiftDirection.xlShiftUp);
                                    for (int i = (int)(editGridToRow); i < (int)(editGridFromRow); i++)
                                    {
                                        RowState[i] = true;
                                    }
                                }
                                else if (editGridFromRow < editGridToRow)
                                {
                                    for (int i = (int)(editGridFromRow); i < (int)(editGridToRow); i++)
                                    {
                                        RowState[i] = false;
                                    }
                                    excelService.InsertRows(Worksheet, editGridFromRow, editGridToRow - editGridFromRow, Excel.XlInsertShiftDirection.xlShiftDown);
                                    for (int i = (int)(editGridFromRow); i < (int)(editGridToRow); i++)
                                    {
                                        RowState[i] = true;
                                    }
                                }
                                break;
                            case Constants.DelCol:
                                // Column counterpart of the row case: from above to deletes (from
                                // - to) columns shifting left, from below to inserts shifting
                                // right, and equal does nothing.
                                double editGridFromColumn = convertColumn_EditGridToExcel((long)subCmd["from"]);
                                double editGridToColumn = convertColumn_EditGridToExcel((long)subCmd["to"]);
                                if (editGridFromColumn > editGridToColumn)
                                {
                                    // Columns are busy during the Excel call, for the same reason
                                    // as the rows above.
                                    for (int i = (int)(editGridToColumn); i < (int)(editGridFromColumn); i++)
                                    {
                                        ColumnState[i] = false;
                                    }
                                    excelService.DeleteColumns(Worksheet, editGridToColumn, editGridFromColumn - editGridToColumn, Excel.XlDeleteShiftDirection.xlShiftToLeft);
                                    for (int i = (int)(editGridToColumn); i < (int)(editGridFromColumn); i++)
                                    {
                                        ColumnState[i] = true;
                                    }
                                }
                                else if (editGridFromColumn < editGridToColumn)
                                {
                                    for (int i = (int)(editGridFromColumn); i < (int)(editGridToColumn); i++)
                                    {
                                        ColumnState[i] = false;
                                    }
                                    excelService.InsertColumns(Worksheet, editGridFromColumn, editGridToColumn - editGridFromColumn, Excel.XlInsertShiftDirection.xlShiftToRight);
                                    for (int i = (int)(editGridFromColumn); i < (int)(editGridToColumn); i++)
                                    {
                                        ColumnState[i] = true;
                                    }
                                }
                                break;
                        }

                        // SequenceNo moves to this seq unless a "nop" field is present and
                        // non-zero; without the field the sequence always advances.
                        bool advanceSequence = subCmd.ContainsKey("nop") ? (long)subCmd["nop"] == 0 : true;
                        if (advanceSequence)
                        {
                            SequenceNo = seq;
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns true at once if the entry is already enabled, and false with a message if its
        /// worksheet was deleted.
        /// </summary>
        public override bool EnableEntry()
        {
            if (!Disabled)
            {
                return true;
            }
            if (isWorksheetNotFound())
            {
                MessageBox.Show("Unable to activate the selected mapping as the excel worksheet has been deleted");
                return false;
            }
            bool enableSuccessfully = false;
            logger.Info("Entry #" + configIndex + " is going to be Enabled");
            try
            {
                global::RenleTec.API.Client.Spreadsheet spreadsheet = EditGridExcelAddin.Session.GetSpreadsheetByBookId(BookId);
                string spreadsheetPermission = ExcelUtils.ReadEditGridSpreadsheetPermission(spreadsheet);
                // Only permission strings ending in one of these three texts allow enabling; any
                // other value shows the unavailable message and returns false.
                if (spreadsheetPermission.EndsWith("Read Only") || spreadsheetPermission.EndsWith("Read and Protected Write") || spreadsheetPermission.EndsWith("Read and Write"))
                {
                    // Takes the current revision id, saves the enabled state, then starts
                    // MappingInitializer with this entry alone to reload its region.
                    BookRevId = spreadsheet.SpreadsheetRevisionId;
                    Disabled = false;
                    excelService.UpdateConfig(configSheet, this);
                    List<ConfigEntry> initMappingList = new List<ConfigEntry>();
                    initMappingList.Add(this);
                    MappingInitializer mpInit = new MappingInitializer(initMappingList, Workbook);
                    mpInit.StartInitializeMappings();
                    Remarks = "";
                    enableSuccessfully = true;
                }
                else
                {
                    MessageBox.Show("Unable to activate the selected mapping as the mapped spreadsheet is unavailable");
                }
            }
            catch (global::RenleTec.API.Client.RenleTecServiceException)
            {
                // Only this service exception is caught; other exceptions leave the method.
                MessageBox.Show("Unable to activate the selected mapping as the mapped spreadsheet is unavailable");
            }
            return enableSuccessfully;
        }

        /// <summary>
        /// Loads the region in two chained requests. The content request is built inside the layout
        /// handler because getRangeOnEditGrid depends on the bottom-right that the layout sets.
        /// onFailure is attached only to the first request.
        /// </summary>
        public override void InitRegion(OnInitCompleted onComplete, Request.onFailureHandler onFailure, int passingIndex)
        {
            // This flag stays set until the content callback finishes, so the local clear and the
            // bulk writes are not forwarded as edits. If a request fails before then, the flag
            // stays set; a layout error clears it.
            initializingMapping = true;
            logger.Debug("Subscribed sheet Initializing Region ....");
            // Clear value on Excel
            excelService.WriteRange(Worksheet.Cells, System.Type.Missing, "");
            Request request = new Request();
            Hashtable checkOutHashtable = new Hashtable();
            checkOutHashtable.Add("bookRevId", BookRevId);
            Command checkOutLayoutCommand = new Command("CheckOutLayout", checkOutHashtable);
            checkOutLayoutCommand.Handler = delegate(JavaScriptObject checkOutLayoutResponse)
             {
                 // A type of -1 means the layout failed: the entry is disabled and saved, and
                 // onComplete still runs so the caller can move on to the next index.
                 if (Convert.ToInt32(checkOutLayoutResponse["type"]) == -1)
                 {
                     logger.Debug("Error loading data: " + checkOutLayoutResponse["reason"]);

                     Disabled = true;
                     excelService.UpdateConfig(configSheet, this);
                     initializingMapping = false;
                     if (onComplete != null)
                     {
                         onComplete(passingIndex);
                     }

                     return;
                 }
                 else
                 {
                     // Records the layout sequence here and in the session, so pushed sub-commands
                     // at or below it are skipped.
                     SequenceNo = Convert.ToInt32(checkOutLayoutResponse["seq"]);
                     egSession.UpdateSequenceNo(BookRevId, SequenceNo);
                     // Must run before getRangeOnEditGrid below, since it sets BottomRight_Row and
                     // BottomRight_Col from the layout extents.
                     handleLinkedSheet_CheckOutLayoutResponse(checkOutLayoutResponse);
                     Request reqCheckOutContent = new Request();
                     Hashtable checkOutRangeContentHashTable = new Hashtable();
                     checkOutRangeContentHashTable.Add("bookRevId", BookRevId);
                     checkOutRangeContentHashTable.Add("sheetId", SheetId);
                     checkOutRangeContentHashTable.Add("range", getRangeOnEditGrid());
                     Command getChkRangeContentCommand = new Command("CheckOutRangeContent", checkOutRangeContentHashTable);
                     getChkRangeContentCommand.Handler = delegate(JavaScriptObject jsonContentReqResponse)
                     {
                         // The worksheet is taken before the content is written; protection, when
                         // enabled, is applied only after onComplete returns.
                         Excel.Worksheet workSheet = GetWorksheet();
                         InitCallBackForCheckOutRangeContent(jsonContentReqResponse);
                         initializingMapping = false;
                         if (onComplete != null)
                         {
                             onComplete(passingIndex);
                         }
                         if (protectWorksheet)
                         {
                             excelService.ProtectWorksheet(workSheet);
                         }
                     };
                     reqCheckOutContent.addCommand(getChkRangeContentCommand);
                     egSession.EnqueueGridRequest(reqCheckOutContent);
                 }
             };
            request.addCommand(checkOutLayoutCommand);
            request.onFailure = onFailure;
            egSession.EnqueueGridRequest(request);
        }

        /// <summary>
        /// Writes the checked-out content into the worksheet. An error response disables the entry,
        /// and shows a message only if it was still enabled.
        /// </summary>
        public void InitCallBackForCheckOutRangeContent(JavaScriptObject checkoutRangeContentResponse)
        {
            if (Convert.ToInt32(checkoutRangeContentResponse["type"]) == -1)
            {
                logger.Debug("Error loading data: " + checkoutRangeContentResponse["reason"]);
                if (!Disabled)
                {
                    MessageBox.Show("The requested spreadsheet is no longer available, mapping will be disabled.");
                    Disabled = true;
                    excelService.UpdateConfig(configSheet, this);
                }
            }
            else
            {
                // Clear value on Excel
                excelService.UnprotectWorksheet(GetWorksheet());
                // Unprotects the sheet and clears values and styles from A1 to the bottom-right
                // before writing; with the bottom-right at row 51, column 51 that is A1:AY51.
                ClearRangeContentStyleAtOnce("A1", ExcelUtils.ConvertColumnNoToAB(BottomRight_Col.Value) + BottomRight_Row.Value);
                JavaScriptArray subCmds = (JavaScriptArray)checkoutRangeContentResponse["subCommands"];
                writeToRegion(subCmds, true);
                UpdateRegion();
            }
        }

        public override bool containCell(double row, double col)
        {
            // The whole worksheet belongs to this mapping, so no cell is filtered out.
            return true;
        }

        public override string getRangeOnEditGrid()
        {
            // Zero-based form of the region: bottom-right row 51, column 51 gives R0C0:R50C50.
            return ("R0C0:R" + (BottomRight_Row.Value - 1) + "C" + (BottomRight_Col.Value - 1));
        }

        /// <summary>
        /// Checks from and to inclusive and returns false at the first busy row; rows never
        /// recorded count as available, and from greater than to returns true.
        /// </summary>
        private bool isRowStateAvailable(int from, int to) {
            bool available = true;
            for (int i = from; i <= to; i++) {
                if (RowState.ContainsKey(i) && (false == (bool)RowState[i])) {
                    available = false;
                    break;
                }
            }
            return available;
        }

        /// <summary>
        /// Column counterpart of isRowStateAvailable, with the same inclusive bounds and handling
        /// of missing keys.
        /// </summary>
        private bool isColumnStateAvailable(int from, int to) {
            bool available = true;
            for (int i = from; i <= to; i++) {
                if (ColumnState.ContainsKey(i) && (false == (bool)ColumnState[i])) {
                    available = false;
                    break;
                }
            }
            return available;
        }

        /// <summary>
        /// Pairs each given number with the reference read back from the config sheet's reference
        /// column, replacing both CellInfo values.
        /// </summary>
        private void updateBottomRightReference(int row, int col) {
            BottomRight_Row = new CellInfo(row, excelService.GetCellProperty(configSheet, configIndex, Constants.PropCol_RightMostRow, Constants.PropCol_Reference));
            BottomRight_Col = new CellInfo(col, excelService.GetCellProperty(configSheet, configIndex, Constants.PropCol_RightMostColumn, Constants.PropCol_Reference));
        }

        /// <summary>
        /// Writes CELL formulas that point at A1 into the reference column of column 1 and of the
        /// current row and column properties, with apostrophes in SheetName doubled.
        /// </summary>
        private void resetReferenceToA1() {
            excelService.SetCellProperty(configSheet, configIndex, 1, Constants.PropCol_Reference, "=CELL(\"address\", '" + SheetName.Replace("'", "''") + "'!A1)");
            excelService.SetCellProperty(configSheet, configIndex, Constants.PropCol_CurrentRow, Constants.PropCol_Reference, "=CELL(\"row\", '" + SheetName.Replace("'", "''") + "'!A1)");
            excelService.SetCellProperty(configSheet, configIndex, Constants.PropCol_CurrentColumn, Constants.PropCol_Reference, "=CELL(\"col\", '" + SheetName.Replace("'", "''") + "'!A1)");
        }

        /// <summary>
        /// Applies the layout response: size changes go to HandleCellSizeUpdate, and the entry of
        /// the layout matching SheetId sets the mapped region.
        /// </summary>
        private void handleLinkedSheet_CheckOutLayoutResponse(JavaScriptObject jsonResponse)
        {
            JavaScriptArray subCmds = (JavaScriptArray)jsonResponse["subCommands"];
            foreach (JavaScriptObject subCmd in subCmds)
            {
                int type = Convert.ToInt32(subCmd["type"]);
                switch (type)
                {
                    case Constants.ResizeCell:
                        HandleCellSizeUpdate(subCmd);
                        break;
                    case Constants.UpdateLayout:
                        JavaScriptArray sheets = (JavaScriptArray)subCmd["sheets"];
                        Excel.Range cellRange = null;
                        foreach (JavaScriptObject sheet in sheets)
                        {
                            // Only the layout entry whose id equals SheetId is used; with no
                            // match, cellRange stays null.
                            if (Convert.ToInt64(sheet["id"]) == SheetId)
                            {
                                // If Column less than Min Column or Row less than Min Row
                                int extendColIndex = Convert.ToInt32(sheet["extentCol"]);
                                int extendRowIndex = Convert.ToInt32(sheet["extentRow"]);
                                // Example: extentCol 30, extentRow 120 becomes 50 and 120, giving
                                // mappedRange R0C0:R120C50. The bottom-right becomes AY121, so
                                // BottomRight is row 121, column 51.
                                if (extendColIndex < minExtendCol)
                                {
                                    extendColIndex = minExtendCol;
                                }
                                if (extendRowIndex < minExtendRow)
                                {
                                    extendRowIndex = minExtendRow;
                                }
                                mappedRange = "R0C0:R" + extendRowIndex + "C" + extendColIndex;
                                String to = ExcelUtils.ConvertColumnNoToAB(extendColIndex + 1) + (extendRowIndex + 1);
                                cellRange = excelService.Get_Range(GetWorksheet(), "A1", to);
                                // Stores the bottom-right as CELL formulas on the config sheet, so
                                // Excel shifts it along with rows and columns. The numbers kept in
                                // BottomRight are the extents plus one.
                                excelService.SetCellProperty(configSheet, configIndex, Constants.PropCol_RightMostRow, Constants.PropCol_Value, "=CELL(\"row\", '" + Worksheet.Name.Replace("'", "''") + "'!" + to + ")");
                                excelService.SetCellProperty(configSheet, configIndex, Constants.PropCol_RightMostColumn, Constants.PropCol_Value, "=CELL(\"col\", '" + Worksheet.Name.Replace("'", "''") + "'!" + to + ")");
                                BottomRight_Row = new CellInfo(extendRowIndex + 1, excelService.GetCellProperty(configSheet, configIndex, Constants.PropCol_RightMostRow, Constants.PropCol_Reference));
                                BottomRight_Col = new CellInfo(extendColIndex + 1, excelService.GetCellProperty(configSheet, configIndex, Constants.PropCol_RightMostColumn, Constants.PropCol_Reference));
                            }
                        }
                        // Every cell in the mapped range is marked available. If the layout had no
                        // sheet with this id, cellRange is null and nothing is marked.
                        if (cellRange != null)
                        foreach (Excel.Range singleCell in cellRange)
                        {
                            // Each cell's key is built from its own row and column properties, so
                            // the marked keys match those used by UpdateCell handling.
                            CellState[ConfigEntry.getCellStateKey((int)excelService.GetCellProperty(singleCell, Constants.PropRow), (int)excelService.GetCellProperty(singleCell, Constants.PropCol))] = true;
                        }
                        break;
                }
            }
        }
    }
}

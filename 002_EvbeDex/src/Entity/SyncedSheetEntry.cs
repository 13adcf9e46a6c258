/*
 * Keeps a rectangular region of an Excel worksheet in step with a sheet on a remote grid service.
 * The region's corners are stored as CELL formulas in columns 2 to 5 of one row of a config sheet.
 * InitRegion loads the layout and then the region content through queued requests, fills the
 * sheet, subscribes to book-revision updates and starts a change checker whose callback is
 * OnWorksheetChange. Remote changes arrive in OnEventdDisconnect, which applies each subcommand
 * newer than SequenceNo under a mutex, shifting, clearing or writing cells and then re-reading the
 * region into the change-checking table. Local structural edits lock the affected indexes in
 * RowState or ColumnState until the server replies, and OnSelectionChange supplies how many rows
 * or columns such an edit spans.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EvbeDex.Utils;
using EvbeDex.RenleTec;
using System.Windows.Forms;

using log4net;
using Newtonsoft.Json;

using Extensibility;
using EvbeDex;

using Excel = Microsoft.Office.Interop.Excel;
using EvbeDex.Entity;
using RenleTec.API.Client;

namespace EvbeDex.Entity
{
    /// <summary>
    /// One mapping entry of type SYNCED_SHEET. The corner CellInfo values, SequenceNo, CellState,
    /// the change checker and excelService used throughout are inherited from ConfigEntry.
    /// </summary>
    public class SyncedSheetEntry : ConfigEntry
    {
        public const int MAX_CELLS_COUNT = 200;
        /// <summary>
        /// Size of the latest selection, set by OnSelectionChange. The row and column insert and
        /// delete branches of OnWorksheetChange use these counts as the count sent to the server
        /// and as the span of indexes they lock.
        /// </summary>
        int selectedRowCount = 0;
        int selectedColumnCount = 0;
        /// <summary>
        /// When true, InitRegion protects the worksheet after the first content load.
        /// InitCallBackForCheckOutRangeContent unprotects it before writing.
        /// </summary>
        public bool protectWorksheet = false;
        /// <summary>
        /// Per-index locks keyed by Excel column number (ColumnState) or row number (RowState). An
        /// entry is false while a structural change covering that index is pending or being
        /// applied, and true afterwards. An index with no key counts as unlocked.
        /// </summary>
        System.Collections.Hashtable ColumnState = new System.Collections.Hashtable();
        System.Collections.Hashtable RowState = new System.Collections.Hashtable();

        private int minExtendCol = 50;
        private int minExtendRow = 50;
        /// <summary>
        /// Creates an entry with no config row attached. Its mapped cell starts at row 1, column 1,
        /// it is writable, and change checking is on.
        /// </summary>
        public SyncedSheetEntry(EditGridSession egSession)
            : base(egSession)
        {
            this.Type = SYNCED_SHEET;
            this.ReadOnly = false;
            checkExcelChange = true;
            MappedCell_Row = 1;
            MappedCell_Col = 1;
        }

        /// <summary>
        /// Same defaults as the first constructor. It then binds the entry to row configIndex of
        /// configSheet, where the region's corner formulas are stored.
        /// </summary>
        public SyncedSheetEntry(EditGridSession egSession, Excel.Worksheet configSheet, int configIndex)
            : base(egSession)
        {
            this.Type = SYNCED_SHEET;

            this.ReadOnly = false;
            checkExcelChange = true;
            MappedCell_Row = 1;
            MappedCell_Col = 1;
            this.SetConfigReference(configSheet, configIndex);
        }

        /// <summary>
        /// Binds the entry to its config row and records whether the worksheet should be protected
        /// once InitRegion has loaded the content.
        /// </summary>
        public SyncedSheetEntry(EditGridSession egSession, Excel.Worksheet configSheet, int configIndex, bool protectWorksheet)
            : base(egSession)
        {
            this.Type = SYNCED_SHEET;
            this.ReadOnly = false;
            checkExcelChange = true;

            this.protectWorksheet = protectWorksheet;
            this.SetConfigReference(configSheet, configIndex);
        }

        /// <summary>
        /// Stores the selection's row and column counts so that a following insert or delete knows
        /// how many indexes it spans.
        /// </summary>
        public void OnSelectionChange(Excel.Range Target)
        {
            this.selectedColumnCount = Target.Columns.Count;
            this.selectedRowCount = Target.Rows.Count;
        }

        /// <summary>
        /// Change-checker callback. It does nothing while initializingMapping is set, so the writes
        /// InitRegion makes during loading are not pushed back. Any exception is logged at Info
        /// level and swallowed, so a failing push never reaches the checker.
        /// </summary>
        public override void OnWorksheetChange(Excel.Range Target)
        {
            if (!this.initializingMapping)
            {
                try
                {
                    Excel.Worksheet config = this.configSheet;

                    getConfigCellValue(excelService.GetCellProperty(config, this.configIndex, 2, ExcelService.VALUE2));
                    getConfigCellValue(excelService.GetCellProperty(config, this.configIndex, 3, ExcelService.VALUE2));
                    getConfigCellValue(excelService.GetCellProperty(config, this.configIndex, 4, ExcelService.VALUE2));
                    getConfigCellValue(excelService.GetCellProperty(config, this.configIndex, 5, ExcelService.VALUE2));

                    int key = (int)WORKSHEET_CHANGE_KEY.DATA_CHANGE;
                    switch (key)
                    {
                        // Row insertion sends InsRow for the selected rows, unless any of those
                        // rows is still locked by an earlier pending row operation.
                        case (int)WORKSHEET_CHANGE_KEY.INSERT_ROW_OP:
                            // With an empty selection there is nothing to send, and the method
                            // returns before both the change-checking refresh and
                            // resetAddressReferences below.
                            if (this.selectedRowCount <= 0)
                            {
                                return;
                            }
                            // Locked rows block a second request over the same rows until the
                            // first reply unlocks them; in that case only the refresh block below
                            // runs.
                            if (isRowStateAvailable(Target.Row, Target.Row + this.selectedRowCount - 1))
                            {
                                // The rows are locked before the request is queued, so another
                                // edit over them cannot queue its own request before the reply
                                // arrives.
                                for (int i = Target.Row; i < Target.Row + this.selectedRowCount; i++)
                                {
                                    RowState[i] = false;
                                }

                                System.Collections.Hashtable reqArgs2 = new System.Collections.Hashtable();
                                // bookRevId and sheetId identify the remote sheet; each row and
                                // column command in this class carries the same pair.
                                reqArgs2.Add("bookRevId", BookRevId);
                                reqArgs2.Add("sheetId", SheetId);
                                // The server counts rows from zero, so Excel row 5 is sent as row
                                // 4.
                                reqArgs2.Add("row", Target.Row - 1);
                                reqArgs2.Add("count", this.selectedRowCount);
                                int rowCount = this.selectedRowCount;
                                EvbeDex.RenleTec.Command insertRow = new EvbeDex.RenleTec.Command("InsRow", reqArgs2);
                                // This handler runs when the server replies. It refreshes the
                                // region, advances SequenceNo past the server's own echo of this
                                // change, and then unlocks the rows locked above; rowCount keeps
                                // their number whatever the selection is by then.
                                insertRow.Handler = delegate(Newtonsoft.Json.JavaScriptObject jsonResponse)
                                {
                                    UpdateRegion();

                                    SequenceNo++;
                                    for (int i = Target.Row; i < Target.Row + rowCount; i++)
                                    {
                                        RowState[i] = true;
                                    }

                                };
                                EvbeDex.RenleTec.Request insertRowReq = new EvbeDex.RenleTec.Request(insertRow);
                                // The request is queued rather than sent inline. The handler reads
                                // Target.Row only when the reply arrives.
                                egSession.EnqueueGridRequest(insertRowReq);
                            }
                            {
                                // This block runs whether or not a request was queued. It re-reads
                                // every cell of the region into the change-checking table, so the
                                // current contents become the new baseline.
                                for (int i = TopLeft_Row.Value; i <= BottomRight_Row.Value; i++)
                                {
                                    for (int j = TopLeft_Col.Value; j <= BottomRight_Col.Value; j++)
                                    {
                                        UpdateChangeCheckingTable(i, j, (String)excelService.GetCellProperty(Worksheet, i, j, (int)ConfigEntry.CELL_PROPERT_KEY.CELL_EDITGRID_SHOW_TEXT));
                                    }
                                }
                            }
                            // Inserting or deleting cells makes Excel rewrite the formulas that
                            // refer to them. This call writes the stored corner references back
                            // into config columns 2 to 5.
                            resetAddressReferences();
                            break;
                        // Row deletion mirrors the insertion case with a DelRow command. The row
                        // sent is again the zero-based first selected row.
                        case (int)WORKSHEET_CHANGE_KEY.DELETE_ROW_OP:
                            if (this.selectedRowCount <= 0)
                            {
                                return;
                            }
                            if (isRowStateAvailable(Target.Row, Target.Row + this.selectedRowCount - 1))
                            {
                                for (int i = Target.Row; i < Target.Row + this.selectedRowCount; i++)
                                {
                                    RowState[i] = false;
                                }

                                System.Collections.Hashtable reqArgs2 = new System.Collections.Hashtable();
                                reqArgs2.Add("bookRevId", BookRevId);
                                reqArgs2.Add("sheetId", SheetId);
                                reqArgs2.Add("row", Target.Row - 1);
                                reqArgs2.Add("count", this.selectedRowCount);
                                int rowCount = this.selectedRowCount;
                                EvbeDex.RenleTec.Command deleteRow = new EvbeDex.RenleTec.Command("DelRow", reqArgs2);
                                // Reply handling matches InsRow: it refreshes the region, steps
                                // SequenceNo, and unlocks the captured count of rows starting at
                                // Target.Row.
                                deleteRow.Handler = delegate(Newtonsoft.Json.JavaScriptObject jsonResponse)
                                {
                                    UpdateRegion();

                                    SequenceNo++;
                                    for (int i = Target.Row; i < Target.Row + rowCount; i++)
                                    {
                                        RowState[i] = true;
                                    }

                                };
                                EvbeDex.RenleTec.Request deleteRowReq = new EvbeDex.RenleTec.Request(deleteRow);
                                egSession.EnqueueGridRequest(deleteRowReq);
                            }
                            {
                                for (int i = TopLeft_Row.Value; i <= BottomRight_Row.Value; i++)
                                {
                                    for (int j = TopLeft_Col.Value; j <= BottomRight_Col.Value; j++)
                                    {
                                        UpdateChangeCheckingTable(i, j, (String)excelService.GetCellProperty(Worksheet, i, j, (int)ConfigEntry.CELL_PROPERT_KEY.CELL_EDITGRID_SHOW_TEXT));
                                    }
                                }
                            }
                            resetAddressReferences();
                            break;
                        // Column insertion follows the row pattern, with ColumnState locks, an
                        // InsCol command and a zero-based col; Excel column 3 is sent as 2.
                        case (int)WORKSHEET_CHANGE_KEY.INSERT_COLUMN_OP:
                            if (this.selectedColumnCount <= 0)
                            {
                                return;
                            }
                            if (isColumnStateAvailable(Target.Column, Target.Column + this.selectedColumnCount - 1))
                            {
                                for (int i = Target.Column; i < Target.Column + this.selectedColumnCount; i++)
                                {
                                    ColumnState[i] = false;
                                }

                                System.Collections.Hashtable reqArgs2 = new System.Collections.Hashtable();
                                reqArgs2.Add("bookRevId", BookRevId);
                                reqArgs2.Add("sheetId", SheetId);
                                reqArgs2.Add("col", Target.Column - 1);
                                reqArgs2.Add("count", this.selectedColumnCount);

                                // Copied so that the handler unlocks exactly the columns locked
                                // here, even if the selection changes before the reply.
                                int columnCount = this.selectedColumnCount;
                                EvbeDex.RenleTec.Command insertCol = new EvbeDex.RenleTec.Command("InsCol", reqArgs2);
                                insertCol.Handler = delegate(Newtonsoft.Json.JavaScriptObject jsonResponse)
                                {
                                    UpdateRegion();

                                    SequenceNo++;
                                    for (int i = Target.Column; i < Target.Column + columnCount; i++)
                                    {
                                        ColumnState[i] = true;
                                    }
                                };

                                EvbeDex.RenleTec.Request insertColReq = new EvbeDex.RenleTec.Request(insertCol);
                                egSession.EnqueueGridRequest(insertColReq);
                            }
                            {
                                for (int i = TopLeft_Row.Value; i <= BottomRight_Row.Value; i++)
                                {
                                    for (int j = TopLeft_Col.Value; j <= BottomRight_Col.Value; j++)
                                    {
                                        UpdateChangeCheckingTable(i, j, (String)excelService.GetCellProperty(Worksheet, i, j, (int)ConfigEntry.CELL_PROPERT_KEY.CELL_EDITGRID_SHOW_TEXT));
                                    }
                                }
                            }
                            resetAddressReferences();
                            break;
                        // Column deletion sends DelCol and uses the same locking, reply handling
                        // and refresh as column insertion.
                        case (int)WORKSHEET_CHANGE_KEY.DELETE_COLUMN_OP:
                            if (this.selectedColumnCount <= 0)
                            {
                                return;
                            }
                            if (isColumnStateAvailable(Target.Column, Target.Column + this.selectedColumnCount - 1))
                            {
                                for (int i = Target.Column; i < Target.Column + this.selectedColumnCount; i++)
                                {
                                    ColumnState[i] = false;
                                }

                                System.Collections.Hashtable reqArgs2 = new System.Collections.Hashtable();
                                reqArgs2.Add("bookRevId", BookRevId);
                                reqArgs2.Add("sheetId", SheetId);
                                reqArgs2.Add("col", Target.Column - 1);
                                reqArgs2.Add("count", this.selectedColumnCount);

                                int columnCount = this.selectedColumnCount;
                                EvbeDex.RenleTec.Command deleteCol = new EvbeDex.RenleTec.Command("DelCol", reqArgs2);
                                deleteCol.Handler = delegate(Newtonsoft.Json.JavaScriptObject jsonResponse)
                                {
                                    UpdateRegion();

                                    SequenceNo++;
                                    for (int i = Target.Column; i < Target.Column + columnCount; i++)
                                    {
                                        ColumnState[i] = true;
                                    }
                                };

                                EvbeDex.RenleTec.Request deleteColReq = new EvbeDex.RenleTec.Request(deleteCol);
                                egSession.EnqueueGridRequest(deleteColReq);
                            }
                            {
                                for (int i = TopLeft_Row.Value; i <= BottomRight_Row.Value; i++)
                                {
                                    for (int j = TopLeft_Col.Value; j <= BottomRight_Col.Value; j++)
                                    {
                                        UpdateChangeCheckingTable(i, j, (String)excelService.GetCellProperty(Worksheet, i, j, (int)ConfigEntry.CELL_PROPERT_KEY.CELL_EDITGRID_SHOW_TEXT));
                                    }
                                }
                            }
                            resetAddressReferences();
                            break;
                        // Plain cell edits are handed to HandleDataChange.
                        case (int)WORKSHEET_CHANGE_KEY.DATA_CHANGE:
                            HandleDataChange(Target);
                            break;
                    }
                }
                catch (Exception e)
                {
                    logger.Info(e.Message);
                    logger.Info(e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Applies remote changes pushed for this book revision;
        /// InitCallBackForCheckOutRangeContent registers this method through
        /// SubscribeToBookrevUpdate. A disabled entry ignores updates. If the target worksheet is
        /// gone, the entry disables itself with a remark and applies nothing.
        /// </summary>
        public override void OnEventdDisconnect(Newtonsoft.Json.JavaScriptObject jsObject)
        {

            if (this.Disabled)
            {
                return;
            }
            if (isWorksheetNotFound())
            {
                this.Disabled = true;
                this.Remarks = "Disabled because the excel worksheet has been deleted";
                return;
            }

            logger.Debug(BookName + "." + SheetName + " :: Entry #" + this.configIndex + " eventd disconnected");
            // When subCommands is missing or empty, nothing is applied and SequenceNo stays as it
            // is.
            JavaScriptArray subCommands = (JavaScriptArray)jsObject["subCommands"];
            if (subCommands != null && subCommands.Count > 0)
            {
                foreach (JavaScriptObject subCommand in subCommands)
                {
                    // Only commands newer than SequenceNo are applied, so commands already seen
                    // are skipped. Example: with SequenceNo at 41, commands with seq 40 and 41 are
                    // skipped and 42 is applied.
                    long seq = (long)subCommand["seq"];
                    if (seq > SequenceNo)
                    {
                        // Used only by the clear-range case, to build A1-style addresses.
                        String rangeStartAddress = String.Empty, rangeEndAddress = String.Empty;

                        // Every branch of the switch changes the sheet or the mapping bounds under
                        // this mutex. The finally block releases it even when a branch throws.
                        this.GetMutex();
                        try
                        {

                        logger.Debug("-------------- EventD disconnect ------------");
                        logger.Debug("Top left :: " + ExcelUtils.ConvertColumnNoToAB(TopLeft_Col.Value) + TopLeft_Row.Value);
                        logger.Debug("Bottom Right :: " + ExcelUtils.ConvertColumnNoToAB(BottomRight_Col.Value) + BottomRight_Row.Value);
                        logger.Debug("----------------------------------------------");
                        // Dispatches on the numeric type of the subcommand. A type not listed
                        // changes nothing on the sheet but still advances SequenceNo below.
                        switch (Convert.ToInt32(subCommand["type"]))
                        {
                            case EditGridSpreadsheet.EG_TYPE_CELL_VALUE:
                                // Commands for another sheet of the same book are ignored.
                                long sheetId = (long)subCommand["sheetId"];
                                if (sheetId == this.SheetId)
                                {
                                    // Grid coordinates are converted to Excel numbers before they
                                    // are compared with the region bounds.
                                    int row = this.convertRow_EditGridToExcel((long)subCommand["row"]);
                                    int col = this.convertColumn_EditGridToExcel((long)subCommand["col"]);
                                    // Cells above or to the left of the top-left corner are
                                    // dropped. Cells below or to the right of the bottom-right
                                    // corner grow the region instead.
                                    if (row >= TopLeft_Row.Value && col >= TopLeft_Col.Value)
                                    {
                                        if (row > BottomRight_Row.Value || col > BottomRight_Col.Value)
                                        {
                                            // The new corner takes the larger value of each
                                            // coordinate. Example: with the bottom-right corner at
                                            // row 10, column 3, a remote write to row 12, column 2
                                            // moves the corner to row 12, column 3.
                                            int New_BottomRight_Row = row > BottomRight_Row.Value ? row : BottomRight_Row.Value;
                                            int New_BottomRight_Col = col > BottomRight_Col.Value ? col : BottomRight_Col.Value;

                                            String BottomRight_Address = ExcelUtils.ConvertColumnNoToAB(New_BottomRight_Col) + New_BottomRight_Row;

                                            // The corner is stored as CELL formulas in config
                                            // columns 4 and 5. A single quote in the sheet name is
                                            // doubled, as Excel's quoted sheet-name syntax
                                            // requires.
                                            excelService.SetCellProperty(this.configSheet, this.configIndex, 4, ExcelService.VALUE2, "=CELL(\"row\", '" + Worksheet.Name.Replace("'", "''") + "'!" + BottomRight_Address + ")");
                                            excelService.SetCellProperty(this.configSheet, this.configIndex, 5, ExcelService.VALUE2, "=CELL(\"col\", '" + Worksheet.Name.Replace("'", "''") + "'!" + BottomRight_Address + ")");

                                            // Reads back the formulas just written, so
                                            // BottomRight_Row and BottomRight_Col carry both the
                                            // new numbers and their references.
                                            this.updateBottomRightReference(New_BottomRight_Row, New_BottomRight_Col);
                                        }

                                        // The cell's CellState entry is held false while the
                                        // remote value is written and recorded, and is set back to
                                        // true afterwards.
                                        CellState[ConfigEntry.getCellStateKey(row, col)] = false;
                                        String storedValue = (String)subCommand["text"];
                                        long storedValueType = subCommand.ContainsKey("vtype") ? (long)subCommand["vtype"] : -1;
                                        // Chooses which text to write. 'text' is used when it is
                                        // non-empty and either starts with an apostrophe or vtype
                                        // is 60; otherwise 'rtext' is used. A missing vtype counts
                                        // as -1, so then only the apostrophe test can select
                                        // 'text'.
                                        storedValue = (storedValue != String.Empty && (storedValue.Substring(0, 1) == "'" || storedValueType == 60)) ? storedValue : (String)subCommand["rtext"];
                                        excelService.SetCellProperty(Worksheet, row, col, ExcelService.VALUE2, storedValue);
                                        // Records the written value in the change-checking table,
                                        // so the next scan sees no difference at this cell.
                                        UpdateChangeCheckingTable(row, col, storedValue);

                                        CellState[ConfigEntry.getCellStateKey(row, col)] = true;
                                    }
                                }
                                break;
                            case EditGridSpreadsheet.EG_TYPE_CELL_SIZE:
                                if (this.SheetId == (long)subCommand["sheetId"])
                                {
                                    // Size updates for this sheet are passed whole to
                                    // HandleCellSizeUpdate.
                                    this.HandleCellSizeUpdate(subCommand);
                                }
                                break;
                            case EditGridSpreadsheet.EG_TYPE_STYLE:
                                if (this.SheetId == (long)subCommand["sheetId"])
                                {
                                    // Style updates for this sheet are passed along with the
                                    // region's current Excel range.
                                    this.HandleStyleUpdate(subCommand, this.getRangeOnExcel());
                                }
                                break;

                            case EditGridSpreadsheet.EG_TYPE_CLEAR_RANGE:
                                if (this.SheetId == (long)subCommand["sheetId"])
                                {
                                    // All four bounds are converted to Excel numbers; the range is
                                    // inclusive at both ends.
                                    int startCol = this.convertColumn_EditGridToExcel((long)subCommand["startCol"]);
                                    int startRow = this.convertRow_EditGridToExcel((long)subCommand["startRow"]);
                                    int endCol = this.convertColumn_EditGridToExcel((long)subCommand["endCol"]);
                                    int endRow = this.convertRow_EditGridToExcel((long)subCommand["endRow"]);
                                    long clearType = (long)subCommand["clearType"];
                                    rangeStartAddress = ExcelUtils.ConvertColumnNoToAB(startCol) + startRow;
                                    rangeEndAddress = ExcelUtils.ConvertColumnNoToAB(endCol) + endRow;
                                    Excel.Worksheet ws = this.GetWorksheet();

                                    Excel.Range currentFind = excelService.Get_Range(ws, rangeStartAddress, rangeEndAddress);
                                    // Only the part of the cleared range that lies inside the
                                    // region is touched on the sheet. A null intersection means
                                    // there is no overlap, and nothing is cleared or recorded.
                                    Excel.Range IntersectRange = excelService.getIntersection(this.getRangeOnExcel(), currentFind);

                                    if (IntersectRange != null)
                                    {
                                        logger.Debug("IntersectRange = C" + IntersectRange.Column + ":R" + IntersectRange.Row);
                                        // A content-only clear keeps formatting, while the
                                        // content-and-style type removes both. Any other clear
                                        // type leaves the sheet as it is, but the table below is
                                        // still blanked.
                                        switch (clearType)
                                        {
                                            case EditGridSpreadsheet.EG_RANGE_CLEAR_TYPE_CONTENT_ONLY:
                                                ClearRangeContentAtOnce(IntersectRange);
                                                break;
                                            case EditGridSpreadsheet.EG_RANGE_CLEAR_TYPE_CONTENT_STYLE:
                                                ClearRangeContentStyleAtOnce(IntersectRange);
                                                break;
                                            default:
                                                break;
                                        }
                                        // Blanks the change-checking entries for every cell of the
                                        // requested range from startRow to endRow and startCol to
                                        // endCol, not only for the intersection.
                                        for (int i = startRow; i <= endRow; i++)
                                        {
                                            for (int j = startCol; j <= endCol; j++)
                                            {
                                                UpdateChangeCheckingTable(i, j, "");
                                            }
                                        }
                                    }
                                }
                                break;

                            case EditGridSpreadsheet.EG_TYPE_DEL_ROW:
                                if (this.SheetId == (long)subCommand["sheetId"])
                                {
                                    // from and to are Excel rows. When from is greater than to,
                                    // rows to through from - 1 were removed and the rows below
                                    // moved up by from - to. When from is less than to, rows from
                                    // through to - 1 were inserted and the rows at from moved
                                    // down.
                                    double from = this.convertRow_EditGridToExcel((long)subCommand["from"]);
                                    double to = this.convertRow_EditGridToExcel((long)subCommand["to"]);

                                    if (from > to)  //delete rows
                                    {
                                        logger.Debug("Delete rows");
                                        // Rows to through from - 1 stay locked for the duration of
                                        // the shift.
                                        for (int i = (int)to; i < (int)from; i++)
                                        {
                                            this.RowState[i] = false;
                                        }

                                        Excel.Worksheet ws = this.GetWorksheet();
                                        // The rows from the first remaining one down to the bottom
                                        // edge are cut upward by from - to. Example: for region
                                        // rows 1 to 20 with from 8 and to 5, rows 8 to 20 are cut
                                        // to rows 5 to 17.
                                        if ((int)from <= this.BottomRight_Row.Value)
                                        {
                                            Excel.Range currentFind = excelService.Get_Range(ws, ExcelUtils.ConvertColumnNoToAB(this.TopLeft_Col.Value) + from, ExcelUtils.ConvertColumnNoToAB(this.BottomRight_Col.Value) + this.BottomRight_Row.Value);
                                            Excel.Range nextFind = excelService.Get_Range(ws, ExcelUtils.ConvertColumnNoToAB(this.TopLeft_Col.Value) + to, ExcelUtils.ConvertColumnNoToAB(this.BottomRight_Col.Value) + (this.BottomRight_Row.Value - (from - to)));

                                            excelService.CutRange(currentFind, nextFind);
                                        }

                                        // Zero-based rows of the vacated bottom edge. In the
                                        // example this is R17 to R19, which are Excel rows 18 to
                                        // 20.
                                        String newRange = "R" + (BottomRight_Row.Value - (from - to)) + "C" + (TopLeft_Col.Value - 1) +
                                        ":R" + (BottomRight_Row.Value - 1) + "C" + (BottomRight_Col.Value - 1);

                                        // The same vacated rows in Excel form: 20 - 8 + 5 + 1 =
                                        // 18, through row 20.
                                        Excel.Range remainingResetRange = excelService.Get_Range(ws,
                                            ExcelUtils.ConvertColumnNoToAB(TopLeft_Col.Value) + (BottomRight_Row.Value - from + to + 1), 
                                            ExcelUtils.ConvertColumnNoToAB(BottomRight_Col.Value) + BottomRight_Row.Value);

                                        //change the Region
                                        ClearRangeContentStyleAtOnce(remainingResetRange);
                                        // The vacated rows are cleared first and then passed to
                                        // writeSelectedRegion as the zero-based range.
                                        writeSelectedRegion(newRange);

                                        for (int i = (int)to; i < (int)from; i++)
                                        {
                                            this.RowState[i] = true;
                                        }

                                    }
                                    else if (from < to) //insert rows 
                                    {
                                        // For an insertion, rows from through to - 1 are locked
                                        // while the block is moved.
                                        for (int i = (int)from; i < (int)to; i++)
                                        {
                                            this.RowState[i] = false;
                                        }

                                        Excel.Worksheet ws = this.GetWorksheet();
                                        int firstRow = (int)from;
                                        // Only the rows that still fit above the bottom edge are
                                        // moved. Example: for region rows 1 to 20 with from 5 and
                                        // to 8, lastRow = 5 + 20 - 8 = 17, so rows 5 to 17 are cut
                                        // to rows 8 to 20 and the old rows 18 to 20 drop out of
                                        // the region.
                                        int lastRow = (int)(from + this.BottomRight_Row.Value - to);
                                        // lastRow falls below firstRow when to lies below the
                                        // bottom row; then nothing is moved.
                                        if (firstRow <= lastRow)
                                        {
                                            Excel.Range currentFind = excelService.Get_Range(ws, ExcelUtils.ConvertColumnNoToAB(this.TopLeft_Col.Value) + firstRow, ExcelUtils.ConvertColumnNoToAB(this.BottomRight_Col.Value) + lastRow);
                                            Excel.Range nextFind = excelService.Get_Range(ws, ExcelUtils.ConvertColumnNoToAB(this.TopLeft_Col.Value) + to, ExcelUtils.ConvertColumnNoToAB(this.BottomRight_Col.Value) + this.BottomRight_Row.Value);
                                            excelService.CutRange(currentFind, nextFind);
                                        }

                                        // This zero-based range covers the newly opened rows
                                        // from..to - 1.
                                        String checkoutRange = "R" + (from - 1) + "C" + (TopLeft_Col.Value - 1) + 
                                            ":R" + (to - 2) + "C" + (BottomRight_Col.Value - 1);
                                        logger.Debug("Copying Range = " + ExcelUtils.ConvertColumnNoToAB(TopLeft_Col.Value) + firstRow + ":" + ExcelUtils.ConvertColumnNoToAB(BottomRight_Col.Value) + lastRow);
                                        logger.Debug("Destination Range = " + ExcelUtils.ConvertColumnNoToAB(TopLeft_Col.Value) + to + ":" + ExcelUtils.ConvertColumnNoToAB(BottomRight_Col.Value) + BottomRight_Row.Value);
                                        logger.Debug("clearing Range = " + ExcelUtils.ConvertColumnNoToAB(TopLeft_Col.Value) + from + ":" + ExcelUtils.ConvertColumnNoToAB(BottomRight_Col.Value) + to);
                                        //Clear inserted rows
                                        Excel.Range InsertedRange = excelService.Get_Range(ws,
                                            ExcelUtils.ConvertColumnNoToAB(TopLeft_Col.Value) + from,
                                            ExcelUtils.ConvertColumnNoToAB(BottomRight_Col.Value) + (to - 1));
                                        logger.Debug("Checkout Range Address = " + checkoutRange);

                                        // In the example this clears rows 5 to 7 and passes R4 to
                                        // R6 to writeSelectedRegion.
                                        ClearRangeContentStyleAtOnce(InsertedRange);
                                        writeSelectedRegion(checkoutRange);

                                        for (int i = (int)from; i < (int)to; i++)
                                        {
                                            this.RowState[i] = true;
                                        }
                                    }

                                    // Every cell in use in the region is re-read after a shift so the
                                    // change checker's snapshot matches what now sits at each
                                    // address. Without this the moved cells would be reported as
                                    // local edits.
                                    Excel.Range used = excelService.GetUsedRange(Worksheet);
                                    for (int i = this.TopLeft_Row.Value; i <= Math.Min(this.BottomRight_Row.Value, used.Row + used.Rows.Count - 1); i++)
                                    {
                                        for (int j = this.TopLeft_Col.Value; j <= Math.Min(this.BottomRight_Col.Value, used.Column + used.Columns.Count - 1); j++)
                                        {
                                            UpdateChangeCheckingTable(i, j, (String)excelService.GetCellProperty(Worksheet, i, j, (int)ConfigEntry.CELL_PROPERT_KEY.CELL_EDITGRID_SHOW_TEXT));
                                        }
                                    }
                                    // Writes the stored corner references back after the cut, as
                                    // OnWorksheetChange does after its requests.
                                    this.resetAddressReferences();
                                }

                                break;
                            case EditGridSpreadsheet.EG_TYPE_DEL_COL:
                                if (this.SheetId == (long)subCommand["sheetId"])
                                {
                                    // Column shifts use the same scheme as row shifts. Here from
                                    // and to are Excel column numbers, and TopLeft_Row to
                                    // BottomRight_Row gives the height of every range.
                                    double from = this.convertColumn_EditGridToExcel((long)subCommand["from"]);
                                    double to = this.convertColumn_EditGridToExcel((long)subCommand["to"]);
                                    if (from > to)  //delete columns
                                    {
                                        logger.Debug("Delete columns");
                                        for (int i = (int)to; i < (int)from; i++)
                                        {
                                            this.ColumnState[i] = false;
                                        }

                                        Excel.Worksheet ws = this.GetWorksheet();
                                        if ((int)from <= this.BottomRight_Col.Value)
                                        {
                                            // Example: for region columns 1 to 10 with from 6 and
                                            // to 3 (columns 3 to 5 deleted), columns 6 to 10 are
                                            // cut to columns 3 to 7.
                                            Excel.Range currentFind = excelService.Get_Range(ws, ExcelUtils.ConvertColumnNoToAB((int)(from)) + this.TopLeft_Row.Value, ExcelUtils.ConvertColumnNoToAB(this.BottomRight_Col.Value) + this.BottomRight_Row.Value);
                                            Excel.Range nextFind = excelService.Get_Range(ws, ExcelUtils.ConvertColumnNoToAB((int)to) + this.TopLeft_Row.Value, ExcelUtils.ConvertColumnNoToAB((int)(this.BottomRight_Col.Value - (from - to))) + this.BottomRight_Row.Value);
                                            excelService.CutRange(currentFind, nextFind);
                                        }
                                        // Zero-based columns of the vacated right edge: from 10 -
                                        // 3 = 7 through 9, which are Excel columns 8 to 10.
                                        String newRange = "R" + (this.TopLeft_Row.Value - 1) + "C" + (this.BottomRight_Col.Value - (from - to)) +
                                            ":R" + (this.BottomRight_Row.Value - 1) + "C" + (this.BottomRight_Col.Value - 1);

                                        // The same columns in Excel form: from 10 - (6 - 3) + 1 =
                                        // 8 through column 10.
                                        Excel.Range remainingResetRange = excelService.Get_Range(ws, ExcelUtils.ConvertColumnNoToAB((int)(this.BottomRight_Col.Value - (from - to) + 1)) + this.TopLeft_Row.Value,
                                            ExcelUtils.ConvertColumnNoToAB(this.BottomRight_Col.Value) + this.BottomRight_Row.Value);
                                        logger.Debug("Copying Range = " + ExcelUtils.ConvertColumnNoToAB((int)from) + this.TopLeft_Row.Value + ":" + ExcelUtils.ConvertColumnNoToAB(this.BottomRight_Col.Value) + this.BottomRight_Row.Value);
                                        logger.Debug("Destination Range = " + ExcelUtils.ConvertColumnNoToAB((int)to) + this.TopLeft_Row.Value + ":" + ExcelUtils.ConvertColumnNoToAB((int)(this.BottomRight_Col.Value - (from - to))) + this.BottomRight_Row.Value);
                                        logger.Debug("clearing Range = " + ExcelUtils.ConvertColumnNoToAB((int)(this.BottomRight_Col.Value - (from - to) + 1)) + this.TopLeft_Row.Value + ":" + ExcelUtils.ConvertColumnNoToAB(this.BottomRight_Col.Value) + this.BottomRight_Row.Value);
                                        logger.Debug("Checkout Range Address = " + newRange);
                                        //change the Region
                                        ClearRangeContentStyleAtOnce(remainingResetRange);
                                        writeSelectedRegion(newRange);

                                        for (int i = (int)to; i < (int)from; i++)
                                        {
                                            this.ColumnState[i] = true;
                                        }

                                    }
                                    else if (from < to) //insert columns 
                                    {
                                        logger.Debug("Insert columns");
                                        for (int i = (int)from; i < (int)to; i++)
                                        {
                                            this.ColumnState[i] = false;
                                        }

                                        Excel.Worksheet ws = this.GetWorksheet();
                                        int firstCol = (int)from;
                                        // Example: for region columns 1 to 10 with from 3 and to
                                        // 6, lastCol = 3 + 10 - 6 = 7, so columns 3 to 7 are cut
                                        // to columns 6 to 10. When to lies beyond the right edge,
                                        // nothing is moved.
                                        int lastCol = (int)(from + this.BottomRight_Col.Value - to);
                                        if (firstCol <= lastCol)
                                        {
                                            Excel.Range currentFind = excelService.Get_Range(ws, ExcelUtils.ConvertColumnNoToAB(firstCol) + this.TopLeft_Row.Value, ExcelUtils.ConvertColumnNoToAB(lastCol) + this.BottomRight_Row.Value);
                                            Excel.Range nextFind = excelService.Get_Range(ws, ExcelUtils.ConvertColumnNoToAB((int)to) + this.TopLeft_Row.Value, ExcelUtils.ConvertColumnNoToAB(this.BottomRight_Col.Value) + this.BottomRight_Row.Value);
                                            excelService.CutRange(currentFind, nextFind);
                                        }
                                        // Clears the opened columns from through to - 1, which are
                                        // 3 to 5 in the example, and requests them in zero-based
                                        // form as C2 to C4.
                                        Excel.Range clearingRange = excelService.Get_Range(ws,
                                                ExcelUtils.ConvertColumnNoToAB((int)from) + TopLeft_Row.Value,
                                                ExcelUtils.ConvertColumnNoToAB((int)to - 1) + BottomRight_Row.Value);
                                        String checkoutRange = "R" + (TopLeft_Row.Value - 1) + "C" + ((int)from - 1) + ":R" + (BottomRight_Row.Value - 1) + "C" + ((int)to - 2);

                                        logger.Debug("Copying Range = " + ExcelUtils.ConvertColumnNoToAB((int)from) + this.TopLeft_Row.Value + ":" + ExcelUtils.ConvertColumnNoToAB((int)(from + this.BottomRight_Col.Value - to)) + this.BottomRight_Row.Value);
                                        logger.Debug("Destination Range = " + ExcelUtils.ConvertColumnNoToAB((int)to) + this.TopLeft_Row.Value + ":" + ExcelUtils.ConvertColumnNoToAB(this.BottomRight_Col.Value) + this.BottomRight_Row.Value);
                                        logger.Debug("Checkout Range = " + checkoutRange);
                                        //change the Region
                                        ClearRangeContentStyleAtOnce(clearingRange);
                                        writeSelectedRegion(checkoutRange);

                                        for (int i = (int)from; i < (int)to; i++)
                                        {
                                            this.ColumnState[i] = true;
                                        }
                                    }

                                    // Re-reads every cell in use within the region into the
                                    // change-checking table, as after a row shift.
                                    Excel.Range used = excelService.GetUsedRange(Worksheet);
                                    for (int i = this.TopLeft_Row.Value; i <= Math.Min(this.BottomRight_Row.Value, used.Row + used.Rows.Count - 1); i++)
                                    {
                                        for (int j = this.TopLeft_Col.Value; j <= Math.Min(this.BottomRight_Col.Value, used.Column + used.Columns.Count - 1); j++)
                                        {
                                            UpdateChangeCheckingTable(i, j, (String)excelService.GetCellProperty(Worksheet, i, j, (int)ConfigEntry.CELL_PROPERT_KEY.CELL_EDITGRID_SHOW_TEXT));
                                        }
                                    }
                                    this.resetAddressReferences();
                                }
                                break;

                        }
                        }
                        finally
                        {
                            // The mutex is released before SequenceNo is updated. An exception
                            // from a branch propagates after the release and leaves SequenceNo and
                            // the remaining subcommands untouched.
                            this.ReleaseMutex();
                        }

                        // SequenceNo advances to this seq unless the command carries a nonzero
                        // nop.
                        if (!subCommand.ContainsKey("nop") || ((long)subCommand["nop"]) == 0)
                        {
                            this.SequenceNo = seq;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-enables a disabled entry and returns whether it is now active. An entry that is
        /// already active returns true without any check.
        /// </summary>
        public override bool EnableEntry()
        {
            if (this.Disabled)
            {
                if (isWorksheetNotFound())
                {
                    // A deleted worksheet cannot be mapped again, so the entry stays disabled.
                    MessageBox.Show("Unable to activate the selected mapping as the excel worksheet has been deleted");
                    return false;
                }
                else
                {
                    bool bln_enabled = false;
                    logger.Info("Entry #" + this.configIndex + " is going to be Enabled");
                    try
                    {
                        // Looks up the remote book again to get its current revision and the
                        // permission text.
                        Spreadsheet new_sheet = EditGridExcelAddin.Session.GetSpreadsheetByBookId(this.BookId);
                        string result = ExcelUtils.ReadEditGridSpreadsheetPermission(new_sheet);
                        // Only these three permission suffixes allow the entry to be re-enabled.
                        // Anything else shows a message and returns false.
                        if (result.EndsWith("Read Only") || result.EndsWith("Read and Protected Write") || result.EndsWith("Read and Write"))
                        {
                            // The current revision replaces the stored one before the config row
                            // is rewritten and the mapping is initialized again.
                            BookRevId = new_sheet.SpreadsheetRevisionId;
                            // Cleared before UpdateConfig, so the rewritten config row records the
                            // entry as enabled.
                            Disabled = false;

                            excelService.UpdateConfig(configSheet, this);

                            List<ConfigEntry> eArr = new List<ConfigEntry>();
                            eArr.Add(this);

                            // Initialization runs through MappingInitializer with a list that
                            // holds only this entry.
                            var mIniter = new EvbeDex.RenleTec.MappingInitializer(eArr, this.Workbook);
                            mIniter.StartInitializeMappings();

                            Remarks = "";
                            bln_enabled = true;
                        }
                        else
                        {
                            MessageBox.Show("Unable to activate the selected mapping as the mapped spreadsheet is unavailable");
                        }
                    }
                    catch (RenleTecServiceException)
                    {
                        // A service failure during the lookup is reported the same way as a
                        // missing permission. Other exception types are not caught here.
                        MessageBox.Show("Unable to activate the selected mapping as the mapped spreadsheet is unavailable");
                    }
                    return bln_enabled;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Loads the region from the server in two queued steps: first CheckOutLayout, whose reply
        /// sets SequenceNo, then CheckOutRangeContent for the region, whose reply fills the sheet.
        /// onComplete receives passingIndex once either step finishes, including the layout error
        /// path.
        /// </summary>
        public override void InitRegion(OnInitCompleted onComplete, EvbeDex.RenleTec.Request.onFailureHandler onFailure, int passingIndex)
        {
            // Suppresses OnWorksheetChange until loading ends; both reply paths clear this flag.
            this.initializingMapping = true;
            logger.Debug("Subscribed sheet Initializing Region ....");

            // The checker is created here but is started only in
            // InitCallBackForCheckOutRangeContent, after the content has been written.
            this.CreateChangeChecker(this.OnWorksheetChange);

            // Empties the values of the region before loading.
            excelService.WriteRange(getRangeOnExcel(), System.Type.Missing, "");
            EvbeDex.RenleTec.Request mainRequest = new EvbeDex.RenleTec.Request();

            System.Collections.Hashtable reqArgs = new System.Collections.Hashtable();
            reqArgs.Add("bookRevId", BookRevId);

            EvbeDex.RenleTec.Command loadLayout = new EvbeDex.RenleTec.Command("CheckOutLayout", reqArgs);
            loadLayout.Handler = delegate(Newtonsoft.Json.JavaScriptObject checkOutLayoutResponse)
            {

                // A reply type of -1 means the layout could not be loaded. The entry is then
                // disabled, its config row is rewritten, and the caller is still notified.
                if (Convert.ToInt32(checkOutLayoutResponse["type"]) == -1)
                {
                    logger.Debug("Error loading data: " + checkOutLayoutResponse["reason"]);
                    this.Disabled = true;

                    excelService.UpdateConfig(this.configSheet, this);
                    this.initializingMapping = false;
                    if (onComplete != null)
                    {
                        onComplete(passingIndex);
                    }

                    return;
                }

                // The seq from the layout reply becomes the starting point for skipping old
                // updates in OnEventdDisconnect, and the session is given the same number for this
                // revision.
                this.SequenceNo = Convert.ToInt32(checkOutLayoutResponse["seq"]);
                egSession.UpdateSequenceNo(this.BookRevId, this.SequenceNo);

                EvbeDex.RenleTec.Request checkOutContentReq = new EvbeDex.RenleTec.Request();

                System.Collections.Hashtable reqArgs2 = new System.Collections.Hashtable();
                reqArgs2.Add("bookRevId", this.BookRevId);
                reqArgs2.Add("sheetId", this.SheetId);
                // The region in the server's zero-based notation, as built by getRangeOnEditGrid.
                reqArgs2.Add("range", getRangeOnEditGrid());
                EvbeDex.RenleTec.Command checkOutRangeContent = new EvbeDex.RenleTec.Command("CheckOutRangeContent", reqArgs2);
                checkOutRangeContent.Handler = delegate(JavaScriptObject jsonContentReqResponse)
                {
                    // Fetched before the callback, which unprotects the sheet on success;
                    // protection is applied to this same worksheet at the end.
                    Excel.Worksheet ws = GetWorksheet();

                    InitCallBackForCheckOutRangeContent(jsonContentReqResponse);

                    // initializingMapping is cleared even when the content reply was an error,
                    // although in that case the checker was never started.
                    this.initializingMapping = false;
                    if (onComplete != null)
                    {

                        onComplete(passingIndex);
                    }
                    // Protection is applied after all of the load's writes, because the callback
                    // unprotects the sheet before writing.
                    if (this.protectWorksheet)
                    {
                        excelService.ProtectWorksheet(ws);
                    }


                };
                checkOutContentReq.addCommand(checkOutRangeContent);
                egSession.EnqueueGridRequest(checkOutContentReq);
            };

            mainRequest.addCommand(loadLayout);
            // onFailure is attached only to the layout request; the content request is queued
            // without one.
            mainRequest.onFailure = onFailure;
            egSession.EnqueueGridRequest(mainRequest);
        }

        /// <summary>
        /// Handles the CheckOutRangeContent reply. On success it writes the content into the sheet,
        /// subscribes to later changes and starts the change checker; on error it disables the
        /// entry.
        /// </summary>
        public void InitCallBackForCheckOutRangeContent(JavaScriptObject checkoutRangeContentResponse)
        {
            if (Convert.ToInt32(checkoutRangeContentResponse["type"]) == -1)
            {
                logger.Debug("Error loading data: " + checkoutRangeContentResponse["reason"]);
                // The message and the config update happen only on the first failure; an entry
                // that is already disabled just returns.
                if (!this.Disabled)
                {
                    MessageBox.Show("The requested spreadsheet is no longer available, mapping will be disabled.");
                    this.Disabled = true;

                    excelService.UpdateConfig(this.configSheet, this);
                }

                // Returns before subscribing or starting the checker, so a failed entry receives
                // no updates.
                return;
            }

            // Protection would block the writes below.
            excelService.UnprotectWorksheet(this.GetWorksheet());

            // Clears content and style from A1 to the bottom-right corner. When the region does
            // not start at A1, this rectangle also covers cells above and to the left of it.
            ClearRangeContentStyleAtOnce("A1", ExcelUtils.ConvertColumnNoToAB(BottomRight_Col.Value) + BottomRight_Row.Value);

            JavaScriptArray subCommands = (JavaScriptArray)checkoutRangeContentResponse["subCommands"];

            writeToRegion(subCommands);
            logger.Debug("Entry # " + this.configIndex + " Subscribing bookRev update :: " + BookRevId);
            // Subscribes from the SequenceNo taken from the layout reply, with OnEventdDisconnect
            // as the callback for each pushed batch.
            egSession.SubscribeToBookrevUpdate(BookRevId, SequenceNo, OnEventdDisconnect);

            UpdateRegion();
            // Started last, once the region holds the server's content.
            this.changeChecker.Start();
        }

        /// <summary>
        /// The bounds are inclusive on all four sides, and row and column are Excel numbers.
        /// </summary>
        public override bool containCell(double row, double col)
        {
            return this.containColumn(col) && this.containRow(row);
        }

        private bool containColumn(double column)
        {
            return column >= TopLeft_Col.Value && column <= BottomRight_Col.Value;
        }

        private bool containRow(double row)
        {
            return row >= TopLeft_Row.Value && row <= BottomRight_Row.Value;
        }

        /// <summary>
        /// Builds the zero-based R..C..:R..C.. form used in requests. Example: Excel rows 1 to 20
        /// and columns 1 to 4 give R0C0:R19C3.
        /// </summary>
        public override String getRangeOnEditGrid()
        {
            return "R" + (this.TopLeft_Row.Value - 1) + "C" + (this.TopLeft_Col.Value - 1) +
            ":R" + (this.BottomRight_Row.Value - 1) + "C" + (this.BottomRight_Col.Value - 1);
        }

        /// <summary>
        /// Builds the region's A1-style address from the corner numbers and resolves it on the
        /// mapped worksheet.
        /// </summary>
        public override Excel.Range getRangeOnExcel()
        {
            String from = ExcelUtils.ConvertColumnNoToAB(this.TopLeft_Col.Value) + TopLeft_Row.Value;
            String to = ExcelUtils.ConvertColumnNoToAB(this.BottomRight_Col.Value) + BottomRight_Row.Value;
            logger.Debug("SyncRange = " + from + ":" + to);
            return excelService.Get_Range(GetWorksheet(), from, to);


        }

        /// <summary>
        /// Returns true when no row from from through to (inclusive) is locked. Rows never entered
        /// in RowState count as available, and an empty span where from is greater than to returns
        /// true.
        /// </summary>
        private bool isRowStateAvailable(int from, int to)
        {
            bool result = true;
            for (int i = from; i <= to; i++)
            {
                if (!RowState.ContainsKey(i))
                {
                    continue;
                }
                if (!((bool)RowState[i]))
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// The column version of isRowStateAvailable, checking ColumnState instead.
        /// </summary>
        private bool isColumnStateAvailable(int from, int to)
        {
            bool result = true;
            for (int i = from; i <= to; i++)
            {
                if (!ColumnState.ContainsKey(i))
                {
                    continue;
                }
                if (!((bool)ColumnState[i]))
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Sets the bottom-right corner to the given numbers and takes each reference from the
        /// formula currently in config column 4 or 5.
        /// </summary>
        private void updateBottomRightReference(int row, int col)
        {
            BottomRight_Row = new CellInfo(row, excelService.GetCellProperty(this.configSheet, this.configIndex, 4, ExcelService.FORMULA));
            BottomRight_Col = new CellInfo(col, excelService.GetCellProperty(this.configSheet, this.configIndex, 5, ExcelService.FORMULA));
        }

        /// <summary>
        /// Points config columns 1 to 3 at cell A1 of the mapped sheet using CELL formulas, with
        /// any single quote in the sheet name doubled.
        /// </summary>
        private void resetReferenceToA1()
        {
            excelService.SetCellProperty(this.configSheet, this.configIndex, 1, ExcelService.FORMULA, "=CELL(\"address\", '" + SheetName.Replace("'", "''") + "'!A1)");
            excelService.SetCellProperty(this.configSheet, this.configIndex, 2, ExcelService.FORMULA, "=CELL(\"row\", '" + SheetName.Replace("'", "''") + "'!A1)");
            excelService.SetCellProperty(this.configSheet, this.configIndex, 3, ExcelService.FORMULA, "=CELL(\"col\", '" + SheetName.Replace("'", "''") + "'!A1)");
        }

        /// <summary>
        /// Writes each corner's stored Reference back into config columns 2 to 5 as a formula.
        /// Cutting or shifting cells can make Excel rewrite formulas that refer to them, and this
        /// call restores the corners the entry holds.
        /// </summary>
        private void resetAddressReferences()
        {
            excelService.SetCellProperty(this.configSheet, this.configIndex, 2, ExcelService.FORMULA, this.TopLeft_Row.Reference);
            excelService.SetCellProperty(this.configSheet, this.configIndex, 3, ExcelService.FORMULA, this.TopLeft_Col.Reference);
            excelService.SetCellProperty(this.configSheet, this.configIndex, 4, ExcelService.FORMULA, this.BottomRight_Row.Reference);
            excelService.SetCellProperty(this.configSheet, this.configIndex, 5, ExcelService.FORMULA, this.BottomRight_Col.Reference);
        }

        /// <summary>
        /// Walks a CheckOutLayout reply and applies only its cell-size subcommands through
        /// HandleCellSizeUpdate. Other subcommand types are ignored.
        /// </summary>
        void handleLinkedSheet_CheckOutLayoutResponse(Newtonsoft.Json.JavaScriptObject jsonResponse)
        {
            JavaScriptArray subCommands = (JavaScriptArray)jsonResponse["subCommands"];
            int type;
            foreach (JavaScriptObject sc in subCommands)
            {
                type = Convert.ToInt32(sc["type"]);
                switch (type)
                {
                    case EditGridSpreadsheet.EG_TYPE_CELL_SIZE:
                        this.HandleCellSizeUpdate(sc);
                        break;
                }
            }
        }
    }
}

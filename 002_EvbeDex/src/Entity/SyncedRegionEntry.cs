/*
 * Keeps a rectangular Excel range in step with a region of a remote sheet. InitRegion requests the
 * layout and then the range content. InitCallBackForCheckOutRangeContent writes that content,
 * subscribes OnEventdDisconnect to later updates and starts local change checking. Local edits
 * reach HandleDataChange through OnWorksheetChange. Remote updates come as batches of
 * sub-commands, filtered by sequence number and applied one at a time under the entry's mutex:
 * cell values, sizes, styles, clears, row and column moves, and merges. The corners are held as
 * TopLeft/BottomRight CellInfo values and as formulas in columns 2 to 5 of the entry's config row,
 * and RowState and ColumnState flag rows and columns while a move is in progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RenleTec.API.Client;
using log4net;
using Newtonsoft.Json;
using Excel = Microsoft.Office.Interop.Excel;

using EvbeDex.RenleTec;
using EvbeDex.Utils;

namespace EvbeDex.Entity
{
    /// <summary>
    /// A writable synced-region entry. Every constructor sets the same type, sets ReadOnly to false
    /// and turns on checkExcelChange. Only the two longer constructors tie the entry to a row of
    /// the config sheet.
    /// </summary>
    public class SyncedRegionEntry : ConfigEntry
    {
        public const int MAX_CELLS_COUNT = 200;

        /// <summary>
        /// Keys are Excel row or column numbers; false marks a row or
        /// column as being moved by a delete or insert event, so isRowStateAvailable and
        /// isColumnStateAvailable report it as unavailable until the move ends.
        /// </summary>
        private Hashtable ColumnState = new Hashtable();
        private Hashtable RowState = new Hashtable();
        /// <summary>
        /// Row and column counts of the most recent Excel selection, written only by
        /// OnSelectionChange.
        /// </summary>
        private int selectedRowCount = 0;
        private int selectedColumnCount = 0;

        /// <summary>
        /// When true, InitRegion's content handler protects the worksheet after the initial content
        /// is written. InitCallBackForCheckOutRangeContent unprotects it before writing.
        /// </summary>
        public bool protectWorksheet;

        #region "Constructor"
        ///The constructor for binding purpose
        public SyncedRegionEntry(EditGridSession egSession)
            : base(egSession)
        {
            // No config row is attached here, unlike the other two constructors, which call
            // SetConfigReference.
            this.Type = SYNCED_REGION;
            this.ReadOnly = false;
            this.checkExcelChange = true;
        }

        public SyncedRegionEntry(EditGridSession egSession, Excel.Worksheet configSheet, int configIndex)
            : base(egSession)
        {
            this.Type = SYNCED_REGION;
            this.ReadOnly = false;
            this.checkExcelChange = true;

            // Links the entry to row configIndex of configSheet. Later code reads and rewrites
            // columns 2 to 5 of that row as the region's corner formulas.
            this.SetConfigReference(configSheet, configIndex);
        }
        public SyncedRegionEntry(EditGridSession egSession, Excel.Worksheet configSheet, int configIndex, bool protectWorksheet)
            : base(egSession)
        {
            this.Type = SYNCED_REGION;
            this.ReadOnly = false;
            this.checkExcelChange = true;

            // The flag has no effect until InitRegion's content handler checks it after the
            // initial load.
            this.protectWorksheet = protectWorksheet;
            this.SetConfigReference(configSheet, configIndex);
        }
        #endregion

        ///Pass the excel event to the entry
        public void OnSelectionChange(Excel.Range Target)
        {
            // Only the dimensions of the selection are kept, not its address. A 3-row by 2-column
            // selection stores 3 and 2.
            this.selectedColumnCount = Target.Columns.Count;
            this.selectedRowCount = Target.Rows.Count;
        }

        /// <summary>
        /// Excel change handler, registered through CreateChangeChecker in InitRegion. It returns
        /// at once while initializingMapping is set, so the writes that load the initial content
        /// are not passed to HandleDataChange.
        /// </summary>
        public override void OnWorksheetChange(Excel.Range Target)
        {
            if (this.initializingMapping)
                return;

            // Any exception from HandleDataChange is logged at Info level with its stack trace and
            // then swallowed, so a failing local change never reaches the Excel event caller.
            try
            {
                HandleDataChange(Target);
            }
            catch (Exception e)
            {
                logger.Info(e.Message);
                logger.Info(e.StackTrace);
            }
        }

        #region "EditGrid Event Handling"

        ///Handle the events from the server
        public override void OnEventdDisconnect(JavaScriptObject jsObject)
        {
            // A disabled entry ignores all remote updates. If the worksheet is gone, the entry is
            // disabled here with a remark before any sub-command is read, and the whole batch is
            // dropped.
            if (this.Disabled)
                return;

            if (this.isWorksheetNotFound())
            {
                this.Disabled = true;
                this.Remarks = "Disabled because the excel worksheet has been deleted";

                return;
            }

            logger.Debug(BookName + "." + SheetName + " :: Entry #" + this.configIndex + " eventd disconnected");
            // Each remote message carries a subCommands array. A missing or empty array leaves the
            // entry untouched, SequenceNo included.
            JavaScriptArray subCommands = (JavaScriptArray)jsObject["subCommands"];

            if (subCommands != null && subCommands.Count > 0)
            {

                foreach (JavaScriptObject oneSubCommand in subCommands)
                {
                    // A command without seq leaves SequenceNo unchanged. A command whose seq is
                    // not above SequenceNo is skipped before the mutex is taken. With SequenceNo
                    // 40, commands numbered 39, 40 and 41 lead to only 41 being applied.
                    long currentSeq = this.SequenceNo;

                    if (oneSubCommand.ContainsKey("seq"))
                    {
                        currentSeq = (long)oneSubCommand["seq"];
                        if (currentSeq <= this.SequenceNo)
                            continue;
                    }

                    // Filled only by the clear-range case, where they hold the A1 corners of the
                    // rectangle named in the command.
                    string update_range_start = string.Empty;
                    string update_range_end = string.Empty;

                    // Each command runs between GetMutex and ReleaseMutex. The finally block
                    // releases the mutex even when a handler throws.
                    this.GetMutex();
                    try
                    {
                    // Dispatch on the command type. In every case, commands for another sheetId
                    // are ignored. A type with no case does nothing but still advances SequenceNo
                    // below.
                    switch (Convert.ToInt32(oneSubCommand["type"]))
                    {
                        case EditGridSpreadsheet.EG_TYPE_CELL_VALUE:
                            if ((long)oneSubCommand["sheetId"] == this.SheetId)
                            {
                                // Server coordinates are converted to Excel row and column numbers
                                // before the bounds test, and cells outside the region are
                                // dropped.
                                int row = this.convertRow_EditGridToExcel((long)oneSubCommand["row"]);
                                int col = this.convertColumn_EditGridToExcel((long)oneSubCommand["col"]);

                                if (containCell(row, col))
                                {
                                    if (row > this.BottomRight_Row.Value || col > this.BottomRight_Col.Value)
                                    {
                                        int newBottomRight_Row = row > BottomRight_Row.Value ? row : BottomRight_Row.Value;
                                        int newBottomRight_Col = col > BottomRight_Col.Value ? col : BottomRight_Col.Value;

                                        string newBottomRight_CellName = ExcelUtils.ConvertColumnNoToAB(newBottomRight_Col) + newBottomRight_Row;
                                        excelService.SetCellProperty(configSheet, configIndex, 4, ExcelService.VALUE2, "=CELL(\"row\", '" + Worksheet.Name.Replace("'", "''") + "'!" + newBottomRight_CellName + ")");
                                        excelService.SetCellProperty(configSheet, configIndex, 5, ExcelService.VALUE2, "=CELL(\"col\", '" + Worksheet.Name.Replace("'", "''") + "'!" + newBottomRight_CellName + ")");

                                        this.updateBottomRightReference(newBottomRight_Row, newBottomRight_Col);
                                    }

                                    // The cell's CellState entry is false while
                                    // writeJavaScriptObjToRegion writes the server value and is
                                    // set back to true once it returns.
                                    this.CellState[getCellStateKey(row, col)] = false;

                                    string text = (string)oneSubCommand["text"];
                                    long vType = oneSubCommand.ContainsKey("vtype") ? (long)oneSubCommand["vtype"] : -1;
                                    text = (text != string.Empty && (text.Substring(0, 1) == "'" || vType == 60)) ? text : (string)oneSubCommand["rtext"];

                                    this.writeJavaScriptObjToRegion(oneSubCommand, false);

                                    this.CellState[getCellStateKey(row, col)] = true;
                                }
                            }
                            break;
                        case EditGridSpreadsheet.EG_TYPE_CELL_SIZE:
                            if (this.SheetId == (long)oneSubCommand["sheetId"])
                            {
                                // The raw command goes to HandleCellSizeUpdate. Unlike the style
                                // and merge cases, no region range is passed.
                                this.HandleCellSizeUpdate(oneSubCommand);
                            }
                            break;
                        case EditGridSpreadsheet.EG_TYPE_STYLE:
                            if (this.SheetId == (long)oneSubCommand["sheetId"])
                            {
                                // The style handler gets the whole synced range, recomputed from
                                // the current corners for each command.
                                Excel.Range range = this.getRangeOnExcel();
                                this.HandleStyleUpdate(oneSubCommand, range);
                            }
                            break;
                        case EditGridSpreadsheet.EG_TYPE_CLEAR_RANGE:
                            if (this.SheetId == (long)oneSubCommand["sheetId"])
                            {
                                // All four bounds are converted to Excel numbers and turned into
                                // A1 corners. Only the part of that rectangle inside the region is
                                // cleared, and nothing is done when the two do not overlap.
                                int startCol = convertColumn_EditGridToExcel((long)oneSubCommand["startCol"]);
                                int startRow = convertRow_EditGridToExcel((long)oneSubCommand["startRow"]);
                                int endCol = convertColumn_EditGridToExcel((long)oneSubCommand["endCol"]);
                                int endRow = convertRow_EditGridToExcel((long)oneSubCommand["endRow"]);
                                long clearType = (long)oneSubCommand["clearType"];

                                update_range_start = ExcelUtils.ConvertColumnNoToAB(startCol) + startRow;
                                update_range_end = ExcelUtils.ConvertColumnNoToAB(endCol) + endRow;

                                Excel.Worksheet sheet = this.GetWorksheet();
                                Excel.Range upRange = excelService.Get_Range(sheet, update_range_start, update_range_end);

                                Excel.Range isect = excelService.getIntersection(this.getRangeOnExcel(), upRange);
                                if (isect != null)
                                {
                                    // Content-only keeps formatting, while content-and-style wipes
                                    // both. Any other clearType clears nothing, but the change
                                    // table below is still reset.
                                    switch (clearType)
                                    {
                                        //Clear Content
                                        case EditGridSpreadsheet.EG_RANGE_CLEAR_TYPE_CONTENT_ONLY:
                                            this.ClearRangeContentAtOnce(isect);
                                            break;
                                        //Clear All
                                        case EditGridSpreadsheet.EG_RANGE_CLEAR_TYPE_CONTENT_STYLE:
                                            this.ClearRangeContentStyleAtOnce(isect);
                                            break;
                                    }

                                    // The change-checking table is blanked for every cell of the
                                    // command's rectangle, not only the intersection. A clear of
                                    // B2:C3 sets four entries to an empty string.
                                    for (int row = startRow; row <= endRow; row++)
                                    {
                                        for (int col = startCol; col <= endCol; col++)
                                        {
                                            this.UpdateChangeCheckingTable(row, col, "");
                                        }
                                    }
                                }
                            }
                            break;
                        case EditGridSpreadsheet.EG_TYPE_DEL_ROW:
                            if (this.SheetId == (long)oneSubCommand["sheetId"])
                            {
                                // These are the converted from and to rows. from above to means
                                // rows were deleted, from below to means rows were inserted, and
                                // equal values only refresh the change table and references. They
                                // are doubles, so whole values print without a decimal point in
                                // the addresses below and are cast to int for loops.
                                double deletePosition_start = this.convertRow_EditGridToExcel((long)oneSubCommand["from"]);
                                double deletePosition_end = this.convertRow_EditGridToExcel((long)oneSubCommand["to"]);

                                // Deletion example: from 8, to 5, region B2:D20. Rows 5 to 7 are
                                // flagged, B8:D20 is cut to B5:D17, and the vacated B18:D20 is
                                // cleared and refilled through writeSelectedRegion from
                                // R17C1:R19C3. Then the flags are cleared.
                                if (deletePosition_start > deletePosition_end)
                                {
                                    logger.Debug("Delete rows");
                                    for (int i = (int)deletePosition_end; i < (int)deletePosition_start; i++)
                                    {
                                        RowState[i] = false;
                                    }
                                    Excel.Worksheet sheet = this.GetWorksheet();

                                    // The cut is skipped when the first surviving row lies below
                                    // the region, since then no region row has to move up.
                                    if ((int)deletePosition_start <= BottomRight_Row.Value)
                                    {
                                        Excel.Range fixedRange = excelService.Get_Range(sheet,
                                            ExcelUtils.ConvertColumnNoToAB(TopLeft_Col.Value) + deletePosition_start,
                                            ExcelUtils.ConvertColumnNoToAB(BottomRight_Col.Value) + BottomRight_Row.Value);

                                        Excel.Range destinationRange = excelService.Get_Range(sheet,
                                            ExcelUtils.ConvertColumnNoToAB(TopLeft_Col.Value) + deletePosition_end,
                                            ExcelUtils.ConvertColumnNoToAB(BottomRight_Col.Value) + (BottomRight_Row.Value - (deletePosition_start - deletePosition_end)));

                                        excelService.CutRange(fixedRange, destinationRange);
                                    }

                                    //Unspecified region should be the blank need to be cleared

                                    String syncedRange = "R" + (BottomRight_Row.Value - (deletePosition_start - deletePosition_end))
                                            + "C" + (TopLeft_Col.Value - 1) + ":"
                                            + "R" + (BottomRight_Row.Value - 1)
                                            + "C" + (BottomRight_Col.Value - 1);

                                    //relocate manaully
                                    Excel.Range unspecified = excelService.Get_Range(sheet,
                                            ExcelUtils.ConvertColumnNoToAB(TopLeft_Col.Value) + (BottomRight_Row.Value - deletePosition_start + deletePosition_end + 1),
                                            ExcelUtils.ConvertColumnNoToAB(BottomRight_Col.Value) + BottomRight_Row.Value);

                                    // The vacated bottom rows lose content and style before
                                    // writeSelectedRegion is asked to fill them. Its range uses
                                    // the same zero-based R/C form as getRangeOnEditGrid.
                                    ClearRangeContentStyleAtOnce(unspecified);

                                    writeSelectedRegion(syncedRange);

                                    for (int i = (int)deletePosition_end; i < (int)deletePosition_start; i++)
                                    {
                                        // The flags are reset only after the refill, so
                                        // isRowStateAvailable reports these rows as unavailable
                                        // for the whole move.
                                        this.RowState[i] = true;
                                    }
                                }
                                else if (deletePosition_start < deletePosition_end)
                                {
                                    // Insertion example: from 5, to 8, region B2:D20. Rows 5 to 7
                                    // are flagged, B5:D17 is cut to B8:D20 so the old B18:D20 is
                                    // overwritten, and the new rows B5:D7 are cleared and filled
                                    // from R4C1:R6C3.
                                    for (int i = (int)deletePosition_start; i < (int)deletePosition_end; i++)
                                        this.RowState[i] = false;

                                    Excel.Worksheet sheet = this.GetWorksheet();

                                    // This reduces to end <= BottomRight_Row, so the cut runs only
                                    // when the pushed-down rows still start inside the region.
                                    // With end 22 and a bottom row of 20, nothing is cut.
                                    if ((int)deletePosition_start <= (int)(deletePosition_start + BottomRight_Row.Value - deletePosition_end))
                                    {
                                        Excel.Range fixedRange = excelService.Get_Range(sheet,
                                                ExcelUtils.ConvertColumnNoToAB(TopLeft_Col.Value) + deletePosition_start,
                                                ExcelUtils.ConvertColumnNoToAB(BottomRight_Col.Value) + (deletePosition_start + BottomRight_Row.Value - deletePosition_end));

                                        Excel.Range destinationRange = excelService.Get_Range(sheet,
                                            ExcelUtils.ConvertColumnNoToAB(TopLeft_Col.Value) + deletePosition_end,
                                            ExcelUtils.ConvertColumnNoToAB(BottomRight_Col.Value) + BottomRight_Row.Value);

                                        excelService.CutRange(fixedRange, destinationRange);
                                    }

                                    // The inserted rows are handed to writeSelectedRegion as a
                                    // zero-based range: rows start to end - 1 become start - 1 to
                                    // end - 2.
                                    string syncedRange = "R" + (deletePosition_start - 1) + "C" +
                                            (TopLeft_Col.Value - 1) + ":R" +
                                            (deletePosition_end - 2) + "C" + (BottomRight_Col.Value - 1);

                                    Excel.Range unspecified = excelService.Get_Range(sheet,
                                            ExcelUtils.ConvertColumnNoToAB(TopLeft_Col.Value) + (deletePosition_start),
                                            ExcelUtils.ConvertColumnNoToAB(BottomRight_Col.Value) + (deletePosition_end - 1));

                                    //Unspecified region should be the blank need to be cleared
                                    ClearRangeContentStyleAtOnce(unspecified);
                                    this.writeSelectedRegion(syncedRange);

                                    for (int i = (int)deletePosition_start; i < (int)deletePosition_end; i++)
                                        this.RowState[i] = true;

                                }

                                // This runs after either move, or when there is no move. Every
                                // region cell's change-table entry is reloaded from the cell's
                                // current source, so the table matches the cells at their new
                                // positions.
                                for (int row = TopLeft_Row.Value; row <= BottomRight_Row.Value; row++)
                                {
                                    for (int col = TopLeft_Col.Value; col <= BottomRight_Col.Value; col++)
                                        this.UpdateChangeCheckingTable(row, col, (string)this.excelService.GetCellProperty(this.Worksheet, row, col, CellInfo.Source));
                                }

                                // Writes columns 2 to 5 of the config row from
                                // TopLeft/BottomRight, so the stored corners are the same after
                                // the cut moved cells inside the region.
                                this.resetAddressReferences();
                            }
                            break;
                        case EditGridSpreadsheet.EG_TYPE_DEL_COL:
                            if (this.SheetId == (long)oneSubCommand["sheetId"])
                            {
                                double deletePosition_start = this.convertColumn_EditGridToExcel((long)oneSubCommand["from"]);
                                double deletePosition_end = this.convertColumn_EditGridToExcel((long)oneSubCommand["to"]);

                                // Column deletion example: from 6 (F), to 4 (D), region B2:H10.
                                // Columns 4 and 5 are flagged, F2:H10 is cut to D2:F10, and the
                                // vacated G2:H10 is cleared and refilled from R1C6:R9C7. Then the
                                // flags are cleared.
                                if (deletePosition_start > deletePosition_end)
                                {
                                    logger.Debug("Delete columns");

                                    for (int i = (int)deletePosition_end; i < (int)deletePosition_start; i++)
                                    {
                                        this.ColumnState[i] = false;
                                    }

                                    Excel.Worksheet sheet = this.GetWorksheet();

                                    // Skipped when the first surviving column lies right of the
                                    // region, since no region column has to move left.
                                    if ((int)deletePosition_start <= BottomRight_Col.Value)
                                    {

                                        Excel.Range fixedRange = excelService.Get_Range(sheet,
                                            ExcelUtils.ConvertColumnNoToAB((int)deletePosition_start) + TopLeft_Row.Value,
                                            ExcelUtils.ConvertColumnNoToAB(BottomRight_Col.Value) + BottomRight_Row.Value);

                                        Excel.Range destinationRange = excelService.Get_Range(sheet,
                                            ExcelUtils.ConvertColumnNoToAB((int)deletePosition_end) + TopLeft_Row.Value,
                                            ExcelUtils.ConvertColumnNoToAB((int)(BottomRight_Col.Value - (deletePosition_start - deletePosition_end))) + BottomRight_Row.Value);

                                        excelService.CutRange(fixedRange, destinationRange);
                                    }

                                    string syncedRange = "R" + (TopLeft_Row.Value - 1) +
                                            "C" + (BottomRight_Col.Value - (deletePosition_start - deletePosition_end)) + ":" +
                                            "R" + (BottomRight_Row.Value - 1) +
                                            "C" + (BottomRight_Col.Value - 1);

                                    //resolve unspecified range
                                    //relocate manaully
                                    Excel.Range unspecified = excelService.Get_Range(sheet,
                                            ExcelUtils.ConvertColumnNoToAB((int)(BottomRight_Col.Value - (deletePosition_start - deletePosition_end) + 1)) + TopLeft_Row.Value,
                                            ExcelUtils.ConvertColumnNoToAB(BottomRight_Col.Value) + BottomRight_Row.Value);

                                    ClearRangeContentStyleAtOnce(unspecified);

                                    this.writeSelectedRegion(syncedRange);

                                    for (int i = (int)deletePosition_end; i < (int)deletePosition_start; i++)
                                        this.ColumnState[i] = true;
                                }
                                else if (deletePosition_start < deletePosition_end)
                                {
                                    // Column insertion example: from 4 (D), to 6 (F), region
                                    // B2:H10. Columns 4 and 5 are flagged, D2:F10 is cut to
                                    // F2:H10, and the new columns D2:E10 are cleared and filled
                                    // from R1C3:R9C4.
                                    logger.Debug("Insert columns");

                                    //reset the corresponding state
                                    for (int i = (int)deletePosition_start; i < (int)deletePosition_end; i++)
                                        this.ColumnState[i] = false;

                                    Excel.Worksheet sheet = this.GetWorksheet();

                                    // This reduces to end <= BottomRight_Col, the same test as for
                                    // inserted rows.
                                    if ((int)deletePosition_start <= (int)(deletePosition_start + BottomRight_Col.Value - deletePosition_end))
                                    {
                                        Excel.Range fixedRange = excelService.Get_Range(sheet,
                                                ExcelUtils.ConvertColumnNoToAB((int)deletePosition_start) + TopLeft_Row.Value,
                                                ExcelUtils.ConvertColumnNoToAB((int)(deletePosition_start + BottomRight_Col.Value - deletePosition_end)) + BottomRight_Row.Value);

                                        Excel.Range destinationRange = excelService.Get_Range(sheet,
                                            ExcelUtils.ConvertColumnNoToAB((int)deletePosition_end) + TopLeft_Row.Value,
                                            ExcelUtils.ConvertColumnNoToAB(BottomRight_Col.Value) + BottomRight_Row.Value);

                                        excelService.CutRange(fixedRange, destinationRange);
                                    }

                                    //relocate manaully
                                    Excel.Range unspecified = excelService.Get_Range(sheet,
                                            ExcelUtils.ConvertColumnNoToAB((int)(deletePosition_start)) + TopLeft_Row.Value,
                                            ExcelUtils.ConvertColumnNoToAB((int)deletePosition_end - 1) + BottomRight_Row.Value);


                                    // The inserted columns go to writeSelectedRegion as a zero-based
                                    // range: columns start to end - 1 become start - 1 to end - 2.
                                    string syncedRange = "R" + (TopLeft_Row.Value - 1) +
                                        "C" + (deletePosition_start - 1) + ":" +
                                        "R" + (BottomRight_Row.Value - 1) +
                                        "C" + (deletePosition_end - 2);

                                    // As with rows, the new columns are cleared before
                                    // writeSelectedRegion refills them.
                                    ClearRangeContentStyleAtOnce(unspecified);

                                    writeSelectedRegion(syncedRange);


                                    //sync to 'true'

                                    for (int i = (int)deletePosition_start; i < (int)deletePosition_end; i++)
                                        this.ColumnState[i] = true;
                                }

                                // The same change-table refresh and config rewrite as in the row
                                // case, run whether or not the columns moved.
                                for (int row = TopLeft_Row.Value; row <= BottomRight_Row.Value; row++)
                                {
                                    for (int col = TopLeft_Col.Value; col <= BottomRight_Col.Value; col++)
                                        this.UpdateChangeCheckingTable(row, col, (string)this.excelService.GetCellProperty(this.Worksheet, row, col, CellInfo.Source));
                                }

                                this.resetAddressReferences();
                            }
                            break;
                        // For types 17 and 18, the command's list goes with the current synced
                        // range to MergeExcelRange and UnmergeExcelRange respectively.
                        case 17:
                            if (this.SheetId == (long)oneSubCommand["sheetId"])
                            {
                                JavaScriptArray mergeList = (JavaScriptArray)oneSubCommand["list"];
                                Excel.Range range = this.getRangeOnExcel();
                                this.MergeExcelRange(mergeList, range);
                            }
                            break;
                        case 18:
                            if (this.SheetId == (long)oneSubCommand["sheetId"])
                            {
                                JavaScriptArray unmergeList = (JavaScriptArray)oneSubCommand["list"];
                                Excel.Range range = this.getRangeOnExcel();
                                this.UnmergeExcelRange(unmergeList, range);
                            }
                            break;
                        case 4: //Root Cell Update
                            break;

                    }//end of swtich
                    }
                    finally
                    {
                        this.ReleaseMutex();
                    }

                    // SequenceNo moves to this command's seq unless the command has a non-zero
                    // nop. A nop command is still applied but does not advance the counter, so a
                    // later command with the same seq is still accepted. If a handler throws, the
                    // exception leaves the loop before this line, and the rest of the batch is not
                    // applied.
                    if (!oneSubCommand.ContainsKey("nop") || 0 == (long)oneSubCommand["nop"])
                        this.SequenceNo = currentSeq;

                }//end of foreach
            }//end of if
        }
        #endregion

        #region "Initialization & unbinding"
        /// <summary>
        /// Returns true at once for an entry that is already enabled. Otherwise it checks that the
        /// worksheet still exists, then reads the mapped spreadsheet's permission text and accepts
        /// it only when it ends with one of three read suffixes. On success the entry is marked
        /// enabled, saved to the config sheet and reinitialised through a MappingInitializer
        /// holding just this entry.
        /// </summary>
        public override bool EnableEntry()
        {
            if (!this.Disabled)
                return true;

            if (this.isWorksheetNotFound())
            {
                //warn: disable
                System.Windows.Forms.MessageBox.Show("Unable to activate the selected mapping as the excel worksheet has been deleted");
                return false;
            }


            bool enabled = false;
            logger.Info("Entry #" + this.configIndex + " is going to be Enabled");

            try
            {
                // A caught service exception from the lookup or the initializer gives the same
                // message and false result as a refused permission. Other exceptions propagate.
                Spreadsheet spreadsheet = EditGridExcelAddin.Session.GetSpreadsheetByBookId(this.BookId);
                string permission = ExcelUtils.ReadEditGridSpreadsheetPermission(spreadsheet);
                if (permission.EndsWith("Read Only") || permission.EndsWith("Read and Protected Write") || permission.EndsWith("Read and Write"))
                {
                    // The revision id is refreshed and the entry saved as enabled before the
                    // initializer starts, so it works with the current BookRevId.
                    this.BookRevId = spreadsheet.SpreadsheetRevisionId;
                    this.Disabled = false;
                    this.excelService.UpdateConfig(this.configSheet, this);

                    List<ConfigEntry> entries = new List<ConfigEntry>();
                    entries.Add(this);

                    EvbeDex.RenleTec.MappingInitializer mi = new EvbeDex.RenleTec.MappingInitializer(entries, Workbook);
                    mi.StartInitializeMappings();
                    this.Remarks = "";
                    enabled = true;
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Unable to activate the selected mapping as the mapped spreadsheet is unavailable");
                }
            }
            catch (RenleTecServiceException)
            {
                System.Windows.Forms.MessageBox.Show("Unable to activate the selected mapping as the mapped spreadsheet is unavailable");
            }

            return enabled;
        }

        ///Load data to the region
        public override void InitRegion(ConfigEntry.OnInitCompleted onComplete, Request.onFailureHandler onFailure, int passingIndex)
        {

            // This flag stays set until the range content arrives, or the layout is refused. If a
            // request fails, it is never cleared, so local edits stay ignored.
            initializingMapping = true;



            // The change checker is created here but started only by
            // InitCallBackForCheckOutRangeContent, and the region's values are blanked before any
            // request goes out. Two requests run in sequence: CheckOutLayout for the book
            // revision, then CheckOutRangeContent, sent from the layout handler.
            logger.Debug("Subscribed Region Initializing Region ....");
            //create change listener
            this.CreateChangeChecker(OnWorksheetChange);



            //remove old content if any (Bug fix : EditGrid.API-t1268209343926)
            excelService.WriteRange(this.getRangeOnExcel(), System.Type.Missing , "");

            //We have to start with a checkoutLayout request 
            Request checkOutLayoutRequest = new Request();
            // The layout request carries only bookRevId. The caller's onFailure is attached to
            // this request and not to the content request.
            Hashtable checkOutLayoutRequestParams = new Hashtable();
            checkOutLayoutRequestParams.Add("bookRevId", this.BookRevId);
            Command checkOutLayoutCommand = new Command("CheckOutLayout", checkOutLayoutRequestParams);

            checkOutLayoutCommand.Handler = delegate(JavaScriptObject checkOutLayoutResponse)
            {
                // A type of -1 marks a refused layout. The entry is disabled and saved, the flag
                // is cleared and onComplete is still called with passingIndex, so both refusal and
                // success report completion.
                if (Convert.ToInt32(checkOutLayoutResponse["type"]) == -1)
                {
                    //Error
                    logger.Debug("Error loading data: " + checkOutLayoutResponse["reason"]);
                    this.Disabled = true;
                    this.excelService.UpdateConfig(configSheet, this);
                    this.initializingMapping = false;
                    if (onComplete != null)
                        onComplete(passingIndex);
                    return;
                }

                // The layout's seq becomes the starting SequenceNo and is shared with the session
                // for this book revision. OnEventdDisconnect later skips any command at or below
                // it.
                this.SequenceNo = Convert.ToInt32(checkOutLayoutResponse["seq"]);

                this.egSession.UpdateSequenceNo(this.BookRevId, this.SequenceNo);

                Request contentRangeRequest = new Request();
                Hashtable contentRangesRequestParams = new Hashtable();
                contentRangesRequestParams.Add("bookRevId", this.BookRevId);
                contentRangesRequestParams.Add("sheetId", this.SheetId);
                // The zero-based R/C form from getRangeOnEditGrid, for example R1C1:R4C3 for
                // B2:D5.
                contentRangesRequestParams.Add("range", getRangeOnEditGrid());

                Command contentRangeCommand = new Command("CheckOutRangeContent", contentRangesRequestParams);
                contentRangeCommand.Handler = delegate(JavaScriptObject jsonContentReqResponse)
                {
                    // Writes the content, clears initializingMapping, reports completion, and only
                    // then protects the sheet if protectWorksheet is set. This happens even when
                    // the content response was an error.
                    Excel.Worksheet sheet = this.GetWorksheet();
                    this.InitCallBackForCheckOutRangeContent(jsonContentReqResponse);

                    this.initializingMapping = false;

                    if (onComplete != null)
                        onComplete(passingIndex);

                    if (this.protectWorksheet)
                    {
                        this.excelService.ProtectWorksheet(sheet);
                    }
                };


                contentRangeRequest.addCommand(contentRangeCommand);
                this.egSession.EnqueueGridRequest(contentRangeRequest);

            };

            checkOutLayoutRequest.addCommand(checkOutLayoutCommand);
            checkOutLayoutRequest.onFailure = onFailure;
          

            this.egSession.EnqueueGridRequest(checkOutLayoutRequest);

        }

        /*
         For Sync Region, when data from EditGrid came in, 
         we create an objects and Write to the particular cell, 
         after each cell has been stored, 
         we enforce the excel to recalculate (incremental update the "UsedRange")
         and change some styles in order to show the data more clearly
        */
        public void InitCallBackForCheckOutRangeContent(JavaScriptObject checkoutRangeContentResponse)
        {
            // On an error response nothing is written. The entry is disabled and saved, with a
            // message box shown only if it was enabled before.
            if (Convert.ToInt32(checkoutRangeContentResponse["type"]) == -1)
            {
                //Error
                logger.Debug("Error loading data: " + checkoutRangeContentResponse["reason"]);
                
                if (!this.Disabled)
                {
                    //warn only if the disabled status is changed
                    System.Windows.Forms.MessageBox.Show("The requested spreadsheet is no longer available, mapping will be disabled.");
                    this.Disabled = true;
                    this.excelService.UpdateConfig(configSheet, this);
                }
                return;
            }

            // The sheet is unprotected and the whole region cleared of content and style before
            // the new content is written, so cells absent from the response end up blank.
            this.excelService.UnprotectWorksheet(this.GetWorksheet());
            this.ClearRangeContentStyleAtOnce(ExcelUtils.ConvertColumnNoToAB(TopLeft_Col.Value) + TopLeft_Row.Value,
            ExcelUtils.ConvertColumnNoToAB(BottomRight_Col.Value) + BottomRight_Row.Value);

            JavaScriptArray responses = (JavaScriptArray)checkoutRangeContentResponse["subCommands"];

            this.writeToRegion(responses);

            logger.Debug("Entry # " + this.configIndex + " Subscribing bookRev update :: " + this.BookRevId);
            // The subscription is made once the content is in place and passes the SequenceNo held
            // at this point, so later updates continue from it into OnEventdDisconnect.
            this.egSession.SubscribeToBookrevUpdate(this.BookRevId, this.SequenceNo, OnEventdDisconnect);


            this.UpdateRegion();

            // Change checking starts last, after all initial writes and UpdateRegion.
            this.changeChecker.Start();

        }

        #endregion

        /// <summary>
        /// Both bounds are inclusive. For region B2:D5, row 5 column 4 is inside and row 6 is not.
        /// The values are compared as doubles, so a row of 2.5 would also count as inside.
        /// </summary>
        public override bool containCell(double row, double col)
        {
            return containColumn(col) && containRow(row);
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
        /// Zero-based R/C form of the region: B2:D5 gives R1C1:R4C3.
        /// </summary>
        public override string getRangeOnEditGrid()
        {
            return "R" + (TopLeft_Row.Value - 1) + "C" + (TopLeft_Col.Value -1 ) + ":R" + (BottomRight_Row.Value - 1) + "C" + (BottomRight_Col.Value -1);
        }

        /// <summary>
        /// Builds A1 corners from the current CellInfo values and logs them. Corners at row 2
        /// column 2 and row 5 column 4 give B2:D5.
        /// </summary>
        public override Excel.Range getRangeOnExcel()
        {
            string A1onExcel = ExcelUtils.ConvertColumnNoToAB(TopLeft_Col.Value) + TopLeft_Row.Value;
            
            string B1onExcel = ExcelUtils.ConvertColumnNoToAB(BottomRight_Col.Value) + BottomRight_Row.Value;
            logger.Debug("SyncRange = " + A1onExcel + ":" + B1onExcel);
            return excelService.Get_Range(this.GetWorksheet(), A1onExcel, B1onExcel);
        }

        /// <summary>
        /// Inclusive scan from from to to. Rows with no entry count as available, and the first row
        /// flagged false makes the result false. An empty span (from &gt; to) returns true.
        /// </summary>
        private bool isRowStateAvailable(int from, int to)
        {
            bool rowStateAvailable = true;

            for (int row = from; row <= to; row++)
            {
                if (this.RowState.ContainsKey(row) && false == (bool)this.RowState[row])
                {
                    rowStateAvailable = false; 
                    break;
                }
            }

            return rowStateAvailable;
        }

        /// <summary>
        /// Same inclusive scan as isRowStateAvailable, over ColumnState.
        /// </summary>
        private bool isColumnStateAvailable(int from, int to)
        {
            bool columnStateAvailable = true;

            for (int col = from; col <= to; col++)
            {
                if (this.ColumnState.ContainsKey(col) && false == (bool)this.ColumnState[col])
                {
                    columnStateAvailable = false;
                    break;
                }
            }

            return columnStateAvailable;
        }

        /// <summary>
        /// Replaces the bottom-right CellInfo values with the given numbers and the formulas now in
        /// columns 4 and 5 of the config row. Those formulas have to be written first.
        /// </summary>
        private void updateBottomRightReference(int row, int col)
        {
            this.BottomRight_Row = new CellInfo(row, this.excelService.GetCellProperty(this.configSheet, this.configIndex, 4, ExcelService.FORMULA));
            this.BottomRight_Col = new CellInfo(col, this.excelService.GetCellProperty(this.configSheet, this.configIndex, 5, ExcelService.FORMULA));
        }

        /// <summary>
        /// Writes each corner's Reference back as a formula into columns 2 (top row), 3 (left
        /// column), 4 (bottom row) and 5 (right column) of the config row.
        /// </summary>
        private void resetAddressReferences()
        {
            this.excelService.SetCellProperty(this.configSheet, this.configIndex, 2, ExcelService.FORMULA, this.TopLeft_Row.Reference);
            this.excelService.SetCellProperty(this.configSheet, this.configIndex, 3, ExcelService.FORMULA, this.TopLeft_Col.Reference);
            this.excelService.SetCellProperty(this.configSheet, this.configIndex, 4, ExcelService.FORMULA, this.BottomRight_Row.Reference);
            this.excelService.SetCellProperty(this.configSheet, this.configIndex, 5, ExcelService.FORMULA, this.BottomRight_Col.Reference);

        }

        /// <summary>
        /// Applies only the cell-size sub-commands of a layout response and ignores all other
        /// types. There is no sheetId filter here, unlike in OnEventdDisconnect.
        /// </summary>
        private void handleLinkedSheet_CheckOutLayoutResponse(JavaScriptObject jsonResponse)
        {
            JavaScriptArray subCommands = (JavaScriptArray)jsonResponse["subCommands"];

            foreach (JavaScriptObject oneSubCommand in subCommands)
            {
                int type = Convert.ToInt32(oneSubCommand["type"]);

                switch (type)
                {
                    case EditGridSpreadsheet.EG_TYPE_CELL_SIZE:
                        this.HandleCellSizeUpdate(oneSubCommand);
                        break;
                }
                
            }
        }

      
    }

}

/*
 * Mirrors a whole remote sheet into an Excel worksheet as a read-only subscribed mapping.
 * InitRegion clears the worksheet and requests the layout, which sets the region's size (extents
 * below 50 are raised to 50) and its bottom-right corner formulas on the config sheet. It then
 * requests the cell contents, writes them and subscribes to revision updates with
 * OnEventdDisconnect as the callback. That callback applies each incoming sub-command, skips any
 * whose sequence number was already applied, and advances SequenceNo. RowState, ColumnState and
 * the inherited CellState are set false for the rows, columns or cells being changed and back to
 * true afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Newtonsoft.Json;
using EvbeDex.RenleTec;
using Excel = Microsoft.Office.Interop.Excel;
using EvbeDex.Utils;
using System.Windows.Forms;
using RenleTec.API.Client;

namespace EvbeDex.Entity
{
    public class SubscribedSheetEntry : ConfigEntry
    {
        /// <summary>
        /// Keyed by Excel row or column number; an index with no key counts as available in
        /// isRowStateAvailable and isColumnStateAvailable.
        /// </summary>
        Hashtable ColumnState = new Hashtable();
        Hashtable RowState = new Hashtable();
        /// <summary>
        /// Smallest extents accepted from a layout response; a smaller extent is raised to these
        /// before the region is sized.
        /// </summary>
        int minExtendCol = 50;
        int minExtendRow = 50;

        /// <summary>
        /// Size of the latest selection, recorded by OnSelectionChange.
        /// </summary>
        int selectedRowCount;
        int selectedColumnCount;

        /// <summary>
        /// When true, InitRegion unprotects the worksheet before writing and protects it again on
        /// each path that finishes initialization.
        /// </summary>
        public bool protectWorksheet = true;
        /// <summary>
        /// Every subscribed sheet starts read-only and maps from cell A1 (row 1, column 1).
        /// </summary>
        public SubscribedSheetEntry(EditGridSession egSession):base(egSession)
        {
            this.Type = SUBSCRIBED_SHEET;
            this.ReadOnly = true;
            MappedCell_Row = 1;
            MappedCell_Col = 1;
        }

        public SubscribedSheetEntry(EditGridSession egSession, Excel.Worksheet configSheet, int configIndex)
            : base(egSession)
        {
            Type = SUBSCRIBED_SHEET;
            ReadOnly = true;
            MappedCell_Row = 1;
            MappedCell_Col = 1;
            SetConfigReference(configSheet, configIndex);
        }
        /// <summary>
        /// Unlike the other two constructors, this one sets no MappedCell_Row or MappedCell_Col,
        /// leaving them as the base constructor left them.
        /// </summary>
        public SubscribedSheetEntry(EditGridSession egSession, Excel.Worksheet configSheet, int configIndex,bool protectWorksheet)
            : base(egSession)
        {
            Type = SUBSCRIBED_SHEET;
            ReadOnly = true;
            this.protectWorksheet = protectWorksheet;
            SetConfigReference(configSheet, configIndex);
        }

        public void OnSelectionChange(Excel.Range Target)
        {
            this.selectedColumnCount = Target.Columns.Count;
            this.selectedRowCount = Target.Rows.Count;
            
        }

        #region Update From EditGrid
        /// <summary>
        /// Callback passed to SubscribeToBookrevUpdate. It does nothing once the entry is disabled,
        /// and it disables the entry with a remark if its worksheet is gone.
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
            logger.Debug(BookName+"."+SheetName+" :: Entry #" + configIndex + " eventd disconnected");
            // A missing or empty subCommands array applies nothing and leaves SequenceNo
            // unchanged.
            JavaScriptArray cmds = (JavaScriptArray)jsObject["subCommands"];
            if (cmds != null && cmds.Count > 0)
            {
                int beginColRange, beginRowRange, endColRange, endRowRange;
                long clearType;
                foreach (JavaScriptObject subCmd in cmds)
                {
                    // seq defaults to the current SequenceNo. With SequenceNo 10, a command with
                    // seq 10 is skipped and seq 11 is applied; a command without "seq" is applied
                    // but does not move SequenceNo.
                    long seq = this.SequenceNo;
                    if (subCmd.ContainsKey("seq"))
                    {
                        seq = (long)subCmd["seq"];
                        if (seq <= this.SequenceNo)
                        {
                            continue;
                        }
                    }
                    string topLeftAddr = String.Empty;
                    string bottomRightAddr = String.Empty;
                    switch (Convert.ToInt32(subCmd["type"]))
                    {
                        
                        case Constants.UpdateCell: //CellContentUpdate
                            
                            if ((long)subCmd["sheetId"] == this.SheetId)
                            {
                                // Coordinates arrive in remote numbering and are converted to
                                // Excel row and column first; containCell accepts every cell here.
                                int row = convertRow_EditGridToExcel((long)subCmd["row"]);
                                int col = convertColumn_EditGridToExcel((long)subCmd["col"]);
                                
                                if (containCell(row, col))
                                {
                                   
                                    // Grows the corner instead of dropping the update. With a
                                    // bottom-right of D10 and an update at row 12, column 2,
                                    // newRow is 12 and newCol stays 4, so both corner formulas are
                                    // rewritten to point at D12.
                                    if (row > this.BottomRight_Row.Value || col > this.BottomRight_Col.Value)
                                    {
                                        int newRow = row > this.BottomRight_Row.Value ? row : BottomRight_Row.Value;
                                        int newCol = col > this.BottomRight_Col.Value ? col : BottomRight_Col.Value;
                                        string newBottomRightAddress = Utils.ExcelUtils.ConvertColumnNoToAB(newCol) + newRow;
                                        excelService.SetCellProperty(configSheet, configIndex, Constants.PropCol_RightMostRow, ExcelService.VALUE2, "=CELL(\"row\", '" + Worksheet.Name.Replace("'", "''") + "'!" + newBottomRightAddress + ")");
                                        excelService.SetCellProperty(configSheet, configIndex, Constants.PropCol_RightMostColumn, ExcelService.VALUE2, "=CELL(\"col\", '" + Worksheet.Name.Replace("'", "''") + "'!" + newBottomRightAddress + ")");
                                        this.updateBottomRightReference(newRow, newCol);
                                    }
                                    // The cell is marked false while it is being written and true
                                    // again afterwards.
                                    this.CellState[getCellStateKey(row,col)] = false;
                                    string fomularValue = (string)subCmd["text"];
                                    long valueType = subCmd.ContainsKey("vtype") ? (long)subCmd["vtype"] : -1;
                                    fomularValue = fomularValue != String.Empty && (fomularValue.Substring(0, 1) == "'" || valueType == 60) ? fomularValue : (string)subCmd["rtext"];
                                    this.writeJavaScriptObjToRegion(subCmd, false);
                                    this.CellState[getCellStateKey(row, col)] = true;
                                }
                                
                            }
                            break;
                        case Constants.ResizeCell:
                            if (this.SheetId == (long)subCmd["sheetId"])
                            {
                                this.HandleCellSizeUpdate(subCmd);
                            }
                            break;
                        case Constants.ChgAttr://handle cell style update.
                            if (this.SheetId == (long)subCmd["sheetId"])
                            {
                                this.HandleStyleUpdate(subCmd, this.getRangeOnExcel());
                            }
                            break;
                        case Constants.ClearRange://clear
                            if (this.SheetId == (long)subCmd["sheetId"])
                            {
                                // All four corners are converted before building the addresses; a
                                // clear type other than content-only or content-and-style changes
                                // nothing.
                                beginColRange = convertColumn_EditGridToExcel((long)subCmd["startCol"]);
                                beginRowRange = convertRow_EditGridToExcel((long)subCmd["startRow"]);
                                endColRange = convertColumn_EditGridToExcel((long)subCmd["endCol"]);
                                endRowRange = convertRow_EditGridToExcel((long)subCmd["endRow"]);
                                clearType = (long)subCmd["clearType"];
                                topLeftAddr = ExcelUtils.ConvertColumnNoToAB(beginColRange) + beginRowRange;
                                bottomRightAddr = ExcelUtils.ConvertColumnNoToAB(endColRange) + endRowRange;
                                switch (clearType)
                                {
                                    case EditGridSpreadsheet.EG_RANGE_CLEAR_TYPE_CONTENT_ONLY:
                                        ClearRangeContentAtOnce(topLeftAddr, bottomRightAddr);
                                        break;
                                    case EditGridSpreadsheet.EG_RANGE_CLEAR_TYPE_CONTENT_STYLE:
                                        ClearRangeContentStyleAtOnce(topLeftAddr, bottomRightAddr);
                                        break;
                                }
                            }
                            break;
                        case Constants.DelRow://HandleRowRangeUpdate
                            if (this.SheetId == (long)subCmd["sheetId"])
                            {
                                // Serves both directions: from greater than to deletes (from - to)
                                // rows at to, while from less than to inserts (to - from) rows at
                                // from. With from 8 and to 5, three rows are deleted at row 5, and
                                // rows 5 to 7 are marked false during the delete. Equal values do
                                // nothing.
                                double rowFrom = convertRow_EditGridToExcel((long)subCmd["from"]);
                                double rowTo = convertRow_EditGridToExcel((long)subCmd["to"]);
                                if (rowFrom > rowTo)
                                {
                                    for (int i = (int)rowTo; i < rowFrom; i++)
                                    {
                                        this.RowState[i] = false;
                                    }
                                    excelService.DeleteRows(this.Worksheet, rowTo, rowFrom - rowTo, Excel.XlDeleteShiftDirection.xlShiftUp);
                                    for (int i = (int)rowTo; i < rowFrom; i++)
                                    {
                                        this.RowState[i] = true;
                                    }
                                }
                                else if (rowFrom < rowTo)
                                {
                                    for (int i = (int)rowFrom; i < rowTo; i++)
                                    {
                                        this.RowState[i] = false;
                                    }
                                    excelService.InsertRows(this.Worksheet, rowFrom, rowTo - rowFrom, Excel.XlInsertShiftDirection.xlShiftDown);
                                    for (int i = (int)rowFrom; i < rowTo; i++)
                                    {
                                        this.RowState[i] = true;
                                    }
                                }
                            }
                            break;
                        case Constants.DelCol://HandleColRangeUpdate
                            if (this.SheetId == (long)subCmd["sheetId"])
                            {
                                // Same rule as rows: with from 3 and to 6, three columns are
                                // inserted at column 3, and columns 3 to 5 are marked false while
                                // that happens.
                                double colFrom = convertColumn_EditGridToExcel((long)subCmd["from"]);
                                double colTo = convertColumn_EditGridToExcel((long)subCmd["to"]);
                                if (colFrom > colTo)
                                {
                                    for (int i = (int)colTo; i < colFrom; i++)
                                    {
                                        this.ColumnState[i] = false;
                                    }
                                    excelService.DeleteColumns(this.Worksheet, colTo, colFrom - colTo, Excel.XlDeleteShiftDirection.xlShiftToLeft);
                                    for (int i = (int)colTo; i < colFrom; i++)
                                    {
                                        this.ColumnState[i] = true;
                                    }
                                }
                                else if (colFrom < colTo)
                                {
                                    for (int i = (int)colFrom; i < colTo; i++)
                                    {
                                        this.ColumnState[i] = false;
                                    }
                                    excelService.InsertColumns(this.Worksheet, colFrom, colTo - colFrom, Excel.XlInsertShiftDirection.xlShiftToRight);
                                    for (int i = (int)colFrom; i < colTo; i++)
                                    {
                                        this.ColumnState[i] = true;
                                    }
                                }
                            }
                            break;
                        // Types 17 and 18 take their ranges from the command's "list" array and
                        // apply them within the entry's Excel range.
                        case 17: //MERGE
                            if (this.SheetId == (long)subCmd["sheetId"])
                            {
                                this.MergeExcelRange((JavaScriptArray)subCmd["list"], this.getRangeOnExcel());
                            }
                            break;
                        case 18: //UNMERGE
                            if (this.SheetId == (long)subCmd["sheetId"])
                            {
                                this.UnmergeExcelRange((JavaScriptArray)subCmd["list"], this.getRangeOnExcel());
                            }
                            break;
                        case 4://HandleCellCommentUpdate
                            //no comment function in this stage.

                            break;
                    }
                    // Commands flagged with a nonzero "nop" are applied but never advance
                    // SequenceNo.
                    if (!subCmd.ContainsKey("nop") || (long)subCmd["nop"] == 0)
                    {
                        this.SequenceNo = seq;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns true at once for an enabled entry. Otherwise it re-checks the worksheet and the
        /// remote permission, and on success refreshes BookRevId, saves the config and
        /// re-initializes the mapping. A RenleTecServiceException shows a message and returns
        /// false.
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
            bool resultStatus = false;
            logger.Info("Entry #" + configIndex + " is going to be Enabled");
            try
            {
                Spreadsheet spreadsheet = EditGridExcelAddin.Session.GetSpreadsheetByBookId(this.BookId);
                string permission = ExcelUtils.ReadEditGridSpreadsheetPermission(spreadsheet);
                // Permissions are matched by suffix, so any value ending in one of these three
                // texts is accepted.
                if (permission.EndsWith("Read Only") || permission.EndsWith("Read and Protected Write") || permission.EndsWith("Read and Write"))
                {
                    this.BookRevId = spreadsheet.SpreadsheetRevisionId;
                    this.Disabled = false;
                    excelService.UpdateConfig(configSheet, this);
                    List<ConfigEntry> initMappingList = new List<ConfigEntry>();
                    initMappingList.Add(this);
                    MappingInitializer mapInit = new MappingInitializer(initMappingList, this.Workbook);
                    mapInit.StartInitializeMappings();
                    this.Remarks = "";
                    resultStatus = true;
                }
                else
                {
                    MessageBox.Show("Unable to activate the selected mapping as the mapped spreadsheet is unavailable");
                }
            }
            catch (RenleTecServiceException)
            {
                MessageBox.Show("Unable to activate the selected mapping as the mapped spreadsheet is unavailable");
            }
            return resultStatus;
        }
        #region Init Map

        /// <summary>
        /// initializingMapping stays true until one of the two response handlers finishes.
        /// onComplete receives passingIndex on both the error and success paths, while onFailure is
        /// attached only to the layout request.
        /// </summary>
        public override void InitRegion(OnInitCompleted onComplete, Request.onFailureHandler onFailure, int passingIndex)
        {
            initializingMapping = true;
            Excel.Worksheet workSheet = this.GetWorksheet();
            if (protectWorksheet)
            {
                this.excelService.UnprotectWorksheet(workSheet);
            }
            logger.Debug("Subscribed sheet Initializing Region ....");
            
                // Empties every cell of the worksheet before the layout is requested.
                excelService.WriteRange(Worksheet.Cells, System.Type.Missing, "");
            
            Request req = new Request();
            Hashtable param = new Hashtable();
            param.Add("bookRevId", this.BookRevId);
            Command checkOutLayoutCmd = new Command("CheckOutLayout", param);
            checkOutLayoutCmd.Handler = new Command.JsonHandler(delegate(JavaScriptObject checkOutLayoutResponse)
            {
                // A type of -1 marks a failed layout: the entry is disabled and saved, and
                // initialization ends without requesting content.
                if (Convert.ToInt32(checkOutLayoutResponse["type"]) == -1)
                {
                    logger.Debug("Error loading data: " + checkOutLayoutResponse["reason"]);
                    this.Disabled = true;
                    excelService.UpdateConfig(this.configSheet, this);
                    initializingMapping = false;
                    if (onComplete != null)
                    {
                        onComplete(passingIndex);
                    }
                    if (protectWorksheet)
                    {
                        excelService.ProtectWorksheet(workSheet);
                    }
                    return;
                }
                // The layout's sequence number becomes the starting point shared with the session,
                // so later updates at or below it are skipped.
                this.SequenceNo = Convert.ToInt32(checkOutLayoutResponse["seq"]);
                this.egSession.UpdateSequenceNo(BookRevId, SequenceNo);
                // The layout must be handled first, because getRangeOnEditGrid below reads the
                // BottomRight values it sets.
                handleLinkedSheet_CheckOutLayoutResponse(checkOutLayoutResponse);

                // The content request is enqueued from inside the layout handler, so it goes out
                // only after the layout has arrived.
                Request rangeReq = new Request();
                
                Hashtable rangeParam = new Hashtable();
                rangeParam.Add("bookRevId", this.BookRevId);
                rangeParam.Add("sheetId", SheetId);
                rangeParam.Add("range", this.getRangeOnEditGrid());
                Command checkOutRangeContentCmd = new Command("CheckOutRangeContent", rangeParam);
                checkOutRangeContentCmd.Handler = new Command.JsonHandler((JavaScriptObject jsonContentReqResponse) =>
                {
                    Excel.Worksheet wSheet=this.GetWorksheet();
                    InitCallBackForCheckOutRangeContent(jsonContentReqResponse);
                    initializingMapping = false;
                    if (onComplete != null)
                    {
                        onComplete(passingIndex);
                    }
                    if (protectWorksheet)
                    {
                        excelService.ProtectWorksheet(wSheet);
                    }
                    
                });
                rangeReq.addCommand(checkOutRangeContentCmd);
                this.egSession.EnqueueGridRequest(rangeReq);
                
            }
            );
            req.addCommand(checkOutLayoutCmd);
            req.onFailure = onFailure;
            this.egSession.EnqueueGridRequest(req);
            
            
        }

        /// <summary>
        /// On an error response it shows a message and disables the entry once, unless it is
        /// already disabled. On success it clears A1 to the bottom-right corner and writes the
        /// content, then subscribes from SequenceNo before UpdateRegion runs.
        /// </summary>
        public void InitCallBackForCheckOutRangeContent(JavaScriptObject checkoutRangeContentResponse)
        {
            if (Convert.ToInt32(checkoutRangeContentResponse["type"]) == -1)
            {
                logger.Debug("Error loading data: " + checkoutRangeContentResponse["reason"]);
                if (!Disabled)
                {
                    MessageBox.Show("The requested spreadsheet is no longer available, mapping will be disabled.");
                    this.Disabled = true;
                    excelService.UpdateConfig(this.configSheet, this);
                }
                return;
            }
            excelService.UnprotectWorksheet(GetWorksheet());
            this.ClearRangeContentStyleAtOnce("A1", ExcelUtils.ConvertColumnNoToAB(BottomRight_Col.Value) + this.BottomRight_Row.Value);
            JavaScriptArray cmds = (JavaScriptArray)checkoutRangeContentResponse["subCommands"];
            this.writeToRegion(cmds);
            logger.Debug("Entry # " + configIndex + " Subscribing bookRev update :: " + this.BookRevId);
            this.egSession.SubscribeToBookrevUpdate(this.BookRevId, this.SequenceNo, OnEventdDisconnect);
            this.UpdateRegion();
        }

        #endregion
        #region private method region
        /// <summary>
        /// The entry spans the whole sheet, so every cell counts as inside; this is why updates
        /// past the corner grow the region.
        /// </summary>
        public override bool containCell(double row, double col)
        {
            return true;
        }
        public override string getRangeOnEditGrid()
        {
            // Excel numbering starts at 1 and remote numbering at 0, so a bottom-right of row 51,
            // column 51 gives "R0C0:R50C50".
            return "R0C0:R" + (this.BottomRight_Row.Value - 1) + "C" + (this.BottomRight_Col.Value - 1);
        }


        /// <summary>
        /// Checks an inclusive range and stops at the first row marked false.
        /// </summary>
        private bool isRowStateAvailable(int from, int to)
        {
            bool result = true;
            for (int i = from; i <= to; i++)
            {
                if (this.RowState.ContainsKey(i) && !(bool)this.RowState[i])
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        private bool isColumnStateAvailable(int from, int to)
        {
            bool result = true;
            for (int i = from; i <= to; i++)
            {
                if (this.ColumnState.ContainsKey(i) && !(bool)this.ColumnState[i])
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Stores the new number together with the formula just read back from the config sheet.
        /// </summary>
        private void updateBottomRightReference(int row, int col)
        {
            this.BottomRight_Row = new CellInfo(row, excelService.GetCellProperty(configSheet, configIndex, Constants.PropCol_RightMostRow, ExcelService.FORMULA));
            this.BottomRight_Col = new CellInfo(col, excelService.GetCellProperty(configSheet, configIndex, Constants.PropCol_RightMostColumn, ExcelService.FORMULA));
        }

        /// <summary>
        /// Points config column 1 and the current row and column properties back at A1 of this
        /// sheet.
        /// </summary>
        private void resetReferenceToA1()
        {
            excelService.SetCellProperty(configSheet, configIndex, 1, ExcelService.FORMULA, "=CELL(\"address\", '" + this.SheetName.Replace("'", "''") + "'!A1)");
            excelService.SetCellProperty(configSheet, configIndex, Constants.PropCol_CurrentRow, ExcelService.FORMULA, "=CELL(\"row\", '" + this.SheetName.Replace("'", "''") + "'!A1)");
            excelService.SetCellProperty(configSheet, configIndex, Constants.PropCol_CurrentColumn, ExcelService.FORMULA, "=CELL(\"col\", '" + this.SheetName.Replace("'", "''") + "'!A1)");
        }

        /// <summary>
        /// Handles only cell-size and layout sub-commands from the layout response; any other type
        /// is ignored.
        /// </summary>
        private void handleLinkedSheet_CheckOutLayoutResponse(JavaScriptObject jsonResponse)
        {
            JavaScriptArray cmds = (JavaScriptArray)jsonResponse["subCommands"];
            foreach (JavaScriptObject subCmd in cmds)
            {
                int type =Convert.ToInt32(subCmd["type"]);
                switch (type)
                {
                    case Constants.ResizeCell://UpdateCellSize
                        HandleCellSizeUpdate(subCmd);
                        break;
                    case Constants.UpdateLayout://UpdateReferList
                        JavaScriptArray sheets = (JavaScriptArray)subCmd["sheets"];
                        Excel.Range sourceRange = null;
                        foreach (JavaScriptObject sheet in sheets)
                        {
                            long id = Convert.ToInt64(sheet["id"]);
                            if (id == this.SheetId)
                            {
                                // With extentCol 20 and extentRow 100, the column is raised to 50,
                                // giving mappedRange "R0C0:R100C50". The corner then becomes
                                // column 51 ("AY") and row 101, i.e. "AY101".
                                int extendCol = Convert.ToInt32(sheet["extentCol"]);
                                int extendRow = Convert.ToInt32(sheet["extentRow"]);
                                if (extendCol < minExtendCol)
                                {
                                    extendCol = minExtendCol;
                                }
                                if (extendRow < minExtendRow)
                                {
                                    extendRow = minExtendRow;
                                }
                                mappedRange = "R0C0:R" +extendRow+"C"+extendCol;
                                string bottomRightRange = ExcelUtils.ConvertColumnNoToAB(extendCol + 1) + (extendRow + 1);
                                sourceRange = excelService.Get_Range(this.GetWorksheet(), "A1", bottomRightRange);
                                excelService.SetCellProperty(configSheet, configIndex, Constants.PropCol_RightMostRow, ExcelService.VALUE2, "=CELL(\"row\", '" + Worksheet.Name.Replace("'", "''") + "'!" + bottomRightRange + ")");
                                excelService.SetCellProperty(configSheet, configIndex, Constants.PropCol_RightMostColumn, ExcelService.VALUE2, "=CELL(\"col\", '" + Worksheet.Name.Replace("'", "''") + "'!" + bottomRightRange + ")");
                                // Stored one above the extent, so getRangeOnEditGrid subtracts 1
                                // and reproduces the same remote range as mappedRange.
                                this.BottomRight_Row = new CellInfo(extendRow+1, excelService.GetCellProperty(configSheet, configIndex, Constants.PropCol_RightMostRow, ExcelService.FORMULA));
                                this.BottomRight_Col = new CellInfo(extendCol+1, excelService.GetCellProperty(configSheet, configIndex, Constants.PropCol_RightMostColumn, ExcelService.FORMULA));
                               }
                        }
                        // If no listed sheet matches SheetId, sourceRange stays null and no cell is
                        // marked.
                        if (sourceRange != null)
                        foreach (Excel.Range range in sourceRange)
                        {
                            // Marks every cell from A1 to the corner as available, e.g. 2601 cells
                            // for a 51 by 51 region, each read through GetCellProperty.
                            this.CellState[getCellStateKey((int)excelService.GetCellProperty(range, ExcelService.ROW), (int)excelService.GetCellProperty(range, ExcelService.COLUMN))] = true;
                        }
                        break;
                }
            }
        }
        #endregion
    }
}

/*
 * Wraps calls into a running Excel instance through COM interop, so each Excel call gets retries
 * and runs under the en-US culture. Each public method packs its Excel work into an ExcelCall
 * delegate with an OnExcelCallFailure fallback and hands both to MakeExcelCall, which retries on
 * COMException and returns the fallback after repeated failure. Cell reads and writes go through
 * GetCellProperty and SetCellProperty, which pick the Excel property by one of the integer field
 * codes declared at the top. A config worksheet holds one row per mapping: AddEntryOnConfigSheet
 * appends a row and builds a ConfigEntry from it, and UpdateConfig rewrites that row from an
 * entry. The shared workbooks field is filled and released inside each workbook call, and
 * needDisposeExcelApplication records that such a release or an intersection has happened.
 */
using EvbeDex.Entity;
using EvbeDex.RenleTec;
using EvbeDex.Utils;
using Excel = Microsoft.Office.Interop.Excel;
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using log4net;

namespace EvbeDex
{
    /// <summary>
    /// Holds one Excel application reference and carries out most workbook, sheet and cell
    /// operations against it through MakeExcelCall. No method here starts or quits Excel.
    /// </summary>
    public class ExcelService
    {
        //Excel.Worksheet Fields
        public const int ROW = 0;
        /// <summary>
        /// Field codes, ROW above included, say which Excel property GetCellProperty,
        /// SetCellProperty or GetWorksheetProperty reads or writes. Each code is a case label in
        /// those switches, and a switch cannot hold two equal labels, so the codes must stay
        /// distinct. A code with no case in the called method raises ArgumentException, which
        /// MakeExcelCall does not retry.
        /// </summary>
        public const int COLUMN = 1;
        public const int HAS_FORMULA = 3;
        public const int FORMULA = 4;
        public const int VALUE2 = 5;
        public const int TEXT = 6;
        public const int COLUMN_WIDTH = 7;
        public const int ROW_HEIGHT = 8;
        public const int FONT_STYLE = 9;
        public const int FONT_SIZE = 10;
        public const int FONT_COLOR = 11;
        public const int BACKGROUND_COLOR = 12;
        public const int NUMBER_FORMAT = 13;
        public const int FONT_BOLD = 14;
        public const int FONT_ITALIC = 15;
        public const int FONT_UNDERLINE = 16;
        public const int FONT_STRIKE_THROUGH = 17;
        public const int WRAP_TEXT = 19;
        public const int BORDER_TOP_STYLE = 20;
        public const int BORDER_TOP_COLOR = 21;
        public const int BORDER_BOTTOM_STYLE = 22;
        public const int BORDER_BOTTOM_COLOR = 23;
        public const int BORDER_LEFT_STYLE = 24;
        public const int BORDER_LEFT_COLOR = 25;
        public const int BORDER_RIGHT_STYLE = 26;
        public const int BORDER_RIGHT_COLOR = 27;
        /// <summary>
        /// Only GetWorksheetProperty handles this code. SetCellProperty and GetCellProperty throw
        /// ArgumentException for it.
        /// </summary>
        public const int WORKSHEET_VISIBLE = 30;
        /// <summary>
        /// Set-only code: the value must be a Hashtable with "address" and "displayText" entries.
        /// </summary>
        public const int HYPERLINK = 28;
        public const int HALIGN = 18;
        public const int VALIGN = 29;



        /// <summary>
        /// ClearRangeStyle puts these defaults back on a range after resetting it to the Normal
        /// style.
        /// </summary>
        public const String DEFAULT_FONT_STYLE = "Arial";
        public const int DEFAULT_FONT_SIZE = 10;
        public const Excel.XlVAlign DEFAULT_VALIGN = Excel.XlVAlign.xlVAlignBottom;



        private const int RETRY_MILISECONDS = 1000;

        /// <summary>
        /// Shared Excel instance passed in by the caller. getIntersection and the workbook methods
        /// use it, and DisposeExcelApplication releases it.
        /// </summary>
        public Excel.Application excelApplication;
        /// <summary>
        /// Holds the Workbooks collection only while OpenWorkbook, AddWorkbook or CloseWorkbooks
        /// runs. disposeWorkbooksReference releases it and sets it back to null.
        /// </summary>
        public Excel.Workbooks workbooks;
        /// <summary>
        /// Becomes true after disposeWorkbooksReference or getIntersection runs. Nothing in this
        /// class sets it back to false.
        /// </summary>
        public bool needDisposeExcelApplication = false;

        private static readonly ILog logger = LogManager.GetLogger(typeof(ExcelService));

        /// <summary>
        /// The Excel work to run. Its return value is what MakeExcelCall hands back on success.
        /// </summary>
        private delegate object ExcelCall();
        /// <summary>
        /// Supplies the return value when every attempt has raised COMException, for example null
        /// for lookups and false for actions.
        /// </summary>
        private delegate object OnExcelCallFailure();

        /// <summary>
        /// MakeExcelCall switches the thread to this culture for each Excel call. Culture-sensitive
        /// conversions during a call then follow en-US rules whatever the machine's setting.
        /// </summary>
        private CultureInfo operationCulture = new CultureInfo("en-US");

        /// <summary>
        /// Only stores the reference. workbooks stays null until a workbook method fills it.
        /// </summary>
        public ExcelService(Excel.Application excelApplication)
        {
            this.excelApplication = excelApplication;
        }

        /// <summary>
        /// Runs excelCall and retries it immediately on each COMException. The first try plus five
        /// retries makes six attempts in all. After the sixth failure onFailure supplies the return
        /// value and the error is only logged. Exceptions other than COMException are not caught
        /// here and pass straight to the caller, once the caller's culture is put back.
        /// </summary>
        private object MakeExcelCall(ExcelCall excelCall, OnExcelCallFailure onFailure, String logMsg)
        {
            bool success = false;
            int count = 0;
            object returnObj = null;
            // The thread's culture is saved here so it can be put back after the call.
            CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentCulture;
            // When the thread already runs en-US, the culture is neither switched nor restored.
            bool isOperationCulture = ci.Equals(this.operationCulture);

            if (!isOperationCulture)
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            }

            // The loop ends either on a successful call or once onFailure has given the result. No
            // wait is made between attempts.
            while (!success)
            {
                try
                {
                    returnObj = excelCall();
                    success = true;
                }
                catch (COMException e)
                {
                    // The log shows the attempt number before it is raised: 0 for the first
                    // failure, up to 5 for the sixth.
                    logger.Debug(logMsg + "(" + count + ")");
                    count++;

                    // Trace: failures that raise count to 1 through 5 loop again. The sixth
                    // failure makes count 6 and ends the loop with onFailure's value.
                    if (count > 5)
                    {
                        returnObj = onFailure();
                        success = true;
                        logger.Debug("-------- ComException on Excel Service --------------- ");
                        logger.Debug(e.Message);
                        logger.Debug(e.StackTrace);
                        logger.Debug("-------------------------------------------------------");
                    }
                }
                catch (Exception)
                {
                    // This runs whether or not the culture was switched. When it was not, ci is
                    // already en-US and the same culture is set again.
                    System.Threading.Thread.CurrentThread.CurrentCulture = ci;
                    throw;
                }
            }

            if (!isOperationCulture)
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            }

            // A fallback value can also be a real result, for example null from a lookup that
            // found nothing. So callers cannot tell a failure from an empty result by the value
            // alone.
            return returnObj;
        }


        /// <summary>
        /// Scans sheets in workbook order and returns the first whose name matches exactly;
        /// String.Equals compares ordinally, so case counts. Returns null when none matches or
        /// after six COM failures.
        /// </summary>
        public Excel.Worksheet GetWorksheetBySheetname(Excel.Workbook workbook, String worksheetName)
        {
            ExcelCall call = delegate
            {
                Excel.Worksheet result = null;
                foreach (Excel.Worksheet sheet in workbook.Worksheets)
                {
                    if (sheet.Name.Equals(worksheetName))
                    {
                        result = sheet;
                        break;
                    }
                }
                return result;
            };

            OnExcelCallFailure onFailure = delegate
            {
                return null;
            };

            return (Excel.Worksheet)MakeExcelCall(call, onFailure, "GetWorksheet By Name Failed :: " + worksheetName);
        }

        /// <summary>
        /// Excel's Worksheets collection is 1-based, so index 1 is the first sheet. A COM error,
        /// such as one from an out-of-range index, ends in null after the retries.
        /// </summary>
        public Excel.Worksheet GetWorksheetByIndex(Excel.Workbook workbook, int index)
        {
            ExcelCall call = delegate
            {
                return (Excel.Worksheet)workbook.Worksheets[index];
            };

            OnExcelCallFailure onFailure = delegate
            {
                return null;
            };

            return (Excel.Worksheet)MakeExcelCall(call, onFailure, "GetWorksheet By Index Failed");
        }

        /// <summary>
        /// before and after go straight to Worksheet.Copy. Nothing is returned, so a copy that
        /// keeps failing is only logged.
        /// </summary>
        public void CopyWorksheet(Excel.Worksheet worksheet, object before, object after)
        {
            ExcelCall call = delegate
            {
                worksheet.Copy(before, after);
                return true;
            };

            OnExcelCallFailure onFailure = delegate
            {
                return false;
            };

            MakeExcelCall(call, onFailure, "Copy Worksheet Failed");
        }

        /// <summary>
        /// Returns the cells common to both ranges. The remaining optional Intersect arguments are
        /// passed as Missing.
        /// </summary>
        public Excel.Range getIntersection(Excel.Range range1, Excel.Range range2)
        {
            ExcelCall call = delegate
            {
                Excel.Range range = excelApplication.Intersect(range1, range2, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing
                   , System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing
                   , System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
                needDisposeExcelApplication = true;
                return range;
            };

            OnExcelCallFailure onFailure = delegate
            {
                return null;
            };

            return (Excel.Range)MakeExcelCall(call, onFailure, "Find Range Intersection Failed");
        }

        /// <summary>
        /// Appends a mapping to the config sheet and returns the matching ConfigEntry. Column A
        /// holds the address and B to E the corners; F and G hold the book and sheet ids and J the
        /// name. K and L hold the disabled and deleted flags as 1 or 0, M the type and N the
        /// visible flag. The row is written for any type, even when no entry object is made.
        /// </summary>
        public ConfigEntry AddEntryOnConfigSheet(Excel.Worksheet configSheet, EditGridSession egSession, String mappingName, int type, object address, object topLeft_row, object topLeft_col, object bottomRight_row, object bottomRight_col, object bookId, object sheetId, bool disabled, bool deleted, bool visible)
        {
            bool success = false;
            int row = 1;

            while (!success)
            {
                // Reads the displayed text, so a cell whose formula shows nothing also counts as
                // free. Example: with rows 1 to 3 filled in column A, row 4 is used.
                if (GetCellProperty(configSheet, row, 1, TEXT).Equals(""))
                {
                    success = true;
                    break;
                }
                row++;
            }

            // Values are written through Value2, so a string beginning with = in the address or a
            // corner is entered as a formula. The entry built below reads the computed values
            // back.
            SetCellProperty(configSheet, row, 1, VALUE2, address);
            SetCellProperty(configSheet, row, 2, VALUE2, topLeft_row);
            SetCellProperty(configSheet, row, 3, VALUE2, topLeft_col);
            SetCellProperty(configSheet, row, 4, VALUE2, bottomRight_row);
            SetCellProperty(configSheet, row, 5, VALUE2, bottomRight_col);
            SetCellProperty(Get_Range(configSheet, "F" + row, "F" + row), VALUE2, bookId);
            SetCellProperty(Get_Range(configSheet, "G" + row, "G" + row), VALUE2, sheetId);
            SetCellProperty(Get_Range(configSheet, "J" + row, "J" + row), VALUE2, mappingName);
            SetCellProperty(Get_Range(configSheet, "K" + row, "K" + row), VALUE2, disabled ? 1 : 0);
            SetCellProperty(Get_Range(configSheet, "L" + row, "L" + row), VALUE2, deleted ? 1 : 0);
            SetCellProperty(Get_Range(configSheet, "M" + row, "M" + row), VALUE2, type);
            SetCellProperty(Get_Range(configSheet, "N" + row, "N" + row), VALUE2, visible ? 1 : 0);

            ConfigEntry entry = null;

            // Only the types with a case below get an object. Any other type returns null, and its
            // row stays written.
            switch (type)
            {
                //if type is opened spreadsheet
                case ConfigEntry.OPENED_WORKSHEET:
                    entry = new OpenedSheetEntry(egSession);
                    fillSheetEntry(entry, configSheet, row, mappingName, bookId, sheetId, disabled, deleted, visible);
                    break;
                //if type is subscribed workbook
                case ConfigEntry.OPENED_WORKBOOK:
                    // A workbook entry carries no corner cells or sheet id. Only the name, config
                    // row, book id and flags are set.
                    entry = new SubscribedWorkbookEntry(egSession);
                    entry.Name = mappingName;
                    entry.SetConfigReference(configSheet, row);
                    entry.BookId = Convert.ToDouble(bookId);
                    entry.Disabled = disabled;
                    entry.Visible = visible;
                    entry.Deleted = deleted;
                    break;
                //if type is subscribed spreadsheet
                case ConfigEntry.SUBSCRIBED_SHEET:
                    entry = new SubscribedSheetEntry(egSession);
                    fillSheetEntry(entry, configSheet, row, mappingName, bookId, sheetId, disabled, deleted, visible);
                    break;
                //if type is linked spreadsheet
                case ConfigEntry.LINKED_SHEET:
                    entry = new LinkedSheetEntry(egSession);
                    fillSheetEntry(entry, configSheet, row, mappingName, bookId, sheetId, disabled, deleted, visible);
                    break;
                //if type is synced spreadsheet
                case ConfigEntry.SYNCED_SHEET:
                    entry = new SyncedSheetEntry(egSession);
                    fillSheetEntry(entry, configSheet, row, mappingName, bookId, sheetId, disabled, deleted, visible);
                    break;
                case ConfigEntry.SHEET_ENTRY:
                    // A plain sheet entry has no class of its own, so none is made and null is
                    // returned.
                    if (entry != null)
                        fillSheetEntry(entry, configSheet, row, mappingName, bookId, sheetId, disabled, deleted, visible);
                    break;
                //if type is synced region
                case ConfigEntry.SYNCED_REGION:
                    // Fills the same fields as fillSheetEntry, then points the mapped cell at the
                    // region's top-left corner. Example: corners read as row 3 and column 2 give a
                    // mapped cell at row 3, column 2.
                    entry = new SyncedRegionEntry(egSession);
                    entry.Name = mappingName;
                    entry.SetConfigReference(configSheet, row);
                    entry.TopLeft_Row = new CellInfo(Convert.ToInt32(Convert.ToDouble(GetCellProperty(configSheet, row, 2, VALUE2))), GetCellProperty(configSheet, row, 2, FORMULA));
                    entry.TopLeft_Col = new CellInfo(Convert.ToInt32(Convert.ToDouble(GetCellProperty(configSheet, row, 3, VALUE2))), GetCellProperty(configSheet, row, 3, FORMULA));
                    entry.BottomRight_Row = new CellInfo(Convert.ToInt32(Convert.ToDouble(GetCellProperty(configSheet, row, 4, VALUE2))), GetCellProperty(configSheet, row, 4, FORMULA));
                    entry.BottomRight_Col = new CellInfo(Convert.ToInt32(Convert.ToDouble(GetCellProperty(configSheet, row, 5, VALUE2))), GetCellProperty(configSheet, row, 5, FORMULA));
                    entry.BookId = Convert.ToDouble(bookId);
                    entry.SheetId = Convert.ToDouble(sheetId);
                    entry.MappedCell_Col = entry.TopLeft_Col.Value;
                    entry.MappedCell_Row = entry.TopLeft_Row.Value;
                    entry.Disabled = disabled;
                    entry.Visible = visible;
                    entry.Deleted = deleted;
                    break;
            }
            return entry;
        }

        private void fillSheetEntry(ConfigEntry entry, Excel.Worksheet configSheet, int row, String mappingName, object bookId, object sheetId, bool disabled, bool deleted, bool visible)
        {
            entry.Name = mappingName;
            entry.SetConfigReference(configSheet, row);
            entry.TopLeft_Row = new CellInfo(Convert.ToInt32(Convert.ToDouble(GetCellProperty(configSheet, row, 2, VALUE2))), GetCellProperty(configSheet, row, 2, FORMULA));
            entry.TopLeft_Col = new CellInfo(Convert.ToInt32(Convert.ToDouble(GetCellProperty(configSheet, row, 3, VALUE2))), GetCellProperty(configSheet, row, 3, FORMULA));
            entry.BottomRight_Row = new CellInfo(Convert.ToInt32(Convert.ToDouble(GetCellProperty(configSheet, row, 4, VALUE2))), GetCellProperty(configSheet, row, 4, FORMULA));
            entry.BottomRight_Col = new CellInfo(Convert.ToInt32(Convert.ToDouble(GetCellProperty(configSheet, row, 5, VALUE2))), GetCellProperty(configSheet, row, 5, FORMULA));
            entry.BookId = Convert.ToDouble(bookId);
            entry.SheetId = Convert.ToDouble(sheetId);
            entry.Disabled = disabled;
            entry.Visible = visible;
            entry.Deleted = deleted;
        }


        /// <summary>
        /// Saves under filePath with every SaveAs option left Missing except the access mode, the
        /// seventh argument.
        /// </summary>
        public void SaveWorkbook(Excel.Workbook workbook, String filePath, Excel.XlSaveAsAccessMode accessMode)
        {
            ExcelCall call = delegate
            {
                workbook.SaveAs(filePath
                , System.Type.Missing,
                        System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing,
                        accessMode,
                        System.Type.Missing, System.Type.Missing,
                        System.Type.Missing, System.Type.Missing, System.Type.Missing);
                return true;
            };

            OnExcelCallFailure onFailure = delegate
            {
                return false;
            };

            MakeExcelCall(call, onFailure, "Save Workbook Failed :: " + filePath);
        }

        public void CloseWorkbook(Excel.Workbook workbook)
        {
            ExcelCall call = delegate
            {
                // SaveChanges false closes the workbook and drops any unsaved changes.
                workbook.Close(false, System.Type.Missing, System.Type.Missing);
                return true;
            };

            OnExcelCallFailure onFailure = delegate
            {
                return false;
            };

            MakeExcelCall(call, onFailure, "Close Workbook Failed");
        }

        public void CloseWorkbooks()
        {
            ExcelCall call = delegate
            {
                // Closes every open workbook in the instance. The collection is fetched into the
                // shared field, then released by disposeWorkbooksReference once Close returns.
                workbooks = excelApplication.Workbooks;
                workbooks.Close();
                disposeWorkbooksReference();

                return true;
            };

            OnExcelCallFailure onFailure = delegate
            {
                return false;
            };

            MakeExcelCall(call, onFailure, "Close Workbooks Failed");
        }

        public Excel.Workbook OpenWorkbook(String filePath)
        {
            ExcelCall call = delegate
            {
                // In their Workbooks.Open positions, ReadOnly is false, IgnoreReadOnlyRecommended
                // is true and Editable is true. The other options stay Missing.
                workbooks = excelApplication.Workbooks;
                Excel.Workbook workbook;
                try
                {
                    workbook = workbooks.Open(filePath, System.Type.Missing, false, System.Type.Missing,
                        System.Type.Missing, System.Type.Missing, true, System.Type.Missing, System.Type.Missing,
                        true, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
                }
                finally
                {
                    // The finally block releases the collection whether or not Open threw, so a
                    // retry fetches it again from the application.
                    disposeWorkbooksReference();
                }
                return workbook;
            };

            OnExcelCallFailure onFailure = delegate
            {
                return null;
            };

            return (Excel.Workbook)MakeExcelCall(call, onFailure, "Open Workbook Failed :: " + filePath);
        }

        public Excel.Workbook AddWorkbook(String workbookName)
        {
            ExcelCall call = delegate
            {
                workbooks = excelApplication.Workbooks;
                // workbookName appears only in the failure log message. It is not applied to the
                // new workbook.
                Excel.Workbook workbook = workbooks.Add(1);
                disposeWorkbooksReference();
                return workbook;
            };

            OnExcelCallFailure onFailure = delegate
            {
                return null;
            };

            return (Excel.Workbook)MakeExcelCall(call, onFailure, "Add Workbook Failed :: " + workbookName);
        }

        /// <summary>
        /// Adds one sheet, names it and sets its visibility. When these keep failing, it removes
        /// the added sheet and returns null. before, after, count and type go straight to
        /// Worksheets.Add.
        /// </summary>
        public Excel.Worksheet AddWorksheet(Excel.Workbook workbook, String sheetName, Excel.XlSheetVisibility visibility, object before, object after, object count, object type)
        {
            Excel.Worksheet sheet = null;
            ExcelCall call = delegate
            {
                // Name is set after Add. A duplicate or invalid name raises a COMException, and
                // the block is retried on the sheet already added, so no further sheet is added.
                if (sheet == null)
                    sheet = (Excel.Worksheet)workbook.Worksheets.Add(before, after, count, type);
                sheet.Name = sheetName;
                sheet.Visible = visibility;
                return sheet;
            };

            OnExcelCallFailure onFailure = delegate
            {
                // The sheet that could not be named is removed again.
                if (sheet != null)
                    sheet.Delete();
                return null;
            };

            // workbook.Name is read before MakeExcelCall starts, so a COM error raised here is not
            // retried.
            return (Excel.Worksheet)MakeExcelCall(call, onFailure, "Add Worksheet Failed :: " + workbook.Name + "/" + sheetName);
        }


        /// <summary>
        /// Inserts one row at a time at the same position, so count rows end up in front of the
        /// original row `from`. A fractional count rounds up: 2.5 gives 3 inserts. If a retry
        /// happens partway through, the rows already inserted stay, and the loop goes on from the
        /// count done.
        /// </summary>
        public void InsertRows(Excel.Worksheet sheet, double from, double count, Excel.XlInsertShiftDirection shiftDirection)
        {
            double counter = 0;
            ExcelCall call = delegate
            {
                while (counter < count)
                {
                    // The cell at (from, from) is only a handle. Its EntireRow is row from.
                    Excel.Range cells = this.Get_Cells(sheet, from, from);
                    Excel.Range row = cells.EntireRow;
                    row.Insert(shiftDirection, false);
                    counter++;
                }
                return true;
            };

            OnExcelCallFailure onFailure = delegate
            {
                return false;
            };

            MakeExcelCall(call, onFailure, "Insert Rows at " + sheet.Name + " Failed :: row = " + from + "/ count = " + count);
        }


        /// <summary>
        /// Deletes the row at `from` count times, and each delete pulls the next row up. A retry
        /// after a partial failure deletes only the rows still to go.
        /// </summary>
        public void DeleteRows(Excel.Worksheet sheet, double from, double count, Excel.XlDeleteShiftDirection shiftDirection)
        {
            double counter = 0;
            ExcelCall call = delegate
            {
                while (counter < count)
                {
                    Excel.Range cells = this.Get_Cells(sheet, from, from);
                    Excel.Range row = cells.EntireRow;
                    row.Delete(shiftDirection);
                    counter++;
                }
                return true;
            };

            OnExcelCallFailure onFailure = delegate
            {
                return false;
            };

            MakeExcelCall(call, onFailure, "Delete Rows at " + sheet.Name + " Failed :: row = " + from + "/ count = " + count);
        }


        /// <summary>
        /// Uses the InsertRows scheme for columns. Each pass inserts one column in front of column
        /// from, so count columns end up there, and a fractional count rounds up.
        /// </summary>
        public void InsertColumns(Excel.Worksheet sheet, double from, double count, Excel.XlInsertShiftDirection shiftDirection)
        {
            double counter = 0;
            ExcelCall call = delegate
            {
                while (counter < count)
                {
                    // The cell at (from, from) is only a handle. Its EntireColumn is column from.
                    Excel.Range cells = this.Get_Cells(sheet, from, from);
                    Excel.Range row = cells.EntireColumn;
                    row.Insert(shiftDirection, false);
                    counter++;
                }
                return true;
            };

            OnExcelCallFailure onFailure = delegate
            {
                return false;
            };

            MakeExcelCall(call, onFailure, "Insert Columns at " + sheet.Name + " Failed :: column = " + from + "/ count = " + count);
        }


        /// <summary>
        /// Deletes column from count times. Each delete moves the following columns in, so the same
        /// index is taken again. Because counter lives outside the delegate, a retry deletes only
        /// the columns still to go.
        /// </summary>
        public void DeleteColumns(Excel.Worksheet sheet, double from, double count, Excel.XlDeleteShiftDirection shiftDirection)
        {
            double counter = 0;
            ExcelCall call = delegate
            {
                while (counter < count)
                {
                    Excel.Range cells = this.Get_Cells(sheet, from, from);
                    Excel.Range row = cells.EntireColumn;
                    row.Delete(shiftDirection);
                    counter++;
                }
                return true;
            };

            OnExcelCallFailure onFailure = delegate
            {
                return false;
            };

            MakeExcelCall(call, onFailure, "Delete Columns Failed :: column = " + from + "/ count = " + count);
        }


        /// <summary>
        /// Rewrites the config row at entry.configIndex from the entry, and does nothing when
        /// configSheet is null. Column numbers match AddEntryOnConfigSheet: 1 is A, 6 and 7 the
        /// ids, 8 and 9 the mapped cell, and 10 to 12 the name and flags.
        /// </summary>
        public void UpdateConfig(Excel.Worksheet configSheet, ConfigEntry entry)
        {
            if (configSheet != null)
            {
                // An apostrophe in the name is doubled inside the quoted sheet reference.
                string sheetName = (entry.SheetName ?? "").Replace("'", "''");
                // When the entry's sheet is not found, the formula columns keep what they held and
                // only the plain values are rewritten.
                bool isWorksheetFound = !entry.isWorksheetNotFound();
                if (isWorksheetFound)
                {
                    // The formula points at A1 of the entry's sheet, so column A follows the sheet
                    // when Excel rewrites the reference on a rename. Example: a sheet named Q1's
                    // gives =CELL("address", 'Q1''s'!A1).
                    SetCellProperty(configSheet, entry.configIndex, 1, FORMULA, "=CELL(\"address\", '" + sheetName + "'!A1)");
                }
                SetCellProperty(configSheet, entry.configIndex, 10, VALUE2, entry.Name);
                SetCellProperty(configSheet, entry.configIndex, 11, VALUE2, entry.Disabled ? 1 : 0);
                SetCellProperty(configSheet, entry.configIndex, 12, VALUE2, entry.Deleted ? 1 : 0);
                SetCellProperty(configSheet, entry.configIndex, 6, VALUE2, entry.BookId);
                SetCellProperty(configSheet, entry.configIndex, 7, VALUE2, entry.SheetId);
                SetCellProperty(configSheet, entry.configIndex, 8, VALUE2, entry.MappedCell_Row);
                SetCellProperty(configSheet, entry.configIndex, 9, VALUE2, entry.MappedCell_Col);

                // Only subscribed and synced sheets get their corner columns turned into formulas
                // on A1 of the sheet. Column B ends up holding the row formula, because it is
                // written last.
                if (entry.Type == ConfigEntry.SUBSCRIBED_SHEET || entry.Type == ConfigEntry.SYNCED_SHEET)
                {
                    if (isWorksheetFound)
                    {
                        SetCellProperty(configSheet, entry.configIndex, 2, FORMULA, "=CELL(\"address\", '" + sheetName + "'!A1)");
                        SetCellProperty(configSheet, entry.configIndex, 2, FORMULA, "=CELL(\"row\", '" + sheetName + "'!A1)");
                        SetCellProperty(configSheet, entry.configIndex, 3, FORMULA, "=CELL(\"col\", '" + sheetName + "'!A1)");
                    }
                }
            }
        }



        /// <summary>
        /// Merge(true) merges each row of the range on its own rather than the whole block.
        /// Example: A1:C2 becomes A1:C1 and A2:C2.
        /// </summary>
        public void MergeCell(Excel.Range range)
        {
            ExcelCall call = delegate
            {
                range.Merge(true);
                return true;
            };

            OnExcelCallFailure onFailure = delegate
            {
                return false;
            };

            MakeExcelCall(call, onFailure, "Merge Range Failed ");
        }

        public void UnmergeCell(Excel.Range range)
        {
            ExcelCall call = delegate
            {
                range.UnMerge();
                return true;
            };

            OnExcelCallFailure onFailure = delegate
            {
                return false;
            };

            MakeExcelCall(call, onFailure, "Unmerge Range Failed ");
        }

        /// <summary>
        /// rangeValueDataType is the first argument of Range.set_Value. Passing Missing gives a
        /// plain value write.
        /// </summary>
        public void WriteRange(Excel.Range range, object rangeValueDataType, object value)
        {
            ExcelCall call = delegate
            {
                range.set_Value(rangeValueDataType, value);
                return true;
            };

            OnExcelCallFailure onFailure = delegate
            {
                return false;
            };

            MakeExcelCall(call, onFailure, "Write Range Failed ");
        }

        /// <summary>
        /// Resets the range to the Normal style, then sets font name, size and vertical alignment.
        /// The nested SetCellProperty calls run their own MakeExcelCall: they find en-US already in
        /// place and handle their own failures. Only a failure of the Style write retries this
        /// block, and each retry repeats all three writes.
        /// </summary>
        public void ClearRangeStyle(Excel.Range range) {
            ExcelCall call = delegate
            {
                range.Style = "Normal";
                SetCellProperty(range, ExcelService.FONT_STYLE, ExcelService.DEFAULT_FONT_STYLE);
                SetCellProperty(range, ExcelService.FONT_SIZE, ExcelService.DEFAULT_FONT_SIZE);
                SetCellProperty(range, ExcelService.VALIGN, ExcelService.DEFAULT_VALIGN);
                return true;
            };

            OnExcelCallFailure onFailure = delegate
            {
                return false;
            };

            MakeExcelCall(call, onFailure, "Clear Range Style Failed");
        }

        /// <summary>
        /// Looks the cell up with Get_Cells first. If that lookup fails six times, the cell is null
        /// and the overload below throws.
        /// </summary>
        public void SetCellProperty(Excel.Worksheet worksheet, double rowIndex, double columnIndex, int field, object value)
        {
            Excel.Range cell = this.Get_Cells(worksheet, rowIndex, columnIndex);
            SetCellProperty(cell, field, value);
        }

        /// <summary>
        /// Writes one property chosen by field, and each case casts value to the type it expects.
        /// COLUMN_WIDTH and ROW_HEIGHT need a boxed int; the colour and border cases need a boxed
        /// long. NUMBER_FORMAT needs a string and HYPERLINK a Hashtable. A wrong type raises
        /// InvalidCastException, which is not a COMException, so it leaves at once without a retry.
        /// </summary>
        public void SetCellProperty(Excel.Range cell, int field, object value)
        {
            if (cell != null)
            {
                ExcelCall call = delegate
                    {
                        switch (field)
                        {
                            case TEXT:
                                logger.Debug("Writing to TEXT:: " + value);
                                // The Text format ("@") goes on before the value, so a number-like
                                // string stays as written; a formula gets it after, so it is still
                                // worked out.
                                if (!Convert.ToString(value).StartsWith("="))
                                    cell.NumberFormat = "@";
                                cell.Value2 = value;
                                cell.NumberFormat = "@";
                                break;
                            case VALUE2:
                                cell.Value2 = value;
                                break;
                            case FORMULA:
                                cell.Formula = value;
                                break;
                            case COLUMN_WIDTH:
                                // Integer division drops the remainder before the width is set.
                                // Example: 100 gives 12.
                                cell.ColumnWidth = ((int)value) / 8;
                                break;
                            case ROW_HEIGHT:
                                // Divides as double. Example: 26 gives 20, and 30 gives about
                                // 23.08.
                                cell.RowHeight = ((int)value) / 1.3;
                                break;
                            case FONT_STYLE:
                                cell.Font.Name = value;
                                break;
                            case FONT_SIZE:
                                cell.Font.Size = value;
                                break;
                            case FONT_COLOR:
                                // Black is the fallback colour for the font. Background and border
                                // colours fall back to Transparent.
                                cell.Font.Color = ExcelUtils.DecimalToColor((long)value, Color.Black);
                                break;
                            case BACKGROUND_COLOR:
                                // A negative value removes the fill. Zero and above are turned
                                // into a colour.
                                if ((long)value < 0)
                                {
                                    cell.Interior.ColorIndex = Excel.XlColorIndex.xlColorIndexNone;
                                }
                                else
                                {
                                    cell.Interior.Color = ExcelUtils.DecimalToColor((long)value, Color.Transparent);
                                }
                                break;
                            case NUMBER_FORMAT:
                                string excel_formatStr = ExcelUtils.ExtractNumberFormatInfo((string)value);
                                // When the result is General, the cell's current format stays in
                                // place.
                                if (!excel_formatStr.Equals("General"))
                                    cell.NumberFormat = excel_formatStr;

                                break;
                            case FONT_BOLD:
                                cell.Font.Bold = value;
                                break;
                            case FONT_ITALIC:
                                cell.Font.Italic = value;
                                break;
                            case FONT_UNDERLINE:
                                cell.Font.Underline = value;
                                break;
                            case FONT_STRIKE_THROUGH:
                                cell.Font.Strikethrough = value;
                                break;
                            case WRAP_TEXT:
                                cell.WrapText = value;
                                break;
                            case HALIGN:
                                cell.HorizontalAlignment = value;
                                break;
                            case VALIGN:
                                cell.VerticalAlignment = value;
                                break;
                            case BORDER_TOP_STYLE:
                                applyBorderStyle(cell, Excel.XlBordersIndex.xlEdgeTop, (long)value);
                                break;
                            case BORDER_TOP_COLOR:
                                applyBorderColor(cell, Excel.XlBordersIndex.xlEdgeTop, ExcelUtils.DecimalToColor((long)value, Color.Transparent));
                                break;
                            case BORDER_BOTTOM_STYLE:
                                applyBorderStyle(cell, Excel.XlBordersIndex.xlEdgeBottom, (long)value);
                                break;
                            case BORDER_BOTTOM_COLOR:
                                applyBorderColor(cell, Excel.XlBordersIndex.xlEdgeBottom, ExcelUtils.DecimalToColor((long)value, Color.Transparent));
                                break;
                            case BORDER_LEFT_STYLE:
                                applyBorderStyle(cell, Excel.XlBordersIndex.xlEdgeLeft, (long)value);
                                break;
                            case BORDER_LEFT_COLOR:
                                applyBorderColor(cell, Excel.XlBordersIndex.xlEdgeLeft, ExcelUtils.DecimalToColor((long)value, Color.Transparent));
                                break;
                            case BORDER_RIGHT_STYLE:
                                applyBorderStyle(cell, Excel.XlBordersIndex.xlEdgeRight, (long)value);
                                break;
                            case BORDER_RIGHT_COLOR:
                                applyBorderColor(cell, Excel.XlBordersIndex.xlEdgeRight, ExcelUtils.DecimalToColor((long)value, Color.Transparent));
                                break;
                            case HYPERLINK:
                                Hashtable link = (Hashtable)value;
                                // The display text serves as both the tooltip and the shown text.
                                // A key missing from the table yields null. Value2 is then set to
                                // that same display text.
                                cell.Hyperlinks.Add(cell, (string)link["address"], System.Type.Missing, link["displayText"], link["displayText"]);
                                cell.Value2 = link["displayText"];
                                break;
                            default:
                                // Reached for ROW, COLUMN, HAS_FORMULA, WORKSHEET_VISIBLE and any
                                // unknown code.
                                throw new ArgumentException("Missing Argument : field");
                        }
                        return true;
                    };

                    OnExcelCallFailure onFailure = delegate
                    {
                        return false;
                    };

                    // getFieldName knows only five codes, so most failed writes are logged as
                    // Unknown.
                    MakeExcelCall(call, onFailure, "Write Cell Property (" + getFieldName(field) + ") Failed ");
            }
            else
            {
                throw new NullReferenceException("Cell reference not set to an instance of an object");
            }
        }

        /// <summary>
        /// Sets the colour on one edge of each cell in the range.
        /// </summary>
        private void applyBorderColor(Excel.Range cells, Excel.XlBordersIndex borderIndex, int color)
        {
            foreach (Excel.Range cell in cells)
            {
                cell.Borders[borderIndex].Color = color;
            }
        }

        /// <summary>
        /// Maps the caller's border code to an Excel line style and, for some codes, a weight,
        /// applied cell by cell. A code with no case leaves the borders untouched.
        /// </summary>
        private void applyBorderStyle(Excel.Range cells, Excel.XlBordersIndex borderIndex, long editgrid_borderStyle)
        {
            switch (editgrid_borderStyle)
            {
                case Constants.EDITGRID_BORDER_CONTINUOUS:
                    foreach (Excel.Range cell in cells)
                    {
                        cell.Borders[borderIndex].LineStyle = Excel.XlLineStyle.xlContinuous;
                    }
                    break;
                case Constants.EDITGRID_BORDER_THICK_CONTINUOUS:
                    foreach (Excel.Range cell in cells)
                    {
                        cell.Borders[borderIndex].LineStyle = Excel.XlLineStyle.xlContinuous;
                        cell.Borders[borderIndex].Weight = Excel.XlBorderWeight.xlMedium;
                    }
                    break;
                case Constants.EDITGRID_BORDER_DASH_DOT:
                    foreach (Excel.Range cell in cells)
                    {
                        cell.Borders[borderIndex].LineStyle = Excel.XlLineStyle.xlDash;
                    }
                    break;
                case Constants.EDITGRID_BORDER_DOT:
                    foreach (Excel.Range cell in cells)
                    {
                        cell.Borders[borderIndex].LineStyle = Excel.XlLineStyle.xlDot;
                        cell.Borders[borderIndex].Weight = Excel.XlBorderWeight.xlHairline;
                    }
                    break;
                case Constants.EDITGRID_BORDER_VERY_THICK_CONTINUOUS:
                    foreach (Excel.Range cell in cells)
                    {
                        cell.Borders[borderIndex].LineStyle = Excel.XlLineStyle.xlContinuous;
                        cell.Borders[borderIndex].Weight = Excel.XlBorderWeight.xlThick;
                    }
                    break;
                case Constants.EDITGRID_BORDER_DOUBLE:
                    foreach (Excel.Range cell in cells)
                    {
                        cell.Borders[borderIndex].LineStyle = Excel.XlLineStyle.xlDouble;
                    }
                    break;
                case Constants.EDITGRID_BORDER_THICK_DASH:
                    foreach (Excel.Range cell in cells)
                    {
                        cell.Borders[borderIndex].LineStyle = Excel.XlLineStyle.xlDash;
                        cell.Borders[borderIndex].Weight = Excel.XlBorderWeight.xlMedium;
                    }
                    break;
            }
        }

        /// <summary>
        /// Only the visibility field is supported. It returns the sheet's Visible value, or null
        /// after six COM failures.
        /// </summary>
        public object GetWorksheetProperty(Excel.Worksheet worksheet, int field)
        {
            if (worksheet != null)
            {
                ExcelCall call = delegate
                {
                    object result = null;
                    switch (field)
                    {
                        case WORKSHEET_VISIBLE:
                            result = worksheet.Visible;
                            break;
                        default:
                            throw new ArgumentException("Missing Argument : field");
                    }
                    return result;
                };

                OnExcelCallFailure onFailure = delegate
                {
                    return null;
                };

                return MakeExcelCall(call, onFailure, "Get Worksheet Property (" + field + ") Failed");
            }
            else
            {
                throw new NullReferenceException("Worksheet reference not set to an instance of an object");
            }
        }

        /// <summary>
        /// Looks the cell up first. If the lookup fails, the cell is null, and the overload below
        /// logs that and returns null.
        /// </summary>
        public object GetCellProperty(Excel.Worksheet worksheet, int rowIndex, int columnIndex, int field)
        {
            Excel.Range cell = this.Get_Cells(worksheet, rowIndex, columnIndex);
            return GetCellProperty(cell, field);
        }

        /// <summary>
        /// Unlike SetCellProperty, this does not throw on a null cell: it logs the error and
        /// returns null. TEXT gives the displayed string, VALUE2 the raw value with numbers as
        /// double, and FORMULA the formula or the constant's text.
        /// </summary>
        public object GetCellProperty(Excel.Range cell, int field)
        {
            if (cell != null)
            {
                ExcelCall call = delegate
                {
                    object result = null;
                    switch (field)
                    {
                        case TEXT:
                            result = cell.Text;
                            break;
                        case VALUE2:
                            result = cell.Value2;
                            break;
                        case ROW:
                            result = cell.Row;
                            break;
                        case COLUMN:
                            result = cell.Column;
                            break;
                        case FORMULA:
                            result = cell.Formula;
                            break;
                        case HAS_FORMULA:
                            result = cell.HasFormula;
                            break;
                        default:
                            throw new ArgumentException("Missing Argument : field");
                    }
                    return result;
                };

                OnExcelCallFailure onFailure = delegate
                {
                    return null;
                };

                return MakeExcelCall(call, onFailure, "Get Cell Property ( " + getFieldName(field) + ") Failed");
            }
            else
            {
                NullReferenceException e = new NullReferenceException("Cell reference not set to an instance of an object");
                logger.Error("Cell reference not set to an instance of an object");
                logger.Error(e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Uses 1-based indexes, so (2, 3) is cell C2. The double indexes are passed to Cells
        /// unchanged.
        /// </summary>
        public Excel.Range Get_Cells(Excel.Worksheet worksheet, double rowIndex, double columnIndex)
        {
            ExcelCall call = delegate
            {
                return worksheet.Cells[rowIndex, columnIndex];
            };

            OnExcelCallFailure onFailure = delegate
            {
                return null;
            };

            return (Excel.Range)MakeExcelCall(call, onFailure, "Get Cells Failed ");
        }

        /// <summary>
        /// UsedRange spans the cells Excel counts as used, so it need not start at A1.
        /// </summary>
        public Excel.Range GetUsedRange(Excel.Worksheet worksheet)
        {
            ExcelCall call = delegate
            {
                return worksheet.UsedRange;
            };

            OnExcelCallFailure onFailure = delegate
            {
                return null;
            };

            return (Excel.Range)MakeExcelCall(call, onFailure, "Get Used Range Failed ");
        }

        /// <summary>
        /// start and end are A1-style addresses. Equal values give a single cell, as with ("F4",
        /// "F4") in AddEntryOnConfigSheet.
        /// </summary>
        public Excel.Range Get_Range(Excel.Worksheet worksheet, string start, string end)
        {
            ExcelCall call = delegate
            {
                return worksheet.get_Range(start, end);
            };

            OnExcelCallFailure onFailure = delegate
            {
                return null;
            };

            return (Excel.Range)MakeExcelCall(call, onFailure, "Get Range Failed :: start = " + start + "/ end = " + end);
        }


        /// <summary>
        /// Protects without a password, covering drawing objects and contents. UserInterfaceOnly is
        /// true, so code can still change the sheet while the user cannot. Every Allow option is
        /// passed as false.
        /// </summary>
        public void ProtectWorksheet(Excel.Worksheet worksheet)
        {
            ExcelCall call = delegate
            {
                worksheet.Protect(
                Type.Missing, true, true, Type.Missing, true
                , false, false, false, false, false
                , false, false, false, false, false
                , false);
                return true;
            };

            OnExcelCallFailure onFailure = delegate
            {
                return false;
            };

            MakeExcelCall(call, onFailure, "Protecting worksheet failed");
        }


        /// <summary>
        /// Unprotects with no password, matching the password-less protection that ProtectWorksheet
        /// sets.
        /// </summary>
        public void UnprotectWorksheet(Excel.Worksheet worksheet)
        {
            ExcelCall call = delegate
            {
                worksheet.Unprotect(Type.Missing);
                return true;
            };

            OnExcelCallFailure onFailure = delegate
            {
                return false;
            };

            MakeExcelCall(call, onFailure, "Unprotecting worksheet failed");
        }

        /// <summary>
        /// With Missing as destination, Excel puts the range on the clipboard, and PasteSpecial can
        /// then paste it.
        /// </summary>
        public void Copy(Excel.Range source, Object destination)
        {
            ExcelCall call = delegate
            {
                source.Copy(destination);
                return true;
            };

            OnExcelCallFailure onFailure = delegate
            {
                return false;
            };

            MakeExcelCall(call, onFailure, "Copy range failed ");
        }

        /// <summary>
        /// A null source returns false without touching Excel, so it is never retried.
        /// </summary>
        public void CutRange(Excel.Range source, Excel.Range destination)
        {
            ExcelCall call = delegate
            {
                if (source != null)
                {

                    source.Cut(destination);
                    return true;
                }
                else
                {
                    return false;
                }
            };

            OnExcelCallFailure onFailure = delegate
            {
                return false;
            };

            MakeExcelCall(call, onFailure, "Cut range failed ");
        }

        /// <summary>
        /// Pastes the clipboard contents into des. pasteType selects which parts are kept, and
        /// operation says how they combine with existing values.
        /// </summary>
        public void PasteSpecial(Excel.Range des, Excel.XlPasteType pasteType, Excel.XlPasteSpecialOperation operation, object skipBlanks, object transpose)
        {
            ExcelCall call = delegate
            {
                des.PasteSpecial(pasteType, operation, skipBlanks, transpose);
                return true;
            };

            OnExcelCallFailure onFailure = delegate
            {
                return false;
            };

            MakeExcelCall(call, onFailure, "Paste Special Failed ");
        }

        /// <summary>
        /// Gives readable names for log messages only. Codes other than the five read fields come
        /// out as Unknown.
        /// </summary>
        private string getFieldName(int fieldIndex)
        {
            switch (fieldIndex)
            {
                case ROW:
                    return "Row";
                case COLUMN:
                    return "Column";
                case HAS_FORMULA:
                    return "Has Formula";
                case FORMULA:
                    return "Formula";
                case VALUE2:
                    return "Value2";
            }
            return "Unknown";
        }


        /// <summary>
        /// Releases the COM wrapper for the Workbooks collection, clears the field so no later call
        /// reuses it, and sets needDisposeExcelApplication.
        /// </summary>
        private void disposeWorkbooksReference()
        {
            if (Marshal.IsComObject(workbooks))
                Marshal.ReleaseComObject(workbooks);
            workbooks = null;
            needDisposeExcelApplication = true;
        }

        /// <summary>
        /// Releases this object's COM reference to Excel without calling Quit. excelApplication is
        /// not cleared, so the released reference must not be used afterwards.
        /// </summary>
        public void DisposeExcelApplication()
        {
            if (Marshal.IsComObject(excelApplication))
                Marshal.ReleaseComObject(excelApplication);
        }
    }
}

/*
 * Turns the user's current Excel selection into a synced-region mapping. Process unpacks the
 * selected range, workbook, spreadsheet and sheet from the Hashtable it receives and builds an
 * A1-style corner address for the range. It then rejects protected permissions and writes a config
 * entry whose CELL formulas track the region's corners. Finally it registers that entry, starts
 * initialization for it alone, and refreshes the menu and the manage-mapping form.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using EvbeDex;
using EvbeDex.RenleTec;
using EvbeDex.Entity;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using RenleTec.API.Client;
using EvbeDex.Interface;
using EvbeDex.Utils;


namespace EvbeDex.Controller
{
    public class SyncReginController : EditGridProcessController
    {
        /// <summary>
        /// Keeps the menu and session; Process later uses the menu for the current workbook and the
        /// session for the new config entry.
        /// </summary>
        public SyncReginController(EditGridMenu egMenu, EditGridSession egSession)
        {
            editGridMenu = egMenu;
            this.egSession = egSession;
        }

        public override void Process(object param)
        {
            // The Hashtable must hold "SelectedRange", "SelectedWorkbook", "SpreadsheetObject" and
            // "SheetObject"; the casts or the member reads after them fail if a key is missing or
            // holds another type.
            Hashtable ht = (Hashtable)param;
            Excel.Range syncRangeObj = (Excel.Range)ht["SelectedRange"];
            Excel.Worksheet selectedSheet = syncRangeObj.Worksheet;
            Excel.Workbook excelWorkbook = (Excel.Workbook)ht["SelectedWorkbook"];

            string sheetName = selectedSheet.Name;
            // An apostrophe in the name is doubled inside the quoted sheet reference.
            string quotedName = sheetName.Replace("'", "''");

            string excelName = excelWorkbook.Name;
            string topLeftCell, bottomRightCell;
            Spreadsheet spreadsheet = (Spreadsheet)ht["SpreadsheetObject"];
            Sheet sheet = (Sheet)ht["SheetObject"];
            // The top-left corner of the selection, e.g. column 2, row
            // 3 gives "B3".
            topLeftCell = ExcelUtils.ConvertColumnNoToAB(syncRangeObj.Column) + syncRangeObj.Row;
            // The last column is Column + Columns.Count - 1: a selection at B3 spanning 3 columns
            // and 4 rows ends at column 4 and row 6, giving "D6".
            bottomRightCell = ExcelUtils.ConvertColumnNoToAB(syncRangeObj.Column + syncRangeObj.Columns.Count - 1) + (syncRangeObj.Row + syncRangeObj.Rows.Count - 1);
            // Only used in the entry label, e.g. "Synced Region / Sheet1!B3:D6", so the sheet name
            // is left unquoted here.
            string name = selectedSheet.Name+"!"+topLeftCell + ":" + bottomRightCell;
            string permission = EvbeDex.Utils.ExcelUtils.ReadEditGridSpreadsheetPermission(spreadsheet);
            // Runs before anything is written, so a protected permission leaves no config entry
            // behind.
            if (permission.Equals(Constants.PROTECTED_READ_ONLY) || permission.Equals(Constants.PROTECTED_READ_WRITE)
                )
            {
                throw new Exception("Sorry we currently only support linking Read-only or Read-and-Writable spreadsheet, "
                    + "please select another spreadsheet and try again");
            }
            Excel.Worksheet configWorksheet = getConfigWorksheet();
            // Each corner is stored as a CELL formula pointing at the sheet, so the stored row and
            // column follow that cell if rows or columns are inserted before it.
            ConfigEntry createdEntry = this.excelService.AddEntryOnConfigSheet(configWorksheet, this.egSession, "Synced Region / " + name, ConfigEntry.SYNCED_REGION, "=CELL(\"address\", '" + 
                quotedName + "'!A1)", "=CELL(\"row\", '" + quotedName + "'!" + topLeftCell + ")"
                , "=CELL(\"col\", '" + quotedName + "'!" + topLeftCell + ")", 
                "=CELL(\"row\", '" + quotedName + "'!" + bottomRightCell + ")",
                "=CELL(\"col\", '" + quotedName + "'!" + bottomRightCell + ")"
                , spreadsheet.SpreadsheetId, sheet.SheetId, false, false,true); 
           
            // Only these two permissions force ReadOnly on; otherwise the value set by
            // AddEntryOnConfigSheet stays.
            if (permission.Equals(Constants.READ_ONLY) || permission.Equals(Constants.READ_PROTECTED_WRITE))
            {
                createdEntry.ReadOnly = true;
            } 
            createdEntry.BookName = excelName;
            createdEntry.SheetName = sheetName;
            createdEntry.SetWorkSheet(selectedSheet);
            createdEntry.Workbook = excelWorkbook;
            createdEntry.BookRevId = spreadsheet.SpreadsheetRevisionId;
            // The entry is registered first, then initialized on its own in a one-item list, and
            // only after that are the menu and form refreshed.
            EditGridExcelAddin.ConfigTable.addEntry(createdEntry);
            List<ConfigEntry> initializingList = new List<ConfigEntry>();
            initializingList.Add(createdEntry);
            MappingInitializer initializer = new MappingInitializer(initializingList, editGridMenu.getCurrentWorkbook());
            initializer.StartInitializeMappings();
            editGridMenu.UpdateMenu(editGridMenu.getCurrentWorkbook());
            editGridMenu.RefreshManageMappingForm();
        }
    }
}

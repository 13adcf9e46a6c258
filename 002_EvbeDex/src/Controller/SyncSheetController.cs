/*
 * Adds an unprotected worksheet to the current workbook and links it as a synced copy of one
 * remote sheet. Process resolves the spreadsheet from the first three '/' segments of the resource
 * path and rejects protected permissions. It finds the sheet whose ResourcePath equals the full
 * path, picks an unused name, appends the worksheet after the last sheet and records a
 * SYNCED_SHEET config entry. The entry is marked read-only for read-only permissions and added to
 * ConfigTable. It is then initialised modally through MappingInitializer before the mapping form
 * is refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EvbeDex.RenleTec;
using Microsoft.Office.Interop.Excel;
using Excel = Microsoft.Office.Interop.Excel;
using RenleTec.API.Client;
using System.Windows.Forms;
using EvbeDex.Entity;
using EvbeDex.Interface;
using EvbeDex.Utils;

namespace EvbeDex.Controller
{
    public class SyncSheetController : EditGridProcessController
    {

        public SyncSheetController(EditGridMenu egMenu, EditGridSession egSession)
        {
            this.editGridMenu = egMenu;
            this.egSession = egSession;
        }

        public override void Process(object param)
        {
            String resourcePath=(String)param;
            logger.Debug("Now going to sync worksheet :: " + resourcePath);

            String[] splittedResourcePath = resourcePath.Split('/');
            // E.g. "a/b/c/d" gives "a/b/c", the spreadsheet part; the full path is kept to pick
            // the sheet.
            String sheetResourcePath = splittedResourcePath[0] + "/" + splittedResourcePath[1] + "/" + splittedResourcePath[2];

            Spreadsheet spreadsheet = egSession.GetSpreadsheetByResourcePath(sheetResourcePath);
            Sheet sheet = null;

            String filePermission = ExcelUtils.ReadEditGridSpreadsheetPermission(spreadsheet);

            if ((String.Equals(filePermission, Constants.PROTECTED_READ_ONLY)) ||
                (String.Equals(filePermission, Constants.PROTECTED_READ_WRITE)))
            {
                throw new System.Exception("Sorry we currently only support linking Read-only or Read-and-Writable spreadsheet, please select another spreadsheet and try again");
            }
            else
            {
                // If no sheet's ResourcePath equals the full path, sheet stays null and the call
                // returns with no worksheet added.
                foreach (Sheet sh in spreadsheet.GetSheets())
                {
                    if (sh.ResourcePath.Equals(resourcePath))
                    {
                        sheet = sh;
                        break;
                    }
                }

                if (sheet != null)
                {
                    Worksheet configsheet = getConfigWorksheet();
                    // The base name is "Sync -" plus the remote name. It is cut to 30 characters
                    // before the uniqueness check, and further for a numbered suffix such as "(1)"
                    // or "(2)" that duplicate names get, so the name checked is the name added.
                    string alterSheetName = "Sync -" + sheet.SheetName;
                    int i = 1;
                    if (alterSheetName.Length > 30)
                        alterSheetName = alterSheetName.Substring(0, 30);
                    if (EditGridExcelAddin.excelService.GetWorksheetBySheetname(editGridMenu.getCurrentWorkbook(), alterSheetName) != null)
                    {
                        String suffix = "(" + i + ")";
                        // Cutting to 26 characters keeps a name with suffix "(1)" through "(99)"
                        // within 30 characters.
                        if (alterSheetName.Length > 26)
                            alterSheetName = alterSheetName.Substring(0, 26);
                        alterSheetName += suffix;
                        while (EditGridExcelAddin.excelService.GetWorksheetBySheetname(editGridMenu.getCurrentWorkbook(), alterSheetName) != null)
                        {
                            // Strips the previous suffix by its length before adding the next, so
                            // "Sync -Data(1)" becomes "Sync -Data(2)" rather than "Sync
                            // -Data(1)(2)".
                            alterSheetName = alterSheetName.Substring(0, alterSheetName.Length - suffix.Length);
                            i++;
                            suffix = "(" + i + ")";
                            alterSheetName += suffix;
                        }
                    }

                    // Excel numbers worksheets from 1, so index Count is the last sheet; the new
                    // sheet goes after it.
                    Worksheet lastWorksheet = excelService.GetWorksheetByIndex(editGridMenu.getCurrentWorkbook(), editGridMenu.getCurrentWorkbook().Worksheets.Count);
                    // Unlike the subscribed sheet, this worksheet is not protected.
                    Worksheet ws = excelService.AddWorksheet(editGridMenu.getCurrentWorkbook(), alterSheetName, Excel.XlSheetVisibility.xlSheetVisible, Missing.Value, lastWorksheet, Missing.Value, Missing.Value);
                    if (ws != null)
                    {
                        // Type 4 marks a synced sheet; its region is set to A1 through J12. An
                        // apostrophe in the name is doubled inside the quoted sheet reference.
                        string quotedName = ws.Name.Replace("'", "''");
                        ConfigEntry entry = excelService.AddEntryOnConfigSheet(configsheet, egSession, "Synced Sheet / " + sheet.SheetName, ConfigEntry.SYNCED_SHEET, "=CELL(\"address\", '" + quotedName + "'!A1)", "=CELL(\"row\", '" + quotedName + "'!A1)", "=CELL(\"col\", '" + quotedName + "'!A1)",
                        "=CELL(\"row\", '" + quotedName + "'!J12)",
                        "=CELL(\"col\", '" + quotedName + "'!J12)",
                        spreadsheet.SpreadsheetId, sheet.SheetId, false, false, true);

                        // READ_ONLY and READ_PROTECTED_WRITE mark the entry read-only. Any other
                        // permission that passed the check above leaves it writable.
                        if ((String.Equals(filePermission, Constants.READ_ONLY))||
                            (String.Equals(filePermission, Constants.READ_PROTECTED_WRITE)))
                        {
                            entry.ReadOnly = true;
                        }

                        // Each use asks the menu for the current workbook again rather than
                        // holding one reference.
                        entry.BookName = editGridMenu.getCurrentWorkbook().Name;
                        entry.SheetName = ws.Name;
                        entry.SetWorkSheet(ws);
                        entry.Workbook = editGridMenu.getCurrentWorkbook();

                        // The revision id is taken from the spreadsheet looked up by the entry's
                        // BookId, after the entry was created.
                        Spreadsheet bookSpreadSheet = EditGridExcelAddin.Session.GetSpreadsheetByBookId(entry.BookId);
                        entry.BookRevId = bookSpreadSheet.SpreadsheetRevisionId;
                        EditGridExcelAddin.ConfigTable.addEntry(entry);

                        List<ConfigEntry> initializingList = new List<ConfigEntry>();
                        initializingList.Add(entry);

                        // StartInitializeMappings shows a modal dialog, so this call returns only
                        // once the entry's region initialisation completes or fails and the dialog
                        // closes.
                        MappingInitializer initializer = new MappingInitializer(initializingList, editGridMenu.getCurrentWorkbook());
                        initializer.StartInitializeMappings();
                        editGridMenu.RefreshManageMappingForm();
                    }
                    else
                    {
                        throw new System.Exception("Sorry we got problem opening the selected EditGrid worksheet, please try again later");
                    }
                }
            }

        }
    }
}

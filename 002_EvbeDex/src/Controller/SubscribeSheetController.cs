/*
 * Adds a protected worksheet to the current workbook and links it to one sheet of a remote
 * spreadsheet. Process resolves the spreadsheet from the first three '/' segments of the resource
 * path and rejects protected permissions. It then finds the sheet whose ResourcePath equals the
 * full path and picks an unused name with an "EG-" prefix. The worksheet is appended after the
 * last sheet and recorded as a SUBSCRIBED_SHEET config entry. That entry is added to ConfigTable
 * and initialised modally through MappingInitializer, after which the mapping form is refreshed.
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
    public class SubscribeSheetController : EditGridProcessController
    {
        public SubscribeSheetController(EditGridMenu egMenu, EditGridSession egSession)
        {
            this.editGridMenu = egMenu;
            this.egSession = egSession;
        }

        public override void Process(object param)
        {
            
            String resourcePath = (String)param;
            logger.Debug("Now going to subscribe worksheet :: " + resourcePath);

            String[] splittedResourcePath = resourcePath.Split('/');
            String sheetResourcePath = splittedResourcePath[0] + "/" + splittedResourcePath[1] + "/" + splittedResourcePath[2];

            Spreadsheet spreadsheet = egSession.GetSpreadsheetByResourcePath(sheetResourcePath);
            Sheet sheet = null;

            //Checking permission
            String filePermission = ExcelUtils.ReadEditGridSpreadsheetPermission(spreadsheet);

            if ((String.Equals(filePermission, Constants.PROTECTED_READ_ONLY)) ||
                (String.Equals(filePermission, Constants.PROTECTED_READ_WRITE)))
            {
                throw new System.Exception("Sorry we currently only support linking Read-only or Read-and-Writable spreadsheet, please select another spreadsheet and try again");
            }
            else
            {
                // The sheet must match the full resource path. If none does, the method returns
                // without adding anything.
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
                    string alterSheetName = "EG-" + sheet.SheetName;
                    int i = 1;
                    Workbook targetWorkbook = editGridMenu.getCurrentWorkbook();
                    // The name is cut to 30 characters before the uniqueness check, and further
                    // for a numbered suffix, so the name checked is the name added.
                    if (alterSheetName.Length > 30)
                        alterSheetName = alterSheetName.Substring(0, 30);
                    //Check if sheet is exist
                    if (EditGridExcelAddin.excelService.GetWorksheetBySheetname(targetWorkbook, alterSheetName) != null)
                    {
                        // E.g. if "EG-Budget" exists, the code tries "EG-Budget(1)". If that
                        // exists too, it strips the suffix by its length and tries "EG-Budget(2)",
                        // until no sheet has the name.
                        String suffix = "(" + i + ")";
                        // Cutting to 26 characters keeps a name with suffix "(1)" through "(99)"
                        // within 30 characters.
                        if (alterSheetName.Length > 26)
                            alterSheetName = alterSheetName.Substring(0, 26);
                        alterSheetName += suffix;
                        while (EditGridExcelAddin.excelService.GetWorksheetBySheetname(targetWorkbook, alterSheetName) != null)
                        {
                            alterSheetName = alterSheetName.Substring(0, alterSheetName.Length - suffix.Length);
                            i++;
                            suffix = "(" + i + ")";
                            alterSheetName += suffix;
                        }
                    }
                    // Worksheets are numbered from 1, so index Count is the last sheet, and the
                    // new one is added after it.
                    Worksheet lastWorksheet = excelService.GetWorksheetByIndex(targetWorkbook, targetWorkbook.Worksheets.Count);
                    Worksheet ws = excelService.AddWorksheet(targetWorkbook, alterSheetName, Excel.XlSheetVisibility.xlSheetVisible, Missing.Value, lastWorksheet, Missing.Value, Missing.Value);
                    if (ws != null)
                    {
                        // Protects contents and drawing objects, with no password, for the user
                        // interface only, so code can still write cells. Formatting cells, columns
                        // and rows stays allowed; inserting, deleting, sorting, filtering and
                        // pivot tables are blocked.
                        ws.Protect(Missing.Value, true, true,
                            Missing.Value, true, true, true, true,
                            false, false, false, false, false, false, false, false);
                        // Type 2 marks a subscribed sheet. The region formulas end at column IV on
                        // the last row, so the entry covers the whole sheet.
                        // An apostrophe in the name is doubled inside the quoted sheet reference.
                        string quotedName = ws.Name.Replace("'", "''");
                        // The CELL formulas refer to the new sheet, so the config sheet reports
                        // its address, first row and column, and last row and column.
                        ConfigEntry entry = excelService.AddEntryOnConfigSheet(configsheet, egSession, "Subscribed Sheet / " + sheet.SheetName, ConfigEntry.SUBSCRIBED_SHEET, "=CELL(\"address\", '" + quotedName + "'!A1)", "=CELL(\"row\", '" + quotedName + "'!A1)", "=CELL(\"col\", '" + quotedName + "'!A1)",
                            "=CELL(\"row\", '" + quotedName + "'!IV" + ws.Cells.Rows.Count + ")",
                            "=CELL(\"col\", '" + quotedName + "'!IV" + ws.Cells.Rows.Count + ")",
                            spreadsheet.SpreadsheetId, sheet.SheetId, false, false, true);

                        entry.BookName = targetWorkbook.Name;
                        entry.SheetName = ws.Name;
                        entry.SetWorkSheet(ws);
                        entry.Workbook = targetWorkbook;

                        // BookRevId comes from the spreadsheet looked up again by the entry's
                        // BookId.
                        Spreadsheet bookSpreadSheet = EditGridExcelAddin.Session.GetSpreadsheetByBookId(entry.BookId);
                        entry.BookRevId = bookSpreadSheet.SpreadsheetRevisionId;
                        EditGridExcelAddin.ConfigTable.addEntry(entry);

                        List<ConfigEntry> initializingList = new List<ConfigEntry>();
                        initializingList.Add(entry);

                        // ShowDialog inside StartInitializeMappings blocks here until the single
                        // entry finishes or fails, so the mapping form is refreshed afterwards.
                        MappingInitializer initializer = new MappingInitializer(initializingList, targetWorkbook);
                        initializer.StartInitializeMappings();
                        editGridMenu.RefreshManageMappingForm();
                    }
                    else
                    {
                        throw new System.Exception("Sorry we got problem subscribing the selected EditGrid worksheet, please try again later");
                    }
                }
            }
        }
    }
}

/*
 * Represents a workbook opened from the server as an OPENED_WORKBOOK config entry, and builds its
 * sheets from the server's layout. InitRegion queues a CheckOutLayout request. On an error
 * response the entry is disabled and written back to the config sheet. Otherwise each UpdateLayout
 * sub-command appends the sheets the workbook lacks, records each as a sheet entry on the config
 * sheet, in the global config table and in this entry's list, and batches one CheckOutRangeContent
 * per new sheet into a second request. Once the save handler is attached, each save offers to
 * upload the workbook and a plain Save is then cancelled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvbeDex;
using log4net;
using RenleTec.API.Client;
using EvbeDex.RenleTec;
using Excel = Microsoft.Office.Interop.Excel;
using EvbeDex.Controller;
using EvbeDex.Entity;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace EvbeDex.Entity
{
    public class SubscribedWorkbookEntry : ConfigEntry
    {
        /// <summary>
        /// Holds the sheet entries built for this workbook: InitRegion adds one per sheet it
        /// appends, and callers may add or remove others.
        /// </summary>
        private List<OpenedSheetEntry> sheetEntryList = new List<OpenedSheetEntry>();

        /// <summary>
        /// The OPENED_WORKBOOK type is what lets the menu's Save and UpdateMenu find this entry
        /// through getBookEntryListByType.
        /// </summary>
        public SubscribedWorkbookEntry(EditGridSession egSession): base(egSession)
        {
            Type = OPENED_WORKBOOK;
        }

        public SubscribedWorkbookEntry(EditGridSession egSession, Excel.Worksheet configSheet, int configIndex) : base(egSession)
        {
            Type = OPENED_WORKBOOK;
            SetConfigReference(configSheet, configIndex);
        }

        public void AttachBeforeSaveEvent()
        {
            // Attaches to the workbook Workbook refers to at call time; calling it again adds a
            // second handler, so both prompts would appear twice per save.
            Workbook.BeforeSave += new Excel.WorkbookEvents_BeforeSaveEventHandler(BeforeWorkbookSave);
        }

        /// <summary>
        /// SaveAsUI is true when Excel is about to show its Save As dialog. The upload prompt
        /// appears on every save and defaults to No; Yes runs SaveEditGridWorkbookController before
        /// Excel's own save goes on.
        /// </summary>
        public void BeforeWorkbookSave(bool SaveAsUI, ref bool Cancel)
        {
            if (MessageBox.Show("This workbook is downloaded from EditGrid, would you like to save this workbook back to EditGrid ?", "Save EditGrid Workbook", 
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                SaveEditGridWorkbookController controller = new SaveEditGridWorkbookController(this);
                controller.Process(System.Type.Missing);
            }

            // A plain Save is cancelled whatever the upload answer was, so only Save As keeps a
            // local copy.
            if (!SaveAsUI)
            {
                MessageBox.Show("This workbook is currently saved at temporary folder, and will be removed later. Please use Save As to save this workbook",
                    "Failed to Save Workbook", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Cancel = true;
            }
        }

        /// <summary>
        /// passingIndex is only handed back through onComplete, which runs once per UpdateLayout
        /// sub-command after its inner request finishes; an error response, or one with no
        /// UpdateLayout, never calls it. onFailure goes on the outer request only.
        /// </summary>
        public override void InitRegion(OnInitCompleted onComplete, Request.onFailureHandler onFailure, int passingIndex)
        {
            initializingMapping = true;
            logger.Debug("wokrbook Initializing ....");
            Request req = new Request();
            Hashtable inputParams = new Hashtable();
            inputParams.Add("bookRevId", this.BookRevId);
            Command cmd = new Command("CheckOutLayout", inputParams);
            cmd.Handler = delegate (Newtonsoft.Json.JavaScriptObject jsonResponse)
            {
                // A type of -1 marks a failed checkout: no sheet is touched, and the disabled
                // state is saved to the config sheet through UpdateConfig.
                if (Convert.ToInt32(jsonResponse["type"]) == -1)
                {
                    logger.Debug("Error loading data: " + jsonResponse["reason"]);
                    Disabled = true;
                    excelService.UpdateConfig(configSheet, this);
                }
                else
                {
                    // This spreadsheet's revision id becomes the BookRevId of every sheet entry
                    // added below.
                    Spreadsheet spreadsheetEntry = EditGridExcelAddin.Session.GetSpreadsheetByBookId(BookId);
                    Newtonsoft.Json.JavaScriptArray subCommands = (Newtonsoft.Json.JavaScriptArray)jsonResponse["subCommands"];

                    foreach (Newtonsoft.Json.JavaScriptObject subCommand in subCommands)
                    {
                        int type = Convert.ToInt32(subCommand["type"]);
                        if (type == Constants.UpdateLayout)
                        {
                            Request innerReq = new Request();
                            // The variable is reused for the sheet list, but the outer loop keeps
                            // walking the array it started with, because its enumerator was taken
                            // before this assignment.
                            subCommands = (Newtonsoft.Json.JavaScriptArray)subCommand["sheets"];
                            foreach (Newtonsoft.Json.JavaScriptObject sheet in subCommands)
                            {
                                int sheetId = Convert.ToInt32(sheet["id"]);
                                string sheetName = Convert.ToString(sheet["name"]);
                                // A sheet already present under the same name is left alone and
                                // gets no entry and no content request.
                                Excel.Worksheet newSheet = excelService.GetWorksheetBySheetname(Workbook, sheetName);
                                if (newSheet == null)
                                {
                                    /*
                                     * Add new worksheet in to workbook
                                     */
                                    logger.Debug("Adding worksheet :: " + sheetName);
                                    newSheet = excelService.AddWorksheet(Workbook, sheetName, Excel.XlSheetVisibility.xlSheetVisible, System.Type.Missing, Workbook.Sheets[Workbook.Sheets.Count], System.Type.Missing, System.Type.Missing);
                                    if (newSheet != null)
                                    {
                                        // Type 6 is an opened-sheet entry; the CELL formulas give
                                        // the sheet's start address, start row and column, and end
                                        // row and column at column IV of the last row, so the
                                        // range follows the sheet if it is renamed or moved. An
                                        // apostrophe in the name is doubled inside the quotes.
                                        string quotedName = newSheet.Name.Replace("'", "''");
                                        // For a sheet named Q1 with 65536 rows, the end cells
                                        // become =CELL("row", 'Q1'!IV65536) and =CELL("col",
                                        // 'Q1'!IV65536), which evaluate to 65536 and 256.
                                        OpenedSheetEntry entry = (OpenedSheetEntry)excelService.AddEntryOnConfigSheet(configSheet, egSession, "Opened Workbook Sheet / " + newSheet.Name, OPENED_WORKSHEET,										
                                        "=CELL(\"address\", '" + quotedName + "'!A1)",
                                        "=CELL(\"row\", '" + quotedName + "'!A1)",
                                        "=CELL(\"col\", '" + quotedName + "'!A1)",
                                        "=CELL(\"row\", '" + quotedName + "'!IV" + (newSheet.Cells.Rows.Count) + ")",
                                        "=CELL(\"col\", '" + quotedName + "'!IV" + (newSheet.Cells.Rows.Count) + ")",
                                        BookId, sheetId, false,false,false);
                                        entry.Disabled = false;
                                        entry.BookName = Workbook.Name;
                                        entry.SheetName = newSheet.Name;
                                        entry.SetWorkSheet(newSheet);
                                        entry.Workbook = Workbook;
                                        entry.BookRevId = spreadsheetEntry.SpreadsheetRevisionId;
                                        entry.protectWorksheet = false;
                                        EditGridExcelAddin.ConfigTable.addEntry(entry);
                                        AddSheetEntry(entry);

                                        // These parameters read entry.BookRevId, so its assignment
                                        // above must stay before this point.
                                        Hashtable contentParams = new Hashtable();
                                        contentParams.Add("bookRevId", entry.BookRevId);
                                        contentParams.Add("sheetId", entry.SheetId);
                                        contentParams.Add("range", entry.getRangeOnEditGrid());

                                        Command rgCmd = new Command("CheckOutRangeContent", contentParams);
                                        // entry is declared inside the loop body, so each handler
                                        // captures its own sheet entry, not the last one built.
                                        rgCmd.Handler = delegate (Newtonsoft.Json.JavaScriptObject jsonContentReqResponse)
                                            {
                                                entry.InitCallBackForCheckOutRangeContent(jsonContentReqResponse);
                                            };
                                        innerReq.addCommand(rgCmd);
                                    }
                                }
                            }

                            // The callback returns passingIndex to the caller and activates the
                            // first sheet (Sheets is 1-based).
                            innerReq.onCommandsCompleted = delegate (){
                                    if (onComplete != null)
                                        onComplete(passingIndex);
                                    ((Excel.Worksheet)Workbook.Sheets[1]).Activate();
                            };
                            // Queued from inside the outer response handler, so the content
                            // requests always follow the CheckOutLayout response.
                            egSession.EnqueueGridRequest(innerReq);
                        }

                    }
                }
            };

            req.addCommand(cmd);
            req.onFailure = onFailure;
            egSession.EnqueueGridRequest(req);
        }

        public void AddSheetEntry(OpenedSheetEntry sheetEntry)
        {
            sheetEntryList.Add(sheetEntry);
        }

        /// <summary>
        /// List.Remove drops only the first match and does nothing when the entry is absent.
        /// </summary>
        public void RemoveSheetEntry(OpenedSheetEntry sheetEntry)
        {
            sheetEntryList.Remove(sheetEntry);
        }
    }
}

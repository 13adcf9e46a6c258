/*
 * Opens a remote EditGrid spreadsheet as a local temporary Excel workbook. Process looks the
 * spreadsheet up by the first three '/' segments of the resource path and refuses protected
 * permissions. It creates and saves a blank shared .xls file, overwrites that file with the
 * spreadsheet's Excel export, reopens it, and registers a config entry so the add-in tracks it. A
 * handler added to EditGridExcelAddin.OnDispose closes and deletes the temp file when the add-in
 * is disposed.
 */
using System;
using System.Reflection;
using EvbeDex.RenleTec;
using RenleTec.API.Client;
using System.Windows.Forms;
using EvbeDex.Entity;
using EvbeDex.Interface;
using EvbeDex.Utils;
using Microsoft.Office.Interop.Excel;
using Excel = Microsoft.Office.Interop.Excel;

namespace EvbeDex.Controller
{
    public class OpenWorkbookController : EditGridProcessController
    {
        public OpenWorkbookController(EditGridMenu egMenu, EditGridSession egSession)
        {
            this.editGridMenu = egMenu;
            this.egSession = egSession;
        }

        public override void Process(object param)
        {
            String resourcePath = (String)param;

            logger.Debug("Now going to open EditGrid workbook :: " + resourcePath);

            String[] splittedResourcePath = resourcePath.Split('/');
            // Keeps the first three segments, e.g. "a/b/c/d" becomes "a/b/c". A path with fewer
            // than three segments throws IndexOutOfRangeException.
            String sheetResourcePath = splittedResourcePath[0] + "/" + splittedResourcePath[1] + "/" + splittedResourcePath[2];

            Spreadsheet spreadsheet = egSession.GetSpreadsheetByResourcePath(sheetResourcePath);

            // An unknown spreadsheet ends the call silently, with nothing created.
            if (spreadsheet != null)
            {
                String filePermission = ExcelUtils.ReadEditGridSpreadsheetPermission(spreadsheet);

                if ((String.Equals(filePermission, Constants.PROTECTED_READ_ONLY)) ||
                    (String.Equals(filePermission, Constants.PROTECTED_READ_WRITE)))
                {
                    throw new System.Exception("Sorry we currently only support linking Read-only or Read-and-Writable spreadsheet, please select another spreadsheet and try again");
                }
                else
                {

                    // E.g. segment "c" gives "tmp_c_" plus five random characters plus ".xls",
                    // stored in the user's local application data folder.
                    String tempXLSName = "tmp_" + splittedResourcePath[2] + "_" + ExcelUtils.RandomString(5) + ".xls";
                    String filePath = System.Windows.Forms.Application.LocalUserAppDataPath + @"\" + tempXLSName;
                    Workbook newBook = excelService.AddWorkbook(spreadsheet.SpreadsheetName);
                    if (newBook != null)
                    {
                        // The blank book is saved in shared mode and then closed, so the file
                        // exists and is not held open when the export is written over it.
                        excelService.SaveWorkbook(newBook, filePath, Excel.XlSaveAsAccessMode.xlShared);
                        excelService.CloseWorkbook(newBook);

                        // FileMode.Create truncates, so no bytes of the earlier save stay beyond
                        // the export's length; both streams are closed even when one fails.
                        using (System.IO.Stream s = System.IO.File.Open(filePath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                        using (System.IO.Stream editGridStream = spreadsheet.Export("application/vnd.ms-excel"))
                        {
                            // Copies the export in 256-byte chunks until Read returns 0.
                            int size = 256;
                            byte[] bytes = new byte[size];

                            int numBytes = editGridStream.Read(bytes, 0, size);
                            while (numBytes > 0)
                            {
                                s.Write(bytes, 0, numBytes);
                                numBytes = editGridStream.Read(bytes, 0, size);
                            }
                        }

                        Workbook savedWorkbook = excelService.OpenWorkbook(filePath);

                        // Registers the reopened file as an OPENED_WORKBOOK entry tied only to the
                        // spreadsheet id. BookRevId keeps the revision that was current at
                        // download.
                        SubscribedWorkbookEntry bookEntry = (SubscribedWorkbookEntry) excelService.AddEntryOnConfigSheet(getConfigWorksheet(), egSession, ("Opened Workbook / " + tempXLSName), ConfigEntry.OPENED_WORKBOOK, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, spreadsheet.SpreadsheetId, Missing.Value, false, false, false);
                        bookEntry.BookName = tempXLSName;
                        bookEntry.BookRevId = spreadsheet.SpreadsheetRevisionId;
                        bookEntry.Workbook = savedWorkbook;
                        bookEntry.AttachBeforeSaveEvent();
                        // Adding the entry raises ConfigTable.OnEntryAdded for this workbook.
                        EditGridExcelAddin.ConfigTable.addEntry(bookEntry);

                        editGridMenu.UpdateMenu(savedWorkbook);

                        // Each opened workbook adds its own handler, which captures this file path
                        // and workbook. Disposing the add-in therefore closes and deletes every
                        // temp file opened this way.
                        EditGridExcelAddin.OnDispose += delegate()
                        {
                            logger.Debug("Close & Deleting file :: " + filePath);
                            excelService.CloseWorkbook(savedWorkbook);
                            System.IO.File.Delete(filePath);

                        };
                        
                    }
                    else
                    {
                        throw new System.Exception("Sorry we got problem opening the selected EditGrid workbook, please try again later");
                    }
                }
            }
        }
    }
}

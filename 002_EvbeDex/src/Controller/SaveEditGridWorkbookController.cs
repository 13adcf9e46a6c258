/*
 * Uploads the visible sheets of a subscribed workbook to replace its online spreadsheet, showing
 * progress in a modal dialog. Process creates the dialog, a temporary .xls path in local app data
 * and a new workbook at that path. It then starts the upload delegate on a pool thread and blocks
 * on ShowDialog. The delegate copies the sheets, saves and closes the copy, streams it up and
 * marks a revision. It sends every dialog change through progressDialog.Invoke because it runs off
 * the UI thread. Every failure branch ends in setError, which enables the OK button so the modal
 * dialog can be closed.
 */
using System;
using EvbeDex.Interface;
using log4net;
using System.IO;
using Microsoft.Office.Core;
using System.Reflection;
using RenleTec.API.Client;
using EvbeDex.Entity;
using EvbeDex.RenleTec;
using EvbeDex.Utils;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace EvbeDex.Controller
{
    public class SaveEditGridWorkbookController: EditGridProcessController
    {
        private SaveEditGridWorkbookProgressDialog progressDialog;
        private SubscribedWorkbookEntry workbookEntry;

        public SaveEditGridWorkbookController(SubscribedWorkbookEntry entry)
        {
            workbookEntry = entry;
        }

        public override void Process(object param)
        {
            progressDialog = new SaveEditGridWorkbookProgressDialog();

            String filePath = Application.LocalUserAppDataPath + @"\tmp_" + ExcelUtils.RandomString(5) + ".xls";

            Excel.Workbook tmpWorkbook = EditGridExcelAddin.excelService.AddWorkbook(filePath);

            // Runs on a pool thread and owns tmpWorkbook; each branch and catch below closes it,
            // on success before the stream opens the file.
            MethodInvoker upload = delegate
            {
                try
                {
                    Spreadsheet spreadsheetEntry = EditGridExcelAddin.Session.GetSpreadsheetByBookId(workbookEntry.BookId);
                    if (spreadsheetEntry != null)
                    {
                        progressDialog.Invoke(new EditGridMenu.UpdateUIDelegate(() => { progressDialog.spreadsheetPermalink.Text = EditGridExcelAddin.Session.EditGridBaseURI + spreadsheetEntry.ResourcePath; }));

                        // Only access equal to READ_WRITE allows the upload; any other value falls
                        // to the else branch with the permission message.
                        String access = ExcelUtils.ReadEditGridSpreadsheetPermission(spreadsheetEntry);
                        if (access.Equals(Constants.READ_WRITE))
                        {
                            // The new workbook's first sheet becomes a placeholder renamed "-", so
                            // its default name cannot clash with a copied sheet's name. It keeps
                            // the book non-empty while the copies go in, and it is deleted once
                            // they are in.
                            Excel.Worksheet sheet1 = (Excel.Worksheet)tmpWorkbook.Worksheets[1];
                            sheet1.Name = "-";
                            int i = 1;
                            // i moves on by one with each copy, so every copy is placed in the
                            // slot that follows the previous one: visible sheets A then B arrive
                            // with A still ahead of B. Hidden sheets, such as the hidden config
                            // sheet, are skipped.
                            foreach (Excel.Worksheet sourceSheet in workbookEntry.Workbook.Worksheets)
                            {
                                if (sourceSheet.Visible == Excel.XlSheetVisibility.xlSheetVisible)
                                {
                                    excelService.CopyWorksheet(sourceSheet, Type.Missing, tmpWorkbook.Worksheets[i]);
                                    i++;
                                }
                            }
                            sheet1.Delete();
                            // The workbook is closed after saving so Excel releases the file
                            // before FileStream opens the same path.
                            excelService.SaveWorkbook(tmpWorkbook, filePath, Excel.XlSaveAsAccessMode.xlShared);
                            excelService.CloseWorkbook(tmpWorkbook);

                            progressDialog.Invoke(new EditGridMenu.UpdateUIDelegate(() => { progressDialog.StatusMsg.Text = "Uploading workbook to EditGrid ...."; }));
                            Stream fileStream = new FileStream(filePath, FileMode.Open);
                            try
                            {

                                // Replaces the whole online content with the file, then marks a
                                // revision; a failure in either step is caught below and shown in
                                // the dialog.
                                spreadsheetEntry.ReplaceSpreadsheetWithFile(fileStream, "application/vnd.ms-excel");
                                spreadsheetEntry.MarkRevision("Saved by EditGrid Excel Plus");
                                progressDialog.Invoke(new EditGridMenu.UpdateUIDelegate(() => { progressDialog.StatusMsg.Text = "Finishing ...."; }));
                                fileStream.Close();

                                progressDialog.Invoke(new EditGridMenu.UpdateUIDelegate(() => {
                                    progressDialog.StatusMsg.Text = "Saved !";
                                    progressDialog.checkIcon.Visible = true;
                                    progressDialog.loadingImage.Visible = false;
                                    progressDialog.okButton.Text = "OK";
                                    progressDialog.okButton.Enabled = true;
                                }));
                            }
                            catch (Exception e)
                            {
                                logger.Error(e.Message);
                                logger.Error(e.StackTrace);
                                progressDialog.Invoke(new EditGridMenu.UpdateUIDelegate(() => { setError("Error : " + e.Message); }));
                                fileStream.Close();
                            }
                            // Deletes the upload file on this path; the completion callback
                            // deletes it again, which does nothing once the file is gone.
                            File.Delete(filePath);
                        }
                        else 
                        {
                            progressDialog.Invoke(new EditGridMenu.UpdateUIDelegate(() => { setError("You do not have permission to override the content of the workbook on EditGrid." + (EditGridExcelAddin.Session.isUserLoggedIn() ? "" : " Please login and try again")); }));
                            excelService.CloseWorkbook(tmpWorkbook); 
                        }
                    }
                    else
                    {
                        // Finding no spreadsheet for the BookId gives the same permission message
                        // as lacking read-write access.
                        progressDialog.Invoke(new EditGridMenu.UpdateUIDelegate(() => { setError("You do not have permission to override the content of the workbook on EditGrid." + (EditGridExcelAddin.Session.isUserLoggedIn() ? "" : " Please login and try again")); })); 
                        excelService.CloseWorkbook(tmpWorkbook); 
                    }
                }
                catch (RenleTecServiceException e)
                {
                    // A PermissionDenied from the service is reported like missing access; other
                    // service errors show their own message.
                    if (e.Type == RenleTecServiceExceptionType.PermissionDenied)
                        progressDialog.Invoke(new EditGridMenu.UpdateUIDelegate(() => { setError("You do not have permission to override the content of the workbook on EditGrid." + (EditGridExcelAddin.Session.isUserLoggedIn() ? "" : " Please login and try again")); })); 
                    else
                        progressDialog.Invoke(new EditGridMenu.UpdateUIDelegate(() => { setError("Error : " + e.Message); }));

                    excelService.CloseWorkbook(tmpWorkbook);
                }
                catch (Exception e)
                {
                    // Any other failure, such as a lost connection or an Excel or file error,
                    // is shown too, so the dialog does not wait for ever.
                    logger.Error(e.Message);
                    logger.Error(e.StackTrace);
                    progressDialog.Invoke(new EditGridMenu.UpdateUIDelegate(() => { setError("Error : " + e.Message); }));
                    excelService.CloseWorkbook(tmpWorkbook);
                }
            };
            // The callback runs after the delegate ends on any path and removes the temporary
            // file, covering branches that never reach the delete above. ShowDialog then blocks
            // the UI thread until the user closes the dialog.
            upload.BeginInvoke(new AsyncCallback((IAsyncResult result) => { File.Delete(filePath); }), null);
            progressDialog.ShowDialog();

        }
        /// <summary>
        /// Puts the dialog into its finished error state with the given message; callers run it
        /// through progressDialog.Invoke because it touches controls.
        /// </summary>
        private void setError(String errorMsg)
        {
            progressDialog.errorImg.Visible = true;
            progressDialog.okButton.Text = "OK";
            progressDialog.okButton.Enabled = true; 
            progressDialog.loadingImage.Visible = false;
            progressDialog.StatusMsg.Text = errorMsg ;
        }
    }
}

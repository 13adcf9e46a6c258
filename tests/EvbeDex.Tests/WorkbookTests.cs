using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Core;
using RenleTec.API.Client;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace EvbeDex.Tests
{
    public class WorkbookTests
    {
        /// <summary>
        /// Opens a spreadsheet through Open Workbook, as a user chooses it in the dialog's list; with
        /// a workspace, first finds that user's public workspace (OpenPublicWorkspaceForm). A
        /// spreadsheet that cannot be opened leaves the dialog, which is then cancelled.
        /// </summary>
        static Excel.Workbook Open(AddinHost host, string name, string workspace = null, bool opens = true)
        {
            Exception failure = null;
            Dialogs.On<OpenEditGridFileDialog>(form =>
            {
                ListView list = Dialogs.Field<ListView>(form, "SpreadsheetListView");
                if (workspace != null)
                    Dialogs.On<OpenPublicWorkspaceForm>(find =>
                    {
                        find.classificationComboBox.SelectedIndex = 1;
                        Dialogs.Field<TextBox>(find, "organisation").Text = workspace.Split('/')[0];
                        Dialogs.Field<TextBox>(find, "username").Text = workspace.Split('/')[1];
                        find.openButton.PerformClick();
                    });
                // Later, from the dialog's own loop, so the dialogs it shows are answered too.
                form.BeginInvoke((MethodInvoker)delegate
                {
                    try
                    {
                        AddinHost.WaitFor(() => list.Enabled && list.Items.Count > 0 && list.Items[0].Text != "Loading ... ", "the spreadsheet list");
                        if (workspace != null)
                            Press(Dialogs.Field<System.Windows.Forms.Control>(form, "EnabledFindUserButton"));
                        Button open = Dialogs.Field<Button>(form, "okayButton");
                        AddinHost.WaitFor(() => list.Items.ContainsKey(name) && list.Enabled && open.CanSelect, "the spreadsheet " + name);
                        list.Items[name].Selected = true;
                        open.PerformClick();
                        if (!opens)
                            Dialogs.Field<Button>(form, "cancelButton").PerformClick();
                    }
                    catch (Exception e)
                    {
                        failure = e;
                        form.DialogResult = DialogResult.Abort;
                    }
                });
            });
            host.Click("Open Workbook");
            if (failure != null)
                throw failure;
            return host.Excel.ActiveWorkbook;
        }

        static void Press(System.Windows.Forms.Control control)
        {
            typeof(System.Windows.Forms.Control).GetMethod("OnClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
        }

        /// <summary>Waits for the save's progress dialog to end, notes its status and closes it.</summary>
        static string[] AwaitSaveDialog()
        {
            string[] status = new string[2];
            Dialogs.On<SaveEditGridWorkbookProgressDialog>(form =>
            {
                AddinHost.WaitFor(() => form.okButton.Enabled, "the save");
                status[0] = form.StatusMsg.Text;
                status[1] = form.spreadsheetPermalink.Text;
                form.okButton.PerformClick();
            });
            return status;
        }

        static string Cell(Excel.Workbook book, string sheet, string address)
        {
            return Convert.ToString(((Excel.Worksheet)book.Worksheets[sheet]).get_Range(address).Value2);
        }

        /// <summary>Listing one's own spreadsheets while no user is logged in gives an empty list.</summary>
        [Fact]
        public void OwnSpreadsheetsListedWithoutLoginAreEmpty()
        {
            Properties.Settings.Default.EditGridAuthKey = "";
            using (AddinHost host = new AddinHost())
            {
                Assert.Empty(EditGridExcelAddin.Session.GetAllSpreadsheets("_me"));
            }
        }

        /// <summary>
        /// The opened spreadsheet is in Excel with its sheets and values, recorded as
        /// a type 5 row of the hidden Config sheet, Save Workbook is enabled; on exit the temporary
        /// file is closed and deleted.
        /// </summary>
        [Fact]
        public void OpenedSpreadsheetIsInExcelRecordedAndRemovedOnExit()
        {
            Properties.Settings.Default.EditGridAuthKey = "";
            using (AddinHost host = new AddinHost())
            {
                host.Login("acme/alice", "alice-pw");
                Excel.Workbook book = Open(host, "Budget");

                Assert.StartsWith("tmp_Budget_", book.Name);
                Assert.Equal("Rent", Cell(book, "Sheet1", "A2"));
                Assert.Equal("1550", Cell(book, "Sheet1", "B4"));
                Assert.Equal("Paid monthly", Cell(book, "Notes", "A1"));
                Excel.Worksheet config = (Excel.Worksheet)book.Worksheets["Config"];
                Assert.Equal(Excel.XlSheetVisibility.xlSheetHidden, config.Visible);
                Assert.Equal(new object[] { "Opened Workbook / " + book.Name, 5.0, 101.0 },
                    new[] { "J1", "M1", "F1" }.Select(a => config.get_Range(a).Value2));
                Assert.True(host.Menu.Controls.Cast<CommandBarControl>().First(c => c.Caption == "Save Workbook").Enabled);

                string file = Path.Combine(Application.LocalUserAppDataPath, book.Name);
                Assert.True(File.Exists(file));
                host.Unload();
                Assert.False(File.Exists(file));
                Assert.DoesNotContain(book, host.Excel.Workbooks.Cast<Excel.Workbook>());
            }
        }

        /// <summary>
        /// A cell changed in the opened workbook is saved back through Excel's own Save, which
        /// offers the upload and then cancels the plain save; the service then has the new value.
        /// </summary>
        [Fact]
        public void ChangeSavedThroughExcelsSaveReachesTheService()
        {
            Properties.Settings.Default.EditGridAuthKey = "";
            using (AddinHost host = new AddinHost())
            {
                host.Login("acme/alice", "alice-pw");
                Excel.Workbook book = Open(host, "Budget");
                ((Excel.Worksheet)book.Worksheets["Sheet1"]).get_Range("B2").Value2 = "1300";
                string[] status = AwaitSaveDialog();

                // File > Save in Excel's window, then Exit.
                CommandBarPopup file = (CommandBarPopup)host.Excel.CommandBars["Worksheet Menu Bar"].Controls.Cast<CommandBarControl>().First(c => c.Caption == "&File");
                Exception failure = null;
                Timer user = new Timer { Interval = 200 };
                user.Tick += delegate
                {
                    user.Stop();
                    try
                    {
                        ((CommandBarButton)file.Controls.Cast<CommandBarControl>().First(c => c.Caption == "&Save")).Execute();
                    }
                    catch (Exception e)
                    {
                        failure = e;
                    }
                    host.Excel.Quit();
                };
                user.Start();
                host.Excel.Run();
                Assert.Null(failure);

                Assert.Equal(new[] { "Saved !", host.BaseUrl + "acme/alice/Budget" }, status);
                Assert.Contains("This workbook is downloaded from EditGrid, would you like to save this workbook back to EditGrid ?", Dialogs.Messages);
                Assert.Contains(Dialogs.Messages, m => m.StartsWith("This workbook is currently saved at temporary folder"));
                Spreadsheet budget = host.Api("acme/alice", "alice-pw").GetSpreadsheet("acme/alice/Budget");
                Assert.Equal("1300", budget.GetCellValue("Sheet1", new CellPosition("B2")).Value);
                Assert.Equal("=SUM(B2:B3)", budget.GetCellValue("Sheet1", new CellPosition("B4")).Input);
                Assert.Equal(new[] { "Sheet1", "Notes" }, budget.GetSheets().Select(s => s.SheetName));
            }
        }

        /// <summary>
        /// Another user's public spreadsheet, found through its workspace, opens read-only; saving it
        /// back from the menu ends in the permission message and leaves it unchanged.
        /// </summary>
        [Fact]
        public void SavingAReadOnlySpreadsheetIsRefused()
        {
            Properties.Settings.Default.EditGridAuthKey = "";
            using (AddinHost host = new AddinHost())
            {
                host.Login("acme/alice", "alice-pw");
                Excel.Workbook book = Open(host, "Prices", "acme/bob");
                Assert.StartsWith("tmp_Prices_", book.Name);
                ((Excel.Worksheet)book.Worksheets["Sheet1"]).get_Range("B2").Value2 = "9";
                string[] status = AwaitSaveDialog();

                host.Click("Save Workbook");

                Assert.Equal("You do not have permission to override the content of the workbook on EditGrid.", status[0]);
                Spreadsheet prices = host.Api("acme/bob", "bob-pw").GetSpreadsheet("acme/bob/Prices");
                Assert.Equal("0.5", prices.GetCellValue("Sheet1", new CellPosition("B2")).Value);
            }
        }

        /// <summary>
        /// Saving fails with the error shown and the dialog's OK enabled, when the spreadsheet was
        /// deleted on the service and when the service cannot be reached.
        /// </summary>
        [Fact]
        public void SaveThatFailsShowsTheError()
        {
            Properties.Settings.Default.EditGridAuthKey = "";
            using (AddinHost host = new AddinHost())
            {
                host.Login("acme/alice", "alice-pw");
                Open(host, "Budget");
                host.Api("acme/alice", "alice-pw").DeleteSpreadsheet("acme/alice/Budget");
                string[] status = AwaitSaveDialog();
                host.Click("Save Workbook");
                Assert.StartsWith("Error : ", status[0]);

                host.StopServer();
                status = AwaitSaveDialog();
                host.Click("Save Workbook");
                Assert.StartsWith("Error : ", status[0]);
            }
        }

        /// <summary>
        /// Another user's password-protected spreadsheet asks for its password (UnlockSpreadsheetForm);
        /// unlocked, it opens with its values.
        /// </summary>
        [Fact]
        public void ProtectedSpreadsheetOpensWithItsPassword()
        {
            Properties.Settings.Default.EditGridAuthKey = "";
            using (AddinHost host = new AddinHost())
            {
                host.Login("acme/bob", "bob-pw");
                Unlock("open-sesame", false);
                Excel.Workbook book = Open(host, "Secret", "acme/alice");

                Assert.StartsWith("tmp_Secret_", book.Name);
                Assert.Equal("4711", Cell(book, "Sheet1", "B1"));
            }
        }

        /// <summary>
        /// A wrong password is refused and the form stays for another try; cancelled, the spreadsheet
        /// is not opened: the dialog says the permission is not high enough.
        /// </summary>
        [Fact]
        public void ProtectedSpreadsheetWithAWrongPasswordIsNotOpened()
        {
            Properties.Settings.Default.EditGridAuthKey = "";
            using (AddinHost host = new AddinHost())
            {
                host.Login("acme/bob", "bob-pw");
                Unlock("guess", true);
                Excel.Workbook book = Open(host, "Secret", "acme/alice", false);

                Assert.Equal("Book1", book.Name);
                Assert.Contains("The password is incorrect, please try again.", Dialogs.Messages);
                Assert.Contains(Dialogs.Messages, m => m.StartsWith("The permission level that you have granted on the selected spreadsheet is not high enough"));
            }
        }

        /// <summary>
        /// With the service gone while the dialog is open, the list that then fails to load shows
        /// the error, and a failed workspace lookup gives the find form back with its error.
        /// </summary>
        [Fact]
        public void ServiceLostWhileBrowsingShowsTheErrorAndLeavesTheFindFormUsable()
        {
            Properties.Settings.Default.EditGridAuthKey = "";
            using (AddinHost host = new AddinHost())
            {
                host.Login("acme/alice", "alice-pw");
                Exception failure = null;
                string findError = null;
                Dialogs.On<OpenEditGridFileDialog>(form => form.BeginInvoke((MethodInvoker)delegate
                {
                    try
                    {
                        ListView list = Dialogs.Field<ListView>(form, "SpreadsheetListView");
                        AddinHost.WaitFor(() => list.Enabled && list.Items.Count > 0 && list.Items[0].Text != "Loading ... ", "the spreadsheet list");
                        host.StopServer();
                        Dialogs.Field<Button>(form, "ShowAllSpreadsheetsButton").PerformClick();
                        AddinHost.WaitFor(() => Dialogs.Field<Panel>(form, "errorMsgPanel").Visible, "the list's error");
                        Dialogs.On<OpenPublicWorkspaceForm>(find => find.BeginInvoke((MethodInvoker)delegate
                        {
                            try
                            {
                                Dialogs.Field<TextBox>(find, "username").Text = "carol";
                                find.openButton.PerformClick();
                                AddinHost.WaitFor(() => Dialogs.Field<Button>(find, "cancelButton").Enabled, "the find form unlocked", 10);
                                findError = Dialogs.Field<ErrorProvider>(find, "errorMsg").GetError(Dialogs.Field<TextBox>(find, "username"));
                            }
                            catch (Exception e)
                            {
                                failure = e;
                            }
                            find.DialogResult = DialogResult.Cancel;
                        }));
                        Press(Dialogs.Field<System.Windows.Forms.Control>(form, "EnabledFindUserButton"));
                    }
                    catch (Exception e)
                    {
                        failure = e;
                    }
                    form.DialogResult = DialogResult.Cancel;
                }));
                host.Click("Open Workbook");

                Assert.Null(failure);
                Assert.False(string.IsNullOrEmpty(findError));
            }
        }

        /// <summary>Types the password into the next UnlockSpreadsheetForm and presses OK, then Cancel if asked.</summary>
        static void Unlock(string password, bool thenCancel)
        {
            Dialogs.On<UnlockSpreadsheetForm>(form => form.BeginInvoke((MethodInvoker)delegate
            {
                Dialogs.Field<TextBox>(form, "passwordTextBox").Text = password;
                Dialogs.Field<Button>(form, "okButton").PerformClick();
                if (thenCancel)
                    Dialogs.Field<Button>(form, "cancelButton").PerformClick();
            }));
        }
    }
}

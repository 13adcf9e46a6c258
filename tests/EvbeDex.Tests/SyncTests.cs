using System.Collections;
using System.IO;
using System.Net;
using System.Windows.Forms;
using RenleTec.API.Client;
using EvbeDex.RenleTec;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace EvbeDex.Tests
{
    /// <summary>Subscribed sheets, synced regions and synced sheets, kept current both ways.</summary>
    public class SyncTests
    {
        const string Budget = "acme/alice/Budget/Sheet1";

        /// <summary>
        /// Chooses a service sheet in the next sheet dialog by pasting its link there. Clicks go
        /// through the form's own loop, so that the timer answers the message boxes they show.
        /// </summary>
        static void ChooseSheet(string path)
        {
            Dialogs.On<OpenEditGridFileDialog>(dialog =>
            {
                Dialogs.Field<TextBox>(dialog, "Permalink").Text = Properties.Settings.Default.EditGridURL + path;
                dialog.BeginInvoke((MethodInvoker)Dialogs.Field<Button>(dialog, "okayButton").PerformClick);
            });
        }

        static void Subscribe(AddinHost host)
        {
            host.Login("acme/alice", "alice-pw");
            ChooseSheet(Budget);
            host.Click("Subscribe Sheet");
        }

        /// <summary>
        /// Selects the cells on the active sheet and links them through Sync Region to the sheet
        /// given by its URL, or chosen with Browse; cancels the form if it stays open and gives
        /// its error line.
        /// </summary>
        static string SyncRegion(AddinHost host, string cells, string path, bool browse = false)
        {
            ((Excel.Worksheet)host.Excel.ActiveSheet).get_Range(cells).Select();
            string error = null;
            Dialogs.On<SyncRegionForm>(form => form.BeginInvoke((MethodInvoker)delegate
            {
                if (browse)
                {
                    ChooseSheet(path);
                    Dialogs.Field<Button>(form, "browseWorksheetButton").PerformClick();
                }
                else
                    Dialogs.Field<TextBox>(form, "worksheetURLTextBox").Text = Properties.Settings.Default.EditGridURL + path;
                form.okayButton.PerformClick();
                Panel errorPanel = Dialogs.Field<Panel>(form, "errorMsgPanel");
                error = errorPanel.Visible ? errorPanel.Controls[0].Text : "";
                if (form.Visible)
                    form.cancelButton.PerformClick();
            }));
            host.Click("Sync Region");
            return error;
        }

        /// <summary>Posts grid commands ({0} for the ids of the spreadsheet's first sheet) to the service, as another client of alice's.</summary>
        static void PostGridCommands(AddinHost host, Spreadsheet book, string commands)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.Cookie] = "renletec_session=" + host.Api("acme/alice", "alice-pw").ApiToken;
                client.UploadString(host.BaseUrl + "cmd/json", string.Format(commands,
                    "bookRevId=\"" + book.SpreadsheetRevisionId + "\" sheetId=\"" + book.GetSheets()[0].SheetId + "\""));
            }
        }

        /// <summary>
        /// Subscribe Sheet adds EG-Sheet1 filled from the service and records it (type 2)
        /// on the Config sheet; a cell set by another client arrives through the change events.
        /// </summary>
        [Fact]
        public void SubscribedSheetShowsTheServiceSheetAndItsLaterChanges()
        {
            Properties.Settings.Default.EditGridAuthKey = "";
            using (AddinHost host = new AddinHost())
            {
                Subscribe(host);

                Excel.Worksheet sheet = (Excel.Worksheet)host.Excel.ActiveWorkbook.Worksheets["EG-Sheet1"];
                Assert.Equal("Rent", sheet.get_Range("A2").Text);
                Assert.Equal("1550", sheet.get_Range("B4").Text);
                Assert.Equal(2.0, ((Excel.Worksheet)host.Excel.ActiveWorkbook.Worksheets["Config"]).get_Range("M1").Value2);

                Spreadsheet book = host.Api("acme/alice", "alice-pw").GetSpreadsheet("acme/alice/Budget");
                book.SetCellValue("Sheet1", new CellPosition("B2"), "1000");
                AddinHost.WaitFor(() => "1000".Equals(sheet.get_Range("B2").Text) && "1350".Equals(sheet.get_Range("B4").Text), "the remote change");
                // A link formula whose argument is a cell, not quoted text, shows its value.
                book.SetCellValue("Sheet1", new CellPosition("A5"), "=hyperlink(B2)");
                AddinHost.WaitFor(() => "1000".Equals(sheet.get_Range("A5").Text), "the link formula's value");
            }
        }

        /// <summary>
        /// A service sheet whose name is too long with the prefix is subscribed twice under two
        /// names cut to fit, and one with an apostrophe is recorded on the Config sheet.
        /// </summary>
        [Fact]
        public void SheetsOfLongOrQuotedNamesAreSubscribedAndRecorded()
        {
            Properties.Settings.Default.EditGridAuthKey = "";
            using (AddinHost host = new AddinHost())
            {
                Spreadsheet book = host.Api("acme/alice", "alice-pw").GetSpreadsheet("acme/alice/Budget");
                book.CreateSheet("QuarterlyFiguresForTheYear2026", 3);
                book.CreateSheet("Bob's", 4);
                host.Login("acme/alice", "alice-pw");
                for (int i = 0; i < 2; i++)
                {
                    ChooseSheet("acme/alice/Budget/QuarterlyFiguresForTheYear2026");
                    host.Click("Subscribe Sheet");
                }
                ChooseSheet("acme/alice/Budget/Bob's");
                host.Click("Subscribe Sheet");

                Excel.Sheets sheets = host.Excel.ActiveWorkbook.Worksheets;
                Assert.NotNull(sheets["EG-QuarterlyFiguresForTheYear2"]);
                Assert.NotNull(sheets["EG-QuarterlyFiguresForTheY(1)"]);
                Assert.NotNull(sheets["EG-Bob's"]);
                Excel.Worksheet config = (Excel.Worksheet)sheets["Config"];
                Assert.Equal("Subscribed Sheet / Bob's", config.get_Range("J3").Value2);
                Assert.Equal(1.0, config.get_Range("B3").Value2);
            }
        }

        /// <summary>
        /// A sheet whose name Excel refuses, as it differs from another's in case only, is not
        /// added, and leaves no sheet behind.
        /// </summary>
        [Fact]
        public void SheetOfANameExcelRefusesLeavesNoSheet()
        {
            Properties.Settings.Default.EditGridAuthKey = "";
            using (AddinHost host = new AddinHost())
            {
                host.Login("acme/alice", "alice-pw");
                ((Excel.Worksheet)host.Excel.ActiveSheet).Name = "eg-sheet1";
                int count = host.Excel.ActiveWorkbook.Worksheets.Count;
                ChooseSheet(Budget);
                host.Click("Subscribe Sheet");

                // Only the hidden Config sheet is added.
                Assert.Equal(count + 1, host.Excel.ActiveWorkbook.Worksheets.Count);
            }
        }

        /// <summary>Rows and columns inserted or deleted on the service by another client move the subscribed sheet the same way.</summary>
        [Fact]
        public void RowsAndColumnsShiftedOnTheServiceShiftTheSubscribedSheet()
        {
            Properties.Settings.Default.EditGridAuthKey = "";
            using (AddinHost host = new AddinHost())
            {
                Subscribe(host);
                Excel.Worksheet sheet = (Excel.Worksheet)host.Excel.ActiveWorkbook.Worksheets["EG-Sheet1"];

                PostGridCommands(host, host.Api("acme/alice", "alice-pw").GetSpreadsheet("acme/alice/Budget"),
                    "<InsRow {0} row=\"1\" count=\"2\"/><DelCol {0} col=\"0\" count=\"1\"/>");
                AddinHost.WaitFor(() => "Amount".Equals(sheet.get_Range("A1").Text) && "".Equals(sheet.get_Range("A2").Text)
                    && "1200".Equals(sheet.get_Range("A4").Text), "the rows and columns to move");
            }
        }

        /// <summary>A public sheet subscribed without logging in is filled from the service.</summary>
        [Fact]
        public void PublicSheetSubscribedWithoutLoginIsFilled()
        {
            Properties.Settings.Default.EditGridAuthKey = "";
            using (AddinHost host = new AddinHost())
            {
                ChooseSheet("acme/bob/Prices/Sheet1");
                host.Click("Subscribe Sheet");

                Excel.Worksheet sheet = (Excel.Worksheet)host.Excel.ActiveWorkbook.Worksheets["EG-Sheet1"];
                Assert.Equal("Pear", sheet.get_Range("A3").Text);
            }
        }

        /// <summary>A grid request queued before the queue is stopped is still sent and answered.</summary>
        [Fact]
        public void RequestQueuedBeforeStopIsSent()
        {
            using (AddinHost host = new AddinHost(false))
            {
                URLInfo url = new URLInfo(Properties.Settings.Default.EditGridURL, null, null);
                GridRequestQueue queue = new GridRequestQueue(new EditGridSession(url, url, url, url), url, new Network(null));
                Hashtable args = new Hashtable();
                args.Add("bookRevId", host.Api("acme/alice", "alice-pw").GetSpreadsheet("acme/bob/Prices").SpreadsheetRevisionId);
                args.Add("after", 0);
                Command command = new Command("SheetDiff", args);
                bool answered = false;
                command.Handler = response => answered = true;
                queue.Enqueue(new Request(command));
                queue.Stop();
                queue.startProcessorThread();

                Assert.True(answered);
            }
        }

        /// <summary>
        /// A selected range linked (with Browse) to a service sheet is filled from it; a
        /// value typed in the range reaches the service, whose worked-out total comes back, and a
        /// value set on the service reaches the range.
        /// </summary>
        [Fact]
        public void SyncedRegionSendsLocalEditsAndShowsRemoteOnes()
        {
            Properties.Settings.Default.EditGridAuthKey = "";
            using (AddinHost host = new AddinHost())
            {
                host.Login("acme/alice", "alice-pw");
                Assert.Equal("", SyncRegion(host, "A1:B4", Budget, true));
                Excel.Worksheet sheet = (Excel.Worksheet)host.Excel.ActiveSheet;
                Assert.Equal("Rent", sheet.get_Range("A2").Text);
                Assert.Equal("1550", sheet.get_Range("B4").Text);
                // A sheet takes one synced region, so Sync Region is disabled on it.
                foreach (Microsoft.Office.Core.CommandBarControl item in host.Menu.Controls)
                    if (item.Caption == "Sync Region")
                        Assert.False(item.Enabled);

                sheet.get_Range("B3").TypeText("400");
                Spreadsheet book = host.Api("acme/alice", "alice-pw").GetSpreadsheet("acme/alice/Budget");
                AddinHost.WaitFor(() => book.GetCellValue("Sheet1", new CellPosition("B3")).Value == "400", "the local edit on the service");
                AddinHost.WaitFor(() => "1600".Equals(sheet.get_Range("B4").Text), "the total worked out on the service");

                book.SetCellValue("Sheet1", new CellPosition("A3"), "Fuel");
                AddinHost.WaitFor(() => "Fuel".Equals(sheet.get_Range("A3").Text), "the remote edit in the region");
            }
        }

        /// <summary>
        /// The form refuses a spreadsheet the user may only read; a region linked while writable
        /// and then made read-only refuses an edit with the alert and gets the service's value back.
        /// </summary>
        [Fact]
        public void RegionOfAReadOnlySpreadsheetRefusesEdits()
        {
            Properties.Settings.Default.EditGridAuthKey = "";
            using (AddinHost host = new AddinHost())
            {
                host.Login("carol", "carol-pw");
                SyncRegion(host, "A1:B4", Budget);
                Assert.Contains("Sorry you can only link to a writable spreadsheet", Dialogs.Messages);

                Spreadsheet book = host.Api("acme/alice", "alice-pw").GetSpreadsheet("acme/alice/Budget");
                Workspace carol = new Workspace("user", "carol");
                book.SetSharedWorkspaceReadWrite(carol);
                SyncRegion(host, "A1:B4", Budget);
                Excel.Worksheet sheet = (Excel.Worksheet)host.Excel.ActiveSheet;
                book.SetSharedWorkspaceReadOnly(carol);

                bool alerted = false;
                Dialogs.On<UpdateRegionDeniedAlert>(alert => { alerted = true; alert.AcceptButton.PerformClick(); });
                sheet.get_Range("B2").TypeText("999");
                AddinHost.WaitFor(() => alerted && "1200".Equals(sheet.get_Range("B2").Text), "the alert and the service's value");
                Assert.Equal("1200", book.GetCellValue("Sheet1", new CellPosition("B2")).Value);
            }
        }

        /// <summary>A selection of over 200 cells is refused with the form's message, and nothing is linked.</summary>
        [Fact]
        public void SelectionOfOver200CellsIsRefused()
        {
            Properties.Settings.Default.EditGridAuthKey = "";
            using (AddinHost host = new AddinHost())
            {
                host.Login("acme/alice", "alice-pw");
                Assert.Equal("The region size exceeds to maximum number of cells, which is 200", SyncRegion(host, "A1:J21", Budget));
                Assert.Equal("", ((Excel.Worksheet)host.Excel.ActiveSheet).get_Range("A2").Text);
            }
        }

        /// <summary>
        /// A workbook whose Config sheet holds a synced sheet (type 4) for Budget's Sheet1 is
        /// filled on opening; the change checker sends a value typed there to the service, and a
        /// value set and a row inserted on the service arrive.
        /// </summary>
        [Fact]
        public void SyncedSheetOfAReopenedWorkbookKeepsBothWaysCurrent()
        {
            Properties.Settings.Default.EditGridAuthKey = "";
            using (AddinHost host = new AddinHost())
            {
                host.Login("acme/alice", "alice-pw");
                // The workbook as saved with the mapping: its Config row gives the sheet, corners, ids and type.
                Excel.Workbook made = host.Excel.Workbooks.Add();
                Excel.Worksheet config = (Excel.Worksheet)made.Worksheets.Add();
                config.Name = "Config";
                config.get_Range("A1:N1").Value2 = new object[,] { { "=CELL(\"address\", 'Sheet1'!A1)", "=CELL(\"row\", 'Sheet1'!A1)", "=CELL(\"col\", 'Sheet1'!A1)",
                    "=CELL(\"row\", 'Sheet1'!IV65536)", "=CELL(\"col\", 'Sheet1'!IV65536)", 101, 1, null, null, "Synced Sheet / Sheet1", 0, 0, 4, 1 } };
                string file = Path.Combine(Path.GetTempPath(), "synced-sheet-" + host.Port + ".xls");
                made.SaveAs(file);
                made.Close();

                Excel.Worksheet sheet = (Excel.Worksheet)host.Excel.Workbooks.Open(file).Worksheets["Sheet1"];
                File.Delete(file);
                AddinHost.WaitFor(() => "Rent".Equals(sheet.get_Range("A2").Text), "the synced sheet filled");
                sheet.get_Range("B3").TypeText("400");
                Spreadsheet book = host.Api("acme/alice", "alice-pw").GetSpreadsheet("acme/alice/Budget");
                AddinHost.WaitFor(() => book.GetCellValue("Sheet1", new CellPosition("B3")).Value == "400", "the local edit on the service");
                book.SetCellValue("Sheet1", new CellPosition("A3"), "Fuel");
                AddinHost.WaitFor(() => "Fuel".Equals(sheet.get_Range("A3").Text), "the remote edit in the synced sheet");
                PostGridCommands(host, book, "<InsRow {0} row=\"1\" count=\"1\"/>");
                AddinHost.WaitFor(() => "".Equals(sheet.get_Range("A2").Text) && "Fuel".Equals(sheet.get_Range("A4").Text), "the row inserted on the service");
            }
        }
    }
}

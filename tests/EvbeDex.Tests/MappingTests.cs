/*
 * Drives the add-in through its EditGrid menu inside an AddinHost and checks the results in three
 * places: what the dialogs show, the service as a second client sees it through the API, and the
 * cells of the workbook's Config sheet. Each step registers a one-shot Dialogs handler first and
 * only then clicks the menu item, because the dialog shows while the click runs and the test goes
 * on only after it closes. Handlers for the larger dialogs pass their script to Later. Values the
 * scripts capture go into locals and are asserted after the click returns.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using RenleTec.API.Client;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace EvbeDex.Tests
{
    /// <summary>
    /// Publishing linked worksheets, managing mappings, reopening a workbook with its
    /// mappings. A dialog's script is posted to its own loop, so the dialogs it opens are answered.
    /// </summary>
    public class MappingTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this clears the stored auth key before
        /// each test's AddinHost loads the add-in, and no key saved by an earlier test carries
        /// over.
        /// </summary>
        public MappingTests()
        {
            Properties.Settings.Default.EditGridAuthKey = "";
        }

        /// <summary>
        /// BeginInvoke queues the action on the form's message loop and returns at once. The
        /// Dialogs timer handler that called this therefore finishes first, and the script then
        /// runs inside the dialog's modal loop. There the timer keeps ticking, so any dialog the
        /// script opens is answered too.
        /// </summary>
        static void Later(Form form, Action act)
        {
            form.BeginInvoke(act);
        }

        /// <summary>Picks a service sheet in the next open dialog by typing its permalink.</summary>
        static void PickSheet(string path)
        {
            // Only registers the answer; nothing opens here. Whichever action next shows an
            // OpenEditGridFileDialog gets it: Subscribe Sheet, Add Linkage or New Mapping. The
            // permalink is built from the EditGridURL setting, which AddinHost has already pointed
            // at the replacement's port, with the path appended.
            Dialogs.On<OpenEditGridFileDialog>(form =>
            {
                Dialogs.Field<TextBox>(form, "Permalink").Text = Properties.Settings.Default.EditGridURL + path;
                Dialogs.Field<Button>(form, "okayButton").PerformClick();
            });
        }

        /// <summary>
        /// The picker handler must be in place before the click, because the menu item shows the
        /// picker while Click runs.
        /// </summary>
        static void Subscribe(AddinHost host, string path)
        {
            PickSheet(path);
            host.Click("Subscribe Sheet");
        }

        /// <summary>In the publish dialog: Add Linkage, link the current worksheet to path.</summary>
        static void AddLinkage(PublishWorksheetDialog form, string path)
        {
            // Steps in order: answer the sheet picker, queue a click on the link dialog's link
            // button, then press the Add Linkage button. The wait pumps messages until the publish
            // button turns enabled, which is taken as the sign that the new linkage is listed.
            PickSheet(path);
            Dialogs.On<CreateLinkageDialog>(link => Later(link, () => Dialogs.Field<Button>(link, "linkButton").PerformClick()));
            Dialogs.Field<Button>(form, "button1").PerformClick();
            AddinHost.WaitFor(() => form.okayButton.Enabled, "the linkage listed");
        }

        /// <summary>Clicks Publish (or Retry) and returns the summary.</summary>
        static string Publish(PublishWorksheetDialog form)
        {
            // The summary pane is hidden first so that the wait sees it shown by this run and not
            // by an earlier one; that lets a retry reuse this helper. The result joins the two
            // label texts, e.g. "0 published" and "1 failed" give "0 published, 1 failed".
            Panel summary = Dialogs.Field<Panel>(form, "SummaryPane");
            summary.Visible = false;
            form.okayButton.PerformClick();
            AddinHost.WaitFor(() => summary.Visible, "the publish summary");
            return Dialogs.Field<Label>(form, "PublishedNum").Text + ", " + Dialogs.Field<Label>(form, "FailedNum").Text;
        }

        /// <summary>
        /// Adds the linkage and then cancels without publishing. Later tests find the linkage in
        /// the Config sheet and after reopening, so adding it is enough to record it.
        /// </summary>
        static void Link(AddinHost host, string path)
        {
            Dialogs.On<PublishWorksheetDialog>(form => Later(form, () =>
            {
                AddLinkage(form, path);
                form.cancelButton.PerformClick();
            }));
            host.Click("Publish");
        }

        /// <summary>
        /// The action runs inside the manager's loop. The close button then ends the dialog, so the
        /// Click below returns.
        /// </summary>
        static void Manage(AddinHost host, Action<ManageMappingForm> act)
        {
            Dialogs.On<ManageMappingForm>(form => Later(form, () =>
            {
                act(form);
                Dialogs.Field<Button>(form, "CloseDialogButton").PerformClick();
            }));
            host.Click("Manage Mappings");
        }

        /// <summary>
        /// Reaches the button by field name through reflection, so private controls can be pressed
        /// too.
        /// </summary>
        static void Press(Form form, string button)
        {
            Dialogs.Field<Button>(form, button).PerformClick();
        }

        /// <summary>A Config row's columns: 10 name, 11 disabled, 12 deleted.</summary>
        /// <summary>Saves the workbook in the test folder under the name and closes it; gives the file.</summary>
        static string SaveAndClose(Excel.Workbook book, string name)
        {
            // SaveAs puts the file in the test assembly's folder, and Close lets the add-in handle
            // the book closing. The returned path is later passed to Workbooks.Open to reopen the
            // book.
            string file = Path.Combine(AddinHost.Dir, name);
            book.SaveAs(file);
            book.Close();
            return file;
        }

        static string Cell(Excel.Workbook book, string sheet, int row, int col)
        {
            // Text is the displayed string, so flags and numbers come back as text such as "1",
            // "0" or "1000".
            return (string)((Excel.Range)((Excel.Worksheet)book.Worksheets[sheet]).Cells[row, col]).Text;
        }

        [Fact]
        public void PublishLinksAWorksheetAndSendsItsValues()
        {
            using (AddinHost host = new AddinHost())
            {
                host.Login("acme/alice", "alice-pw");
                // A text cell, a number and a formula depending on it, so the test can show what
                // the service receives for a formula.
                Excel.Worksheet ws = (Excel.Worksheet)host.Excel.ActiveWorkbook.Worksheets["Sheet1"];
                ((Excel.Range)ws.Cells[1, 1]).Value2 = "Plan";
                ((Excel.Range)ws.Cells[2, 2]).Value2 = 42;
                ((Excel.Range)ws.Cells[3, 2]).Formula = "=B2*2";
                string result = null;
                // The dialog starts with no linkage, so its notice is awaited first. The same
                // worksheet is then linked to two service sheets and the list must reach two items
                // before publishing.
                Dialogs.On<PublishWorksheetDialog>(form => Later(form, () =>
                {
                    AddinHost.WaitFor(() => Dialogs.Field<Panel>(form, "NoLinkageNoticePane").Visible, "the no-linkage notice");
                    AddLinkage(form, "acme/alice/Budget/Notes");
                    AddLinkage(form, "acme/alice/Budget/Sheet1");
                    AddinHost.WaitFor(() => Dialogs.Field<ListView>(form, "LinkageListView").Items.Count == 2, "the second linkage listed");
                    result = Publish(form);
                    form.cancelButton.PerformClick();
                }));
                host.Click("Publish");

                // The worksheet linked twice is sent to both sheets.
                Assert.Equal("2 published, 0 failed", result);
                Spreadsheet budget = host.Api("acme/alice", "alice-pw").GetSpreadsheet("acme/alice/Budget");
                Assert.Equal("Plan", budget.GetCellValue("Notes", new CellPosition("A1")).Value);
                // The input stored on the service is "84", that is 42 * 2, and not the formula
                // text. This shows that the formula cell is sent as its computed value.
                Cell doubled = budget.GetCellValue("Notes", new CellPosition("B3"));
                Assert.Equal("84", doubled.Input);
                Assert.Equal("Plan", budget.GetCellValue("Sheet1", new CellPosition("A1")).Value);
            }
        }

        [Fact]
        public void PublishRefusedByTheServiceIsCountedFailedAndCanBeRetried()
        {
            using (AddinHost host = new AddinHost())
            {
                // The owner's client shares the spreadsheet read-write with the other user, so
                // that user can log in and link to it.
                Spreadsheet budget = host.Api("acme/alice", "alice-pw").GetSpreadsheet("acme/alice/Budget");
                Workspace carol = new Workspace("user", "carol");
                budget.SetSharedWorkspaceReadWrite(carol);
                host.Login("user/carol", "carol-pw");
                string failed = null, retried = null;
                Dialogs.On<PublishWorksheetDialog>(form => Later(form, () =>
                {
                    AddLinkage(form, "acme/alice/Budget/Notes");
                    // Sharing is narrowed to read-only after the linkage exists, so the service
                    // refuses the publish. The okay button's caption, read right after, is
                    // expected to read "Retry".
                    budget.SetSharedWorkspaceReadOnly(carol);
                    failed = Publish(form) + ", " + form.okayButton.Text;
                    // With write access restored, pressing the same button again publishes.
                    // Publish hides the summary each time, so this second wait is not met by the
                    // failed run's summary.
                    budget.SetSharedWorkspaceReadWrite(carol);
                    retried = Publish(form);
                    form.cancelButton.PerformClick();
                }));
                host.Click("Publish");

                Assert.Equal("0 published, 1 failed, Retry", failed);
                Assert.Equal("1 published, 0 failed", retried);
            }
        }

        [Fact]
        public void PublishToALinkedSheetDeletedMeanwhileIsCountedFailed()
        {
            using (AddinHost host = new AddinHost())
            {
                host.Login("acme/alice", "alice-pw");
                string result = null;
                Dialogs.On<PublishWorksheetDialog>(form => Later(form, () =>
                {
                    AddLinkage(form, "acme/alice/Budget/Notes");
                    // The linked service sheet is deleted through another client between linking
                    // and publishing.
                    host.Api("acme/alice", "alice-pw").GetSpreadsheet("acme/alice/Budget").DeleteSheet("Notes");
                    // If Publish throws, the message becomes the result, so the assertion fails
                    // showing it. Setting DialogResult closes the modal dialog, so the Click below
                    // still returns.
                    try
                    {
                        result = Publish(form);
                    }
                    catch (Exception e)
                    {
                        result = e.Message;
                        form.DialogResult = DialogResult.Cancel;
                    }
                    form.cancelButton.PerformClick();
                }));
                host.Click("Publish");

                Assert.Equal("0 published, 1 failed", result);
            }
        }

        [Fact]
        public void ManageMappingsDisablesEnablesShowsAndDeletesAMapping()
        {
            using (AddinHost host = new AddinHost())
            {
                host.Login("acme/alice", "alice-pw");
                Subscribe(host, "acme/alice/Budget/Sheet1");
                Excel.Workbook book = host.Excel.ActiveWorkbook;
                string listed = null, disabled = null, enabled = null, shown = null;
                Manage(host, form =>
                {
                    CheckedListBox list = form.mappingListBox;
                    // Records the caption together with the tick state; a fresh subscription is
                    // expected to be ticked.
                    listed = list.Items[0] + " " + list.GetItemChecked(0);
                    // Each tick change is written to the Config sheet at once: unticking sets the
                    // first row's disabled flag to "1", and ticking again sets it back to "0".
                    list.SetItemChecked(0, false);
                    disabled = Cell(book, "Config", 1, 11);
                    list.SetItemChecked(0, true);
                    enabled = Cell(book, "Config", 1, 11);
                    // The item must be selected before the property and delete buttons are
                    // pressed, because both act on the selection.
                    list.SelectedIndex = 0;
                    // Registered before PropertyButton is pressed. The seven property texts are
                    // joined with "|" so a single assertion covers them all.
                    Dialogs.On<MappingPropertiesDialog>(p => Later(p, () =>
                    {
                        shown = string.Join("|", p.MappingNameValue.Text, p.MappingStatusValue.Text, p.mappingPermissionValue.Text,
                            p.ExcelSpreadSheetValue.Text, p.ExcelRangeValue.Text, p.EditGridSheetValue.Text, p.EditGridOwnerValue.Text);
                        Press(p, "OkButton");
                    }));
                    Press(form, "PropertyButton");
                    Press(form, "DeleteButton");
                });
                // Starts at -1 so that a handler which never ran cannot pass for an empty list.
                int left = -1;
                Manage(host, form => left = form.mappingListBox.Items.Count);

                Assert.Equal("Subscribed Sheet / Sheet1 True", listed);
                Assert.Equal("1", disabled);
                Assert.Equal("0", enabled);
                Assert.Equal("Subscribed Sheet / Sheet1|Active|Read-Write|Book1/EG-Sheet1|Entire sheet|Budget/Sheet1|acme/alice", shown);
                Assert.Equal("1", Cell(book, "Config", 1, 12));
                Assert.Equal(0, left);
            }
        }

        [Fact]
        public void MappingListFollowsItsEntriesAfterASubscribeFromTheFormAndKeepsALinkageEnabled()
        {
            using (AddinHost host = new AddinHost())
            {
                host.Login("acme/alice", "alice-pw");
                Link(host, "acme/alice/Budget/Notes");
                Excel.Workbook book = host.Excel.ActiveWorkbook;
                int count = 0;
                Manage(host, form =>
                {
                    // New Mapping in the manager opens the same sheet picker, so its answer is
                    // registered before the press.
                    PickSheet("acme/alice/Budget/Sheet1");
                    Press(form, "NewMappingButton");
                    count = form.mappingListBox.Items.Count;
                    // Moving the selection across both items before unticking item 1 makes the
                    // list map its items to rows again. The untick must land on Config row 2, the
                    // new subscription, while row 1, the linkage, stays "0".
                    form.mappingListBox.SelectedIndex = 0;
                    form.mappingListBox.SelectedIndex = 1;
                    form.mappingListBox.SetItemChecked(1, false);
                });

                Assert.Equal(2, count);
                Assert.Equal("Linked Sheet / Sheet1", Cell(book, "Config", 1, 10));
                Assert.Equal("0", Cell(book, "Config", 1, 11));
                Assert.Equal("1", Cell(book, "Config", 2, 11));
            }
        }

        /// <summary>
        /// A tick refused because the spreadsheet is no longer shared is undone on the next
        /// selection, and only there: shared again and ticked, the mapping stays enabled.
        /// </summary>
        [Fact]
        public void RefusedTickIsUndoneOnceAndALaterTickStays()
        {
            using (AddinHost host = new AddinHost())
            {
                host.Login("user/carol", "carol-pw");
                Subscribe(host, "acme/alice/Budget/Sheet1");
                Subscribe(host, "acme/bob/Prices/Sheet1");
                Excel.Workbook book = host.Excel.ActiveWorkbook;
                Spreadsheet budget = host.Api("acme/alice", "alice-pw").GetSpreadsheet("acme/alice/Budget");
                Workspace carol = new Workspace("user", "carol");
                // Both start at the value opposite to the one asserted, so a script that never ran
                // fails.
                bool refusedChecked = true, laterChecked = false;
                Manage(host, form =>
                {
                    CheckedListBox list = form.mappingListBox;
                    // Unticks first so that the later tick is an activation. The sharing is then
                    // removed before ticking, so the service refuses it.
                    list.SetItemChecked(0, false);
                    budget.DeleteSharedWorkspace(carol);
                    list.SetItemChecked(0, true);
                    // The refused tick shows the message and is undone on the next selection
                    // change. This is read back as unchecked.
                    list.SelectedIndex = 1;
                    refusedChecked = list.GetItemChecked(0);
                    // Sharing is restored, and the second tick followed by a selection keeps the
                    // item ticked. The Config disabled flag ends as "0".
                    budget.AddSharedWorkspace(carol, false);
                    list.SetItemChecked(0, true);
                    list.SelectedIndex = 0;
                    laterChecked = list.GetItemChecked(0);
                });

                Assert.Contains("Unable to activate the selected mapping as the mapped spreadsheet is unavailable", Dialogs.Messages);
                Assert.False(refusedChecked);
                Assert.True(laterChecked);
                Assert.Equal("0", Cell(book, "Config", 1, 11));
            }
        }

        [Fact]
        public void MappingWhoseWorksheetWasDeletedIsRemoved()
        {
            using (AddinHost host = new AddinHost())
            {
                host.Login("acme/alice", "alice-pw");
                Subscribe(host, "acme/alice/Budget/Sheet1");
                Excel.Workbook book = host.Excel.ActiveWorkbook;
                ((Excel.Worksheet)book.Worksheets["EG-Sheet1"]).Delete();
                int listed = -1;
                Manage(host, form => listed = form.mappingListBox.Items.Count);

                Assert.Equal(0, listed);
                Assert.Equal("1", Cell(book, "Config", 1, 12));
                // After the removal the book still has an entry list, only an empty one; compare
                // the null list once a book is closed.
                Assert.Empty(EditGridExcelAddin.ConfigTable.getBookEntryList(book));
            }
        }

        [Fact]
        public void ReopenedWorkbookGetsItsSubscribedSheetCurrentAndClosingDropsIt()
        {
            using (AddinHost host = new AddinHost())
            {
                host.Login("acme/alice", "alice-pw");
                Subscribe(host, "acme/alice/Budget/Sheet1");
                Excel.Workbook book = host.Excel.ActiveWorkbook;
                string file = SaveAndClose(book, "reopen.xls");
                Spreadsheet budget = host.Api("acme/alice", "alice-pw").GetSpreadsheet("acme/alice/Budget");
                // Changed through the API while the book is closed, so the reopened sheet can only
                // show the new value if the add-in fetched it on opening.
                budget.SetCellValue("Sheet1", new CellPosition("B2"), "1000");

                book = host.Excel.Workbooks.Open(file);
                Assert.Single(EditGridExcelAddin.ConfigTable.getBookEntryList(book));
                Assert.Equal("1000", Cell(book, "EG-Sheet1", 2, 2));
                Assert.Equal("1350", Cell(book, "EG-Sheet1", 4, 2));
                // The BookRevId is read before closing, because it keys the session's subscription
                // table looked up below.
                double revision = EditGridExcelAddin.ConfigTable.getBookEntryList(book)[0].BookRevId;
                book.Close();

                Assert.Null(EditGridExcelAddin.ConfigTable.getBookEntryList(book));
                // Reads the session's private delegateTable by reflection. After the close, no
                // delegate in that subscription's Handler may target a ConfigEntry; that is,
                // closing unhooks the book's entry.
                object subscription = Dialogs.Field<Hashtable>(EditGridExcelAddin.Session, "delegateTable")[revision];
                Assert.DoesNotContain(Dialogs.Field<Delegate>(subscription, "Handler").GetInvocationList(), d => d.Target is Entity.ConfigEntry);
                Assert.Empty(Dialogs.Messages);
            }
        }

        /// <summary>A subscribed sheet whose service sheet was removed meanwhile is disabled on reopening, with the message.</summary>
        [Fact]
        public void ReopenedSubscribedSheetWhoseServiceSheetWasRemovedIsDisabled()
        {
            using (AddinHost host = new AddinHost())
            {
                host.Login("acme/alice", "alice-pw");
                Subscribe(host, "acme/alice/Budget/Notes");
                Excel.Workbook book = host.Excel.ActiveWorkbook;
                string file = SaveAndClose(book, "reopen-removed.xls");
                // The subscribed service sheet is deleted while the book is closed, so reopening
                // finds it gone.
                host.Api("acme/alice", "alice-pw").GetSpreadsheet("acme/alice/Budget").DeleteSheet("Notes");

                book = host.Excel.Workbooks.Open(file);
                Assert.Contains("The requested spreadsheet is no longer available, mapping will be disabled.", Dialogs.Messages);
                Assert.Equal("1", Cell(book, "Config", 1, 11));
            }
        }

        [Fact]
        public void ReopenListsDisabledAndReadOnlyMappingsInOneMessageAndDropsDeletedRows()
        {
            using (AddinHost host = new AddinHost())
            {
                host.Login("acme/alice", "alice-pw");
                Subscribe(host, "acme/alice/Budget/Sheet1");
                Subscribe(host, "acme/alice/Budget/Notes");
                Subscribe(host, "acme/bob/Prices/Sheet1");
                Excel.Workbook book = host.Excel.ActiveWorkbook;
                Manage(host, form =>
                {
                    // Order matters: item 1, Notes, is unticked before item 0 is deleted. Deleting
                    // first would shift the list, and index 1 would then be the third
                    // subscription.
                    form.mappingListBox.SetItemChecked(1, false);
                    form.mappingListBox.SelectedIndex = 0;
                    Press(form, "DeleteButton");
                });
                string file = SaveAndClose(book, "reopen-states.xls");

                book = host.Excel.Workbooks.Open(file);
                // The deleted row is dropped when the book is read back, so of three subscriptions
                // two entries remain. Notes moves up to Config row 1.
                Assert.Equal(2, EditGridExcelAddin.ConfigTable.getBookEntryList(book).Count);
                Assert.Equal("Subscribed Sheet / Notes", Cell(book, "Config", 1, 10));
                // A single message lists the disabled Notes mapping and the read-only one. The
                // read-only one is the third subscription, whose service sheet is also called
                // Sheet1.
                Assert.Equal(new[] { "There are 1 Disabled mappings. They are either disabled by user or mapping to an unavailable spreadsheet. \n- Subscribed Sheet / Notes\n"
                    + "\nThere are 1 Read-Only mappings. \n- Subscribed Sheet / Sheet1\n" }, Dialogs.Messages);
                // The mapping read back disabled stays disabled in the manager.
                bool notesChecked = true;
                Manage(host, form => notesChecked = form.mappingListBox.GetItemChecked(0));
                Assert.False(notesChecked);
            }
        }

        [Fact]
        public void ReopenedWorkbookWithOnlyALinkageIsConnected()
        {
            using (AddinHost host = new AddinHost())
            {
                host.Login("acme/alice", "alice-pw");
                Link(host, "acme/alice/Budget/Notes");
                Excel.Workbook book = host.Excel.ActiveWorkbook;
                string file = SaveAndClose(book, "reopen-linkage.xls");

                book = host.Excel.Workbooks.Open(file);
                // Only a linkage was recorded; reopening finds it as a LINKED_SHEET entry and
                // shows no message.
                Assert.Single(EditGridExcelAddin.ConfigTable.getBookEntryListByType(book, Entity.ConfigEntry.LINKED_SHEET));
                Assert.Empty(Dialogs.Messages);
            }
        }
    }
}

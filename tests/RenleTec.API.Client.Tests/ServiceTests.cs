using System;
using System.IO;
using System.Linq;
using System.Net;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace RenleTec.API.Client.Tests
{
    /// <summary>
    /// Each job of the library through RenleTecService and Spreadsheet against the service
    /// replacement and its seed (acme/alice, acme/bob, user/carol; alice's Budget shared read-only
    /// with carol, her password-protected Secret, bob's public Prices).
    /// </summary>
    [Collection("service")]
    public class ServiceTests
    {
        /// <summary>
        /// The legacy binary Excel type, used for both export and import so that NPOI's HSSF
        /// classes can read the files.
        /// </summary>
        private const string Xls = "application/vnd.ms-excel";
        /// <summary>
        /// Injected by xUnit; the same instance serves every test in the collection.
        /// </summary>
        private readonly ServiceFixture service;

        public ServiceTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// Each call logs in afresh. The "N" format gives 32 hex digits without hyphens, so every
        /// call asks for a distinct name.
        /// </summary>
        private Spreadsheet NewSpreadsheet(string name)
        {
            return service.Login("acme/alice", "alice-pw").CreateSpreadsheet("acme/alice", name + Guid.NewGuid().ToString("N"), "");
        }

        private static HSSFWorkbook Workbook(Spreadsheet spreadsheet)
        {
            // The export is copied out so its stream can be disposed before parsing, and so
            // HSSFWorkbook reads from a seekable in-memory stream.
            MemoryStream copy = new MemoryStream();
            using (Stream export = spreadsheet.Export(Xls))
            {
                export.CopyTo(copy);
            }
            // Without rewinding, HSSFWorkbook would start reading at the end of the copied data.
            copy.Position = 0;
            return new HSSFWorkbook(copy);
        }

        private static RenleTecServiceExceptionType ErrorOf(Action call)
        {
            // Assert.Throws needs exactly this exception type; no exception, or any other type,
            // fails the test.
            return Assert.Throws<RenleTecServiceException>(call).Type;
        }

        [Fact]
        public void TokensAndTheCurrentUser()
        {
            RenleTecService anonymous = new RenleTecService("tests", service.BaseUri);
            // The no-argument form opens an anonymous session. That session may list public
            // spreadsheets but has no user, hence Unauthenticated below.
            anonymous.Authenticate();
            Assert.Contains(anonymous.ListPublicSpreadsheet("acme/bob"), s => s.SpreadsheetName == "Prices");
            Assert.Equal(RenleTecServiceExceptionType.Unauthenticated, ErrorOf(() => anonymous.GetAuthenticatedUser()));

            RenleTecService alice = new RenleTecService("tests", service.BaseUri);
            // The three-argument form takes organisation and login separately, where Login passes
            // "acme/alice" as one string.
            alice.Authenticate("acme", "alice", "alice-pw");
            User me = alice.GetAuthenticatedUser();
            Assert.Equal("acme alice acme/alice", me.Organisation + " " + me.Login + " " + me.ResourcePath);

            RenleTecService byKey = new RenleTecService("tests", service.BaseUri);
            // GetAuthKey is called on alice's session, but the key alone is enough to authenticate
            // a second client.
            byKey.Authenticate(alice.GetAuthKey("acme", "alice", "alice-pw"));
            Assert.Equal("alice", byKey.GetAuthenticatedUser().Login);
            string token = byKey.ApiToken;
            byKey.Unauthenticate();
            // The revoked token is sent by a raw WebRequest that sets the header and app parameter
            // by hand. A 101 error body then shows that Unauthenticate revoked the token on the
            // server, not merely in the client.
            WebRequest revoked = WebRequest.Create(new Uri(service.BaseUri, "rest/1/users/_me?app=tests"));
            revoked.Headers["X-RenleTec-Authorization"] = token;
            WebException e = Assert.Throws<WebException>(() => revoked.GetResponse());
            Assert.StartsWith("101 ", new StreamReader(e.Response.GetResponseStream()).ReadToEnd());
        }

        [Fact]
        public void SpreadsheetsCreatedReadListedAndDeleted()
        {
            RenleTecService alice = service.Login("acme/alice", "alice-pw");
            Spreadsheet created = alice.CreateSpreadsheet("acme/alice", "Created", "a note");
            // The "_spreadsheet-id:" prefix looks a spreadsheet up by id. The path it returns
            // shows that the id resolves to the name given at creation.
            Spreadsheet byId = alice.GetSpreadsheet("_spreadsheet-id:" + created.SpreadsheetId);
            Assert.Equal("acme/alice/Created", byId.ResourcePath);
            Assert.Equal("a note", alice.GetSpreadsheet(byId.ResourcePath).Note);
            Assert.Contains(alice.ListMyWorkspace(), w => w.ResourcePath == "acme/team");
            Assert.Contains(alice.ListSpreadsheet("acme/alice"), s => s.SpreadsheetName == "Budget2019");
            // The seeded Budget2019 appears in the full list but not among the active
            // spreadsheets, while a newly created one does.
            Assert.DoesNotContain(alice.ListActiveSpreadsheet("acme/alice"), s => s.SpreadsheetName == "Budget2019");
            Assert.Contains(alice.ListActiveSpreadsheet("acme/alice"), s => s.SpreadsheetName == "Created");
            alice.DeleteSpreadsheet(byId.ResourcePath);
            Assert.DoesNotContain(alice.ListSpreadsheet("acme/alice"), s => s.SpreadsheetName == "Created");
        }

        [Fact]
        public void ProtectedSpreadsheetUnlocked()
        {
            RenleTecService bob = service.Login("acme/bob", "bob-pw");
            // Bob can fetch the metadata of alice's protected spreadsheet but cannot read it.
            // Unlocking through his service with the password then lets the object fetched earlier
            // read cell B1.
            Spreadsheet secret = bob.GetSpreadsheet("acme/alice/Secret");
            Assert.Equal(PublicAccessRight.ProtectedReadOnly, secret.PublicAccessRight);
            Assert.False(secret.UserReadable);
            bob.UnlockSpreadsheet(secret.ResourcePath, "open-sesame");
            Assert.Equal("4711", secret.GetCellValue("Sheet1", new CellPosition("B1")).Value);
        }

        [Fact]
        public void PublicAccessReadAndSet()
        {
            Spreadsheet spreadsheet = service.Login("acme/alice", "alice-pw")
                .CreateSpreadsheet("acme/alice", "Public" + Guid.NewGuid().ToString("N"), "", PublicAccessRight.PublicReadOnly);
            Assert.Equal(PublicAccessRight.PublicReadOnly, spreadsheet.PublicAccessRight);
            spreadsheet.SetPublicAccessRight(PublicAccessRight.PublicReadProtectedWrite);
            RenleTecService anonymous = new RenleTecService("tests", service.BaseUri);
            anonymous.Authenticate();
            // Reading back as an anonymous user shows that the change reached the server. Single
            // fails unless exactly one listed spreadsheet has the id.
            Spreadsheet seen = anonymous.ListPublicSpreadsheet("acme/alice").Single(s => s.SpreadsheetId == spreadsheet.SpreadsheetId);
            Assert.Equal(PublicAccessRight.PublicReadProtectedWrite, seen.PublicAccessRight);
            // PublicReadProtectedWrite lets an anonymous reader read but not write.
            Assert.True(seen.UserReadable && !seen.UserWritable);
        }

        [Fact]
        public void SheetsListedCreatedRenamedAndDeleted()
        {
            Spreadsheet spreadsheet = NewSpreadsheet("Sheets");
            // A new spreadsheet starts with one sheet, Sheet1. The second argument places each new
            // sheet, and the expected list checks the order left after Sheet1 is deleted.
            spreadsheet.CreateSheet("Data", 1);
            spreadsheet.RenameSheet("Data", "Facts");
            spreadsheet.CreateSheet("Middle", 2);
            spreadsheet.DeleteSheet("Sheet1");
            Assert.Equal(new[] { "Facts", "Middle" }, spreadsheet.GetSheets().Select(s => s.SheetName));
        }

        [Fact]
        public void CellsWrittenAndRead()
        {
            Spreadsheet spreadsheet = NewSpreadsheet("Cells");
            spreadsheet.SetCellValue("Sheet1", new CellPosition(1, 1), "0.5");
            Assert.Equal("0.5", spreadsheet.GetCellValue("Sheet1", new CellPosition("A1")).Value);
            // The block starts at row 2, column 1 (A2) and fills A2:B3 row by row, so B3 gets an
            // empty string.
            spreadsheet.UpdateRegion("Sheet1", new CellPosition(2, 1), new[] { new[] { "two words", "3" }, new[] { "=A1+B2", "" } });
            // Only three cells come back for the four in A2:B3: the empty B3 is left out, and the
            // rest arrive in row order.
            Cell[] cells = spreadsheet.GetCellValueInRange("Sheet1", new CellRange("A2:B3")).ToArray();
            Assert.Equal(new[] { "two words", "3", "=A1+B2" }, cells.Select(c => c.Input));
            Assert.Equal("3 1", cells[2].Row + " " + cells[2].Col);
            // cells[2] is A3. Input keeps the formula text, while Value is the result 0.5 + 3 =
            // 3.5, from A1 and B2.
            Assert.Equal("3.5", cells[2].Value);
        }

        [Fact]
        public void SharesAddedChangedAndDeleted()
        {
            Spreadsheet spreadsheet = NewSpreadsheet("Shared");
            Workspace carols = new Workspace("user", "carol");
            // false grants read-only access.
            spreadsheet.AddSharedWorkspace(carols, false);
            Spreadsheet asCarol = service.Login("carol", "carol-pw").GetSpreadsheet(spreadsheet.ResourcePath);
            Assert.True(asCarol.UserReadable && !asCarol.UserWritable);
            spreadsheet.SetSharedWorkspaceReadWrite(carols);
            Assert.True(spreadsheet.GetShareInfo(carols).Writable);
            // This write needs the read-write share; if it were refused, the exception would fail
            // the test.
            asCarol.SetCellValue("Sheet1", new CellPosition(1, 1), "by carol");
            spreadsheet.SetSharedWorkspaceReadOnly(carols);
            Assert.Equal("user/carol False", spreadsheet.GetSharedWorkspaces().Single().Workspace.ResourcePath + " " + spreadsheet.GetShareInfo(carols).Writable);
            spreadsheet.DeleteSharedWorkspace(carols);
            Assert.Empty(spreadsheet.GetSharedWorkspaces());
            // Carol's Spreadsheet object was fetched while the share existed, yet once the share
            // is deleted her read is refused.
            Assert.Equal(RenleTecServiceExceptionType.PermissionDenied, ErrorOf(() => asCarol.GetCellValue("Sheet1", new CellPosition(1, 1))));
        }

        [Fact]
        public void ColumnWidthAndRowHeight()
        {
            Spreadsheet spreadsheet = NewSpreadsheet("Sizes");
            // Column 2 and row 3 are 1-based here but become NPOI indexes 1 and 2. XLS stores
            // column width in 1/256 of a character, so 30 reads back as 7680, and row height in
            // points.
            spreadsheet.SetColumnWidth("Sheet1", 2, 30);
            spreadsheet.SetRowHeight("Sheet1", 3, 40);
            ISheet sheet = Workbook(spreadsheet).GetSheetAt(0);
            Assert.Equal(30 * 256, sheet.GetColumnWidth(1));
            Assert.Equal(40, sheet.GetRow(2).HeightInPoints);
        }

        [Fact]
        public void FilesExportedImportedReplacedAndRevisionMarked()
        {
            RenleTecService alice = service.Login("acme/alice", "alice-pw");
            MemoryStream budget = new MemoryStream();
            // The seeded Budget is exported and rewritten by NPOI, so the import receives a file
            // written by NPOI.
            Workbook(alice.GetSpreadsheet("acme/alice/Budget")).Write(budget);
            // A fresh stream over ToArray starts at position 0, whereas budget was left at its end
            // by Write.
            Spreadsheet copy = alice.ImportSpreadsheet("acme/alice", "Imported" + Guid.NewGuid().ToString("N"), Xls, new MemoryStream(budget.ToArray()));
            Assert.Equal(new[] { "Sheet1", "Notes" }, copy.GetSheets().Select(s => s.SheetName));
            Assert.Equal("1550", copy.GetCellValue("Sheet1", new CellPosition("B4")).Value);

            HSSFWorkbook file = new HSSFWorkbook();
            file.CreateSheet("First").CreateRow(0).CreateCell(0).SetCellValue("from file");
            file.CreateSheet("Notes").CreateRow(0).CreateCell(0).SetCellValue("new notes");
            MemoryStream xls = new MemoryStream();
            file.Write(xls);
            // The file holds First and Notes, and the index 1 picks First, since A1 then reads
            // "from file". Sheet1 keeps its name, and the empty B4 shows that the old contents are
            // gone.
            copy.ReplaceSheetWithFile("Sheet1", new MemoryStream(xls.ToArray()), Xls, 1);
            Assert.Equal("from file", copy.GetCellValue("Sheet1", new CellPosition("A1")).Value);
            Assert.Equal("", copy.GetCellValue("Sheet1", new CellPosition("B4")).Input);
            // Replacing the whole spreadsheet takes the sheet names from the file as well.
            copy.ReplaceSpreadsheetWithFile(new MemoryStream(xls.ToArray()), Xls);
            Assert.Equal(new[] { "First", "Notes" }, copy.GetSheets().Select(s => s.SheetName));
            Assert.Equal("new notes", copy.GetCellValue("Notes", new CellPosition("A1")).Value);

            // The revision is read from a new fetch both before and after, so the comparison uses
            // the server's current value.
            long revision = alice.GetSpreadsheet(copy.ResourcePath).SpreadsheetRevisionId;
            copy.MarkRevision("checked");
            Assert.NotEqual(revision, alice.GetSpreadsheet(copy.ResourcePath).SpreadsheetRevisionId);
        }

        [Fact]
        public void WrongPasswordIsInvalidLogin()
        {
            // The failure comes from Authenticate inside Login, before any spreadsheet call.
            Assert.Equal(RenleTecServiceExceptionType.InvalidLogin, ErrorOf(() => service.Login("acme/alice", "wrong")));
        }

        [Fact]
        public void MissingSpreadsheetIsResourceNotFound()
        {
            RenleTecService alice = service.Login("acme/alice", "alice-pw");
            Assert.Equal(RenleTecServiceExceptionType.ResourceNotFound, ErrorOf(() => alice.GetSpreadsheet("acme/alice/Missing")));
        }

        [Fact]
        public void WritingAnotherUsersPrivateSpreadsheetIsPermissionDenied()
        {
            // Carol has read-only access to Budget through the seed, so the fetch succeeds and
            // only the write is refused.
            Spreadsheet budget = service.Login("carol", "carol-pw").GetSpreadsheet("acme/alice/Budget");
            Assert.Equal(RenleTecServiceExceptionType.PermissionDenied,
                ErrorOf(() => budget.SetCellValue("Sheet1", new CellPosition(1, 1), "mine")));
        }
    }
}

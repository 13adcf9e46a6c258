using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EvbeDex.RenleTec;
using Newtonsoft.Json;
using RenleTec.API.Client;
using Xunit;

namespace EvbeDex.Tests
{
    /// <summary>
    /// The service replacement's grid commands and change events, through the add-in's session,
    /// its request queue and its event listener, on the seeded acme/alice/Budget.
    /// </summary>
    public class GridTests : IDisposable
    {
        readonly AddinHost host = new AddinHost(false);
        readonly List<EditGridSession> sessions = new List<EditGridSession>();
        readonly Spreadsheet budget;
        readonly double revId;
        readonly long sheetId;

        public GridTests()
        {
            Properties.Settings.Default.EditGridAuthKey = "";
            budget = host.Api("acme/alice", "alice-pw").GetSpreadsheet("acme/alice/Budget");
            revId = budget.SpreadsheetRevisionId;
            sheetId = budget.GetSheets()[0].SheetId;
        }

        /// <summary>A connected session logged in as the user, as Init and LoginForm make it.</summary>
        EditGridSession Session(string organisation, string login, string password)
        {
            URLInfo url = new URLInfo(Properties.Settings.Default.EditGridURL, "", "");
            EditGridExcelAddin.Session = new EditGridSession(url, new URLInfo(Properties.Settings.Default.EventdURL, "", ""),
                url, new URLInfo(Properties.Settings.Default.VersionCheckingURL, "", ""));
            sessions.Add(EditGridExcelAddin.Session);
            EditGridExcelAddin.Session.Connect();
            Assert.Equal(EditGridSession.OPERATION_SUCCESS, EditGridExcelAddin.Session.LoginUser(organisation, login, password, false));
            return EditGridExcelAddin.Session;
        }

        /// <summary>Sends one command through the session's queue and returns its response.</summary>
        static JavaScriptObject Send(EditGridSession session, string name, params object[] args)
        {
            Hashtable parameters = new Hashtable();
            for (int i = 0; i < args.Length; i += 2)
                parameters[args[i]] = args[i + 1];
            JavaScriptObject answer = null;
            ManualResetEvent done = new ManualResetEvent(false);
            Request request = new Request(new Command(name, parameters) { Handler = response => answer = response });
            request.onCommandsCompleted = () => done.Set();
            session.EnqueueGridRequest(request);
            Assert.True(done.WaitOne(20000), name + " answered");
            return answer;
        }

        static List<JavaScriptObject> Subs(JavaScriptObject response, long type)
        {
            return ((JavaScriptArray)response["subCommands"]).Cast<JavaScriptObject>().Where(s => (long)s["type"] == type).ToList();
        }

        [Fact]
        public void CheckOutRangeContentReturnsTheSeededCellsOfTheRange()
        {
            JavaScriptObject answer = Send(Session("acme", "alice", "alice-pw"), "CheckOutRangeContent",
                "bookRevId", revId, "sheetId", sheetId, "range", "R1C0:R3C1");

            List<JavaScriptObject> cells = Subs(answer, 2);
            Assert.Equal(new[] { "Rent", "1200", "Food", "350", "Total", "=SUM(B2:B3)" }, cells.Select(c => (string)c["text"]));
            Assert.Equal(new object[] { sheetId, 3L, 1L, "1550", 10L },
                new[] { cells[5]["sheetId"], cells[5]["row"], cells[5]["col"], cells[5]["rtext"], cells[5]["vtype"] });
        }

        [Fact]
        public void ChangedCellComesInTheNextDiffWithItsSequenceAndReadsBackThroughRest()
        {
            EditGridSession alice = Session("acme", "alice", "alice-pw");
            long before = (long)Subs(Send(alice, "SheetDiff", "bookRevId", revId, "after", 0), 14).Single()["seq"];

            Assert.Equal(0L, Send(alice, "ChangeCell", "bookRevId", revId, "sheetId", sheetId, "pos", "R2C1", "s", "400")["type"]);
            JavaScriptObject diff = Send(alice, "SheetDiff", "bookRevId", revId, "after", before);

            // B3, then the total worked out again.
            List<JavaScriptObject> cells = Subs(diff, 2);
            Assert.Equal(new[] { "400", "1600" }, cells.Select(c => (string)c["rtext"]));
            Assert.Equal(new[] { before + 1, before + 2 }, cells.Select(c => (long)c["seq"]));
            Assert.Equal(before + 2, (long)Subs(diff, 14).Single()["seq"]);
            Assert.Equal("400", budget.GetCellValue("Sheet1", new CellPosition("B3")).Value);
        }

        [Fact]
        public void ListenerIsWokenByAnotherSessionsChangeAndGetsTheDiff()
        {
            EditGridSession alice = Session("acme", "alice", "alice-pw");
            List<JavaScriptObject> diffs = new List<JavaScriptObject>();
            alice.SubscriptToBookrevUpdate(revId, 0, diff => { lock (diffs) diffs.Add(diff); });
            // The listener's first poll waits for a change after the latest one.
            Thread.Sleep(1000);

            budget.SetCellValue("Sheet1", new CellPosition("A2"), "Rent due");

            AddinHost.WaitFor(() => { lock (diffs) return diffs.Count > 0; }, "the diff after the change event");
            Assert.Contains(Subs(diffs[0], 2), c => (string)c["text"] == "Rent due");
        }

        [Fact]
        public void ReadOnlyUsersCommandsActAsThemAndTheirChangeCellFails()
        {
            EditGridSession carol = Session("user", "carol", "carol-pw");
            Assert.Equal(2, Subs(Send(carol, "CheckOutRangeContent", "bookRevId", revId, "sheetId", sheetId, "range", "R0C0:R0C1"), 2).Count);

            JavaScriptObject answer = Send(carol, "ChangeCell", "bookRevId", revId, "sheetId", sheetId, "pos", "R1C1", "s", "0");

            Assert.Equal(-1L, answer["type"]);
            Assert.Equal("Permission denied", answer["reason"]);
            Assert.Equal("1200", budget.GetCellValue("Sheet1", new CellPosition("B2")).Value);
        }

        public void Dispose()
        {
            foreach (EditGridSession session in sessions)
                session.Disconnect();
            host.Dispose();
        }
    }
}

/*
 * Unit tests for the add-in's request handling, helper functions and config entries, run without
 * Excel or the service replacement. A merged Request must write its commands in the order they
 * were added and answer them by position. Each source request's completion callback fires right
 * after its last command. A GridRequestQueue whose URL has no listener must fail every queued
 * request and notify its Network callback. The remaining tests check permission text derived from
 * access flags, column labels, and how a ConfigEntry reads the book and sheet from a cell address.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using EvbeDex.Entity;
using EvbeDex.RenleTec;
using EvbeDex.Utils;
using Newtonsoft.Json;
using RenleTec.API.Client;
using RenleTec.API.Client.Atom;
using Xunit;

// The add-in keeps its session and services in statics, so its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvbeDex.Tests
{
    public class RequestTests
    {
        /// <summary>
        /// Every command carries bookRevId 7, and its handler logs the command name with the seq of
        /// the response it gets, which shows how responses were dealt out.
        /// </summary>
        static Command NewCommand(string name, List<string> log)
        {
            Command command = new Command(name, new Hashtable { { "bookRevId", 7 } });
            command.Handler = response => log.Add(name + ":" + response["seq"]);
            return command;
        }

        static JavaScriptObject Response(long seq)
        {
            JavaScriptObject response = new JavaScriptObject();
            response["seq"] = seq;
            return response;
        }

        [Fact]
        public void MergedRequestComposesInOrderAndAnswersEachRequest()
        {
            List<string> log = new List<string>();
            Request first = new Request(NewCommand("CheckOutLayout", log));
            first.addCommand(NewCommand("SheetDiff", log));
            first.onCommandsCompleted = () => log.Add("first done");
            Request second = new Request(NewCommand("ChangeCell", log));
            second.onCommandsCompleted = () => log.Add("second done");

            // As GridRequestQueue merges the requests it dequeues.
            Request merged = new Request();
            // Copying both requests' commands into one, in order, as the queue does, keeps each
            // command tied to its original request's completion callback.
            merged.addCommands(first.GetAllCommands());
            merged.addCommands(second.GetAllCommands());

            Assert.Equal("<CheckOutLayout bookRevId=\"7\"  gridSessionId=\"1173425025085\"/>"
                + "<SheetDiff bookRevId=\"7\"  gridSessionId=\"1173425025085\"/>"
                + "<ChangeCell bookRevId=\"7\"  gridSessionId=\"1173425025085\"/>", merged.ComposeRequest());

            // Responses are matched by position: 1 and 2 go to the first request's two commands,
            // and "first done" is logged before ChangeCell receives 3.
            merged.HandleResponse(new JavaScriptArray { Response(1), Response(2), Response(3) });
            Assert.Equal(new[] { "CheckOutLayout:1", "SheetDiff:2", "first done", "ChangeCell:3", "second done" }, log);
        }

        [Fact]
        public void UnreachableServerFailsEveryMergedRequestAndTellsTheHandler()
        {
            // The port is taken from a listener that is stopped again, so nothing listens there
            // and every connection attempt fails.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            URLInfo url = new URLInfo("http://localhost:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/", "", "");
            probe.Stop();
            ManualResetEvent told = new ManualResetEvent(false);
            GridRequestQueue queue = new GridRequestQueue(new EditGridSession(url, url, url, url), url, new Network(() => told.Set()));

            List<string> failures = new List<string>();
            foreach (string name in new[] { "first", "second" })
            {
                Request request = new Request(new Command("SheetDiff", new Hashtable()));
                // Records "failed" only when a non-empty message is passed; neither completion
                // callback is expected to run.
                request.onFailure = message => failures.Add(name + (message.Length > 0 ? " failed" : ""));
                request.onCommandsCompleted = () => failures.Add(name + " completed");
                queue.Enqueue(request);
            }
            // Both requests are queued before the processor starts. The failures are checked at
            // once, while the Network callback is waited for up to five seconds.
            queue.startProcessorThread();

            Assert.Equal(new[] { "first failed", "second failed" }, failures);
            Assert.True(told.WaitOne(5000));
        }
    }

    public class ExcelUtilsTests
    {
        /// <summary>
        /// The rows run from full user access, through user read access with each public flag
        /// pattern, down to no access at all, which is "Private".
        /// </summary>
        [Theory]
        [InlineData("1", "1", "0", "0", "0", "0", "Read and Write")]
        [InlineData("1", "0", "1", "1", "0", "1", "Read and Protected Write")]
        [InlineData("1", "0", "1", "0", "0", "0", "Read Only")]
        [InlineData("0", "0", "1", "1", "1", "1", "Proected Read and Write")]
        [InlineData("0", "0", "1", "0", "1", "0", "Protected Read Only")]
        [InlineData("0", "0", "0", "0", "0", "0", "Private")]
        public void PermissionComesFromUserThenPublicAccess(string userRead, string userWrite, string read, string write, string protectedRead, string protectedWrite, string permission)
        {
            AtomEntry entry = new AtomEntry("spreadsheets", "o/w/s");
            entry.SetValue("user-access.readable", userRead);
            entry.SetValue("user-access.writable", userWrite);
            entry.SetValue("public-access.readable", read);
            entry.SetValue("public-access.writable", write);
            entry.SetValue("public-access.protected-read", protectedRead);
            entry.SetValue("public-access.protected-write", protectedWrite);
            // Created through the non-public constructor, with null as the first argument and the
            // entry as the second.
            Spreadsheet spreadsheet = (Spreadsheet)Activator.CreateInstance(typeof(Spreadsheet),
                BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { null, entry }, null);

            Assert.Equal(permission, ExcelUtils.ReadEditGridSpreadsheetPermission(spreadsheet));
        }

        [Fact]
        public void ColumnLabelsCountInBase26WithoutZero()
        {
            // Labels have no zero digit. 26 is Z; 27 is AA; 52 = 1*26 + 26 is AZ; 702 = 26*26 + 26
            // is ZZ; 703 is AAA.
            Assert.Equal(new[] { "A", "Z", "AA", "AZ", "BA", "ZZ", "AAA" },
                Array.ConvertAll(new[] { 1, 26, 27, 52, 53, 702, 703 }, ExcelUtils.ConvertColumnNoToAB));
        }
    }

    public class ConfigEntryTests
    {
        [Theory]
        [InlineData("'[Book 1.xls]My Sheet'!$A$1", "Book 1.xls", "My Sheet")]
        [InlineData("Sheet1!$A$1", "", "Sheet1")]
        public void SheetInfoIsReadFromCellAddress(string address, string bookName, string sheetName)
        {
            URLInfo url = new URLInfo("http://localhost:1/", "", "");
            // The session is static. One is made only when none exists, for instance when this
            // test runs alone, and otherwise the existing one is reused.
            if (EditGridExcelAddin.Session == null)
                EditGridExcelAddin.Session = new EditGridSession(url, url, url, url);
            ConfigEntry entry = new SyncedRegionEntry(EditGridExcelAddin.Session);

            // A quoted address gives the bracketed book name, while a plain sheet address gives an
            // empty book name.
            entry.readExcelSheetInfo(address);

            Assert.Equal(bookName, entry.BookName);
            Assert.Equal(sheetName, entry.SheetName);
        }
    }
}

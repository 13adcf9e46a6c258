/*
 * Unit tests for the parsing and formatting rules that need no running service: cell references in
 * A1 and R1C1 form, CSV quoting, reading Atom entries and feeds, turning service error text into
 * an exception, and carrying public access rights through an Atom entry. Each test builds its
 * input inline and compares it with literal expected values, and no state is shared between tests.
 */
using System;
using System.Xml;
using RenleTec.API.Client;
using RenleTec.API.Client.Atom;
using Xunit;

namespace RenleTec.API.Client.Tests
{
    public class CellRefTests
    {
        [Fact]
        public void PositionReadsBothFormsAndPrintsRC()
        {
            // The two-int constructor takes row then column, so "B3" is row 3, column 2: the
            // letters give the column.
            Assert.Equal(new CellPosition(3, 2), new CellPosition("B3"));
            // The R/C prefix is accepted in lower case as well.
            Assert.Equal(new CellPosition(12, 7), new CellPosition("r12C7"));
            // Letters count in base 26 with A as 1: "ab" is 1 * 26 + 2 = 28.
            Assert.Equal(28, new CellPosition("ab1").Col);
            Assert.Equal("R3C2", new CellPosition("B3").ToString());
            // A row number written before the column letters is rejected.
            Assert.Throws<FormatException>(() => new CellPosition("3B"));
        }

        [Fact]
        public void RangeReadsCornersAndPrintsRC()
        {
            CellRange range = new CellRange("A1:C2");
            // The four ints are top row, left column, bottom row and right column: "A1:C2" spans
            // rows 1 to 2 and columns 1 to 3.
            Assert.Equal(new CellRange(1, 1, 2, 3), range);
            Assert.Equal("R1C1:R2C3", range.ToString());
        }
    }

    public class CsvTests
    {
        [Fact]
        public void QuotesOnlyWhatNeedsIt()
        {
            string csv = CSVUtil.AsCSV(new string[][] {
                new string[] { "a", "b c", "x,y", "say \"hi\"" },
                new string[] { "" },
                new string[] { "line\nbreak", "" } });
            // A cell is quoted when it holds a space, comma or quote, and inner quotes are
            // doubled. A row whose only cell is empty becomes "", but a trailing empty cell after
            // others stays bare. The newline inside a cell is dropped, and every row ends with \n.
            Assert.Equal("a,\"b c\",\"x,y\",\"say \"\"hi\"\"\"\n\"\"\nlinebreak,\n", csv);
        }
    }

    public class AtomTests
    {
        /// <summary>
        /// Atom is the default namespace, eg holds the service's own elements and os the OpenSearch
        /// paging counts.
        /// </summary>
        const string Ns = "xmlns='http://www.w3.org/2005/Atom' xmlns:eg='http://www.renletec.com/schemas/2007' xmlns:os='http://a9.com/-/spec/opensearch/1.1/'";

        static AtomFeed Load(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return AtomFeed.LoadXml(doc);
        }

        [Fact]
        public void EntryFlattensServiceElementsAndSplitsId()
        {
            // The id is split at its first colon only, so the later colon stays in the path.
            // Nested eg elements are read under dotted keys, and a key that is absent reads as an
            // empty string.
            AtomFeed feed = Load("<entry " + Ns + "><id>spreadsheets:org/ws/a:b</id>"
                + "<link rel='edit' href='http://localhost/x'/><eg:owner><eg:organisation>o</eg:organisation>"
                + "<eg:workspace>w</eg:workspace></eg:owner><eg:note>n</eg:note></entry>");
            Assert.True(feed.IsEntry);
            AtomEntry entry = feed.Entries[0];
            Assert.Equal("spreadsheets", entry.ResourceType);
            Assert.Equal("org/ws/a:b", entry.ResourcePath);
            Assert.Equal("o", entry.GetValue("owner.organisation"));
            Assert.Equal("w", entry.GetValue("owner.workspace"));
            Assert.Equal("n", entry.GetValue("note"));
            Assert.Equal("", entry.GetValue("missing"));
        }

        [Fact]
        public void FeedCollectsEntriesAndPaging()
        {
            AtomFeed feed = Load("<feed " + Ns + "><os:totalResults>7</os:totalResults><os:itemsPerPage>2</os:itemsPerPage>"
                + "<os:startIndex>3</os:startIndex><entry><id>sheets:a</id></entry><entry><id>sheets:b</id></entry></feed>");
            Assert.False(feed.IsEntry);
            Assert.Equal(2, feed.Entries.Count);
            Assert.Equal(7, feed.TotalResults);
            Assert.Equal(2, feed.ItemsPerPage);
            Assert.Equal(3, feed.StartIndex);
        }

        [Fact]
        public void OtherRootIsRefused()
        {
            // A root that is neither feed nor entry is refused.
            Assert.Throws<InvalidOperationException>(() => Load("<service " + Ns + "/>"));
        }
    }

    public class ServiceExceptionTests
    {
        [Fact]
        public void TypeAndMessageComeFromText()
        {
            // The leading code 404 selects the type, and the code and its space are removed from
            // the message.
            RenleTecServiceException e = new RenleTecServiceException("404 no such sheet");
            Assert.Equal(RenleTecServiceExceptionType.ResourceNotFound, e.Type);
            Assert.Equal("no such sheet", e.Message);
        }
    }

    public class PublicAccessRightTests
    {
        [Fact]
        public void EveryRightSurvivesWriteAndRead()
        {
            // Looping over Enum.GetValues means any right added to the enum is tested too.
            foreach (PublicAccessRight right in Enum.GetValues(typeof(PublicAccessRight)))
            {
                AtomEntry entry = new AtomEntry("spreadsheets", "o/w/s");
                Spreadsheet.SetPublicAccessRightInAtomEntry(entry, right);
                // The service argument is null, so the right is decoded from the entry alone.
                Assert.Equal(right, new Spreadsheet(null, entry).PublicAccessRight);
            }
        }

        [Fact]
        public void UnlistedFlagMixIsPrivate()
        {
            AtomEntry entry = new AtomEntry("spreadsheets", "o/w/s");
            // Setting only the writable flag gives a mix that matches no listed right.
            entry.SetValue("public-access.writable", "1");
            Assert.Equal(PublicAccessRight.Private, new Spreadsheet(null, entry).PublicAccessRight);
        }
    }
}

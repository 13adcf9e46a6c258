// Stands in for the online spreadsheet service's grid side: the grid commands posted to cmd/json
// (answered as one JSON object wrapped in parentheses, with the renletec_session cookie) and the
// change events long-polled at eventd/<bookRevId>.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;

namespace RenleTecServer
{
    static class Grid
    {
        const int EventTimeoutMs = 30000;
        static readonly Regex CommandRx = new Regex("<(\\w+)((?:\\s+[\\w-]+=\"(?:[^\"]|\"\")*\")*)\\s*/>");
        static readonly Regex AttrRx = new Regex("([\\w-]+)=\"((?:[^\"]|\"\")*)\"");

        /// <summary>
        /// Runs each &lt;Name attr="value" .../&gt; element of the body in order, as the user whose
        /// API token is the session cookie; a request without a known cookie gets a new anonymous
        /// session, sent back as the cookie.
        /// </summary>
        public static Reply Commands(Req r)
        {
            Match cookie = Regex.Match(r.Cookie ?? "", "renletec_session=([^;,\\s]+)");
            Token token;
            string newSession = null;
            if (!cookie.Success || !Store.Tokens.TryGetValue(cookie.Groups[1].Value, out token))
            {
                token = Store.NewToken(null);
                newSession = token.Id;
            }
            List<object> responses = new List<object>();
            foreach (Match m in CommandRx.Matches(r.Text))
            {
                Dictionary<string, string> args = new Dictionary<string, string>();
                foreach (Match a in AttrRx.Matches(m.Groups[2].Value))
                    args[a.Groups[1].Value] = a.Groups[2].Value.Replace("\"\"", "\"");
                try
                {
                    responses.Add(Run(token, m.Groups[1].Value, args));
                }
                catch (ServiceError e)
                {
                    responses.Add(new Dictionary<string, object> { { "type", -1 }, { "reason", e.Message }, { "subCommands", new object[0] } });
                }
            }
            Reply reply = Reply.Text("(" + JsonConvert.SerializeObject(new Dictionary<string, object> { { "commandResponses", responses } }) + ")");
            reply.SetCookie = newSession;
            return reply;
        }

        static string Arg(Dictionary<string, string> args, string name)
        {
            string v;
            if (!args.TryGetValue(name, out v)) throw new ServiceError(399, "Missing " + name);
            return v;
        }

        static long Number(Dictionary<string, string> args, string name)
        {
            double d;
            if (!double.TryParse(Arg(args, name), System.Globalization.NumberStyles.Float, Store.Inv, out d))
                throw new ServiceError(399, "Not a number: " + name);
            return (long)d;
        }

        static Book BookOf(long bookRevId)
        {
            Book b;
            if (!Store.Revisions.TryGetValue(bookRevId, out b) || !Store.Books.Contains(b))
                throw new ServiceError(404, "No such book revision: " + bookRevId);
            return b;
        }

        static Sheet SheetOf(Book b, Dictionary<string, string> args)
        {
            long id = Number(args, "sheetId");
            Sheet s = b.Sheets.FirstOrDefault(x => x.Id == id);
            if (s == null) throw new ServiceError(404, "No such sheet: " + id);
            return s;
        }

        static Dictionary<string, object> Run(Token t, string name, Dictionary<string, string> args)
        {
            Book b = BookOf(Number(args, "bookRevId"));
            bool writes = name == "ChangeCell" || name.StartsWith("Ins") || name.StartsWith("Del");
            Store.Check(writes ? Store.CanWrite(t, b) : Store.CanRead(t, b));
            List<Dictionary<string, object>> subs = new List<Dictionary<string, object>>();
            List<(Sheet, int, int)> none = new List<(Sheet, int, int)>();
            Sheet s;
            switch (name)
            {
                case "CheckOutLayout":
                    subs.Add(SheetList(b));
                    foreach (Sheet sheet in b.Sheets)
                    {
                        subs.AddRange(sheet.ColWidths.Select(w => SizeSub(sheet, true, w.Key, w.Value)));
                        subs.AddRange(sheet.RowHeights.Select(h => SizeSub(sheet, false, h.Key, h.Value)));
                    }
                    break;
                case "CheckOutRangeContent":
                    s = SheetOf(b, args);
                    string[] range = Arg(args, "range").Split(':');
                    (int, int) p1 = Rest.Pos(range[0]), p2 = Rest.Pos(range[range.Length - 1]);
                    foreach (KeyValuePair<(int, int), Cell> kv in s.Cells.OrderBy(kv => kv.Key))
                    {
                        int row = kv.Key.Item1 - 1, col = kv.Key.Item2 - 1;
                        if (row < p1.Item1 || row > p2.Item1 || col < p1.Item2 || col > p2.Item2) continue;
                        subs.Add(Store.CellSub(s, kv.Key.Item1, kv.Key.Item2));
                        if (kv.Value.Style != 0) subs.Add(new Dictionary<string, object> {
                            { "type", 5 }, { "sheetId", s.Id }, { "startRow", row }, { "startCol", col }, { "endRow", row }, { "endCol", col },
                            { "mask", 1 | 2 | 64 }, { "style", kv.Value.Style } });
                    }
                    break;
                case "SheetDiff":
                    long after = Number(args, "after");
                    subs.AddRange(b.Log.Where(x => (long)x["seq"] > after));
                    subs.Add(new Dictionary<string, object> { { "type", 14 }, { "seq", b.Seq } });
                    break;
                case "ChangeCell":
                    s = SheetOf(b, args);
                    (int, int) pos = Rest.Pos(Arg(args, "pos"));
                    Store.SetCell(s, pos.Item1 + 1, pos.Item2 + 1, Arg(args, "s"));
                    subs = Store.Commit(b, subs, new List<(Sheet, int, int)> { (s, pos.Item1 + 1, pos.Item2 + 1) });
                    break;
                case "InsRow":
                case "DelRow":
                case "InsCol":
                case "DelCol":
                    s = SheetOf(b, args);
                    bool cols = name.EndsWith("Col");
                    int at = (int)Number(args, cols ? "col" : "row"), count = (int)Number(args, "count");
                    if (at < 0 || count < 1) throw new ServiceError(399, "Invalid position or count");
                    bool insert = name.StartsWith("Ins");
                    Store.Shift(s, cols, at + 1, insert ? count : -count);
                    // Rows or columns from..to-1 were inserted when from < to, to..from-1 deleted when from > to.
                    subs.Add(new Dictionary<string, object> {
                        { "type", cols ? 8 : 7 }, { "sheetId", s.Id }, { "from", insert ? at : at + count }, { "to", insert ? at + count : at } });
                    subs = Store.Commit(b, subs, none);
                    break;
                default:
                    throw new ServiceError(301, "Unknown command: " + name);
            }
            return new Dictionary<string, object> { { "type", 0 }, { "seq", b.Seq }, { "subCommands", subs } };
        }

        /// <summary>The sheet list (type 9) with each sheet's extent: its last used row and column, zero-based.</summary>
        public static Dictionary<string, object> SheetList(Book b)
        {
            return new Dictionary<string, object> { { "type", 9 }, { "sheets", b.Sheets.Select(s => new Dictionary<string, object> {
                { "id", s.Id }, { "name", s.Name }, { "extentRow", Math.Max(s.MaxRow - 1, 0) }, { "extentCol", Math.Max(s.MaxCol - 1, 0) } }).ToList() } };
        }

        /// <summary>A column width or row height (type 3) at a 1-based index, sent zero-based.</summary>
        public static Dictionary<string, object> SizeSub(Sheet s, bool col, int index, int size)
        {
            return new Dictionary<string, object> {
                { "type", 3 }, { "sheetId", s.Id }, { "isCol", col }, { "start", index - 1 }, { "end", index - 1 }, { "size", size } };
        }

        /// <summary>
        /// Change events for a book revision: held until a change after "after" (default: the
        /// latest sequence number when the request came) is recorded, or the time-out passes;
        /// the answer is the latest sequence number.
        /// </summary>
        public static Reply Events(Req r)
        {
            string id = r.Path.Length > 1 ? r.Path[1] : r.Query["bookRevId"];
            double rev;
            if (id == null || !double.TryParse(id, System.Globalization.NumberStyles.Float, Store.Inv, out rev))
                throw new ServiceError(404, "No book revision given");
            Book b = BookOf((long)rev);
            long after = r.Query["after"] != null ? long.Parse(r.Query["after"]) : b.Seq;
            DateTime end = DateTime.UtcNow.AddMilliseconds(EventTimeoutMs);
            TimeSpan left;
            while (b.Seq <= after && Store.Books.Contains(b) && (left = end - DateTime.UtcNow) > TimeSpan.Zero)
                Monitor.Wait(Store.Lock, left);
            return Reply.Text(b.Seq.ToString());
        }
    }
}

// Stands in for the online spreadsheet service's REST API: auth/ (tokens and auth keys) and
// rest/1/ (users, workspaces, spreadsheets, sheets, cells, shares and the spreadsheet actions),
// answering in Atom as the API client reads it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using NPOI.SS.Util;

namespace RenleTecServer
{
    static class Rest
    {
        static readonly List<Dictionary<string, object>> NoSubs = new List<Dictionary<string, object>>();

        public static Reply Handle(Req r)
        {
            if (string.IsNullOrEmpty(r.Query["app"])) throw new ServiceError(102, "Invalid app id");
            if (r.TokenHeader == null) r.Token = new Token();
            else if (!Store.Tokens.TryGetValue(r.TokenHeader, out r.Token)) throw new ServiceError(101, "Invalid API token");
            string[] p = r.Path;
            if (p.Length == 2 && p[0] == "auth") return Auth(r, p[1]);
            if (p.Length >= 3 && p[0] == "rest" && p[1] == "1")
            {
                string[] a = p.Skip(2).ToArray();
                switch (a[0])
                {
                    case "users":
                        User u = a.Length == 2 && a[1] == "_me" ? RequireUser(r) : a.Length == 3 ? Store.FindUser(a[1] + "/" + a[2]) : null;
                        if (u == null) break;
                        return Program.Atom(r, new Entry("users", Store.Esc(u.Org) + "/" + Store.Esc(u.Login), u.Login)
                            .Add("organisation", u.Org).Add("login", u.Login));
                    case "workspaces":
                        if (a.Length != 2 || a[1] != "_me") break;
                        User me = RequireUser(r);
                        return Program.Feed(r, "Workspaces", Store.Workspaces.Where(w => w.Members.Contains(me)).Select(w =>
                            new Entry("workspaces", Store.Esc(w.Org) + "/" + Store.Esc(w.Name), w.Name).Add("organisation", w.Org).Add("workspace", w.Name)));
                    case "spreadsheets": return Spreadsheets(r, a);
                    case "public-spreadsheets":
                        if (a.Length != 3) break;
                        Workspace ws = Store.FindWorkspace(a[1], a[2]);
                        return Program.Feed(r, ws.Name, Store.Books.Where(b => b.Owner == ws && b.Access[0]).Select(b => BookEntry(r, b)));
                    case "sheets": return Sheets(r, a);
                    case "cells": return Cells(r, a);
                    case "shares": return Shares(r, a);
                    case "action":
                        if (a.Length == 3 && a[1] == "spreadsheets") return Action(r, a[2]);
                        break;
                }
            }
            throw new ServiceError(404, "No such resource: /" + string.Join("/", p));
        }

        static Reply Auth(Req r, string what)
        {
            NameValueCollection form = HttpUtility.ParseQueryString(r.Text);
            switch (what)
            {
                case "get-token":
                    if (r.Method == "GET") return Reply.Text(Store.NewToken(null).Id);
                    if (form["auth"] != null)
                    {
                        User u = Store.Users.FirstOrDefault(x => x.AuthKey != null && x.AuthKey == form["auth"]);
                        if (u == null) throw new ServiceError(106, "Invalid auth key");
                        return Reply.Text(Store.NewToken(u).Id);
                    }
                    return Reply.Text(Store.NewToken(Login(form)).Id);
                case "get-auth-key":
                    User user = Login(form);
                    if (user.AuthKey == null) user.AuthKey = Guid.NewGuid().ToString("N");
                    return Reply.Text(user.AuthKey);
                case "revoke-token":
                    if (r.TokenHeader != null) Store.Tokens.Remove(r.TokenHeader);
                    return Reply.Text("OK");
            }
            throw new ServiceError(404, "No such resource: auth/" + what);
        }

        static User Login(NameValueCollection form)
        {
            User u = form["login"] == null ? null : Store.FindUser(form["login"]);
            if (u == null || u.Password != form["password"]) throw new ServiceError(105, "Invalid login or password");
            return u;
        }

        static User RequireUser(Req r)
        {
            if (r.Token.User == null) throw new ServiceError(103, "Not authenticated");
            return r.Token.User;
        }

        static Reply Spreadsheets(Req r, string[] a)
        {
            int next;
            if (a.Length == 4 || a.Length == 2 && a[1].StartsWith("_spreadsheet-id:"))
            {
                Book b = FindBook(a, 1, out next);
                Store.Check(Store.CanSee(r.Token, b));
                if (r.Method == "GET") return Program.Atom(r, BookEntry(r, b));
                Store.Check(Store.IsOwner(r.Token, b));
                if (r.Method == "DELETE")
                {
                    Store.Books.Remove(b);
                    Monitor.PulseAll(Store.Lock);
                    return Program.Atom(r, BookEntry(r, b));
                }
                if (r.Method != "PUT") throw new ServiceError(301, "Unsupported operation");
                Dictionary<string, string> v = Program.ReadEntry(r);
                string name, note;
                if (v.TryGetValue("spreadsheet-name", out name) && name != b.Name)
                {
                    CheckName(b.Owner, name);
                    b.Name = name;
                }
                if (v.TryGetValue("note", out note)) b.Note = note;
                ApplyAccess(b, v);
                Store.Touch(b);
                return Program.Atom(r, BookEntry(r, b));
            }
            Workspace ws = a.Length == 2 && a[1] == "_me" ? Store.FindWorkspace(RequireUser(r).Org, r.Token.User.Login)
                : a.Length == 3 ? Store.FindWorkspace(a[1], a[2]) : null;
            if (ws == null) throw new ServiceError(404, "No such workspace");
            if (r.Method == "GET")
            {
                bool active = r.Query["filter"] == "active";
                return Program.Feed(r, ws.Name, Store.Books.Where(b => b.Owner == ws && Store.CanSee(r.Token, b) && !(active && b.Archived))
                    .Select(b => BookEntry(r, b)));
            }
            if (r.Method != "POST") throw new ServiceError(301, "Unsupported operation");
            Store.Check(ws.Members.Contains(RequireUser(r)));
            Book book;
            if (r.ContentType.StartsWith("application/atom+xml"))
            {
                Dictionary<string, string> v = Program.ReadEntry(r);
                book = new Book { Owner = ws, Name = Get(v, "spreadsheet-name"), Note = Get(v, "note") };
                ApplyAccess(book, v);
                book.Sheets.Add(Store.NewSheet("Sheet1"));
            }
            else
            {
                if (r.Slug == null) throw new ServiceError(399, "Slug header missing");
                book = new Book { Owner = ws, Name = r.Slug };
                book.Sheets.AddRange(ReadFile(r.ContentType, r.Body));
            }
            CheckName(ws, book.Name);
            Store.AddBook(book);
            return Program.Atom(r, BookEntry(r, book), 201);
        }

        static string Get(Dictionary<string, string> v, string key)
        {
            string s;
            return v.TryGetValue(key, out s) ? s : "";
        }

        static void CheckName(Workspace ws, string name)
        {
            if (name == "" || name.Contains("/")) throw new ServiceError(311, "Invalid name: " + name);
            if (Store.Books.Any(b => b.Owner == ws && b.Name == name)) throw new ServiceError(312, "Name already in use: " + name);
        }

        static void ApplyAccess(Book b, Dictionary<string, string> v)
        {
            string[] keys = { "readable", "writable", "protected-read", "protected-write" };
            for (int i = 0; i < 4; i++)
            {
                string s;
                if (v.TryGetValue("public-access." + keys[i], out s)) b.Access[i] = s != "" && s != "0";
            }
        }

        static List<Sheet> ReadFile(string contentType, byte[] body)
        {
            if (!contentType.StartsWith("application/vnd.ms-excel"))
                throw new ServiceError(302, "Unsupported representation type: " + contentType);
            List<Sheet> sheets = Store.FromXls(body);
            if (sheets.Count == 0) throw new ServiceError(399, "The file has no sheet");
            return sheets;
        }

        /// <summary>A spreadsheet from path segments: _spreadsheet-id:N, or organisation/workspace/name.</summary>
        static Book FindBook(string[] a, int at, out int next)
        {
            Book b = null;
            if (a.Length > at && a[at].StartsWith("_spreadsheet-id:"))
            {
                next = at + 1;
                double id;
                if (double.TryParse(a[at].Substring(16), System.Globalization.NumberStyles.Float, Store.Inv, out id))
                    b = Store.Books.FirstOrDefault(x => x.Id == (long)id);
            }
            else
            {
                next = at + 3;
                if (a.Length >= next)
                {
                    Workspace ws = Store.FindWorkspace(a[at], a[at + 1]);
                    b = Store.Books.FirstOrDefault(x => x.Owner == ws && x.Name == a[at + 2]);
                }
            }
            if (b == null) throw new ServiceError(404, "No such spreadsheet");
            return b;
        }

        static string[] Segments(string path)
        {
            return path.Split('/').Select(Uri.UnescapeDataString).ToArray();
        }

        static Book BookParam(Req r, string name)
        {
            int next;
            return FindBook(Segments(r.Param(name)), 0, out next);
        }

        /// <summary>A "spreadsheet/sheet" parameter; the sheet is what follows the spreadsheet path.</summary>
        static Book SheetParam(Req r, string name, out Sheet sheet)
        {
            string[] s = Segments(r.Param(name));
            int next;
            Book b = FindBook(s, 0, out next);
            sheet = FindSheet(b, string.Join("/", s.Skip(next)));
            return b;
        }

        static Sheet FindSheet(Book b, string name)
        {
            Sheet s = b.Sheets.FirstOrDefault(x => x.Name == name);
            if (s == null) throw new ServiceError(404, "No such sheet: " + name);
            return s;
        }

        static Entry BookEntry(Req r, Book b)
        {
            return new Entry("spreadsheets", Store.PathOf(b), b.Name) { Updated = b.Modified }
                .Add("spreadsheet-id", b.Id).Add("spreadsheet-revision-id", b.RevId).Add("spreadsheet-name", b.Name)
                .Add("owner.organisation", b.Owner.Org).Add("owner.workspace", b.Owner.Name)
                .Add("public-access.readable", b.Access[0]).Add("public-access.writable", b.Access[1])
                .Add("public-access.protected-read", b.Access[2]).Add("public-access.protected-write", b.Access[3])
                .Add("user-access.readable", Store.CanRead(r.Token, b)).Add("user-access.writable", Store.CanWrite(r.Token, b))
                .Add("note", b.Note).Add("license", b.License).Add("timezone", b.Timezone)
                .Add("last-modified.time", Program.Time(b.Modified));
        }

        static Entry SheetEntry(Book b, Sheet s)
        {
            return new Entry("sheets", Store.PathOf(b) + "/" + Store.Esc(s.Name), s.Name)
                .Add("sheet-name", s.Name).Add("sheet-number", b.Sheets.IndexOf(s) + 1).Add("sheet-id", s.Id);
        }

        static void CheckSheetName(Book b, string name)
        {
            try { WorkbookUtil.ValidateSheetName(name); }
            catch (ArgumentException e) { throw new ServiceError(311, "Invalid sheet name: " + e.Message); }
            if (b.Sheets.Any(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new ServiceError(312, "Sheet name already in use: " + name);
        }

        static void MoveSheet(Book b, Sheet s, string number)
        {
            int pos;
            if (!int.TryParse(number, out pos) || pos < 1 || pos > b.Sheets.Count + (b.Sheets.Contains(s) ? 0 : 1)) pos = b.Sheets.Count + 1;
            b.Sheets.Remove(s);
            b.Sheets.Insert(Math.Min(pos - 1, b.Sheets.Count), s);
        }

        static Reply Sheets(Req r, string[] a)
        {
            int next;
            Book b = FindBook(a, 1, out next);
            if (r.Method == "GET") Store.Check(Store.CanRead(r.Token, b));
            else Store.Check(Store.CanWrite(r.Token, b));
            List<(Sheet, int, int)> none = new List<(Sheet, int, int)>();
            if (a.Length == next && r.Method == "GET") return Program.Feed(r, b.Name, b.Sheets.Select(s => SheetEntry(b, s)));
            if (a.Length == next && r.Method == "POST")
            {
                Dictionary<string, string> v = Program.ReadEntry(r);
                CheckSheetName(b, Get(v, "sheet-name"));
                Sheet s = Store.NewSheet(Get(v, "sheet-name"));
                MoveSheet(b, s, Get(v, "sheet-number"));
                Store.Commit(b, new List<Dictionary<string, object>> { Grid.SheetList(b) }, none);
                return Program.Atom(r, SheetEntry(b, s), 201);
            }
            if (a.Length != next + 1) throw new ServiceError(404, "No such resource");
            Sheet sheet = FindSheet(b, a[next]);
            Entry entry = SheetEntry(b, sheet);
            if (r.Method == "PUT")
            {
                Dictionary<string, string> v = Program.ReadEntry(r);
                string name = Get(v, "sheet-name");
                if (name != "" && name != sheet.Name)
                {
                    CheckSheetName(b, name);
                    sheet.Name = name;
                }
                if (Get(v, "sheet-number") != "" && Get(v, "sheet-number") != (b.Sheets.IndexOf(sheet) + 1).ToString())
                    MoveSheet(b, sheet, Get(v, "sheet-number"));
                entry = SheetEntry(b, sheet);
            }
            else if (r.Method == "DELETE")
            {
                if (b.Sheets.Count == 1) throw new ServiceError(301, "A spreadsheet keeps at least one sheet");
                b.Sheets.Remove(sheet);
            }
            else if (r.Method != "GET") throw new ServiceError(301, "Unsupported operation");
            if (r.Method != "GET") Store.Commit(b, new List<Dictionary<string, object>> { Grid.SheetList(b) }, none);
            return Program.Atom(r, entry);
        }

        /// <summary>"R2C3" or "C2" style cell position, as (row, col).</summary>
        public static (int, int) Pos(string s)
        {
            Match m = Regex.Match(s, "^[rR]([0-9]+)[cC]([0-9]+)$");
            if (m.Success) return (int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value));
            if (Regex.IsMatch(s, "^[a-zA-Z]+[0-9]+$"))
            {
                CellReference c = new CellReference(s);
                return (c.Row + 1, c.Col + 1);
            }
            throw new ServiceError(399, "Invalid cell position: " + s);
        }

        static Entry CellEntry(Book b, Sheet s, int row, int col)
        {
            Cell c;
            s.Cells.TryGetValue((row, col), out c);
            return new Entry("cells", Store.PathOf(b) + "/" + Store.Esc(s.Name) + "/R" + row + "C" + col, "R" + row + "C" + col)
                .Add("row", row).Add("col", col).Add("input", c == null ? "" : c.Input)
                .Add("value", c == null ? "" : c.Value).Add("formatted-value", c == null ? "" : c.Value);
        }

        static Reply Cells(Req r, string[] a)
        {
            int next;
            Book b = FindBook(a, 1, out next);
            if (a.Length != next + 1 && a.Length != next + 2) throw new ServiceError(404, "No such resource");
            Sheet s = FindSheet(b, a[next]);
            if (r.Method == "GET") Store.Check(Store.CanRead(r.Token, b));
            if (a.Length == next + 1 && r.Method == "GET")
            {
                string[] range = r.Param("range").Split(':');
                (int, int) p1 = Pos(range[0]), p2 = Pos(range[range.Length - 1]);
                return Program.Feed(r, s.Name, s.Cells.Keys.Where(k => k.Item1 >= Math.Min(p1.Item1, p2.Item1) && k.Item1 <= Math.Max(p1.Item1, p2.Item1)
                        && k.Item2 >= Math.Min(p1.Item2, p2.Item2) && k.Item2 <= Math.Max(p1.Item2, p2.Item2))
                    .OrderBy(k => k).Select(k => CellEntry(b, s, k.Item1, k.Item2)));
            }
            (int, int) pos = Pos(a[next + 1]);
            if (r.Method == "GET") return Program.Atom(r, CellEntry(b, s, pos.Item1, pos.Item2));
            if (r.Method != "PUT") throw new ServiceError(301, "Unsupported operation");
            Store.Check(Store.CanWrite(r.Token, b));
            Store.SetCell(s, pos.Item1, pos.Item2, Get(Program.ReadEntry(r), "input"));
            Store.Commit(b, NoSubs, new List<(Sheet, int, int)> { (s, pos.Item1, pos.Item2) });
            return Program.Atom(r, CellEntry(b, s, pos.Item1, pos.Item2));
        }

        static Entry ShareEntry(Book b, Share sh)
        {
            return new Entry("shares", Store.PathOf(b) + "/" + Store.Esc(sh.Workspace.Org) + "/" + Store.Esc(sh.Workspace.Name), sh.Workspace.Name)
                .Add("organisation", sh.Workspace.Org).Add("workspace", sh.Workspace.Name)
                .Add("readable", sh.Readable).Add("writable", sh.Writable);
        }

        static Reply Shares(Req r, string[] a)
        {
            int next;
            Book b = FindBook(a, 1, out next);
            Store.Check(Store.IsOwner(r.Token, b));
            if (a.Length == next && r.Method == "GET") return Program.Feed(r, b.Name, b.Shares.Select(sh => ShareEntry(b, sh)));
            if (a.Length == next && r.Method == "POST")
            {
                Dictionary<string, string> v = Program.ReadEntry(r);
                Workspace ws = Store.FindWorkspace(Get(v, "organisation"), Get(v, "workspace"));
                if (b.Shares.Any(x => x.Workspace == ws)) throw new ServiceError(312, "Already shared with " + ws.Org + "/" + ws.Name);
                Share added = new Share { Workspace = ws, Readable = Get(v, "readable") == "1", Writable = Get(v, "writable") == "1" };
                b.Shares.Add(added);
                return Program.Atom(r, ShareEntry(b, added), 201);
            }
            if (a.Length != next + 2) throw new ServiceError(404, "No such resource");
            Workspace w = Store.FindWorkspace(a[next], a[next + 1]);
            Share share = b.Shares.FirstOrDefault(x => x.Workspace == w);
            if (share == null) throw new ServiceError(404, "Not shared with " + w.Org + "/" + w.Name);
            if (r.Method == "PUT")
            {
                Dictionary<string, string> v = Program.ReadEntry(r);
                share.Readable = Get(v, "readable") == "1";
                share.Writable = Get(v, "writable") == "1";
            }
            else if (r.Method == "DELETE") b.Shares.Remove(share);
            else if (r.Method != "GET") throw new ServiceError(301, "Unsupported operation");
            return Program.Atom(r, ShareEntry(b, share));
        }

        static Reply Action(Req r, string name)
        {
            Book b;
            Sheet s;
            List<Dictionary<string, object>> subs = new List<Dictionary<string, object>>();
            List<(Sheet, int, int)> cells = new List<(Sheet, int, int)>();
            switch (name)
            {
                case "unlock-password":
                    b = BookParam(r, "spreadsheet");
                    if (b.Password == null || b.Password != HttpUtility.ParseQueryString(r.Text)["password"]) throw new ServiceError(104, "Wrong password");
                    r.Token.Unlocked.Add(b.Id);
                    return Reply.Text("OK");
                case "set-column-width":
                case "set-row-height":
                    b = SheetParam(r, "sheet", out s);
                    Store.Check(Store.CanWrite(r.Token, b));
                    bool col = name == "set-column-width";
                    int index = int.Parse(r.Param(col ? "col" : "row")), size = int.Parse(r.Param("size"));
                    (col ? s.ColWidths : s.RowHeights)[index] = size;
                    subs.Add(Grid.SizeSub(s, col, index, size));
                    break;
                case "export":
                    b = BookParam(r, "spreadsheet");
                    Store.Check(Store.CanRead(r.Token, b));
                    if (r.Param("content-type") != "application/vnd.ms-excel")
                        throw new ServiceError(302, "Unsupported representation type: " + r.Param("content-type"));
                    return new Reply { Body = Store.ToXls(b), ContentType = "application/vnd.ms-excel" };
                case "update-region-csv":
                    string[] region = Segments(r.Param("region"));
                    int next;
                    b = FindBook(region, 0, out next);
                    if (region.Length < next + 2) throw new ServiceError(399, "Invalid region");
                    s = FindSheet(b, string.Join("/", region.Skip(next).Take(region.Length - next - 1)));
                    Store.Check(Store.CanWrite(r.Token, b));
                    (int, int) at = Pos(region[region.Length - 1].Split(':')[0]);
                    List<List<string>> rows = Csv(r.Text);
                    for (int i = 0; i < rows.Count; i++)
                        for (int j = 0; j < rows[i].Count; j++)
                        {
                            Store.SetCell(s, at.Item1 + i, at.Item2 + j, rows[i][j]);
                            cells.Add((s, at.Item1 + i, at.Item2 + j));
                        }
                    break;
                case "mark-revision":
                    b = BookParam(r, "spreadsheet");
                    Store.Check(Store.CanWrite(r.Token, b));
                    Store.Touch(b);
                    return Reply.Text(b.RevId.ToString());
                case "replace-sheet-with-file":
                    b = SheetParam(r, "sheet", out s);
                    Store.Check(Store.CanWrite(r.Token, b));
                    List<Sheet> file = ReadFile(r.Param("content-type"), r.Body);
                    int num = int.Parse(r.Param("sheet-num"));
                    if (num < 1 || num > file.Count) throw new ServiceError(399, "The file has no sheet " + num);
                    Replace(s, file[num - 1], subs, cells);
                    break;
                case "replace-spreadsheet-with-file":
                    b = BookParam(r, "spreadsheet");
                    Store.Check(Store.CanWrite(r.Token, b));
                    List<Sheet> sheets = new List<Sheet>();
                    foreach (Sheet f in ReadFile(r.Param("content-type"), r.Body))
                    {
                        Sheet old = b.Sheets.FirstOrDefault(x => x.Name == f.Name);
                        if (old != null) Replace(old, f, subs, cells);
                        else cells.AddRange(f.Cells.Keys.Select(k => (f, k.Item1, k.Item2)));
                        sheets.Add(old ?? f);
                    }
                    b.Sheets = sheets;
                    subs.Insert(0, Grid.SheetList(b));
                    break;
                default:
                    throw new ServiceError(404, "No such action: " + name);
            }
            Store.Commit(b, subs, cells);
            return Reply.Text("OK");
        }

        /// <summary>Gives a sheet a file sheet's content, the old content cleared (clear type 7).</summary>
        static void Replace(Sheet s, Sheet f, List<Dictionary<string, object>> subs, List<(Sheet, int, int)> cells)
        {
            if (s.Cells.Count > 0) subs.Add(new Dictionary<string, object> {
                { "type", 6 }, { "sheetId", s.Id }, { "startRow", 0 }, { "startCol", 0 },
                { "endRow", s.MaxRow - 1 }, { "endCol", s.MaxCol - 1 }, { "clearType", 7 } });
            s.Cells = f.Cells;
            s.ColWidths = f.ColWidths;
            s.RowHeights = f.RowHeights;
            cells.AddRange(s.Cells.Keys.Select(k => (s, k.Item1, k.Item2)));
        }

        static List<List<string>> Csv(string text)
        {
            List<List<string>> rows = new List<List<string>>();
            List<string> row = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (quoted)
                {
                    if (ch != '"') field.Append(ch);
                    else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else quoted = false;
                }
                else if (ch == '"') quoted = true;
                else if (ch == ',') { row.Add(field.ToString()); field.Clear(); }
                else if (ch == '\n' || ch == '\r')
                {
                    if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    row.Add(field.ToString());
                    field.Clear();
                    rows.Add(row);
                    row = new List<string>();
                }
                else field.Append(ch);
            }
            if (field.Length > 0 || row.Count > 0) { row.Add(field.ToString()); rows.Add(row); }
            return rows;
        }
    }
}

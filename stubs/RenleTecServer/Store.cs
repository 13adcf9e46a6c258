// Stands in for the online spreadsheet service: its state (users, workspaces, spreadsheets,
// tokens, the grid change log), kept in memory and started from seed.json, with the
// permission rules and .xls files in and out through NPOI.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace RenleTecServer
{
    /// <summary>A failure answered as "NNN message", NNN one of the client's error codes.</summary>
    class ServiceError : Exception
    {
        public int Code;
        public ServiceError(int code, string message) : base(message) { Code = code; }
    }

    class User { public string Org, Login, Password, AuthKey; }

    class Token { public string Id; public User User; public HashSet<long> Unlocked = new HashSet<long>(); }

    class Workspace
    {
        public string Org, Name;
        public List<User> Members = new List<User>();
    }

    class Share { public Workspace Workspace; public bool Readable, Writable; }

    class Cell
    {
        public string Input, Value;
        public int VType;   // value type: 10 number, 20 boolean, 40 error, 50 text
        public int Style;   // bits as the grid sends them: 1 bold, 2 underline, 64 italic
    }

    class Sheet
    {
        public long Id;
        public string Name;
        public Dictionary<(int, int), Cell> Cells = new Dictionary<(int, int), Cell>();   // (row, col), 1-based
        public Dictionary<int, int> ColWidths = new Dictionary<int, int>(), RowHeights = new Dictionary<int, int>();

        public int MaxRow { get { return Cells.Count == 0 ? 0 : Cells.Keys.Max(k => k.Item1); } }
        public int MaxCol { get { return Cells.Count == 0 ? 0 : Cells.Keys.Max(k => k.Item2); } }
    }

    class Book
    {
        public long Id, RevId, Seq;
        public string Name, Note = "", License = "All rights reserved", Timezone = "UTC", Password;
        public Workspace Owner;
        public bool[] Access = new bool[4];   // readable, writable, protected-read, protected-write
        public bool Archived;
        public DateTime Modified = DateTime.UtcNow;
        public List<Sheet> Sheets = new List<Sheet>();
        public List<Share> Shares = new List<Share>();
        public List<Dictionary<string, object>> Log = new List<Dictionary<string, object>>();
    }

    /// <summary>
    /// Tells NPOI's evaluator to record no cell dependencies: each evaluation uses a fresh
    /// evaluator, and recording them fails under mono (negative object hash codes).
    /// </summary>
    class AllCellsFinal : NPOI.SS.Formula.IStabilityClassifier
    {
        public override bool IsCellFinal(int sheetIndex, int rowIndex, int columnIndex) { return true; }
    }

    static class Store
    {
        public static readonly object Lock = new object();
        public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        public static List<User> Users = new List<User>();
        public static List<Workspace> Workspaces = new List<Workspace>();
        public static List<Book> Books = new List<Book>();
        public static Dictionary<string, Token> Tokens = new Dictionary<string, Token>();
        public static Dictionary<long, Book> Revisions = new Dictionary<long, Book>();
        public static string[] Version;
        static long nextBookId = 1, nextSheetId = 1, nextRevId = 1000;

        public static void Load(string seedPath)
        {
            JObject seed = JObject.Parse(File.ReadAllText(seedPath));
            Version = seed["version"].Select(v => (string)v).ToArray();
            foreach (JObject u in seed["users"])
            {
                User user = new User { Org = (string)u["organisation"], Login = (string)u["login"], Password = (string)u["password"] };
                Users.Add(user);
                Workspace personal = new Workspace { Org = user.Org, Name = user.Login };
                personal.Members.Add(user);
                Workspaces.Add(personal);
            }
            foreach (JObject w in seed["workspaces"])
            {
                Workspace ws = new Workspace { Org = (string)w["organisation"], Name = (string)w["workspace"] };
                ws.Members.AddRange(w["members"].Select(m => FindUser((string)m)));
                Workspaces.Add(ws);
            }
            foreach (JObject s in seed["spreadsheets"])
            {
                string[] owner = ((string)s["owner"]).Split('/');
                Book b = new Book { Id = (long)s["id"], Name = (string)s["name"], Owner = FindWorkspace(owner[0], owner[1]) };
                b.Note = (string)s["note"] ?? "";
                b.Password = (string)s["password"];
                b.Archived = (bool?)s["archived"] ?? false;
                string access = (string)s["access"] ?? "0000";
                for (int i = 0; i < 4; i++) b.Access[i] = access[i] == '1';
                foreach (JObject sh in (JArray)s["shares"] ?? new JArray())
                {
                    string[] ws = ((string)sh["workspace"]).Split('/');
                    b.Shares.Add(new Share { Workspace = FindWorkspace(ws[0], ws[1]), Readable = true, Writable = (bool)sh["writable"] });
                }
                foreach (JObject sh in s["sheets"])
                {
                    Sheet sheet = NewSheet((string)sh["name"]);
                    foreach (JProperty c in ((JObject)sh["cells"] ?? new JObject()).Properties())
                    {
                        CellRangeAddress a = CellRangeAddress.ValueOf(c.Name);
                        sheet.Cells[(a.FirstRow + 1, a.FirstColumn + 1)] = NewCell((string)c.Value);
                    }
                    foreach (JToken bold in (JArray)sh["bold"] ?? new JArray())
                    {
                        CellRangeAddress a = CellRangeAddress.ValueOf((string)bold);
                        sheet.Cells[(a.FirstRow + 1, a.FirstColumn + 1)].Style = 1;
                    }
                    foreach (JProperty w in ((JObject)sh["colWidths"] ?? new JObject()).Properties())
                        sheet.ColWidths[int.Parse(w.Name)] = (int)w.Value;
                    b.Sheets.Add(sheet);
                }
                nextBookId = Math.Max(nextBookId, b.Id + 1);
                AddBook(b);
            }
        }

        public static void AddBook(Book b)
        {
            if (b.Id == 0) b.Id = nextBookId++;
            Books.Add(b);
            Touch(b);
        }

        public static Sheet NewSheet(string name)
        {
            return new Sheet { Id = nextSheetId++, Name = name };
        }

        /// <summary>"org/login", "login@org", or a bare login of the "user" organisation.</summary>
        public static User FindUser(string spec)
        {
            string org = "user", login = spec;
            if (spec.Contains("/")) { org = spec.Substring(0, spec.IndexOf('/')); login = spec.Substring(spec.IndexOf('/') + 1); }
            else if (spec.Contains("@")) { login = spec.Substring(0, spec.IndexOf('@')); org = spec.Substring(spec.IndexOf('@') + 1); }
            return Users.FirstOrDefault(u => u.Org == org && u.Login == login);
        }

        public static Workspace FindWorkspace(string org, string name)
        {
            Workspace ws = Workspaces.FirstOrDefault(w => w.Org == org && w.Name == name);
            if (ws == null) throw new ServiceError(404, "No such workspace: " + org + "/" + name);
            return ws;
        }

        public static Token NewToken(User user)
        {
            Token t = new Token { Id = Guid.NewGuid().ToString("N"), User = user };
            Tokens[t.Id] = t;
            return t;
        }

        public static string Esc(string s) { return Uri.EscapeDataString(s); }

        public static string PathOf(Book b) { return Esc(b.Owner.Org) + "/" + Esc(b.Owner.Name) + "/" + Esc(b.Name); }

        static bool Member(Token t, Workspace w) { return t.User != null && w.Members.Contains(t.User); }

        public static bool IsOwner(Token t, Book b) { return Member(t, b.Owner); }

        static bool Shared(Token t, Book b, bool write)
        {
            return b.Shares.Any(s => Member(t, s.Workspace) && (write ? s.Writable : s.Readable));
        }

        /// <summary>Seeing a spreadsheet's entry; a protected one shows so that it can be unlocked.</summary>
        public static bool CanSee(Token t, Book b) { return IsOwner(t, b) || Shared(t, b, false) || b.Access[0]; }

        public static bool CanRead(Token t, Book b)
        {
            return IsOwner(t, b) || Shared(t, b, false) || b.Access[0] && (!b.Access[2] || t.Unlocked.Contains(b.Id));
        }

        public static bool CanWrite(Token t, Book b)
        {
            return IsOwner(t, b) || Shared(t, b, true) || b.Access[1] && (!b.Access[3] || t.Unlocked.Contains(b.Id));
        }

        public static void Check(bool allowed)
        {
            if (!allowed) throw new ServiceError(104, "Permission denied");
        }

        /// <summary>A new revision id for the spreadsheet; its earlier ids still lead to it.</summary>
        public static void Touch(Book b, List<(Sheet, int, int)> changed = null)
        {
            b.RevId = nextRevId++;
            Revisions[b.RevId] = b;
            b.Modified = DateTime.UtcNow;
            Recalc(b, changed);
        }

        /// <summary>
        /// Records a change: a new revision, formulas worked out again, and each sub-command logged
        /// with the next sequence number, then the changed cells (and every formula cell whose
        /// value moved) as cell sub-commands. Wakes the waiting change-event requests.
        /// </summary>
        public static List<Dictionary<string, object>> Commit(Book b, List<Dictionary<string, object>> subs, List<(Sheet, int, int)> cells)
        {
            Touch(b, cells);
            List<Dictionary<string, object>> recorded = new List<Dictionary<string, object>>(subs);
            recorded.AddRange(cells.Select(c => CellSub(c.Item1, c.Item2, c.Item3)));
            foreach (Dictionary<string, object> sub in recorded)
            {
                sub["seq"] = ++b.Seq;
                b.Log.Add(sub);
            }
            Monitor.PulseAll(Lock);
            return recorded;
        }

        public static Cell NewCell(string input)
        {
            Cell c = new Cell { Input = input };
            double d;
            if (input.StartsWith("'")) { c.Value = input.Substring(1); c.VType = 50; }
            else if (input.StartsWith("=") && input.Length > 1) { c.Value = ""; c.VType = 50; }
            else if (double.TryParse(input, NumberStyles.Float, Inv, out d)) { c.Value = d.ToString("G15", Inv); c.VType = 10; }
            else if (input.ToUpperInvariant() == "TRUE" || input.ToUpperInvariant() == "FALSE") { c.Value = input.ToUpperInvariant(); c.VType = 20; }
            else { c.Value = input; c.VType = 50; }
            return c;
        }

        static bool IsFormula(Cell c) { return c.Input.StartsWith("=") && c.Input.Length > 1; }

        /// <summary>An empty input clears the cell; the style stays with a cell that is rewritten.</summary>
        public static void SetCell(Sheet s, int row, int col, string input)
        {
            Cell old;
            s.Cells.TryGetValue((row, col), out old);
            if (string.IsNullOrEmpty(input)) { s.Cells.Remove((row, col)); return; }
            Cell c = NewCell(input);
            c.Style = old == null ? 0 : old.Style;
            s.Cells[(row, col)] = c;
        }

        /// <summary>The grid's cell sub-command (type 2), rows and columns zero-based.</summary>
        public static Dictionary<string, object> CellSub(Sheet s, int row, int col)
        {
            Cell c;
            s.Cells.TryGetValue((row, col), out c);
            return new Dictionary<string, object> {
                { "type", 2 }, { "sheetId", s.Id }, { "row", row - 1 }, { "col", col - 1 },
                { "text", c == null ? "" : c.Input }, { "rtext", c == null ? "" : c.Value }, { "vtype", c == null ? 0 : c.VType } };
        }

        /// <summary>
        /// Inserts (count &gt; 0) or deletes (count &lt; 0) rows or columns at a 1-based index,
        /// moving the cells and sizes behind it.
        /// </summary>
        public static void Shift(Sheet s, bool cols, int at, int count)
        {
            Func<(int, int), int> pick = k => cols ? k.Item2 : k.Item1;
            Dictionary<(int, int), Cell> cells = new Dictionary<(int, int), Cell>();
            foreach (KeyValuePair<(int, int), Cell> kv in s.Cells)
            {
                int i = pick(kv.Key);
                if (count < 0 && i >= at && i < at - count) continue;
                int n = i >= at ? i + count : i;
                cells[cols ? (kv.Key.Item1, n) : (n, kv.Key.Item2)] = kv.Value;
            }
            s.Cells = cells;
            Dictionary<int, int> sizes = cols ? s.ColWidths : s.RowHeights, moved = new Dictionary<int, int>();
            foreach (KeyValuePair<int, int> kv in sizes)
                if (!(count < 0 && kv.Key >= at && kv.Key < at - count)) moved[kv.Key >= at ? kv.Key + count : kv.Key] = kv.Value;
            if (cols) s.ColWidths = moved; else s.RowHeights = moved;
        }

        /// <summary>Works out every formula through NPOI's evaluator; moved values are added to changed.</summary>
        static void Recalc(Book b, List<(Sheet, int, int)> changed)
        {
            if (!b.Sheets.Any(s => s.Cells.Values.Any(IsFormula))) return;
            HSSFWorkbook wb = ToWorkbook(b);
            IFormulaEvaluator ev = new HSSFFormulaEvaluator(wb, new AllCellsFinal());
            for (int i = 0; i < b.Sheets.Count; i++)
            {
                foreach (KeyValuePair<(int, int), Cell> kv in b.Sheets[i].Cells.Where(kv => IsFormula(kv.Value)))
                {
                    Cell c = kv.Value;
                    string before = c.Value;
                    try
                    {
                        CellValue v = ev.Evaluate(wb.GetSheetAt(i).GetRow(kv.Key.Item1 - 1).GetCell(kv.Key.Item2 - 1));
                        switch (v.CellType)
                        {
                            case CellType.Numeric: c.Value = v.NumberValue.ToString("G15", Inv); c.VType = 10; break;
                            case CellType.Boolean: c.Value = v.BooleanValue ? "TRUE" : "FALSE"; c.VType = 20; break;
                            case CellType.String: c.Value = v.StringValue; c.VType = 50; break;
                            default: c.Value = FormulaError.ForInt(v.ErrorValue).String; c.VType = 40; break;
                        }
                    }
                    catch (Exception)
                    {
                        c.Value = "#VALUE!";
                        c.VType = 40;
                    }
                    (Sheet, int, int) at = (b.Sheets[i], kv.Key.Item1, kv.Key.Item2);
                    if (changed != null && before != c.Value && !changed.Contains(at)) changed.Add(at);
                }
            }
        }

        public static HSSFWorkbook ToWorkbook(Book b)
        {
            HSSFWorkbook wb = new HSSFWorkbook();
            Dictionary<int, ICellStyle> styles = new Dictionary<int, ICellStyle>();
            foreach (Sheet s in b.Sheets)
            {
                ISheet x = wb.CreateSheet(s.Name);
                foreach (KeyValuePair<(int, int), Cell> kv in s.Cells.OrderBy(kv => kv.Key))
                {
                    IRow row = x.GetRow(kv.Key.Item1 - 1) ?? x.CreateRow(kv.Key.Item1 - 1);
                    ICell cell = row.CreateCell(kv.Key.Item2 - 1);
                    Cell c = kv.Value;
                    if (IsFormula(c))
                    {
                        try { cell.SetCellFormula(c.Input.Substring(1)); }
                        catch (Exception) { cell.SetCellErrorValue(FormulaError.NAME.Code); }
                    }
                    else if (c.VType == 10) cell.SetCellValue(double.Parse(c.Value, Inv));
                    else if (c.VType == 20) cell.SetCellValue(c.Value == "TRUE");
                    else cell.SetCellValue(c.Value);
                    if (c.Style != 0)
                    {
                        if (!styles.ContainsKey(c.Style))
                        {
                            IFont font = wb.CreateFont();
                            font.IsBold = (c.Style & 1) != 0;
                            font.Underline = (c.Style & 2) != 0 ? FontUnderlineType.Single : FontUnderlineType.None;
                            font.IsItalic = (c.Style & 64) != 0;
                            styles[c.Style] = wb.CreateCellStyle();
                            styles[c.Style].SetFont(font);
                        }
                        cell.CellStyle = styles[c.Style];
                    }
                }
                foreach (KeyValuePair<int, int> w in s.ColWidths) x.SetColumnWidth(w.Key - 1, Math.Min(w.Value, 255) * 256);
                foreach (KeyValuePair<int, int> h in s.RowHeights)
                    (x.GetRow(h.Key - 1) ?? x.CreateRow(h.Key - 1)).HeightInPoints = h.Value;
            }
            return wb;
        }

        public static byte[] ToXls(Book b)
        {
            MemoryStream m = new MemoryStream();
            ToWorkbook(b).Write(m);
            return m.ToArray();
        }

        /// <summary>Reads an .xls file into new sheets: inputs, bold/underline/italic, sizes.</summary>
        public static List<Sheet> FromXls(byte[] data)
        {
            HSSFWorkbook wb;
            try { wb = new HSSFWorkbook(new MemoryStream(data)); }
            catch (Exception e) { throw new ServiceError(399, "Not an .xls file: " + e.Message); }
            List<Sheet> sheets = new List<Sheet>();
            for (int i = 0; i < wb.NumberOfSheets; i++)
            {
                ISheet x = wb.GetSheetAt(i);
                Sheet s = NewSheet(x.SheetName);
                int maxCol = 0;
                for (int r = x.FirstRowNum; r <= x.LastRowNum; r++)
                {
                    IRow row = x.GetRow(r);
                    if (row == null) continue;
                    if (row.Height != x.DefaultRowHeight) s.RowHeights[r + 1] = (int)row.HeightInPoints;
                    foreach (ICell cell in row)
                    {
                        string input = InputOf(cell);
                        if (input == "") continue;
                        Cell c = NewCell(input);
                        IFont f = cell.CellStyle.GetFont(wb);
                        c.Style = (f.IsBold ? 1 : 0) | (f.Underline != FontUnderlineType.None ? 2 : 0) | (f.IsItalic ? 64 : 0);
                        s.Cells[(r + 1, cell.ColumnIndex + 1)] = c;
                        maxCol = Math.Max(maxCol, cell.ColumnIndex + 1);
                    }
                }
                for (int col = 0; col < maxCol; col++)
                    if (x.GetColumnWidth(col) != x.DefaultColumnWidth * 256) s.ColWidths[col + 1] = x.GetColumnWidth(col) / 256;
                sheets.Add(s);
            }
            return sheets;
        }

        static string InputOf(ICell cell)
        {
            switch (cell.CellType)
            {
                case CellType.Numeric: return cell.NumericCellValue.ToString("G15", Inv);
                case CellType.Boolean: return cell.BooleanCellValue ? "TRUE" : "FALSE";
                case CellType.Formula: return "=" + cell.CellFormula;
                case CellType.String:
                    string s = cell.StringCellValue;
                    // Text that would read as a number, formula or quote keeps its quote.
                    return s != "" && NewCell(s).VType != 50 || s.StartsWith("=") || s.StartsWith("'") ? "'" + s : s;
                default: return "";
            }
        }
    }
}

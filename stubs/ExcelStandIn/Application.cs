// Stands in for Microsoft Excel's object model (Microsoft.Office.Interop.Excel): the application,
// its workbooks and worksheets, as far as the add-in calls them. Each workbook is an NPOI HSSF
// workbook held in memory, so Open and SaveAs read and write real .xls files. Calls may come from
// any thread; one lock keeps them apart, as Excel's single thread does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Office.Core;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Microsoft.Office.Interop.Excel
{
    public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);
    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);
    public delegate void AppEvents_SheetActivateEventHandler(object Sh);
    public delegate void WorkbookEvents_BeforeSaveEventHandler(bool SaveAsUI, ref bool Cancel);
    public delegate void DocEvents_ChangeEventHandler(Range Target);
    public delegate void DocEvents_SelectionChangeEventHandler(Range Target);

    public interface _Application
    {
        object Selection { get; }
    }

    public interface _Workbook
    {
        string Name { get; }
        Application Application { get; }
    }

    public interface _Worksheet
    {
        string Name { get; set; }
    }

    /// <summary>
    /// This enum has no xlSheetVeryHidden (2), so Visible reports a very hidden sheet as
    /// xlSheetHidden; Excel tells the two apart.
    /// </summary>
    public enum XlSheetVisibility { xlSheetVisible = -1, xlSheetHidden = 0 }
    public enum XlSaveAsAccessMode { xlNoChange = 1, xlShared = 2 }
    public enum XlInsertShiftDirection { xlShiftDown = -4121, xlShiftToRight = -4161 }
    public enum XlDeleteShiftDirection { xlShiftUp = -4162, xlShiftToLeft = -4159 }
    public enum XlPasteType { xlPasteValues = -4163 }
    public enum XlPasteSpecialOperation { xlPasteSpecialOperationNone = -4142 }

    /// <summary>
    /// The application: created by the host, which then runs its window with Run.
    /// </summary>
    public class Application : _Application
    {
        /// <summary>Held by every call that reads or changes a workbook.</summary>
        internal static readonly object Sync = new object();
        /// <summary>Counts changes to workbooks, so the window knows to redraw.</summary>
        internal static int Changes;
        internal static void Touch()
        {
            Interlocked.Increment(ref Changes);
        }

        internal readonly List<Workbook> books = new List<Workbook>();
        internal Workbook active;
        internal Range clipboard;
        private ExcelWindow window;
        private int bookCount;
        internal long activations;

        /// <summary>Starts, as Excel does, with the main menu bar and an empty Book1.</summary>
        public Application()
        {
            Workbooks = new Workbooks(this);
            CommandBars = new CommandBars();
            CommandBarPopup file = (CommandBarPopup)CommandBars.Add("Worksheet Menu Bar", MsoBarPosition.msoBarTop, true).Controls.Add(MsoControlType.msoControlPopup);
            file.Caption = "&File";
            AddCommand(file, "&New", delegate { Workbooks.Add(); });
            AddCommand(file, "&Open...", delegate { if (window != null) window.OpenFile(); });
            AddCommand(file, "&Save", delegate { if (window != null) window.SaveActive(false); });
            AddCommand(file, "Save &As...", delegate { if (window != null) window.SaveActive(true); });
            AddCommand(file, "&Close", delegate { if (active != null) active.Close(); });
            AddCommand(file, "E&xit", Quit);
            // Excel started through COM automation has no workbook open; this one always begins
            // with Book1.
            active = NewBook(3);
        }

        private static void AddCommand(CommandBarPopup menu, string caption, Action action)
        {
            CommandBarButton button = (CommandBarButton)menu.Controls.Add(MsoControlType.msoControlButton);
            button.Caption = caption;
            button.Click += delegate (CommandBarButton ctrl, ref bool cancel) { action(); };
        }

        public Workbooks Workbooks { get; private set; }

        public CommandBars CommandBars { get; private set; }

        public Workbook ActiveWorkbook
        {
            get { return active; }
        }

        public object ActiveSheet
        {
            get { Workbook book = active; return book == null ? null : book.active; }
        }

        /// <summary>The selected cells of the active sheet.</summary>
        public object Selection
        {
            get { Workbook book = active; Worksheet sheet = book == null ? null : book.active; return sheet == null ? null : sheet.Selection; }
        }

        /// <summary>The cells common to all the ranges given, or null when they share none.</summary>
        public Range Intersect(Range Arg1, Range Arg2, object Arg3 = null, object Arg4 = null, object Arg5 = null, object Arg6 = null,
            object Arg7 = null, object Arg8 = null, object Arg9 = null, object Arg10 = null, object Arg11 = null, object Arg12 = null,
            object Arg13 = null, object Arg14 = null, object Arg15 = null, object Arg16 = null, object Arg17 = null, object Arg18 = null,
            object Arg19 = null, object Arg20 = null, object Arg21 = null, object Arg22 = null, object Arg23 = null, object Arg24 = null,
            object Arg25 = null, object Arg26 = null, object Arg27 = null, object Arg28 = null, object Arg29 = null, object Arg30 = null)
        {
            Range result = Arg1;
            foreach (object arg in new object[] { Arg2, Arg3, Arg4, Arg5, Arg6, Arg7, Arg8, Arg9, Arg10, Arg11, Arg12, Arg13, Arg14, Arg15, Arg16,
                Arg17, Arg18, Arg19, Arg20, Arg21, Arg22, Arg23, Arg24, Arg25, Arg26, Arg27, Arg28, Arg29, Arg30 })
            {
                Range other = arg as Range;
                if (other == null)
                    continue;
                // Ranges on different sheets give null here, whereas Excel's Intersect raises an
                // error.
                if (result == null || result.ws != other.ws)
                    return null;
                int r1 = Math.Max(result.R1, other.R1), c1 = Math.Max(result.C1, other.C1);
                int r2 = Math.Min(result.R2, other.R2), c2 = Math.Min(result.C2, other.C2);
                if (r1 > r2 || c1 > c2)
                    return null;
                result = new Range(result.ws, r1, c1, r2, c2);
            }
            return result;
        }

        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        public event AppEvents_SheetActivateEventHandler SheetActivate;

        /// <summary>
        /// Shows the window (menu bar and toolbars, the active workbook's sheets) and returns when
        /// the user exits or Quit is called.
        /// </summary>
        public void Run()
        {
            // Excel's Application.Run calls a macro by name; this Run takes no arguments and
            // instead shows the window and blocks until it closes.
            window = new ExcelWindow(this);
            System.Windows.Forms.Application.Run(window);
            window = null;
        }

        /// <summary>Closes every workbook (each may cancel in WorkbookBeforeClose) and then the window.</summary>
        public void Quit()
        {
            // No workbook is saved and nothing is asked here, whereas Excel prompts about unsaved
            // changes before quitting.
            foreach (Workbook book in Books())
            {
                book.Close();
                if (book.open)
                    return;
            }
            if (window != null)
                window.Shut();
        }

        internal Workbook[] Books()
        {
            lock (Sync) return books.ToArray();
        }

        internal Workbook NewBook(int sheets)
        {
            lock (Sync)
            {
                HSSFWorkbook book = new HSSFWorkbook();
                for (int i = 1; i <= sheets; i++)
                    book.CreateSheet("Sheet" + i);
                Workbook workbook = new Workbook(this, book, "Book" + (++bookCount), null);
                books.Add(workbook);
                Touch();
                return workbook;
            }
        }

        internal void RaiseWorkbookOpen(Workbook book)
        {
            AppEvents_WorkbookOpenEventHandler handler = WorkbookOpen;
            if (handler != null)
                handler(book);
        }

        internal bool RaiseWorkbookBeforeClose(Workbook book)
        {
            AppEvents_WorkbookBeforeCloseEventHandler handler = WorkbookBeforeClose;
            bool cancel = false;
            if (handler != null)
                handler(book, ref cancel);
            return cancel;
        }

        internal void RaiseWorkbookActivate(Workbook book)
        {
            AppEvents_WorkbookActivateEventHandler handler = WorkbookActivate;
            if (handler != null)
                handler(book);
        }

        internal void RaiseSheetActivate(Worksheet sheet)
        {
            AppEvents_SheetActivateEventHandler handler = SheetActivate;
            if (handler != null)
                handler(sheet);
        }
    }

    public class Workbooks : IEnumerable
    {
        private readonly Application app;

        internal Workbooks(Application app)
        {
            this.app = app;
        }

        /// <summary>A new workbook, made active: one sheet from a template argument, else three.</summary>
        public Workbook Add(object Template = null)
        {
            // Any Template value gives one empty sheet here, whereas Excel bases the new workbook
            // on the file or sheet type the template names.
            Workbook book = app.NewBook(Xl.Absent(Template) ? 3 : 1);
            book.Activate();
            return book;
        }

        /// <summary>Reads an .xls file into a new workbook (or returns the one already open from it), raises WorkbookOpen and makes it active.</summary>
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null, object Password = null,
            object WriteResPassword = null, object IgnoreReadOnlyRecommended = null, object Origin = null, object Delimiter = null,
            object Editable = null, object Notify = null, object Converter = null, object AddToMru = null, object Local = null, object CorruptLoad = null)
        {
            // Every argument but Filename is ignored and only .xls is read, whereas Excel honours
            // ReadOnly, Password and the rest and also opens other formats.
            string path = Path.GetFullPath(Filename);
            Workbook book = app.Books().FirstOrDefault(b => path.Equals(b.path, StringComparison.OrdinalIgnoreCase));
            if (book == null)
            {
                lock (Application.Sync)
                {
                    try
                    {
                        using (FileStream stream = File.OpenRead(path))
                            book = new Workbook(app, new HSSFWorkbook(stream), Xl.FileName(path), path);
                    }
                    catch (Exception e)
                    {
                        throw Xl.Fail("Cannot open " + Filename + ": " + e.Message);
                    }
                    app.books.Add(book);
                    Application.Touch();
                }
                app.RaiseWorkbookOpen(book);
            }
            book.Activate();
            return book;
        }

        /// <summary>Closes every workbook.</summary>
        public void Close()
        {
            foreach (Workbook book in app.Books())
                book.Close();
        }

        public IEnumerator GetEnumerator()
        {
            return app.Books().GetEnumerator();
        }
    }

    public class Workbook : _Workbook
    {
        internal readonly Application app;
        internal readonly HSSFWorkbook book;
        internal readonly List<Worksheet> sheets = new List<Worksheet>();
        internal Worksheet active;
        internal string path;
        internal bool open = true;
        /// <summary>When it was last made active, so closing it returns to the one used before.</summary>
        internal long activated;
        private readonly Dictionary<string, ICellStyle> styles = new Dictionary<string, ICellStyle>();
        private readonly Dictionary<string, IFont> fonts = new Dictionary<string, IFont>();

        internal Workbook(Application app, HSSFWorkbook book, string name, string path)
        {
            this.app = app;
            this.book = book;
            this.path = path;
            Name = name;
            Worksheets = new Sheets(this);
            if (book.NumberOfSheets == 0)
                book.CreateSheet("Sheet1");
            for (int i = 0; i < book.NumberOfSheets; i++)
                sheets.Add(new Worksheet(this, (HSSFSheet)book.GetSheetAt(i)));
            int first = book.ActiveSheetIndex < sheets.Count ? book.ActiveSheetIndex : 0;
            active = sheets[first].Visible == XlSheetVisibility.xlSheetVisible ? sheets[first] : sheets.FirstOrDefault(s => s.Visible == XlSheetVisibility.xlSheetVisible) ?? sheets[0];
        }

        /// <summary>"Book1" until saved, then the file's name.</summary>
        public string Name { get; private set; }

        public Application Application
        {
            get { return app; }
        }

        public Sheets Worksheets { get; private set; }

        public Sheets Sheets
        {
            get { return Worksheets; }
        }

        public object ActiveSheet
        {
            get { return active; }
        }

        public event WorkbookEvents_BeforeSaveEventHandler BeforeSave;

        /// <summary>Makes this the active workbook, raising WorkbookActivate if it wasn't.</summary>
        internal void Activate()
        {
            lock (Application.Sync)
            {
                if (app.active == this || !open)
                    return;
                app.active = this;
                activated = ++app.activations;
                Application.Touch();
            }
            app.RaiseWorkbookActivate(this);
        }

        /// <summary>Writes the workbook as an .xls file, which becomes its name; the other arguments are not used.</summary>
        public void SaveAs(object Filename, object FileFormat = null, object Password = null, object WriteResPassword = null,
            object ReadOnlyRecommended = null, object CreateBackup = null, XlSaveAsAccessMode AccessMode = XlSaveAsAccessMode.xlNoChange,
            object ConflictResolution = null, object AddToMru = null, object TextCodepage = null, object TextVisualLayout = null, object Local = null)
        {
            // BeforeSave is not raised here, whereas in Excel a SaveAs call also fires the
            // workbook's BeforeSave event.
            string file = Path.GetFullPath((string)Filename);
            lock (Application.Sync)
            {
                // Formula results are stored too, as Excel does, for readers that don't evaluate.
                foreach (Worksheet sheet in sheets)
                    foreach (ICell cell in sheet.CellsIn(1, 1, Xl.MaxRows, Xl.MaxCols, false).Where(c => c.CellType == CellType.Formula).ToList())
                        Xl.StoreResult(cell, Xl.Value(sheet, cell));
                int index = sheets.IndexOf(active);
                foreach (Worksheet sheet in sheets)
                    sheet.sheet.IsSelected = sheet == active;
                book.SetActiveSheet(index);
                try
                {
                    using (FileStream stream = new FileStream(file, FileMode.Create, FileAccess.Write))
                        book.Write(stream);
                }
                catch (Exception e)
                {
                    throw Xl.Fail("Cannot save " + Filename + ": " + e.Message);
                }
                path = file;
                Name = Xl.FileName(file);
                Application.Touch();
            }
        }

        /// <summary>
        /// Raises WorkbookBeforeClose (which may cancel), saves when SaveChanges is true, and
        /// closes the workbook; another one, if any, becomes active.
        /// </summary>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            if (!open || app.RaiseWorkbookBeforeClose(this))
                return;
            // With SaveChanges omitted, the workbook closes unsaved without asking, whereas Excel
            // prompts when the workbook has changes.
            if (SaveChanges is bool && (bool)SaveChanges)
                SaveAs(Xl.Absent(Filename) ? path ?? Name : Filename);
            Workbook next;
            lock (Application.Sync)
            {
                open = false;
                app.books.Remove(this);
                if (app.clipboard != null && app.clipboard.ws.book == this)
                    app.clipboard = null;
                if (app.active == this)
                    app.active = null;
                next = app.active == null ? app.books.OrderBy(b => b.activated).LastOrDefault() : null;
                Application.Touch();
            }
            if (next != null)
                next.Activate();
        }

        /// <summary>Raises BeforeSave; true when a handler cancelled the save.</summary>
        internal bool RaiseBeforeSave(bool saveAsUI)
        {
            WorkbookEvents_BeforeSaveEventHandler handler = BeforeSave;
            bool cancel = false;
            if (handler != null)
                handler(saveAsUI, ref cancel);
            return cancel;
        }

        internal Worksheet Find(string name)
        {
            return sheets.FirstOrDefault(s => s.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Runs a change to the workbook's structure keeping every formula: each is read as text
        /// before, then written back after, moved by move (null when its cell went) and its text
        /// rewritten by rewrite. NPOI keeps formulas by sheet position, so this also repairs them
        /// when sheets are added, moved or removed.
        /// </summary>
        internal void Rework(Func<Worksheet, string, string> rewrite, Func<Worksheet, int, int, int[]> move, Action change)
        {
            lock (Application.Sync)
            {
                var formulas = new List<Tuple<Worksheet, int, int, string>>();
                foreach (Worksheet sheet in sheets)
                    foreach (ICell cell in sheet.CellsIn(1, 1, Xl.MaxRows, Xl.MaxCols, false))
                        if (cell.CellType == CellType.Formula)
                            formulas.Add(Tuple.Create(sheet, cell.RowIndex + 1, cell.ColumnIndex + 1, cell.CellFormula));
                change();
                foreach (var formula in formulas)
                {
                    int[] at = move == null ? new[] { formula.Item2, formula.Item3 } : move(formula.Item1, formula.Item2, formula.Item3);
                    if (at == null || !sheets.Contains(formula.Item1))
                        continue;
                    ICell cell = formula.Item1.Cell(at[0], at[1], true);
                    try
                    {
                        cell.SetCellFormula(rewrite == null ? formula.Item4 : rewrite(formula.Item1, formula.Item4));
                    }
                    catch (Exception)
                    {
                        cell.SetCellType(CellType.Blank);
                        cell.SetCellErrorValue(Xl.RefError);
                    }
                }
                Application.Touch();
            }
        }

        /// <summary>Inserts (n &gt; 0) or deletes (n &lt; 0) rows or columns of a sheet at 1-based position at.</summary>
        internal void Shift(Worksheet sheet, bool rows, int at, int n)
        {
            string name = sheet.Name;
            int max = rows ? Xl.MaxRows : Xl.MaxCols;
            Rework((host, text) => Xl.MapRefs(text, host.Name, (refSheet, box) => !refSheet.Equals(name, StringComparison.OrdinalIgnoreCase)
                    || (rows ? Xl.Shift(ref box[0], ref box[2], at, n, max) : Xl.Shift(ref box[1], ref box[3], at, n, max))),
                (host, r, c) =>
                {
                    int a = rows ? r : c, b = a;
                    if (host != sheet)
                        return new[] { r, c };
                    if (!Xl.Shift(ref a, ref b, at, n, max))
                        return null;
                    return rows ? new[] { a, c } : new[] { r, a };
                },
                () => sheet.Move(rows, at - 1, n));
        }

        /// <summary>Moves a sheet to 0-based position index.</summary>
        internal void Place(Worksheet sheet, int index)
        {
            Rework(null, null, () =>
            {
                book.SetSheetOrder(sheet.Name, index);
                sheets.Remove(sheet);
                sheets.Insert(index, sheet);
            });
        }

        /// <summary>The workbook's cell style with the given look, made once.</summary>
        internal ICellStyle StyleOf(Fmt fmt)
        {
            ICellStyle style;
            if (styles.TryGetValue(fmt.Key, out style))
                return style;
            IFont font;
            string fontKey = fmt.Key.Substring(0, fmt.Key.IndexOf('#'));
            if (!fonts.TryGetValue(fontKey, out font))
            {
                font = book.CreateFont();
                font.FontName = fmt.Font;
                font.FontHeightInPoints = fmt.Size;
                font.Color = fmt.Color;
                font.IsBold = fmt.Bold;
                font.IsItalic = fmt.Italic;
                font.IsStrikeout = fmt.Strike;
                font.Underline = fmt.Underline;
                fonts[fontKey] = font;
            }
            style = book.CreateCellStyle();
            style.SetFont(font);
            style.DataFormat = book.CreateDataFormat().GetFormat(fmt.Format);
            style.WrapText = fmt.Wrap;
            style.Alignment = fmt.H;
            style.VerticalAlignment = fmt.V;
            if (fmt.Fill >= 0)
            {
                style.FillPattern = FillPattern.SolidForeground;
                style.FillForegroundColor = fmt.Fill;
            }
            style.BorderLeft = fmt.Border[0];
            style.BorderTop = fmt.Border[1];
            style.BorderBottom = fmt.Border[2];
            style.BorderRight = fmt.Border[3];
            style.LeftBorderColor = fmt.BorderColor[0];
            style.TopBorderColor = fmt.BorderColor[1];
            style.BottomBorderColor = fmt.BorderColor[2];
            style.RightBorderColor = fmt.BorderColor[3];
            styles[fmt.Key] = style;
            return style;
        }
    }

    /// <summary>A workbook's sheets (Worksheets and Sheets are the same here: there are no chart sheets).</summary>
    public class Sheets : IEnumerable
    {
        private readonly Workbook book;

        internal Sheets(Workbook book)
        {
            this.book = book;
        }

        public int Count
        {
            get { lock (Application.Sync) return book.sheets.Count; }
        }

        /// <summary>By 1-based index or name.</summary>
        public object this[object Index]
        {
            get
            {
                lock (Application.Sync)
                {
                    Worksheet sheet = Index is string ? book.Find((string)Index)
                        : Convert.ToInt32(Index) >= 1 && Convert.ToInt32(Index) <= book.sheets.Count ? book.sheets[Convert.ToInt32(Index) - 1] : null;
                    if (sheet == null)
                        throw Xl.Fail("No sheet " + Index);
                    return sheet;
                }
            }
        }

        /// <summary>Adds Count new sheets before Before, after After, or else before the active sheet; the last becomes active.</summary>
        public object Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            Worksheet sheet = null;
            // Type is ignored, so only worksheets are made, whereas Excel can also add chart and
            // other sheet types through Type.
            for (int i = Xl.Absent(Count) ? 1 : Convert.ToInt32(Count); i > 0; i--)
            {
                lock (Application.Sync)
                {
                    int n = 1;
                    while (book.Find("Sheet" + n) != null)
                        n++;
                    sheet = new Worksheet(book, (HSSFSheet)book.book.CreateSheet("Sheet" + n));
                    book.sheets.Add(sheet);
                    Worksheet anchor = (Worksheet)(Xl.Absent(Before) ? Xl.Absent(After) ? book.active : After : Before);
                    book.Place(sheet, book.sheets.IndexOf(anchor) + (Xl.Absent(Before) && !Xl.Absent(After) ? 1 : 0));
                }
            }
            sheet.Activate();
            return sheet;
        }

        public IEnumerator GetEnumerator()
        {
            lock (Application.Sync) return book.sheets.ToArray().GetEnumerator();
        }
    }

    public class Worksheet : _Worksheet
    {
        internal readonly Workbook book;
        internal readonly HSSFSheet sheet;
        /// <summary>The selected cells: first row, first column, last row, last column.</summary>
        internal int[] selection = { 1, 1, 1, 1 };

        internal Worksheet(Workbook book, HSSFSheet sheet)
        {
            this.book = book;
            this.sheet = sheet;
        }

        /// <summary>Renaming keeps the formulas that refer to the sheet, as in Excel.</summary>
        public string Name
        {
            get { return sheet.SheetName; }
            set
            {
                lock (Application.Sync)
                {
                    // An apostrophe at the start or end of the name is accepted here, whereas
                    // Excel rejects it.
                    if (String.IsNullOrEmpty(value) || value.Length > 31 || value.IndexOfAny("[]:*?/\\".ToCharArray()) >= 0
                        || (book.Find(value) != null && book.Find(value) != this))
                        throw Xl.Fail("Cannot rename a sheet to " + value);
                    book.book.SetSheetName(book.sheets.IndexOf(this), value);
                    Application.Touch();
                }
            }
        }

        public XlSheetVisibility Visible
        {
            get
            {
                lock (Application.Sync)
                {
                    int index = book.sheets.IndexOf(this);
                    return book.book.IsSheetHidden(index) || book.book.IsSheetVeryHidden(index) ? XlSheetVisibility.xlSheetHidden : XlSheetVisibility.xlSheetVisible;
                }
            }
            set
            {
                Worksheet next = null;
                lock (Application.Sync)
                {
                    if (value != XlSheetVisibility.xlSheetVisible && !book.sheets.Any(s => s != this && s.Visible == XlSheetVisibility.xlSheetVisible))
                        throw Xl.Fail("A workbook must keep one visible sheet");
                    book.book.SetSheetHidden(book.sheets.IndexOf(this), value == XlSheetVisibility.xlSheetVisible ? SheetState.Visible : SheetState.Hidden);
                    if (value != XlSheetVisibility.xlSheetVisible && book.active == this)
                        next = book.sheets.First(s => s.Visible == XlSheetVisibility.xlSheetVisible);
                    Application.Touch();
                }
                if (next != null)
                    next.Activate();
            }
        }

        /// <summary>All the sheet's cells (65536 rows, 256 columns in an .xls sheet).</summary>
        public Range Cells
        {
            get { return new Range(this, 1, 1, Xl.MaxRows, Xl.MaxCols); }
        }

        public Range Rows
        {
            get { return Cells.Rows; }
        }

        /// <summary>From the first to the last cell in use, or A1 on an empty sheet.</summary>
        public Range UsedRange
        {
            get
            {
                lock (Application.Sync)
                {
                    int[] box = { int.MaxValue, int.MaxValue, 1, 1 };
                    foreach (ICell cell in CellsIn(1, 1, Xl.MaxRows, Xl.MaxCols, false))
                    {
                        box[0] = Math.Min(box[0], cell.RowIndex + 1);
                        box[1] = Math.Min(box[1], cell.ColumnIndex + 1);
                        box[2] = Math.Max(box[2], cell.RowIndex + 1);
                        box[3] = Math.Max(box[3], cell.ColumnIndex + 1);
                    }
                    return box[0] == int.MaxValue ? new Range(this, 1, 1, 1, 1) : new Range(this, box[0], box[1], box[2], box[3]);
                }
            }
        }

        /// <summary>The cells from Cell1 to Cell2: each an A1 address ("B2", "A1:C3") or a Range.</summary>
        public Range get_Range(object Cell1, object Cell2 = null)
        {
            int[] a = Xl.Box(this, Cell1), b = Xl.Absent(Cell2) ? a : Xl.Box(this, Cell2);
            return new Range(this, Math.Min(a[0], b[0]), Math.Min(a[1], b[1]), Math.Max(a[2], b[2]), Math.Max(a[3], b[3]));
        }

        /// <summary>
        /// Protects the sheet: the window then refuses edits, while calls still change it (as
        /// with UserInterfaceOnly). The Allow* arguments are not used.
        /// </summary>
        public void Protect(object Password = null, object DrawingObjects = null, object Contents = null, object Scenarios = null,
            object UserInterfaceOnly = null, object AllowFormattingCells = null, object AllowFormattingColumns = null,
            object AllowFormattingRows = null, object AllowInsertingColumns = null, object AllowInsertingRows = null,
            object AllowInsertingHyperlinks = null, object AllowDeletingColumns = null, object AllowDeletingRows = null,
            object AllowSorting = null, object AllowFiltering = null, object AllowUsingPivotTables = null)
        {
            lock (Application.Sync)
            {
                sheet.ProtectSheet(Xl.Absent(Password) ? "" : (string)Password);
                Application.Touch();
            }
        }

        public void Unprotect(object Password = null)
        {
            lock (Application.Sync)
            {
                // The password is not checked here, whereas Excel refuses to unprotect a sheet
                // when given a wrong one.
                sheet.ProtectSheet(null);
                Application.Touch();
            }
        }

        internal bool ProtectContents
        {
            get { lock (Application.Sync) return sheet.Protect; }
        }

        /// <summary>
        /// Copies the sheet (cells, styles, widths, heights, merged cells, protection) before Before
        /// or after After, which may be in another workbook; the copy becomes the active sheet.
        /// </summary>
        public void Copy(object Before = null, object After = null)
        {
            // Before or After must be given here, whereas Excel copies the sheet into a new
            // workbook when both are omitted.
            Worksheet anchor = (Worksheet)(Xl.Absent(Before) ? After : Before);
            Workbook target = anchor.book;
            Worksheet copy;
            lock (Application.Sync)
            {
                string name = Name;
                for (int n = 2; target.Find(name) != null; n++)
                    name = Name + " (" + n + ")";
                copy = new Worksheet(target, (HSSFSheet)target.book.CreateSheet(name));
                target.sheets.Add(copy);
                foreach (IRow row in sheet)
                {
                    IRow newRow = copy.sheet.CreateRow(row.RowNum);
                    newRow.Height = row.Height;
                    foreach (ICell cell in row.Cells)
                        Xl.Paste(Xl.Capture(this, cell), copy, newRow.CreateCell(cell.ColumnIndex), false);
                }
                for (int c = 0; c < Xl.MaxCols; c++)
                    copy.sheet.SetColumnWidth(c, sheet.GetColumnWidth(c));
                for (int i = 0; i < sheet.NumMergedRegions; i++)
                    copy.sheet.AddMergedRegion(sheet.GetMergedRegion(i));
                if (sheet.Protect)
                    copy.sheet.ProtectSheet("");
                target.Place(copy, target.sheets.IndexOf(anchor) + (Xl.Absent(Before) ? 1 : 0));
            }
            copy.Activate();
        }

        /// <summary>Deletes the sheet; formulas that referred to it give #REF!.</summary>
        public void Delete()
        {
            Worksheet next = null;
            lock (Application.Sync)
            {
                // No confirmation is asked here, whereas Excel prompts before deleting a sheet
                // unless its alerts are turned off.
                if (!book.sheets.Any(s => s != this && s.Visible == XlSheetVisibility.xlSheetVisible))
                    throw Xl.Fail("A workbook must keep one visible sheet");
                string name = Name;
                book.Rework((host, text) => Xl.MapRefs(text, host.Name, (refSheet, box) => !refSheet.Equals(name, StringComparison.OrdinalIgnoreCase)), null, () =>
                {
                    book.book.RemoveSheetAt(book.sheets.IndexOf(this));
                    book.sheets.Remove(this);
                });
                if (book.app.clipboard != null && book.app.clipboard.ws == this)
                    book.app.clipboard = null;
                if (book.active == this)
                {
                    book.active = null;
                    next = book.sheets.First(s => s.Visible == XlSheetVisibility.xlSheetVisible);
                }
            }
            if (next != null)
                next.Activate();
        }

        /// <summary>Makes this the active sheet (and its workbook the active one), raising SheetActivate.</summary>
        public void Activate()
        {
            book.Activate();
            lock (Application.Sync)
            {
                if (book.active == this)
                    return;
                if (Visible != XlSheetVisibility.xlSheetVisible)
                    throw Xl.Fail("A hidden sheet cannot be activated");
                book.active = this;
                Application.Touch();
            }
            book.app.RaiseSheetActivate(this);
        }

        public event DocEvents_ChangeEventHandler Change;
        public event DocEvents_SelectionChangeEventHandler SelectionChange;

        internal Range Selection
        {
            get { return new Range(this, selection[0], selection[1], selection[2], selection[3]); }
        }

        internal void RaiseChange(Range target)
        {
            DocEvents_ChangeEventHandler handler = Change;
            if (handler != null)
                handler(target);
        }

        internal void RaiseSelectionChange(Range target)
        {
            DocEvents_SelectionChangeEventHandler handler = SelectionChange;
            if (handler != null)
                handler(target);
        }

        /// <summary>The cell at 1-based row and column, made when create is true (else null if absent).</summary>
        internal ICell Cell(int row, int col, bool create)
        {
            IRow r = sheet.GetRow(row - 1) ?? (create ? sheet.CreateRow(row - 1) : null);
            return r == null ? null : r.GetCell(col - 1) ?? (create ? r.CreateCell(col - 1) : null);
        }

        /// <summary>The cells in a block: all of them when create is true, else only those that exist.</summary>
        internal IEnumerable<ICell> CellsIn(int r1, int c1, int r2, int c2, bool create)
        {
            if (create)
            {
                for (int r = r1; r <= r2; r++)
                    for (int c = c1; c <= c2; c++)
                        yield return Cell(r, c, true);
                yield break;
            }
            foreach (IRow row in SheetRows().Where(x => x.RowNum >= r1 - 1 && x.RowNum <= r2 - 1).ToList())
                foreach (ICell cell in row.Cells.Where(x => x.ColumnIndex >= c1 - 1 && x.ColumnIndex <= c2 - 1).ToList())
                    yield return cell;
        }

        private IEnumerable<IRow> SheetRows()
        {
            foreach (IRow row in sheet)
                yield return row;
        }

        /// <summary>Moves the cells from 0-based row or column k on by n (dropping n deleted ones when n &lt; 0).</summary>
        internal void Move(bool rows, int k, int n)
        {
            if (n < 0)
                foreach (ICell cell in rows ? CellsIn(k + 1, 1, k - n, Xl.MaxCols, false) : CellsIn(1, k + 1, Xl.MaxRows, k - n, false))
                    cell.Row.RemoveCell(cell);
            List<CellRangeAddress> merged = new List<CellRangeAddress>();
            while (sheet.NumMergedRegions > 0)
            {
                merged.Add(sheet.GetMergedRegion(0));
                sheet.RemoveMergedRegion(0);
            }
            if (rows)
            {
                int from = n > 0 ? k : k - n;
                if (sheet.PhysicalNumberOfRows > 0 && sheet.LastRowNum >= from)
                {
                    if (sheet.LastRowNum + n >= Xl.MaxRows)
                        throw Xl.Fail("Cells would be pushed off the sheet");
                    sheet.ShiftRows(from, sheet.LastRowNum, n, true, false);
                }
            }
            else
            {
                foreach (IRow row in SheetRows().ToList())
                    foreach (ICell cell in row.Cells.Where(c => c.ColumnIndex >= k).OrderBy(c => n > 0 ? -c.ColumnIndex : c.ColumnIndex).ToList())
                    {
                        if (cell.ColumnIndex + n >= Xl.MaxCols)
                            row.RemoveCell(cell);
                        else
                            ((HSSFRow)row).MoveCell(cell, cell.ColumnIndex + n);
                    }
                int[] widths = Enumerable.Range(0, Xl.MaxCols).Select(c => sheet.GetColumnWidth(c)).ToArray();
                for (int c = k; c < Xl.MaxCols; c++)
                {
                    int from = n > 0 ? (c < k + n ? -1 : c - n) : (c - n < Xl.MaxCols ? c - n : -1);
                    int width = from < 0 ? sheet.DefaultColumnWidth * 256 : widths[from];
                    if (width != widths[c])
                        sheet.SetColumnWidth(c, width);
                }
            }
            foreach (CellRangeAddress area in merged)
            {
                int[] box = { area.FirstRow + 1, area.FirstColumn + 1, area.LastRow + 1, area.LastColumn + 1 };
                if (rows ? Xl.Shift(ref box[0], ref box[2], k + 1, n, Xl.MaxRows) : Xl.Shift(ref box[1], ref box[3], k + 1, n, Xl.MaxCols))
                    sheet.AddMergedRegion(new CellRangeAddress(box[0] - 1, box[2] - 1, box[1] - 1, box[3] - 1));
            }
        }
    }
}

// Stands in for Microsoft Excel's cell ranges (Microsoft.Office.Interop.Excel.Range and the
// formatting objects under it), working on the cells of the NPOI HSSF workbook behind each sheet.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlBordersIndex { xlEdgeLeft = 7, xlEdgeTop = 8, xlEdgeBottom = 9, xlEdgeRight = 10 }
    public enum XlLineStyle { xlContinuous = 1, xlDash = -4115, xlDot = -4118, xlDouble = -4119, xlLineStyleNone = -4142 }
    public enum XlBorderWeight { xlHairline = 1, xlThin = 2, xlMedium = -4138, xlThick = 4 }
    public enum XlHAlign { xlHAlignLeft = -4131, xlHAlignCenter = -4108, xlHAlignRight = -4152 }
    public enum XlVAlign { xlVAlignTop = -4160, xlVAlignBottom = -4107 }
    public enum XlColorIndex { xlColorIndexNone = -4142 }

    /// <summary>
    /// A block of cells of one sheet, rows R1..R2 and columns C1..C2 (1-based). Reading a value
    /// gives the top-left cell's (Value2 and Formula give an array for several cells); writing
    /// sets every cell.
    /// </summary>
    public class Range : IEnumerable
    {
        internal readonly Worksheet ws;
        internal readonly int R1, C1, R2, C2;
        /// <summary>What Count counts: 0 cells, 1 rows, 2 columns.</summary>
        private readonly int counts;

        internal Range(Worksheet ws, int r1, int c1, int r2, int c2, int counts = 0)
        {
            this.ws = ws;
            R1 = r1;
            C1 = c1;
            R2 = r2;
            C2 = c2;
            this.counts = counts;
        }

        public Worksheet Worksheet
        {
            get { return ws; }
        }

        public int Row
        {
            get { return R1; }
        }

        public int Column
        {
            get { return C1; }
        }

        public Range Rows
        {
            get { return new Range(ws, R1, C1, R2, C2, 1); }
        }

        public Range Columns
        {
            get { return new Range(ws, R1, C1, R2, C2, 2); }
        }

        public Range Cells
        {
            get { return new Range(ws, R1, C1, R2, C2); }
        }

        public int Count
        {
            get { return counts == 1 ? R2 - R1 + 1 : counts == 2 ? C2 - C1 + 1 : (R2 - R1 + 1) * (C2 - C1 + 1); }
        }

        public Range EntireRow
        {
            get { return new Range(ws, R1, 1, R2, Xl.MaxCols, 1); }
        }

        public Range EntireColumn
        {
            get { return new Range(ws, 1, C1, Xl.MaxRows, C2, 2); }
        }

        /// <summary>The cell at a row and column counted from this range's top-left cell.</summary>
        public Range this[object RowIndex, object ColumnIndex]
        {
            get
            {
                int r = R1 + Convert.ToInt32(RowIndex) - 1, c = C1 + Convert.ToInt32(ColumnIndex) - 1;
                if (r < 1 || c < 1 || r > Xl.MaxRows || c > Xl.MaxCols)
                    throw Xl.Fail("Cell out of the sheet");
                return new Range(ws, r, c, r, c);
            }
        }

        /// <summary>The cells one by one, row by row.</summary>
        public IEnumerator GetEnumerator()
        {
            for (int r = R1; r <= R2; r++)
                for (int c = C1; c <= C2; c++)
                    yield return new Range(ws, r, c, r, c);
        }

        /// <summary>Numbers as double, text, bool, an error as its Int32 code, null for empty.</summary>
        public object Value2
        {
            get { return Read(cell => Xl.Out(Xl.Value(ws, cell))); }
            set { Write(value); }
        }

        public void set_Value(object RangeValueDataType, object value)
        {
            Write(value);
        }

        /// <summary>"=..." for a formula, else the constant as text.</summary>
        public object Formula
        {
            get { return Read(Xl.FormulaText); }
            set { Write(value); }
        }

        /// <summary>The value as shown.</summary>
        public object Text
        {
            get { lock (Application.Sync) return Xl.Text(ws, ws.Cell(R1, C1, false)); }
        }

        /// <summary>True or false, or null when some cells have formulas and others not.</summary>
        public object HasFormula
        {
            get
            {
                lock (Application.Sync)
                {
                    int formulas = ws.CellsIn(R1, C1, R2, C2, false).Count(c => c.CellType == CellType.Formula);
                    return formulas == 0 ? false : formulas == Count ? (object)true : null;
                }
            }
        }

        private object Read(Func<ICell, object> read)
        {
            lock (Application.Sync)
            {
                if (R1 == R2 && C1 == C2)
                    return read(ws.Cell(R1, C1, false));
                object[,] values = (object[,])Array.CreateInstance(typeof(object), new[] { R2 - R1 + 1, C2 - C1 + 1 }, new[] { 1, 1 });
                for (int r = R1; r <= R2; r++)
                    for (int c = C1; c <= C2; c++)
                        values[r - R1 + 1, c - C1 + 1] = read(ws.Cell(r, c, false));
                return values;
            }
        }

        /// <summary>Writes a value to every cell, or an array's items to the cells they fall on.</summary>
        private void Write(object value)
        {
            lock (Application.Sync)
            {
                Array array = value as Array;
                bool clear = value == null || value is DBNull || "".Equals(value);
                if (array != null && array.Rank == 2)
                {
                    for (int i = 0; i < Math.Min(array.GetLength(0), R2 - R1 + 1); i++)
                        for (int j = 0; j < Math.Min(array.GetLength(1), C2 - C1 + 1); j++)
                            Xl.Put(ws, R1 + i, C1 + j, array.GetValue(i + array.GetLowerBound(0), j + array.GetLowerBound(1)));
                }
                else
                {
                    foreach (ICell cell in ws.CellsIn(R1, C1, R2, C2, !clear))
                        Xl.Put(ws, cell.RowIndex + 1, cell.ColumnIndex + 1, value);
                }
                Application.Touch();
            }
        }

        /// <summary>Sets the cells as typed in the window (null clears them) and raises the sheet's Change.</summary>
        public void TypeText(string text)
        {
            Formula = text;
            ws.RaiseChange(this);
        }

        /// <summary>Makes these the sheet's selected cells, as the window does, and raises SelectionChange.</summary>
        public object Select()
        {
            ws.selection = new[] { R1, C1, R2, C2 };
            ws.RaiseSelectionChange(this);
            return true;
        }

        /// <summary>Inserts as many rows (or columns) as the range has, before it; the sheet's cells shift.</summary>
        public object Insert(object Shift = null, object CopyOrigin = null)
        {
            bool rows = ShiftsRows(Shift);
            ws.book.Shift(ws, rows, rows ? R1 : C1, rows ? R2 - R1 + 1 : C2 - C1 + 1);
            return true;
        }

        /// <summary>Deletes the range's rows (or columns); the cells after them shift back.</summary>
        public object Delete(object Shift = null)
        {
            bool rows = ShiftsRows(Shift);
            ws.book.Shift(ws, rows, rows ? R1 : C1, rows ? R1 - R2 - 1 : C1 - C2 - 1);
            return true;
        }

        /// <summary>Whole rows and columns move as such; other ranges go by the shift given, else by shape.</summary>
        private bool ShiftsRows(object shift)
        {
            if (C1 == 1 && C2 == Xl.MaxCols || R1 == 1 && R2 == Xl.MaxRows)
                return C1 == 1 && C2 == Xl.MaxCols;
            if (!Xl.Absent(shift))
                return Convert.ToInt32(shift) == (int)XlInsertShiftDirection.xlShiftDown || Convert.ToInt32(shift) == (int)XlDeleteShiftDirection.xlShiftUp;
            return C2 - C1 >= R2 - R1;
        }

        /// <summary>Merges the range into one cell, or each of its rows when Across is true.</summary>
        public void Merge(object Across = null)
        {
            lock (Application.Sync)
            {
                UnMerge();
                bool across = Across is bool && (bool)Across;
                for (int r = R1; r <= (across ? R2 : R1); r++)
                    if ((across ? r : R2) > r || C2 > C1)
                        ws.sheet.AddMergedRegion(new CellRangeAddress(r - 1, (across ? r : R2) - 1, C1 - 1, C2 - 1));
                Application.Touch();
            }
        }

        /// <summary>Splits every merged area that touches the range.</summary>
        public void UnMerge()
        {
            lock (Application.Sync)
            {
                for (int i = ws.sheet.NumMergedRegions - 1; i >= 0; i--)
                {
                    CellRangeAddress area = ws.sheet.GetMergedRegion(i);
                    if (area.FirstRow < R2 && area.LastRow >= R1 - 1 && area.FirstColumn < C2 && area.LastColumn >= C1 - 1)
                        ws.sheet.RemoveMergedRegion(i);
                }
                Application.Touch();
            }
        }

        /// <summary>A style name: "Normal" resets the cells' formatting.</summary>
        public object Style
        {
            set
            {
                if (!"Normal".Equals(value))
                    throw Xl.Fail("Only the Normal style is known");
                lock (Application.Sync)
                {
                    ICellStyle normal = ws.book.book.GetCellStyleAt(15);
                    foreach (ICell cell in ws.CellsIn(R1, C1, R2, C2, false))
                        cell.CellStyle = normal;
                    Application.Touch();
                }
            }
        }

        public Font Font
        {
            get { return new Font(this); }
        }

        public Interior Interior
        {
            get { return new Interior(this); }
        }

        public Borders Borders
        {
            get { return new Borders(this); }
        }

        public Hyperlinks Hyperlinks
        {
            get { return new Hyperlinks(this); }
        }

        public object NumberFormat
        {
            set { Restyle(f => f.Format = Convert.ToString(value, CultureInfo.InvariantCulture)); }
        }

        public object WrapText
        {
            set { Restyle(f => f.Wrap = Convert.ToBoolean(value)); }
        }

        public object HorizontalAlignment
        {
            set
            {
                int align = Convert.ToInt32(value);
                Restyle(f => f.H = align == (int)XlHAlign.xlHAlignLeft ? NPOI.SS.UserModel.HorizontalAlignment.Left
                    : align == (int)XlHAlign.xlHAlignCenter ? NPOI.SS.UserModel.HorizontalAlignment.Center
                    : align == (int)XlHAlign.xlHAlignRight ? NPOI.SS.UserModel.HorizontalAlignment.Right : NPOI.SS.UserModel.HorizontalAlignment.General);
            }
        }

        public object VerticalAlignment
        {
            set
            {
                int align = Convert.ToInt32(value);
                Restyle(f => f.V = align == (int)XlVAlign.xlVAlignTop ? NPOI.SS.UserModel.VerticalAlignment.Top
                        : NPOI.SS.UserModel.VerticalAlignment.Bottom);
            }
        }

        /// <summary>In characters, for the range's columns.</summary>
        public object ColumnWidth
        {
            set
            {
                lock (Application.Sync)
                {
                    for (int c = C1; c <= C2; c++)
                        ws.sheet.SetColumnWidth(c - 1, (int)(Math.Min(255, Math.Max(0, Convert.ToDouble(value))) * 256));
                    Application.Touch();
                }
            }
        }

        /// <summary>In points, for the range's rows.</summary>
        public object RowHeight
        {
            set
            {
                lock (Application.Sync)
                {
                    for (int r = R1; r <= R2; r++)
                        (ws.sheet.GetRow(r - 1) ?? ws.sheet.CreateRow(r - 1)).HeightInPoints = (float)Math.Min(409, Math.Max(0, Convert.ToDouble(value)));
                    Application.Touch();
                }
            }
        }

        /// <summary>To the clipboard when Destination is missing, else into the cells from Destination's top-left one.</summary>
        public object Copy(object Destination = null)
        {
            if (Xl.Absent(Destination))
                ws.book.app.clipboard = this;
            else
                CopyTo((Range)Destination, false);
            return true;
        }

        /// <summary>Moves the cells to Destination (or puts them on the clipboard when it is missing).</summary>
        public object Cut(object Destination = null)
        {
            if (Xl.Absent(Destination))
                return Copy();
            lock (Application.Sync)
            {
                CopyTo((Range)Destination, false);
                Range target = (Range)Destination;
                foreach (ICell cell in ws.CellsIn(R1, C1, R2, C2, false).ToList())
                    if (ws != target.ws || cell.RowIndex + 1 < target.R1 || cell.RowIndex + 1 > target.R1 + R2 - R1
                        || cell.ColumnIndex + 1 < target.C1 || cell.ColumnIndex + 1 > target.C1 + C2 - C1)
                        cell.Row.RemoveCell(cell);
            }
            return true;
        }

        /// <summary>Pastes the clipboard's cells here: values only for xlPasteValues, else everything.</summary>
        public object PasteSpecial(XlPasteType Paste, XlPasteSpecialOperation Operation, object SkipBlanks = null, object Transpose = null)
        {
            Range source = ws.book.app.clipboard;
            if (source == null)
                throw Xl.Fail("Nothing to paste");
            source.CopyTo(this, Paste == XlPasteType.xlPasteValues);
            return true;
        }

        private void CopyTo(Range target, bool valuesOnly)
        {
            lock (Application.Sync)
            {
                // Only cells that exist are visited, as whole rows or a whole sheet hold millions;
                // a target cell whose source cell is empty is emptied.
                var cells = ws.CellsIn(R1, C1, R2, C2, false).Select(c => Tuple.Create(c.RowIndex + 1 - R1, c.ColumnIndex + 1 - C1, Xl.Capture(ws, c))).ToList();
                var taken = new HashSet<Tuple<int, int>>(cells.Select(c => Tuple.Create(c.Item1, c.Item2)));
                foreach (ICell old in target.ws.CellsIn(target.R1, target.C1, Math.Min(Xl.MaxRows, target.R1 + R2 - R1), Math.Min(Xl.MaxCols, target.C1 + C2 - C1), false).ToList())
                    if (!taken.Contains(Tuple.Create(old.RowIndex + 1 - target.R1, old.ColumnIndex + 1 - target.C1)))
                        old.SetCellType(CellType.Blank);
                foreach (var cell in cells)
                    if (target.R1 + cell.Item1 <= Xl.MaxRows && target.C1 + cell.Item2 <= Xl.MaxCols)
                        Xl.Paste(cell.Item3, target.ws, target.ws.Cell(target.R1 + cell.Item1, target.C1 + cell.Item2, true), valuesOnly);
                Application.Touch();
            }
        }

        /// <summary>The look of the top-left cell.</summary>
        internal Fmt First()
        {
            lock (Application.Sync)
            {
                ICell cell = ws.Cell(R1, C1, false);
                return Fmt.Of(cell == null ? ws.book.book.GetCellStyleAt(15) : cell.CellStyle, ws.book.book);
            }
        }

        /// <summary>
        /// Changes the look of every cell; on a very large range (whole rows or columns) only the
        /// cells in use, as the rest keep the default look.
        /// </summary>
        internal void Restyle(Action<Fmt> change)
        {
            lock (Application.Sync)
            {
                foreach (ICell cell in ws.CellsIn(R1, C1, R2, C2, (long)(R2 - R1 + 1) * (C2 - C1 + 1) <= 65536).ToList())
                {
                    Fmt fmt = Fmt.Of(cell.CellStyle, ws.book.book);
                    change(fmt);
                    cell.CellStyle = ws.book.StyleOf(fmt);
                }
                Application.Touch();
            }
        }
    }

    public class Font
    {
        private readonly Range range;

        internal Font(Range range)
        {
            this.range = range;
        }

        public object Name
        {
            set { range.Restyle(f => f.Font = Convert.ToString(value)); }
        }

        public object Size
        {
            set { range.Restyle(f => f.Size = Convert.ToDouble(value)); }
        }

        /// <summary>As Excel gives colours: red + green * 256 + blue * 65536.</summary>
        public object Color
        {
            set { short color = Xl.Palette(range.ws.book.book, value); range.Restyle(f => f.Color = color); }
        }

        public object Bold
        {
            set { range.Restyle(f => f.Bold = Convert.ToBoolean(value)); }
        }

        public object Italic
        {
            set { range.Restyle(f => f.Italic = Convert.ToBoolean(value)); }
        }

        /// <summary>True or an XlUnderlineStyle (single 2, double -4119); false or none (-4142) removes it.</summary>
        public object Underline
        {
            set
            {
                int style = value is bool ? ((bool)value ? 2 : -4142) : Convert.ToInt32(value);
                range.Restyle(f => f.Underline = style == -4119 ? FontUnderlineType.Double : style == -4142 ? FontUnderlineType.None : FontUnderlineType.Single);
            }
        }

        public object Strikethrough
        {
            set { range.Restyle(f => f.Strike = Convert.ToBoolean(value)); }
        }
    }

    public class Interior
    {
        private readonly Range range;

        internal Interior(Range range)
        {
            this.range = range;
        }

        /// <summary>The fill colour (red + green * 256 + blue * 65536).</summary>
        public object Color
        {
            set { short color = Xl.Palette(range.ws.book.book, value); range.Restyle(f => f.Fill = color); }
        }

        /// <summary>xlColorIndexNone removes the fill; 1 to 56 pick from the palette.</summary>
        public object ColorIndex
        {
            set { int index = Convert.ToInt32(value); range.Restyle(f => f.Fill = index == (int)XlColorIndex.xlColorIndexNone ? (short)-1 : (short)(index + 7)); }
        }
    }

    public class Borders
    {
        private readonly Range range;

        internal Borders(Range range)
        {
            this.range = range;
        }

        public Border this[XlBordersIndex Index]
        {
            get { return new Border(range, (int)Index - (int)XlBordersIndex.xlEdgeLeft); }
        }
    }

    /// <summary>One edge of the cells (left, top, bottom, right); line style and weight together make NPOI's border style.</summary>
    public class Border
    {
        private static readonly object[][] styles =
        {
            new object[] { BorderStyle.None, XlLineStyle.xlLineStyleNone, XlBorderWeight.xlThin },
            new object[] { BorderStyle.Thin, XlLineStyle.xlContinuous, XlBorderWeight.xlThin },
            new object[] { BorderStyle.Hair, XlLineStyle.xlContinuous, XlBorderWeight.xlHairline },
            new object[] { BorderStyle.Medium, XlLineStyle.xlContinuous, XlBorderWeight.xlMedium },
            new object[] { BorderStyle.Thick, XlLineStyle.xlContinuous, XlBorderWeight.xlThick },
            new object[] { BorderStyle.Dashed, XlLineStyle.xlDash, XlBorderWeight.xlThin },
            new object[] { BorderStyle.MediumDashed, XlLineStyle.xlDash, XlBorderWeight.xlMedium },
            new object[] { BorderStyle.Dotted, XlLineStyle.xlDot, XlBorderWeight.xlThin },
            new object[] { BorderStyle.Double, XlLineStyle.xlDouble, XlBorderWeight.xlThick },
        };

        private readonly Range range;
        private readonly int edge;

        internal Border(Range range, int edge)
        {
            this.range = range;
            this.edge = edge;
        }

        private object[] Current()
        {
            BorderStyle style = range.First().Border[edge];
            return styles.FirstOrDefault(s => (BorderStyle)s[0] == style) ?? styles[1];
        }

        /// <summary>The style with both given, else the first with the line style.</summary>
        private void Set(XlLineStyle line, XlBorderWeight weight)
        {
            object[] style = styles.FirstOrDefault(s => (XlLineStyle)s[1] == line && (XlBorderWeight)s[2] == weight)
                ?? styles.First(s => (XlLineStyle)s[1] == line);
            range.Restyle(f => f.Border[edge] = (BorderStyle)style[0]);
        }

        public object LineStyle
        {
            set { Set((XlLineStyle)Convert.ToInt32(value), (XlBorderWeight)Current()[2]); }
        }

        public object Weight
        {
            set
            {
                XlLineStyle line = (XlLineStyle)Current()[1];
                Set(line == XlLineStyle.xlLineStyleNone ? XlLineStyle.xlContinuous : line, (XlBorderWeight)Convert.ToInt32(value));
            }
        }

        public object Color
        {
            set { short color = Xl.Palette(range.ws.book.book, value); range.Restyle(f => f.BorderColor[edge] = color); }
        }
    }

    public class Hyperlinks
    {
        private readonly Range range;

        internal Hyperlinks(Range range)
        {
            this.range = range;
        }

        /// <summary>Links Anchor's top-left cell to Address and shows TextToDisplay (else the address) in it.</summary>
        public object Add(object Anchor, string Address, object SubAddress = null, object ScreenTip = null, object TextToDisplay = null)
        {
            Range anchor = (Range)Anchor;
            lock (Application.Sync)
            {
                ICell cell = anchor.ws.Cell(anchor.R1, anchor.C1, true);
                cell.Hyperlink = new HSSFHyperlink(HyperlinkType.Url) { Address = Address };
                Xl.Put(anchor.ws, anchor.R1, anchor.C1, Xl.Absent(TextToDisplay) ? Address : TextToDisplay);
                Application.Touch();
            }
            return null;
        }
    }

    /// <summary>The look of a cell, read from and made into NPOI cell styles.</summary>
    internal class Fmt
    {
        internal string Font, Format;
        internal double Size;
        internal short Color, Fill;
        internal bool Bold, Italic, Strike, Wrap;
        internal FontUnderlineType Underline;
        internal HorizontalAlignment H;
        internal VerticalAlignment V;
        internal BorderStyle[] Border;
        internal short[] BorderColor;

        internal static Fmt Of(ICellStyle style, IWorkbook book)
        {
            IFont font = style.GetFont(book);
            return new Fmt
            {
                Font = font.FontName, Size = font.FontHeightInPoints, Color = font.Color, Bold = font.IsBold, Italic = font.IsItalic,
                Strike = font.IsStrikeout, Underline = font.Underline,
                Fill = style.FillPattern == FillPattern.SolidForeground ? style.FillForegroundColor : (short)-1,
                Format = style.GetDataFormatString() ?? "General", Wrap = style.WrapText, H = style.Alignment, V = style.VerticalAlignment,
                Border = new[] { style.BorderLeft, style.BorderTop, style.BorderBottom, style.BorderRight },
                BorderColor = new[] { style.LeftBorderColor, style.TopBorderColor, style.BottomBorderColor, style.RightBorderColor },
            };
        }

        /// <summary>The font's part, '#', then the rest.</summary>
        internal string Key
        {
            get
            {
                return String.Join("|", Font, Size, Color, Bold, Italic, Strike, Underline) + "#" + String.Join("|", Fill, Format, Wrap, H, V,
                    String.Join(",", Border), String.Join(",", BorderColor));
            }
        }
    }

    /// <summary>Cell values, formulas and addresses, as Excel reads and writes them.</summary>
    internal static class Xl
    {
        internal const int MaxRows = 65536, MaxCols = 256;
        internal const byte RefError = 0x17, ValueError = 0x0F, NaError = 0x2A;
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        /// <summary>An error value such as #REF!, by its .xls code.</summary>
        internal sealed class Error
        {
            internal readonly byte Code;

            internal Error(byte code)
            {
                Code = code;
            }

            public override string ToString()
            {
                return FormulaError.ForInt(Code).String;
            }
        }

        /// <summary>What a cell holds, taken to be put in another cell.</summary>
        internal sealed class Content
        {
            internal object Value;
            internal string Formula;
            internal Fmt Look;
        }

        internal static COMException Fail(string message)
        {
            return new COMException(message, unchecked((int)0x800A03EC));
        }

        internal static bool Absent(object value)
        {
            return value == null || value is Missing;
        }

        /// <summary>The file name of a path written with '/' or '\'.</summary>
        internal static string FileName(string path)
        {
            return path.Substring(Math.Max(path.LastIndexOf('/'), path.LastIndexOf('\\')) + 1);
        }

        internal static string ColumnName(int col)
        {
            return col <= 26 ? ((char)('A' + col - 1)).ToString() : ColumnName((col - 1) / 26) + (char)('A' + (col - 1) % 26);
        }

        private static int ColumnNo(string letters)
        {
            return letters.ToUpperInvariant().Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1);
        }

        private static readonly Regex Address = new Regex(@"^\$?([A-Za-z]{1,2})\$?(\d+)(?::\$?([A-Za-z]{1,2})\$?(\d+))?$");

        /// <summary>First row, first column, last row, last column of an A1 address or a Range.</summary>
        internal static int[] Box(Worksheet ws, object cell)
        {
            Range range = cell as Range;
            if (range != null)
                return new[] { range.R1, range.C1, range.R2, range.C2 };
            Match m = Address.Match(Convert.ToString(cell).Trim());
            if (!m.Success)
                throw Fail("Not an address: " + cell);
            int[] box = { int.Parse(m.Groups[2].Value), ColumnNo(m.Groups[1].Value), 0, 0 };
            box[2] = m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : box[0];
            box[3] = m.Groups[3].Success ? ColumnNo(m.Groups[3].Value) : box[1];
            if (box.Any(v => v < 1) || box[0] > MaxRows || box[2] > MaxRows || box[1] > MaxCols || box[3] > MaxCols)
                throw Fail("Not an address: " + cell);
            return new[] { Math.Min(box[0], box[2]), Math.Min(box[1], box[3]), Math.Max(box[0], box[2]), Math.Max(box[1], box[3]) };
        }

        /// <summary>A cell's value: double, string, bool, Error or null; a formula's is worked out.</summary>
        internal static object Value(Worksheet ws, ICell cell)
        {
            if (cell == null)
                return null;
            switch (cell.CellType)
            {
                case CellType.Numeric: return cell.NumericCellValue;
                case CellType.String: return cell.StringCellValue;
                case CellType.Boolean: return cell.BooleanCellValue;
                case CellType.Error: return new Error(cell.ErrorCellValue);
                case CellType.Formula: return Evaluate(ws, cell);
                default: return null;
            }
        }

        /// <summary>A value as Value2 gives it: an error as Excel's Int32 code (#REF! is -2146826265).</summary>
        internal static object Out(object value)
        {
            Error error = value as Error;
            return error == null ? value : -2146826288 + error.Code;
        }

        internal static object FormulaText(ICell cell)
        {
            if (cell != null && cell.CellType == CellType.Formula)
                return "=" + cell.CellFormula;
            object value = Value(null, cell);
            return value is double ? ((double)value).ToString("R", Invariant) : value is bool ? ((bool)value ? "TRUE" : "FALSE") : Convert.ToString(value);
        }

        /// <summary>The value as shown: numbers in their number format, else in General.</summary>
        internal static string Text(Worksheet ws, ICell cell)
        {
            object value = Value(ws, cell);
            if (!(value is double))
                return value is bool ? ((bool)value ? "TRUE" : "FALSE") : Convert.ToString(value);
            double number = (double)value;
            string format = cell.CellStyle.GetDataFormatString();
            if (format != null && format != "General" && format != "@" && format != "Text")
            {
                try
                {
                    return new DataFormatter(Invariant).FormatRawCellContents(number, cell.CellStyle.DataFormat, format);
                }
                catch (Exception)
                {
                }
            }
            return number.ToString("G11", Invariant);
        }

        private static readonly Regex CellFunction = new Regex(
            @"^CELL\(\s*""(?<info>address|row|col)""\s*,\s*(?:(?<sheet>'(?:[^']|'')+'|[^'!(),""]+)!)?(?:(?<error>#REF!)|\$?(?<col>[A-Za-z]{1,2})\$?(?<row>\d+))\s*\)$",
            RegexOptions.IgnoreCase);

        /// <summary>
        /// Works out a formula: CELL("address"|"row"|"col", ref) here (an address on another sheet
        /// reads like [Book1]Sheet1!$A$1), anything else through NPOI's evaluator.
        /// </summary>
        private static object Evaluate(Worksheet ws, ICell cell)
        {
            Match m = CellFunction.Match(cell.CellFormula);
            if (m.Success)
            {
                if (m.Groups["error"].Success)
                    return new Error(RefError);
                int row = int.Parse(m.Groups["row"].Value), col = ColumnNo(m.Groups["col"].Value);
                switch (m.Groups["info"].Value.ToLowerInvariant())
                {
                    case "row": return (double)row;
                    case "col": return (double)col;
                }
                string address = "$" + ColumnName(col) + "$" + row;
                string sheet = m.Groups["sheet"].Success ? Unquote(m.Groups["sheet"].Value) : ws.Name;
                if (sheet.Equals(ws.Name, StringComparison.OrdinalIgnoreCase))
                    return address;
                string place = "[" + ws.book.Name + "]" + sheet;
                return (Regex.IsMatch(place, @"^[\w.\[\]]+$") ? place : "'" + place.Replace("'", "''") + "'") + "!" + address;
            }
            // NPOI's evaluation cache fails now and then under Mono (on negative hash codes), so it is tried again.
            for (int attempt = 0; attempt < 8; attempt++)
            {
                try
                {
                    CellValue result = new HSSFFormulaEvaluator(ws.book.book).Evaluate(cell);
                    switch (result.CellType)
                    {
                        case CellType.Numeric: return result.NumberValue;
                        case CellType.String: return result.StringValue;
                        case CellType.Boolean: return result.BooleanValue;
                        case CellType.Error: return new Error((byte)result.ErrorValue);
                        default: return null;
                    }
                }
                catch (NotImplementedException)
                {
                    break;
                }
                catch (Exception)
                {
                }
            }
            return new Error(ValueError);
        }

        /// <summary>Keeps a formula's result in its cell, as Excel stores it in the file.</summary>
        internal static void StoreResult(ICell cell, object value)
        {
            if (value is double)
                cell.SetCellValue((double)value);
            else if (value is string)
                cell.SetCellValue((string)value);
            else if (value is bool)
                cell.SetCellValue((bool)value);
            else if (value is Error)
                cell.SetCellErrorValue(((Error)value).Code);
        }

        /// <summary>
        /// Writes a value to a cell: text is taken as typed ("=..." a formula, "'..." text, else
        /// a number or TRUE/FALSE when it reads as one); Missing gives #N/A, null empties the cell.
        /// </summary>
        internal static void Put(Worksheet ws, int row, int col, object value)
        {
            if (value == null || value is DBNull || "".Equals(value))
            {
                ICell old = ws.Cell(row, col, false);
                if (old != null)
                    old.SetCellType(CellType.Blank);
                return;
            }
            ICell cell = ws.Cell(row, col, true);
            string text = value as string;
            if (text != null && text.Length > 1 && text[0] == '=' && cell.CellStyle.GetDataFormatString() != "@")
            {
                try
                {
                    cell.SetCellFormula(text.Substring(1));
                }
                catch (Exception e)
                {
                    throw Fail("Bad formula " + text + ": " + e.Message);
                }
                return;
            }
            cell.SetCellType(CellType.Blank);
            double number;
            if (value is Missing)
                cell.SetCellErrorValue(NaError);
            else if (value is bool)
                cell.SetCellValue((bool)value);
            else if (value is DateTime)
                cell.SetCellValue(((DateTime)value).ToOADate());
            else if (value is IConvertible && !(value is string) && !(value is char))
                cell.SetCellValue(Convert.ToDouble(value, Invariant));
            else if (text == null)
                cell.SetCellValue(Convert.ToString(value, Invariant));
            else if (text[0] == '\'' || cell.CellStyle.GetDataFormatString() == "@")
                cell.SetCellValue(text[0] == '\'' ? text.Substring(1) : text);
            else if (double.TryParse(text, NumberStyles.Float, Invariant, out number))
                cell.SetCellValue(number);
            else if (text.Equals("TRUE", StringComparison.OrdinalIgnoreCase) || text.Equals("FALSE", StringComparison.OrdinalIgnoreCase))
                cell.SetCellValue(text.Equals("TRUE", StringComparison.OrdinalIgnoreCase));
            else
                cell.SetCellValue(text);
        }

        internal static Content Capture(Worksheet ws, ICell cell)
        {
            return cell == null ? new Content() : new Content
            {
                Value = Value(ws, cell),
                Formula = cell.CellType == CellType.Formula ? cell.CellFormula : null,
                Look = Fmt.Of(cell.CellStyle, ws.book.book)
            };
        }

        /// <summary>Puts captured content in a cell: its value only, or its formula (its value if that can't be kept) and look.</summary>
        internal static void Paste(Content content, Worksheet ws, ICell cell, bool valuesOnly)
        {
            if (!valuesOnly && content.Look != null)
                cell.CellStyle = ws.book.StyleOf(content.Look);
            if (!valuesOnly && content.Formula != null)
            {
                try
                {
                    cell.SetCellFormula(content.Formula);
                    return;
                }
                catch (Exception)
                {
                }
            }
            cell.SetCellType(CellType.Blank);
            if (content.Value is Error)
                cell.SetCellErrorValue(((Error)content.Value).Code);
            else if (content.Value != null)
                StoreResult(cell, content.Value);
        }

        /// <summary>The palette index nearest to an Excel colour (red + green * 256 + blue * 65536, or a System.Drawing.Color).</summary>
        internal static short Palette(HSSFWorkbook book, object color)
        {
            int bgr = color is System.Drawing.Color ? System.Drawing.ColorTranslator.ToOle((System.Drawing.Color)color) : (int)Convert.ToInt64(color);
            return book.GetCustomPalette().FindSimilarColor((byte)(bgr & 255), (byte)(bgr >> 8 & 255), (byte)(bgr >> 16 & 255)).Indexed;
        }

        private static string Unquote(string sheet)
        {
            return sheet.StartsWith("'") ? sheet.Substring(1, sheet.Length - 2).Replace("''", "'") : sheet;
        }

        private static readonly Regex Reference = new Regex(
            @"(?<![\w.$!'])(?:(?<sheet>'(?:[^']|'')+'|[A-Za-z_][\w.]*)!)?(?<c1>\$?[A-Za-z]{1,2})(?<r1>\$?\d+)(?::(?<c2>\$?[A-Za-z]{1,2})(?<r2>\$?\d+))?(?![\w(!.])");

        /// <summary>
        /// Rewrites a formula's cell references outside its strings: map gets each one's sheet
        /// (host for an unqualified one) and its box (row, column, last row, last column) to
        /// change, and returns false to make it #REF!.
        /// </summary>
        internal static string MapRefs(string formula, string host, Func<string, int[], bool> map)
        {
            string[] parts = formula.Split('"');
            for (int i = 0; i < parts.Length; i += 2)
                parts[i] = Reference.Replace(parts[i], m =>
                {
                    string c2 = m.Groups["c2"].Success ? m.Groups["c2"].Value : m.Groups["c1"].Value;
                    string r2 = m.Groups["r2"].Success ? m.Groups["r2"].Value : m.Groups["r1"].Value;
                    int[] box = { int.Parse(m.Groups["r1"].Value.TrimStart('$')), ColumnNo(m.Groups["c1"].Value.TrimStart('$')),
                        int.Parse(r2.TrimStart('$')), ColumnNo(c2.TrimStart('$')) };
                    if (!map(m.Groups["sheet"].Success ? Unquote(m.Groups["sheet"].Value) : host, box))
                        return "#REF!";
                    // Each part keeps its '$'.
                    Func<string, string, string> part = (old, now) => (old.StartsWith("$") ? "$" : "") + now;
                    string text = (m.Groups["sheet"].Success ? m.Groups["sheet"].Value + "!" : "")
                        + part(m.Groups["c1"].Value, ColumnName(box[1])) + part(m.Groups["r1"].Value, box[0].ToString());
                    return m.Groups["c2"].Success ? text + ":" + part(c2, ColumnName(box[3])) + part(r2, box[2].ToString()) : text;
                });
            return String.Join("\"", parts);
        }

        /// <summary>
        /// Moves positions a..b for n inserted (n &gt; 0) or -n deleted positions at k; false when
        /// they are all deleted or pushed past max.
        /// </summary>
        internal static bool Shift(ref int a, ref int b, int k, int n, int max)
        {
            if (n > 0)
            {
                a += a >= k ? n : 0;
                b = Math.Min(max, b + (b >= k ? n : 0));
                return a <= max;
            }
            int last = k - n - 1;
            if (a >= k && b <= last)
                return false;
            a = a < k ? a : a <= last ? k : a + n;
            b = b < k ? b : b <= last ? k - 1 : b + n;
            return a <= b;
        }
    }
}

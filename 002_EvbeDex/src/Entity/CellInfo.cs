namespace EvbeDex.Entity
{
    /// <summary>
    /// A corner number of an entry's region with the reference (the formula of its config cell)
    /// it was read from. The constants name the ExcelService cell fields the entries read and
    /// write.
    /// </summary>
    public class CellInfo
    {
        public const int Row = ExcelService.ROW;
        public const int Column = ExcelService.COLUMN;
        // The shown text: "#REF!" once a referenced sheet is deleted, and written as text so
        // leading zeros stay.
        public const int Source = ExcelService.TEXT;
        public const int Locked = ExcelService.HAS_FORMULA;
        public const int Formula = ExcelService.FORMULA;
        public const int Hyperlink = ExcelService.HYPERLINK;
        public const int Width = ExcelService.COLUMN_WIDTH;
        public const int Height = ExcelService.ROW_HEIGHT;
        public const int Font = ExcelService.FONT_STYLE;
        public const int Size = ExcelService.FONT_SIZE;
        public const int Color = ExcelService.FONT_COLOR;
        public const int Background = ExcelService.BACKGROUND_COLOR;
        public const int Format = ExcelService.NUMBER_FORMAT;
        public const int Bold = ExcelService.FONT_BOLD;
        public const int Italic = ExcelService.FONT_ITALIC;
        public const int Underline = ExcelService.FONT_UNDERLINE;
        public const int Strikethrough = ExcelService.FONT_STRIKE_THROUGH;
        public const int WrapText = ExcelService.WRAP_TEXT;
        public const int AlignH = ExcelService.HALIGN;
        public const int AlignV = ExcelService.VALIGN;
        public const int BorderTop = ExcelService.BORDER_TOP_STYLE;
        public const int BorderTopColor = ExcelService.BORDER_TOP_COLOR;
        public const int BorderBottom = ExcelService.BORDER_BOTTOM_STYLE;
        public const int BorderBottomColor = ExcelService.BORDER_BOTTOM_COLOR;
        public const int BorderLeft = ExcelService.BORDER_LEFT_STYLE;
        public const int BorderLeftColor = ExcelService.BORDER_LEFT_COLOR;
        public const int BorderRight = ExcelService.BORDER_RIGHT_STYLE;
        public const int BorderRightColor = ExcelService.BORDER_RIGHT_COLOR;

        public int Value;
        public object Reference;

        public CellInfo(int value, object reference)
        {
            this.Value = value;
            this.Reference = reference;
        }

        public static explicit operator int(CellInfo cellInfo)
        {
            return cellInfo.Value;
        }
    }
}

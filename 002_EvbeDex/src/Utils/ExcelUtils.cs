using System;
using System.Drawing;
using System.Text;
using EvbeDex.Entity;
using EvbeDex.RenleTec;
using RenleTec.API.Client;

namespace EvbeDex.Utils
{
    public class ExcelUtils
    {
        private static readonly Random random = new Random();

        /// <summary>
        /// Excel's column label of a 1-based column number: 1 gives "A", 27 "AA", 703 "AAA".
        /// </summary>
        public static string ConvertColumnNoToAB(int columnNo)
        {
            string label = "";
            while (columnNo > 0)
            {
                int letter = (columnNo - 1) % 26;
                label = (char)('A' + letter) + label;
                columnNo = (columnNo - 1) / 26;
            }
            return label;
        }

        /// <summary>
        /// The current user's right to a spreadsheet as one of Constants' permission strings. The
        /// service folds the public access and any password already given into the user-access
        /// values; where these grant less, the public access tells whether a password would
        /// open more.
        /// </summary>
        public static string ReadEditGridSpreadsheetPermission(Spreadsheet spreadsheet)
        {
            if (spreadsheet.UserWritable)
                return Constants.READ_WRITE;

            bool protectedWrite = spreadsheet.PublicWritable && spreadsheet.ProtectedWrite;
            if (spreadsheet.UserReadable)
                return protectedWrite ? Constants.READ_PROTECTED_WRITE : Constants.READ_ONLY;

            if (spreadsheet.PublicReadable && spreadsheet.ProtectedRead)
                return protectedWrite ? Constants.PROTECTED_READ_WRITE : Constants.PROTECTED_READ_ONLY;

            return Constants.PRIVATE;
        }

        /// <summary>
        /// The service gives colours as 0xRRGGBB; Excel takes them as OLE colours (0xBBGGRR). A
        /// negative value gives the default colour.
        /// </summary>
        public static int DecimalToColor(long value, Color defaultColor)
        {
            if (value < 0)
                return ColorTranslator.ToOle(defaultColor);

            return ColorTranslator.ToOle(Color.FromArgb((int)((value >> 16) & 0xFF), (int)((value >> 8) & 0xFF), (int)(value & 0xFF)));
        }

        /// <summary>
        /// The Excel number format of a service format; none gives "General".
        /// </summary>
        public static string ExtractNumberFormatInfo(string format)
        {
            if (format == null || format.Trim().Equals(""))
                return "General";
            return format;
        }

        public static string ToBinary(long value)
        {
            return Convert.ToString(value, 2);
        }

        public static string RandomString(int size)
        {
            const string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
            StringBuilder result = new StringBuilder();
            lock (random)
            {
                for (int i = 0; i < size; i++)
                    result.Append(chars[random.Next(chars.Length)]);
            }
            return result.ToString();
        }

        /// <summary>
        /// The config cells hold CELL formulas for A1 (current) and the bottom-right corner
        /// (right-most) of the entry's sheet, which Excel moves as rows or columns are inserted or
        /// deleted, and an error (read as -1) when their cell is deleted. Compared with the corner
        /// the entry last stored, they tell what the user did; nothing moved is a data change.
        /// </summary>
        public static int CheckActionMadeOnWorksheet(int currentRow, int currentCol, int rightMostRow, int rightMostCol, ConfigEntry entry)
        {
            if (currentRow > 1 || rightMostRow > entry.BottomRight_Row.Value)
                return Constants.INSERT_ROW;
            if (currentRow < 1 || rightMostRow < entry.BottomRight_Row.Value)
                return Constants.DELETE_ROW;
            if (currentCol > 1 || rightMostCol > entry.BottomRight_Col.Value)
                return Constants.INSERT_COLUMN;
            if (currentCol < 1 || rightMostCol < entry.BottomRight_Col.Value)
                return Constants.DELETE_COLUMN;
            return Constants.DATA_CHANGE;
        }
    }
}

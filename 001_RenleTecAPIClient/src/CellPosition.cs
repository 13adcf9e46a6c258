/*
 * Represents one spreadsheet cell by row and column numbers, parsed from "R3C28"-style or
 * "AB3"-style text and always printed back in R/C form. Equality compares both coordinates. The
 * hash uses only the row, so equal positions always share a hash.
 */
using System;
using System.Text.RegularExpressions;

namespace RenleTec.API.Client
{
    public class CellPosition : CellRef
    {
        private int row;
        private int col;

        public int Row
        {
            get
            {
                return row;
            }
        }

        public int Col
        {
            get
            {
                return col;
            }
        }

        public CellPosition(int row, int col)
        {
            this.row = row;
            this.col = col;
        }

        //RxCy(x is a integer of row number, starts at 1; y is a integer of column number, starts at 1) or 
        //A1(A is the label of column, 1 is a integer of row number, starts at 1)
        public CellPosition(string cellPosition)
        {
            // The R and C letters are case-insensitive, and the numbers are taken as written:
            // "r0c5" gives row 0, and an over-long digit run makes int.Parse throw
            // OverflowException.
            Regex regexRC = new Regex("^[rR]([0-9]+)[cC]([0-9]+)$");
            Match matchRC = regexRC.Match(cellPosition);
            if (matchRC.Success)
            {
                this.row = int.Parse(matchRC.Groups[1].Value);
                this.col = int.Parse(matchRC.Groups[2].Value);
                return;
            }

            // Tried only after the R/C form fails; "AB3" gives row 3, and the letters become the
            // column.
            Regex regexA1 = new Regex("^([a-zA-Z]+)([0-9]+)$");
            Match matchA1 = regexA1.Match(cellPosition);
            if (matchA1.Success)
            {
                this.row = int.Parse(matchA1.Groups[2].Value);
                this.col = ColLabelToIndex(matchA1.Groups[1].Value);
                return;
            }

            throw new FormatException("Invalid cell position: " + cellPosition);
        }

        /// <summary>
        /// A1 input is not echoed back, so "AB3" prints as "R3C28"; the API request paths use this
        /// text.
        /// </summary>
        public override string ToString()
        {
            return "R" + row + "C" + col;
        }

        public override bool Equals(object obj)
        {
            if (obj is CellPosition)
            {
                CellPosition position = (CellPosition) obj;
                return position.col == col && position.row == row;
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            return row;
        }

        /// <summary>
        /// Reads the letters as bijective base 26 from the right. For "AB": B gives 2×1 and A gives
        /// 1×26, totalling 28. "Z" is 26 and "AA" is 27.
        /// </summary>
        private int ColLabelToIndex(string label)
        {
            int col = 0;
            int multiplier = 1;
            char[] chars = label.ToUpper().ToCharArray();
            for (int i = chars.Length - 1; i >= 0; i--)
            {
                col += ((chars[i] - 'A' + 1) * multiplier);
                multiplier *= 26;
            }
            return col;
        }
    }
}

/*
 * A rectangular block given by two CellPositions, parsed from and printed as "start:end" text.
 * Each half follows CellPosition's rules, so "A1:B2" becomes R1C1 to R2C2 and prints as
 * "R1C1:R2C2".
 */
using System;

namespace RenleTec.API.Client
{
    public class CellRange : CellRef
    {
        private CellPosition startPosition;
        private CellPosition endPosition;

        public CellPosition StartPosition
        {
            get
            {
                return startPosition;
            }
        }

        public CellPosition EndPosition
        {
            get
            {
                return endPosition;
            }
        }

        public CellRange(int startRow, int startCol, int endRow, int endCol)
        {
            this.startPosition = new CellPosition(startRow, startCol);
            this.endPosition = new CellPosition(endRow, endCol);
        }

        public CellRange(CellPosition startPosition, CellPosition endPosition)
        {
            this.startPosition = startPosition;
            this.endPosition = endPosition;
        }

        public CellRange(string cellRange)
        {
            // Splits at the first colon. Text without a colon makes Substring throw
            // ArgumentOutOfRangeException, and a half that is not a valid position throws
            // FormatException.
            int pos = cellRange.IndexOf(':');
            startPosition = new CellPosition(cellRange.Substring(0, pos));
            endPosition = new CellPosition(cellRange.Substring(pos+1));
        }

        public override string ToString()
        {
            return startPosition + ":" + endPosition;
        }

        public override bool Equals(object obj)
        {
            if (obj is CellRange)
            {
                CellRange range = (CellRange) obj;
                // Both corners must match in order, so a range and its reversed form are not
                // equal.
                return range.startPosition.Equals(startPosition) && range.endPosition.Equals(endPosition);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Uses the start corner's hash, which is its row, so ranges equal under Equals share a
            // hash.
            return this.StartPosition.GetHashCode();
        }
    }
}

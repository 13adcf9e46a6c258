using RenleTec.API.Client.Atom;

namespace RenleTec.API.Client {
	/// <summary>
	/// Abstract representation of a single cell in a spreadsheet.
	/// </summary>
	public class Cell : RenleTecEntity {
		/// <summary>
		/// Wraps an Atom entry. Each property reads the field named in its getter through the
		/// RenleTecEntity base.
		/// </summary>
		public Cell(AtomEntry cellEntry) : base(cellEntry) {}

		/// <summary>
		/// Gets the row number of the cell, with 1 as the first row.
		/// </summary>
		public int Row {
			get {
				return GetIntValue("row");
			}
		}
		
		/// <summary>
		/// Gets the column number of the cell, with 1 as the first column.
		/// </summary>
		public int Col {
			get {
				// Counts from 1, like Row, so the first column is Col 1.
				return GetIntValue("col");
			}
		}

		/// <summary>
		/// Gets the unformatted input of the cell. The returned value can
		/// be a string, a formula or a null if the cell is empty.
		/// </summary>
		public string Input {
			get {
				return GetValue("input");
			}
		}

		/// <summary>
		/// Gets the formatted value of the cell. 
		/// </summary>
		public string FormattedValue {
			get {
				return GetValue("formatted-value");
			}
		}
		
		/// <summary>
		/// Gets the unformatted value of the cell.
		/// </summary>
		public string Value {
			get {
				return GetValue("value");
			}
		}
	}
}

using System;
using RenleTec.API.Client.Atom;

namespace RenleTec.API.Client {
	public class Sheet : RenleTecEntity {
		public Sheet(AtomEntry sheetEntry) : base(sheetEntry) {}

		/// <summary>
		/// Gets the name of the sheet. For an spreadsheet
		/// there can be multiple sheets inside. For example,
		/// the default spreadsheet that contain one sheet
		/// always have the sheet name <code>"Sheet1"</code>. 
		/// </summary>
		public string SheetName {
			get {
				return GetValue("sheet-name");
			}
		}
		
		/// <summary>
		/// Gets the position (left to right) of the sheet.
		/// 1 is the left most sheet.
		/// </summary>
		public int SheetNumber {
			get {
				return GetIntValue("sheet-number");
			}
		}
		
		/// <summary>
		/// Gets the internal identity of the sheet.
		/// </summary>
		public long SheetId {
			get {
				// Parsed as a 64-bit integer. Int64.Parse throws if the text is null or not a
				// whole number.
				return Int64.Parse(GetValue("sheet-id"));
			}
		}
	}
}

using System.Text;

namespace RenleTec.API.Client {
	/// <summary>
	/// The helper class that deals with CSV (comma-separated values).
	/// </summary>
	/// <remarks>
	/// For an user to use this class to encode a data structure into
	/// a CSV format, for example,
	/// <code>
	/// string[][] table = {{"foo", "bar"}, {"Hello", "World"}};
	/// string csv = CSVUtil.AsCSV(table);
	/// </code>
	/// The returned <code>csv</code> object will be a string
	/// </remarks>
	internal class CSVUtil {
		/// <summary>
		/// A static method that turns a two dimensional string array
		/// into a CSV format
		/// </summary>
		/// <param name="ss">The data structure that will be converted to
		/// CSV. The first dimension of the array represent rows and
		/// the second dimension represent columns.</param>
		/// <returns>A string for a valid CSV content</returns>
		public static string AsCSV(string[][] ss) {
			StringBuilder b = new StringBuilder();
			char[] quotingChars = {' ',',','"'};
			for (int i = 0; i < ss.Length; i++) {
				for (int j = 0; j < ss[i].Length; j++) {
					// Line breaks are removed rather than quoted, so each input row always yields
					// exactly one output line.
					string s = ss[i][j].Replace("\n", "").Replace("\r", "");
					if (s.IndexOfAny(quotingChars) >= 0
						|| ss[i].Length == 1 && s == "") {
						b.Append('"');
						// Embedded quotes are doubled, so a"b becomes "a""b".
						b.Append(s.Replace("\"", "\"\""));
						b.Append('"');
					} else {
						b.Append(s);
					}
					b.Append(',');
				}
				// Drops the trailing comma. An empty row has none to drop and yields just "\n".
				if (ss[i].Length > 0)
					b.Remove(b.Length-1, 1);
				b.Append('\n');
			}

			return b.ToString();
		}
	}
}

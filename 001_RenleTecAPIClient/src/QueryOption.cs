using System;
using System.Collections.Generic;
using System.Text;
using System.Web;

namespace RenleTec.API.Client {
	/// <summary>
	/// Represents the query parameters passed to RenleTec API functions.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Because RenleTec API uses URL-query string as the information
	/// communication medium for various functions and the number of
	/// getter setter methods for each function is often large.
	/// </para>
	/// 
	/// <para>
	/// To make the class more reusable, we created this class
	/// to represent these methods. This class is similar to
	/// a Map.
	/// </para>
	/// </remarks>
	public class QueryOption {
		private Dictionary<string, string> parameter;
		
		public QueryOption() {
			parameter = new Dictionary<string, string>();
		}
		
		/// <summary>
		/// Keeps the given dictionary without copying it, so later changes on either side are seen
		/// by both.
		/// </summary>
		public QueryOption(Dictionary<string, string> parameter) {
			this.parameter = parameter;
		}

		public string this[string key] {
			get {
				// Throws KeyNotFoundException for a key that was never set.
				return parameter[key];
			}
			set {
				parameter[key] = value;
			}
		}
		public CellRange Range {
			get {
				if (parameter.ContainsKey("range")) {
					// Returns null when no range is set. Otherwise the text is parsed again by
					// CellRange on every read.
					return new CellRange(parameter["range"]);
				} else {
					return null;
				}
			}
			set {
				parameter["range"] = value.ToString();
			}
		}

		/// <summary>
		/// Return a query string that represents this query option.
		/// </summary>
		/// <returns>The requested query string. The returned <code>String</code>
		/// object contains no <code>&lt;?&gt;</code>.</returns>
		public override string ToString() {
			StringBuilder b = new StringBuilder();
			// Pairs follow the dictionary's enumeration order.
			foreach (string key in parameter.Keys) {
				b.Append(key);
				b.Append('=');
				// Only values are URL-encoded; keys go in as written. The output keeps a trailing
				// '&': "a" and "x y" give "a=x+y&", and no options give "".
				b.Append(HttpUtility.UrlEncode(parameter[key]));
				b.Append('&');
			}
			return b.ToString();
		}
	}
}

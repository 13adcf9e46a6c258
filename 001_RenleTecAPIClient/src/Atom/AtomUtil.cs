/*
 * Checks whether an XML element has a given local name in the Atom, OpenSearch or RenleTec
 * namespace taken from settings, and reads strings as flags.
 */
using System.Xml;
using RenleTec.API.Client.Properties;

namespace RenleTec.API.Client.Atom {
	internal class AtomUtil {
		internal static bool IsAtomElement(XmlElement element, string localName) {
			return element.NamespaceURI == Settings.Default.AtomNS
				&& element.LocalName == localName;
		}

		internal static bool IsOpenSearchElement(XmlElement element, string localName)
		{
			return element.NamespaceURI == Settings.Default.OpenSearchNS
				&& element.LocalName == localName;
		}

		internal static bool IsRenleTecElement(XmlElement element, string localName) {
			return element.NamespaceURI == Settings.Default.RenleTecNS
				&& element.LocalName == localName;
		}

		internal static bool AsBoolValue(string s) {
			// Only null, empty and "0" give false, so "1" or "no" give true.
			return s != null && s != "" && s != "0";
		}
	}
}

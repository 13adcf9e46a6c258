/*
 * Holds one Atom entry as a flat map from dotted element paths to text, plus the resource identity
 * taken from the entry's Atom id. Parsing walks the RenleTec-namespace elements recursively. Each
 * element name goes onto a shared stack, and leaf text is stored under the joined path. Atom id,
 * edit-link and updated children fill the identity fields instead. Serialization goes the other
 * way, writing each map pair as one child of an Atom entry element. The typed getters all read
 * through GetValue, so a missing key reaches their parsers as an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using RenleTec.API.Client.Properties;
using System.Globalization;

namespace RenleTec.API.Client.Atom
{
    public class AtomEntry
    {
        /// <summary>
        /// Keys are dot-joined element paths such as "owner.organisation"; values are the leaf
        /// elements' text.
        /// </summary>
        protected Dictionary<string, string> renleTecElements = new Dictionary<string, string>();
        
        public Dictionary<string, string> RenleTecElements
        {
            get
            {
                return renleTecElements;
            }
        }

        private string resourceType;
        private string resourcePath;

        public string ResourceType
        {
            get
            {
                return resourceType;
            }
        }

        public string ResourcePath
        {
            get
            {
                return resourcePath;
            }
        }

        private Uri editUri;
        private string atomId;
        private string atomUpdated;

        public Uri EditUri
        {
            get
            {
                return editUri;
            }
        }

        public string Updated
        {
            get
            {
                return atomUpdated;
            }
        }

        /// <summary>
        /// Starts true for entries built in code; any LoadXml call clears it, marking the entry as
        /// read from a server document.
        /// </summary>
        private bool isCreate = true;

        public bool IsCreate
        {
            get { return isCreate; }
        }

        public AtomEntry()
        {
        }

        public AtomEntry(string resourceType, string resourcePath)
        {
            this.resourceType = resourceType;
            this.resourcePath = resourcePath;
        }

        internal static AtomEntry LoadXml(XmlElement element)
        {
            AtomEntry atomEntry = new AtomEntry();
            // The stack starts empty, so the entry element itself adds no name to any key.
            atomEntry.LoadXml(new List<string>(), element);
            return atomEntry;
        }

        /// <summary>
        /// Callers push a child's name before recursing, and each call pops one name on exit. The
        /// stack therefore always matches the path from the entry down to the element being read.
        /// </summary>
        protected void LoadXml(List<string> elementStack, XmlElement element)
        {
            isCreate = false;
            bool hasSubElement = false;
            foreach (XmlNode childNode in element.ChildNodes)
            {
                if (childNode.NodeType == XmlNodeType.Element)
                {
                    // Any element child, whether Atom or RenleTec, marks this element as a
                    // container, so only elements without element children store their text.
                    hasSubElement = true;
                    XmlElement childElement = (XmlElement) childNode;
                    if (childElement.NamespaceURI == Settings.Default.RenleTecNS)
                    {
                        elementStack.Add(childElement.LocalName);
                        LoadXml(elementStack, childElement);
                    }
                    else if (AtomUtil.IsAtomElement(childElement, "id"))
                    {
                        // The id is split at its first colon: "a:b/c" gives type "a" and path
                        // "b/c". An id with no colon makes IndexOf return -1, and Substring then
                        // throws ArgumentOutOfRangeException.
                        string id = childElement.InnerText;
                        int pos = id.IndexOf(':');
                        this.resourceType = id.Substring(0, pos);
                        this.resourcePath = id.Substring(pos+1);
                        this.atomId = id;
                    }
                    else if (AtomUtil.IsAtomElement(childElement, "link") && childElement.GetAttribute("rel") == "edit")
                    {
                        this.editUri = new Uri(childElement.GetAttribute("href"));
                    }
                    else if (AtomUtil.IsAtomElement(childElement, "updated"))
                    {
                        this.atomUpdated = childElement.InnerText;
                    }
                }
            }

            // A leaf's text is stored under its path, so stack ["owner", "organisation"] gives key
            // "owner.organisation". A later duplicate path overwrites the earlier value. An entry
            // element with no element children at all is stored under the empty key.
            if (! hasSubElement)
            {
                renleTecElements[string.Join(".", elementStack.ToArray())] = element.InnerText;
            }

            // Removes the name the caller pushed; at the top level the stack is empty and nothing
            // is removed.
            if (elementStack.Count > 0)
            {
                elementStack.RemoveAt(elementStack.Count-1);
            }
        }

        public string ToAtomAsString()
        {
            TextWriter s = new System.IO.StringWriter();

            XmlTextWriter writer = new XmlTextWriter(s);
            writer.WriteStartElement("entry");
            // Atom is the default namespace and the eg prefix is bound to the RenleTec namespace,
            // so each value element below is written with that prefix.
            writer.WriteAttributeString("xmlns", Settings.Default.AtomNS);
            writer.WriteAttributeString("xmlns", "eg", null, Settings.Default.RenleTecNS);
            foreach (KeyValuePair<string, string> entry in renleTecElements)
            {
                // Each key becomes one element name, so a dotted key is written as a single
                // element with a dot in its name rather than as nested elements.
                writer.WriteStartElement(entry.Key, Settings.Default.RenleTecNS);
                writer.WriteString(entry.Value);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            // Close flushes the writer into the StringWriter; reading s before this could miss
            // buffered output.
            writer.Close();
            return s.ToString();
        }

        public string ToRequestPath()
        {
            return resourceType + "/" + resourcePath;
        }

        public void SetValue(string key, string value)
        {
            renleTecElements[key] = value;
        }

        public string GetValue(string key)
        {
            // A missing key yields "" rather than null, so GetIntValue, GetLongValue and
            // GetDateTimeValue throw FormatException for it.
            if (renleTecElements.ContainsKey(key))
            {
                return renleTecElements[key];
            }
            else
            {
                return "";
            }
        }

        public bool GetBooleanValue(string key)
        {
            return AtomUtil.AsBoolValue(GetValue(key));
        }

        public int GetIntValue(string key)
        {
            return int.Parse(GetValue(key));
        }

        public long GetLongValue(string key)
        {
            return long.Parse(GetValue(key));
        }

        public DateTime GetDateTimeValue(string key)
        {
            // Accepts only the form yyyy-MM-ddTHH:mm:ss with a literal trailing Z, parsed with the
            // invariant culture. Fractional seconds, an offset or an empty value throw
            // FormatException.
            return DateTime.ParseExact(GetValue(key), "yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'", CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return resourceType + "/" + resourcePath;
        }
    }
}

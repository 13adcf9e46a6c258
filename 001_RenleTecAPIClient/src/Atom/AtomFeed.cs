/*
 * Turns a parsed Atom response into a list of AtomEntry objects plus OpenSearch paging counts.
 * LoadXml accepts two root shapes. A bare entry root yields one entry and sets IsEntry. A feed
 * root has its direct entry children parsed in document order, while its OpenSearch elements fill
 * StartIndex, TotalResults and ItemsPerPage. Any other root element throws
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace RenleTec.API.Client.Atom
{
    public class AtomFeed
    {
        private XmlDocument xmlDocument;
        internal RenleTecService Service
        {
            get
            {
                return service;
            }
            set
            {
                service = value;
            }
        }
        private RenleTecService service;
        private List<AtomEntry> entryList = new List<AtomEntry>();

        /// <summary>
        /// Each count stays 0 when the feed lacks the matching OpenSearch element, and all three
        /// stay 0 for a single-entry document.
        /// </summary>
        private long startIndex;
        private long totalResults;
        private long itemsPerPage;
        /// <summary>
        /// True only when the document root was a single entry rather than a feed.
        /// </summary>
        private bool isEntry;

        public bool IsEntry
        {
            get
            {
                return isEntry;
            }
        }

        public long StartIndex
        {
            get
            {
                return startIndex;
            }
        }

        public long TotalResults
        {
            get
            {
                return totalResults;
            }
        }

        public long ItemsPerPage
        {
            get
            {
                return itemsPerPage;
            }
        }

        public List<AtomEntry> Entries
        {
            get
            {
                return entryList;
            }
        }

        internal static AtomFeed LoadXml(XmlDocument xmlDocument)
        {
            AtomFeed atomFeed = new AtomFeed();
            atomFeed.xmlDocument = xmlDocument;
            XmlElement rootElement = xmlDocument.DocumentElement;

            // A lone entry is still returned inside a feed, so callers read both shapes through
            // Entries.
            if (AtomUtil.IsAtomElement(rootElement, "entry"))
            {
                AtomEntry entry = AtomEntry.LoadXml(rootElement);
                atomFeed.entryList.Add(entry);
                atomFeed.isEntry = true;
            }
            else if (AtomUtil.IsAtomElement(rootElement, "feed"))
            {
                // Only direct children of the feed are examined; entries or counters nested deeper
                // are not read.
                XmlNodeList nodes = rootElement.ChildNodes;
                foreach (XmlNode node in nodes)
                {
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        XmlElement element = (XmlElement)node;
                        if (AtomUtil.IsAtomElement(element, "entry"))
                        {
                            AtomEntry entry = AtomEntry.LoadXml(element);
                            atomFeed.entryList.Add(entry);
                        }
                        else if (AtomUtil.IsOpenSearchElement(element, "totalResults"))
                        {
                            // long.Parse throws FormatException when a counter's text is not a
                            // whole number, which aborts the whole load.
                            atomFeed.totalResults = long.Parse(element.InnerText);
                        }
                        else if (AtomUtil.IsOpenSearchElement(element, "itemsPerPage"))
                        {
                            atomFeed.itemsPerPage = long.Parse(element.InnerText);
                        }
                        else if (AtomUtil.IsOpenSearchElement(element, "startIndex"))
                        {
                            atomFeed.startIndex = long.Parse(element.InnerText);
                        }
                    }
                }
            }
            else
            {
                throw new InvalidOperationException("Not a Atom feed");
            }

            return atomFeed;
        }
    }
}

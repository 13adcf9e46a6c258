/*
 * Exposes an API response's status and body as a raw stream, text, XML or Atom objects. Each
 * parsed form goes through ResponseText, which reads the whole body and closes the response. Only
 * one body accessor can therefore be used per response. ResponseStream leaves closing to the
 * caller.
 */
using System.Net;
using System.IO;
using System.Xml;
using RenleTec.API.Client.Atom;

namespace RenleTec.API.Client
{
    public class RenleTecHttpResponse
    {
        private HttpWebResponse res;

        internal RenleTecHttpResponse(HttpWebResponse res)
        {
            this.res = res;
        }

        public HttpStatusCode StatusCode
        {
            get
            {
                return res.StatusCode;
            }
        }

        public Stream ResponseStream
        {
            get
            {
                return res.GetResponseStream();
            }
        }

        public string ResponseText
        {
            get
            {
                Stream resStream = res.GetResponseStream();
                StreamReader bodyReader = new StreamReader(resStream);
                string text = bodyReader.ReadToEnd();
                // The body is read: release the connection.
                res.Close();
                return text;
            }
        }

        public XmlDocument ResponseXml
        {
            get
            {
                XmlDocument xmlResponse = new XmlDocument();
                // A null resolver stops the parser from fetching external DTDs or entities.
                xmlResponse.XmlResolver = null;
                xmlResponse.LoadXml(ResponseText);
                return xmlResponse;
            }
        }

        public AtomFeed ResponseAtomFeed
        {
            get
            {
                return AtomFeed.LoadXml(ResponseXml);
            }
        }

        public AtomEntry ResponseAtomEntry
        {
            get
            {
                // Takes the root element as an entry without checking its name; ResponseAtomFeed,
                // by contrast, rejects unknown roots.
                return AtomEntry.LoadXml(ResponseXml.DocumentElement);
            }
        }

        /// <summary>
        /// Needed when the body is never read through ResponseText, for example after checking only
        /// the status.
        /// </summary>
        public void Close()
        {
            res.Close();
        }
    }
}

// Stands in for the online spreadsheet service: a loopback HTTP server that serves its REST Atom
// API (auth/, rest/1/), the grid commands (cmd/json), change events (eventd/) and the version
// file (version.txt) from one in-memory state.
// Run: mono RenleTecServer.exe <port> [seed.json]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;

namespace RenleTecServer
{
    class Req
    {
        public string Method, Base, ContentType, Slug, Cookie, TokenHeader;
        public string[] Path;
        public NameValueCollection Query;
        public byte[] Body;
        public Token Token;

        public Req(HttpListenerRequest r)
        {
            Method = r.HttpMethod;
            Base = "http://" + r.Url.Authority + "/";
            string raw = r.RawUrl;
            int q = raw.IndexOf('?');
            Query = HttpUtility.ParseQueryString(q < 0 ? "" : raw.Substring(q + 1));
            Path = (q < 0 ? raw : raw.Substring(0, q)).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(Uri.UnescapeDataString).ToArray();
            ContentType = r.ContentType ?? "";
            Slug = r.Headers["Slug"];
            Cookie = r.Headers["Cookie"];
            MemoryStream m = new MemoryStream();
            r.InputStream.CopyTo(m);
            Body = m.ToArray();
            TokenHeader = r.Headers["X-RenleTec-Authorization"];
        }

        public string Text { get { return Encoding.UTF8.GetString(Body); } }

        public string Param(string name)
        {
            string v = Query[name];
            if (v == null) throw new ServiceError(399, "Missing parameter " + name);
            return v;
        }
    }

    class Reply
    {
        public int Status = 200;
        public string ContentType = "text/plain; charset=utf-8";
        public byte[] Body;
        public string SetCookie;

        public static Reply Text(string s, int status = 200)
        {
            return new Reply { Status = status, Body = Encoding.UTF8.GetBytes(s) };
        }
    }

    /// <summary>An Atom entry; dotted keys such as "owner.organisation" are written nested.</summary>
    class Entry
    {
        public string Id, Title, EditPath;
        public DateTime Updated = DateTime.UtcNow;
        public List<KeyValuePair<string, string>> Values = new List<KeyValuePair<string, string>>();

        public Entry(string type, string path, string title)
        {
            Id = type + ":" + path;
            EditPath = type + "/" + path;
            Title = title;
        }

        public Entry Add(string key, object value)
        {
            string s = value is bool ? ((bool)value ? "1" : "0") : Convert.ToString(value, Store.Inv);
            Values.Add(new KeyValuePair<string, string>(key, s));
            return this;
        }
    }

    static class Program
    {
        public const string AtomNS = "http://www.w3.org/2005/Atom";
        public const string ServiceNS = "http://www.renletec.com/schemas/2007";
        public const string OpenSearchNS = "http://a9.com/-/spec/opensearch/1.1/";

        static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            Store.Load(args.Length > 1 ? args[1] : System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json"));
            HttpListener listener = new HttpListener();
            string prefix = "http://" + IPAddress.Loopback + ":" + port + "/";
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("RenleTecServer listening on " + prefix);
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                new Thread(() => Handle(ctx)) { IsBackground = true }.Start();
            }
        }

        static void Handle(HttpListenerContext ctx)
        {
            Reply reply;
            try
            {
                Req req = new Req(ctx.Request);
                lock (Store.Lock)
                {
                    string first = req.Path.Length > 0 ? req.Path[0] : "";
                    if (first == "cmd") reply = Grid.Commands(req);
                    else if (first == "eventd") reply = Grid.Events(req);
                    else if (first == "version.txt") reply = Reply.Text(string.Join("\n", Store.Version));
                    else reply = Rest.Handle(req);
                }
            }
            catch (ServiceError e)
            {
                reply = Error(e.Code, e.Message);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                reply = Error(999, e.Message);
            }
            try
            {
                HttpListenerResponse res = ctx.Response;
                res.StatusCode = reply.Status;
                res.KeepAlive = false;
                res.ContentType = reply.ContentType;
                res.AddHeader("X-RenleTec-API-Version", "1");
                if (reply.SetCookie != null) res.AppendHeader("Set-Cookie", "renletec_session=" + reply.SetCookie + "; path=/");
                res.ContentLength64 = reply.Body.Length;
                res.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                res.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Reply not sent: " + e.Message);
            }
        }

        static Reply Error(int code, string message)
        {
            int status = code == 104 ? 403 : code == 404 ? 404 : code == 312 ? 409 : code == 999 ? 500 : code < 200 && code != 102 ? 401 : 400;
            return Reply.Text(code + " " + message, status);
        }

        public static Reply Atom(Req req, Entry e, int status = 200)
        {
            return Xml(w => WriteEntry(w, req, e, true), status);
        }

        public static Reply Feed(Req req, string title, IEnumerable<Entry> entries)
        {
            List<Entry> list = entries.ToList();
            return Xml(w =>
            {
                w.WriteStartElement("feed", AtomNS);
                Namespaces(w);
                w.WriteElementString("id", AtomNS, req.Base + string.Join("/", req.Path.Select(Store.Esc)));
                w.WriteElementString("title", AtomNS, title);
                w.WriteElementString("updated", AtomNS, Time(DateTime.UtcNow));
                w.WriteElementString("totalResults", OpenSearchNS, list.Count.ToString());
                w.WriteElementString("itemsPerPage", OpenSearchNS, list.Count.ToString());
                w.WriteElementString("startIndex", OpenSearchNS, "1");
                foreach (Entry e in list) WriteEntry(w, req, e, false);
                w.WriteEndElement();
            }, 200);
        }

        static void Namespaces(XmlWriter w)
        {
            w.WriteAttributeString("xmlns", "eg", null, ServiceNS);
            w.WriteAttributeString("xmlns", "opensearch", null, OpenSearchNS);
        }

        static Reply Xml(Action<XmlWriter> write, int status)
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
                write(w);
            Reply r = Reply.Text(sb.ToString(), status);
            r.ContentType = "application/atom+xml; charset=utf-8";
            return r;
        }

        static void WriteEntry(XmlWriter w, Req req, Entry e, bool root)
        {
            w.WriteStartElement("entry", AtomNS);
            if (root) Namespaces(w);
            w.WriteElementString("id", AtomNS, e.Id);
            w.WriteElementString("title", AtomNS, e.Title);
            w.WriteElementString("updated", AtomNS, Time(e.Updated));
            w.WriteStartElement("link", AtomNS);
            w.WriteAttributeString("rel", "edit");
            w.WriteAttributeString("href", req.Base + "rest/1/" + e.EditPath);
            w.WriteEndElement();
            string group = null;
            foreach (KeyValuePair<string, string> kv in e.Values)
            {
                int dot = kv.Key.IndexOf('.');
                string g = dot < 0 ? null : kv.Key.Substring(0, dot);
                if (g != group)
                {
                    if (group != null) w.WriteEndElement();
                    if (g != null) w.WriteStartElement("eg", g, ServiceNS);
                    group = g;
                }
                w.WriteElementString("eg", kv.Key.Substring(dot + 1), ServiceNS, kv.Value ?? "");
            }
            if (group != null) w.WriteEndElement();
            w.WriteEndElement();
        }

        public static string Time(DateTime t) { return t.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", Store.Inv); }

        /// <summary>The service-namespace values of a posted entry, nested ones as dotted keys.</summary>
        public static Dictionary<string, string> ReadEntry(Req req)
        {
            XmlDocument doc = new XmlDocument { XmlResolver = null };
            try { doc.LoadXml(req.Text); }
            catch (XmlException e) { throw new ServiceError(313, "XML parsing error: " + e.Message); }
            Dictionary<string, string> values = new Dictionary<string, string>();
            Flatten(doc.DocumentElement, "", values);
            return values;
        }

        static void Flatten(XmlElement e, string prefix, Dictionary<string, string> values)
        {
            foreach (XmlElement c in e.ChildNodes.OfType<XmlElement>().Where(c => c.NamespaceURI == ServiceNS))
            {
                if (c.ChildNodes.OfType<XmlElement>().Any()) Flatten(c, prefix + c.LocalName + ".", values);
                else values[prefix + c.LocalName] = c.InnerText;
            }
        }
    }
}

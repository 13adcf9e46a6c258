/*
 * Wraps one HttpWebRequest to the API. The constructor appends the app id to the query and fixes
 * the connection settings. The caller may then set a token, content type and body, and GetResponse
 * sends everything and wraps the result. Proxy and credentials are static and copied into each
 * request at construction. Error responses that carry the API's version header come back as
 * ordinary responses, so callers must check StatusCode themselves.
 */
using System;
using System.Text;
using System.Web;
using System.Net;
using System.IO;
using System.Net.Cache;

namespace RenleTec.API.Client
{
    class RenleTecHttpRequest
    {
        private string apiToken;
        private string appId;
        private HttpWebRequest req;
        private Stream requestBodyStream;

        /// <summary>
        /// Shared by every request in the process; set them before creating requests.
        /// </summary>
        private static IWebProxy proxy;
        private static ICredentials credentials;

        public RenleTecHttpRequest(string method, Uri uri, string appId)
        {
            if (uri.Query == "")
            {
                uri = new Uri(uri.ToString() + "?app=" + appId);
            }
            else
            {
                uri = new Uri(uri.ToString() + "&app=" + appId);
            }

            req = (HttpWebRequest) WebRequest.Create(uri);
            req.Accept = "";
            req.Method = method;
            // Each request uses its own connection over HTTP/1.0, with no caching, pipelining,
            // chunked body or 100-continue wait.
            req.KeepAlive = false;
            req.ServicePoint.Expect100Continue = false;
            // The static values are read here, so changing Proxy or Credentials later affects only
            // requests created afterwards.
            req.Proxy = proxy;
            req.Credentials = credentials;
            req.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
            req.Pipelined = false;
            req.SendChunked = false;
            req.ProtocolVersion = new Version(1, 0);
            this.appId = appId;
        }

        public static IWebProxy Proxy
        {
            get
            {
                return proxy;
            }
            set
            {
                proxy = value;
            }
        }

        public static ICredentials Credentials
        {
            get
            {
                return credentials;
            }
            set
            {
                credentials = value;
            }
        }

        public string ApiToken
        {
            get
            {
                return apiToken;
            }
            set
            {
                apiToken = value;
            }
        }

        public string AppId
        {
            get
            {
                return appId;
            }
        }

        public WebHeaderCollection Headers
        {
            get
            {
                return req.Headers;
            }
        }

        public string Method
        {
            get
            {
                return req.Method;
            }
        }

        public Uri RequestUri
        {
            get
            {
                return req.RequestUri;
            }
        }

        public string ContentType
        {
            get
            {
                return req.ContentType;
            }
            set
            {
                req.ContentType = value;
            }
        }

        public Stream RequestBodyStream
        {
            get
            {
                return requestBodyStream;
            }
        }

        /// <summary>
        /// Each SetRequestBody overload replaces the previous body; nothing is sent until
        /// GetResponse.
        /// </summary>
        public void SetRequestBody(byte[] value)
        {
            requestBodyStream = new MemoryStream(value);
        }

        public void SetRequestBody(string value)
        {
            // Strings are sent as UTF-8 bytes, and an empty string gives an empty body stream.
            UTF8Encoding encoding = new UTF8Encoding();
            Byte[] bytes = encoding.GetBytes(value);
            requestBodyStream = new MemoryStream(bytes);
        }

        /// <summary>
        /// The stream is read from its current position and is neither rewound nor closed by this
        /// class.
        /// </summary>
        public void SetRequestBody(Stream stream)
        {
            requestBodyStream = stream;
        }

        public RenleTecHttpResponse GetResponse()
        {
            // A null token sends no authorization header; Set replaces any earlier value under
            // that header name.
            if (apiToken != null)
            {
                Headers.Set("X-RenleTec-Authorization", apiToken);
            }

            // A body is sent only for POST and PUT; a body set for any other method is ignored.
            if (Method == "POST" || Method == "PUT")
            {
                if (requestBodyStream != null)
                {
                    Stream stream = req.GetRequestStream();
                    // Copies in 1 MiB chunks until Read returns 0. The request stream must be
                    // closed before GetResponse is called.
                    byte[] buffer = new byte[1024*1024];
                    int length;
                    while ( (length = requestBodyStream.Read(buffer, 0, buffer.Length)) > 0 )
                    {
                        stream.Write(buffer, 0, length);
                    }
                    stream.Close();
                }
            }

            HttpWebResponse res = null;
            try
            {
                res = (HttpWebResponse)req.GetResponse();
            }
            catch (WebException wex)
            {
                res = (HttpWebResponse)wex.Response;
                if (res == null || wex.Response.Headers.Get("X-RenleTec-API-Version") == null)
                {
                    throw wex;
                }
            }
            return new RenleTecHttpResponse(res);
        }
    }
}

using System;
using System.IO;
using System.Net;
using System.Threading;
using log4net;

namespace EvbeDex.RenleTec
{
    /// <summary>
    /// Long-polls the event URL of one book revision on its own thread. The server holds each
    /// poll until the book changes or a time-out passes, and answers with the latest sequence
    /// number, which the next poll waits beyond; OnDisconnect is called each time a poll returns,
    /// until Stop.
    /// </summary>
    public class EventdListener
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(EventdListener));

        private const int RETRY_MILISECONDS = 5000;

        public delegate void DisconnectHandler(double bookRevId);
        public DisconnectHandler OnDisconnect;

        private URLInfo eventdURL;
        private double bookRevId;
        private Thread listenerThread;
        private volatile bool running = false;
        private volatile HttpWebRequest pollRequest;

        public EventdListener(URLInfo eventdURL, double bookRevId)
        {
            this.eventdURL = eventdURL;
            this.bookRevId = bookRevId;
        }

        public void Start()
        {
            if (running)
                return;
            running = true;
            listenerThread = new Thread(new ThreadStart(listen));
            listenerThread.IsBackground = true;
            listenerThread.Start();
        }

        /// <summary>
        /// Aborts the poll in progress, so the thread ends without calling OnDisconnect.
        /// </summary>
        public void Stop()
        {
            running = false;
            HttpWebRequest request = pollRequest;
            if (request != null)
                request.Abort();
        }

        private void listen()
        {
            string after = null;
            while (running)
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(
                        eventdURL.URL + bookRevId + (after != null ? "?after=" + after : ""));
                    request.KeepAlive = false;
                    request.Credentials = eventdURL.GetNetworkCredential();
                    request.Proxy = GlobalProxySelection.Select;
                    pollRequest = request;
                    if (!running)
                        break;

                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        string latestSeq = reader.ReadToEnd().Trim();
                        long seq;
                        after = long.TryParse(latestSeq, out seq) ? latestSeq : null;
                    }

                    if (running && OnDisconnect != null)
                        OnDisconnect(bookRevId);
                }
                catch (Exception e)
                {
                    if (!running)
                        break;
                    logger.Warn("Event listener of bookRevId " + bookRevId + " failed :: " + e.Message);
                    after = null;
                    Thread.Sleep(RETRY_MILISECONDS);
                }
            }
            pollRequest = null;
        }
    }
}

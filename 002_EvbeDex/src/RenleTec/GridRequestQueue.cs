/*
 * Batches queued requests and posts each batch to the RenleTec server as one JSON request, on a
 * loop run by whoever calls startProcessorThread. Enqueue adds requests to an AsyncQueue. The loop
 * drains everything queued, merges the commands into one new Request and passes it to
 * ProcessRequest. ProcessRequest sends it through network.Call, keeps the session cookie in the
 * shared EditGridSession and hands the parsed command responses back to the request. Stop queues a
 * null marker that ends the loop once the commands queued before it are sent; failures either
 * retry or end the loop.
 */
using System;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using log4net;
using Newtonsoft.Json;

namespace EvbeDex.RenleTec {
    public class GridRequestQueue {
        private static readonly ILog logger = LogManager.GetLogger(typeof(GridRequestQueue));

        /// <summary>
        /// Shared session state: ProcessRequest reads its HttpSessionId to send the cookie and
        /// fills it in from the first response that sets one.
        /// </summary>
        private EditGridSession egSession;
        private AsyncQueue queue;
        private URLInfo renletecURL;
        /// <summary>
        /// Every post runs inside this object's Call; its ConnectionFailureException ends the
        /// processor loop.
        /// </summary>
        private Network network;

        // This request is used when the request processor fails due to a connection problem and 
        // needs to be retried after sometime.
        private Request retryRequest = null;

        public GridRequestQueue(EditGridSession egSession, URLInfo renletecURL, Network network) {
            this.egSession = egSession;
            this.network = network;
            this.queue = new AsyncQueue();
            this.renletecURL = renletecURL;
        }

        public void Enqueue(Request request) {
            queue.Enqueue(request);
        }

        /// <summary>
        /// Because the loop stops reading the drained list at the marker, requests queued after
        /// Stop in the same drain are not sent.
        /// </summary>
        public void Stop() {
            queue.Enqueue(null);
        }

        public void startProcessorThread() {
            logger.Info("Grid Request Queue Processor started.");
            bool stopping = false;
            while (true) {
                Request request;

                // The field is set before sending and cleared only on success, and each failure
                // path returns. If this method is called again after such a return, the unsent
                // merged request is sent before anything new is drained.
                if (retryRequest != null) {
                    request = retryRequest;
                }
                else {
                    // One Request collects the commands of every drained request, so a whole drain
                    // goes out in a single post.
                    request = new Request();

                    List<object> requestList = queue.DequeueAll();
                    logger.Debug("Request list contains " + requestList.Count + " items");
                    for (int i = 0; i < requestList.Count; i++) {
                        // A null entry is the stop marker from Stop; commands merged before it in
                        // the same batch are still sent.
                        if (requestList[i] == null) {
                            stopping = true;
                            break;
                        }
                        Request r = (Request)requestList[i];
                        List<Command> commandList = r.GetAllCommands();
                        // Requests with a null or empty command list add nothing to the batch.
                        if (commandList == null || commandList.Count <= 0) continue;
                        request.addCommands(r.GetAllCommands());
                    }
                    // For example, Stop on an empty queue drains [null], which sets stopping with
                    // zero commands, so the loop exits without posting.
                    if (stopping && request.GetAllCommands().Count == 0)
                        request = null;
                }
                // Kept before sending so the batch survives a failed return.
                retryRequest = request;

                if (request == null) {
                    logger.Info("Stopping grid reqeuest queue processor..");
                    return; // imply the thread to exit.
                }

                // Number of failed attempts so far; at most 5 are made.
                int attempts = 0;

                // Resends the same merged request until it succeeds or a failure ends the loop.
                while (true) {
                    try {
                        ProcessRequest(request);
                        retryRequest = null;
                        if (stopping) {
                            logger.Info("Stopping grid reqeuest queue processor..");
                            return;
                        }
                        break; //request successfull, do not retry.
                    }
                    catch (WebException e) {
                        bool failure = false;
                        // Only HTTP error statuses other than 401 and 407 are retried. A 500, for
                        // example, gets five attempts with a 5 second wait after each of the first
                        // four, and the fifth failure is reported.
                        if (e.Status.Equals(WebExceptionStatus.ProtocolError)) {
                            HttpWebResponse errorResponse = (HttpWebResponse)e.Response;
                            if (errorResponse.StatusCode != HttpStatusCode.ProxyAuthenticationRequired
                                 && errorResponse.StatusCode != HttpStatusCode.Unauthorized) {
                                logger.Warn("Unable to connect to RenleTec Server: " + e.Message);

                                if (++attempts >= 5) {
                                    failure = true;
                                }
                                else {
                                    // On the assumption that the failure is temporary wait for some time and try again.
                                    Thread.Sleep(5000);
                                }
                            }
                            else {
                                // Authentication errors fail at once, since repeating the same
                                // credentials would not change the answer.
                                failure = true;
                            }
                        }
                        else {
                            // Non-protocol statuses, such as timeouts, fail without a retry.
                            failure = true;
                        }

                        if (failure) {
                            // The failure goes to the merged request, and requests still queued
                            // stay unprocessed.
                            request.HandleFailure(e.Message);
                            return;
                        }
                    }
                    catch (Network.ConnectionFailureException e) {
                        request.HandleFailure(e.Message);
                        return;
                    }
                }
            }
        }
        
        /// <summary>
        /// Errors from the post come back as WebException or ConnectionFailureException and are
        /// handled by the caller's retry logic.
        /// </summary>
        private void ProcessRequest(Request request) {
            string requestContent = request.ComposeRequest();
            logger.Debug("Process :: " + requestContent);

            this.network.Call(delegate() {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(
                    renletecURL.URL + "cmd/json");

                httpWebRequest.Accept = "";
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "";
                httpWebRequest.KeepAlive = false;
                httpWebRequest.PreAuthenticate = true;
                httpWebRequest.ProtocolVersion = HttpVersion.Version10;
                // The length is counted in UTF-8 bytes, not characters, and must match the bytes
                // written below.
                httpWebRequest.ContentLength = Encoding.UTF8.GetByteCount(requestContent);
                httpWebRequest.Credentials = renletecURL.GetNetworkCredential();
                httpWebRequest.Proxy = GlobalProxySelection.Select;

                // The first post goes without a cookie and learns the session id from its
                // response.
                if (egSession.HttpSessionId != null) {
                    Uri url = new Uri(renletecURL.URL);
                    CookieContainer cookies = new CookieContainer();
                    string sessionInfo = "renletec_session=" + egSession.HttpSessionId + "; path=/";
                    cookies.SetCookies(url, sessionInfo);
                    httpWebRequest.CookieContainer = cookies;
                }

                httpWebRequest.GetRequestStream().Write(Encoding.UTF8.GetBytes(requestContent),
                    0, Encoding.UTF8.GetByteCount(requestContent));
                httpWebRequest.GetRequestStream().Close();

                HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse();

                // Handle session information.
                string setCookie = response.GetResponseHeader("Set-Cookie");
                // The id is captured only while none is held, so later Set-Cookie values are
                // ignored.
                if (egSession.HttpSessionId == null && setCookie.Contains("renletec_session=")) {
                    // Index 1 is the text after the cookie name. For "renletec_session=abc;
                    // path=/" the split gives "abc; path=/", and the split on ';' below leaves
                    // "abc".
                    setCookie = setCookie.Split(new string[] { "renletec_session=" }, StringSplitOptions.None)[1];
                    egSession.HttpSessionId = setCookie.Split(new char[] { ';' })[0];
                }

                using (Stream dataStream = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(dataStream)) {
                    string responseContent = reader.ReadToEnd();
                    logger.Debug("response: " + responseContent);

                    // The first and last characters of the body are dropped before parsing, so an
                    // n-character body parses characters 1 to n-2.
                    JavaScriptObject o = (JavaScriptObject) JavaScriptConvert.DeserializeObject(
                        responseContent.Substring(1, responseContent.Length - 2));
                    // On success the response for a request will come as a JSON object with commands list being a JSON Array.
                    JavaScriptArray commandArray = (JavaScriptArray)o["commandResponses"];

                    // The merged request receives the responses for all the commands that were
                    // combined into it.
                    request.HandleResponse(commandArray);
                }
            });

        }
    }
}

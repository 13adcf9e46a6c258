/*
 * Holds one client session to the grid server. Connect builds a RenleTecService, starts a thread
 * that drains GridRequestQueue plus a watcher that calls Disconnect when that thread dies,
 * restarts any per-workbook EventdListeners, authenticates with a stored auth key or anonymously,
 * and then checks the version. For each bookRevId, delegateTable holds a DelegatePair with its
 * listener, the last seen sequence number and a combined handler. RequestLatestChanges queues a
 * SheetDiff command for changes after that number and routes the reply to the handler. Query
 * methods go through apiService.Call and mostly turn RenleTecServiceException into empty results
 * or status strings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Threading;
using RenleTec.API.Client;
using Newtonsoft.Json;
using log4net;
using EvbeDex;
using System.Net;
using System.IO;
using EvbeDex.RenleTec;

namespace EvbeDex.RenleTec
{
    public class EditGridSession
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(EditGridSession));

        /// <summary>
        /// Status strings returned by LoginUser, LogoutCurrentUser and UnlockWorkbook instead of
        /// throwing.
        /// </summary>
        public const string OPERATION_SUCCESS = "Operation Success";
        public const string OPERATION_FAILED = "Operation Failed";
        public const string PASSWORD_INCORRECT = "Password Incorrect";

        /// <summary>
        /// Set true only at the very end of Connect and false at the end of Disconnect. Disconnect
        /// returns at once while this is false.
        /// </summary>
        public bool Connected = false;
        
        public delegate void ConnectedHandler();
        /// <summary>
        /// OnConnected is raised by Connect before Connected becomes true, and OnDisconnected by
        /// Disconnect before it becomes false, so handlers still see the old state.
        /// </summary>
        public ConnectedHandler OnConnected;

        public delegate void DisconnectedHandler();
        public ConnectedHandler OnDisconnected;

        public delegate void LoginHandler();
        /// <summary>
        /// In Connect this is raised on the calling thread. LoginUser raises it through BeginInvoke
        /// on a thread-pool thread, so handlers must not assume a UI thread.
        /// </summary>
        public LoginHandler OnUserLogin;

        public delegate void LogoutHandler();
        public LogoutHandler OnUserLogout;

        /// <summary>
        /// isUserLoggedIn reads this instance's CurrentUser, while login and logout write the
        /// fields of EditGridExcelAddin.Session.
        /// </summary>
        public string HttpSessionId;
        public User CurrentUser;
        
        /// <summary>
        /// Starts from the settings value and is replaced by the service's BaseUri each time a
        /// service is built.
        /// </summary>
        public string EditGridBaseURI = Properties.Settings.Default.EditGridURL;
        
        /// <summary>
        /// Null until Connect runs, so every method that uses it requires Connect first. LoginUser
        /// and LogoutCurrentUser replace it with new instances.
        /// </summary>
        private RenleTecService EditGridService = null;
        /// <summary>
        /// Becomes true when LoginUser builds a service on the SSL URL for an organisation other
        /// than "user", and is reset by LogoutCurrentUser.
        /// </summary>
        public bool usingSSL = false;
        
        private GridRequestQueue gridRequestQueue;
        /// <summary>
        /// Maps a boxed double bookRevId to its DelegatePair. Entries are added once and never
        /// removed, so listeners survive disconnects.
        /// </summary>
        private Hashtable delegateTable;
        
        private URLInfo editgridURL;
        private URLInfo editgridSslURL;
        private URLInfo eventdURL;
        private URLInfo versionCheckingURL;

        public EditGridApiService apiService;
        private Network network;

        /// <summary>
        /// Ties a bookRevId's EventdListener to the last sequence number seen and the multicast
        /// handler that receives SheetDiff replies.
        /// </summary>
        private class DelegatePair
        {
            public long sequenceNo = 0;
            public EventdListener EventdListener;
            public Command.JsonHandler Handler;

            public DelegatePair(EventdListener eventdListener, long seq)
            {
                this.EventdListener = eventdListener;
                this.sequenceNo = seq;
                // This handler is added first, so in the multicast chain it always runs before any
                // subscriber. The sequence number is therefore already advanced when subscribers
                // see the reply.
                this.Handler += (jsonResponse) =>
                {
                    JavaScriptArray subCmds = (JavaScriptArray)jsonResponse["subCommands"];
                    foreach (JavaScriptObject subCmd in subCmds)
                    {
                        long subId = (long)subCmd["type"];
                        // For each sub-command whose type is 14, the seq field is recorded. If
                        // several are present, the last one wins.
                        if (subId == 14L)
                        {
                            sequenceNo = (long)subCmd["seq"];
                        }
                    }
                };
            }
        }

        public EditGridSession(URLInfo editgridURL, URLInfo eventdURL, URLInfo editgridSslURL, URLInfo versionCheckingURL)
        {
            // Disconnect is given as the unreachable-host callback, so network failures tear the
            // session down.
            this.network = new Network(new Network.OnHostNotReachableHandler(Disconnect));
            this.editgridURL = editgridURL;
            this.eventdURL = eventdURL;
            this.editgridSslURL = editgridSslURL;
            this.versionCheckingURL = versionCheckingURL;
            this.delegateTable = new Hashtable();
            this.gridRequestQueue = new GridRequestQueue(this, editgridURL, network);
            this.apiService = new EditGridApiService(network);
        }

        private Thread gridQueueProcessorThread;

        public void Connect()
        {
            logger.Info("Connecting to server :: " + editgridURL.URL);

            // ServicePointManager settings are process-wide and affect every HTTP connection in
            // the add-in, not just this session's.
            System.Net.ServicePointManager.Expect100Continue = false;
            System.Net.ServicePointManager.DefaultConnectionLimit = EditGridExcelAddin.MAX_CONNECTION_LIMIT;

            network.Call( ()  => {
                EditGridService = new RenleTecService( EvbeDex.Properties.Settings.Default.EditGridAppKey, new Uri(editgridURL.URL));
                // Credentials is assigned through the type name, so it is static and applies to
                // every RenleTecService instance, including ones built later by login.
                RenleTecService.Credentials = editgridURL.GetNetworkCredential();
                EditGridBaseURI = EditGridService.BaseUri.AbsoluteUri;
            });

            // A processor left running by a failed Connect is reused: one stop marker ends only one.
            if (gridQueueProcessorThread == null || !gridQueueProcessorThread.IsAlive)
            {
                // startProcessorThread keeps running until gridRequestQueue.Stop is called from
                // Disconnect.
                gridQueueProcessorThread = new Thread(new ThreadStart(gridRequestQueue.startProcessorThread));
                gridQueueProcessorThread.Start();

                // The watcher polls the processor thread and disconnects the session once it ends.
                Thread checkAliveStatusThread = new Thread(new ThreadStart(checkAliveStatus));
                checkAliveStatusThread.Start();
            }

            // On reconnect, this restarts the listeners that earlier subscriptions registered and
            // Disconnect stopped.
            foreach (DelegatePair pair in delegateTable.Values)
            {
                pair.EventdListener.Start();
            }

            // A non-empty stored auth key is tried first. On any RenleTecServiceException the
            // session falls back to anonymous Authenticate, and the key is cleared and saved only
            // when the error type is InvalidAuthKey.
            if (EvbeDex.Properties.Settings.Default.EditGridAuthKey != null && !EvbeDex.Properties.Settings.Default.EditGridAuthKey.Equals(string.Empty))
            {
                network.Call(() =>
                {
                    try
                    {
                        EditGridService.Authenticate(EvbeDex.Properties.Settings.Default.EditGridAuthKey);
                        User me = EditGridService.GetAuthenticatedUser();
                        EditGridExcelAddin.Session.CurrentUser = me;
                        EditGridExcelAddin.Session.HttpSessionId = EditGridService.ApiToken;
                        if (OnUserLogin != null) OnUserLogin();
                    }
                    catch (RenleTecServiceException e)
                    {
                        if (e.Type.Equals(RenleTecServiceExceptionType.InvalidAuthKey))
                        {
                            EvbeDex.Properties.Settings.Default.EditGridAuthKey = "";
                            EvbeDex.Properties.Settings.Default.Save();
                        }
                        EditGridService.Authenticate();
                    }
                });
            }
            else
            {
                network.Call( () =>
                {
                    EditGridService.Authenticate();
                });
            }

            if (OnConnected != null) OnConnected();

            this.Connected = true;

            logger.Info("Connected!");

            logger.Info("Going to check version number");
            // The version check runs synchronously and may show a modal dialog, so Connect does
            // not return until that dialog closes.
            checkVersion();
        }

        /// <summary>
        /// The response is read as newline-separated lines: 0 is the latest version, 1 is "true"
        /// for a forced upgrade, 2 is the info site, and 3 to 5 are the download site, IP and port.
        /// A reply with fewer than six lines throws IndexOutOfRangeException inside network.Call.
        /// </summary>
        private void checkVersion()
        {
            network.Call(() =>
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(versionCheckingURL.URL);
                httpWebRequest.Accept = "";
                httpWebRequest.Method = "GET";
                httpWebRequest.ContentType = "";
                httpWebRequest.KeepAlive = false;
                httpWebRequest.PreAuthenticate = true;
                httpWebRequest.ProtocolVersion = HttpVersion.Version10;
                httpWebRequest.ContentLength = UTF8Encoding.UTF8.GetByteCount("");
                httpWebRequest.Credentials = versionCheckingURL.GetNetworkCredential();
                httpWebRequest.Proxy = GlobalProxySelection.Select;

                // Get the response.
                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                Stream responseStream = httpWebResponse.GetResponseStream();
                StreamReader readStream = new StreamReader(responseStream);
                string currentVersion = EvbeDex.Properties.Settings.Default.versionNumber;
                string latestVersion = currentVersion;
                string infoSite = "";
                string downloadSite = "";
                string downloadSiteIP = "";
                string downloadSitePort = "";
                bool forceUpgrade = false;
                using (readStream)
                {
                    string data = readStream.ReadToEnd();
                    string[] versionFromRepo = data.Split('\n');
                    latestVersion = versionFromRepo[0];
                    forceUpgrade = (versionFromRepo[1].Trim().Equals("true"));
                    infoSite = versionFromRepo[2];
                    downloadSite = versionFromRepo[3];
                    downloadSiteIP = versionFromRepo[4];
                    downloadSitePort = versionFromRepo[5];
                    logger.Debug("version :: " + latestVersion);
                    logger.Debug("infosite :: " + infoSite);
                    logger.Debug("download site :: " + downloadSite + " (" + downloadSiteIP + ":" + downloadSitePort + ")");
                }
                // Only the latest version is trimmed, which strips a trailing carriage return left
                // by splitting on '\n'. For example, "1.2\r" matches a current "1.2", and no
                // dialog is shown.
                if (!currentVersion.Equals(latestVersion.Trim()))
                {
                    URLInfo newerVersionURL = new URLInfo(downloadSite, downloadSiteIP, downloadSitePort);
                    DownloadNewerVersionForm downloadNewerVersionForm = new DownloadNewerVersionForm(latestVersion, forceUpgrade, newerVersionURL, infoSite);
                    downloadNewerVersionForm.ShowDialog();
                }
            });
        }

        /// <summary>
        /// Polls every 5 seconds. When the processor exits, whether after Stop or on its own,
        /// Disconnect runs, and it does nothing if the session is already disconnected.
        /// </summary>
        private void checkAliveStatus()
        {
            while (gridQueueProcessorThread.IsAlive)
            {
                Thread.Sleep(5000);
            }

            logger.Warn("Processor thread is dead.");
            Disconnect();
        }

        public void Disconnect()
        {
            if (!Connected)
                return;

            logger.Info("Disconnecting from server.....");
            // Stop then Join waits for the processor to finish before listeners are stopped and
            // handlers are told.
            if (gridQueueProcessorThread.IsAlive)
            {
                gridRequestQueue.Stop();
                gridQueueProcessorThread.Join();
            }

            // Listeners are stopped but left in delegateTable, so the next Connect starts them
            // again.
            foreach (DelegatePair pair in delegateTable.Values)
            {
                pair.EventdListener.Stop();
            }


            if (OnDisconnected != null) OnDisconnected();

            this.Connected = false;

            logger.Info("Disconnected!");
        }

        /// <summary>
        /// An unknown bookRevId is ignored rather than creating an entry.
        /// </summary>
        public void UpdateSequenceNo(double bookRevId, long seqNo)
        {
            if (delegateTable.Contains(bookRevId))
            {
                DelegatePair pair = (DelegatePair)delegateTable[bookRevId];
                pair.sequenceNo = seqNo;
            }
        }

        /// <summary>
        /// Also used as each EventdListener's OnDisconnect handler. bookRevId must already be
        /// subscribed, otherwise pair is null and the field access throws. For example, with
        /// sequenceNo 42 the request asks for changes after 42; a reply containing a type-14
        /// sub-command with seq 57 moves the pair to 57 for the next request.
        /// </summary>
        public void RequestLatestChanges(double bookRevId)
        {
            DelegatePair pair = (DelegatePair)delegateTable[bookRevId];
            Request latestChangeRequest = new Request();
            Hashtable arguments = new Hashtable();
            arguments.Add("bookRevId", bookRevId);
            arguments.Add("after", pair.sequenceNo);
            Command command = new Command("SheetDiff", arguments);
            command.Handler = pair.Handler;
            latestChangeRequest.addCommand(command);
            EnqueueGridRequest(latestChangeRequest);
        }

        /// <summary>
        /// A listener is made only once per bookRevId, so the seq passed by later subscribers to
        /// the same workbook is ignored.
        /// </summary>
        private void AddListenerThreadIfThereIsNone(double bookRevId, long seq)
        {
            if (!delegateTable.Contains(bookRevId))
            {
                EventdListener eventdListener = new EventdListener(eventdURL, bookRevId);
                eventdListener.OnDisconnect = new EventdListener.DisconnectHandler(this.RequestLatestChanges);
                eventdListener.Start();
                delegateTable.Add(bookRevId, new DelegatePair(eventdListener, seq));
            }
        }

        public void SubscribeToBookrevUpdate(double bookRevId, long seq, Command.JsonHandler updateDelegate)
        {
            AddListenerThreadIfThereIsNone(bookRevId, seq);
            DelegatePair pair = (DelegatePair)delegateTable[bookRevId];
            // Subscribers are chained after the pair's own seq-tracking handler.
            pair.Handler += updateDelegate;
        }

        /// <summary>
        /// Only the handler is removed. The listener keeps running and the pair stays in
        /// delegateTable.
        /// </summary>
        public void UnsubscribeFromBookrevUpdate(double bookRevId, Command.JsonHandler updateDelegate)
        {
            if (delegateTable.Contains(bookRevId))
            {
                DelegatePair pair = (DelegatePair)delegateTable[bookRevId];
                pair.Handler -= updateDelegate;
            }
        }

        /// <summary>
        /// The request runs later on the processor thread; this call does not wait for it.
        /// </summary>
        public void EnqueueGridRequest(Request request)
        {
            gridRequestQueue.Enqueue(request);
        }

        public bool isUserLoggedIn(){
            return this.CurrentUser != null;
        }

        /// <summary>
        /// Any RenleTecServiceException from the lookup counts as "does not exist". Other
        /// exceptions propagate to the caller.
        /// </summary>
        public bool isUserExist(string organisation, string username)
        {
            string resourceIdent = organisation + "/" + username;
            try
            {
                apiService.Call(() =>
                {
                    return this.EditGridService.QueryEntry("users/" + resourceIdent);
                });
            }
            catch (RenleTecServiceException e)
            {
                logger.Info("Caught EditGrid Service Exception while creating User Entry :: " + resourceIdent + " :: " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// For organisation "user", the existing service is unauthenticated and re-authenticated.
        /// For any other organisation, a new service is built on the SSL URL. With rememberAuthKey,
        /// an auth key is fetched and saved so Connect can use it next time. Invalid logins return
        /// PASSWORD_INCORRECT, and every other failure returns OPERATION_FAILED.
        /// </summary>
        public string LoginUser(string organisation, string username, string password, bool rememberAuthKey)
        {
            try
            {
                network.Call(() => {
                    if (organisation.Equals("user"))
                    {
                        this.EditGridService.Unauthenticate();
                        this.EditGridService.Authenticate(organisation, username, password);
                    }
                    else
                    {
                        EditGridService = new RenleTecService(EvbeDex.Properties.Settings.Default.EditGridAppKey, new Uri(editgridSslURL.URL));
                        EditGridService.Authenticate(organisation, username, password);
                        this.EditGridBaseURI = EditGridService.BaseUri.AbsoluteUri;
                        usingSSL = true;
                    }
                    User me = this.EditGridService.GetAuthenticatedUser();
                    EditGridExcelAddin.Session.CurrentUser = me;
                    EditGridExcelAddin.Session.HttpSessionId = this.EditGridService.ApiToken;
                    if (rememberAuthKey)
                    {
                        string authKey = this.EditGridService.GetAuthKey(organisation, username, password);
                        EvbeDex.Properties.Settings.Default.EditGridAuthKey = authKey;
                        EvbeDex.Properties.Settings.Default.Save();
                    }
                    System.Windows.Forms.MethodInvoker handler = new System.Windows.Forms.MethodInvoker(
                        delegate
                        {
                            if (OnUserLogin != null) OnUserLogin();
                        });
                    // BeginInvoke runs OnUserLogin on a thread-pool thread, so LoginUser returns
                    // without waiting for the handlers.
                    handler.BeginInvoke(null, null);
                });
            }
            catch(RenleTecServiceException e){
                if (e.Type == RenleTecServiceExceptionType.InvalidLogin)
                {
                    logger.Info("EditGridServiceException during login :: " + e.Message);
                    logger.Info(e.StackTrace);
                    return PASSWORD_INCORRECT;
                }
                else
                {
                    return OPERATION_FAILED;
                }
            }
            catch(Exception e)
            {
                logger.Debug(e.Message);
                logger.Debug(e.StackTrace);
                return OPERATION_FAILED;
            }
            return OPERATION_SUCCESS;
        }

        /// <summary>
        /// Replaces the service with an anonymous one on the plain URL, clears the session's user
        /// and token, and removes the stored auth key so the next Connect does not log in again.
        /// </summary>
        public string LogoutCurrentUser()
        {
            try
            {
                network.Call(() =>
                {
                    this.EditGridService = new RenleTecService(EvbeDex.Properties.Settings.Default.EditGridAppKey, new Uri(editgridURL.URL));
                    this.EditGridBaseURI = EditGridService.BaseUri.AbsoluteUri;
                    this.EditGridService.Authenticate();
                    EditGridExcelAddin.Session.CurrentUser = null;
                    EditGridExcelAddin.Session.HttpSessionId = null;
                    usingSSL = false;
                    if (EvbeDex.Properties.Settings.Default.EditGridAuthKey != null)
                    {
                        EvbeDex.Properties.Settings.Default.EditGridAuthKey = null;
                        EvbeDex.Properties.Settings.Default.Save();
                    }
                    System.Windows.Forms.MethodInvoker handler = new System.Windows.Forms.MethodInvoker(
                        delegate
                        {
                            if (OnUserLogout != null) OnUserLogout();
                        });
                    handler.BeginInvoke(null, null);
                });
            }
            catch (Exception e)
            {
                logger.Info("Fail to logout user :: " + EditGridExcelAddin.Session.CurrentUser.Organisation + "/" + CurrentUser.Login);
                logger.Info(e.Message);
                logger.Info(e.StackTrace);
                return OPERATION_FAILED;
            }
            return OPERATION_SUCCESS;
        }

        //Get WorkBook
        public Spreadsheet GetSpreadsheetByBookId(double bookId)
        {
            // Unlike the path lookup below, service exceptions propagate to the caller here.
            return (Spreadsheet) apiService.Call(() =>
                {
                    return this.EditGridService.GetSpreadsheet("_spreadsheet-id:" + bookId);
                });
        }

        //Get WorkBook
        public Spreadsheet GetSpreadsheetByResourcePath(string path)
        {
            // Returns null when the service rejects the path.
            Spreadsheet eWorkbook = null;
            try
            {
                eWorkbook = (Spreadsheet)apiService.Call(() =>
                {
                    return this.EditGridService.GetSpreadsheet(path);
                });
            }
            catch (RenleTecServiceException e)
            {
                return null;
            }
            return eWorkbook;
        }

        //Get Worksheets
        public List<Sheet> GetUserWorksheets(Spreadsheet spreadsheetEntry)
        {
            // Calls GetSheets directly, not through apiService, and returns an empty list on a
            // service error.
            try
            {
                return spreadsheetEntry.GetSheets();
            }
            catch (RenleTecServiceException e)
            {
                return new List<Sheet>();
            }
        }

        //Get all workspaces of the current user
        public List<Workspace> GetUserWorkspaces()
        {
            // On a service error this returns an empty list, so callers cannot tell failure from
            // having no workspaces. The spreadsheet list methods below behave the same way.
            List<Workspace> workspaces = new List<Workspace>();
            try
            {
                workspaces = (List<Workspace>)apiService.Call(() =>
                {
                    return EditGridService.ListMyWorkspace();
                });
            }
            catch (RenleTecServiceException e)
            {
                return new List<Workspace>();
            }
            return workspaces;
        }

        //Get all public spreadsheets of a workspace
        public List<Spreadsheet> GetPublicSpreadsheetsByWorkspacePath(string workspacePath)
        {
            List<Spreadsheet> spreadsheetEntries = new List<Spreadsheet>();
            try
            {
                spreadsheetEntries = (List<Spreadsheet>)apiService.Call(() =>
                {
                    return this.EditGridService.ListPublicSpreadsheet(workspacePath);
                });
            }
            catch (RenleTecServiceException e)
            {
                return new List<Spreadsheet>();
            }
            logger.Debug("Public spreadsheet of workspace (" + workspacePath + ") :: " + spreadsheetEntries.Count);
            return spreadsheetEntries;
        }

        //Get all active spreadsheets of a workspace
        public List<Spreadsheet> GetActiveSpreadsheetsByWorkspacePath(string workspacePath)
        {
            List<Spreadsheet> spreadsheetEntries = new List<Spreadsheet>();
            try
            {
                spreadsheetEntries = (List<Spreadsheet>)apiService.Call(() =>
                    {
                        return EditGridService.ListActiveSpreadsheet(workspacePath);
                    });
            }
            catch (RenleTecServiceException e)
            {
                return new List<Spreadsheet>();
            }
            logger.Debug("Active spreadsheet of workspace (" + workspacePath + ") :: " + spreadsheetEntries.Count);
            return spreadsheetEntries;
        }

        //Get all spreadsheets of a workspace
        public List<Spreadsheet> GetAllSpreadsheets(string workspacePath)
        {
            List<Spreadsheet> spreadsheetEntries = new List<Spreadsheet>();
            try
            {
                spreadsheetEntries = (List<Spreadsheet>)apiService.Call(() =>
                {
                    return EditGridService.ListSpreadsheet(workspacePath);
                });
            }
            catch (RenleTecServiceException e)
            {
                logger.Info("Caught EditGridServiceException while loading current user's (" + (CurrentUser == null ? null : CurrentUser.ResourceType) + ") workbooks :: " + e.Message);
                return new List<Spreadsheet>();
            }
            return spreadsheetEntries;
        }

        //Get User Workbooks
        public List<Spreadsheet> GetUserWorkbooks(string organisation, string username, int type)
        {
            List<Spreadsheet> spreadsheetEntries = new List<Spreadsheet>();
            try
            {
                // ALL_WORKBOOK lists the signed-in user's spreadsheets through "_me" and ignores
                // organisation and username.
                if (type == Constants.ALL_WORKBOOK)
                {
                    spreadsheetEntries = (List<Spreadsheet>)apiService.Call(() =>
                    {
                        return EditGridService.ListSpreadsheet("_me");
                    });
                }
                else
                {
                    spreadsheetEntries = (List<Spreadsheet>)apiService.Call(() =>
                    {
                        return EditGridService.ListPublicSpreadsheet(organisation + "/" + username);
                    });
                }
            }
            catch (RenleTecServiceException e)
            {
                logger.Info("Caught EditGridServiceException while loading workbooks of :: " + organisation + "/" + username + " :: " + e.Message);
                return new List<Spreadsheet>();
            }
            return spreadsheetEntries;
        }

        /// <summary>
        /// The resource path is organisation/workspace/spreadsheetName. Any service error becomes
        /// OPERATION_FAILED.
        /// </summary>
        public string UnlockWorkbook(string organisation, string workspace, string spreadsheetName, string password)
        {
            try
            {
                apiService.Call(() =>
                {
                    EditGridService.UnlockSpreadsheet(organisation + "/" + workspace + "/" + spreadsheetName, password);
                    return null;
                });
                
            }
            catch (RenleTecServiceException e)
            {
                logger.Info("Caught EditGridServiceException while unlocking g workbooks of :: " + organisation + "/" + workspace + " :: " + e.Message);
                return OPERATION_FAILED;
            }
            return OPERATION_SUCCESS;
        }

        public string UnlockWorkbook(Spreadsheet spreadsheet, string password)
        {
            try
            {
                apiService.Call(() =>
                {
                    EditGridService.UnlockSpreadsheet(spreadsheet.ResourcePath, password);
                    return null;
                });

            }
            catch (RenleTecServiceException e)
            {
                logger.Info("Caught EditGridServiceException while unlocking g workbooks of :: " + e.Message);
                return OPERATION_FAILED;
            }
            return OPERATION_SUCCESS;
        }

        //Get Worksheets of a Editgrid Spreadsheet
        public List<Sheet> GetWorksheets(Spreadsheet editgridSpreadsheet)
        {
            // Unlike GetUserWorksheets, this goes through apiService and logs the error before
            // returning the empty list.
            List<Sheet> worksheets = new List<Sheet>();
            try
            {
                worksheets = (List<Sheet>)apiService.Call(() =>
                {
                    return editgridSpreadsheet.GetSheets();
                });
            }
            catch (RenleTecServiceException e)
            {
                logger.Info("Caught EditGridServiceException while getting worksheets of editgrid workbook :: " + e.Message);
            }

            return worksheets;
        }
    }
}

/*
 * Keeps one agent's contact-centre session alive. A long-running loop logs in over HTTPS for a
 * bearer token, then opens a WebSocket using the connection data from that login. It then runs
 * three tasks (receive, heartbeat and token refresh) that share m_cts, so whichever ends first
 * cancels the others. Incoming JSON is dispatched by its type field: the registerUser response
 * records the user and its outbound queues and starts a statsRegister, while agentStats and
 * agentManagerEvent messages update m_ctx. Socket writes from SendJson and Heartbeat, and the user
 * close, go through m_SendMutex, and connection progress is pushed to ConnectionStatusManager.
 */
using Newtonsoft.Json;
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ConConnect.Services.ConnectionStatus;
using System.Collections.Generic;
using ConConnect.Services;

namespace ConConnect
{
    /// <summary>
    /// One instance drives at most one connection loop. Connect(username, password, companyId)
    /// stores the credentials that every login and re-login in this class reuses, and
    /// DisconnectAsync or Dispose end the session.
    /// </summary>
    public class MyWebSocket : IDisposable
    {
        // Http web request/response
        private ConConnect.Services.HttpWebRequestResponseData httpWebRequestResponseData;

        /// <summary>
        /// The ConnectionManager loop task. It is set only by Connect and never cleared here, so a
        /// second Connect on the same instance only logs a warning.
        /// </summary>
        private Task m_ConnectionManagerTask;

        /// <summary>
        /// Values of the type and request fields in the JSON messages. HandleMsgAsync compares
        /// incoming messages against them and the Create*Json methods write them into outgoing
        /// ones. In responses, only JSON_STATUS_SUCCESS counts as success.
        /// </summary>
        private readonly string JSON_CMDTYPE_REGISTER = "registerUser";
        private readonly string JSON_CMDTYPE_STATS_REGISTER = "statsRegister";
        private readonly string JSON_CMDTYPE_AGENTMANAGEREVENT = "agentManagerEvent";
        private readonly string JSON_CMDTYPE_AGENTSTATS = "agentStats";
        private readonly string JSON_CMDTYPE_RESPONSE = "response";
        private readonly string JSON_CMDTYPE_HEARTBEAT = "heartbeat";
        private readonly string JSON_CMDTYPE_OUTBOUNDCALL = "outboundCall";
        private readonly string JSON_STATUS_SUCCESS = "success";
        private readonly string JSON_STATUS_FAILED = "failed";
        /// <summary>
        /// Public state filled by HandleMsgAsync on the receive task's thread: the outbound queue
        /// list, the agent state and its text, and the incoming call details.
        /// </summary>
        public myContext m_ctx = new myContext();

        // Websockets
        private WebSocketWrapper m_ws;

        /// <summary>
        /// m_ctsConnectionManager belongs to the loop started by Connect and lasts for the whole
        /// instance. m_cts below is replaced at the top of every loop pass; cancelling it ends that
        /// pass's connect, receive, heartbeat and refresh work.
        /// </summary>
        private CancellationTokenSource m_ctsConnectionManager;
        private CancellationTokenSource m_cts;

        /// <summary>
        /// Serialises socket writes between SendJson and Heartbeat, and a new one is made for every
        /// socket in SetupWebSocket. A Mutex is owned by the thread that acquired it, so each
        /// release here happens on that same thread.
        /// </summary>
        private Mutex m_SendMutex;

        /// <summary>
        /// Bearer token from the latest login or refresh. It is sent in the Authorization header of
        /// HTTP calls and inside the registerUser and heartbeat messages.
        /// </summary>
        private string m_token;

        /// <summary>
        /// Set by SafeCloseWebSocket just before a user close. After the session tasks end,
        /// SetupWebSocket reads it to report None instead of Failed and to stop retrying, then
        /// clears it.
        /// </summary>
        private bool m_Disconnect;

        public string agentName { get; private set; }

        /// <summary>
        /// Makes RequestAltatecDetails run once per instance; later passes of the loop reuse the
        /// details already given to the router.
        /// </summary>
        private bool altatecDetailsRequested = false;
        public DateTime LoginTime { get; private set; }

        /// <summary>
        /// Local time of the last successful heartbeat response. It is null after each socket setup
        /// until the first response arrives, and ShouldSendHeartbeat treats null as alive.
        /// </summary>
        private DateTime? lastHeartbeatTime = null;

        private static readonly NLog.ILogger Log = ConConnect.Services.Logger.GenLogger;

        /// <summary>
        /// Cleared by sendMessage when an outdial request is sent, and set again only when a
        /// success response to outboundCall arrives.
        /// </summary>
        public bool m_outdialConnected = false;

        /// <summary>
        /// The registered user's id from the registerUser response. agentManagerEvent status
        /// messages carrying any other agent id are ignored by comparing against it.
        /// </summary>
        private long m_myuserID;

        /// <summary>
        /// Set when a refresh fails and the re-login after it also fails; nothing in this class
        /// clears it.
        /// </summary>
        public bool m_tokenExpired = false;

        /// <summary>
        /// When true as SetupWebSocket returns, ConnectionManager takes the dispose-and-reset path
        /// even if the session could have retried; the flag is cleared there.
        /// </summary>
        public bool forceCancel = false;

        private readonly Router router;
        private readonly ConnectionStatusManager connectionManager;
        private readonly EndpointManager endpointManager;
        private readonly ApplicationResetService resetService;

        /// <summary>
        /// Credentials stored by Connect(username, password, companyId) and reused for every login,
        /// including the re-login after a failed refresh.
        /// </summary>
        private string m_username = null;
        private string m_password = null;
        private string m_companyId = null;

        /// <summary>
        /// Casts Application.Current to App to reach its EndpointManager, so this must be
        /// constructed inside the running WPF application.
        /// </summary>
        public MyWebSocket(Router router, ConnectionStatusManager connectionManager)
        {
            this.router = router;
            this.connectionManager = connectionManager;
            this.endpointManager = ((App)Application.Current).EndpointManager;
            this.resetService = new ApplicationResetService(connectionManager, router);
        }

        #region IDisposable Support
        #pragma warning disable CA1063 // Implement IDisposable Correctly
        /// <summary>
        /// Disposes the cancellation sources, the socket and the mutex, but leaves
        /// m_ConnectionManagerTask set, so Connect cannot restart this instance afterwards.
        /// ConnectionManager itself calls this before resetting to the login state.
        /// </summary>
        public void Dispose()
        {
            Logger.GenLogger.Debug("Dispose()");
            if (m_ctsConnectionManager != null)
                m_ctsConnectionManager.Dispose();
            if (m_cts != null)
                m_cts.Dispose();
            if (m_ws != null)
                m_ws.Dispose();
            if (m_SendMutex != null)
                m_SendMutex.Dispose();
        }
        #pragma warning restore CA1063 // Implement IDisposable Correctly
        #endregion IDisposable Support

        /// <summary>
        /// Stores the credentials before calling the parameterless Connect, because the loop it
        /// starts reads them on every login.
        /// </summary>
        public void Connect(string username, string password, string companyId)
        {
            m_username = username;
            m_password = password;
            m_companyId = companyId;
            this.Connect();
        }

        public void Connect()
        {
            // Only the first call on an instance starts the loop, since m_ConnectionManagerTask is
            // not cleared anywhere in this class.
            if (m_ConnectionManagerTask != null)
            {
                Logger.GenLogger.Warn("Dont Call me twice");
                return;
            }

            // Resets the per-connection flags before the loop task exists to read them.
            m_Disconnect = false;

            lastHeartbeatTime = null;

            m_ctsConnectionManager = new CancellationTokenSource();
            // LongRunning gives this blocking loop its own thread instead of holding a thread-pool
            // worker for the whole session.
            m_ConnectionManagerTask = Task.Factory.StartNew(
                ConnectionManager,
                m_ctsConnectionManager.Token,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default);
        }

        /// <summary>
        /// Logs in through EndpointManager and stores the token, the login time and the connection
        /// data; it returns true only when a token came back. The out flags tell ConnectionManager
        /// how to report the failure and whether to stop. NoPointInTryingAgain is set for
        /// configuration or URI errors and HTTP 403, TimedOut for a web timeout, and noValidDomain
        /// for a configuration error. Response carries the HTTP status of a protocol error, and OK
        /// otherwise.
        /// </summary>
        private bool LogOnAndGetToken(out bool NoPointInTryingAgain, out HttpStatusCode Response, out bool TimedOut, out bool noValidDomain)
        {
            bool retVal = true;
            NoPointInTryingAgain = false;
            TimedOut = false;
            noValidDomain = false;
            Response = HttpStatusCode.OK;
            try
            {
                // Use the EndpointManager to find a working endpoint
                EndPointResult result = endpointManager.FindWorkingEndpointAndLogin(m_username, m_password, m_companyId);

                // A null result and a result without a token both give false. The connection data
                // further down is still stored from any non-null result.
                LoginResponse loginResponse = result?.LoginResponse;
                Logger.StoreLog("Sent login request from user " + m_username + " to " + endpointManager.GetHttpsAddress() + " " + Properties.Settings.Default.CompanyId, LoggingEventFrom.USER);


                if (loginResponse?.token == null)
                {
                    Logger.GenLogger.Warn("No token in login response");
                    retVal = false;
                }
                else
                {
                    m_token = loginResponse.token;
                    // loginTime is in milliseconds since the Unix epoch in UTC. For example, 90000
                    // gives a LoginTime 90 seconds after the epoch; it is converted to local time
                    // only for the log.
                    DateTime unixTimestampUTC = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    LoginTime = unixTimestampUTC.AddMilliseconds(loginResponse.loginTime);
                    // Only the last eight characters of the token are logged. A token shorter than
                    // eight characters makes Substring throw, and the general catch then returns
                    // false.
                    Logger.GenLogger.Info(string.Format("Login time: {0} {1}", LoginTime.ToLocalTime(), m_token.Substring(m_token.Length - 8)));
                }

                // Store the successful connection parameters
                httpWebRequestResponseData = new HttpWebRequestResponseData(result.HttpWebRequest);
             
            }
            catch (System.Configuration.ConfigurationException e)
            {
                Logger.GenLogger.Warn(e);
                NoPointInTryingAgain = true;
                retVal = false;
                noValidDomain = true;
            }
            catch (UriFormatException e)
            {
                Logger.GenLogger.Warn(e);
                NoPointInTryingAgain = true;
                retVal = false;
            }
            catch (WebException o)
            {
                // A 403 Forbidden answer stops the loop instead of retrying. Every protocol error,
                // 403 included, still records its status code below.
                if (o.Status == WebExceptionStatus.ProtocolError &&
                    ((HttpWebResponse)o.Response).StatusCode == HttpStatusCode.Forbidden)
                {
                    NoPointInTryingAgain = true;
                }
                if (o.Status == WebExceptionStatus.ProtocolError)
                {
                    Response = ((HttpWebResponse)o.Response).StatusCode;
                }
                // A timeout is reported by ConnectionManager as TimedOut rather than Failed.
                if (o.Status == WebExceptionStatus.Timeout)
                {
                    TimedOut = true;
                }
                Logger.GenLogger.Warn("LogOnAndGetToken exception:", o);
                retVal = false;
            }
            catch (Exception e)
            {
                // Any other failure of the endpoint search, such as a login answer that is not
                // JSON, is a failed login that ConnectionManager reports and retries.
                Logger.GenLogger.Warn(e);
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Posts a fixed JSON body to the refresh path with the current bearer token and replaces
        /// m_token with the token returned. On a WebException it falls back to a full login. If
        /// that login succeeds the method still returns true, holding the new token. If it fails,
        /// it cancels m_cts, which ends the current session's tasks, and sets m_tokenExpired.
        /// Refresh ignores the return value.
        /// </summary>
        private bool SendRefresh()
        {
            Stream responseStream = null;
            HttpWebResponse response = null;
            bool retVal = true;

            try
            {
                // The timeout reuses the logon timeout setting, in milliseconds.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(endpointManager.GetHttpsAddress() + Properties.Settings.Default.RefreshPath);

                request.Method = "POST";
                request.ContentType = "application/json";
                request.Timeout = Properties.Settings.Default.LogonTimeoutMillis;
                request.Headers.Add("Authorization","Bearer " + m_token);

                // Create the POST data
                String postData = CreateRefreshJson();
                // The body is plain ASCII, so its UTF-8 byte count, used as ContentLength, equals
                // its character count.
                Byte[] byteArray = Encoding.UTF8.GetBytes(postData);

                // Set the content length of the string being posted.
                request.ContentLength = byteArray.Length;

                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(byteArray, 0, byteArray.Length);
                }

                // Get the response
                response = request.GetResponse() as HttpWebResponse;

                responseStream = response.GetResponseStream();

                LoginResponse refreshResponse;

                JsonSerializer serializer = new JsonSerializer();
                using (StreamReader sr = new StreamReader(responseStream))
                using (JsonTextReader jsonReader = new JsonTextReader(sr))
                {
                    refreshResponse = serializer.Deserialize(jsonReader, typeof(LoginResponse)) as LoginResponse;
                }

                // When the answer has no token, the old m_token is kept and the method returns
                // false.
                if (refreshResponse.token == null)
                {
                    Logger.GenLogger.Warn("No token in refresh response");
                    retVal = false;
                }
                else
                {
                    m_token = refreshResponse.token;
                    Logger.GenLogger.Info("Send refresh: " + m_token.Substring(m_token.Length - 8));
                    Logger.GenLogger.Debug("Token refreshed");
                }
            }

            catch (WebException e)
            {
                bool noPointInTryingAgain;
                HttpStatusCode httpStatusCode;
                bool timedOut;
                bool noValidDomain;

                // Any web failure of the refresh is answered by logging in again with the stored
                // credentials.
                if (!LogOnAndGetToken(out noPointInTryingAgain, out httpStatusCode, out timedOut, out noValidDomain))
                {
                    // Cancelling m_cts ends the session's tasks, so SetupWebSocket returns and
                    // ConnectionManager decides whether to retry.
                    if (!m_cts.IsCancellationRequested)
                    {
                        m_cts.Cancel();
                    }

                    // It was the send JSON that has failed - so just token they have expired
                    m_tokenExpired = true;

                    Log.Warn("SendRefresh exception", e);
                    retVal = false;
                }
            }
            finally
            {
                // Either may still be null when the request failed before a response arrived.
                if (responseStream != null)
                    responseStream.Close();
                if (response != null)
                    response.Close();
            }

            return retVal;
        }

        /// <summary>
        /// Fetches the ALTATEC connection details with the login token and hands them to the
        /// router. A failure is reported, but the contact-centre session goes on without them.
        /// </summary>
        private void RequestAltatecDetails()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(endpointManager.GetHttpsAddress() + Properties.Settings.Default.AltatecDetailsPath);
                request.Method = "GET";
                request.Timeout = Properties.Settings.Default.LogonTimeoutMillis;
                request.Headers.Add("Authorization", "Bearer " + m_token);

                AltatecDetailsResponse details;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    details = JsonConvert.DeserializeObject<AltatecDetailsResponse>(sr.ReadToEnd());
                }

                // A null response body makes this line throw, so neither router setting is changed
                // and CouldNotObtainConnectionDetails is reported.
                router.displayScreenPopOnAnswer = details.displayScreenPopOnAnswer;
                router.SetConnectionDetails(details.supplierId, details.altatecOrganisationId, details.environmentEndpoint);
            }
            catch (Exception e)
            {
                Logger.GenLogger.Warn(e, "Could not obtain ALTATEC connection details");
                connectionManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.CouldNotObtainConnectionDetails);
            }
        }

        /// <summary>
        /// Replaces m_ws with a new wrapper and connects it to the WebSocket address plus path,
        /// waiting at most LogonTimeoutMillis. On a timeout, a faulted connect or a bad URI it
        /// reports TimedOut or Failed and returns false; a WebSocketException is only logged before
        /// returning false. A false result makes SetupWebSocket skip the session and return true,
        /// so the loop retries.
        /// </summary>
        private bool ConnectWebSocket()
        {
            Logger.GenLogger.Info("Connecting the websocket :");

            if (m_ws != null)
            {
                if (m_ws.State == WebSocketState.Open)
                {
                    try
                    {
                        Logger.GenLogger.Debug("Closing existing WebSocket connection before reconnect");
                        // An open socket is closed normally before it is disposed. The wait is
                        // bounded by WebSocketCloseTimeout and a failure is only logged, so the
                        // reconnect goes ahead either way.
                        m_ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "Reconnecting", CancellationToken.None).Wait(WebSocketTimeouts.WebSocketCloseTimeout);
                        Logger.GenLogger.Debug("WebSocket closed successfully");
                    }
                    catch (Exception ex)
                    {
                        Logger.GenLogger.Warn("Failed to close WebSocket gracefully: " + ex.Message);
                    }
                }
                m_ws.Dispose();
            }
            m_ws = new WebSocketWrapper();
            try
            {
                var uri = new Uri(endpointManager.GetWebSocketAddress() + Properties.Settings.Default.WebSocketPath);
                Logger.GenLogger.Info("Using ws: " + endpointManager.GetWebSocketAddress());
                var tasks = new[] { m_ws.ConnectAsync(uri, httpWebRequestResponseData, m_cts.Token) };
                // WaitAny returns -1 only when the timeout passed before the connect task
                // finished. Cancelling m_cts then stops the pending connect.
                if (Task.WaitAny(tasks, TimeSpan.FromMilliseconds(Properties.Settings.Default.LogonTimeoutMillis)) == -1)
                {
                    Logger.GenLogger.Warn(String.Format("ConnectWebSocket - timed out - {0}", uri));
                    m_cts.Cancel();
                    connectionManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.TimedOut);
                    return false;
                }

                // A connect that finished faulted is logged together with each of its flattened
                // inner exceptions.
                if (tasks[0].IsFaulted)
                {
                    Logger.GenLogger.Error(String.Format("ConnectWebSocket ({0}): {1}", uri, tasks[0].Exception));

                    foreach (var ex in tasks[0].Exception.Flatten().InnerExceptions)
                    {
                        Logger.GenLogger.Error(ex);
                    }
                    connectionManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.Failed);
                    return false;
                }
            }
            catch (UriFormatException ew)
            {
                connectionManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.Failed);
                Logger.GenLogger.Error(ew);
                return false;
            }
            catch (WebSocketException e)
            {
                Logger.GenLogger.Error(e);
                return false;
            }
            return true;
        }

        private void Register()
        {
            SendJson(CreateRegisterJson());
        }

        /// <summary>
        /// Sends one UTF-8 text frame. Nothing is sent when the session is cancelled, when m_cts
        /// does not exist yet, or when the socket is not open. It blocks until the mutex is free
        /// and until the send completes or m_cts is cancelled; an exception from that wait reaches
        /// the caller.
        /// </summary>
        private void SendJson(string json)
        {

            if (m_cts == null || m_cts.Token.IsCancellationRequested)
            {
                return;
            }

            if (m_ws?.State != WebSocketState.Open)
            {
                Logger.GenLogger.Warn($"WebSocket not open in SendJson, state: {m_ws?.State}");
                return;
            }

            Logger.GenLogger.Debug("Sending a JSON:");
            Logger.GenLogger.Trace("SendJson: " + json);
            // Convert the JSON message into bytes
            ArraySegment<byte> sendJSON = new ArraySegment<byte>(System.Text.Encoding.UTF8.GetBytes(json));

            // There is no timeout here, unlike in Heartbeat, so a message waits for any send
            // already in progress.
            if (m_SendMutex.WaitOne())
            {
                try
                {
                    // Now send
                    m_ws.SendAsync(sendJSON, WebSocketMessageType.Text, true,
                        m_cts.Token).Wait(m_cts.Token);
                }
                finally
                {
                    m_SendMutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Runs on its own thread until a login is pointless or a session ends without retry. Each
        /// pass reports Connecting, gets a fresh m_cts and logs in, fetching the connection details
        /// once. It then blocks inside SetupWebSocket for the whole session. A retryable login
        /// failure or a session that returns true leads to a wait of ConnectRetryTimeSeconds before
        /// the next pass. NoPointInTryingAgain returns at once, while a setup that must not retry,
        /// or forceCancel, disposes this object and resets to login.
        /// </summary>
        private void ConnectionManager()
        {
            while (true)
            {
                connectionManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.Connecting);

                // The previous pass's source is disposed only here, after SetupWebSocket has
                // waited for all of that pass's session tasks to end.
                m_cts?.Dispose();
                m_cts = new CancellationTokenSource();

                bool noPointInTryingAgain;
                HttpStatusCode httpStatusCode;
                bool timedOut;
                bool noValidDomain;

                
                if (!LogOnAndGetToken(out noPointInTryingAgain, out httpStatusCode, out timedOut, out noValidDomain))
                {
                    // The reported status follows this order of precedence: TimedOut, then
                    // NoValidDomain, then Failed with the HTTP status stored on the connection
                    // manager.
                    if (timedOut)
                    {
                        connectionManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.TimedOut);
                    }
                    else if (noValidDomain)
                    {
                        connectionManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.NoValidDomain);
                    }
                    else
                    {
                        connectionManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.Failed);
                        connectionManager.HttpStatusCode = httpStatusCode;
                    }

                    if (noPointInTryingAgain)
                    {
                        // Get out of the loop
                        return;
                    }
                    
                }
                else
                {
                    // A successful login clears any earlier tray notification.
                    TrayNotificationService.ClearNotification();

                    if (!altatecDetailsRequested)
                    {
                        altatecDetailsRequested = true;
                        RequestAltatecDetails();
                    }

                    // Now the WEB socket part
                    if (!SetupWebSocket() || forceCancel)
                    {
                        // Reached when SetupWebSocket returns false, after a user disconnect or a
                        // session that ended without a retryable error, or when forceCancel was
                        // set. Either way the loop disposes and resets instead of looping.
                        Log.Info($"WebSocket connection failed or cancelled. forceCancel: {forceCancel}");
                        forceCancel = false;

                        // Dispose the current MyWebSocket before reset  
                        try
                        {
                            Dispose();
                            Log.Debug("Current MyWebSocket disposed before reset");
                        }
                        catch (Exception ex)
                        {
                            Log.Warn("Failed to dispose MyWebSocket before reset: " + ex.Message);
                        }
                        
                        // The return below ends the loop, and this instance cannot start it again
                        // because m_ConnectionManagerTask stays set.
                        resetService.ResetToLoginState();
                        return;      
                    }

                    Logger.GenLogger.Info("In the connection loop");

                    connectionManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.Connected);
                }

                // Reached after a retryable login failure or a session that returned true. With
                // ConnectRetryTimeSeconds set to 5, the next login attempt starts 5 seconds later.
                Task.Delay(TimeSpan.FromSeconds(Properties.Settings.Default.ConnectRetryTimeSeconds)).Wait();
            }
        }

        /// <summary>
        /// Connects the socket, then runs one session: ReceiveAsync, Heartbeat and Refresh on their
        /// own threads under m_cts, plus Register to start the server side. It blocks until all
        /// three tasks end and returns whether ConnectionManager should try again. A failed connect
        /// returns true without starting anything.
        /// </summary>
        private bool SetupWebSocket()
        {
            bool retry = true;
            lastHeartbeatTime = null;
            if (ConnectWebSocket())
            {
                // A new mutex for each socket; the old one is disposed only after the previous
                // session's tasks have all ended.
                if (m_SendMutex != null)
                {
                    m_SendMutex.Dispose();
                }

                m_SendMutex = new Mutex();

                Task[] tasksArray =
                {
                    Task.Factory.StartNew(
                        ReceiveAsync,
                        m_cts.Token,
                        TaskCreationOptions.LongRunning,
                        TaskScheduler.Default),
                        Task.Factory.StartNew(
                        Heartbeat,
                        m_cts.Token,
                        TaskCreationOptions.LongRunning,
                        TaskScheduler.Default),
                    Task.Factory.StartNew(
                        Refresh,
                        m_cts.Token,
                        TaskCreationOptions.LongRunning,
                        TaskScheduler.Default),
                };

                Logger.GenLogger.Info(String.Format("WebSocket connected Receive task Id: {0}, heartbeat task Id: {1}, refresh task Id: {2}", tasksArray[0].Id, tasksArray[1].Id, tasksArray[2].Id));

                bool Error = true;

                try
                {
                    foreach (var task in tasksArray)
                    {
                        // Whichever task ends first cancels m_cts, which stops the delays and
                        // waits in the other two, so WaitAll can return. The continuations are
                        // themselves registered with m_cts.Token, so once it is cancelled the
                        // remaining continuations are cancelled rather than run.
                        task.ContinueWith(t =>
                        {
                            Logger.GenLogger.Info(String.Format("Task {0} continuing", t.Id));
                            m_cts.Cancel();
                        } ,
                        m_cts.Token,
                        TaskContinuationOptions.ExecuteSynchronously,
                        TaskScheduler.Current);

                    }
                    // Register is sent after the tasks start, so ReceiveAsync is already reading
                    // when the registerUser response arrives.
                    Register();

                    connectionManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.Connected);

                    // WaitAll throws AggregateException if any task ended faulted or cancelled. If
                    // all three complete normally, Error stays true.
                    Task.WaitAll(tasksArray);

                }
                catch (AggregateException e)
                {
                    // Any WebSocketException or exception not caused by cancellation sets Error to
                    // false, which means retry; a TaskCanceledException alone leaves Error
                    // unchanged.
                    foreach (var ex in e.Flatten().InnerExceptions)
                    {
                        if (ex is WebSocketException)
                        {
                            Error = false;
                            Logger.GenLogger.Warn(String.Format("ConnectionManager - WebSocketException(A) {0}", ex), ex);
                        }
                        else if (ex is TaskCanceledException)
                        {
                            Logger.GenLogger.Warn(String.Format("ConnectionManager - TaskCancelledException(A), task Id:{0}", (ex as TaskCanceledException).Task.Id), ex);
                        }
                        else
                        {
                            Error = false;
                            Logger.GenLogger.Warn("Some other exception", ex);
                        }
                    }

                    // I get an AggregateException with three inner exceptions when cancelling - so this stops then being registered as a failure
                    if (e.InnerExceptions.Count != 3)
                    {
                        // For example, exactly three TaskCanceledExceptions keep Error true, and
                        // the session is not retried; two would set Error false, and it is
                        // retried.
                        Error = false;
                    }
                }

                // m_Disconnect is set by SafeCloseWebSocket, so a disconnect the user asked for
                // reports None, not Failed, and is not retried.
                if (m_Disconnect == true)
                {
                    connectionManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.None);
                    m_Disconnect = false;
                    retry = false;
                    return retry;
                }

                // Error true makes this method return false, so ConnectionManager disposes and
                // resets to login instead of retrying.
                if (Error == true)
                {
                    connectionManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.None);
                    retry = false;
                }
                // Failed is reported after every other session end, including after None was
                // reported just above.
                connectionManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.Failed);
            }
            return retry;
        }

        /// <summary>
        /// Checks if the heartbeat timeout has been exceeded, indicating a dead connection.
        /// </summary>
        /// <returns>True if connection is still alive, false if timed out.</returns>
        private bool ShouldSendHeartbeat()
        {
            if (lastHeartbeatTime.HasValue)
            {
                var timeSinceLastHeartbeat = DateTime.Now - lastHeartbeatTime.Value;
                // Three missed intervals count as a dead connection. With HeartbeatIntervalSeconds
                // of 30, the limit is 90 seconds since the last successful heartbeat response.
                var timeoutThreshold = TimeSpan.FromSeconds(Properties.Settings.Default.HeartbeatIntervalSeconds * 3);

                if (timeSinceLastHeartbeat > timeoutThreshold)
                {
                    Logger.GenLogger.Warn("Heartbeat timeout detected - connection may be dead");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Every HeartbeatIntervalSeconds, sends a heartbeat while the socket is open and a
        /// heartbeat response arrived within the timeout. Leaving the loop for either reason ends
        /// the task normally, and its continuation cancels m_cts so the whole session ends. If the
        /// mutex is not free within one interval, that beat is skipped.
        /// </summary>
        private void Heartbeat()
        {
            try
            {
                while (m_cts?.Token.IsCancellationRequested == false)
                {
                    Task.Delay(TimeSpan.FromSeconds(Properties.Settings.Default.HeartbeatIntervalSeconds), m_cts.Token).Wait(m_cts.Token);

                    if (m_ws?.State != WebSocketState.Open)
                    {
                        Logger.GenLogger.Warn($"WebSocket not open in Heartbeat, state: {m_ws?.State}");
                        break;
                    }

                    if (!ShouldSendHeartbeat())
                    {
                        Logger.GenLogger.Warn("Connection timeout detected - stopping heartbeat");
                        break;
                    }

                    var msg = CreateHeartbeatJson();

                    Logger.GenLogger.Trace("Send h/b");

                    var sendJson = new ArraySegment<byte>(System.Text.Encoding.UTF8.GetBytes(msg));

                    // The timed wait keeps a long send elsewhere from stalling this loop; a
                    // skipped beat is tried again after the next delay.
                    if (m_SendMutex.WaitOne(TimeSpan.FromSeconds(Properties.Settings.Default.HeartbeatIntervalSeconds)))
                    {
                        // Now send
                        try
                        {
                            m_ws.SendAsync(sendJson, WebSocketMessageType.Text, true,
                                m_cts.Token).Wait(m_cts.Token);
                        }
                        finally
                        {
                            m_SendMutex.ReleaseMutex();
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Logger.GenLogger.Debug("Heartbeat cancelled");
            }
        }

        /// <summary>
        /// Reads messages into a 1 MiB buffer and hands each one to HandleMsgAsync on this thread.
        /// It stops on a close frame or on cancellation, and ending for any reason lets its
        /// continuation cancel the session.
        /// </summary>
        private void ReceiveAsync()
        {
            try
            {
                // This and the Buffer.block copy will need to change if we cannot use a max buffer size
                Byte[] recBuffer = new Byte[1048576];
                WebSocketReceiveResult result = null;
                do
                {
                    int recBufferCount = 0;
                    // Collects the frames of one message until EndOfMessage. A message longer than
                    // 1,048,576 bytes is cut at the buffer size and its remainder is read as the
                    // next message. For example, a 1,500,000-byte message is handled as 1,048,576
                    // bytes and then as 451,424 bytes.
                    do
                    {
                        ArraySegment<byte> read = new ArraySegment<byte>(recBuffer, recBufferCount, 1048576 - recBufferCount);
                        // .Result blocks this thread. A failed or cancelled receive throws
                        // AggregateException from it, which leaves this method and ends the
                        // receive task faulted.
                        result = m_ws.ReceiveAsync(read, m_cts.Token).Result;
                        recBufferCount += result.Count;
                    }
                    while (!result.EndOfMessage && recBufferCount < 1048576);

                    String recvMsg = System.Text.Encoding.UTF8.GetString(recBuffer, 0, recBufferCount);

                    Logger.GenLogger.Info("Got an async message");
                    Logger.GenLogger.Trace("Rcv " + recvMsg);
                    // The returned task is already complete and is not used. An exception other
                    // than JsonException from the handler also leaves this loop. A close frame's
                    // payload is passed here before the loop checks CloseStatus; an empty one
                    // gives false.
                    HandleMsgAsync(recvMsg);

                    // Return on close

                    if (result.CloseStatus != null)
                        break;
                } while (!m_cts?.Token.IsCancellationRequested ?? false);

                Logger.GenLogger.Info($"ReceiveAsync - close received. Status code: {result.CloseStatus}, Reason: {result.CloseStatusDescription}", LoggingEventFrom.CONTACT);
            }
            catch (OperationCanceledException)
            {
                Logger.GenLogger.Debug("ReceiveAsync cancelled");
            }
        }

        /// <summary>
        /// Calls SendRefresh every RefreshIntervalSeconds while the socket is open. Leaving the
        /// loop on a closed socket ends the task, which cancels the session.
        /// </summary>
        private void Refresh()
        {
            try
            {
                while (m_cts?.Token.IsCancellationRequested == false)
                {
                    Task.Delay(TimeSpan.FromSeconds(Properties.Settings.Default.RefreshIntervalSeconds), m_cts.Token).Wait(m_cts.Token);

                    if (m_ws?.State != WebSocketState.Open)
                    {
                        Log.Warn($"WebSocket not open in Refresh, state: {m_ws?.State}");
                        break;
                    }

                    SendRefresh();
                }
            }
            catch (OperationCanceledException)
            {
                Logger.GenLogger.Debug("Refresh cancelled");
            }
        }

        /// <summary>
        /// Closes the socket if it is open, cancels the session and reports None. With
        /// finalDisconnect it also cancels the loop's source and disposes everything. It returns
        /// early with no status change when no socket was ever created, and every exception is
        /// logged rather than thrown to the caller.
        /// </summary>
        public async Task DisconnectAsync(bool finalDisconnect = false)
        {
            try
            {
                Logger.GenLogger.Info($"DisconnectAsync (final: {finalDisconnect})");
                
                if (m_ws == null) 
                    return;
                    
                // Safely close WebSocket connection with comprehensive error handling
                try 
                {
                    if (m_ws.State == WebSocketState.Open)
                    {
                        // SafeCloseWebSocket sets m_Disconnect, so the session that ends because
                        // of this close is reported as None and is not retried.
                        await SafeCloseWebSocket();
                    }
                }
                catch (ObjectDisposedException)
                {
                    Logger.GenLogger.Debug("WebSocket already disposed during DisconnectAsync - this is expected during shutdown");
                }
                catch (InvalidOperationException)
                {
                    Logger.GenLogger.Debug("WebSocket in invalid state during DisconnectAsync - connection may have been closed already");
                }
                
                // Cancel operations safely with comprehensive error handling
                SafeCancelTokens(finalDisconnect);
                
                Logger.GenLogger.Info("Connection status set to None in the disconnectAsync method", LoggingEventFrom.CONTACT);
                // None is reported whether or not the socket reached Closed within the wait, after
                // the session source has been cancelled so the session tasks stop.
                connectionManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.None);

                if (finalDisconnect)
                {
                    SafeDisposeResources();
                }
            }
            catch (Exception ex)
            {
                Logger.GenLogger.Warn("Exception in DisconnectAsync: " + ex.Message, ex);
            }
        }
        
        /// <summary>
        /// Starts the close under the send mutex so it cannot interleave with a message send. It
        /// then checks the socket state every WebSocketStateCheckInterval until it is Closed or
        /// Aborted, giving up after WebSocketCloseDelay. If the mutex is not free within
        /// SendMutexTimeout, the close is not started, but the wait still runs.
        /// </summary>
        private async Task SafeCloseWebSocket()
        {
            using (var cts = new CancellationTokenSource())
            {
                try
                {
                    if (m_SendMutex?.WaitOne(WebSocketTimeouts.SendMutexTimeout) == true)
                    {
                        try
                        {
                           // Add timeout for WebSocket close with proper disposal. This is waited
                           // for, not awaited, so the mutex is released on the thread that took it.
                            Task.WhenAny(
                                Task.Run(() => {
                                    // Set before the close starts, so SetupWebSocket sees it once
                                    // the session tasks end.
                                    m_Disconnect = true;
                                    m_ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "Closed by user", cts.Token);
                                }),
                                Task.Delay(WebSocketTimeouts.WebSocketCloseDelay)
                            ).Wait();
                        }
                        finally
                        {
                            try
                            {
                                m_SendMutex.ReleaseMutex();
                            }
                            catch (ObjectDisposedException)
                            {
                                Logger.GenLogger.Debug("SendMutex already disposed during WebSocket close");
                            }
                        }
                    }
                    
                    // Wait for connection to close with timeout
                    await Task.WhenAny(
                        Task.Run(() => {
                            // Wait for WebSocket to actually close
                            while (m_ws?.State != WebSocketState.Closed && 
                                   m_ws?.State != WebSocketState.Aborted)
                            {
                                Task.Delay(WebSocketTimeouts.WebSocketStateCheckInterval, cts.Token).Wait();
                            }
                        }),
                        Task.Delay(WebSocketTimeouts.WebSocketCloseDelay, cts.Token)
                    );
                    
                    Logger.GenLogger.Info("DisconnectAsync - WebSocket closed");
                }
                catch (ObjectDisposedException)
                {
                    Logger.GenLogger.Debug("Resources disposed during WebSocket close - this is expected");
                }
            }
        }
        
        /// <summary>
        /// Cancels the session source, and with finalDisconnect also the loop's source. Each cancel
        /// tolerates a source that is already disposed.
        /// </summary>
        private void SafeCancelTokens(bool finalDisconnect)
        {
            try
            {
                if (m_cts != null && !m_cts.Token.IsCancellationRequested)
                {
                    m_cts.Cancel();
                }
            }
            catch (ObjectDisposedException)
            {
                Logger.GenLogger.Debug("Main CancellationTokenSource already disposed during disconnect");
            }
            
            if (finalDisconnect)
            {
                try
                {
                    if (m_ctsConnectionManager != null && !m_ctsConnectionManager.Token.IsCancellationRequested)
                    {
                        m_ctsConnectionManager.Cancel();
                    }
                }
                catch (ObjectDisposedException)
                {
                    Logger.GenLogger.Debug("ConnectionManager CancellationTokenSource already disposed during disconnect");
                }
            }
        }
        
        /// <summary>
        /// Each disposal has its own catch, so one object that is already disposed does not stop
        /// the others.
        /// </summary>
        private void SafeDisposeResources()
        {
            // Safely dispose resources with comprehensive error handling
            try 
            { 
                m_cts?.Dispose(); 
            } 
            catch (ObjectDisposedException) 
            {
                Logger.GenLogger.Debug("Main CancellationTokenSource already disposed during final cleanup - this is expected during shutdown");
            }

            try 
            { 
                m_ctsConnectionManager?.Dispose(); 
            }
            catch (ObjectDisposedException) 
            { 
                Logger.GenLogger.Debug("ConnectionManager CancellationTokenSource already disposed during final cleanup - this is expected during shutdown");
            }

            try 
            { 
                m_ws?.Dispose(); 
            }
            catch (ObjectDisposedException) 
            { 
                Logger.GenLogger.Debug("WebSocket already disposed during final cleanup - this is expected during shutdown");
            }
            
            try 
            { 
                m_SendMutex?.Dispose(); 
            }
            catch (ObjectDisposedException) 
            { 
                Logger.GenLogger.Debug("SendMutex already disposed during final cleanup - this is expected during shutdown");
            }
        }
        
        // JSON creation for the credentials
        private string CreateRegisterJson()
        {
            RegisterRequest request = new RegisterRequest()
            {
                type = JSON_CMDTYPE_REGISTER,
                token = m_token
            };
            return JsonConvert.SerializeObject(request);
        }

        /// <summary>
        /// The heartbeat carries the current token, so a refresh changes what the next heartbeat
        /// sends.
        /// </summary>
        private string CreateHeartbeatJson()
        {
            Heartbeat heartbeatRequest = new Heartbeat()
            {
                type = JSON_CMDTYPE_HEARTBEAT,
                token = m_token
            };
            return JsonConvert.SerializeObject(heartbeatRequest);
        }

        /// <summary>
        /// A fixed body with both filters null; the refresh call authenticates through its
        /// Authorization header.
        /// </summary>
        private string CreateRefreshJson()
        {
            return "{\"filterReseller\":null,\"filterCompany\":null}";
        }

        /// <summary>
        /// Builds a response message with type response and status failed, naming the request it
        /// answers and carrying the error text.
        /// </summary>
        private string CreateErrorResponseJson(string Request, string ErrorMessage)
        {
            ErrorResponse response = new ErrorResponse()
            {
                type = JSON_CMDTYPE_RESPONSE,
                request = Request,
                status = JSON_STATUS_FAILED,
                error = ErrorMessage
            };
            return JsonConvert.SerializeObject(response);
        }

        // called from the ThreadPool so the exceptions will be swallowed we must handle exceptions here
        private Task<bool> HandleMsgAsync(string msg)
        {
            // Dispatches one received JSON message by its type, and for responses by the request
            // it answers. It returns an already completed task holding true when the message was
            // handled. Empty input, non-success or unexpected responses and malformed JSON give
            // false. Types not listed are ignored and still give true. It runs on the receive
            // thread, so any sends it makes, such as statsRegister, happen there.
            TaskCompletionSource<bool> processingTask = new TaskCompletionSource<bool>();

            try
            {
                if (msg.Length == 0)
                {
                    processingTask.SetResult(false);
                    return processingTask.Task;
                }

                ReceivedMessage request = JsonConvert.DeserializeObject<ReceivedMessage>(msg);

                if (request.type == JSON_CMDTYPE_RESPONSE)
                {
                    // This is a response to a command
                    if (request.request == JSON_CMDTYPE_REGISTER)
                    {
                        // A non-success registration starts a non-final disconnect that is not
                        // awaited, so the disconnect keeps running while this method returns
                        // false.
                        RegisterResponse response = JsonConvert.DeserializeObject<RegisterResponse>(msg);
                        if (response.status != JSON_STATUS_SUCCESS)
                        {
                            Logger.GenLogger.Warn("registerUser returned NOT success " + response.status);
                            DisconnectAsync();
                            processingTask.SetResult(false);
                            return processingTask.Task;
                        }
                        // GetAgentName throws a plain Exception when the user is missing from
                        // userData. That is not a JsonException, so it leaves this method.
                        m_myuserID = response.data.userId;
                        agentName = GetAgentName(response.data.userData, m_myuserID);

                        //Get queues data and add only the queue with allowOutbound==1 to the list
                        List<Queue> myQueues = new List<Queue>();
                        Logger.GenLogger.Info("Total queue count: " + response.data.userOwnedItems.queues.Count.ToString());

                        // Only queues whose allowOutbound equals 1 are kept; for example, queues
                        // flagged 1, 0, 1 give a list of two.
                        for (int i = 0; i < response.data.userOwnedItems.queues.Count; i++)
                        {
                            if (response.data.userOwnedItems.queues[i].allowOutbound == 1)
                            {
                                myQueues.Add(response.data.userOwnedItems.queues[i]);
                            }
                        }
                        Logger.GenLogger.Info("Outdial queues added count: " + myQueues.Count.ToString());
                        m_ctx.myQueues = myQueues;

                        // Now for the stats register
                        long[] agents = new long[1] { response.data.userId };
                        // Subscribes to statistics for this agent only; the agentStats messages
                        // that follow update m_ctx further down.
                        StatsRegister statsRegister = new StatsRegister()
                        {
                            type = JSON_CMDTYPE_STATS_REGISTER,
                            agents = agents,
                            id = 1 // Not required
                        };

                         sendMessage ( statsRegister );
                    }
                    else if (request.request == JSON_CMDTYPE_HEARTBEAT)
                    {
                        Response response = JsonConvert.DeserializeObject<Response>(msg);
                        if (response.status != JSON_STATUS_SUCCESS)
                        {
                            Logger.GenLogger.Warn("heartbeat returned not success " + response.status);
                            processingTask.SetResult(false);
                            return processingTask.Task;
                        }
                        // Only a successful heartbeat response moves lastHeartbeatTime, which
                        // ShouldSendHeartbeat checks.
                        lastHeartbeatTime = DateTime.Now;
                    }
                    else if (request.request == JSON_CMDTYPE_OUTBOUNDCALL)
                    {
                        Response response = JsonConvert.DeserializeObject<Response>(msg);
                        if (response.status != JSON_STATUS_SUCCESS)
                        {
                            Logger.GenLogger.Warn("Outbound call response =  failed " + response.status);
                            processingTask.SetResult(false);
                            return processingTask.Task;
                        }
                        m_outdialConnected = true;
                    }
                    else
                    {
                        Logger.GenLogger.Warn("Unexpected response: " + msg);
                        processingTask.SetResult(false);
                        return processingTask.Task;
                    }
                }
                else if (request.type == JSON_CMDTYPE_AGENTSTATS)
                {
                    StatsRegisterResponse sregresponse = JsonConvert.DeserializeObject<StatsRegisterResponse>(msg);
                    LiveStatsData liveStatsData = sregresponse.data.live;
                    try
                    {
                        // Without live data the agent state in m_ctx is left unchanged.
                        if ( liveStatsData != null )
                        {
                            m_ctx.agentState = liveStatsData.status;
                            m_ctx.agentState_name = AgentState.GetAgentStatusText(liveStatsData.status, Log);
                        }
                    }
                    catch (NullReferenceException ex)
                     {
                       Logger.GenLogger.Warn("AgentStats does not have agent status " + msg, ex);
                     }
                }
                else if (request.type == JSON_CMDTYPE_AGENTMANAGEREVENT)
                {
                    // Change of status

                    AgentManagerEvent agentManagerEvent = JsonConvert.DeserializeObject<AgentManagerEvent>(msg);
                    // Only status events for the registered user change m_ctx. Both conditions are
                    // evaluated because the non-short-circuit & is used.
                    if (agentManagerEvent.subtype == "informAgentStatus" &
                        agentManagerEvent.agentid == m_myuserID)
                    {
                        // Now handle the change of state
                        m_ctx.agentState = agentManagerEvent.status;
                        m_ctx.agentState_name = AgentState.GetAgentStatusText(agentManagerEvent.status, Log);

                        
                        Logger.GenLogger.Info("State changed to: " + agentManagerEvent.status.ToString() +
                            " " + m_ctx.agentState_name);

                        // A call with a non-empty cli sets both incoming fields. A call without
                        // one clears both, so incomingCallId ends up null in that case too.
                        if (agentManagerEvent.call != null )
                        {
                            m_ctx.incomingCallId = agentManagerEvent.call.callId; // used for waitingCallerAcquired
                           //if this "informAgentStatus" event mentiones incomingCall, extraxt the call information
                           if(agentManagerEvent.call.callerInfo != null &&
                                 agentManagerEvent.call.callerInfo.cli != null &&
                                 agentManagerEvent.call.callerInfo.cli != "" )

                            {
                                m_ctx.incomingCli = agentManagerEvent.call.callerInfo.cli;
                                m_ctx.incomingCallId = agentManagerEvent.call.callId; // used for waitingCallerAcquired
                            }
                           else
                            {
                                m_ctx.incomingCli = null;
                                m_ctx.incomingCallId = null;
                            }
                        }
                    }
                }

                processingTask.SetResult(true);
            }
            catch (JsonException ex)
            {
                Logger.GenLogger.Error(ex);
                Logger.GenLogger.Error("Offending Json: " + msg);
                processingTask.SetResult(false);
            }
            return processingTask.Task;
        }

        /// <summary>
        /// Returns the name of the first entry whose id matches, and throws when none does.
        /// </summary>
        private string GetAgentName(List<UserRegistrationData> userData, long currentUserId){
            for(int i=0; i<userData.Count; i++){
                if(userData[i].id == currentUserId){
                    return userData[i].name;
                }
            }
            throw new Exception("Agent logged in not in user data information");
        }

        /// <summary>
        /// Checks only that WebRequest.Create accepts the address; no request is sent. A malformed
        /// URI or an unregistered scheme returns false.
        /// </summary>
        public static bool ValidateLogonAddress(string address)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(address);
            }
            catch (UriFormatException)
            {
                return false;
            }
            catch (NotSupportedException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// An empty address counts as valid. Anything else must parse as an absolute URI, so a bare
        /// word such as example returns false.
        /// </summary>
        public static bool ValidateWebSocketAddress(string address)
        {
            if (address.Length == 0)
            {
                return true;
            }

            try
            {
                new Uri(address);
            }
            catch (UriFormatException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Serialises any object with Json.NET and sends it through SendJson, so it is not sent
        /// when the session is cancelled or the socket is closed. For outdial requests,
        /// m_outdialConnected is cleared first, and only a later outboundCall success response sets
        /// it again.
        /// </summary>
        public void sendMessage (object message, bool outdialRequest = false )
        {
            string json = JsonConvert.SerializeObject(message);
            Logger.GenLogger.Trace("Send h/b: " + json);
            if ( outdialRequest == true )
            {
                m_outdialConnected = false;
            }
            SendJson (json);
        }

    }
}

/*
 * Collects the application's diagnostics and sends them to the log server. Debug writes
 * timestamped lines to the console and a per-assembly log file. The Err overloads record the last
 * error and, when error logging is on, queue a record through Log, which keeps a bounded in-memory
 * list. StartUpload runs a loop that, once per upload interval, computes a one-letter status code,
 * gathers machine and load figures through WMI, packs up to 100 queued records into one field and
 * posts it all to Config.Url_Log. Records leave the list only after the server answers with an
 * "ok" root element, so a failed post retries them later.
 */
using System;
using System.IO;
using System.Net;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using System.Threading;
using System.Xml;
using System.Management;

namespace BelnoRix
{
    public class Logger
    {
        /// <summary>
        /// Set after the first accepted post. Until then, every status post also carries the
        /// one-time machine details (framework, OS, browser and plugin versions, hardware serials),
        /// so they are resent on each pass until one post succeeds.
        /// </summary>
        private static bool _SentPlayerInfo = false;
        /// <summary>
        /// Backs IsNetworkOk. While it is false, the upload loop still builds its payload but skips
        /// the post, so queued records stay in the list.
        /// </summary>
        public static bool _IsNetworkOk = true;

        /// <summary>
        /// Non-null while the upload loop runs. IsUploading reads it, and StartUpload and
        /// StopUpload check it so only one loop is started.
        /// </summary>
        private static Thread _UploadThread = null;
        /// <summary>
        /// Opened on the first Debug call and kept open for the rest of the process; each line is
        /// flushed as soon as it is written.
        /// </summary>
        public static StreamWriter _DebugFile = null;
        /// <summary>
        /// Queue of NameValueCollection records shared between Log callers and the upload thread;
        /// every access locks on this list itself.
        /// </summary>
        private static ArrayList _LogList = new ArrayList();
        /// <summary>
        /// Serialises Debug calls so lines from different threads don't interleave and the file is
        /// created only once.
        /// </summary>
        private static object _DebugFileLock = new object();
        public static string LastError = "";
        /// <summary>
        /// Set only by the ad-specific Err overload, giving the ad id and sub-status of the most
        /// recent such error.
        /// </summary>
        public static string LastErrorAtAd = "";
        /// <summary>
        /// CPU load samples, one added per diagnose pass, trimmed to a window of 600000 /
        /// Interval_Logger_Upload entries and averaged into the posted cpu field.
        /// </summary>
        private static ArrayList _LoadAverages = new ArrayList();
        /// <summary>
        /// Captured once when the class is initialised, and sent unchanged as the launch field in
        /// every status post.
        /// </summary>
        private static string _LaunchTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

        /// <summary>
        /// Sent with the status post only when time sync is not running and the GPSWork error flag
        /// is set.
        /// </summary>
        public static string VehiclePosition
        {
            get { return _VehiclePosition; }
            set { _VehiclePosition = value; }
        }
        private static string _VehiclePosition = "";

        public static string VehicleSpeed
        {
            get {return _VehicleSpeed; }
            set { _VehicleSpeed = value; }
        }
        private static string _VehicleSpeed = "";

        static private string _Status = "";
        static private string _StatusDetail = "";

        #region Public Properties
        /// <summary>
        /// One-letter code chosen by SetStatusCode. The getter maps null to empty, so the
        /// comparison in SetStatusCode and the posted field never see null.
        /// </summary>
        public static string Status
        {
            get
            {
                return _Status == null ? string.Empty : _Status;
            }
            set
            {
                _Status = value;
            }
        }

        public static string StatusDetail
        {
            get
            {
                return _StatusDetail == null ? string.Empty : _StatusDetail;
            }
            set
            {
                _StatusDetail = value;
            }
        }

        public static bool IsUploading
        {
            get { return _UploadThread != null; }
        }

        public static bool IsNetworkOk
        {
            get { return _IsNetworkOk; }
            set { _IsNetworkOk = value; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Prefixes the message with Util.CurrentTime to the millisecond, prints it, and appends it
        /// to logs\&lt;assembly name&gt;.log under Config.InstallPath. File.CreateText truncates an
        /// existing file, so the first call in each process starts the log afresh. Any failure,
        /// such as a missing logs folder, is swallowed, and the file stays null so the next call
        /// tries to create it again.
        /// </summary>
        public static void Debug(string message)
        {
            try
            {
                string s = String.Format("[{0}] {1}", Util.CurrentTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), message);
                System.Console.WriteLine(s);
                lock (_DebugFileLock)
                {
                    if (_DebugFile == null)
                    {
                        _DebugFile = File.CreateText(Config.InstallPath + @"logs\" + Util.assembly.GetName().Name + ".log");
                    }
                    if (_DebugFile != null)
                    {
                        _DebugFile.WriteLine(s);
                        _DebugFile.Flush();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Records a plain-text error: it is stored in LastError and written through Debug. If
        /// Config.IsLogError is set, it is also queued with placeholder func and stack fields,
        /// because there is no exception to take them from.
        /// </summary>
        public static void Err(string msg)
        {
            try
            {
                LastError = msg;
                Debug(String.Format("Logger: : {0} \n ", msg));

                if (Config.IsLogError)
                {
                    NameValueCollection values = new NameValueCollection();
                    values["type"] = "error";
                    values["report_time"] = Util.CurrentTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    values["message"] = msg;
                    values["func"] = "msg from application, no func";
                    values["stack_trace"] = "no stack";
                    Log(values);
                }
            }
            catch { }
        }

        public static void Err(Exception ex)
        {
            try
            {
                // Returns early for thread abort or interrupt, for an HTTP 503 protocol error, and
                // for DNS name-resolution failures. && binds tighter than ||, so the test reads
                // (ProtocolError and 503) or NameResolutionFailure. Filtered errors leave
                // LastError unchanged and queue nothing.
                if (ex is ThreadAbortException || ex is ThreadInterruptedException || (ex is WebException && (((WebException)ex).Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)((WebException)ex).Response).StatusCode == HttpStatusCode.ServiceUnavailable || ((WebException)ex).Status == WebExceptionStatus.NameResolutionFailure)))
                { return; }

                LastError = ex.ToString();
                Debug(String.Format("Logger: ERROR: {0} \n StackTrace: {1} \n", ex.ToString(), ex.StackTrace));

                if (Config.IsLogError)
                {
                    NameValueCollection values = new NameValueCollection();
                    values["type"] = "error";
                    values["report_time"] = Util.CurrentTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    values["message"] = ex.Message;
                    values["func"] = ex.TargetSite.Name;
                    values["stack_trace"] = ex.StackTrace;
                    Log(values);
                }
            }
            catch { }
        }

        /// <summary>
        /// Same filtering and queuing as Err(Exception). It also stores the ad id and sub-status in
        /// LastErrorAtAd, and adds an AdID field to the queued record.
        /// </summary>
        public static void Err(Exception ex, string AdID, GlobalEnums.eAdSubStatus AdStatus)
        {
            try
            {
                if (ex is ThreadAbortException || ex is ThreadInterruptedException || (ex is WebException && (((WebException)ex).Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)((WebException)ex).Response).StatusCode == HttpStatusCode.ServiceUnavailable || ((WebException)ex).Status == WebExceptionStatus.NameResolutionFailure)))
                { return; }

                LastErrorAtAd = " ERROR AT " + AdID + " At Status " + AdStatus;
                LastError = ex.ToString();
                Debug(String.Format("Logger: ERROR at AD {0} while {1} : \n {2} \n StackTrace: {3} \n", AdID, AdStatus.ToString(), ex.ToString(), ex.StackTrace));

                if (Config.IsLogError)
                {
                    NameValueCollection values = new NameValueCollection();
                    values["type"] = "error";
                    values["report_time"] = Util.CurrentTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    values["message"] = ex.Message;
                    values["func"] = ex.TargetSite.Name;
                    values["stack_trace"] = ex.StackTrace;
                    values["AdID"] = AdID;
                    Log(values);
                }
            }
            catch { }
        }

        /// <summary>
        /// Appends a record to the shared list after dropping the oldest entries beyond 1000. The
        /// trim runs before the add, so the list settles at 1001. For example, with 1001 entries,
        /// extra is 1, one entry is removed, and the add brings the count back to 1001.
        /// </summary>
        public static void Log(NameValueCollection message)
        {
            try
            {
                lock (_LogList)
                {
                    int extra = _LogList.Count - 1000;
                    if (extra > 0) _LogList.RemoveRange(0, extra);
                    _LogList.Add(message);
                }
            }
            catch { }
        }

        /// <summary>
        /// Starts the upload thread once; further calls while it runs do nothing.
        /// </summary>
        public static void StartUpload()
        {
            if (_UploadThread == null)
            {
                Debug("Logger: Starting upload...");
                _UploadThread = Util.StartThread("Logger: Upload", new ThreadStart(_Upload));
            }
        }

        /// <summary>
        /// Aborts the thread through Util.AbortThread and clears the field, so a later StartUpload
        /// can start a fresh loop. Queued records stay in the list.
        /// </summary>
        public static void StopUpload()
        {
            if (_UploadThread != null)
            {
                Debug("Logger: Stopping upload...");
                Util.AbortThread(_UploadThread);
                _UploadThread = null;
            }
        }

        /// <summary>
        /// Posts one instant_log record straight to Config.Url_Log with a new client, bypassing the
        /// queue and the upload loop. The reply is only parsed, not inspected: a reply that is not
        /// XML, or any network error, ends up in Err.
        /// </summary>
        public static void InstantLog(string sMessage, string sValue)
        {
            try
            {
                Util.WebDownload Client = new Util.WebDownload(10000);
                XmlDocument XmlReturned = new XmlDocument();
                NameValueCollection nvcValues = new NameValueCollection();

                nvcValues["type"] = "instant_log";
                nvcValues["value"] = sValue;
                nvcValues["message"] = sMessage;
                nvcValues["display_id"] = Config.RegDisplayId;
                nvcValues["password"] = Config.MacAddress;

                XmlReturned.LoadXml(Encoding.ASCII.GetString(Client.UploadValues(Config.Url_Log, "POST", nvcValues)));

            }
            catch (Exception ex)
            {
                Err(ex);
            }
        }

        public static void SetStatusCode(bool IsDisplayOpen, bool HttpServerIsRunning)
        {
            string msg = "";
            string c = "";
            if (Util.ErrorList.Contains(GlobalEnums.eErrorType.Initializing))
            {
                c = "I";
            }
            else if (Util.ErrorList.Contains(GlobalEnums.eErrorType.Unexpected))
            {
                c = "U";
                msg = Util.ErrorList[GlobalEnums.eErrorType.Unexpected].ToString();
            }
            else if (!IsDisplayOpen)
            {
                c = "C";
            }
            else if (TimeSyncer.IsRunning && TimeSyncer.PeerCount < 2)
            {
                msg = "Unable to find any peers for time synchronization.";
            }
            else if (TimeSyncer.IsRunning && Downloader.DownloadFrom == null && !HttpServerIsRunning)
            {
                msg = "Unable to serve files to peers.";
            }
            else if (!Downloader.IsRunning)
            {
                c = "d";
                msg = "Downloader is not running.";
            }
            else if (Downloader.IsDownloading)
            {
                c = "D";
                msg = "Still trying to download the following files: " + String.Join(", ", Downloader.FilesToDownload) + ".";
            }
            else if (Util.ErrorList.Contains(GlobalEnums.eErrorType.NoAds))
            {
                c = "A";
            }
            else if (Util.ErrorList.Contains(GlobalEnums.eErrorType.InvalidResolution))
            {
                c = "R";
            }
            else if (Util.ErrorList.Contains(GlobalEnums.eErrorType.NoNetwork))
            {
                c = "N";
            }
            else if (Util.ErrorList.Contains(GlobalEnums.eErrorType.GPSWork))
            {
                c = "G";
            }

            // The detail is always overwritten, but only a change of code raises StatusChanged.
            Logger.StatusDetail = msg;
            if (Logger.Status != c)
            {
                Logger.Status = c;
                Logger.OnStatusChanged(new EventArgs());
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Starts with an empty delegate, so OnStatusChanged can invoke it with no null check even
        /// when nothing has subscribed. The sender passed is always null.
        /// </summary>
        public static event EventHandler StatusChanged = delegate { };

        static public void OnStatusChanged(EventArgs args)
        {
            StatusChanged(null, args);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Body of the upload thread, looping until it is aborted. Every 15 seconds it may refresh
        /// the heartbeat. When the deadline has passed, it builds one POST: status fields when
        /// Config.IsInfo is set, WMI figures when Config.IsDiagnose is set, then queued records. An
        /// exception anywhere in a pass is logged and the deadline is not advanced, so the next
        /// tick retries the whole upload.
        /// </summary>
        private static void _Upload()
        {
            // A foreground thread, so while this loop runs it keeps the process alive until it is
            // aborted.
            Thread.CurrentThread.IsBackground = false;
            Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;

            // The first upload waits one full interval after the thread starts.
            DateTime _dtUploadTimerChecker = DateTime.Now.AddMilliseconds(Config.Interval_Logger_Upload);

            string appName = Util.assembly.GetName().Name;
            // Both listed assembly names report as the first app type and anything else as the
            // second. Only the first type refreshes the heartbeat, and only when not in
            // stream-only mode.
            string appType = (appName == "ZalnoDorAdClient" || appName == "ZalnoDorClientWPF") ? "ZalnoDorAdClient" : "ZalnoDorLauncher";
            string appVersion = Util.assembly.GetName().Version.ToString();

            while (true)
            {
                try
                {
                    if (appType == "ZalnoDorAdClient" && !ZalnoDorSettings.IsStreamOnly)
                        Util.SetHeartbeat();

                    // Checked once per 15-second tick, so uploads are spaced by the interval
                    // rounded up to the next tick. For example, with 50000 ms the upload happens
                    // on the tick at about 60 s.
                    if ((DateTime.Now >= _dtUploadTimerChecker) || ((DateTime.Now - _dtUploadTimerChecker).TotalMilliseconds > Config.Interval_Logger_Upload))
                    {
                        // Refreshes Status and StatusDetail just before they are copied into the
                        // post.
                        SetStatusCode(Config._IsDisplayOpen, HttpServer.IsRunning);

                        Util.WebDownload Client = new Util.WebDownload(10000);
                        NameValueCollection nvcValues = new NameValueCollection();

                        if (Config.IsInfo)
                        {
                            nvcValues["launch"] = _LaunchTime;

                            nvcValues["type"] = "status";
                            nvcValues["display_id"] = Config.RegDisplayId;
                            nvcValues["password"] = Config.MacAddress;
                            nvcValues["mac"] = Config.MacAddressOrigianl;
                            nvcValues["app"] = appType;
                            nvcValues["ver"] = appVersion;
                            nvcValues["status"] = Status;
                            nvcValues["status_detail"] = StatusDetail;
                            // While sync runs, the post carries the download source and peer
                            // count. Otherwise, position and speed are sent only when the GPSWork
                            // flag is set; the two branches never both apply.
                            if (TimeSyncer.IsRunning)
                            {
                                nvcValues["download_from"] = Downloader.DownloadFrom != null ? Downloader.DownloadFrom : "";
                                nvcValues["peer_count"] = TimeSyncer.PeerCount.ToString();
                            }
                            else if (Util.ErrorList.Contains(GlobalEnums.eErrorType.GPSWork))
                            {
                                nvcValues["position"] = _VehiclePosition;
                                nvcValues["speed"] = _VehicleSpeed;
                            }

                            if (!_SentPlayerInfo)
                            {
                                nvcValues["framework"] = Environment.Version.Major + "." + Environment.Version.Minor + ";" + Util.HighestFrameworkInstalled().ToString();
                                nvcValues["windows_version"] = Environment.OSVersion.ToString();
                                nvcValues["ie_version"] = Config.Installed_IE_Version.ToString();
                                nvcValues["flash_version"] = Config.Installed_Flash_Version.ToString();
                                nvcValues["64OS"] = Util.Is64OS().ToString();

                                // BEGIN MOTHERBOARD INFO
                                ManagementObjectSearcher oMotherboardsSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
                                using (oMotherboardsSearcher)
                                {
                                    // Every reported baseboard overwrites the field, so with
                                    // several boards the last serial number is sent.
                                    ManagementObjectCollection oMotherboards = oMotherboardsSearcher.Get(); using (oMotherboards)
                                        foreach (ManagementObject oMotherboard in oMotherboards)
                                            using (oMotherboard)
                                            {
                                                nvcValues["MotherboardID"] = (string)oMotherboard["SerialNumber"];
                                            }
                                }
                            }
                        }

                        // Each WMI query has its own try block, so a failing query drops only its
                        // own fields that were not yet set, and the remaining queries still run.
                        if (Config.IsDiagnose)
                        {
                            try
                            {
                                ManagementObjectSearcher oCpusSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_Processor");
                                using (oCpusSearcher)
                                {
                                    ManagementObjectCollection oCpus = oCpusSearcher.Get(); using (oCpus)
                                        foreach (ManagementObject oCpu in oCpus)
                                            using (oCpu)
                                            {
                                                if (!_SentPlayerInfo)
                                                {
                                                    nvcValues["ProcessorType"] = oCpu["Name"].ToString();
                                                    nvcValues["ProcessorCaption"] = oCpu["Caption"].ToString();
                                                    nvcValues["ProcessorID"] = oCpu["ProcessorId"].ToString();
                                                }

                                                // Only the first processor is used, because of the
                                                // break below. Its load is appended each pass. The
                                                // window then keeps the newest 600000 / interval
                                                // samples; for example, a 60000 ms interval keeps 10
                                                // samples, about ten minutes.
                                                _LoadAverages.Add(Int32.Parse(oCpu["LoadPercentage"].ToString()));

                                                while (_LoadAverages.Count > 600 * 1000 / Config.Interval_Logger_Upload) _LoadAverages.RemoveAt(0);

                                                int sum = 0;
                                                foreach (int l in _LoadAverages) sum += l;
                                                // Integer average, truncated: samples 30 and 45 give
                                                // 75 / 2 = 37.
                                                nvcValues["cpu"] = (sum / _LoadAverages.Count).ToString();

                                                break;
                                            }
                                }
                            }
                            catch { }

                            try
                            {
                                ManagementObjectSearcher oMemorySearcher = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMemory");
                                using (oMemorySearcher)
                                {
                                    ManagementObjectCollection oMemories = oMemorySearcher.Get(); using (oMemories)
                                        foreach (ManagementObject oMemory in oMemories)
                                            using (oMemory)
                                            {
                                                // Capacity of the first memory module returned, not
                                                // the sum over all modules.
                                                nvcValues["mem_total"] = oMemory["Capacity"].ToString();
                                                break;
                                            }
                                }
                            }
                            catch { }

                            try
                            {
                                ManagementObjectSearcher oPerformanceSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
                                using (oPerformanceSearcher)
                                {
                                    ManagementObjectCollection oPerformances = oPerformanceSearcher.Get(); using (oPerformances)
                                        foreach (ManagementObject oPerformance in oPerformances)
                                            using (oPerformance)
                                            {
                                                nvcValues["mem_free"] = oPerformance["FreePhysicalMemory"].ToString();
                                                break;
                                            }
                                }
                            }
                            catch { }

                            try
                            {
                                ManagementObjectSearcher oDrivesSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDisk");
                                using (oDrivesSearcher)
                                {
                                    ManagementObjectCollection oDrives = oDrivesSearcher.Get(); using (oDrives)
                                        foreach (ManagementObject oDrive in oDrives)
                                            using (oDrive)
                                            {
                                                // Picks the logical disk whose DeviceID prefixes the
                                                // install path; for example, DeviceID "C:" matches
                                                // an install path starting with "C:\".
                                                if (Config.InstallPath.StartsWith(oDrive["DeviceID"].ToString()))
                                                {
                                                    nvcValues["disk_total"] = oDrive["Size"].ToString();
                                                    nvcValues["disk_free"] = oDrive["FreeSpace"].ToString();

                                                    if (!_SentPlayerInfo)
                                                    {
                                                        nvcValues["HardDiskID"] = oDrive["VolumeSerialNumber"].ToString();
                                                    }

                                                    break;
                                                }
                                            }
                                }
                            }
                            catch { }
                        }

                        object[] sentLogs;
                        // Copies at most the 100 oldest records while holding the lock, so the
                        // slow post below runs without it and Log can keep adding.
                        lock (_LogList) sentLogs = _LogList.GetRange(0, Math.Min(_LogList.Count, 100)).ToArray();
                        for (int i = 0; i < sentLogs.Length; i++)
                        {
                            NameValueCollection log = (NameValueCollection)sentLogs[i];
                            // Each record becomes fields joined by ",," and ended by ";;", all
                            // appended to one logs value. Error records carry time, message and
                            // stack. All other records, including errors when IsLogError is off,
                            // are sent as play records only if IsLogUpload is set. Records not
                            // written here are still removed after an accepted post.
                            if (log["type"] == "error" && Config.IsLogError)
                            {
                                nvcValues["logs"] += ("" + log["type"] + ",," + log["report_time"] + ",," + log["message"] + ",," + log["stack_trace"] + ";;");
                            }
                            else
                            {
                                if (Config.IsLogUpload)
                                {
                                    nvcValues["logs"] += ("" + log["type"] + ",," + log["report_time"] + ",," + log["layout_id"] + ",," + log["ad_type_id"] + ",," + log["campaign_id"] + ",," + log["ad_id"] + ",," + log["scheduled_duration"] + ",," + log["real_duration"] + ",," + log["tick"] + ";;");
                                }
                            }
                        }

                        // Posts only when status reporting is on and the network flag is set;
                        // otherwise the copied batch simply stays queued for a later pass.
                        if (Config.IsInfo && IsNetworkOk)
                        {
                            if (!ZalnoDorSettings.IsStreamOnly)
                                File.Delete(Config.InstallPath + @"logs\AdLog.log");

                            XmlDocument XmlReturned = new XmlDocument();
                            XmlReturned.LoadXml(Encoding.ASCII.GetString(Client.UploadValues(Config.Url_Log, "POST", nvcValues)));

                            // An "ok" root confirms receipt. Only then are the one-time details
                            // marked as sent and exactly the copied records removed by reference,
                            // which keeps any records added during the post.
                            if (XmlReturned.DocumentElement.Name == "ok")
                            {
                                _SentPlayerInfo = true;
                                lock (_LogList)
                                    foreach (object log in sentLogs)
                                        _LogList.Remove(log);
                            }
                        }

                        // The next deadline counts from the end of this pass, so time spent on WMI
                        // queries and the post pushes later uploads back.
                        _dtUploadTimerChecker = DateTime.Now.AddMilliseconds(Config.Interval_Logger_Upload);
                    }
                }
                catch (Exception ex)
                {
                    // Protocol and connection failures go only to Debug, leaving LastError and the
                    // queue untouched. All other exceptions go through Err.
                    if (ex is WebException && ((WebException)ex).Status == WebExceptionStatus.ProtocolError)
                    {
                        Logger.Debug("Logger: Unable to Upload ProtocolError");
                    }
                    else if (ex is WebException && ((WebException)ex).Status == WebExceptionStatus.ConnectFailure)
                    {
                        Logger.Debug("Logger: Unable to download file Connection Failuare");
                    }
                    else
                        Logger.Err(ex);
                }
                
                // A fixed tick that also sets how often the heartbeat is refreshed.
                System.Threading.Thread.Sleep(15000);
            }
        }

        #endregion

        #region Utility

        /// <summary>
        /// Parses a query string. Text up to and including the first '?' is dropped, pairs are
        /// split on '&amp;', and each pair is split on its first '=' only. Empty keys are skipped,
        /// a key without '=' gets an empty value, values are not URL-decoded, and repeated keys are
        /// combined by NameValueCollection.Add. For example, "x?a=1&amp;b&amp;=2&amp;c=d=e" yields
        /// a=1, b="" and c="d=e".
        /// </summary>
        public static NameValueCollection NameValueCollection(string qs)
        {
            NameValueCollection outgoing = new NameValueCollection();
            qs = qs.IndexOf('?') >= 0 ? qs.Remove(0, qs.IndexOf('?') + 1) : qs;
            string[] pairs = qs.Split("&".ToCharArray());

            for (int k = 0; k < pairs.Length; k++)
            {
                string[] s = pairs[k].Split("=".ToCharArray(), 2);
                if (s[0].Length > 0)
                    outgoing.Add(s[0], s.Length > 1 ? s[1] : "");
            }

            return outgoing;
        }

        /// <summary>
        /// Builds key=value pairs joined by '&amp;'. Values are escaped with Uri.EscapeDataString
        /// but keys are not, and a null value becomes empty. A key holding several values has them
        /// joined with commas by the indexer, and they are escaped together.
        /// </summary>
        public static string ConstructQueryString(NameValueCollection parameters)
        {
            string[] items = new string[parameters.Keys.Count];

            for (int i = 0; i < parameters.Keys.Count; i++)
            {
                string name = parameters.GetKey(i);
                items[i] = name + "=" + Uri.EscapeDataString(parameters[name] ?? "");

            }

            return String.Join("&", items);
        }

        #endregion
    }
}

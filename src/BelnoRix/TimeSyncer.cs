/*
 * Keeps peer displays on one clock and one download source. With no Config.Sync value, a send
 * thread multicasts a short announcement at a fixed interval. A listen thread records every sender
 * and elects the lowest address, by string order, as master. An NTP timer on non-masters queries
 * that master and passes the time to Util.SetServerTime. The listener also points
 * Downloader.DownloadFrom at the master's HTTP server, or clears it when this machine wins. With
 * Sync set to "master", no thread or timer starts; with any other value, that host serves both
 * time and files.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections;
using System.Text;
using System.Diagnostics;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using BelnoRix;
using InternetTime;
using System.Timers;
using System.Net.NetworkInformation;

namespace BelnoRix
{
    public class TimeSyncer
    {
        #region Public Properties

        /// <summary>
        /// Playing only after Start runs in peer or fixed-server mode. IsRunning reads it, and the
        /// logger uses IsRunning to choose status fields.
        /// </summary>
        public static GlobalEnums.eStatus Status = GlobalEnums.eStatus.None;
        /// <summary>
        /// Stamped on every NTP timer tick, recording when the tick last fired.
        /// </summary>
        public static DateTime dtSentThreadBeenActive = DateTime.Now;
        /// <summary>
        /// Shared client. Its TimeServer is set by the listener when a remote master is elected, or
        /// by the tick handler in fixed-server mode.
        /// </summary>
        public static SNTPClient sntpclient = new SNTPClient();
        public static System.Timers.Timer _tmrNTPSender;

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the first IPv4 address in this host's DNS entry, or empty if there is none. It
        /// is compared with sender addresses to recognise this machine's own announcements, so on a
        /// host with several IPv4 addresses only the first counts as local.
        /// </summary>
        public static string GetIP()
        {
            string strHostName = Dns.GetHostName();

            IPHostEntry ipEntry = Dns.GetHostEntry(strHostName);

            foreach (IPAddress addr in ipEntry.AddressList)
            {
                // Peers announce themselves by IPv4 multicast, so only an IPv4 address can match.
                if (addr.AddressFamily != AddressFamily.InterNetwork)
                    continue;
                return addr.ToString();
            }
            return "";
        }

        #endregion

        #region Private Members

        private static Thread _SendThread = null;
        private static Thread _ListenThread = null;
        /// <summary>
        /// Starts true, so the timer does not query anyone until a remote master has been elected
        /// or a fixed server is set.
        /// </summary>
        public static bool IsMasterServer = true;
        /// <summary>
        /// Resolved once at class initialisation.
        /// </summary>
        public static string LocalIP = GetIP();
        /// <summary>
        /// Time the current master's announcement last arrived; after 30 seconds without one, the
        /// election restarts.
        /// </summary>
        static DateTime _LastUpdateFromMasterServer = DateTime.MinValue;
        static String _MasterServer = null;
        /// <summary>
        /// Maps sender address to the time it was last heard. Entries are overwritten but never
        /// removed; PeerCount filters them by age.
        /// </summary>
        static Hashtable _PeerList = new Hashtable();
        static Hashtable _RemoteTimeList = new Hashtable();

        #endregion

        #region Public Properties

        public static bool IsRunning
        {
            get { return Status == GlobalEnums.eStatus.Playing; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates the repeating timer only if none exists, using Interval_TimeSyncer_NTPTimer.
        /// System.Timers.Timer raises Elapsed on thread-pool threads.
        /// </summary>
        public static void StartNTPTimer()
        {
            try
            {
                if (_tmrNTPSender == null)
                {
                    Logger.Debug("TimeSyncer: Starting NTP Sender Timer...");
                    
                    _tmrNTPSender = new System.Timers.Timer();
                    _tmrNTPSender.AutoReset = true;
                    _tmrNTPSender.Elapsed += new ElapsedEventHandler(_tmrNTPSender_Elapsed);
                    _tmrNTPSender.Interval = Config.Interval_TimeSyncer_NTPTimer;
                    _tmrNTPSender.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Err(ex);
            }
        }

        /// <summary>
        /// Disposes the timer and clears the field so a later StartNTPTimer builds a new one.
        /// </summary>
        public static void StopNTPTimer()
        {
            try
            {
                if (_tmrNTPSender != null)
                {
                    Logger.Debug("TimeSyncer: Stopping NTP Sender Timer...");

                    _tmrNTPSender.Enabled = false;
                    _tmrNTPSender.Stop();
                    _tmrNTPSender.Dispose();
                    _tmrNTPSender = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Err(ex);
            }
        }

        /// <summary>
        /// In peer mode, each thread and the timer is started only if absent, so repeat calls
        /// duplicate nothing.
        /// </summary>
        public static void Start()
        {
            if (Config.Sync == "")
            {
                if (_SendThread == null)
                {
                    Logger.Debug("TimeSyncer: Starting send...");
                    _SendThread = Util.StartThread("TimeSyncer: Send", new ThreadStart(_Send));
                }

                if (_ListenThread == null)
                {
                    Logger.Debug("TimeSyncer: Starting listen...");
                    _ListenThread = Util.StartThread("TimeSyncer: Listen", new ThreadStart(_Listen));
                }

                StartNTPTimer();
                Status = GlobalEnums.eStatus.Playing;
            }
            else
            {
                if (Config.Sync == "master")
                {
                    IsMasterServer = true;
                    Downloader.DownloadFrom = null;
                }
                else
                {
                    IsMasterServer = false;
                    Downloader.DownloadFrom = "http://" + Config.Sync + ":" + HttpServer.Port + "/";

                    StartNTPTimer();
                    Status = GlobalEnums.eStatus.Playing;
                }
            }
        }

        /// <summary>
        /// Runs on every timer interval.
        /// </summary>
        private static void _tmrNTPSender_Elapsed(object sender, ElapsedEventArgs e)
        {
            dtSentThreadBeenActive = DateTime.Now;

            // If a time server is configured, sync with that server instead of the elected master.
            if (Config.Sync != "" && Config.Sync != "master")
            {
                sntpclient.TimeServer = Config.Sync;
                IsMasterServer = false;
            }

            try
            {
                // A master keeps its own clock. Others query the current TimeServer. A failure is
                // logged, and the next tick tries again.
                if (!IsMasterServer)
                {
                    sntpclient.Connect(true);
                    Util.SetServerTime(sntpclient.TimeFromNTP);
                }
            }
            catch (Exception ex)
            {
                Logger.Err(ex);
            }
        }

        /// <summary>
        /// Aborts and clears both threads, disposes the timer and sets Status to None, so IsRunning
        /// turns false. Election state such as the master and the peer list is kept.
        /// </summary>
        public static void Stop()
        {
            if (_SendThread != null)
            {
                Logger.Debug("TimeSyncer: Stopping send...");
                Util.AbortThread(_SendThread);
                _SendThread = null;
            }

            if (_ListenThread != null)
            {
                Logger.Debug("TimeSyncer: Stopping listen...");
                Util.AbortThread(_ListenThread);
                _ListenThread = null;
            }

            StopNTPTimer();
            Status = GlobalEnums.eStatus.None;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Background thread that sends the announcement to the configured multicast group and port
        /// every Interval_TimeSyncer_Send. On any error the client is closed. An abort or interrupt
        /// ends the thread; any other error makes a new client and sending resumes.
        /// </summary>
        private static void _Send()
        {
            Thread.CurrentThread.IsBackground = true;

            byte[] data = Encoding.ASCII.GetBytes("uc");

            UdpClient client = new UdpClient(Config.MulticastAddress, Config.MulticastPort);
            client.EnableBroadcast = true;

            while (true)
            {
                try
                {
                    client.Send(data, data.Length);
                    Thread.Sleep(Config.Interval_TimeSyncer_Send);
                }
                catch (Exception ex)
                {
                    Logger.Err(ex);
                    if (client != null)
                        client.Close();
                    if (ex is ThreadAbortException || ex is ThreadInterruptedException)
                        return;
                    client = new UdpClient(Config.MulticastAddress, Config.MulticastPort);
                    client.EnableBroadcast = true;
                }
            }
        }

        /// <summary>
        /// Counts addresses heard within the last five minutes; for example, entries last seen 2
        /// and 7 minutes ago give 1.
        /// </summary>
        public static int PeerCount
        {
            get
            {
                int count = 0;
                try
                {
                    lock (_PeerList)
                    {
                        foreach (DictionaryEntry item in _PeerList)
                        {
                            DateTime lastSeen = (DateTime)item.Value;
                            if (lastSeen.AddMinutes(5).CompareTo(DateTime.Now) > 0)
                                count++;
                        }
                    }
                }
                catch { }
                return count;
            }
        }

        /// <summary>
        /// The outer loop rebuilds the socket after a setup failure, waiting Interval_RetryOnError
        /// between tries. The inner loop handles one datagram at a time and logs per-packet errors
        /// without leaving the loop.
        /// </summary>
        private static void _Listen()
        {
            while (true)
            {
                Socket socket = null;
                MulticastOption multicastOption = new MulticastOption(IPAddress.Parse(Config.MulticastAddress));

                try
                {
                    EndPoint remoteEP;
                    byte[] data;
                    IAsyncResult asyncResult;
                    EndPoint remoteEP2;
                    string[] parts;
                    string remoteIP;
                    string command;
                    try
                    {
                        remoteEP = new IPEndPoint(IPAddress.Any, Config.MulticastPort);
                        socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                        socket.Bind(remoteEP);
                        socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, multicastOption);
                        data = new byte[200];

                        while (true)
                        {
                            try
                            {
                                // Begins a receive and blocks on its wait handle, which amounts to
                                // a synchronous receive.
                                asyncResult = socket.BeginReceiveFrom(data, 0, data.Length, SocketFlags.None, ref remoteEP, null, null);
                                asyncResult.AsyncWaitHandle.WaitOne();
                                
                                remoteEP2 = new IPEndPoint(IPAddress.Any, 0);
                                parts = Encoding.ASCII.GetString(data, 0, socket.EndReceiveFrom(asyncResult, ref remoteEP2)).Split(new char[] { ';' });
                                remoteIP = ((IPEndPoint)remoteEP2).Address.ToString();

                                // Any datagram, whatever its content, refreshes its sender in the
                                // peer list.
                                lock (_PeerList) _PeerList[remoteIP] = DateTime.Now;

                                command = parts[0];
                                if (command == "uc")
                                {
                                    // If the master has been silent for more than 30 seconds, it
                                    // is forgotten so the next announcement restarts the election.
                                    if ((DateTime.Now - _LastUpdateFromMasterServer).TotalSeconds > 30)
                                    {
                                        _MasterServer = null;
                                    }

                                    if (_MasterServer == null || _MasterServer.CompareTo(remoteIP) > 0)
                                    {
                                        _MasterServer = remoteIP;
                                        // The download source changes only when the master does.
                                        Downloader.DownloadFrom = _MasterServer == LocalIP ? null : "http://" + _MasterServer + ":" + HttpServer.Port + "/";
                                    }

                                    // Only the master's own announcements refresh the 30-second
                                    // window. This machine becomes master when its own
                                    // announcement arrives and wins.
                                    if (_MasterServer == remoteIP)
                                    {
                                        _LastUpdateFromMasterServer = DateTime.Now;
                                        if (remoteIP != LocalIP)
                                        {
                                            IsMasterServer = false;

                                            sntpclient.TimeServer = _MasterServer;
                                        }
                                        else
                                        {
                                            IsMasterServer = true;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Err(ex);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Err(ex);
                    }
                }
                finally
                {
                    // Leaves the multicast group, ignoring any failure, and always closes the
                    // socket before the retry wait.
                    if (socket != null)
                    {
                        try
                        {
                            try
                            {
                                if (multicastOption != null)
                                { socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, multicastOption); }
                            }
                            catch
                            { }
                        }
                        finally
                        { socket.Close(); }
                    }
                }

                Thread.Sleep(Config.Interval_RetryOnError);
            }
        }
        #endregion
    }
}

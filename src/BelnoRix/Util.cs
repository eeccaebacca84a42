using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using Ionic.Zip;
using Microsoft.Win32;

namespace BelnoRix
{
    /// <summary>
    /// Helpers shared by the downloader, the logger and the time syncer.
    /// </summary>
    public static class Util
    {
        #region Time
        private static TimeSpan _ServerTimeOffset = TimeSpan.Zero;

        /// <summary>
        /// The local clock moved by the offset that the last SetServerTime recorded.
        /// </summary>
        public static DateTime CurrentTime
        {
            get { return DateTime.Now + _ServerTimeOffset; }
        }

        /// <summary>
        /// Records how far the given server time is from the local clock. The machine's clock is
        /// not changed.
        /// </summary>
        public static void SetServerTime(DateTime serverTime)
        {
            _ServerTimeOffset = serverTime - DateTime.Now;
        }
        #endregion

        #region Program
        /// <summary>
        /// The running program, which names the log file and the app in the status upload.
        /// </summary>
        public static Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

        /// <summary>
        /// Messages keyed by GlobalEnums.eErrorType, filled by the host programs.
        /// </summary>
        public static Hashtable ErrorList = new Hashtable();

        /// <summary>
        /// Records when the ad client was last alive, for its launcher to read.
        /// </summary>
        public static void SetHeartbeat()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\ZalnoDor"))
            {
                key.SetValue("Heartbeat", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
        }
        #endregion

        #region Threads
        public static Thread StartThread(string name, ThreadStart start)
        {
            Thread thread = new Thread(start);
            thread.Name = name;
            thread.Start();
            return thread;
        }

        public static void AbortThread(Thread thread)
        {
            try
            {
                thread.Abort();
                thread.Join(5000);
            }
            catch (Exception e)
            {
                Logger.Err(e);
            }
        }
        #endregion

        #region Files
        public static string GetMd5(string path)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(path))
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
            }
        }

        public static bool DotNetZIP_UnZIPFile(string zipPath, string folder)
        {
            try
            {
                using (ZipFile zip = ZipFile.Read(zipPath))
                {
                    zip.ExtractAll(folder, ExtractExistingFileAction.OverwriteSilently);
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Err(e);
                return false;
            }
        }
        #endregion

        #region Web
        /// <summary>
        /// A WebClient whose requests time out after the given milliseconds.
        /// </summary>
        public class WebDownload : WebClient
        {
            private int _Timeout;

            public WebDownload(int timeout)
            {
                _Timeout = timeout;
            }

            protected override WebRequest GetWebRequest(Uri address)
            {
                WebRequest request = base.GetWebRequest(address);
                request.Timeout = _Timeout;
                return request;
            }
        }
        #endregion

        #region Machine
        /// <summary>
        /// The highest version listed under NDP, or the running framework's where none is listed.
        /// </summary>
        public static Version HighestFrameworkInstalled()
        {
            Version highest = null;
            using (RegistryKey ndp = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP"))
            {
                if (ndp != null)
                {
                    foreach (string name in ndp.GetSubKeyNames())
                    {
                        if (!name.StartsWith("v"))
                            continue;
                        using (RegistryKey key = ndp.OpenSubKey(name))
                        using (RegistryKey full = key.OpenSubKey("Full"))
                        {
                            Version version;
                            if (Version.TryParse((string)(full ?? key).GetValue("Version", name.Substring(1)), out version) && (highest == null || version > highest))
                                highest = version;
                        }
                    }
                }
            }
            return highest ?? Environment.Version;
        }

        public static bool Is64OS()
        {
            return Environment.Is64BitOperatingSystem;
        }

        /// <summary>
        /// The MAC of the first up, non-loopback interface, written as WMI writes it
        /// ("00:1A:2B:3C:4D:5E"); isFound tells whether defaultMAC is one of the machine's.
        /// </summary>
        public static string GetMacAddress(string defaultMAC, out bool isFound)
        {
            string first = "";
            isFound = false;
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                string mac = BitConverter.ToString(adapter.GetPhysicalAddress().GetAddressBytes()).Replace('-', ':');
                if (mac == defaultMAC)
                    isFound = true;
                if (first == "" && adapter.OperationalStatus == OperationalStatus.Up && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    first = mac;
            }
            return first;
        }
        #endregion
    }
}

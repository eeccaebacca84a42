/*
 * Tests the Logger and Config: the time-stamped log file, the periodic status upload with hardware
 * facts and error logs, the ranking in SetStatusCode, instant logs, and how the MAC address is
 * chosen. Each test gets its own TestServer. Dispose stops the upload and the Downloader and
 * clears DownloadFrom and Util.ErrorList, because those are static and would otherwise reach the
 * next test. UploadOnce drives every upload check.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Xunit;

namespace BelnoRix.Tests
{
    public class LoggerTests : IDisposable
    {
        private TestServer _Server = new TestServer();

        public void Dispose()
        {
            Logger.StopUpload();
            Downloader.Stop();
            Downloader.DownloadFrom = null;
            Util.ErrorList.Clear();
            _Server.Dispose();
        }

        /// <summary>
        /// Empties Posts first because WaitForPost returns the first match without dequeuing, so an
        /// older status post would otherwise be found. It then starts the upload, waits up to 20
        /// seconds for one status POST, and stops again.
        /// </summary>
        private NameValueCollection UploadOnce()
        {
            NameValueCollection post;
            while (_Server.Posts.TryDequeue(out post)) { }
            Logger.StartUpload();
            post = _Server.WaitForPost(p => p["type"] == "status");
            Logger.StopUpload();
            Assert.NotNull(post);
            return post;
        }

        [Fact]
        public void DebugWritesATimeStampedLineToTheProgramsLog()
        {
            string message = "probe " + Guid.NewGuid();
            Logger.Debug(message);

            // The log sits under InstallPath/logs and is named after the running assembly.
            string log = Config.InstallPath + "logs" + Config.DirectorySeparatorChar + Util.assembly.GetName().Name + ".log";
            // FileShare.ReadWrite lets the test open the file even if the Logger still has it open
            // for writing.
            using (StreamReader reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Assert.Matches(new Regex(@"^\[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}\] " + message + "$", RegexOptions.Multiline), reader.ReadToEnd());
        }

        [Fact]
        public void UploadPostsStatusFactsAndLogs_DroppingThemOnlyOnOk()
        {
            string quiet = "quiet " + Guid.NewGuid(), loud = "loud " + Guid.NewGuid();
            // Error logging is off while the quiet message is logged and on for the loud one; only
            // the loud one should be uploaded.
            Reg.Set("IsLogError", 0);
            Logger.Err(quiet);
            Reg.Set("IsLogError", 1);
            Logger.Err(loud);
            Help.Configure("interval_logger_upload='1'");
            // With Heartbeat removed, finding it afterwards proves this upload wrote it.
            Reg.Delete("Heartbeat");
            // The upload runs as the ad client, which also leaves a heartbeat for its launcher.
            Assembly program = Util.assembly;
            Util.assembly = typeof(ZalnoDorAdClient.Program).Assembly;

            // The server refuses this first upload.
            _Server.Answer = "<error/>";
            NameValueCollection first;
            try
            {
                first = UploadOnce();
            }
            finally
            {
                Util.assembly = program;
            }
            Assert.NotNull(Reg.Get("Heartbeat"));
            // The refused post still carries the display id, the original MAC, the ad client's
            // name and version, the status, and every listed fact.
            Assert.Equal(Config.RegDisplayId, first["display_id"]);
            Assert.Equal(Config.MacAddressOrigianl, first["mac"]);
            Assert.Equal("ZalnoDorAdClient", first["app"]);
            Assert.Equal(typeof(ZalnoDorAdClient.Program).Assembly.GetName().Version.ToString(), first["ver"]);
            Assert.Equal(Logger.Status, first["status"]);
            foreach (string fact in new[] { "framework", "MotherboardID", "ProcessorType", "cpu", "mem_total", "mem_free", "disk_total", "disk_free", "HardDiskID" })
                Assert.False(string.IsNullOrEmpty(first[fact]), fact + " is missing");
            // The loud message sits between empty fields in the uploaded log record.
            Assert.Contains(",," + loud + ",,", first["logs"]);
            Assert.DoesNotContain(quiet, first["logs"]);

            // The refused upload sent the player's facts but did not count them as sent.
            _Server.Answer = "<ok/>";
            // After the refusal the second post resends both the log and the facts. Once that post
            // is answered with ok, the third carries neither; logs may be absent there, hence the
            // empty fallback.
            NameValueCollection second = UploadOnce();
            Assert.Contains(loud, second["logs"]);
            Assert.False(string.IsNullOrEmpty(second["MotherboardID"]));
            NameValueCollection third = UploadOnce();
            Assert.DoesNotContain(loud, third["logs"] ?? "");
            Assert.Null(third["MotherboardID"]);
        }

        [Fact]
        public void StatusCodeFollowsItsOrderAndRaisesStatusChangedOnChange()
        {
            // Counts each StatusChanged raised during the test.
            int changes = 0;
            EventHandler counter = (sender, e) => changes++;
            Logger.StatusChanged += counter;
            try
            {
                // Initializing outranks Unexpected even with an empty detail, so the code is I.
                Util.ErrorList[GlobalEnums.eErrorType.Initializing] = "";
                Util.ErrorList[GlobalEnums.eErrorType.Unexpected] = "boom";
                Logger.SetStatusCode(false, false);
                Assert.Equal("I", Logger.Status);
                Util.ErrorList.Remove(GlobalEnums.eErrorType.Initializing);
                Logger.SetStatusCode(false, false);
                // Without Initializing the Unexpected error wins and its text becomes the detail.
                Assert.Equal("U", Logger.Status);
                Assert.Equal("boom", Logger.StatusDetail);
                Util.ErrorList.Clear();
                Logger.SetStatusCode(false, false);
                // With no errors the first argument decides the code: false gives C, true gives d.
                Assert.Equal("C", Logger.Status);
                Logger.SetStatusCode(true, false);
                Assert.Equal("d", Logger.Status);

                // DownloadFrom points at a free port that nothing listens on, so waiting.bin stays
                // queued and the code becomes D with the file named in the detail.
                Downloader.DownloadFrom = "http://127.0.0.1:" + Help.FreePort() + "/";
                Downloader.Add("waiting.bin", Help.AdPath("waiting.bin"), 0, "", null, true, false, null);
                Downloader.Start(false);
                Logger.SetStatusCode(true, false);
                Assert.Equal("D", Logger.Status);
                Assert.Contains("waiting.bin", Logger.StatusDetail);

                Downloader.Clear();
                // All four errors are set at once and then removed in order. At each step the
                // first remaining one shows, giving A, R, N, G, so NoAds outranks
                // InvalidResolution, NoNetwork and GPSWork.
                GlobalEnums.eErrorType[] errors = { GlobalEnums.eErrorType.NoAds, GlobalEnums.eErrorType.InvalidResolution, GlobalEnums.eErrorType.NoNetwork, GlobalEnums.eErrorType.GPSWork };
                foreach (GlobalEnums.eErrorType error in errors)
                    Util.ErrorList[error] = "";
                for (int i = 0; i < errors.Length; i++)
                {
                    Logger.SetStatusCode(true, false);
                    Assert.Equal("ARNG".Substring(i, 1), Logger.Status);
                    Util.ErrorList.Remove(errors[i]);
                }
                // The codes I, U, C, d, D, A, R, N, G make nine changes.
                Assert.Equal(9, changes);
                // With every error gone and the queue empty, the code returns to d for a tenth
                // change; repeating it raises nothing, so the count stays 10.
                Logger.SetStatusCode(true, false);
                Logger.SetStatusCode(true, false);
                Assert.Equal(10, changes);
            }
            finally
            {
                Logger.StatusChanged -= counter;
            }
        }

        [Fact]
        public void InstantLogPostsOneMessageAtOnce()
        {
            Logger.InstantLog("screen_on", "1");

            NameValueCollection post = _Server.WaitForPost(p => p["type"] == "instant_log" && p["message"] == "screen_on", 5);
            Assert.NotNull(post);
            Assert.Equal("1", post["value"]);
            Assert.Equal(Config.RegDisplayId, post["display_id"]);
            // The password field carries Config.MacAddress.
            Assert.Equal(Config.MacAddress, post["password"]);
        }

        [Fact]
        public void MacAddressKeepsALiveDefaultMacElseWritesTheFirstAdaptersBack()
        {
            // Live, non-loopback adapters, written as colon-separated hex pairs to match Config's
            // format.
            string[] macs = NetworkInterface.GetAllNetworkInterfaces()
                .Where(adapter => adapter.OperationalStatus == OperationalStatus.Up && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(adapter => BitConverter.ToString(adapter.GetPhysicalAddress().GetAddressBytes()).Replace('-', ':')).ToArray();
            Assert.NotEmpty(macs);

            // Three cases: no DefaultMAC, the last live adapter's address, and an address the
            // expected line treats as not matching that adapter.
            foreach (string defaultMac in new[] { null, macs.Last(), "00:00:5E:00:53:01" })
            {
                if (defaultMac == null)
                    Reg.Delete("DefaultMAC");
                else
                    Reg.Set("DefaultMAC", defaultMac);
                // Clearing both private caches makes Config read the registry and adapters again.
                Help.ResetStatic(typeof(Config), "_MacAddress", null);
                Help.ResetStatic(typeof(Config), "_MacAddressOrigianl", null);

                // A DefaultMAC is kept only when it equals macs.Last(); otherwise macs[0] is used
                // and written back. The original address stays macs[0] in all three cases.
                string expected = defaultMac == macs.Last() ? defaultMac : macs[0];
                Assert.Equal(expected, Config.MacAddress);
                Assert.Equal(macs[0], Config.MacAddressOrigianl);
                Assert.Equal(expected, Reg.Get("DefaultMAC"));
            }

            // A display whose settings key is missing still has its address, and it is written back.
            object installPath = Reg.Get("InstallPath");
            // Deleting the whole key removes InstallPath and ServerURL too, so the finally block
            // restores both for the later tests.
            Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\ZalnoDor");
            Help.ResetStatic(typeof(Config), "_MacAddress", null);
            Help.ResetStatic(typeof(Config), "_MacAddressOrigianl", null);
            try
            {
                Assert.Equal(macs[0], Config.MacAddress);
                Assert.Equal(macs[0], Reg.Get("DefaultMAC"));
            }
            finally
            {
                Reg.Set("InstallPath", installPath);
                Reg.Set("ServerURL", _Server.Url);
            }
        }
    }
}

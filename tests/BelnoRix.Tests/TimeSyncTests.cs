/*
 * Tests TimeSyncer and HttpServer: how the Sync registry value picks the time source and the
 * master role, how displays elect a master over multicast, and how the master shares finished
 * downloads on port 7000. Dispose stops all three services and resets Sync, DownloadFrom and
 * IsMasterServer, so each test starts as a master loading from the content server.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace BelnoRix.Tests
{
    /// <summary>
    /// These run inside the test command's network namespace, where chronyd serves 127.0.0.1:123,
    /// multicast stays on lo, and lo also holds 10.9.0.1 to stand for a peer display.
    /// </summary>
    public class TimeSyncTests : IDisposable
    {
        /// <summary>
        /// Writes or removes Sync, then sets Config's private _Sync field to an empty string before
        /// TimeSyncer starts.
        /// </summary>
        private static void SetSync(string sync)
        {
            if (sync == null)
                Reg.Delete("Sync");
            else
                Reg.Set("Sync", sync);
            Help.ResetStatic(typeof(Config), "_Sync", "");
        }

        public void Dispose()
        {
            TimeSyncer.Stop();
            HttpServer.Stop();
            Downloader.Stop();
            SetSync(null);
            Downloader.DownloadFrom = null;
            TimeSyncer.IsMasterServer = true;
        }

        [Fact]
        public void TimeComesFromTheConfiguredNtpServer()
        {
            // An address in Sync makes that host the source: downloads come from its port 7000 and
            // this display is not master.
            SetSync("127.0.0.1");
            TimeSyncer.Start();
            Assert.Equal("http://127.0.0.1:7000/", Downloader.DownloadFrom);
            Assert.False(TimeSyncer.IsMasterServer);

            // The server time is pushed an hour ahead. The test then waits up to 15 seconds for
            // CurrentTime to come back within a second of DateTime.Now.
            Util.SetServerTime(DateTime.Now.AddHours(1));
            Assert.True(Help.WaitUntil(() => Math.Abs((Util.CurrentTime - DateTime.Now).TotalSeconds) < 1, 15));
        }

        [Fact]
        public void MasterSyncMakesThisDisplayTheMaster()
        {
            // Preset as a peer, so Start itself must restore the master role.
            Downloader.DownloadFrom = "http://127.0.0.1:7000/";
            TimeSyncer.IsMasterServer = false;
            SetSync("master");
            TimeSyncer.Start();

            Assert.True(TimeSyncer.IsMasterServer);
            Assert.Null(Downloader.DownloadFrom);
        }

        [Fact]
        public void DisplaysElectTheLowestAddressAsMaster()
        {
            // Binding the peer's address fails outside the namespace, before anything is multicast.
            using (UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Parse("10.9.0.1"), 0)))
            {
                // With no Sync value the displays elect a master among themselves.
                SetSync(null);
                Downloader.DownloadFrom = "http://127.0.0.1:7000/";
                TimeSyncer.IsMasterServer = false;
                TimeSyncer.Start();

                // Alone, the display counts only itself, becomes master and drops DownloadFrom.
                Assert.True(Help.WaitUntil(() => TimeSyncer.PeerCount == 1 && TimeSyncer.IsMasterServer));
                Assert.Null(Downloader.DownloadFrom);

                byte[] announce = Encoding.ASCII.GetBytes("uc");
                // The announce is sent again on every poll until DownloadFrom moves to the peer.
                // The peer is expected to win, turn this display into a peer, and bring the count
                // to two.
                Assert.True(Help.WaitUntil(() =>
                {
                    peer.Send(announce, announce.Length, new IPEndPoint(IPAddress.Parse(Config.MulticastAddress), Config.MulticastPort));
                    return Downloader.DownloadFrom == "http://10.9.0.1:7000/";
                }));
                Assert.False(TimeSyncer.IsMasterServer);
                Assert.Equal(2, TimeSyncer.PeerCount);
            }
        }

        [Fact]
        public void MasterServesItsFinishedDownloadsToPeers()
        {
            // Another display on this machine holds the port.
            TcpListener taken = new TcpListener(IPAddress.Any, 7000);
            // While the port is held, HttpServer.Start cannot bind and does not run; the port is
            // then released.
            taken.Start();
            HttpServer.Start();
            taken.Stop();
            Assert.False(HttpServer.IsRunning);

            using (TestServer server = new TestServer())
            using (WebClient client = new WebClient())
            {

                byte[] bytes = Help.RandomBytes(4000);
                server.Files["shared.bin"] = bytes;
                // A normal download from the TestServer gives the master a finished file to serve.
                Downloader.Add("shared.bin", Help.AdPath("shared.bin"), bytes.Length, "", Help.Md5(bytes), true, false, null);
                Downloader.Start(false);
                Assert.True(Help.WaitUntil(() => !Downloader.IsDownloading));

                HttpServer.Start();
                Assert.True(HttpServer.IsRunning);
                // Finished files are served by name from the root, and an unknown name answers
                // 404.
                Assert.Equal(bytes, client.DownloadData("http://127.0.0.1:7000/shared.bin"));
                WebException missing = Assert.Throws<WebException>(() => client.DownloadData("http://127.0.0.1:7000/unknown.bin"));
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)missing.Response).StatusCode);

                // A peer display points its Downloader at the master.
                Downloader.DownloadFrom = "http://127.0.0.1:7000/";
                string peerCopy = Config.InstallPath + "peer" + Config.DirectorySeparatorChar + "shared.bin";
                // No second Start: the loop still running from above is expected to pick up this
                // entry. Because the content server's count stays at 1, the peer copy can only
                // have come from port 7000.
                Downloader.Add("shared.bin", peerCopy, bytes.Length, "", Help.Md5(bytes), true, false, null);
                Assert.True(Help.WaitUntil(() => !Downloader.IsDownloading));
                Assert.Equal(bytes, File.ReadAllBytes(peerCopy));
                Assert.Equal(1, server.Requests["shared.bin"]);
            }
        }
    }
}

/*
 * Tests the Downloader against a local TestServer. Each test queues files with a size and an MD5,
 * starts the static download loop, and polls until IsDownloading turns false. It then checks the
 * ad folder, the server's request and Range records, and any posted reports. The constructor
 * clears DownloadFrom and sets bps to 0 and both intervals to 100, so every test starts from the
 * same settings. Dispose stops the loop before the server closes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Xunit;

namespace BelnoRix.Tests
{
    public class DownloaderTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own port and
        /// empty Files, Requests and Ranges, and ServerURL is rewritten to this server.
        /// </summary>
        private TestServer _Server = new TestServer();

        public DownloaderTests()
        {
            // With DownloadFrom null the requests reach the TestServer that ServerURL names, as
            // the Requests and Ranges checks below show.
            Downloader.DownloadFrom = null;
            Help.Configure("bps='0' interval_download_download='100' interval_download_maintain='100'");
        }

        public void Dispose()
        {
            // The loop is stopped first, so no running download carries over into the next test's
            // server.
            Downloader.Stop();
            _Server.Dispose();
        }

        /// <summary>
        /// Publishes the bytes on the server under name, then queues them for ad/name with an empty
        /// date. The checksum defaults to the bytes' own MD5; a caller passes another one to force
        /// a mismatch.
        /// </summary>
        private DownloadInfo Queue(string name, byte[] bytes, string checksum = null)
        {
            _Server.Files[name] = bytes;
            DownloadInfo info = new DownloadInfo(name, Help.AdPath(name), bytes.Length, "", checksum ?? Help.Md5(bytes), true, false, null);
            Downloader.Add(info);
            return info;
        }

        /// <summary>
        /// Builds a one-entry archive in memory with DotNetZip and returns its bytes, so a test can
        /// check the text that appears beside the downloaded archive.
        /// </summary>
        private static byte[] Zip(string entry, string text)
        {
            using (ZipFile zip = new ZipFile())
            using (MemoryStream stream = new MemoryStream())
            {
                zip.AddEntry(entry, text);
                zip.Save(stream);
                return stream.ToArray();
            }
        }

        [Fact]
        public void QueuedFileArrivesVerifiedAndDoneIsCalled()
        {
            // RandomBytes seeds with the count, so 50000 gives the same content on every run.
            byte[] bytes = Help.RandomBytes(50000);
            _Server.Files["arrive.bin"] = bytes;
            DownloadInfo done = null;
            // The callback records the finished DownloadInfo and returns true.
            Downloader.Add("arrive.bin", Help.AdPath("arrive.bin"), bytes.Length, "", Help.Md5(bytes), true, false, info => { done = info; return true; });
            // Add alone already marks the Downloader busy and lists the file, before Start is
            // called.
            Assert.True(Downloader.IsDownloading);
            Assert.Contains("arrive.bin", Downloader.FilesToDownload);

            Downloader.Start(false);

            // Waits for both the callback and the end of downloading. The file must then match
            // byte for byte, be kept in _MaintainedList, and leave no .tmp behind.
            Assert.True(Help.WaitUntil(() => done != null && !Downloader.IsDownloading));
            Assert.Equal(bytes, File.ReadAllBytes(Help.AdPath("arrive.bin")));
            Assert.Contains(done, Downloader._MaintainedList.Cast<DownloadInfo>());
            Assert.False(File.Exists(Help.AdPath("arrive.bin") + ".tmp"));
        }

        [Fact]
        public void ChangedFileIsFetchedAgainAndThePreviousCopyKept()
        {
            // An existing file under the target name whose content differs from the queued bytes.
            File.WriteAllText(Help.AdPath("changed.txt"), "old version");
            byte[] bytes = Help.RandomBytes(3000);
            Queue("changed.txt", bytes);
            Downloader.Start(false);

            Assert.True(Help.WaitUntil(() => !Downloader.IsDownloading));
            Assert.Equal(bytes, File.ReadAllBytes(Help.AdPath("changed.txt")));
            // The replaced copy is expected under the ".old.0" suffix.
            Assert.Equal("old version", File.ReadAllText(Help.AdPath("changed.txt.old.0")));
        }

        [Fact]
        public void PartialTmpIsResumedFromItsLength()
        {
            byte[] bytes = Help.RandomBytes(20000);
            // A .tmp holding the first 5000 of the 20000 bytes.
            File.WriteAllBytes(Help.AdPath("resumed.bin") + ".tmp", bytes.Take(5000).ToArray());
            Queue("resumed.bin", bytes);
            Downloader.Start(false);

            Assert.True(Help.WaitUntil(() => !Downloader.IsDownloading));
            Assert.Equal(bytes, File.ReadAllBytes(Help.AdPath("resumed.bin")));
            // The recorded Range "bytes=5000-" shows the request started at the .tmp's length. The
            // server then sent bytes 5000 onward, so the joined file equals all 20000.
            Assert.Equal("bytes=5000-", _Server.Ranges["resumed.bin"]);
        }

        [Fact]
        public void ZipIsUnpackedBesideIt_AlsoFromACompleteTmp()
        {
            // This archive has no .tmp and is fetched from the server.
            Queue("fetched.zip", Zip("fetched-inside.txt", "from the server"));
            // A complete .tmp left by an earlier run is moved into place without a request.
            byte[] left = Zip("left-inside.txt", "from the tmp");
            File.WriteAllBytes(Help.AdPath("left.zip") + ".tmp", left);
            Downloader.Add("left.zip", Help.AdPath("left.zip"), left.Length, "", Help.Md5(left), true, false, null);
            Downloader.Start(false);

            Assert.True(Help.WaitUntil(() => !Downloader.IsDownloading));
            Assert.Equal("from the server", File.ReadAllText(Help.AdPath("fetched-inside.txt")));
            Assert.Equal("from the tmp", File.ReadAllText(Help.AdPath("left-inside.txt")));
            // No GET ever reached the server for left.zip, so its unpacked text can only have come
            // from the .tmp.
            Assert.False(_Server.Requests.ContainsKey("left.zip"));
        }

        [Fact]
        public void WrongChecksumIsRefusedUntilTheTryLimitThenReported()
        {
            // The checksum given is the MD5 of a one-byte array, which the 2000 served bytes never
            // match.
            DownloadInfo info = Queue("corrupt.bin", Help.RandomBytes(2000), Help.Md5(new byte[] { 1 }));
            Downloader.Start(false);

            // The give-up report is a POST of type instant_log carrying the file name as value;
            // WaitForPost allows 20 seconds.
            var report = _Server.WaitForPost(post => post["type"] == "instant_log" && post["value"] == "corrupt.bin");
            Assert.NotNull(report);
            Assert.Equal("downloader_error", report["message"]);
            // BadList counts the tries per DownloadInfo, and it is past 5 by the time the report
            // is posted.
            Assert.True((int)Downloader.BadList[info] > 5);
            Assert.False(Downloader.IsDownloading);
            // No refused copy is moved into the ad folder.
            Assert.False(File.Exists(Help.AdPath("corrupt.bin")));
        }

        [Fact]
        public void MissingFileCountsAsDoneAndIsMaintained()
        {
            // The server has no absent.bin, so every GET for it answers 404. The entry has size 0
            // and no checksum.
            DownloadInfo info = new DownloadInfo("absent.bin", Help.AdPath("absent.bin"), 0, "", null, true, false, null);
            Downloader.Add(info);
            Downloader.Start(false);

            Assert.True(Help.WaitUntil(() => Downloader._MaintainedList.Contains(info)));
            // After the missing file is maintained, the status code is "M".
            Assert.Equal("M", Logger.Status);
            Assert.False(Downloader.IsDownloading);
        }

        [Fact]
        public void DownloadIsThrottledToDownloaderBPS()
        {
            // Only bps changes here; both intervals stay at 100 from the constructor.
            Help.Configure("bps='4'");
            Queue("slow.bin", Help.RandomBytes(8192));
            Stopwatch watch = Stopwatch.StartNew();
            Downloader.Start(false);

            Assert.True(Help.WaitUntil(() => !Downloader.IsDownloading));
            // 8192 bytes at 4 KB/s take 2 seconds; the check allows anything from 1500 ms up.
            Assert.True(watch.ElapsedMilliseconds >= 1500, "8 KB at 4 KB/s took " + watch.ElapsedMilliseconds + " ms");
        }

        [Fact]
        public void FileDateIsCheckedAgainstCreationTime()
        {
            string path = Help.AdPath("dated.bin");
            File.WriteAllText(path, "dated");
            DateTime created = File.GetCreationTime(path);

            // Dates use the round-trip "o" format. The creation time itself passes, a day earlier
            // fails, and an empty date passes.
            Assert.True(Downloader.ValidateFileDateCreated(new DownloadInfo("dated.bin", path, 0, created.ToString("o"), null, true, false, null), path));
            Assert.False(Downloader.ValidateFileDateCreated(new DownloadInfo("dated.bin", path, 0, created.AddDays(-1).ToString("o"), null, true, false, null), path));
            Assert.True(Downloader.ValidateFileDateCreated(new DownloadInfo("dated.bin", path, 0, "", null, true, false, null), path));
        }

        [Fact]
        public void MaintainedFileThatGoesMissingIsFetchedAgain()
        {
            byte[] bytes = Help.RandomBytes(1000);
            Queue("kept.bin", bytes);
            // Unlike the other tests this passes true, and the file is expected to stay watched
            // after its first download.
            Downloader.Start(true);
            Assert.True(Help.WaitUntil(() => File.Exists(Help.AdPath("kept.bin")) && !Downloader.IsDownloading));

            File.Delete(Help.AdPath("kept.bin"));

            Assert.True(Help.WaitUntil(() => File.Exists(Help.AdPath("kept.bin")) && !Downloader.IsDownloading));
            Assert.Equal(bytes, File.ReadAllBytes(Help.AdPath("kept.bin")));
            // Two GETs: the first download and the refetch after deletion.
            Assert.Equal(2, _Server.Requests["kept.bin"]);
        }

        [Fact]
        public void UnusedAdsOlderThan30DaysAreRemoved()
        {
            // stale.jpg and maintained.jpg were last accessed 31 days ago, recent.jpg 29 days ago.
            foreach (string name in new[] { "stale.jpg", "recent.jpg", "maintained.jpg" })
            {
                File.WriteAllText(Help.AdPath(name), name);
                File.SetLastAccessTime(Help.AdPath(name), DateTime.Now.AddDays(name == "recent.jpg" ? -29 : -31));
            }
            // maintained.jpg is as old as stale.jpg; only its place in _MaintainedList keeps it.
            Downloader._MaintainedList.Add(new DownloadInfo("maintained.jpg", Help.AdPath("maintained.jpg"), 0, "", null, true, false, null));

            Downloader.RemoveUnusedAds();

            Assert.False(File.Exists(Help.AdPath("stale.jpg")));
            Assert.True(File.Exists(Help.AdPath("recent.jpg")));
            Assert.True(File.Exists(Help.AdPath("maintained.jpg")));
        }
    }
}

/*
 * Downloads queued files over HTTP into their destination paths on a background thread, and a
 * second thread re-queues finished files that later go missing or stop matching their size,
 * checksum or date. Callers queue DownloadInfo entries with Add and then call Start. The download
 * thread works through _DownloadInfoList each pass: it skips entries that have failed too often
 * and writes each file to a ".tmp" file, resuming it where possible. It checks the result, moves
 * any earlier copy aside and moves the new file into place. Finished entries move from the
 * download queue into _MaintainedList, which the maintain thread and RemoveUnusedAds read.
 */
using System;
using System.IO;
using System.Collections;
using System.Threading;
using System.Net;

namespace BelnoRix
{

    /// <summary>
    /// Static download queue and worker threads. All state is static, so every caller shares a
    /// single queue and a single pair of threads.
    /// </summary>
    public class Downloader
    {
        /// <summary>
        /// Failure limit compared against the counts in BadList. Since a first failure is stored as
        /// 0, an entry is skipped and dropped only once its count reaches 6, which takes seven
        /// calls to CheckBadList.
        /// </summary>
        private const int DownloadingTryBeforeFail = 5;

        /// <summary>
        /// Pending entries that the download thread reads by index on each pass. The wrapper is
        /// synchronized because Add, the maintain thread and CheckBadList change the list while
        /// that thread is reading it.
        /// </summary>
        private static ArrayList _DownloadInfoList = ArrayList.Synchronized(new ArrayList());
        /// <summary>
        /// Entries that finished or returned 404. The maintain thread re-checks them, and
        /// RemoveUnusedAds and IsMaintaining use them to decide which files are still wanted.
        /// </summary>
        public static ArrayList _MaintainedList = ArrayList.Synchronized(new ArrayList());
        /// <summary>
        /// Maps a DownloadInfo to its failure count. CheckBadList updates it and the download loop
        /// reads it to skip entries over the limit. Stop and Clear leave it untouched, so counts
        /// carry over.
        /// </summary>
        public static Hashtable BadList = new Hashtable();

        private static Thread _DownloadThread = null;
        private static Thread _MaintainThread = null;

        /// <summary>
        /// Base URL that relative sources are appended to. When it is null, Config.Url_Media builds
        /// the URL instead.
        /// </summary>
        private static string _DownloadFrom = null;

        /// <summary>
        /// Queues an entry unless Contains already finds it under DownloadInfo's own equality. If
        /// the download thread is sleeping between passes, it is interrupted so the new entry is
        /// picked up at once instead of after the full interval.
        /// </summary>
        public static void Add(DownloadInfo info)
        {
            if (!_DownloadInfoList.Contains(info))
            {
                _DownloadInfoList.Add(info);
                // The ThreadInterruptedException this raises is caught around the download
                // thread's Sleep and ignored, so the loop simply starts its next pass.
                if (_DownloadThread != null && _DownloadThread.ThreadState == ThreadState.WaitSleepJoin)
                    _DownloadThread.Interrupt();
            }
        }

        public static void Add(string src, string dest, long size, string filedate, string checksum, bool default_server, bool absolute_src_url, DownloadHandler done)
        {
            Add(new DownloadInfo(src, dest, size, filedate, checksum, default_server, absolute_src_url, done));
        }

        /// <summary>
        /// True while any entry is still queued, including entries that are being skipped for too
        /// many failures.
        /// </summary>
        public static bool IsDownloading
        {
            get
            {
                return _DownloadInfoList.Count > 0;
            }
        }

        /// <summary>
        /// Builds display strings for queued entries from a snapshot of the queue. Partly fetched
        /// files show a percentage. Entries whose destination already matches their size and
        /// checksum are left out.
        /// </summary>
        public static string[] FilesToDownload
        {
            get
            {
                ArrayList list = new ArrayList();
                foreach (object obj in _DownloadInfoList.ToArray())
                {
                    if (obj is DownloadInfo)
                    {
                        DownloadInfo info = (DownloadInfo)obj;
                        string tmpFileName = info.Destination + ".tmp";

                        if (System.IO.File.Exists(tmpFileName) && info.Size > 0)
                        {
                            // Size is the expected byte count, and the "0%" format multiplies by
                            // 100. For example, a 512-byte ".tmp" file of a 2048-byte entry gives
                            // 0.25, shown as "25%".
                            list.Add(string.Format("{0} ({1:0%})", info.Source, (double)new FileInfo(tmpFileName).Length / (double)info.Size));
                        }
                        else
                        {
                            try
                            {
                                // Size 0 and a null Checksum each mean that check is skipped. Any
                                // error from reading the file or hashing it is logged and the
                                // entry is left out.
                                if (!(System.IO.File.Exists(info.Destination) && (info.Size == 0 || info.Size == new FileInfo(info.Destination).Length) && (info.Checksum == null || info.Checksum == Util.GetMd5(info.Destination))))
                                {
                                    list.Add(info.Source);
                                }
                            }
                            catch (Exception e) { Logger.Err(e); }
                        }
                    }
                }
                return (string[])list.ToArray(typeof(string));
            }
        }

        public static bool IsRunning
        {
            get
            {
                // True once Start has created the download thread, until Stop clears it. This says
                // nothing about whether the thread is still alive.
                return !(_DownloadThread == null);
            }
        }

        /// <summary>
        /// Starts the download thread, and the maintain thread too when IsMaintained is true. Each
        /// thread is created at most once until Stop resets its field, so calling Start again is
        /// harmless.
        /// </summary>
        public static void Start(bool IsMaintained)
        {
            if (TimeSyncer.IsRunning)
            {
                Logger.Debug("Downloader: Waiting a bit for TimeSyncer to load...");
                // Blocks the caller for five seconds if TimeSyncer is running, before any thread
                // is created.
                Thread.Sleep(5000);
            }

            if (_DownloadThread == null)
            {
                Logger.Debug("Downloader: Starting download...");
                _DownloadThread = Util.StartThread("Downloader: Download", new ThreadStart(_Download));
            }

            if (IsMaintained && _MaintainThread == null)
            {
                Logger.Debug("Downloader: Starting maintain...");
                _MaintainThread = Util.StartThread("Downloader: Maintain", new ThreadStart(_Maintain));
            }
        }

        /// <summary>
        /// Aborts both threads, then empties both lists. Clear empties the lists without touching
        /// the threads.
        /// </summary>
        public static void Stop()
        {
            if (_DownloadThread != null)
            {
                Logger.Debug("Downloader: Stopping download...");
                Util.AbortThread(_DownloadThread);
                _DownloadThread = null;
            }

            if (_MaintainThread != null)
            {
                Logger.Debug("Downloader: Stopping maintain...");
                Util.AbortThread(_MaintainThread);
                _MaintainThread = null;
            }

            _DownloadInfoList.Clear();
            _MaintainedList.Clear();
        }

        public static void Clear()
        {
            _DownloadInfoList.Clear();
            _MaintainedList.Clear();
        }

        public static string DownloadFrom
        {
            get
            {
                return _DownloadFrom;
            }

            set
            {
                if (_DownloadFrom != value)
                {
                    _DownloadFrom = value;
                    Logger.Debug("Downloader: Downloading from " + _DownloadFrom);
                }
            }
        }

        /// <summary>
        /// Instance event on a class whose other members are all static. It is raised only through
        /// onMyEvent, and only when there are subscribers.
        /// </summary>
        public event EventDelegate myEvent;

        protected virtual void onMyEvent(EventArgs args)
        {
            if (myEvent != null) myEvent(this, args);
        }

        #region Private Methods
        /// <summary>
        /// Endless loop run by the download thread. Each pass walks the queue, and each entry is
        /// either found already valid, finished from a complete ".tmp" file, or downloaded with a
        /// resume attempt. Entries that finish go into doneList and are moved to _MaintainedList
        /// after the pass. The thread then sleeps for Config.Interval_Download_Download, unless Add
        /// interrupts it first.
        /// </summary>
        private static void _Download()
        {
            // A foreground thread keeps the process alive while downloads are running.
            Thread.CurrentThread.IsBackground = false;
            Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;

            ArrayList doneList = new ArrayList();
            // Placeholder so the catch block can use info even when the first cast from the queue
            // throws.
            DownloadInfo info = new DownloadInfo("", "", 0, "", "",false,false, null);

            while (true)
            {
                string fileName = "";

                try
                {
                    // Count is read again on every iteration because CheckBadList can remove
                    // entries mid-pass. When that happens, later entries shift down by one index.
                    for (int index = 0; index < _DownloadInfoList.Count; index++)
                    {
                        FileStream stream = null;
                        Stream readStream = null;
                        HttpWebResponse response = null;
                        HttpWebRequest request = null;
                        

                        try
                        {
                            info = (DownloadInfo)_DownloadInfoList[index];


                            try
                            {
                                // Entries over the failure limit stay in the queue but are
                                // skipped. An error while reading BadList is logged, and the entry
                                // is then processed as usual.
                                if (BadList.ContainsKey(info))
                                {
                                    if ((int)BadList[info] > DownloadingTryBeforeFail)
                                    {
                                        continue;
                                    }
                                }
                            }
                            catch (Exception exx) { Logger.Err(exx); }

                            fileName = info.Destination;
                            bool bFileExists = File.Exists(fileName);


                            string sURL = "";
                            if (info.AbsoluteSourceURL)
                                sURL = info.Source;
                            else
                                sURL = _DownloadFrom == null ? Config.Url_Media(info.Source) : _DownloadFrom + info.Source;

                            // If the destination already matches its size, creation date and
                            // checksum, no request is sent. The entry finishes once its Done
                            // callback returns true, or at once when there is no callback.
                            if (bFileExists && Downloader.ValidateFileSize(info) && Downloader.ValidateFileDateCreated(info, fileName) && (info.Checksum == null || info.Checksum == Util.GetMd5(fileName)))
                            {
                                Logger.Debug(string.Format("Downloader: Already has {0}", fileName));

                                // A Done callback that returns false leaves the entry queued, so
                                // it is checked again on the next pass.
                                if (info.Done == null || info.Done(info))
                                    doneList.Add(info);
                                continue;
                            }

                            Logger.Debug(string.Format("Downloader: Trying to download {0} to {1}", sURL, fileName));

                            //if dir not exist then create it

                            if (!(fileName.LastIndexOf(Config.DirectorySeparatorChar) == -1))
                            {
                                // Creates the parent directory of the destination. This is skipped
                                // when the path contains no Config.DirectorySeparatorChar.
                                string strDir = fileName.Substring(0, fileName.LastIndexOf(Config.DirectorySeparatorChar));

                                if (!Directory.Exists(strDir))
                                    Directory.CreateDirectory(strDir);
                            }

                            string tFileName = fileName + ".tmp";



                            // Ten-second connect and read timeouts. MaximumResponseHeadersLength
                            // is measured in kilobytes, so headers are limited to 1 KB.
                            request = (HttpWebRequest)WebRequest.Create(sURL);
                            request.Timeout = 10000;
                            request.ReadWriteTimeout = 10000;
                            request.MaximumResponseHeadersLength = 1;
                            request.KeepAlive = false;


                            bool bResumed = false;

                            // An existing ".tmp" file decides the mode. If it is longer than Size,
                            // writing restarts at offset 0 with no range request. If it equals
                            // Size, it is verified and moved into place with no request at all.
                            // Otherwise the download resumes with a Range header from its current
                            // length. A zero-length ".tmp" file is opened and written from the
                            // start.
                            if (File.Exists(tFileName))
                            {
                                long fileLength = new FileInfo(tFileName).Length;

                                stream = File.OpenWrite(tFileName);

                                if (fileLength > 0)
                                {
                                    if (info.Size != 0 && fileLength > info.Size)
                                    {
                                        stream.Seek(0, SeekOrigin.Begin);
                                    }
                                    else if (info.Size != 0 && fileLength == info.Size)
                                    {
                                        stream.Close();
                                        stream = null;
                                        if (info.Checksum == null || info.Checksum == Util.GetMd5(tFileName))
                                        {
                                            if (File.Exists(fileName))
                                            {
                                                // Earlier copies are kept, not overwritten. The
                                                // first free name from "name.old.0", "name.old.1"
                                                // and so on receives the existing file.
                                                int n = 0;
                                                string arcName;
                                                while (true)
                                                {
                                                    arcName = fileName + ".old." + n.ToString();
                                                    if (!File.Exists(arcName))
                                                        break;
                                                    n++;
                                                }
                                                File.Move(fileName, arcName);
                                            }
                                            File.Move(tFileName, fileName);
                                            // The creation time is set to FileDate so that
                                            // ValidateFileDateCreated passes on later checks. An
                                            // empty FileDate skips both.
                                            if (info.FileDate != "") File.SetCreationTime(fileName, DateTime.Parse(info.FileDate));

                                            // A ".zip" file whose extraction fails is deleted and
                                            // counted as a failure. This branch has no try around
                                            // extraction, so an exception from it reaches the
                                            // outer catch and is logged.
                                            if (fileName.ToLower().EndsWith(".zip") && !Util.DotNetZIP_UnZIPFile(fileName, Path.GetDirectoryName(info.Destination)))
                                            {
                                                File.Delete(fileName);
                                                CheckBadList(info);
                                                continue;
                                            }

                                            if (info.Done == null || info.Done(info))
                                                doneList.Add(info);
                                        }
                                        else
                                        {
                                            Logger.Debug("Downloader: Verification failed; deleting file");
                                            CheckBadList(info);
                                            File.Delete(tFileName);
                                        }
                                        continue;
                                    }
                                    else
                                    {
                                        Logger.Debug(string.Format("Downloader: Resuming at {0}", fileLength));
                                        stream.Seek(0, SeekOrigin.End);
                                        request.AddRange((int)fileLength);
                                        bResumed = true;
                                    }

                                }
                            }
                            else
                            {
                                // A ".tmp" file that did not exist is created empty and filled
                                // from the start.
                                stream = File.Create(tFileName);
                            }

                            response = (HttpWebResponse)request.GetResponse();

                            // A resumed request expects 206 Partial Content. Any other status
                            // means the server sent the whole file, so writing restarts at offset
                            // 0 and a failure is counted.
                            if (bResumed && response.StatusCode != HttpStatusCode.PartialContent)
                            {
                                Logger.Debug("Downloader: Resume failed; starting over");
                                CheckBadList(info);
                                stream.Seek(0, SeekOrigin.Begin);
                            }

                            readStream = response.GetResponseStream();

                            // Every file except one whose name ends in ".exe" is read through
                            // ThrottledStream, with the rate given as 1024 times
                            // Config.DownloaderBPS.
                            if (!tFileName.ToLower().EndsWith(".exe.tmp"))
                                readStream = new ThrottledStream(readStream, 1024 * Config.DownloaderBPS);

                            long totalBytesRead = 0;
                            int bytesRead;
                            // Copies the response into the ".tmp" file in 8096-byte chunks until
                            // Read returns 0.
                            byte[] buf = new byte[8096];
                            while ((bytesRead = readStream.Read(buf, 0, buf.Length)) > 0)
                            {
                                stream.Write(buf, 0, bytesRead);
                                totalBytesRead += bytesRead;
                            }


                            stream.Close();
                            stream = null;

                            Logger.Debug(string.Format("Downloader: Read {0} from remote source", totalBytesRead));

                            // For a resumed request, ContentLength covers only the requested
                            // range, which is what this pass read. On a mismatch the ".tmp" file
                            // is kept, and the next pass resumes from its new length.
                            if (response.ContentLength == totalBytesRead)
                            {
                                // The size and checksum are checked on the whole ".tmp" file, not
                                // only on the bytes from this request.
                                if ((info.Size == 0 || info.Size == new FileInfo(tFileName).Length) && (info.Checksum == null || info.Checksum == Util.GetMd5(tFileName)))
                                {
                                    if (File.Exists(fileName))
                                    {
                                        int n = 0;
                                        string arcName;
                                        while (true)
                                        {
                                            arcName = fileName + ".old." + n.ToString();
                                            if (!File.Exists(arcName))
                                                break;
                                            n++;
                                        }

                                        Logger.Debug(string.Format("Downloader: Moving original to {0}", arcName));
                                        File.Move(fileName, arcName);
                                    }

                                    Logger.Debug("Downloader: Moving new");
                                    File.Move(tFileName, fileName);
                                    if (info.FileDate != "") File.SetCreationTime(fileName, DateTime.Parse(info.FileDate));

                                    if (fileName.ToLower().EndsWith(".zip"))
                                    {
                                        try
                                        {
                                            Logger.Debug("Unzip file : " + fileName);
                                            // If extraction fails, the entry stays queued with one
                                            // more failure counted, and the archive is deleted so
                                            // the next pass fetches and extracts it again.
                                            if (!Util.DotNetZIP_UnZIPFile(fileName, Path.GetDirectoryName(info.Destination)))
                                            {
                                                File.Delete(fileName);
                                                CheckBadList(info);
                                                continue;
                                            }                                                 
                                        }
                                        catch (Exception e) { Logger.Err(e); }
                                    }
                                       
                                    if (info.Done == null || info.Done(info))
                                        doneList.Add(info);
                                }
                                else
                                {
                                    Logger.Debug("Downloader: Verification failed; deleting file");
                                    CheckBadList(info);
                                    File.Delete(tFileName);
                                }
                            }
                            else
                            {
                                Logger.Debug(string.Format("Downloader: Expected {0} but got {1}", response.ContentLength, totalBytesRead));
                            }

                        }
                        catch (Exception e)
                        {
                            // A 404 moves the entry to the done list and sets the Missing File
                            // status, so it stops being downloaded. Other HTTP errors, connection
                            // failures and timeouts are only logged. These do not count toward
                            // BadList, so the entry is tried again next pass.
                            if (e is WebException && ((WebException)e).Status == WebExceptionStatus.ProtocolError)
                            {
                                Logger.Debug(string.Format("Downloader: Unable to download file ({0}) ProtocolError", ((HttpWebResponse)((WebException)e).Response).StatusCode));
                                if (((HttpWebResponse)((WebException)e).Response).StatusCode == HttpStatusCode.NotFound)
                                {
                                    Logger.Status = "M";
                                    Logger.StatusDetail = "Missing File :" + fileName;
                                    doneList.Add(info);
                                }
                            }
                            else if (e is WebException && ((WebException)e).Status == WebExceptionStatus.ConnectFailure)
                            {
                                Logger.Debug("Downloader: Unable to download file Connection Failuare");
                            }else if (e is WebException && ((WebException)e).Status == WebExceptionStatus.Timeout)
                            {
                                Logger.Debug("Downloader: Unable to download file Connection Failuare");
                            }
                            else
                                Logger.Err(e);
                        }
                        finally
                        {
                            // Runs for every entry, including after continue, so streams, the
                            // response and the request are released even when verification or
                            // extraction fails part way.
                            if (stream != null) stream.Close();
                            if (readStream != null) readStream.Close();
                            if (response != null) response.Close();
                            if (request != null)
                                request.Abort();
                        }
                    }

                    // Finished entries leave the queue only after the pass, so index-based
                    // iteration is not disturbed. Each one is added to _MaintainedList at most
                    // once.
                    foreach (DownloadInfo info1 in doneList)
                    {
                        _DownloadInfoList.Remove(info1);
                        if (!_MaintainedList.Contains(info1))
                            _MaintainedList.Add(info1);
                    }
                    doneList.Clear();
                }
                catch (Exception e) { Logger.Err(e); }

                try
                {
                    // Between passes. An interrupt from Add ends the sleep quietly. Any other
                    // exception is logged after a half-second pause, and the loop goes on.
                    Thread.Sleep(Config.Interval_Download_Download);
                }
                catch (Exception e)
                {
                    if (!(e is ThreadInterruptedException))
                    {
                        Thread.Sleep(500);
                        Logger.Err(e);
                    }
                }
            }
        }

        /**
         * CheckBadList
         * 
         * Checks and update the error hashtable, if the file reached error limitation it will remove it from download list
         * 
         * **/
        private static void CheckBadList(DownloadInfo info)
        {
            // The first failure stores 0, and each later one increments the count. When the count
            // goes past DownloadingTryBeforeFail, a log entry is sent to the server and the entry
            // leaves the download queue. For example, the seventh failure sets the count to 6, and
            // the entry is removed.
            try
            {
                if (BadList.ContainsKey(info))
                {
                    int n = (int)BadList[info];
                    BadList[info] = ++n;
                    if (n > DownloadingTryBeforeFail)
                    {
                        Logger.Debug(info.Source + "As File Reach to the limitation of trying, client will not continue to download it Limitation is " + DownloadingTryBeforeFail);

                        Logger.InstantLog("downloader_error", info.Source);  //Notify the Error File Download to Server

                        if (_DownloadInfoList.Contains(info))
                            _DownloadInfoList.Remove(info);
                    }
                }
                else
                {
                    BadList.Add(info, 0);
                }
            }
            catch (Exception e) { Logger.Err(e); }

        }


        /// <summary>
        /// Deletes files in the "ad/" folder under Config.InstallPath when no maintained entry has
        /// the same file name or full destination path, and the file was last accessed more than 30
        /// days ago. Attributes are reset to Normal first so that read-only files can be deleted.
        /// Errors are logged per file, and the remaining files are still processed.
        /// </summary>
        public static void RemoveUnusedAds()
        {
            try
            {
                string sAdsFolder = Config.InstallPath + "ad/";

                if (Directory.Exists(sAdsFolder))
                {
                    foreach (string filename in Directory.GetFiles(sAdsFolder))
                    {
                        bool bKeepAd = false;
                        foreach (DownloadInfo i in _MaintainedList.ToArray())
                        {
                            // Compares bare file names, so a maintained entry in any directory
                            // keeps a file of the same name here.
                            if (Path.GetFileName(filename) == Path.GetFileName(i.Destination))
                            {
                                bKeepAd = true;
                                break;
                            }
                        }

                        if (!bKeepAd)
                        {
                            try
                            {
                                if (!IsMaintaining(filename))
                                {
                                    if ((DateTime.Now - File.GetLastAccessTime(filename)).TotalDays > 30)
                                    {
                                        Logger.Debug(string.Format("AdWindow: Deleting unused file: {0}", filename));
                                        File.SetAttributes(filename, FileAttributes.Normal);
                                        File.Delete(filename);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.Err(e);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Err(e);
            }
            
        }
        
        /// <summary>
        /// Exact string comparison of fileName against each maintained Destination, over a snapshot
        /// of the list.
        /// </summary>
        public static bool IsMaintaining(string fileName)
        {
            foreach (DownloadInfo i in _MaintainedList.ToArray())
            {
                if (i.Destination == fileName)
                    return true;
            }
            return false;
        }
        

        //return false if date is different
        public static bool ValidateFileDateCreated(DownloadInfo info, string sFileName)
        {
            // An empty FileDate skips the check. Otherwise the parsed date must equal the file's
            // creation time exactly. DateTime.Parse throws on an unreadable FileDate.
            if(info.FileDate != "")
                if (DateTime.Parse(info.FileDate) != File.GetCreationTime(sFileName))
                    return false;

            return true;

        }
        /// <summary>
        /// Return true if File Data download correctly
        /// </summary>
        /// <param name="info"></param>
        public static bool ValidateFileSize(DownloadInfo info)
        {
            long nDownloaded = 0;

            try
            {
                nDownloaded = new FileInfo(info.Destination).Length;
            }
            catch
            {

            }

            if (info.Source.EndsWith("ppt") || info.Source.EndsWith("pptx"))
                return true;


            if (info.Size == 0 || info.Size == nDownloaded)
                return true;

            return false;       

        }


        /// <summary>
        /// Loop run by the maintain thread. On each interval it re-queues any maintained entry that
        /// is neither queued nor on disk, or whose size, checksum or creation date no longer
        /// matches. An abort or interrupt during the sleep ends the loop.
        /// </summary>
        private static void _Maintain()
        {
            while (true)
            {
                try
                {
                    foreach (DownloadInfo info in _MaintainedList.ToArray())
                    {
                        bool fileExist = File.Exists(info.Destination);

                        // A queued entry with no file on disk still goes through the size,
                        // checksum and date checks, and any exception from them is logged by the
                        // catch below.
                        if (!((_DownloadInfoList.Contains(info) || fileExist) &&
                            ValidateFileSize(info) &&
                            (info.Checksum == null || info.Checksum == Util.GetMd5(info.Destination)) &&
                            ValidateFileDateCreated(info, info.Destination)))
                        {
                            // The URL is built only for the log message. The download thread
                            // builds its own URL when it processes the entry.
                            String url = _DownloadFrom == null ? Config.Url_Media(info.Source) : _DownloadFrom + info.Source;
                            Logger.Debug(string.Format("Downloader: {1} modified - redownloading from {0}", url, info.Destination));
                            // Add skips entries that are already queued and wakes the download
                            // thread if it is sleeping.
                            Add(info);
                        }
                    }
                }
                catch (Exception e) { Logger.Err(e); }


                try
                {
                    Thread.Sleep(Config.Interval_Download_Maintain);
                }
                catch (Exception e)
                {
                    if (e is ThreadAbortException || e is ThreadInterruptedException)
                    {
                        break;
                    }
                    else
                    {
                        Thread.Sleep(500);
                        Logger.Err(e);
                    }
                }
            }
        }
        #endregion
    }
}

using System;
using System.IO;
using System.Net;
using System.Threading;

namespace BelnoRix
{
    /// <summary>
    /// The master display's file service: peers whose Downloader.DownloadFrom points here fetch
    /// http://master:7000/source, answered with this display's finished download of that source.
    /// </summary>
    public static class HttpServer
    {
        public const int Port = 7000;
        private static HttpListener _Listener = null;

        public static bool IsRunning
        {
            get { return _Listener != null && _Listener.IsListening; }
        }

        public static void Start()
        {
            // Start is a no-op while a listener is held, so a second call never opens a second
            // one.
            if (_Listener != null)
                return;

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + Port + "/");
            try
            {
                listener.Start();
            }
            catch (Exception e)
            {
                Logger.Debug("HttpServer: Unable to listen on port " + Port + ": " + e.Message);
                return;
            }

            Logger.Debug("HttpServer: Serving files on port " + Port);
            // The field is set only after Start succeeded, so after a failed bind IsRunning stays
            // false and a later Start can try again.
            _Listener = listener;
            // The loop gets the listener itself rather than the field, so it can tell when Stop
            // has cleared or replaced it.
            Util.StartThread("HttpServer: Serve", new ThreadStart(() => _Serve(listener)));
        }

        public static void Stop()
        {
            if (_Listener != null)
            {
                Logger.Debug("HttpServer: Stopping...");
                HttpListener listener = _Listener;
                _Listener = null;
                listener.Close();
            }
        }

        #region Private Methods
        private static void _Serve(HttpListener listener)
        {
            Thread.CurrentThread.IsBackground = true;

            // Stop clears _Listener before it closes the listener, so a closed one ends the loop.
            while (_Listener == listener)
            {
                try
                {
                    _Answer(listener.GetContext());
                }
                catch (Exception e)
                {
                    // Once Stop has cleared the field, the exception from the closed listener is
                    // how the loop ends, so it is not logged.
                    if (_Listener == listener)
                        Logger.Err(e);
                }
            }
        }

        private static void _Answer(HttpListenerContext context)
        {
            // A request for "/a%20b.jpg" looks up the source "a b.jpg", compared exactly.
            string source = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/'));
            DownloadInfo found = null;
            foreach (DownloadInfo info in Downloader._MaintainedList.ToArray())
            {
                // Entries whose destination file does not exist yet are passed over, so a listed
                // source is answered 404 until its file is in place.
                if (info.Source == source && File.Exists(info.Destination))
                {
                    found = info;
                    break;
                }
            }

            // Disposing the response sends it, whether it carries the 404 or the file.
            using (HttpListenerResponse response = context.Response)
            {
                if (found == null)
                {
                    Logger.Debug("HttpServer: Not serving " + source);
                    response.StatusCode = (int)HttpStatusCode.NotFound;
                    return;
                }

                Logger.Debug("HttpServer: Serving " + found.Destination);
                using (FileStream file = File.OpenRead(found.Destination))
                {
                    // The length is set before the copy so the client knows the full size up
                    // front.
                    response.ContentLength64 = file.Length;
                    file.CopyTo(response.OutputStream);
                }
            }
        }
        #endregion
    }
}

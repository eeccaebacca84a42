using System;
using System.Threading;
using BelnoRix;

namespace ZalnoDorAdClient
{
    /// <summary>
    /// The library's example: it does the ad client's part and no more. It queues the files named
    /// on the command line as name[:size[:md5]], and starts time sync, the file service for peers,
    /// the downloader with maintenance and the status upload, then runs until stopped.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Logger.StatusChanged += (sender, e) => Console.WriteLine("Status: " + Logger.Status + " " + Logger.StatusDetail);

            foreach (string arg in args)
            {
                string[] parts = arg.Split(':');
                string name = parts[0];
                Downloader.Add(name, Config.InstallPath + "ad" + Config.DirectorySeparatorChar + name,
                    parts.Length > 1 ? long.Parse(parts[1]) : 0, "", parts.Length > 2 ? parts[2] : null, true, false,
                    info => { Console.WriteLine("Got " + info.Destination); return true; });
            }

            TimeSyncer.Start();
            HttpServer.Start();
            Downloader.Start(true);
            Logger.StartUpload();
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

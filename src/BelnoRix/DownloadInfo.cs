using System;

namespace BelnoRix
{
    /// <summary>
    /// One file that Downloader fetches and maintains. Two infos are equal when they name the same
    /// source, destination, size, date and checksum, so the queue and BadList see a re-added file
    /// as the one already there.
    /// </summary>
    public class DownloadInfo
    {
        public string Source { get; private set; }
        public string Destination { get; private set; }
        public long Size { get; private set; }
        public string FileDate { get; private set; }
        public string Checksum { get; private set; }
        public bool AbsoluteSourceURL { get; private set; }
        public DownloadHandler Done { get; private set; }

        public DownloadInfo(string src, string dest, long size, string filedate, string checksum, bool default_server, bool absolute_src_url, DownloadHandler done)
        {
            Source = src;
            Destination = dest;
            Size = size;
            FileDate = filedate;
            Checksum = checksum;
            AbsoluteSourceURL = absolute_src_url;
            Done = done;
        }

        public override bool Equals(object obj)
        {
            DownloadInfo other = obj as DownloadInfo;
            return other != null && Source == other.Source && Destination == other.Destination && Size == other.Size
                && FileDate == other.FileDate && Checksum == other.Checksum;
        }

        public override int GetHashCode()
        {
            return (Source + "|" + Destination + "|" + Size + "|" + FileDate + "|" + Checksum).GetHashCode();
        }
    }
}

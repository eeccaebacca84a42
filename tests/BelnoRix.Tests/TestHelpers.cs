/*
 * Shared fixtures for the test classes. Reg reads and writes the ZalnoDor key under HKCU. Help
 * waits, configures, hashes and builds paths. TestServer plays the content server over
 * HttpListener on a free loopback port. Since TestServer writes ServerURL and the tests reset
 * Config's private caches, all of them depend on the one-at-a-time rule set below.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;
using Microsoft.Win32;

// Every job keeps its state in statics, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BelnoRix.Tests
{
    /// <summary>
    /// HKCU\SOFTWARE\ZalnoDor of the test HOME, which the test command lays with InstallPath.
    /// </summary>
    static class Reg
    {
        /// <summary>
        /// CreateSubKey opens the key or creates it when absent, so all three helpers keep working
        /// after a test deletes the whole key.
        /// </summary>
        public static void Set(string name, object value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\ZalnoDor"))
                key.SetValue(name, value);
        }

        /// <summary>
        /// Passing false means a missing value is ignored instead of throwing.
        /// </summary>
        public static void Delete(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\ZalnoDor"))
                key.DeleteValue(name, false);
        }

        /// <summary>
        /// Returns null when the value is absent.
        /// </summary>
        public static object Get(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\ZalnoDor"))
                return key.GetValue(name);
        }
    }

    static class Help
    {
        /// <summary>
        /// Polls every 50 ms until the condition holds or the deadline passes. On timeout it
        /// returns false instead of throwing, so callers wrap it in Assert.True. The condition is
        /// checked before the deadline, so one that becomes true on the last poll still counts.
        /// </summary>
        public static bool WaitUntil(Func<bool> condition, int seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>
        /// Hands the schedule's &lt;info&gt; attributes to Config, as the host programs do.
        /// </summary>
        public static void Configure(string attributes)
        {
            XmlDocument doc = new XmlDocument();
            // Wraps the text in an info element; the attributes must be valid XML or LoadXml
            // throws.
            doc.LoadXml("<info " + attributes + "/>");
            Config.UpdateConfig(doc.DocumentElement);
        }

        public static string Md5(byte[] bytes)
        {
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", "").ToLower();
        }

        public static byte[] RandomBytes(int count)
        {
            byte[] bytes = new byte[count];
            // Seeding with the count makes the content repeatable, so two arrays of the same
            // length are identical.
            new Random(count).NextBytes(bytes);
            return bytes;
        }

        public static string AdPath(string name)
        {
            return Config.InstallPath + "ad" + Config.DirectorySeparatorChar + name;
        }

        public static int FreePort()
        {
            // Port 0 makes the system pick a free port, which is read back and released for the
            // caller to bind.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Clears a private static cache of the library, as a new process would start.
        /// </summary>
        public static void ResetStatic(Type type, string field, object value)
        {
            // A wrong field name leaves GetField returning null, and SetValue then throws.
            type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }
    }

    /// <summary>
    /// The content server's part on 127.0.0.1: GET /images/db/name answers Files[name] (from the
    /// Range's start, kept in Ranges) or 404, and a POST is kept in Posts and answered with Answer.
    /// ServerURL in the registry points at it.
    /// </summary>
    class TestServer : IDisposable
    {
        /// <summary>
        /// Ends in a slash, which HttpListener requires of its prefixes.
        /// </summary>
        public readonly string Url;
        public readonly ConcurrentDictionary<string, byte[]> Files = new ConcurrentDictionary<string, byte[]>();
        /// <summary>
        /// Counts every GET per file name, 404s included.
        /// </summary>
        public readonly ConcurrentDictionary<string, int> Requests = new ConcurrentDictionary<string, int>();
        public readonly ConcurrentDictionary<string, string> Ranges = new ConcurrentDictionary<string, string>();
        public readonly ConcurrentQueue<NameValueCollection> Posts = new ConcurrentQueue<NameValueCollection>();
        /// <summary>
        /// Read on each POST, so a test can change it between uploads.
        /// </summary>
        public string Answer = "<ok/>";
        private HttpListener _Listener = new HttpListener();
        /// <summary>
        /// Volatile so the Serve thread sees the flag that Dispose sets.
        /// </summary>
        private volatile bool _IsClosed = false;

        public TestServer()
        {
            Url = "http://127.0.0.1:" + Help.FreePort() + "/";
            _Listener.Prefixes.Add(Url);
            _Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            // The last TestServer created is the one the library finds in the registry.
            Reg.Set("ServerURL", Url);
        }

        public NameValueCollection WaitForPost(Func<NameValueCollection, bool> match, int seconds = 20)
        {
            NameValueCollection found = null;
            // Does not dequeue; returns the first matching post, or null once the seconds run out.
            Help.WaitUntil(() => (found = Posts.FirstOrDefault(match)) != null, seconds);
            return found;
        }

        private void Serve()
        {
            while (!_IsClosed)
            {
                try
                {
                    // Blocks until a request arrives. After Dispose closes the listener it throws,
                    // the catch swallows it, and the loop exits on _IsClosed.
                    HttpListenerContext context = _Listener.GetContext();
                    using (HttpListenerResponse response = context.Response)
                    {
                        byte[] body;
                        if (context.Request.HttpMethod == "POST")
                        {
                            Posts.Enqueue(HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd()));
                            body = Encoding.ASCII.GetBytes(Answer);
                        }
                        else
                        {
                            // The file name is whatever follows /images/db/ in the path.
                            string name = context.Request.Url.AbsolutePath.Replace("/images/db/", "");
                            Requests.AddOrUpdate(name, 1, (key, n) => n + 1);
                            if (!Files.TryGetValue(name, out body))
                            {
                                response.StatusCode = 404;
                                // Leaving through continue disposes the response, sending the 404
                                // with no body.
                                continue;
                            }
                            string range = context.Request.Headers["Range"];
                            if (range != null)
                            {
                                Ranges[name] = range;
                                // Only the "bytes=N-" form is read: "bytes=5000-" skips 5000 bytes
                                // and answers 206.
                                body = body.Skip(int.Parse(range.Replace("bytes=", "").TrimEnd('-'))).ToArray();
                                response.StatusCode = 206;
                            }
                        }
                        response.ContentLength64 = body.Length;
                        response.OutputStream.Write(body, 0, body.Length);
                    }
                }
                catch
                {
                }
            }
        }

        public void Dispose()
        {
            _IsClosed = true;
            _Listener.Close();
        }
    }
}

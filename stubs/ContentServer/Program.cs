// Stand-in for the signage content server, which directs the displays and is not part of this
// repository. It answers only what the example asks of it, on 127.0.0.1:
//   GET /images/db/<name>  the file of that name from the folder, with Content-Length, or 404
//   POST /log/create       prints the posted fields on one line and answers <ok/>
// Usage: ContentServer.exe <port> <folder>
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace ContentServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("ContentServer: serving " + args[1] + " on http://127.0.0.1:" + args[0] + "/");

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                using (HttpListenerResponse response = context.Response)
                {
                    try
                    {
                        Answer(context.Request, response, args[1]);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("ContentServer: " + e.Message);
                        response.StatusCode = 500;
                    }
                }
            }
        }

        private static void Answer(HttpListenerRequest request, HttpListenerResponse response, string folder)
        {
            string path = request.Url.AbsolutePath;
            if (request.HttpMethod == "GET" && path.StartsWith("/images/db/"))
            {
                string file = Path.Combine(folder, Uri.UnescapeDataString(path.Substring("/images/db/".Length)));
                if (!File.Exists(file))
                {
                    response.StatusCode = 404;
                    return;
                }
                using (FileStream stream = File.OpenRead(file))
                {
                    response.ContentLength64 = stream.Length;
                    stream.CopyTo(response.OutputStream);
                }
            }
            else if (request.HttpMethod == "POST" && path == "/log/create")
            {
                string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                var fields = HttpUtility.ParseQueryString(body);
                Console.WriteLine("log/create: " + string.Join(" ", fields.AllKeys.Select(key => key + "=" + fields[key].Replace("\n", " "))));
                byte[] ok = Encoding.ASCII.GetBytes("<ok/>");
                response.ContentLength64 = ok.Length;
                response.OutputStream.Write(ok, 0, ok.Length);
            }
            else
            {
                response.StatusCode = 404;
            }
        }
    }
}

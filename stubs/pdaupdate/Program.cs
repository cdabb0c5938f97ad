// Stand-in for the update server's pdaupdate.php: answers the three requests that
// RemoteCommunication sends, serving the update files of one folder.
// Usage: pdaupdate.exe <port> <folder>; it listens on 127.0.0.1 only.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace PdaUpdate
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("pdaupdate stand-in on 127.0.0.1:" + args[0] + ", serving " + args[1]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                Console.WriteLine(context.Request.Url.Query);
                Answer(context.Request, context.Response, args[1]);
            }
        }

        static void Answer(HttpListenerRequest request, HttpListenerResponse response, string folder)
        {
            string path = Path.Combine(folder, Path.GetFileName(request.QueryString["fajl"] ?? ""));
            byte[] body = new byte[0];
            string mac = request.QueryString["hello"];
            if (mac != null)
            {
                body = Encoding.UTF8.GetBytes(mac.Length > 0 ? "OK" : "Hianyzo MAC cim");
            }
            else if (request.QueryString["getFileDate"] != null)
            {
                if (File.Exists(path))
                {
                    long seconds = new DateTimeOffset(File.GetLastWriteTimeUtc(path)).ToUnixTimeSeconds();
                    body = Encoding.UTF8.GetBytes(seconds.ToString());
                }
            }
            else if (request.QueryString["getFajl"] == "true" && File.Exists(path))
            {
                body = File.ReadAllBytes(path);
            }
            else
            {
                response.StatusCode = 404;
            }
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
    }
}

// Stand-in for the link shortener that MainPage posts map links to (its "bitlyuri"). It listens on
// 127.0.0.1, and the app reaches it as its HTTP proxy (http_proxy): a POST of login, apiKey, longUrl
// and format=txt answers a new short link as text; a GET of a short link redirects to its long URL.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Shortener
{
    public static class Shortener
    {
        static readonly ConcurrentDictionary<string, string> links = new ConcurrentDictionary<string, string>();

        /// <summary>Listens on 127.0.0.1:port (0: any free port) and serves until the process ends.</summary>
        public static int start(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient c = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => serve(c));
                }
            });
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        static void serve(TcpClient client)
        {
            using (client)
            {
                Stream s = client.GetStream();
                var reader = new StreamReader(s);
                var writer = new StreamWriter(s) { NewLine = "\r\n", AutoFlush = true };
                string[] request = (reader.ReadLine() ?? "").Split(' ');
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (string h = reader.ReadLine(); !string.IsNullOrEmpty(h); h = reader.ReadLine())
                    headers[h.Substring(0, h.IndexOf(':'))] = h.Substring(h.IndexOf(':') + 1).Trim();
                if (request.Length < 3) return;
                if (headers.ContainsKey("Expect")) writer.Write("HTTP/1.1 100 Continue\r\n\r\n");

                char[] body = new char[headers.TryGetValue("Content-Length", out string n) ? int.Parse(n) : 0];
                for (int read = 0; read < body.Length; ) read += reader.Read(body, read, body.Length - read);
                var form = new string(body).Split('&').Where(p => p.Contains('='))
                    .ToDictionary(p => p.Substring(0, p.IndexOf('=')), p => WebUtility.UrlDecode(p.Substring(p.IndexOf('=') + 1)));

                string path = request[1].StartsWith("http") ? new Uri(request[1]).AbsolutePath : request[1];
                string status = "404 Not Found", extra = "", text = "not found";
                // Any login and apiKey are accepted as long as both are present, while the real
                // service checks them. A POST without format=txt gets 404.
                if (request[0] == "POST" && form.ContainsKey("login") && form.ContainsKey("apiKey") && form.ContainsKey("longUrl")
                    && form.TryGetValue("format", out string format) && format == "txt")
                {
                    // Codes count up in hex from 3e8 (1000 plus the number of stored links), so
                    // posting the same long URL again gets another code.
                    string code = Convert.ToString(links.Count + 1000, 16);
                    links[code] = form["longUrl"];
                    status = "200 OK";
                    text = "http://" + client.Client.LocalEndPoint + "/" + code;
                }
                else if (request[0] == "GET" && links.TryGetValue(path.Trim('/'), out string target))
                {
                    status = "301 Moved Permanently";
                    extra = "Location: " + target + "\r\n";
                    text = target;
                }
                writer.Write("HTTP/1.1 " + status + "\r\n" + extra + "Content-Type: text/plain\r\nContent-Length: " + text.Length
                    + "\r\nConnection: close\r\n\r\n" + text);
            }
        }

        static void Main(string[] args)
        {
            int port = start(args.Length > 0 ? int.Parse(args[0]) : 8091);
            Console.WriteLine("shortener on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

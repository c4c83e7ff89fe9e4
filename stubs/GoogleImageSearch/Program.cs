// Stand-in for the image search service that GoogleImage.GetImages asks at its fixed address,
// which no longer serves. Callers reach it as their HTTP proxy on 127.0.0.1. It answers the
// search path from catalogue.txt beside it (every entry is fit for every safe level) and serves
// the catalogue's image files from images/ beside it.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;

namespace Lorlarix.Stubs
{
    public class GoogleImageSearch
    {
        static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        static void Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : 8089);
            listener.Start();
            Console.WriteLine("Image search stand-in on http://" + listener.LocalEndpoint + "/");
            Serve(listener);
        }

        /// <summary>
        /// Answers one request a connection until the listener is stopped.
        /// </summary>
        public static void Serve(TcpListener listener)
        {
            string self = "http://" + listener.LocalEndpoint + "/";
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                using (client)
                    Answer(client.GetStream(), self);
            }
        }

        static void Answer(NetworkStream stream, string self)
        {
            var reader = new StreamReader(stream);
            // a proxy's request line holds the whole address, a server's only the path
            Uri uri = new Uri(new Uri(self), reader.ReadLine().Split(' ')[1]);
            while (!string.IsNullOrEmpty(reader.ReadLine())) { }
            string status = "200 OK", type = "application/json; charset=utf-8";
            string image = Path.Combine(Folder, "images", Path.GetFileName(uri.AbsolutePath));
            byte[] body;
            if (uri.AbsolutePath == "/ajax/services/search/images")
            {
                body = Encoding.UTF8.GetBytes(Search(HttpUtility.ParseQueryString(uri.Query), self));
            }
            else if (uri.AbsolutePath.StartsWith("/images/") && File.Exists(image))
            {
                type = "image/png";
                body = File.ReadAllBytes(image);
            }
            else
            {
                status = "404 Not Found";
                body = new byte[0];
            }
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: " + type +
                "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
        }

        /// <summary>
        /// The page [start, start+rsz) of the catalogue entries whose title holds every term and whose columns fit the options.
        /// </summary>
        static string Search(NameValueCollection query, string self)
        {
            string[] terms = query["q"].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string host = new Uri(self).Authority;
            // (cc_a|cc_b).-(cc_c): wanted rights before ".-", unwanted after
            string[] rights = (query["as_rights"] ?? "").Replace("(", "").Replace(")", "").Replace("cc_", "").Split(new[] { ".-" }, StringSplitOptions.None);
            var results = File.ReadAllLines(Path.Combine(Folder, "catalogue.txt")).Skip(1)
                .Select((line, id) => new { id, e = line.Split(',') })
                .Where(x => terms.All(x.e[1].Split(' ').Contains)
                    && Fits(query["imgcolor"], x.e[4]) && Fits(query["imgtype"], x.e[5]) && Fits(query["imgsz"], x.e[6])
                    && (rights[0] == "" || rights[0].Split('|').Intersect(x.e[7].Split(' ')).Any())
                    && (rights.Length < 2 || !rights[1].Split('|').Intersect(x.e[7].Split(' ')).Any()))
                .Skip(int.Parse(query["start"])).Take(int.Parse(query["rsz"]))
                .Select(x => string.Format(
                    "{{\"GsearchResultClass\":\"GimageSearch\",\"imageId\":\"{0}\",\"width\":\"{1}\",\"height\":\"{2}\",\"title\":\"{3}\",\"titleNoFormatting\":\"{3}\"," +
                    "\"url\":\"{4}\",\"unescapedUrl\":\"{4}\",\"visibleUrl\":\"{5}\"}}",
                    x.id, x.e[2], x.e[3], x.e[1], self + "images/" + x.e[0], host));
            return "{\"responseData\":{\"results\":[" + string.Join(",", results) + "]},\"responseDetails\":null,\"responseStatus\":\"200\"}";
        }

        static bool Fits(string option, string value)
        {
            return option == null || option.Split('|').Contains(value);
        }
    }
}

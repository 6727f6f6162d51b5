using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace LormeLix.Utils.HttpServer
{
    /// <summary>
    /// The small HTTP server the display fetches shared media from, on every interface at
    /// Config.HttpServerPort: GET /media/&lt;file name&gt; serves a file of the shared folder and
    /// /preview/&lt;anything&gt; the preview image. Byte ranges are answered with 206 so that the
    /// display's player can seek. It is built on TcpListener because HttpListener needs a URL
    /// reservation on Windows to listen on a LAN address.
    /// </summary>
    public static class HttpService
    {
        private static readonly Dictionary<string, string> ContentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" }, { ".png", "image/png" }, { ".bmp", "image/bmp" },
            { ".gif", "image/gif" }, { ".mp4", "video/mp4" }, { ".mkv", "video/x-matroska" },
            { ".mov", "video/quicktime" }, { ".avi", "video/x-msvideo" }, { ".wmv", "video/x-ms-wmv" },
        };

        private static TcpListener _listener;
        private static string _folder;
        private static byte[] _preview;

        /// <summary>
        /// Serves folder and preview. A Start while running only switches to the new ones.
        /// </summary>
        public static void Start(string folder, MemoryStream preview)
        {
            _folder = folder;
            _preview = preview?.ToArray();
            if (_listener != null)
            {
                return;
            }
            _listener = new TcpListener(IPAddress.Any, Config.HttpServerPort);
            _listener.Start();
            Log.srvlog.Info($"[HttpService] Listening on port {Config.HttpServerPort}, folder: {folder}");
            AcceptLoop(_listener);
        }

        public static void Stop()
        {
            _listener?.Stop();
            _listener = null;
        }

        private static async void AcceptLoop(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        private static async Task Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    string[] request = (await reader.ReadLineAsync() ?? "").Split(' ');
                    string range = null;
                    string line;
                    while (!string.IsNullOrEmpty(line = await reader.ReadLineAsync()))
                    {
                        if (line.StartsWith("Range:", StringComparison.OrdinalIgnoreCase))
                        {
                            range = line.Substring(6).Trim();
                        }
                    }
                    if (request.Length < 3 || (request[0] != "GET" && request[0] != "HEAD"))
                    {
                        await WriteHead(stream, "400 Bad Request", "text/plain", 0, null);
                        return;
                    }
                    string path = Uri.UnescapeDataString(request[1].Split('?')[0]);
                    using (Stream content = Open(path, out string contentType))
                    {
                        if (content == null)
                        {
                            await WriteHead(stream, "404 Not Found", "text/plain", 0, null);
                            return;
                        }
                        await WriteContent(stream, content, contentType, range, request[0] == "HEAD");
                    }
                }
                catch (Exception e)
                {
                    Log.srvlog.Debug("[HttpService] " + e.Message);
                }
            }
        }

        private static Stream Open(string path, out string contentType)
        {
            contentType = "application/octet-stream";
            byte[] preview = _preview;
            if (path.StartsWith("/preview/") && preview != null)
            {
                contentType = "image/jpeg";
                return new MemoryStream(preview, false);
            }
            if (path.StartsWith("/media/") && !string.IsNullOrEmpty(_folder))
            {
                string file = Path.Combine(_folder, Path.GetFileName(path.Substring(7)));
                if (File.Exists(file))
                {
                    if (ContentTypes.TryGetValue(Path.GetExtension(file), out string type))
                    {
                        contentType = type;
                    }
                    return new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                }
            }
            return null;
        }

        /// <summary>
        /// Sends the whole content, or with "bytes=start-end" (either end may be left out) only
        /// that part as 206. A range past the end gets 416.
        /// </summary>
        private static async Task WriteContent(NetworkStream stream, Stream content, string contentType, string range, bool headOnly)
        {
            long length = content.Length;
            long start = 0, end = length - 1;
            string status = "200 OK";
            string contentRange = null;
            if (range != null && range.StartsWith("bytes="))
            {
                string[] bounds = range.Substring(6).Split(',')[0].Split('-');
                if (bounds[0] == "")
                {
                    start = Math.Max(0, length - long.Parse(bounds[1]));
                }
                else
                {
                    start = long.Parse(bounds[0]);
                    if (bounds[1] != "")
                    {
                        end = Math.Min(end, long.Parse(bounds[1]));
                    }
                }
                if (start >= length || start > end)
                {
                    await WriteHead(stream, "416 Range Not Satisfiable", contentType, 0, $"bytes */{length}");
                    return;
                }
                status = "206 Partial Content";
                contentRange = $"bytes {start}-{end}/{length}";
            }
            await WriteHead(stream, status, contentType, end - start + 1, contentRange);
            if (headOnly)
            {
                return;
            }
            content.Seek(start, SeekOrigin.Begin);
            byte[] buffer = new byte[81920];
            long left = end - start + 1;
            int read;
            while (left > 0 && (read = await content.ReadAsync(buffer, 0, (int)Math.Min(buffer.Length, left))) > 0)
            {
                await stream.WriteAsync(buffer, 0, read);
                left -= read;
            }
        }

        private static async Task WriteHead(NetworkStream stream, string status, string contentType, long length, string contentRange)
        {
            var head = new StringBuilder();
            head.Append($"HTTP/1.1 {status}\r\n");
            head.Append($"Content-Type: {contentType}\r\n");
            head.Append($"Content-Length: {length}\r\n");
            head.Append("Accept-Ranges: bytes\r\n");
            if (contentRange != null)
            {
                head.Append($"Content-Range: {contentRange}\r\n");
            }
            head.Append("Connection: close\r\n\r\n");
            byte[] bytes = Encoding.ASCII.GetBytes(head.ToString());
            await stream.WriteAsync(bytes, 0, bytes.Length);
        }
    }
}

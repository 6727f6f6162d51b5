// A plain stand-in for the update server that the LormeLix client's WebService.CheckVersion asks.
// Started with an installer file, a versionCode and a versionName, it listens where the client's
// Config.WebUrl points and offers that version to a client whose versionCode is lower, with a
// download link on itself that serves the installer. Every request is printed to the console.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;

namespace UpdateServer
{
    public static class Program
    {
        // These match Config.WebUrl in src/Config.cs.
        private const string Prefix = "http://localhost:52080/";
        private const string CheckPath = "/api/ota";

        private const string DownloadPath = "/download";
        // WebService offers the update only on this code; any other code means none.
        private const string CanUpdateCode = "9906";
        private const string NoUpdateCode = "0";

        public static int Main(string[] args)
        {
            if (args.Length != 3 || !File.Exists(args[0]) || !int.TryParse(args[1], out int versionCode))
            {
                Console.WriteLine("Usage: UpdateServer <installer file> <versionCode> <versionName>");
                return 1;
            }
            string installer = args[0];
            string versionName = args[2];

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(Prefix);
            listener.Start();
            Console.WriteLine($"Offering {versionName} ({versionCode}) at {Prefix.TrimEnd('/')}{CheckPath}");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                HttpListenerRequest request = context.Request;
                Console.WriteLine($"[{request.RemoteEndPoint.Address}] {request.HttpMethod} {request.Url.PathAndQuery} Action: {request.Headers["Action"]}");
                using (HttpListenerResponse response = context.Response)
                {
                    try
                    {
                        if (request.Url.AbsolutePath == CheckPath)
                        {
                            bool newer = int.TryParse(request.QueryString["versionCode"], out int clientCode) && versionCode > clientCode;
                            object answer = newer
                                ? new { ResultCode = CanUpdateCode, getUpdateList = new { downloadLink = $"http://{request.UserHostName}{DownloadPath}", versionName } }
                                : new { ResultCode = NoUpdateCode };
                            Write(response, "application/json", Encoding.UTF8.GetBytes(JsonSerializer.Serialize(answer)));
                        }
                        else if (request.Url.AbsolutePath == DownloadPath)
                        {
                            Write(response, "application/octet-stream", File.ReadAllBytes(installer));
                        }
                        else
                        {
                            response.StatusCode = 404;
                        }
                    }
                    catch (HttpListenerException e)
                    {
                        Console.WriteLine($"[{request.RemoteEndPoint.Address}] {e.Message}");
                    }
                }
            }
        }

        private static void Write(HttpListenerResponse response, string contentType, byte[] body)
        {
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}

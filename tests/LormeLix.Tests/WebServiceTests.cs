/*
 * Serves one fixed JSON reply from an HttpListener on loopback and checks that
 * WebService.GetObjectAsync sends the given headers and returns the parsed body. Nested values are
 * read through the returned object's indexer.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace LormeLix.Tests
{
    public class WebServiceTests
    {
        [Fact]
        public async Task UpdateCheckReadsTheServersJson()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            // HttpListener needs a real port in its prefix, so a port is found by binding a
            // TcpListener to 0, then freed.
            free.Stop();
            using var server = new HttpListener();
            server.Prefixes.Add($"http://127.0.0.1:{port}/");
            server.Start();
            // An assert failing inside this task faults the task, and awaiting serve below
            // rethrows it in the test.
            Task serve = Task.Run(async () =>
            {
                var context = await server.GetContextAsync();
                Assert.Equal("CheckAndroidVerInfo", context.Request.Headers["Action"]);
                byte[] body = Encoding.UTF8.GetBytes("{\"ResultCode\":\"9906\",\"getUpdateList\":{\"versionName\":\"1.0.11\"}}");
                context.Response.OutputStream.Write(body, 0, body.Length);
                // Closing the response ends the body, so the client's read finishes.
                context.Response.Close();
            });

            var json = await WebService.GetObjectAsync($"http://127.0.0.1:{port}/ota", new Dictionary<string, string> { { "Action", "CheckAndroidVerInfo" } }, "application/json");

            await serve;
            // ResultCode is sent as a JSON string, and ToString gives its text.
            Assert.Equal("9906", json["ResultCode"].ToString());
            Assert.Equal("1.0.11", json["getUpdateList"]["versionName"].ToString());
        }
    }
}

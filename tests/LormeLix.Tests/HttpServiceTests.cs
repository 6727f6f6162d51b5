/*
 * Runs the HttpService media server over real HTTP on loopback. xUnit builds a new instance for
 * each test, so every test gets its own temporary folder holding a 1000-byte "clip one.mp4" and a
 * server started on it with a three-byte preview stream, and Dispose stops the server and deletes
 * the folder. HttpService is static and all tests use Config.HttpServerPort; they don't collide
 * because xUnit runs the tests of one class one after another.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using LormeLix.Utils.HttpServer;
using Xunit;

namespace LormeLix.Tests
{
    /// <summary>
    /// The media server the display fetches shared files from, at the port MediaShareService puts
    /// in its URLs.
    /// </summary>
    public class HttpServiceTests : IDisposable
    {
        /// <summary>
        /// A new folder for each test, so a file written by one test, such as a+b.jpg, never
        /// appears in another.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("lormelix").FullName;
        /// <summary>
        /// The bytes 0 to 999 wrap every 256, so the byte at position 300 is 44; ranges are still
        /// checked by position.
        /// </summary>
        private readonly byte[] _video = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();
        private readonly HttpClient _http = new HttpClient();
        private readonly string _baseUrl = $"http://127.0.0.1:{Config.HttpServerPort}";

        public HttpServiceTests()
        {
            File.WriteAllBytes(Path.Combine(_folder, "clip one.mp4"), _video);
            HttpService.Start(_folder, new MemoryStream(new byte[] { 0xFF, 0xD8, 0xFF }));
        }

        public void Dispose()
        {
            // This also runs after StopClosesThePort has already stopped the server, so Stop must
            // accept a second call.
            HttpService.Stop();
            _http.Dispose();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public async Task ServesMediaFromTheFolderAndThePreview()
        {
            // %20 has to be decoded to a space to find "clip one.mp4".
            var media = await _http.GetAsync(_baseUrl + "/media/clip%20one.mp4");
            Assert.Equal(HttpStatusCode.OK, media.StatusCode);
            Assert.Equal("video/mp4", media.Content.Headers.ContentType.MediaType);
            Assert.Equal(_video, await media.Content.ReadAsByteArrayAsync());

            // MediaShareService puts the file name in the URL as it is: a '+' stays a '+'.
            File.WriteAllText(Path.Combine(_folder, "a+b.jpg"), "ab");
            // HttpClient sends the '+' unencoded, and the server must not turn it into a space as
            // form decoding would.
            Assert.Equal("ab", await _http.GetStringAsync(_baseUrl + "/media/a+b.jpg"));

            // Any id after /preview/ gets the preview stream given to Start.
            var preview = await _http.GetAsync(_baseUrl + "/preview/" + Guid.NewGuid());
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF }, await preview.Content.ReadAsByteArrayAsync());

            var missing = await _http.GetAsync(_baseUrl + "/media/none.mp4");
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
        }

        [Fact]
        public async Task RangeIsAnsweredWithThoseBytes()
        {
            var request = new HttpRequestMessage(HttpMethod.Get, _baseUrl + "/media/clip%20one.mp4");
            // Both ends are inclusive: bytes 100 to 199 are 100 bytes, reported as "bytes
            // 100-199/1000".
            request.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(100, 199);
            var response = await _http.SendAsync(request);

            Assert.Equal(HttpStatusCode.PartialContent, response.StatusCode);
            Assert.Equal("bytes 100-199/1000", response.Content.Headers.ContentRange.ToString());
            Assert.Equal(_video.Skip(100).Take(100), await response.Content.ReadAsByteArrayAsync());

            var open = new HttpRequestMessage(HttpMethod.Get, _baseUrl + "/media/clip%20one.mp4");
            // A suffix range asks for the last 10 bytes: 1000 - 10 = 990, so bytes 990 to 999.
            open.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(null, 10);
            Assert.Equal(_video.Skip(990), await (await _http.SendAsync(open)).Content.ReadAsByteArrayAsync());

            var past = new HttpRequestMessage(HttpMethod.Get, _baseUrl + "/media/clip%20one.mp4");
            // Position 1000 is one past the last byte (999), so nothing can be served and the
            // answer is 416.
            past.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(1000, null);
            Assert.Equal(HttpStatusCode.RequestedRangeNotSatisfiable, (await _http.SendAsync(past)).StatusCode);
        }

        [Fact]
        public async Task StartWhileRunningServesTheNewFolder()
        {
            string other = Directory.CreateTempSubdirectory("lormelix").FullName;
            File.WriteAllText(Path.Combine(other, "b.jpg"), "b");
            // A second Start without a Stop must switch to the new folder; the preview stream is
            // null this time.
            HttpService.Start(other, null);

            Assert.Equal("b", await _http.GetStringAsync(_baseUrl + "/media/b.jpg"));
            Assert.Equal(HttpStatusCode.NotFound, (await _http.GetAsync(_baseUrl + "/media/clip%20one.mp4")).StatusCode);
            Directory.Delete(other, true);
        }

        [Fact]
        public async Task StopClosesThePort()
        {
            HttpService.Stop();

            using var probe = new TcpClient();
            // With nothing listening, the connection is refused, and ConnectAsync throws a
            // SocketException.
            await Assert.ThrowsAnyAsync<SocketException>(() => probe.ConnectAsync(IPAddress.Loopback, Config.HttpServerPort));
        }
    }
}

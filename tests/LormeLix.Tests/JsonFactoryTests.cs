/*
 * Builds each outgoing message with JsonFactory, parses the text back with LitJson's
 * JsonMapper.ToObject, and checks every key and value a reader of these messages relies on. A
 * renamed key or a changed value type fails here. Each test makes its own factory. The cast
 * request test first sets the static Util.IPByHost, because it expects the request's ip field to
 * carry that value.
 */
using System.Collections.Generic;
using LitJson;
using WebRtc.NET.Utils;
using Xunit;

namespace LormeLix.Tests
{
    /// <summary>
    /// The messages the jobs send, read back as the display parses them.
    /// </summary>
    public class JsonFactoryTests
    {
        [Fact]
        public void MediaPageCountsItsOwnEntries()
        {
            var urls = new List<string> { "http://pc/media/21.mp4", "http://pc/media/22.mp4", "http://pc/media/23.mp4" };
            // The arguments after the list are 21, 3, 3 and 1500, and the asserts below read them
            // back as index, total, currentPartition and startTimeMs. Index comes back as 21
            // although the list has only three entries, so index is passed through and not taken
            // from the list.
            JsonData page = JsonMapper.ToObject(new JsonFactory().GetMediaShareJson(ServiceMode.Video, urls, 21, 3, 3, 1500));

            Assert.Equal("playMedia", (string)page["type"]);
            // ServiceMode.Video is written as the lowercase text "video", both here and in each
            // list entry's media field.
            Assert.Equal("video", (string)page["mediaType"]);
            Assert.Equal(3, (int)page["total"]);
            Assert.Equal(21, (int)page["index"]);
            Assert.Equal(1500, (int)page["startTimeMs"]);
            Assert.Equal(3, (int)page["currentPartition"]);
            // The entries sit under data.list, not at the top level, and each one is an object
            // holding url and media.
            JsonData list = page["data"]["list"];
            Assert.Equal(3, list.Count);
            // Comparing entry i with urls[i] checks that the list keeps the order of the input.
            for (int i = 0; i < urls.Count; i++)
            {
                Assert.Equal(urls[i], (string)list[i]["url"]);
                Assert.Equal("video", (string)list[i]["media"]);
            }
        }

        [Fact]
        public void CastRequestNamesThisPcAndTheCategory()
        {
            // IPByHost is static, so this value stays in place for any later test in the same
            // process.
            Util.IPByHost = "10.0.0.7";
            JsonData request = JsonMapper.ToObject(new JsonFactory().GetCastRequestJson("image", "http://pc/media/a.jpg"));

            Assert.Equal("castRequest", (string)request["type"]);
            Assert.Equal("request", (string)request["cmd"]);
            Assert.Equal("image", (string)request["category"]);
            Assert.Equal("http://pc/media/a.jpg", (string)request["url"]);
            Assert.Equal("10.0.0.7", (string)request["ip"]);
        }

        [Fact]
        public void ControlTransferNamesTheNewHost()
        {
            // The name comes first and the address second, and both are copied into name and ip.
            // Cmd and action both read "transfer".
            JsonData transfer = JsonMapper.ToObject(new JsonFactory().GetControlTransferJson("Ann", "10.0.0.9"));

            Assert.Equal("hostController", (string)transfer["type"]);
            Assert.Equal("transfer", (string)transfer["cmd"]);
            Assert.Equal("transfer", (string)transfer["action"]);
            Assert.Equal("Ann", (string)transfer["name"]);
            Assert.Equal("10.0.0.9", (string)transfer["ip"]);
        }

        [Fact]
        public void HostAndClientRefreshCarryTheWholeState()
        {
            // The flags are positional: the first goes to mirrorConfirm and the second to
            // connectionWindow.
            JsonData host = JsonMapper.ToObject(new JsonFactory().GetHostRefreshJson(true, false, "split"));
            Assert.Equal("hostRefresh", (string)host["cmd"]);
            Assert.True((bool)host["mirrorConfirm"]);
            Assert.False((bool)host["connectionWindow"]);
            Assert.Equal("split", (string)host["mode"]);

            // The status is passed as the int of a Status value and read back as an int. The three
            // flags map in order to annotation, touch and visible.
            JsonData client = JsonMapper.ToObject(new JsonFactory().GetClientRefreshJson("Ann", "10.0.0.9", (int)Status.Consider, true, false, true));
            Assert.Equal("clientRefresh", (string)client["cmd"]);
            Assert.Equal("refreshClient", (string)client["action"]);
            Assert.Equal((int)Status.Consider, (int)client["status"]);
            Assert.True((bool)client["annotation"]);
            Assert.False((bool)client["touch"]);
            Assert.True((bool)client["visible"]);
        }
    }
}

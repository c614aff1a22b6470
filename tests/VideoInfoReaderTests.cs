/*
 * VideoInfoReader is checked on a built MP4, read either from a temp file or served by a local
 * HttpListener answering Range requests. With an rvin box in moov/udta it must return that box's
 * JSON fields, and without one it must report an InvalidDataException. Over HTTP it must skip the
 * large mdat rather than fetch it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Mp4Reader;
using Xunit;

namespace Tests
{
    public class VideoInfoReaderTests
    {
        /// <summary>
        /// A box is a 4-byte big-endian size counting its 8-byte header, then the type, then the
        /// children: Box("name", new byte[4]) is 12 bytes with size 00 00 00 0C. The reversal
        /// assumes a little-endian machine.
        /// </summary>
        private static byte[] Box(string type, params byte[][] children)
        {
            byte[] payload = children.SelectMany(c => c).ToArray();
            byte[] size = BitConverter.GetBytes(8 + payload.Length);
            Array.Reverse(size);
            return size.Concat(Encoding.ASCII.GetBytes(type)).Concat(payload).ToArray();
        }

        // ftyp, an mdat with a 64-bit size, then moov (sized 0, to the end, without rvin)
        internal static byte[] Mp4(bool withInfo)
        {
            // A size field of 1 means a 64-bit size follows the type, so the header is 16 bytes
            // and the size written there is 200016.
            byte[] mdat = new byte[16 + 200000];
            mdat[3] = 1;
            Encoding.ASCII.GetBytes("mdat").CopyTo(mdat, 4);
            byte[] largeSize = BitConverter.GetBytes((long)mdat.Length);
            Array.Reverse(largeSize);
            largeSize.CopyTo(mdat, 8);
            byte[] name = Box("name", new byte[4]);
            byte[] rvin = Box("rvin", Encoding.UTF8.GetBytes("{\"ow\":1920,\"oh\":1080,\"di\":2.5}"));
            byte[] moov = Box("moov", Box("mvhd", new byte[8]), withInfo ? Box("udta", name, rvin) : Box("udta", name));
            if (!withInfo) {
                Array.Clear(moov, 0, 4);
            }
            return Box("ftyp", new byte[8]).Concat(mdat).Concat(moov).ToArray();
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public async Task ReadsVideoInfoFromRvinBox(bool withInfo, bool http)
        {
            byte[] data = Mp4(withInfo);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mp4");
            File.WriteAllBytes(path, data);
            HttpListener listener = null;
            // This stays 0 when reading the file, so the check on served bytes only constrains the
            // HTTP case.
            long served = 0;
            string url = path;
            if (http) {
                // A listener on port 0 gets a free port, which is released and then used in the
                // HttpListener prefix.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/video.mp4";
                probe.Stop();
                listener = new HttpListener();
                listener.Prefixes.Add(url.Replace("video.mp4", ""));
                listener.Start();
                _ = Task.Run(async () => {
                    while (true) {
                        HttpListenerContext context = await listener.GetContextAsync();
                        // The header is read as "bytes=from-to", and Substring(6) drops "bytes=".
                        string[] range = context.Request.Headers["Range"].Substring(6).Split('-');
                        // The end is clamped to the last byte and both ends count, so bytes=0-99
                        // sends 100 bytes.
                        long from = long.Parse(range[0]), to = Math.Min(long.Parse(range[1]), data.Length - 1), count = to - from + 1;
                        if (from >= data.Length) {
                            // Status 416 tells the reader that the start lies past the data.
                            context.Response.StatusCode = 416;
                        } else {
                            context.Response.StatusCode = 206;
                            context.Response.AddHeader("Content-Range", $"bytes {from}-{to}/{data.Length}");
                            context.Response.ContentLength64 = count;
                            context.Response.OutputStream.Write(data, (int)from, (int)count);
                            // served totals the bytes sent, for the check after reading.
                            served += count;
                        }
                        context.Response.Close();
                    }
                });
            }
            try {
                var reader = new VideoInfoReader(url);
                RouteVideoInfo result = await reader.ReadVideoInfo();
                if (withInfo) {
                    Assert.Null(reader.Error);
                    Assert.Equal((1920, 1080, 2.5f), (result.ow, result.oh, result.di));
                } else {
                    // Without rvin, the reader reports the data as invalid and returns null.
                    Assert.IsType<InvalidDataException>(reader.Error);
                    Assert.Null(result);
                }
                // mdat is skipped, not downloaded
                Assert.True(served < 1000);
            } finally {
                listener?.Close();
                File.Delete(path);
            }
        }
    }
}

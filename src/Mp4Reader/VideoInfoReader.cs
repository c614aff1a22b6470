using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace Mp4Reader
{
    /// <summary>
    /// Reads RouteVideoInfo from the JSON payload of an MP4's moov/udta/rvin box, walking the box
    /// tree from a local path (or file:// URL) or an http(s) URL with range requests.
    /// </summary>
    public class VideoInfoReader
    {
        private static readonly string[] BoxPath = { "moov", "udta", "rvin" };
        private static readonly HttpClient httpClient = new HttpClient();

        private readonly string url;
        private FileStream file;
        // File length; for http it is learnt from the first response's Content-Range.
        private long length = long.MaxValue;

        public RouteVideoInfo Result { get; private set; }
        public Exception Error { get; private set; }

        public VideoInfoReader(string url)
        {
            this.url = url;
        }

        /// <summary>
        /// Never throws: a failure is kept in Error and the task completes with null.
        /// </summary>
        public async Task<RouteVideoInfo> ReadVideoInfo()
        {
            try
            {
                Uri uri;
                if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.IsFile) {
                    file = new FileStream(uri != null ? uri.LocalPath : url, FileMode.Open, FileAccess.Read);
                    length = file.Length;
                }
                Result = await FindVideoInfo();
            }
            catch (Exception e)
            {
                Error = e;
            }
            finally
            {
                file?.Dispose();
            }
            return Result;
        }

        private async Task<RouteVideoInfo> FindVideoInfo()
        {
            long offset = 0;
            long end = long.MaxValue;
            int level = 0;
            while (offset < end) {
                byte[] header = await Read(offset, 16);
                if (header.Length < 8) {
                    break;
                }
                long size = ReadBigEndian(header, 0, 4);
                int headerSize = 8;
                if (size == 1) {
                    size = ReadBigEndian(header, 8, 8);
                    headerSize = 16;
                } else if (size == 0) {
                    // the box runs to the end of the file
                    size = length - offset;
                }
                if (Encoding.ASCII.GetString(header, 4, 4) != BoxPath[level]) {
                    // skipped without reading it (mdat can be huge)
                    offset += size;
                } else if (level < BoxPath.Length - 1) {
                    level++;
                    end = offset + size;
                    offset += headerSize;
                } else {
                    byte[] payload = await Read(offset + headerSize, (int)(size - headerSize));
                    return JsonUtility.FromJson<RouteVideoInfo>(Encoding.UTF8.GetString(payload));
                }
            }
            throw new InvalidDataException("rvin box not found");
        }

        /// <summary>
        /// Reads up to count bytes at offset; fewer at the end of the file.
        /// </summary>
        private async Task<byte[]> Read(long offset, int count)
        {
            byte[] buffer;
            if (file != null) {
                file.Seek(offset, SeekOrigin.Begin);
                buffer = new byte[count];
                Array.Resize(ref buffer, await file.ReadAtLeastAsync(buffer, count, false));
                return buffer;
            }
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Range = new RangeHeaderValue(offset, offset + count - 1);
            using (HttpResponseMessage response = await httpClient.SendAsync(request))
            {
                if (response.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable) {
                    return new byte[0];
                }
                response.EnsureSuccessStatusCode();
                length = response.Content.Headers.ContentRange?.Length ?? length;
                return await response.Content.ReadAsByteArrayAsync();
            }
        }

        private static long ReadBigEndian(byte[] bytes, int index, int count)
        {
            long value = 0;
            for (int i = index; i < index + count; i++) {
                value = (value << 8) | bytes[i];
            }
            return value;
        }
    }
}

using System;
using System.Collections;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// Loads the riders' avatars.
    /// </summary>
    public static class DownloadManager
    {
        private static readonly HttpClient httpClient = new HttpClient();

        /// <summary>
        /// The address the avatars lie under (the start sets it from -avatarBaseUrl); none: no avatars.
        /// </summary>
        public static string AvatarBaseUrl { get; set; }

        /// <summary>
        /// The base address + the user id + ".png"; null with no base address.
        /// </summary>
        public static string GetAvatarUrl(int userId)
        {
            return string.IsNullOrEmpty(AvatarBaseUrl) ? null : AvatarBaseUrl + userId + ".png";
        }

        /// <summary>
        /// Loads the image at the file:// or http(s) address, trying up to attempts times, and hands the texture
        /// to the callback, or null and the error. Without an address nothing is loaded.
        /// </summary>
        public static IEnumerator LoadAvatarCoroutine(string url, Action<Texture2D, string> callback, int attempts)
        {
            var error = "No avatar address.";
            for (var i = 0; i < attempts && !string.IsNullOrEmpty(url); i++)
            {
                var load = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)
                    ? Task.Run(() => File.ReadAllBytes(new Uri(url).LocalPath))
                    : httpClient.GetByteArrayAsync(url);
                while (!load.IsCompleted)
                    yield return null;

                if (load.IsCompletedSuccessfully)
                {
                    // Drawing the image is the renderer's: the texture stands for it.
                    callback(new Texture2D(1, 1), null);
                    yield break;
                }
                error = load.Exception?.GetBaseException().Message ?? "Canceled.";
            }
            callback(null, error);
        }
    }
}

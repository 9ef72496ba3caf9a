// Stand-in for the CachedImage library: downloaded images are kept as files in one folder,
// named by the MD5 hash of their URL.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace CachedImage
{
    public static class FileCache
    {
        public enum CacheMode
        {
            Dedicated
        }

        private static readonly Dictionary<string, Task<string>> Downloads = new Dictionary<string, Task<string>>();

        public static CacheMode AppCacheMode { get; set; } = CacheMode.Dedicated;

        public static string AppCacheDirectory { get; set; } = Path.Combine(Path.GetTempPath(), "CachedImage");

        /// <summary>
        /// Fetches the URL into the cache folder unless it is there already. A URL being fetched
        /// is fetched only once; a failed fetch is tried again on the next call.
        /// </summary>
        internal static Task<string> Fetch(string url)
        {
            string path;
            using (MD5 md5 = MD5.Create())
            {
                path = Path.Combine(AppCacheDirectory, BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(url))).Replace("-", ""));
            }

            Task<string> download;
            lock (Downloads)
            {
                if (!Downloads.TryGetValue(path, out download) || download.IsFaulted)
                {
                    download = Task.Run(() => Download(url, path));
                    Downloads[path] = download;
                }
            }
            return download;
        }

        private static string Download(string url, string path)
        {
            if (File.Exists(path))
            {
                return path;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(url, path);
                }
            }
            catch (Exception)
            {
                File.Delete(path);
                throw;
            }
            return path;
        }
    }
}

// Stand-in for the Unity engine, not the engine: WWW fetches a file:// or http:// URL for real, with no cache.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Fetches in the constructor, and its properties read that one task, so a coroutine that
    /// yields it waits until the fetch ends.
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient();

        readonly Task<byte[]> m_Fetch;
        AssetBundle m_AssetBundle;

        public WWW(string url)
        {
            this.url = url;
            m_Fetch = Fetch(url);
        }

        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc)
        {
            return new WWW(url);
        }

        static async Task<byte[]> Fetch(string url)
        {
            Uri uri = new Uri(url);
            if (uri.IsFile)
                return await File.ReadAllBytesAsync(uri.LocalPath);
            return await s_Client.GetByteArrayAsync(uri);
        }

        public string url { get; private set; }

        public bool isDone { get { return m_Fetch.IsCompleted; } }

        /// <summary>
        /// Jumps from 0 to 1 when done, unlike Unity, which reports partial progress.
        /// </summary>
        public float progress { get { return isDone ? 1 : 0; } }

        public string error
        {
            get { return m_Fetch.IsFaulted ? m_Fetch.Exception.InnerException.Message : null; }
        }

        public string text { get { return Encoding.UTF8.GetString(m_Fetch.Result); } }

        // A bundle file is text: the signature line, then one line per asset or scene it holds.
        public AssetBundle assetBundle
        {
            get
            {
                if (m_AssetBundle == null)
                {
                    string[] lines = text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                    if (lines.Length > 0 && lines[0] == "UnityFS")
                        m_AssetBundle = new AssetBundle(lines[1..]);
                }
                return m_AssetBundle;
            }
        }

        public override bool keepWaiting { get { return !isDone; } }

        public void Dispose()
        {
        }
    }
}

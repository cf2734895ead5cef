// Stand-in for Unity's UnityEngine.WWW and WWWForm (see README): real HTTP through HttpClient (file:// reads the file).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));

        // A fresh dictionary on each read, as Unity gives, holding the form's content type.
        public Dictionary<string, string> headers =>
            new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };

        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&",
            fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
    }

    // A request starts when made; a coroutine that yields it resumes once the reply is in, in a later frame than the
    // one it was made in (as the engine hands replies over between frames), even when the reply came at once.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient();

        readonly Task work;
        readonly int madeFrame = Time.frameCount;
        byte[] body = Array.Empty<byte>();
        string failure;
        readonly Dictionary<string, string> replyHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        AssetBundle bundle;
        internal Action<WWW> onDone;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            work = Fetch(url, postData, headers);
        }

        public string url { get; }
        public bool isDone => work.IsCompleted;
        /// <summary>
        /// progress is only 0 or 1 in this stub, unlike Unity, which reports the fraction
        /// downloaded so far.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public override bool keepWaiting => !isDone || Time.frameCount == madeFrame;
        public string error => isDone ? failure : null;
        public byte[] bytes => isDone ? body : Array.Empty<byte>();
        public string text => Encoding.UTF8.GetString(bytes);
        public Dictionary<string, string> responseHeaders => isDone ? replyHeaders : new Dictionary<string, string>();

        // The downloaded data as an asset bundle (a plain one: see AssetBundle), or null after an error.
        public AssetBundle assetBundle
        {
            get
            {
                if (!isDone || failure != null) return null;
                if (bundle == null) bundle = new AssetBundle { name = Path.GetFileName(new Uri(url).AbsolutePath) };
                return bundle;
            }
        }

        /// <summary>
        /// Dispose does nothing here; in Unity it aborts a download still running and frees the
        /// request.
        /// </summary>
        public void Dispose() { }

        public static string EscapeURL(string s) => s == null ? null : Uri.EscapeDataString(s).Replace("%20", "+");
        public static string UnEscapeURL(string s) => s == null ? null : Uri.UnescapeDataString(s.Replace('+', ' '));

        /// <summary>
        /// This stub always downloads, ignores crc and never checks Caching first, and records the
        /// version only on success. Unity loads a cached version when there is one and checks the
        /// CRC when crc is not zero.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc)
        {
            var www = new WWW(url);
            www.onDone = w => { if (w.failure == null) Caching.Store(url, hash); };
            return www;
        }

        async Task Fetch(string url, byte[] postData, Dictionary<string, string> headers)
        {
            await Task.Yield();
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    body = await File.ReadAllBytesAsync(new Uri(url).LocalPath);
                }
                else
                {
                    var request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url);
                    if (postData != null) request.Content = new ByteArrayContent(postData);
                    foreach (var h in headers ?? new Dictionary<string, string>())
                    {
                        if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                        {
                            if (request.Content != null) request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value);
                        }
                        else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    using var reply = await client.SendAsync(request);
                    body = await reply.Content.ReadAsByteArrayAsync();
                    foreach (var h in reply.Headers.Concat(reply.Content.Headers)) replyHeaders[h.Key] = string.Join(", ", h.Value);
                    replyHeaders["STATUS"] = "HTTP/" + reply.Version + " " + (int)reply.StatusCode + " " + reply.ReasonPhrase;
                    if (!reply.IsSuccessStatusCode) failure = (int)reply.StatusCode + " " + reply.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                failure = e.InnerException?.Message ?? e.Message;
            }
            onDone?.Invoke(this);
        }
    }
}

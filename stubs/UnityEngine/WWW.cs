// Stand-in for Unity's WWW and WWWForm: a GET (or a form POST) by HttpClient on a worker thread;
// isDone, bytes, text, error and responseHeaders as Unity gives them. Not Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Sends a GET, or a POST when post data is given, from a worker thread, and sets done only
    /// after bytes, headers and error are filled.
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        volatile bool done;
        public string url { get; private set; }
        public bool isDone { get { return done; } }
        public string error { get; private set; }
        public byte[] bytes { get; private set; } = new byte[0];
        public string text { get { return Encoding.UTF8.GetString(bytes ?? new byte[0]); } }
        public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();
        /// <summary>
        /// Progress only jumps from 0 to 1 in this stub, unlike Unity, which reports the download
        /// progress in between.
        /// </summary>
        public float progress { get { return done ? 1f : 0f; } }
        public override bool keepWaiting { get { return !done; } }

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            HttpRequestMessage req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null) req.Content = new ByteArrayContent(postData);
            if (headers != null)
                foreach (var h in headers)
                    if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
                    {
                        req.Content.Headers.Remove(h.Key);
                        req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
            Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage res = await client.SendAsync(req))
                    {
                        bytes = await res.Content.ReadAsByteArrayAsync();
                        Dictionary<string, string> hs = new Dictionary<string, string>();
                        hs["STATUS"] = "HTTP/1.1 " + (int)res.StatusCode + " " + res.ReasonPhrase;
                        foreach (var h in res.Headers.Concat(res.Content.Headers)) hs[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                        responseHeaders = hs;
                        if (!res.IsSuccessStatusCode) error = (int)res.StatusCode + " " + res.ReasonPhrase;
                    }
                }
                catch (Exception e) { error = e.InnerException?.Message ?? e.Message; }
                done = true;
            });
        }

        public AudioClip GetAudioClip(bool threeD, bool stream) { return new AudioClip(url.Substring(url.LastIndexOf('/') + 1), bytes); }
        /// <summary>
        /// Dispose does nothing in this stub, unlike Unity, where it aborts a download still
        /// running.
        /// </summary>
        public void Dispose() { }

        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
        public static string UnEscapeURL(string s) { return WebUtility.UrlDecode(s); }
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => WebUtility.UrlEncode(f.Key) + "=" + WebUtility.UrlEncode(f.Value)))); }
        }
        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }
    }
}

// Stand-in for Unity's WWW and WWWForm: real HTTP GET/POST (url-encoded form) on a background task; the frame never blocks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }

        // Sent url-encoded, as Unity sends a form without binary data.
        internal HttpContent Content()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> f in fields)
                sb.Append(sb.Length > 0 ? "&" : "").Append(WWW.EscapeURL(f.Key)).Append('=').Append(WWW.EscapeURL(f.Value));
            StringContent c = new StringContent(sb.ToString(), Encoding.UTF8);
            c.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
            return c;
        }
    }

    /// <summary>
    /// Only bytes, error, progress and isDone are given out; Unity's WWW also has text, texture and
    /// responseHeaders.
    /// </summary>
    public sealed class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        volatile bool done;
        long received, total = -1;
        byte[] data = new byte[0];
        string err;

        public WWW(string url) : this(url, (WWWForm)null) { }
        public WWW(string url, WWWForm form)
        {
            this.url = url;
            Task.Run(() => Fetch(form == null ? null : form.Content()));
        }

        readonly string url;
        public bool isDone { get { return done; } }
        public float progress { get { return done ? 1f : total > 0 ? (float)Interlocked.Read(ref received) / total : 0f; } }
        public byte[] bytes { get { return done ? data : new byte[0]; } }
        // Null on success, the reason on a failure or an HTTP error status.
        public string error { get { return done ? err : null; } }

        async Task Fetch(HttpContent post)
        {
            try
            {
                Uri uri = new Uri(url);
                if (uri.IsFile) { data = File.ReadAllBytes(uri.LocalPath); return; }
                HttpRequestMessage req = new HttpRequestMessage(post == null ? HttpMethod.Get : HttpMethod.Post, uri) { Content = post };
                using (HttpResponseMessage resp = await client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
                {
                    total = resp.Content.Headers.ContentLength ?? -1;
                    MemoryStream ms = new MemoryStream();
                    using (Stream s = await resp.Content.ReadAsStreamAsync(cancel.Token))
                    {
                        byte[] buf = new byte[65536];
                        int n;
                        while ((n = await s.ReadAsync(buf, 0, buf.Length, cancel.Token)) > 0)
                        {
                            ms.Write(buf, 0, n);
                            Interlocked.Add(ref received, n);
                        }
                    }
                    data = ms.ToArray();
                    if (!resp.IsSuccessStatusCode) err = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                }
            }
            catch (Exception e) { err = e is OperationCanceledException ? "aborted" : e.Message; }
            finally { done = true; }
        }

        public void Dispose() { cancel.Cancel(); }

        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
    }
}

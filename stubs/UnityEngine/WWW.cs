// Stand-in for Unity's WWW and WWWForm, over real HTTP (HttpClient). A request runs in the
// background; a coroutine that yields it resumes once it is done. With the network off
// (UNITY_NETWORK=off) a request ends with an error and sends nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<(string name, string value)> fields = new List<(string, string)>();
        internal readonly List<(string name, byte[] data, string file, string mime)> files = new List<(string, byte[], string, string)>();
        public Dictionary<string, string> headers = new Dictionary<string, string>();

        public void AddField(string name, string value) { fields.Add((name, value ?? "")); }
        public void AddField(string name, int value) { AddField(name, value.ToString()); }
        public void AddBinaryData(string name, byte[] data, string fileName = "file.dat", string mimeType = "application/octet-stream")
        {
            files.Add((name, data, fileName, mimeType));
        }

        internal HttpContent Content()
        {
            if (files.Count == 0) return new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.name, f.value)));
            var multi = new MultipartFormDataContent();
            foreach (var f in fields) multi.Add(new StringContent(f.value), f.name);
            foreach (var f in files)
            {
                var part = new ByteArrayContent(f.data);
                part.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(f.mime);
                multi.Add(part, f.name, f.file);
            }
            return multi;
        }
    }

    public class WWW : IDisposable, IAsync
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        readonly Task task;
        byte[] body = new byte[0];

        public string url { get; private set; }
        public string error { get; private set; }
        public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();

        public WWW(string url) : this(url, (HttpContent)null, null) { }

        public WWW(string url, WWWForm form) : this(url, form.Content(), form.headers) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, new ByteArrayContent(postData ?? new byte[0]), headers) { }

        WWW(string url, HttpContent content, Dictionary<string, string> headers)
        {
            this.url = url;
            var request = new HttpRequestMessage(content == null ? HttpMethod.Get : HttpMethod.Post, url) { Content = content };
            if (headers != null)
                foreach (var h in headers)
                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && content != null) content.Headers.TryAddWithoutValidation(h.Key, h.Value);
            task = Send(request);
        }

        async Task Send(HttpRequestMessage request)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                error = "Cannot resolve destination host";
                return;
            }
            try
            {
                using (var response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    var headers = response.Headers.Concat(response.Content.Headers).ToDictionary(h => h.Key.ToUpperInvariant(), h => string.Join(",", h.Value));
                    headers["STATUS"] = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    responseHeaders = headers;
                    if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        public bool isDone { get { return task.IsCompleted; } }
        /// <summary>
        /// Progress is only 0 until the request completes and 1 after. Unity's WWW reports
        /// fractional download progress in between.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public byte[] bytes { get { return body; } }
        public string text { get { return Encoding.UTF8.GetString(body); } }
        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(1, 1);
                t.LoadImage(body);
                return t;
            }
        }

        /// <summary>Waits for the answer: for code outside the frame loop.</summary>
        public void Wait() { task.Wait(); }

        public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }

        public void Dispose() { }
    }
}

// Stand-in for the Unity engine: WWW (a real HTTP GET/POST with HttpClient, or a file:// read) and WWWForm.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly Dictionary<string, HttpClient> _clients = new Dictionary<string, HttpClient>();
        private readonly Task _task;
        private byte[] _bytes = new byte[0];
        private string _error;

        /// <summary>Not part of Unity: when set, every request goes through this proxy (e.g. a local listener).</summary>
        public static string Proxy { get; set; } = Environment.GetEnvironmentVariable("VALDARO_WWW_PROXY");

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
        {
        }

        public WWW(string url, byte[] postData) : this(url, postData, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            _task = Run(postData, headers);
        }

        public string url { get; }

        public bool isDone => _task.IsCompleted;

        public override bool keepWaiting => !isDone;

        public byte[] bytes => isDone ? _bytes : new byte[0];

        public string text => isDone ? Encoding.UTF8.GetString(_bytes) : "";

        public string error => isDone ? _error : null;

        private async Task Run(byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile)
                {
                    _bytes = await File.ReadAllBytesAsync(uri.LocalPath).ConfigureAwait(false);
                    return;
                }
                if (string.IsNullOrEmpty(Proxy) && !uri.IsLoopback)
                {
                    // Only loopback is reachable: elsewhere the device is offline unless a local proxy is set.
                    _error = "Cannot resolve destination host";
                    return;
                }
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                }
                foreach (KeyValuePair<string, string> h in headers ?? new Dictionary<string, string>())
                {
                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value))
                    {
                        request.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                }
                using (HttpResponseMessage response = await Client().SendAsync(request).ConfigureAwait(false))
                {
                    _bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        _error = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                    }
                }
            }
            catch (Exception e)
            {
                _error = e.InnerException?.Message ?? e.Message;
            }
        }

        private static HttpClient Client()
        {
            string proxy = Proxy ?? "";
            lock (_clients)
            {
                if (!_clients.TryGetValue(proxy, out HttpClient client))
                {
                    var handler = new HttpClientHandler();
                    if (proxy.Length > 0)
                    {
                        handler.Proxy = new WebProxy(proxy);
                        handler.UseProxy = true;
                    }
                    // The 30-second timeout belongs to this stub, and a request that runs past it
                    // ends with the exception message as its error; Unity's WWW has no timeout
                    // setting.
                    client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) };
                    _clients[proxy] = client;
                }
                return client;
            }
        }

        /// <summary>
        /// Nothing is aborted or released here, while Unity's Dispose stops a running request; the
        /// task keeps running and can still fill bytes and error.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => _fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));

        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&",
            _fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));

        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            { "Content-Type", "application/x-www-form-urlencoded" }
        };
    }
}

// Stand-in for Unity's WWW (a real HTTP GET, or POST with body and headers) and Ping (a real ICMP echo).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        /// <summary>
        /// Every request in this stub gives up after 30 seconds and reports the failure in error,
        /// while Unity's WWW has no timeout of its own.
        /// </summary>
        static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly Task m_Task;

        public string error { get; private set; }
        public string text { get; private set; } = string.Empty;
        public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();
        public bool isDone { get { return m_Task.IsCompleted; } }

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null)
                request.Content = new ByteArrayContent(postData);
            foreach (var h in headers ?? new Dictionary<string, string>())
            {
                if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                    request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            m_Task = Send(request);
        }

        async Task Send(HttpRequestMessage request)
        {
            try
            {
                using (HttpResponseMessage response = await s_Client.SendAsync(request).ConfigureAwait(false))
                {
                    text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var heads = new Dictionary<string, string> { { "STATUS", "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase } };
                    foreach (var h in response.Headers.Concat(response.Content.Headers))
                        heads[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    responseHeaders = heads;
                    if (!response.IsSuccessStatusCode)
                        error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = e.InnerException != null ? e.InnerException.Message : e.Message;
            }
        }
    }

    public class Ping
    {
        public bool isDone { get; private set; }
        public int time { get; private set; } = -1;

        public Ping(string address)
        {
            Task.Run(async () =>
            {
                try
                {
                    using (var ping = new System.Net.NetworkInformation.Ping())
                    {
                        var reply = await ping.SendPingAsync(address, 4000).ConfigureAwait(false);
                        if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                        {
                            time = (int)reply.RoundtripTime;
                            isDone = true;
                        }
                    }
                }
                catch (Exception)
                {
                }
            });
        }
    }
}

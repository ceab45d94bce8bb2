/*
 * Sends HTTP requests through cached HttpClient instances, one per base URI and timeout pair. Each
 * public verb goes through SendAsync, which can add a bearer token, a JSON Accept header and a
 * UTF-8 JSON body before it picks the client. DisposeAll empties the cache, and the next request
 * builds fresh clients.
 */
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using GlassHopper.Components;

namespace GlassHopper.Helpers
{
    /// <summary>
    /// Shared HTTP clients, one per base address and timeout. Non-2xx responses are returned, not thrown.
    /// authorize: sends the bearer token of the current sign-in; acceptJson: asks for a JSON response body.
    /// </summary>
    public static class HttpClientFactory
    {
        private const int DefaultTimeoutSeconds = 100;
        private static readonly ConcurrentDictionary<string, HttpClient> _clients = new ConcurrentDictionary<string, HttpClient>();

        private static HttpClient GetClient(string baseUri, int timeoutSeconds)
        {
            return _clients.GetOrAdd($"{baseUri}|{timeoutSeconds}", _ => new HttpClient
            {
                BaseAddress = new Uri(baseUri.TrimEnd('/') + "/"),
                Timeout = TimeSpan.FromSeconds(timeoutSeconds)
            });
        }

        private static Task<HttpResponseMessage> SendAsync(HttpMethod method, string baseUri, string path, string json, bool authorize, bool acceptJson, int timeoutSeconds)
        {
            var request = new HttpRequestMessage(method, path.TrimStart('/'));
            // The header is added only when a non-empty token exists; otherwise the request goes
            // out without authorization.
            if (authorize && AuthComponentBase.GetAccessToken() is string token && token.Length > 0)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            if (acceptJson)
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // A null body (as GetAsync passes) sends no content, while an empty string still sends
            // an empty JSON body.
            if (json != null)
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            return GetClient(baseUri, timeoutSeconds).SendAsync(request);
        }

        public static Task<HttpResponseMessage> GetAsync(string baseUri, string path, bool authorize, bool acceptJson)
            => SendAsync(HttpMethod.Get, baseUri, path, null, authorize, acceptJson, DefaultTimeoutSeconds);

        public static Task<HttpResponseMessage> PostAsync(string baseUri, string path, string json, bool authorize, bool acceptJson, int timeoutSeconds = DefaultTimeoutSeconds)
            => SendAsync(HttpMethod.Post, baseUri, path, json, authorize, acceptJson, timeoutSeconds);

        public static Task<HttpResponseMessage> PutAsync(string baseUri, string path, string json, bool authorize, bool acceptJson)
            => SendAsync(HttpMethod.Put, baseUri, path, json, authorize, acceptJson, DefaultTimeoutSeconds);

        /// <summary>
        /// Keys are copied first so removal doesn't disturb enumeration; only the caller whose
        /// TryRemove succeeds disposes a client, so no client is disposed twice.
        /// </summary>
        public static void DisposeAll()
        {
            foreach (var key in _clients.Keys.ToList())
            {
                if (_clients.TryRemove(key, out var client))
                    client.Dispose();
            }
        }
    }
}

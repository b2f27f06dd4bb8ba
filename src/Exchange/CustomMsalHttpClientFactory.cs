using AutoMate.Plugins.Email.Constructs;
using Microsoft.Identity.Client;
using System.Net;
using System.Net.Http;

namespace AutoMate.Plugins.Email.Exchange
{
    // Custom factory class to configure proxies for Microsoft ID Client.
    internal class CustomMsalHttpClientFactory : IMsalHttpClientFactory
    {
        /// <summary>
        /// One client is built per factory and returned on every call, so all MSAL requests through
        /// this factory share its handler, proxy and connection pool.
        /// </summary>
        private readonly HttpClient _httpClient;

        public CustomMsalHttpClientFactory(ProxyConstruct proxy)
        {
            // A null proxy or an empty server name falls back to a plain client; the port alone
            // never enables a proxy.
            if (proxy != null && !string.IsNullOrEmpty(proxy.Server))
            {
                // Create WebProxy
                WebProxy webProxy = new WebProxy(proxy.Server, proxy.Port);

                // If credentials are provided, set them
                if (!string.IsNullOrEmpty(proxy.Username) && !string.IsNullOrEmpty(proxy.Password))
                {
                    // Credentials are attached only when both user name and password are
                    // non-empty; otherwise the proxy is used anonymously.
                    webProxy.Credentials = new NetworkCredential(proxy.Username, proxy.Password);
                }

                // Configure HttpClient with proxy settings
                HttpClientHandler handler = new HttpClientHandler
                {
                    Proxy = webProxy,
                    UseProxy = true
                };

                _httpClient = new HttpClient(handler);
            }
            else
            {
                // No proxy: default configuration
                _httpClient = new HttpClient();
            }
        }

        public HttpClient GetHttpClient()
        {
            return _httpClient;
        }
    }
}

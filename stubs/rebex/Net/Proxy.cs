// Replaces Rebex.Net's Proxy (Rebex is not used): it becomes one of MailKit's proxy clients.
using System.Net;
using MailKit.Net.Proxy;

namespace Rebex.Net
{
    public enum ProxyType { None, Socks4, Socks4a, Socks5, Http }

    public enum ProxyAuthentication { Basic }

    public class Proxy
    {
        private readonly ProxyType type;
        private readonly string host;
        private readonly int port;
        private readonly NetworkCredential credential;

        public Proxy(ProxyType proxyType, string proxyHost, int proxyPort)
            : this(proxyType, ProxyAuthentication.Basic, proxyHost, proxyPort, null) { }

        /// <summary>
        /// The authentication argument is ignored in this stub and never stored, unlike Rebex,
        /// which uses it to choose how to log in to an HTTP proxy.
        /// </summary>
        public Proxy(ProxyType proxyType, ProxyAuthentication authentication, string proxyHost, int proxyPort, NetworkCredential credentials)
        {
            type = proxyType;
            host = proxyHost;
            port = proxyPort;
            credential = credentials;
        }

        internal IProxyClient ToProxyClient()
        {
            switch (type)
            {
                case ProxyType.None: return null;
                case ProxyType.Socks4: return credential == null ? new Socks4Client(host, port) : new Socks4Client(host, port, credential);
                case ProxyType.Socks4a: return credential == null ? new Socks4aClient(host, port) : new Socks4aClient(host, port, credential);
                case ProxyType.Socks5: return credential == null ? new Socks5Client(host, port) : new Socks5Client(host, port, credential);
                default: return credential == null ? new HttpProxyClient(host, port) : new HttpProxyClient(host, port, credential);
            }
        }
    }
}

/*
 * Carries server connection settings as plain auto-properties: credentials, proxy, certificate
 * handling, timeout and protocol. There is no constructor, so every string, including Timeout,
 * starts null, and Proxy starts null.
 */
namespace AutoMate.Plugins.Email.Constructs
{
    public class BaseServerConstruct
    {
        public bool IgnoreServerCertificate { get; set; }
        public ProxyConstruct Proxy { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string DomainName { get; set; }
        public string UserAgent { get; set; }
        public string CurrentFolder { get; set; }
        public string Timeout { get; set; }
        public string AuthenticationType { get; set; }
        public string EmailProtocol { get; set; }
    }
}

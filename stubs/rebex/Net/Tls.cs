// Replaces Rebex.Net's TLS settings and certificate callbacks (Rebex is not used): .NET's SslStream under MailKit does the TLS.
using Rebex.Security.Certificates;

namespace Rebex.Net
{
    public enum TlsVersion { Any }

    public enum TlsCipherSuite { All }

    public enum TlsCertificateAcceptance { Accept, Expired, Revoked, UnknownAuthority, Other, Bad }

    // Only a parameter type of the callbacks below; the replacement passes null.
    public sealed class TlsSocket
    {
        private TlsSocket() { }
    }

    public interface ICertificateVerifier
    {
        TlsCertificateAcceptance Verify(TlsSocket socket, string commonName, CertificateChain certificateChain);
    }

    public interface ICertificateRequestHandler
    {
        CertificateChain Request(TlsSocket socket, DistinguishedName[] issuers);
    }

    public class CertificateRequestHandler : ICertificateRequestHandler
    {
        public static readonly ICertificateRequestHandler NoCertificate = new CertificateRequestHandler();

        private CertificateRequestHandler() { }

        public CertificateChain Request(TlsSocket socket, DistinguishedName[] issuers)
        {
            return null;
        }
    }

    public class TlsParameters
    {
        public TlsVersion Version { get; set; }
        public TlsCipherSuite AllowedSuites { get; set; }
        public ICertificateVerifier CertificateVerifier { get; set; }
        public ICertificateRequestHandler CertificateRequestHandler { get; set; }
    }
}

// Replaces Rebex.Net's TLS settings and certificate callbacks (Rebex is not used): .NET's SslStream under MailKit does the TLS.
using System;
using System.Security.Authentication;
using Rebex.Security.Certificates;

namespace Rebex.Net
{
    // Values of the matching SslProtocols, so a set of them is the SslProtocols to allow.
    [Flags]
    public enum TlsVersion { TLS12 = SslProtocols.Tls12, TLS13 = SslProtocols.Tls13 }

    // Secure: the system's default cipher suites, which leave the weak ones out.
    public enum TlsCipherSuite { Secure }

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

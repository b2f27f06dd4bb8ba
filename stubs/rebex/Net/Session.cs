// Replaces the connection set-up shared by Rebex.Net's Smtp, Imap and Pop3 (Rebex is not used): MailKit's MailService connects.
using System;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using MailKit;
using MailKit.Security;
using Rebex.Security.Certificates;

namespace Rebex.Net
{
    internal static class Session
    {
        // Explicit is STARTTLS, Implicit is TLS from the first byte; anything else is a plain connection.
        internal static SecureSocketOptions SocketOptions(string security)
        {
            switch (security)
            {
                case "Explicit": return SecureSocketOptions.StartTls;
                case "Implicit": return SecureSocketOptions.SslOnConnect;
                default: return SecureSocketOptions.None;
            }
        }

        internal static void Connect(MailService client, string host, int port, TlsParameters tls, string security, Proxy proxy)
        {
            client.ProxyClient = proxy == null ? null : proxy.ToProxyClient();
            if (tls != null)
            {
                client.SslProtocols = (SslProtocols)tls.Version;
                ICertificateVerifier verifier = tls.CertificateVerifier;
                client.ServerCertificateValidationCallback = verifier == null ? null :
                    (sender, certificate, chain, errors) =>
                        verifier.Verify(null, host, CertificateChain.FromServer(certificate, chain)) == TlsCertificateAcceptance.Accept;
            }
            client.Connect(host, port, SocketOptions(security));
        }

        // Adds the client certificate that the request handler gives, asked for when the TLS handshake wants one.
        internal static SslClientAuthenticationOptions WithClientCertificate(SslClientAuthenticationOptions options, TlsParameters tls)
        {
            ICertificateRequestHandler handler = tls == null ? null : tls.CertificateRequestHandler;
            if (handler == null)
                return options;
            options.LocalCertificateSelectionCallback = (sender, targetHost, localCertificates, remoteCertificate, acceptableIssuers) =>
            {
                DistinguishedName[] issuers = (acceptableIssuers ?? new string[0]).Select(name => new DistinguishedName(name)).ToArray();
                CertificateChain chain = handler.Request(null, issuers);
                return chain == null ? null : chain.LeafCertificate;
            };
            return options;
        }

        // Auto leaves the choice to MailKit; a named method forces that SASL mechanism.
        internal static void Login(MailService client, string userName, string password, string method)
        {
            var credential = new NetworkCredential(userName, password ?? string.Empty);
            switch (method)
            {
                case "Plain": client.Authenticate(new SaslMechanismPlain(credential)); break;
                case "Login": client.Authenticate(new SaslMechanismLogin(credential)); break;
                case "CramMD5": client.Authenticate(new SaslMechanismCramMd5(credential)); break;
                case "DigestMD5": client.Authenticate(new SaslMechanismDigestMd5(credential)); break;
                case "Ntlm": client.Authenticate(new SaslMechanismNtlm(credential)); break;
                case "GssApi": client.Authenticate(new SaslMechanismGssapi(credential)); break;
                case "ClearText":
                    // No SASL: IMAP falls back to LOGIN, POP3 to USER/PASS.
                    client.AuthenticationMechanisms.Clear();
                    client.Authenticate(credential);
                    break;
                default: client.Authenticate(credential); break;
            }
        }

        internal static void Disconnect(MailService client)
        {
            if (client.IsConnected)
                client.Disconnect(true);
        }
    }
}

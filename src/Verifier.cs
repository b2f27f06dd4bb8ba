using Rebex.Net;
using Rebex.Security.Certificates;

namespace AutoMate.Plugins.Email
{
    // defines the function for verifying remote certificates
    public class Verifier : ICertificateVerifier
    {
        private bool acceptCert;

        public Verifier(bool accept)
        {
            this.acceptCert = accept;
        }

        public TlsCertificateAcceptance Verify(
            TlsSocket socket,
            string commonName,
            CertificateChain certificateChain)
        {

            // disable certificate verification

            if(acceptCert)
            {
                return TlsCertificateAcceptance.Accept;
            }

            // validate the current remote certificate in a common X.509 way
            ValidationResult result = certificateChain.Validate(
                commonName, ValidationOptions.None);
            if (result.Valid)
                return TlsCertificateAcceptance.Accept;

            // some error occurred, check the result

            // remote certificate is not currently valid - wrong date (is it local time set in your computer?)
            // - do not accept
            if ((result.Status & ValidationStatus.TimeNotValid) != 0)
                return TlsCertificateAcceptance.Expired;

            // remote certificate has been revoked - do not accept
            if ((result.Status & ValidationStatus.Revoked) != 0)
                return TlsCertificateAcceptance.Revoked;

            // issuer of the remote certificate is unknown or not trusted
            // - do not accept
            if ((result.Status &
                (ValidationStatus.UnknownCA | ValidationStatus.RootNotTrusted | ValidationStatus.IncompleteChain))
                != 0)
                return TlsCertificateAcceptance.UnknownAuthority;

            // other reasons why the remote certificate might not be accepted
            if ((result.Status &
                (ValidationStatus.WrongCN | ValidationStatus.UnknownError))
                 != 0)
                return TlsCertificateAcceptance.Other;

            // otherwise do not accept the certificate
            return TlsCertificateAcceptance.Bad;
        }
    }
}

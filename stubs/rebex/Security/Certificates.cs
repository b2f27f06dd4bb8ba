// Replaces Rebex.Security.Certificates (Rebex is not used): .NET's X509Certificate2 and X509Chain do the work.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Rebex.Security.Certificates
{
    /// <summary>
    /// Only LoadPfx and the wrapped X509Certificate2 exist in this stub, whereas Rebex's
    /// Certificate also exposes the certificate's names, dates and key.
    /// </summary>
    public class Certificate
    {
        internal readonly X509Certificate2 Inner;

        internal Certificate(X509Certificate2 inner) { Inner = inner; }

        public static Certificate LoadPfx(string path, string password)
        {
            return new Certificate(X509CertificateLoader.LoadPkcs12FromFile(path, password));
        }
    }

    public class DistinguishedName
    {
        private readonly string name;

        internal DistinguishedName(string name) { this.name = name; }
    }

    [Flags]
    public enum ValidationOptions { None = 0 }

    [Flags]
    public enum ValidationStatus
    {
        TimeNotValid = 1,
        Revoked = 2,
        UnknownCA = 4,
        RootNotTrusted = 8,
        IncompleteChain = 16,
        WrongCN = 32,
        UnknownError = 64
    }

    public class ValidationResult
    {
        internal ValidationResult(ValidationStatus status) { Status = status; }

        public ValidationStatus Status { get; }

        public bool Valid { get { return Status == 0; } }
    }

    // The end-entity certificate first, then the rest of its chain.
    public class CertificateChain
    {
        private readonly List<X509Certificate2> certificates;

        private CertificateChain(List<X509Certificate2> certificates) { this.certificates = certificates; }

        internal X509Certificate2 LeafCertificate { get { return certificates[0]; } }

        // The chain the server sent, as SslStream hands it to the validation callback.
        internal static CertificateChain FromServer(X509Certificate certificate, X509Chain chain)
        {
            var list = new List<X509Certificate2> { certificate as X509Certificate2 ?? X509CertificateLoader.LoadCertificate(certificate.GetRawCertData()) };
            if (chain != null)
                list.AddRange(chain.ChainElements.Cast<X509ChainElement>().Skip(1).Select(e => e.Certificate));
            return new CertificateChain(list);
        }

        // Keeps the given certificate (with its private key) first and adds the issuers found on this machine.
        public static CertificateChain BuildFrom(Certificate certificate)
        {
            var list = new List<X509Certificate2> { certificate.Inner };
            using (var chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.Build(certificate.Inner);
                list.AddRange(chain.ChainElements.Cast<X509ChainElement>().Skip(1).Select(e => e.Certificate));
            }
            return new CertificateChain(list);
        }

        /// <summary>
        /// The options argument is ignored and ValidationOptions holds only None, whereas Rebex's
        /// flags can relax chosen checks. This stub checks revocation online on every call, and
        /// checks the host name whenever one is given.
        /// </summary>
        public ValidationResult Validate(string serverName, ValidationOptions options)
        {
            ValidationStatus status = 0;
            X509Certificate2 leaf = LeafCertificate;
            using (var chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                chain.ChainPolicy.ExtraStore.AddRange(certificates.Skip(1).ToArray());
                chain.Build(leaf);
                foreach (X509ChainStatus s in chain.ChainStatus)
                    status |= Map(s.Status);
            }
            if (!string.IsNullOrEmpty(serverName) && !leaf.MatchesHostname(serverName))
                status |= ValidationStatus.WrongCN;
            return new ValidationResult(status);
        }

        private static ValidationStatus Map(X509ChainStatusFlags flag)
        {
            switch (flag)
            {
                case X509ChainStatusFlags.NoError:
                // A revocation list that cannot be reached is not a finding.
                case X509ChainStatusFlags.RevocationStatusUnknown:
                case X509ChainStatusFlags.OfflineRevocation:
                    return 0;
                case X509ChainStatusFlags.NotTimeValid: return ValidationStatus.TimeNotValid;
                case X509ChainStatusFlags.Revoked: return ValidationStatus.Revoked;
                case X509ChainStatusFlags.UntrustedRoot: return ValidationStatus.RootNotTrusted;
                case X509ChainStatusFlags.PartialChain: return ValidationStatus.IncompleteChain | ValidationStatus.UnknownCA;
                default: return ValidationStatus.UnknownError;
            }
        }
    }
}

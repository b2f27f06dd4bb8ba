/*
 * Supplies a TLS client certificate when asked, by loading a PFX file with its password and
 * building a certificate chain from it.
 */
using Rebex.Net;
using Rebex.Security.Certificates;

namespace AutoMate.Plugins.Email {
  public class CustomRequestHandler : ICertificateRequestHandler {
    private string path;
    private string password;

    public CustomRequestHandler(string certpath, string certpassword) {
      path = certpath;
      password = certpassword;
    }

    public CertificateChain Request(TlsSocket socket,
                                    DistinguishedName[] issuers) {

      // The file is read again on every Request call, and the issuers list passed in is not used.
      Certificate certificate = Certificate.LoadPfx(path, password);
      CertificateChain certificates = CertificateChain.BuildFrom(certificate);

      return certificates;
    }
  }
}

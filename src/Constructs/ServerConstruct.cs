/*
 * Extends BaseServerConstruct with host, port, client certificate path and passphrase, a security
 * setting string and a chunking/pipelining switch.
 */
namespace AutoMate.Plugins.Email.Constructs {
  public class ServerConstruct : BaseServerConstruct {
    public string Server { get; set; }
    public int Port { get; set; }
    public string CertificatePath { get; set; }
    public string CertificatePassphrase { get; set; }
    public string Security { get; set; }
    public bool DisableChunkingandPipelining { get; set; }
  }
}

/*
 * Adds Exchange mailbox settings (address, URLs, redirection, autodiscovery, impersonation and a
 * version string) to what BaseServerConstruct holds.
 */
namespace AutoMate.Plugins.Email.Constructs {
  public class ExchangeServerConstruct : BaseServerConstruct {
    public string EmailAddress { get; set; }
    public string MailBoxURL { get; set; }
    public string ExternalEWSUrl { get; set; }
    public bool AllowRedirection { get; set; }
    public bool UseAutoDiscovery { get; set; }
    public bool Impersonate { get; set; }
    public string Version { get; set; }
  }
}

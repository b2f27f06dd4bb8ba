/*
 * Groups an email address, a server name and a protocol setting, with no behavior.
 */
using AutoMate.Plugins.Email.Actions;

namespace AutoMate.Plugins.Email.Constructs {
  public class EWSUrlConstruct {
    public string EmailAddress { get; set; }
    public string Server { get; set; }
    public HttpProtocol Protocol { get; set; }
  }
}

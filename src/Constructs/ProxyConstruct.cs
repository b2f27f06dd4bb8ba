/*
 * Holds proxy server, kind, credentials and port, and Port is 0 until set.
 */
using AutoMate.Plugins.Email.Actions;

namespace AutoMate.Plugins.Email.Constructs {
  public class ProxyConstruct {
    public string Server { get; set; }
    public ProxyType Type { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public int Port { get; set; }
  }
}

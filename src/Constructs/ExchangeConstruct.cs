using System;
using AutoMate.Plugins.Email.Core;

namespace AutoMate.Plugins.Email.Constructs {
  /// <summary>
  /// Wraps one Exchange connection and whether it is open.
  /// </summary>
  public class ExchangeConstruct : IDisposable {
    public IExchange ExchangeServer { get; set; }
    public bool IsConnected { get; set; }

    /// <summary>
    /// Empty on purpose: the server object is not released here.
    /// </summary>
    public void Dispose() { }
  }
}

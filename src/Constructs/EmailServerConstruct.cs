/*
 * Bundles send, receive and Exchange clients with a From address and a connected flag; Dispose
 * releases nothing.
 */
using System;
using AutoMate.Plugins.Email.Core;

namespace AutoMate.Plugins.Email.Constructs {
  public class EmailServerConstruct : IDisposable {
    public ISendEmail SmtpServer { get; set; }
    public IGetEmail ImapPop3Server { get; set; }
    public IExchange ExchangeServer { get; set; }
    public string From { get; set; }
    public bool IsConnected { get; set; }

    public void Dispose() { }
  }
}

/*
 * Pairs an SMTP sending client with an Exchange client.
 */
using AutoMate.Plugins.Email.Core;

namespace AutoMate.Plugins.Email.Constructs {
  public class SendEmailConstruct {
    public ISendEmail SmtpServer { get; set; }
    public IExchange ExchangeServer { get; set; }
  }
}

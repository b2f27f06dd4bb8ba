/*
 * Pairs an IMAP/POP3 client and an Exchange client with a MessageFilter and a From address.
 */
using AutoMate.Plugins.Email.Core;
using AutoMate.Plugins.Email.Filters;

namespace AutoMate.Plugins.Email.Constructs {
  public class GetEmailConstruct {
    public IGetEmail ImapPop3Server { get; set; }
    public IExchange ExchangeServer { get; set; }
    public MessageFilter Filter { get; set; }
    public string From { get; set; }
  }
}

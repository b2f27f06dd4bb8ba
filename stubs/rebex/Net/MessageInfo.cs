// Replaces Rebex.Net's message list entries and their collections (Rebex is not used): built from the headers MailKit fetches.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MimeKit;
using Rebex.Mail;
using Rebex.Mime;
using Rebex.Mime.Headers;

namespace Rebex.Net
{
    // A list entry: the fields read from its headers; all stay null when no headers were fetched.
    public abstract class MessageInfo
    {
        internal MessageInfo(int sequenceNumber, HeaderList headers)
        {
            SequenceNumber = sequenceNumber;
            if (headers == null)
                return;
            // A MimeMessage of the headers alone parses them exactly as for a whole message.
            var message = new MimeMessage(headers);
            From = MimeView.Addresses(message.From);
            To = MimeView.Addresses(message.To);
            CC = MimeView.Addresses(message.Cc);
            ReplyTo = MimeView.Addresses(message.ReplyTo);
            Subject = message.Subject;
            Headers = new MimeHeaderCollection(headers);
            MessageId = MimeView.Id(message);
            Date = MimeView.Date(message);
        }

        // 1-based, as the server numbers messages.
        public int SequenceNumber { get; }
        public MailAddressCollection From { get; }
        public MailAddressCollection To { get; }
        public MailAddressCollection CC { get; }
        public MailAddressCollection ReplyTo { get; }
        public string Subject { get; }
        public MimeHeaderCollection Headers { get; }
        public MessageId MessageId { get; }
        public MailDateTime Date { get; }
    }

    public class ImapMessageInfo : MessageInfo
    {
        internal ImapMessageInfo(int sequenceNumber, HeaderList headers) : base(sequenceNumber, headers) { }
    }

    public class Pop3MessageInfo : MessageInfo
    {
        internal Pop3MessageInfo(int sequenceNumber, HeaderList headers) : base(sequenceNumber, headers) { }
    }

    // In ascending sequence-number order.
    public class ImapMessageCollection : ReadOnlyCollection<ImapMessageInfo>
    {
        internal ImapMessageCollection(IList<ImapMessageInfo> list) : base(list) { }
    }

    public class Pop3MessageCollection : ReadOnlyCollection<Pop3MessageInfo>
    {
        internal Pop3MessageCollection(IList<Pop3MessageInfo> list) : base(list) { }
    }
}

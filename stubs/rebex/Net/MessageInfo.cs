// Replaces Rebex.Net's message list entries and their collections (Rebex is not used): built from the headers MailKit fetches.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MimeKit;
using Rebex.Mail;
using Rebex.Mime;
using Rebex.Mime.Headers;

namespace Rebex.Net
{
    // The fields read from a list entry; all stay null when no headers were fetched.
    internal class EntryFields
    {
        internal EntryFields(HeaderList headers)
        {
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

        internal readonly MailAddressCollection From, To, CC, ReplyTo;
        internal readonly string Subject;
        internal readonly MimeHeaderCollection Headers;
        internal readonly MessageId MessageId;
        internal readonly MailDateTime Date;
    }

    public class ImapMessageInfo
    {
        private readonly EntryFields fields;

        internal ImapMessageInfo(int sequenceNumber, HeaderList headers)
        {
            SequenceNumber = sequenceNumber;
            fields = new EntryFields(headers);
        }

        // 1-based, as the server numbers messages.
        public int SequenceNumber { get; }
        public MailAddressCollection From { get { return fields.From; } }
        public MailAddressCollection To { get { return fields.To; } }
        public MailAddressCollection CC { get { return fields.CC; } }
        public MailAddressCollection ReplyTo { get { return fields.ReplyTo; } }
        public string Subject { get { return fields.Subject; } }
        public MimeHeaderCollection Headers { get { return fields.Headers; } }
        public MessageId MessageId { get { return fields.MessageId; } }
        public MailDateTime Date { get { return fields.Date; } }
    }

    public class Pop3MessageInfo
    {
        private readonly EntryFields fields;

        internal Pop3MessageInfo(int sequenceNumber, HeaderList headers)
        {
            SequenceNumber = sequenceNumber;
            fields = new EntryFields(headers);
        }

        // 1-based, as the server numbers messages.
        public int SequenceNumber { get; }
        public MailAddressCollection From { get { return fields.From; } }
        public MailAddressCollection To { get { return fields.To; } }
        public MailAddressCollection CC { get { return fields.CC; } }
        public MailAddressCollection ReplyTo { get { return fields.ReplyTo; } }
        public string Subject { get { return fields.Subject; } }
        public MimeHeaderCollection Headers { get { return fields.Headers; } }
        public MessageId MessageId { get { return fields.MessageId; } }
        public MailDateTime Date { get { return fields.Date; } }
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

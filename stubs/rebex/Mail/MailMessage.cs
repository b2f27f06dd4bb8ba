// Replaces Rebex.Mail's MailMessage (Rebex is not used): a received one wraps a MimeKit MimeMessage, a new one becomes one when sent.
using System.Collections.Generic;
using MimeKit;
using Rebex.IO;
using Rebex.Mime;
using Rebex.Mime.Headers;

namespace Rebex.Mail
{
    public class MailMessage
    {
        private readonly MimeMessage received;

        public MailMessage()
        {
            Headers = new MimeHeaderCollection();
            Attachments = new List<Attachment>();
            Resources = new List<LinkedResource>();
            Priority = MailPriority.Normal;
        }

        internal MailMessage(MimeMessage message) : this()
        {
            received = message;
            From = MimeView.Addresses(message.From);
            To = MimeView.Addresses(message.To);
            CC = MimeView.Addresses(message.Cc);
            Bcc = MimeView.Addresses(message.Bcc);
            ReplyTo = MimeView.Addresses(message.ReplyTo);
            Subject = message.Subject;
            Headers = new MimeHeaderCollection(message.Headers);
            BodyText = message.TextBody;
            BodyHtml = message.HtmlBody;
            MessageId = MimeView.Id(message);
            Date = MimeView.Date(message);
            if (message.Body != null)
                Classify(message.Body, null);
        }

        public MailAddressCollection From { get; set; }
        public MailAddressCollection To { get; set; }
        public MailAddressCollection CC { get; set; }
        public MailAddressCollection Bcc { get; set; }
        public MailAddressCollection ReplyTo { get; set; }
        public string Subject { get; set; }
        public MimeHeaderCollection Headers { get; }
        public string BodyText { get; set; }
        public string BodyHtml { get; set; }
        public List<Attachment> Attachments { get; }

        // Inline parts of a received message (pictures of an HTML body and the like).
        public List<LinkedResource> Resources { get; }

        public MailPriority Priority { get; set; }
        public MessageId MessageId { get; }
        public MailDateTime Date { get; }

        // Writes the message as .eml (a received one exactly as it came).
        public void Save(string path)
        {
            EntityFile.SaveMessage(received ?? ToMimeMessage(), path);
        }

        // Plain and HTML text parts that are not attachments are the bodies; parts marked as attachments go
        // to Attachments; inline parts with a Content-ID or inside multipart/related go to Resources; any other
        // non-text leaf is an attachment.
        private void Classify(MimeEntity entity, Multipart parent)
        {
            var multipart = entity as Multipart;
            if (multipart != null)
            {
                foreach (MimeEntity child in multipart)
                    Classify(child, multipart);
                return;
            }
            var text = entity as TextPart;
            if (text != null && !text.IsAttachment && (text.IsPlain || text.IsHtml))
                return;
            bool related = parent != null && parent.ContentType.IsMimeType("multipart", "related");
            if (entity.IsAttachment)
                Attachments.Add(new Attachment(entity));
            else if (related || !string.IsNullOrEmpty(entity.ContentId))
                Resources.Add(new LinkedResource(entity));
            else if (text == null)
                Attachments.Add(new Attachment(entity));
        }

        internal MimeMessage ToMimeMessage()
        {
            var message = new MimeMessage();
            if (From != null) message.From.AddRange(From.Inner);
            if (To != null) message.To.AddRange(To.Inner);
            if (CC != null) message.Cc.AddRange(CC.Inner);
            if (Bcc != null) message.Bcc.AddRange(Bcc.Inner);
            if (ReplyTo != null) message.ReplyTo.AddRange(ReplyTo.Inner);
            if (Subject != null) message.Subject = Subject;

            var body = new BodyBuilder { TextBody = BodyText, HtmlBody = BodyHtml };
            foreach (Attachment attachment in Attachments)
                body.Attachments.Add(attachment.SourcePath);
            message.Body = body.ToMessageBody();

            // A header without a name or a value is left out.
            foreach (MimeHeader header in Headers)
                if (!string.IsNullOrEmpty(header.Name) && header.Raw != null)
                    message.Headers.Add(header.Name, header.Raw);

            if (Priority == MailPriority.High)
            {
                message.XPriority = XMessagePriority.High;
                message.Importance = MessageImportance.High;
            }
            else if (Priority == MailPriority.Low)
            {
                message.XPriority = XMessagePriority.Low;
                message.Importance = MessageImportance.Low;
            }
            return message;
        }
    }
}

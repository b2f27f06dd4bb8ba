// Replaces Rebex.Mime.Headers' address, Message-ID, date and Content-Type types (Rebex is not used): MimeKit parses and formats them.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using MimeKit;

namespace Rebex.Mime.Headers
{
    public class MailAddress
    {
        internal readonly MailboxAddress Inner;

        public MailAddress(string address, string displayName)
        {
            Inner = new MailboxAddress(displayName, address);
        }

        public override string ToString() { return Inner.ToString(); }
    }

    public class MailAddressCollection
    {
        internal readonly InternetAddressList Inner;

        internal MailAddressCollection(InternetAddressList list) { Inner = list; }

        public static implicit operator MailAddressCollection(MailAddress address)
        {
            return address == null ? null : new MailAddressCollection(new InternetAddressList(new InternetAddress[] { address.Inner }));
        }

        // Addresses are separated by ',' or ';' outside quotes, angle brackets and comments.
        public static implicit operator MailAddressCollection(string addresses)
        {
            if (string.IsNullOrWhiteSpace(addresses))
                return null;
            var list = new InternetAddressList();
            foreach (string part in Split(addresses))
                list.Add(InternetAddress.Parse(part));
            return list.Count == 0 ? null : new MailAddressCollection(list);
        }

        private static IEnumerable<string> Split(string text)
        {
            var part = new StringBuilder();
            bool quoted = false;
            int angle = 0, comment = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted && c == '\\' && i + 1 < text.Length) { part.Append(c).Append(text[++i]); continue; }
                if (c == '"' && comment == 0) quoted = !quoted;
                else if (!quoted && c == '<') angle++;
                else if (!quoted && c == '>' && angle > 0) angle--;
                else if (!quoted && c == '(') comment++;
                else if (!quoted && c == ')' && comment > 0) comment--;
                else if (!quoted && angle == 0 && comment == 0 && (c == ',' || c == ';'))
                {
                    if (part.ToString().Trim().Length > 0) yield return part.ToString().Trim();
                    part.Clear();
                    continue;
                }
                part.Append(c);
            }
            if (part.ToString().Trim().Length > 0) yield return part.ToString().Trim();
        }

        public override string ToString() { return Inner.ToString(); }
    }

    // Printed with angle brackets, the same for list entries and whole messages.
    public class MessageId
    {
        private readonly string id;

        internal MessageId(string id) { this.id = id; }

        public override string ToString() { return "<" + id + ">"; }
    }

    public class MailDateTime
    {
        internal MailDateTime(DateTimeOffset value)
        {
            LocalTime = value == DateTimeOffset.MinValue ? DateTime.MinValue : value.LocalDateTime;
        }

        public DateTime LocalTime { get; }
    }

    public class ContentType
    {
        internal ContentType(MimeKit.ContentType contentType)
        {
            Parameters = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
            foreach (Parameter parameter in contentType.Parameters)
                Parameters.Add(parameter.Name, parameter.Value);
        }

        // A missing parameter reads as null.
        public NameValueCollection Parameters { get; }
    }
}

// Replaces how Rebex reads a received message's fields (Rebex is not used): shared by MailMessage and the list entries, over MimeKit.
using System;
using MimeKit;
using Rebex.Mime.Headers;

namespace Rebex.Mail
{
    internal static class MimeView
    {
        // An absent or empty address header reads as null.
        internal static MailAddressCollection Addresses(InternetAddressList list)
        {
            return list.Count == 0 ? null : new MailAddressCollection(list);
        }

        internal static MessageId Id(MimeMessage message)
        {
            return string.IsNullOrEmpty(message.MessageId) ? null : new MessageId(message.MessageId);
        }

        // A message without a Date header reads as DateTime.MinValue (never null).
        internal static MailDateTime Date(MimeMessage message)
        {
            return new MailDateTime(message.Date);
        }

        internal static string FileName(MimeEntity entity)
        {
            if (entity.ContentDisposition != null && !string.IsNullOrEmpty(entity.ContentDisposition.FileName))
                return entity.ContentDisposition.FileName;
            return entity.ContentType.Name;
        }
    }
}

// Replaces Rebex.Net's Imap client (Rebex is not used): the work is done by MailKit.
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using MailKit;
using MailKit.Net.Imap;
using Rebex.Mail;

namespace Rebex.Net
{
    public class Imap
    {
        private readonly Client client = new Client();
        private IMailFolder folder;

        public Proxy Proxy { get; set; }

        public void Connect(string serverName, int serverPort, TlsParameters parameters, ImapSecurity security)
        {
            client.Tls = parameters;
            Session.Connect(client, serverName, serverPort, parameters, security.ToString(), Proxy);
        }

        public void Login(string userName, string password, ImapAuthentication method)
        {
            Session.Login(client, userName, password, method.ToString());
        }

        // Opens the folder read-write; an empty name means INBOX.
        public void SelectFolder(string folderName)
        {
            folder = string.IsNullOrEmpty(folderName) || folderName.Equals("INBOX", System.StringComparison.OrdinalIgnoreCase)
                ? client.Inbox : client.GetFolder(folderName);
            folder.Open(FolderAccess.ReadWrite);
        }

        public ImapMessageCollection GetMessageList(ImapListFields fields)
        {
            if (folder.Count == 0)
                return new ImapMessageCollection(new List<ImapMessageInfo>());
            return Entries(folder.Fetch(0, -1, Items(fields)));
        }

        public ImapMessageCollection Search(ImapListFields fields, ImapSearchParameter parameter)
        {
            IList<UniqueId> uids = folder.Search(parameter.Query);
            if (uids.Count == 0)
                return new ImapMessageCollection(new List<ImapMessageInfo>());
            return Entries(folder.Fetch(uids, Items(fields)));
        }

        // The whole message; like a plain FETCH BODY[], this marks it read (\Seen).
        public MailMessage GetMailMessage(int sequenceNumber)
        {
            var message = new MailMessage(folder.GetMessage(sequenceNumber - 1));
            folder.AddFlags(sequenceNumber - 1, MessageFlags.Seen, true);
            return message;
        }

        // Only flags the message \Deleted; Purge removes it.
        public void DeleteMessage(int sequenceNumber)
        {
            folder.AddFlags(sequenceNumber - 1, MessageFlags.Deleted, true);
        }

        public void Purge()
        {
            folder.Expunge();
        }

        public void Disconnect()
        {
            Session.Disconnect(client);
            folder = null;
        }

        // The envelope fields are read from the full header, parsed as for whole messages.
        private static MessageSummaryItems Items(ImapListFields fields)
        {
            MessageSummaryItems items = MessageSummaryItems.UniqueId;
            if ((fields & ImapListFields.Envelope) != 0) items |= MessageSummaryItems.Headers;
            if ((fields & ImapListFields.Flags) != 0) items |= MessageSummaryItems.Flags;
            if ((fields & ImapListFields.Size) != 0) items |= MessageSummaryItems.Size;
            return items;
        }

        private static ImapMessageCollection Entries(IEnumerable<IMessageSummary> summaries)
        {
            return new ImapMessageCollection(summaries.OrderBy(s => s.Index)
                .Select(s => new ImapMessageInfo(s.Index + 1, s.Headers)).ToList());
        }

        private class Client : ImapClient
        {
            internal TlsParameters Tls;

            protected override SslClientAuthenticationOptions GetSslClientAuthenticationOptions(string host, RemoteCertificateValidationCallback callback)
            {
                return Session.WithClientCertificate(base.GetSslClientAuthenticationOptions(host, callback), Tls);
            }
        }
    }
}

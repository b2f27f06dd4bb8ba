// Replaces Rebex.Net's Pop3 client (Rebex is not used): the work is done by MailKit.
using System.Collections.Generic;
using System.Net.Security;
using MailKit.Net.Pop3;
using MailKit.Security;
using Rebex.Mail;

namespace Rebex.Net
{
    public class Pop3
    {
        private readonly Client client = new Client();

        // Deleted messages keep their numbers until QUIT; they are left out of later lists.
        private readonly HashSet<int> deleted = new HashSet<int>();

        public Proxy Proxy { get; set; }

        public void Connect(string serverName, int serverPort, TlsParameters parameters, Pop3Security security)
        {
            client.Tls = parameters;
            deleted.Clear();
            Session.Connect(client, serverName, serverPort, parameters, security.ToString(), Proxy);
        }

        public void Login(string userName, string password, Pop3Authentication method)
        {
            try
            {
                if (method == Pop3Authentication.ClearText)
                    client.Capabilities &= ~Pop3Capabilities.Apop;
                if (method == Pop3Authentication.Apop)
                {
                    if ((client.Capabilities & Pop3Capabilities.Apop) == 0)
                        throw new AuthenticationException("The POP3 server does not offer APOP.");
                    client.AuthenticationMechanisms.Clear();
                    client.Capabilities &= ~Pop3Capabilities.User;
                }
                Session.Login(client, userName, password, method == Pop3Authentication.Apop ? "Auto" : method.ToString());
            }
            catch (AuthenticationException ex)
            {
                throw new Pop3Exception(ex.Message, Pop3ExceptionStatus.ServerLoginFailed, ex);
            }
        }

        // FastList gives sequence numbers only; Envelope also reads each message's header (TOP n 0).
        public Pop3MessageCollection GetMessageList(Pop3ListFields fields)
        {
            var list = new List<Pop3MessageInfo>();
            for (int number = 1; number <= client.Count; number++)
            {
                if (deleted.Contains(number))
                    continue;
                MimeKit.HeaderList headers = null;
                if ((fields & Pop3ListFields.Envelope) != 0)
                    headers = (client.Capabilities & Pop3Capabilities.Top) != 0
                        ? client.GetMessageHeaders(number - 1) : client.GetMessage(number - 1).Headers;
                list.Add(new Pop3MessageInfo(number, headers));
            }
            return new Pop3MessageCollection(list);
        }

        public MailMessage GetMailMessage(int sequenceNumber)
        {
            return new MailMessage(client.GetMessage(sequenceNumber - 1));
        }

        // Marks the message; the server removes it at Disconnect (QUIT).
        public void Delete(int sequenceNumber)
        {
            client.DeleteMessage(sequenceNumber - 1);
            deleted.Add(sequenceNumber);
        }

        public void Disconnect()
        {
            Session.Disconnect(client);
        }

        private class Client : Pop3Client
        {
            internal TlsParameters Tls;

            protected override SslClientAuthenticationOptions GetSslClientAuthenticationOptions(string host, RemoteCertificateValidationCallback callback)
            {
                return Session.WithClientCertificate(base.GetSslClientAuthenticationOptions(host, callback), Tls);
            }
        }
    }
}

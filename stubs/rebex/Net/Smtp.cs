// Replaces Rebex.Net's Smtp client (Rebex is not used): the work is done by MailKit.
using System.Net.Security;
using MailKit;
using MailKit.Net.Smtp;
using MimeKit;
using Rebex.Mail;

namespace Rebex.Net
{
    public class Smtp
    {
        private readonly Client client = new Client();

        public Proxy Proxy { get; set; }

        // Extensions turned off here are hidden from MailKit, so it never uses them.
        public SmtpExtensions EnabledExtensions { get; set; } = SmtpExtensions.Pipelining | SmtpExtensions.Chunking;

        public DeliveryStatusNotificationConditions DeliveryStatusNotificationConditions { get; set; }

        public DeliveryStatusNotificationOriginalMessageMethod DeliveryStatusNotificationOriginalMessageMethod { get; set; }

        public void Connect(string serverName, int serverPort, TlsParameters parameters, SmtpSecurity security)
        {
            client.Tls = parameters;
            try
            {
                Session.Connect(client, serverName, serverPort, parameters, security.ToString(), Proxy);
            }
            // MailKit reports a server that hangs up as "The SMTP server has unexpectedly disconnected."
            catch (SmtpProtocolException ex) when (!client.IsConnected && ex.Message.Contains("disconnected"))
            {
                throw new SmtpException(ex.Message, SmtpExceptionStatus.ConnectionClosed, ex);
            }
        }

        public void Login(string userName, string password, SmtpAuthentication method)
        {
            Session.Login(client, userName, password, method.ToString());
        }

        public void Send(MailMessage message)
        {
            // The server's capabilities are read again after AUTH, so the switch-off is applied here.
            if ((EnabledExtensions & SmtpExtensions.Pipelining) == 0)
                client.Capabilities &= ~SmtpCapabilities.Pipelining;
            if ((EnabledExtensions & SmtpExtensions.Chunking) == 0)
                client.Capabilities &= ~(SmtpCapabilities.Chunking | SmtpCapabilities.BinaryMime);

            DeliveryStatusNotification notify = 0;
            if ((DeliveryStatusNotificationConditions & DeliveryStatusNotificationConditions.Success) != 0) notify |= DeliveryStatusNotification.Success;
            if ((DeliveryStatusNotificationConditions & DeliveryStatusNotificationConditions.Failure) != 0) notify |= DeliveryStatusNotification.Failure;
            if ((DeliveryStatusNotificationConditions & DeliveryStatusNotificationConditions.Delay) != 0) notify |= DeliveryStatusNotification.Delay;
            client.Notify = notify == 0 ? (DeliveryStatusNotification?)null : notify;
            client.DeliveryStatusNotificationType = DeliveryStatusNotificationOriginalMessageMethod == DeliveryStatusNotificationOriginalMessageMethod.HeadersOnly
                ? DeliveryStatusNotificationType.HeadersOnly : DeliveryStatusNotificationType.Unspecified;

            client.Send(message.ToMimeMessage());
        }

        public void Disconnect()
        {
            Session.Disconnect(client);
        }

        private class Client : SmtpClient
        {
            internal TlsParameters Tls;
            internal DeliveryStatusNotification? Notify;

            protected override SslClientAuthenticationOptions GetSslClientAuthenticationOptions(string host, RemoteCertificateValidationCallback callback)
            {
                return Session.WithClientCertificate(base.GetSslClientAuthenticationOptions(host, callback), Tls);
            }

            protected override DeliveryStatusNotification? GetDeliveryStatusNotifications(MimeMessage message, MailboxAddress mailbox)
            {
                return Notify;
            }
        }
    }
}

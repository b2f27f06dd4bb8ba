/*
 * Sends mail over SMTP with the Rebex library. The constructor only stores the server settings.
 * Connect opens the session with optional TLS, proxy and login. SendEmail builds a MailMessage
 * from a MessageConstruct and sends it, and Disconnect closes the session. Connect must run before
 * SendEmail, because both work on the single Rebex.Net.Smtp object in the smtp field. String
 * settings such as security, authentication, proxy type and priority are converted to enums
 * through StringToEnum, with a fallback value.
 */
using System;
using System.IO;
using Rebex.Net;
using Rebex.Mail;
using Rebex.Mime.Headers;
using AutoMate.Utilities.v10;
using AutoMate.Plugins.Email.Core;
using AutoMate.Plugins.Email.Constructs;

namespace AutoMate.Plugins.Email.Smtp
{
    public class SmtpClient : ISendEmail
    {
        /// <summary>
        /// One Rebex session exists per client. The delivery-notification settings that SendEmail
        /// makes stay on this object for later sends.
        /// </summary>
        private Rebex.Net.Smtp smtp;
        private ServerConstruct serverConstruct;

        public SmtpClient(ServerConstruct serverConstruct)
        {
            this.smtp = new Rebex.Net.Smtp();
            this.serverConstruct = serverConstruct;
        }

        public void Connect()
        {
            // Becomes true only after smtp.Connect succeeds, so the general error path disconnects
            // only a session that actually opened.
            bool isConnected = false;

            try
            {
                // A security string that does not convert falls back to Unsecure. Unsecure leaves
                // the certificate verifier and the client-certificate handler unset.
                SmtpSecurity securityProtocol = serverConstruct.Security.StringToEnum(SmtpSecurity.Unsecure);

                // build TLS parameters object in case we will use it
                // allow TLS 1.2 and 1.3 with secure cipher suites only
                TlsParameters tlsParameters = new TlsParameters();
                tlsParameters.Version = TlsVersion.TLS12 | TlsVersion.TLS13;
                tlsParameters.AllowedSuites = TlsCipherSuite.Secure;

                if (securityProtocol != SmtpSecurity.Unsecure)
                {
                    // When IgnoreServerCertificate is true, Verifier accepts any server
                    // certificate. Otherwise it validates the chain against the host name and
                    // rejects expired, revoked or untrusted certificates.
                    tlsParameters.CertificateVerifier = new Verifier(serverConstruct.IgnoreServerCertificate);
                    // When a certificate path is set, a client certificate is offered from that
                    // file with its passphrase. Without a path, the client answers a certificate
                    // request with no certificate.
                    if (!string.IsNullOrEmpty(serverConstruct.CertificatePath))
                        tlsParameters.CertificateRequestHandler = new CustomRequestHandler(serverConstruct.CertificatePath, serverConstruct.CertificatePassphrase);
                    else
                        tlsParameters.CertificateRequestHandler = CertificateRequestHandler.NoCertificate;
                }

                ProxyConstruct proxyConstruct = serverConstruct.Proxy;
                // The proxy type is parsed from its text with Socks4 as the fallback, so the proxy
                // is skipped only for a value that converts to None.
                ProxyType proxyType = proxyConstruct.Type.ToString().StringToEnum(ProxyType.Socks4);
                if (proxyType != ProxyType.None)
                {
                    if (!string.IsNullOrEmpty(proxyConstruct.Server))
                    {
                        // Basic authentication is used only when both the user name and the
                        // password are present. If either one is missing, the proxy is set up
                        // unauthenticated.
                        if (!string.IsNullOrEmpty(proxyConstruct.Username) && !string.IsNullOrEmpty(proxyConstruct.Password))
                            smtp.Proxy = new Proxy(proxyType, ProxyAuthentication.Basic, proxyConstruct.Server, proxyConstruct.Port, new System.Net.NetworkCredential(proxyConstruct.Username, proxyConstruct.Password));
                        else
                            smtp.Proxy = new Proxy(proxyType, proxyConstruct.Server, proxyConstruct.Port);
                    }
                }

                if (serverConstruct.DisableChunkingandPipelining)
                {
                    // Clears only the pipelining and chunking bits and keeps every other enabled
                    // extension.
                    smtp.EnabledExtensions = smtp.EnabledExtensions & ~(SmtpExtensions.Pipelining | SmtpExtensions.Chunking);
                }

                smtp.Connect(serverConstruct.Server, serverConstruct.Port, tlsParameters, securityProtocol);
                isConnected = true;

                // Login is skipped unless both the user name and the password are set, which
                // leaves the session unauthenticated. The authentication type falls back to Auto.
                if (!string.IsNullOrEmpty(serverConstruct.UserName) && !string.IsNullOrEmpty(serverConstruct.Password))
                {
                    SmtpAuthentication authenticationType = serverConstruct.AuthenticationType.StringToEnum(SmtpAuthentication.Auto);
                    smtp.Login(serverConstruct.UserName, serverConstruct.Password, authenticationType);
                }
            }
            catch (Exception exSmtp)
            {
                // A closed-connection error calls Disconnect even when isConnected is false, so
                // the session is released before the exception is rethrown.
                if (exSmtp is Rebex.Net.SmtpException && ((Rebex.Net.SmtpException)exSmtp).Status == SmtpExceptionStatus.ConnectionClosed)
                {
                    // the connection was closed, release the session
                    smtp.Disconnect();
                    throw exSmtp;
                }
                else
                {
                    // Any other error, such as a failed login after a successful connect,
                    // disconnects only if the connection had opened.
                    if (isConnected) smtp.Disconnect();
                    throw exSmtp;
                }
            }

        }

        public void SendEmail(MessageConstruct msgConstruct)
        {
            MailMessage message = new MailMessage();
            // A value without @ becomes a MailAddress whose display name and address are the same
            // text. Values that contain @, and empty or null values, are assigned as they are. To,
            // ReplyTo, CC and Bcc follow the same rule.
            if (!string.IsNullOrEmpty(msgConstruct.From) && !msgConstruct.From.Contains("@"))
                message.From = new MailAddress(msgConstruct.From, msgConstruct.From);
            else message.From = msgConstruct.From;

            if (!string.IsNullOrEmpty(msgConstruct.To) && !msgConstruct.To.Contains("@"))
                message.To = new MailAddress(msgConstruct.To, msgConstruct.To);
            else message.To = msgConstruct.To;

            if (!string.IsNullOrEmpty(msgConstruct.ReplyTo) && !msgConstruct.ReplyTo.Contains("@"))
                message.ReplyTo = new MailAddress(msgConstruct.ReplyTo, msgConstruct.ReplyTo);
            else message.ReplyTo = msgConstruct.ReplyTo;

            if (!string.IsNullOrEmpty(msgConstruct.CC) && !msgConstruct.CC.Contains("@"))
                message.CC = new MailAddress(msgConstruct.CC, msgConstruct.CC);
            else message.CC = msgConstruct.CC;

            if (!string.IsNullOrEmpty(msgConstruct.BCC) && !msgConstruct.BCC.Contains("@"))
                message.Bcc = new MailAddress(msgConstruct.BCC, msgConstruct.BCC);
            else message.Bcc = msgConstruct.BCC;

            message.Subject = msgConstruct.Subject;
            message.Headers.Add("X-Mailer", msgConstruct.XMailer);

            // The file contents replace Body on the construct itself, so the caller's object holds
            // the text after the call.
            if (msgConstruct.IsBodyFile)
            {
                msgConstruct.Body = Utilities.GetFileContents(msgConstruct.Body);
            }
            if (msgConstruct.IsHTML)
                message.BodyHtml = msgConstruct.Body;
            else
                message.BodyText = msgConstruct.Body;


            // AttachmentPath is a semicolon-separated list. Each entry is split into a directory
            // and a file-name pattern, so a pattern such as *.pdf attaches every match, and a
            // pattern with no match adds nothing.
            if (!string.IsNullOrEmpty(msgConstruct.AttachmentPath))
            {
                foreach (string path in msgConstruct.AttachmentPath.Split(';'))
                {
                    string dir = Path.GetDirectoryName(path);
                    string pattern = Path.GetFileName(path);
                    foreach (string file in Directory.GetFiles(dir, pattern))
                        message.Attachments.Add(new Rebex.Mail.Attachment(file));
                }
            }

            if (msgConstruct.IsReadReceiptRequested)
            {
                message.Headers.Add("Disposition-Notification-To", msgConstruct.From);
            }

            if (msgConstruct.IsDeliveryReceiptRequested)
            {
                // Requests notice on delay, success and failure, and asks for only the headers to
                // be returned. The else branch resets this to None, because the setting lives on
                // smtp and would otherwise carry into the next send.
                smtp.DeliveryStatusNotificationConditions = Rebex.Net.DeliveryStatusNotificationConditions.Delay | Rebex.Net.DeliveryStatusNotificationConditions.Success | Rebex.Net.DeliveryStatusNotificationConditions.Failure;
                smtp.DeliveryStatusNotificationOriginalMessageMethod = Rebex.Net.DeliveryStatusNotificationOriginalMessageMethod.HeadersOnly;
            }
            else smtp.DeliveryStatusNotificationConditions = Rebex.Net.DeliveryStatusNotificationConditions.None;

            message.Priority = msgConstruct.Importance.StringToEnum(MailPriority.Normal);

            // The value Confidential, in any letter case, is sent as Company-Confidential. Any
            // other non-empty value is copied into the header unchanged.
            if (!string.IsNullOrEmpty(msgConstruct.Sensitivity))
                if (msgConstruct.Sensitivity.Equals("Confidential", StringComparison.OrdinalIgnoreCase))
                    message.Headers.Add("Sensitivity", "Company-Confidential");
                else message.Headers.Add("Sensitivity", msgConstruct.Sensitivity);

            if (!string.IsNullOrEmpty(msgConstruct.CustomHeaders))
            {
                // Names and values alternate between the semicolons, and i moves on by two each
                // pass. For example, "A;1;B" adds header A with value 1, then header B with an
                // empty value, because no value follows B.
                string[] headers = msgConstruct.CustomHeaders.Split(';');
                int i = 0;
                while (i < headers.Length)
                {
                    string header = headers[i];
                    string value = string.Empty;
                    i++;
                    if (i != headers.Length) value = headers[i];
                    message.Headers.Add(header, value);
                    i++;
                }
            }
            smtp.Send(message);
        }

        public void Disconnect()
        {
            // Checks only that smtp is not null, so Disconnect is called on the Rebex session
            // whether or not Connect succeeded.
            if (smtp != null) smtp.Disconnect();
        }
    }
}

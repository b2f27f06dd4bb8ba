/*
 * Turns a step's settings into server constructs and connected mail clients, and runs a step's job
 * on the connection that the step's ConnectionType selects. Setting reads each setting by name
 * through reflection, so one set of builders (GetProxy, GetServer, GetExchangeServer, GetFilter)
 * serves binders of either action. Open picks and connects the client for the step's protocol, and
 * Run calls Close on connections opened for the step itself; a named session's connection is used
 * without being closed. Run wraps all of this in Guard, which turns any failure that is not an
 * AutoMateException into an ActivityException through Fail.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using AutoMate.Plugins.Email.Actions;
using AutoMate.Plugins.Email.Constructs;
using AutoMate.Plugins.Email.Core;
using AutoMate.Plugins.Email.Exchange;
using AutoMate.Plugins.Email.Filters;
using AutoMate.Plugins.Email.Imap;
using AutoMate.Plugins.Email.Pop3;
using AutoMate.Plugins.Email.Smtp;
using AutoMate.Resources.Plugins.Email;
using AutoMate.Utilities.v10;
using Microsoft.Exchange.WebServices.Data;

namespace AutoMate.Plugins.Email.Activities
{
    /// <summary>
    /// Builds the constructs and clients that a step's settings describe, and runs a step on the
    /// connection it names: Host opens one for the step, Session uses the named session's, System
    /// uses the host's default mail server.
    /// </summary>
    public static class Connection
    {
        /// <summary>
        /// The binders of both actions name their server settings alike; a setting that a binder
        /// does not have reads as its type's default. A required (R) setting throws as it would
        /// when read directly.
        /// </summary>
        private static T Setting<T>(GenericBinder binder, string name)
        {
            // GetProperty looks up a public instance property by exact name; when none exists the
            // method returns default(T), such as null for strings or false for bools.
            PropertyInfo property = binder.GetType().GetProperty(name);
            try
            {
                return property == null ? default(T) : (T)property.GetValue(binder);
            }
            catch (TargetInvocationException e)
            {
                // A getter that throws arrives wrapped in TargetInvocationException; rethrowing
                // the inner exception keeps its type and stack, so Guard and Fail see the real
                // error, such as a required setting's own exception.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                // Never reached, but the compiler needs it because it cannot tell that Throw does
                // not return.
                throw;
            }
        }

        public static ProxyConstruct GetProxy(GenericBinder binder)
        {
            int port;
            // TryParse leaves port at 0 when the setting is missing or not a number, so "" or
            // "abc" gives Port 0 rather than an error.
            int.TryParse(Setting<string>(binder, "ProxyPort"), out port);
            return new ProxyConstruct
            {
                Type = Setting<object>(binder, "ProxyType").ToString().StringToEnum(ProxyType.Default),
                Server = Setting<string>(binder, "ProxyServer"),
                Username = Setting<string>(binder, "ProxyUsername"),
                Password = Setting<string>(binder, "ProxyPassword"),
                Port = port
            };
        }

        public static ServerConstruct GetServer(GenericBinder binder)
        {
            return new ServerConstruct
            {
                Server = Setting<string>(binder, "Server"),
                Port = int.Parse(Setting<string>(binder, "Port")),
                Security = Setting<object>(binder, "Security").ToString(),
                CertificatePath = Setting<string>(binder, "Certificate"),
                CertificatePassphrase = Setting<string>(binder, "Passphrase"),
                IgnoreServerCertificate = Setting<bool>(binder, "IgnoreCertificate"),
                DisableChunkingandPipelining = Setting<bool>(binder, "DisableChunking"),
                UserName = Setting<string>(binder, "Username"),
                Password = Setting<string>(binder, "Password"),
                DomainName = Setting<string>(binder, "DomainName"),
                AuthenticationType = Setting<string>(binder, "AuthType"),
                CurrentFolder = Setting<string>(binder, "CurrentFolder"),
                Timeout = Setting<string>(binder, "Timeout"),
                Proxy = GetProxy(binder)
            };
        }

        /// <summary>
        /// Without autodiscover, the EWS address is built from the server and scheme; WebDAV
        /// reaches the mailbox under /exchange/ on the server.
        /// </summary>
        public static ExchangeServerConstruct GetExchangeServer(GenericBinder binder)
        {
            string scheme = Setting<object>(binder, "HttpProtocol").ToString().ToLowerInvariant();
            string server = Setting<string>(binder, "Server");
            // EmailAddress is tried first and From is the fallback, so a binder with only a From
            // setting still names the mailbox.
            string address = Setting<string>(binder, "EmailAddress") ?? Setting<string>(binder, "From");
            bool autoDiscover = Setting<bool>(binder, "AutoDiscover");
            return new ExchangeServerConstruct
            {
                EmailAddress = address,
                UseAutoDiscovery = autoDiscover,
                ExternalEWSUrl = autoDiscover ? null : string.Format("{0}://{1}/EWS/Exchange.asmx", scheme, server),
                MailBoxURL = string.Format("{0}://{1}/exchange/{2}", scheme, server, address),
                Impersonate = Setting<bool>(binder, "Impersonate"),
                UserName = Setting<string>(binder, "Username"),
                Password = Setting<string>(binder, "Password"),
                DomainName = Setting<string>(binder, "DomainName"),
                AuthenticationType = Setting<bool>(binder, "EWSUseDefault") ? "default" : Setting<object>(binder, "WebDavAuthentication").ToString(),
                CurrentFolder = Setting<string>(binder, "CurrentFolder") ?? "Inbox",
                IgnoreServerCertificate = Setting<bool>(binder, "IgnoreCertificate"),
                Timeout = Setting<string>(binder, "Timeout"),
                EmailProtocol = Setting<object>(binder, "ProtocolType").ToString(),
                Proxy = GetProxy(binder)
            };
        }

        public static MessageFilter GetFilter(IFilterBinder binder)
        {
            MessageFilter filter = new MessageFilter
            {
                From = binder.From,
                To = binder.To,
                CC = binder.Cc,
                Subject = binder.Subject,
                Body = binder.Body,
                HasAttachment = YesNo(binder.HasAttachments),
                HasBeenRead = YesNo(binder.HasRead),
                UseNewerThanDate = binder.HasIfNewerThan,
                UseOlderThanDate = binder.HasIfOlderThan
            };
            // DateTime.Parse uses the current culture and throws FormatException on unreadable
            // text, which Guard reports as a general failure.
            if (filter.UseNewerThanDate) filter.NewerThanDate = DateTime.Parse(binder.IfNewerThan.DateTimeExpression);
            if (filter.UseOlderThanDate) filter.OlderThanDate = DateTime.Parse(binder.IfOlderThan.DateTimeExpression);
            // Concatenating the text fields treats null as empty, so the filter stays off only
            // when every text field is null or empty, both flags are None and neither date is
            // used.
            filter.UseFilter = filter.UseNewerThanDate || filter.UseOlderThanDate || filter.HasAttachment != string.Empty || filter.HasBeenRead != string.Empty
                || !string.IsNullOrEmpty(filter.From + filter.To + filter.CC + filter.Subject + filter.Body);
            return filter;
        }

        private static string YesNo(BoolFilter value)
        {
            // None maps to the empty string that GetFilter tests for; any other member becomes its
            // name in lower case.
            return value == BoolFilter.None ? string.Empty : value.ToString().ToLowerInvariant();
        }

        public static AttachmentOptionsConstruct GetAttachmentOptions(bool save, SaveMode mode, string destination)
        {
            // A null destination is stored as an empty string.
            return new AttachmentOptionsConstruct { SaveAttachment = save, Mode = mode, Destination = destination ?? string.Empty };
        }

        /// <summary>
        /// Connects the client of the step's protocol; the construct is what a session keeps.
        /// </summary>
        public static EmailServerConstruct Open(GenericBinder binder)
        {
            string protocol = Setting<object>(binder, "ProtocolType").ToString();
            bool exchange = protocol == "Webdav" || protocol == "EWS";
            // These reads of R-prefixed settings are kept only for their side effect: a required
            // setting that is not set throws here, before any client is created.
            if (exchange) Setting<string>(binder, "REmailAddress");
            // The server is required unless the protocol is Webdav or EWS and autodiscover is on.
            if (!exchange || !Setting<bool>(binder, "AutoDiscover")) Setting<string>(binder, "RServer");
            EmailServerConstruct construct = new EmailServerConstruct { From = Setting<string>(binder, "EmailAddress") };
            switch (protocol)
            {
                case "Smtp":
                    construct.SmtpServer = new SmtpClient(GetServer(binder));
                    construct.SmtpServer.Connect();
                    break;
                case "Pop3":
                    construct.ImapPop3Server = new Pop3Client(GetServer(binder));
                    construct.ImapPop3Server.Connect();
                    break;
                case "Imap":
                    construct.ImapPop3Server = new ImapClient(GetServer(binder));
                    construct.ImapPop3Server.Connect();
                    break;
                case "Webdav":
                    construct.ExchangeServer = new WebdavClient(GetExchangeServer(binder));
                    construct.ExchangeServer.Connect();
                    break;
                // EWS and any protocol name not listed above get the EWS client.
                default:
                    construct.ExchangeServer = new ExchangeClient(GetExchangeServer(binder));
                    construct.ExchangeServer.Connect();
                    break;
            }
            // The flag is set only after Connect returns; if Connect throws, the construct is
            // never returned.
            construct.IsConnected = true;
            return construct;
        }

        public static void Close(EmailServerConstruct construct)
        {
            // Only the SMTP and IMAP/POP3 clients are disconnected here; an Exchange client is
            // left as is and only the flag is cleared.
            if (construct.SmtpServer != null) construct.SmtpServer.Disconnect();
            if (construct.ImapPop3Server != null) construct.ImapPop3Server.Disconnect();
            construct.IsConnected = false;
        }

        /// <summary>
        /// Runs the job on the step's connection. A connection opened for the step is closed
        /// after it; failures other than the host's own surface as the declared error codes.
        /// </summary>
        public static void Run(ExecuteArgs args, Action<EmailServerConstruct> job)
        {
            GenericBinder binder = args.Binder;
            Guard(binder, () =>
            {
                ConnectionType type = Setting<ConnectionType>(binder, "ConnectionType");
                if (type == ConnectionType.Session)
                {
                    // The session owns this connection, so it is not closed after the job.
                    job(Session(args.Context, binder.SessionName));
                    return;
                }
                // Host opens a connection from the step's settings; any other type uses the host's
                // default mail server.
                EmailServerConstruct construct = type == ConnectionType.Host ? Open(binder) : OpenDefault(args.Context);
                // The finally calls Close whether the job succeeds or throws.
                try { job(construct); }
                finally { Close(construct); }
            });
        }

        /// <summary>
        /// Runs the action; failures other than the host's own surface as the declared error
        /// codes of the binder's action.
        /// </summary>
        public static void Guard(GenericBinder binder, Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                // The host's own exceptions pass through unchanged.
                if (e is AutoMateException) throw;
                // Binders in a namespace ending in Exchange get ExchangeFailed as the fallback;
                // Fail still prefers a specific code when one matches.
                throw Fail(e, binder.GetType().Namespace.EndsWith("Exchange") ? EmailErrors.ExchangeFailed : EmailErrors.EmailFailed);
            }
        }

        /// <summary>Either action's session: an e-mail session or an Exchange session.</summary>
        public static EmailServerConstruct Session(IContext context, string name)
        {
            // An Exchange session is wrapped in a new construct that shares its client and
            // connected flag; any other session object is cast directly, and an object of another
            // type throws InvalidCastException, which Guard reports as a general failure.
            object session = context.GetSession(name);
            ExchangeConstruct exchange = session as ExchangeConstruct;
            if (exchange != null) return new EmailServerConstruct { ExchangeServer = exchange.ExchangeServer, IsConnected = exchange.IsConnected };
            return (EmailServerConstruct)session;
        }

        private static EmailServerConstruct OpenDefault(IContext context)
        {
            // An empty or whitespace default mail server fails with its own declared code before
            // any connection is tried.
            if (string.IsNullOrWhiteSpace(context.DefaultMailServer))
                throw new ActivityException(EmailErrors.DefaultMailServerNotFound, R.ErrorDefaultMailServerNotFound);
            // "host:587" gives host and port 587, and "host" alone gives port 25; parts after the
            // second colon are ignored, and a non-numeric port throws in int.Parse.
            string[] hostPort = context.DefaultMailServer.Split(':');
            ServerConstruct server = new ServerConstruct
            {
                Server = hostPort[0],
                Port = hostPort.Length > 1 ? int.Parse(hostPort[1]) : 25,
                Security = Actions.Security.None.ToString(),
                Proxy = new ProxyConstruct { Type = ProxyType.None }
            };
            // The default server is reached only over SMTP, without security or credentials.
            EmailServerConstruct construct = new EmailServerConstruct { SmtpServer = new SmtpClient(server) };
            construct.SmtpServer.Connect();
            construct.IsConnected = true;
            return construct;
        }

        /// <summary>
        /// The declared error that an exception, or one it wraps, stands for; anything else is the
        /// action's general failure with the exception's message.
        /// </summary>
        public static ActivityException Fail(Exception error, EmailErrors general)
        {
            // Walks the chain from the outermost exception inward, and the first match returns.
            // For example, an HttpRequestException without a NotFound status that wraps a
            // SocketException with HostNotFound yields HostNotFound at the inner level.
            for (Exception e = error; e != null; e = e.InnerException)
            {
                SocketException socket = e as SocketException;
                // TryAgain and NoData are name-lookup failures too, so they report as host not
                // found.
                if (socket != null && (socket.SocketErrorCode == SocketError.HostNotFound || socket.SocketErrorCode == SocketError.TryAgain || socket.SocketErrorCode == SocketError.NoData))
                    return new ActivityException(EmailErrors.HostNotFound, R.ErrorHostNotFound);
                if (socket != null && socket.SocketErrorCode == SocketError.ConnectionRefused)
                    return new ActivityException(EmailErrors.ConnectionRefused, R.ErrorConnectionRefused);
                // The System authentication exception comes from the TLS handshake and maps to the
                // certificate error, while MailKit's own authentication exception means the login
                // was rejected.
                if (e is System.Security.Authentication.AuthenticationException)
                    return new ActivityException(EmailErrors.InvalidCertificate, R.ErrorInvalidCertificate);
                if (e is MailKit.Security.AuthenticationException)
                    return new ActivityException(EmailErrors.CouldNotLogOnUser, R.ErrorCouldNotLogOnUser);
                if (e is FileNotFoundException)
                    return new ActivityException(EmailErrors.FileNotExist, R.ErrorFileNotExist);
                if (e is DirectoryNotFoundException)
                    return new ActivityException(EmailErrors.FilesNotFound, R.ErrorFilesNotFound);
                if (e is TimeoutException)
                    return new ActivityException(EmailErrors.TimeOut, R.ErrorTimeOut);
                if (e is UriFormatException)
                    return new ActivityException(EmailErrors.InvalidURI, R.ErrorInvalidURI);
                if (e is UnauthorizedAccessException)
                    return new ActivityException(EmailErrors.UnauthorizedAccess, R.ErrorUnauthorizedAccess);
                ServiceResponseException response = e as ServiceResponseException;
                HttpRequestException http = e as HttpRequestException;
                if ((response != null && response.ErrorCode == ServiceError.ErrorItemNotFound) || (http != null && http.StatusCode == HttpStatusCode.NotFound))
                    return new ActivityException(EmailErrors.ExchangeObjectNotFound, R.ErrorExchangeObjectNotFound);
            }
            // When nothing in the chain matches, the outermost exception's message follows the
            // general error text, separated by a space.
            return new ActivityException(general, (general == EmailErrors.EmailFailed ? R.ErrorEmailFailed : R.ErrorExchangeFailed) + " " + error.Message);
        }
    }
}

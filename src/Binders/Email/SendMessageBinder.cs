
/*
 * Converts an email-sending action's stored parameter set to and from change-notifying properties
 * that can be bound, in both directions. Load decides how the action connects: through its own
 * host settings, a named session, or the system settings. It then reads protocol-specific settings
 * for SMTP, WebDAV or the remaining protocol branch, followed by the message fields. Save runs the
 * same decisions in reverse and leaves out most values that equal the defaults Load falls back to,
 * so an action that is loaded and then saved keeps a compact parameter set. The R-prefixed getters
 * give callers a checked read of values that must be present.
 */
namespace AutoMate.Plugins.Email.Binders.Email {
    using System;

    using AutoMate.Plugins.Email.Actions;
    using AutoMate.Plugins.Email.Constructs;

    using AutoMate.Utilities.v10;

    /// <summary>
    /// Both Load and Save call the GenericBinder base first and then handle this action's own keys.
    /// Save writes connection keys only for a Host connection, and writes message keys for every
    /// connection type.
    /// </summary>
    public class SendMessageBinder : GenericBinder {
        /// <summary>
        /// The P-prefixed constants are the parameter key names. Load and Save both use them, so
        /// renaming a value here changes the stored key in both directions together.
        /// </summary>
        public const string PFrom = "FROM";

        public const string PTo = "TO";

        public const string PSubject = "SUBJECT";

        public const string PBody = "BODY";

        public const string PIsHTML = "HTML";

        public const string PBodyFile = "BODYFILE";

        public const string PCustom = "CUSTOM";

        public const string PProtocolType = "PROTOCOLTYPE";

        public const string PUseHttp = "USEHTTP";

        public const string PServer = "SERVER";

        public const string PPort = "PORT";

        public const string PSecurity = "SECURITY";

        public const string PCertificate = "CERTIFICATE";

        /// <summary>
        /// The passphrase is written through context.Encrypt in Save and read back through
        /// context.Decrypt in Load.
        /// </summary>
        public const string PPassphrase = "CERTIFICATEPASSPHRASE";

        public const string PIgnoreServerCert = "IGNOREINVALIDCERTIFICATE";

        public const string PDisableChunking = "DISABLECHUNKING";

        public const string PMailBoxURL = "MAILBOXURL";

        /// <summary>
        /// Load reads this key in two ways: its presence alone makes the connection Host, and in
        /// the last protocol branch it is read as the AutoDiscover flag.
        /// </summary>
        public const string PAutoDiscover = "AUTODISCOVERURL";

        public const string PAllowRedirection = "ALLOWREDIRECTION";

        public const string PVersion = "VERSION";

        public const string PImpersonate = "IMPERSONATE";

        /// <summary>
        /// One key with three meanings: free text in the SMTP branch, a WebDavAuthentication value
        /// in the WebDAV branch, and a "default" marker in the remaining branch.
        /// </summary>
        public const string PAuthType = "AUTHTYPE";

        public const string PUsername = "USERNAME";

        public const string PPassword = "PASSWORD";

        public const string PDomainName = "DOMAINNAME";

        public const string PUseNtlm = "USENTLM";

        public const string PUseForm = "USEFORM";

        public const string PAttach = "ATTACH";

        public const string PCc = "CC";

        public const string PReplyTo = "REPLYTO";

        public const string PBcc = "BCC";

        public const string PXMailer = "XMAILER";

        public const string PPriority = "PRIORITY";

        public const string PSensitivity = "SENSITIVITY";

        public const string PRequestDelivery = "REQUESTDELIVERYREPORT";

        public const string PReadReceipt = "READRECEIPT";

        public const string PCustomHeaders = "CUSTOMHEADERS";

        public const string PProxyType = "PROXYTYPE";

        public const string PProxyPort = "PROXYPORT";

        public const string PProxyServer = "PROXYSERVER";

        public const string PProxyUsername = "PROXYUSERNAME";

        public const string PProxyPassword = "PROXYPASSWORD";

        /// <summary>
        /// The D-prefixed defaults are strings. Load uses them as fallbacks, and Save compares
        /// against them to decide whether to omit a value; for example, Port "25" is not written,
        /// and Load's GetString(PPort, "25") restores it.
        /// </summary>
        public const string DProxyPort = "1028";

        public const string DSmtpPort = "25";

        public const string DSmtpImplicitPort = "465";

        /// <summary>
        /// Save compares the mailer name with this value ignoring case, so "automate" in any casing
        /// is left out of the saved parameters.
        /// </summary>
        public const string DXMailer = "AutoMate";

        public const string DExchangeTimeout = "100";

        public const string DTimeout = "60";

        public const string DExchangeVersion = "Exchange2013";

        /// <summary>
        /// Also the initial value of _AuthType. Save compares with it ignoring case, so "auto" is
        /// not written either.
        /// </summary>
        public const string DAuthType = "Auto";

        #region Properties

        /// <summary>
        /// Each setter below stores the value and then raises RaisePropertyChanged with the
        /// property name. There is no equality check, so assigning the same value again still
        /// raises a notification.
        /// </summary>
        private string _From;

        public string From {
            get {
                return _From;
            }
            set {
                _From = value;
                RaisePropertyChanged("From");
            }
        }

        private string _To;

        public string To {
            get {
                return _To;
            }
            set {
                _To = value;
                RaisePropertyChanged("To");
            }
        }

        private string _Subject;

        public string Subject {
            get {
                return _Subject;
            }
            set {
                _Subject = value;
                RaisePropertyChanged("Subject");
            }
        }

        private string _Body;

        public string Body {
            get {
                return _Body;
            }
            set {
                _Body = value;
                RaisePropertyChanged("Body");
            }
        }

        private bool _IsHTML;

        public bool IsHTML {
            get {
                return _IsHTML;
            }
            set {
                _IsHTML = value;
                RaisePropertyChanged("IsHTML");
            }
        }

        private bool _UseBodyFile;

        public bool UseBodyFile {
            get {
                return _UseBodyFile;
            }
            set {
                _UseBodyFile = value;
                RaisePropertyChanged("UseBodyFile");
            }
        }

        private string _BodyFile;

        public string BodyFile {
            get {
                return _BodyFile;
            }
            set {
                _BodyFile = value;
                RaisePropertyChanged("BodyFile");
            }
        }

        /// <summary>
        /// Chosen in Load from which keys are present. Save acts on it: Host writes connection
        /// settings, Session writes only the session name, and System writes neither.
        /// </summary>
        private ConnectionType _ConnectionType;

        public ConnectionType ConnectionType {
            get {
                return _ConnectionType;
            }
            set {
                _ConnectionType = value;
                RaisePropertyChanged("ConnectionType");
            }
        }

        private SendEmailProtocol _ProtocolType;

        public SendEmailProtocol ProtocolType {
            get {
                return _ProtocolType;
            }
            set {
                _ProtocolType = value;
                RaisePropertyChanged("ProtocolType");
            }
        }

        private HttpProtocol _HttpProtocol;

        public HttpProtocol HttpProtocol {
            get {
                return _HttpProtocol;
            }
            set {
                _HttpProtocol = value;
                RaisePropertyChanged("HttpProtocol");
            }
        }

        private bool _UseHTTP;

        public bool UseHTTP {
            get {
                return _UseHTTP;
            }
            set {
                _UseHTTP = value;
                RaisePropertyChanged("UseHTTP");
            }
        }

        private string _Server;

        public string Server {
            get {
                return _Server;
            }
            set {
                _Server = value;
                RaisePropertyChanged("Server");
            }
        }

        /// <summary>
        /// Kept as text rather than a number. Save calls Port.Equals on it, so Port must not be
        /// null when a Host SMTP action is saved.
        /// </summary>
        private string _Port;

        public string Port {
            get {
                return _Port;
            }
            set {
                _Port = value;
                RaisePropertyChanged("Port");
            }
        }

        private Security _Security;

        public Security Security {
            get {
                return _Security;
            }
            set {
                _Security = value;
                RaisePropertyChanged("Security");
            }
        }

        /// <summary>
        /// Set in Load from whether a USERNAME key exists. In Save it gates writing the SMTP auth
        /// type, username and password.
        /// </summary>
        private bool _SmtpUseAuth;

        public bool SmtpUseAuth {
            get {
                return _SmtpUseAuth;
            }
            set {
                _SmtpUseAuth = value;
                RaisePropertyChanged("SmtpUseAuth");
            }
        }

        private bool _DisableChunking;

        public bool DisableChunking {
            get {
                return _DisableChunking;
            }
            set {
                _DisableChunking = value;
                RaisePropertyChanged("DisableChunking");
            }
        }

        private string _Certificate;

        public string Certificate {
            get {
                return _Certificate;
            }
            set {
                _Certificate = value;
                RaisePropertyChanged("Certificate");
            }
        }

        private string _Passphrase;

        public string Passphrase {
            get {
                return _Passphrase;
            }
            set {
                _Passphrase = value;
                RaisePropertyChanged("Passphrase");
            }
        }

        /// <summary>
        /// The SMTP branch and the remaining branch both read and write this flag, and they share
        /// the same key.
        /// </summary>
        private bool _IgnoreCertificate;

        public bool IgnoreCertificate {
            get {
                return _IgnoreCertificate;
            }
            set {
                _IgnoreCertificate = value;
                RaisePropertyChanged("IgnoreCertificate");
            }
        }

        private bool _WebDavUseAuth;

        public bool WebDavUseAuth {
            get {
                return _WebDavUseAuth;
            }
            set {
                _WebDavUseAuth = value;
                RaisePropertyChanged("WebDavUseAuth");
            }
        }

        private WebDavAuthentication _WebDavAuthentication;

        public WebDavAuthentication WebDavAuthentication {
            get {
                return _WebDavAuthentication;
            }
            set {
                _WebDavAuthentication = value;
                RaisePropertyChanged("WebDavAuthentication");
            }
        }

        private string _MailBoxURL;

        public string MailBoxURL {
            get {
                return _MailBoxURL;
            }
            set {
                _MailBoxURL = value;
                RaisePropertyChanged("MailBoxURL");
            }
        }

        /// <summary>
        /// Records whether a MAILBOXURL key was present. It both forces a Host connection and, in
        /// the WebDAV branch, lets the URL replace the scheme and server.
        /// </summary>
        private bool _HasMailBoxURL;

        public bool HasMailBoxURL {
            get {
                return _HasMailBoxURL;
            }
            set {
                _HasMailBoxURL = value;
                RaisePropertyChanged("HasMailBoxURL");
            }
        }

        /// <summary>
        /// Starts at "Auto", so a binder that was never loaded already matches the value Save
        /// leaves out.
        /// </summary>
        private string _AuthType = DAuthType;

        public string AuthType {
            get {
                return _AuthType;
            }
            set {
                _AuthType = value;
                RaisePropertyChanged("AuthType");
            }
        }

        private string _Username;

        public string Username {
            get {
                return _Username;
            }
            set {
                _Username = value;
                RaisePropertyChanged("Username");
            }
        }

        private string _Password;

        public string Password {
            get {
                return _Password;
            }
            set {
                _Password = value;
                RaisePropertyChanged("Password");
            }
        }

        private string _DomainName;

        public string DomainName {
            get {
                return _DomainName;
            }
            set {
                _DomainName = value;
                RaisePropertyChanged("DomainName");
            }
        }

        private bool _UseNTLM;

        public bool UseNTLM {
            get {
                return _UseNTLM;
            }
            set {
                _UseNTLM = value;
                RaisePropertyChanged("UseNTLM");
            }
        }

        private bool _UseForm;

        public bool UseForm {
            get {
                return _UseForm;
            }
            set {
                _UseForm = value;
                RaisePropertyChanged("UseForm");
            }
        }


        private bool _AutoDiscover;

        public bool AutoDiscover {
            get {
                return _AutoDiscover;
            }
            set {
                _AutoDiscover = value;
                RaisePropertyChanged("AutoDiscover");
            }
        }

        /// <summary>
        /// True when AUTHTYPE reads "default" in the remaining protocol branch. In that case Save
        /// writes an auth-type marker instead of the username and password.
        /// </summary>
        private bool _EWSUseDefault;

        public bool EWSUseDefault {
            get {
                return _EWSUseDefault;
            }
            set {
                _EWSUseDefault = value;
                RaisePropertyChanged("EWSUseDefault");
            }
        }


        private bool _Impersonate;

        public bool Impersonate {
            get {
                return _Impersonate;
            }
            set {
                _Impersonate = value;
                RaisePropertyChanged("Impersonate");
            }
        }

        /// <summary>
        /// Save writes this only when it is not whitespace, so a blank value counts as no
        /// attachment.
        /// </summary>
        private string _Attach;

        public string Attach {
            get {
                return _Attach;
            }
            set {
                _Attach = value;
                RaisePropertyChanged("Attach");
            }
        }

        private string _Cc;
        public string Cc {
            get {
                return _Cc;
            }
            set {
                _Cc = value;
                RaisePropertyChanged("Cc");
            }
        }

        private string _ReplyTo;

        public string ReplyTo {
            get {
                return _ReplyTo;
            }
            set {
                _ReplyTo = value;
                RaisePropertyChanged("ReplyTo");
            }
        }

        private string _Bcc;

        public string Bcc {
            get {
                return _Bcc;
            }
            set {
                _Bcc = value;
                RaisePropertyChanged("Bcc");
            }
        }

        private string _XMailer;

        public string XMailer {
            get {
                return _XMailer;
            }
            set {
                _XMailer = value;
                RaisePropertyChanged("XMailer");
            }
        }

        private EmailPriority _Priority;

        public EmailPriority Priority {
            get {
                return _Priority;
            }
            set {
                _Priority = value;
                RaisePropertyChanged("Priority");
            }
        }

        private EmailSensitivity _Sensitivity;

        public EmailSensitivity Sensitivity {
            get {
                return _Sensitivity;
            }
            set {
                _Sensitivity = value;
                RaisePropertyChanged("Sensitivity");
            }
        }

        private bool _RequestDelivery;

        public bool RequestDelivery {
            get {
                return _RequestDelivery;
            }
            set {
                _RequestDelivery = value;
                RaisePropertyChanged("RequestDelivery");
            }
        }

        private bool _ReadReceipt;

        public bool ReadReceipt {
            get {
                return _ReadReceipt;
            }
            set {
                _ReadReceipt = value;
                RaisePropertyChanged("ReadReceipt");
            }
        }

        private string _CustomHeaders;

        public string CustomHeaders {
            get {
                return _CustomHeaders;
            }
            set {
                _CustomHeaders = value;
                RaisePropertyChanged("CustomHeaders");
            }
        }

        /// <summary>
        /// Load defaults this to ProxyType.Default, and Save writes proxy keys only when it differs
        /// from that default.
        /// </summary>
        private ProxyType _ProxyType;
        public ProxyType ProxyType {
            get {
                return _ProxyType;
            }
            set {
                _ProxyType = value;
                RaisePropertyChanged("ProxyType");
            }
        }

        private string _ProxyServer;
        public string ProxyServer {
            get {
                return _ProxyServer;
            }
            set {
                _ProxyServer = value;
                RaisePropertyChanged("ProxyServer");
            }
        }

        private string _ProxyPort;

        /// <summary>
        /// Text compared with "1028" in Save, which calls ProxyPort.Equals, so it must not be null
        /// when an explicit proxy type is saved.
        /// </summary>
        public string ProxyPort {
            get {
                return _ProxyPort;
            }
            set {
                _ProxyPort = value;
                RaisePropertyChanged("ProxyPort");
            }
        }

        private string _ProxyUsername;

        public string ProxyUsername {
            get {
                return _ProxyUsername;
            }
            set {
                _ProxyUsername = value;
                RaisePropertyChanged("ProxyUsername");
            }
        }

        private string _ProxyPassword;

        public string ProxyPassword {
            get {
                return _ProxyPassword;
            }
            set {
                _ProxyPassword = value;
                RaisePropertyChanged("ProxyPassword");
            }
        }

        /// <summary>
        /// Checked read for callers that need a sender. Null, empty or whitespace throws
        /// MissingRequiredParameterException carrying the FROM key name; any other value is
        /// returned as stored, without trimming.
        /// </summary>
        public string RFrom {
            get {
                if (String.IsNullOrWhiteSpace(From))
                    throw new MissingRequiredParameterException(PFrom);
                return From;
            }
        }

        /// <summary>
        /// Same check as RFrom, applied to the recipient and reported with the TO key.
        /// </summary>
        public string RTo {
            get {
                if (String.IsNullOrWhiteSpace(To))
                    throw new MissingRequiredParameterException(PTo);
                return To;
            }
        }

        /// <summary>
        /// Same check as RFrom, applied to the server and reported with the SERVER key.
        /// </summary>
        public string RServer {
            get {
                if (String.IsNullOrWhiteSpace(Server))
                    throw new MissingRequiredParameterException(PServer);
                return Server;
            }
        }

        #endregion

        private static EWSUrlConstruct BuildEWSUrlConstruct(string externalEWSUrl) {
            EWSUrlConstruct ewsInfo = new EWSUrlConstruct();
            if (!String.IsNullOrWhiteSpace(externalEWSUrl)) {
                string[] splitEWSUrl = externalEWSUrl.Split(new char[] { ':', '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (splitEWSUrl.Length == 4) {
                    ewsInfo.Protocol = StringUtilities.StringToEnum<HttpProtocol>(splitEWSUrl[0], HttpProtocol.Https);
                    ewsInfo.Server = splitEWSUrl[1];
                    ewsInfo.EmailAddress = splitEWSUrl[3];
                }
            }
            return ewsInfo;
        }

        /// <summary>
        /// The order matters: the connection type and the general settings come first, because the
        /// protocol branches overwrite some of them (AuthType, HttpProtocol, Server,
        /// WebDavAuthentication). Message fields and proxy settings follow at the end.
        /// </summary>
        public override void Load(AmlParam p, IContext context) {
            base.Load(p, context);

            SessionName = context.Info.Action.GetSessionName(p);

            // Set ConnectionType
            HasMailBoxURL = p.Has(PMailBoxURL);
            // Precedence: any host-level key (mailbox URL, server, autodiscover, or the CUSTOM
            // flag) gives Host even when a session exists. Otherwise a session on the action gives
            // Session, and with neither, System is used.
            if (HasMailBoxURL || p.Has(PServer) || p.Has(PAutoDiscover) || p.GetBoolean(PCustom)) {
                ConnectionType = ConnectionType.Host;
            } else if (context.Info.Action.HasSession(p)) {
                ConnectionType = ConnectionType.Session;
            } else {
                ConnectionType = ConnectionType.System;
            }

            // SMTP is the fallback when the key is absent. This matches Save, which omits
            // PROTOCOLTYPE for SMTP.
            ProtocolType = p.GetEnum<SendEmailProtocol>(PProtocolType, SendEmailProtocol.Smtp);
            Security = p.GetEnum<Security>(PSecurity, Security.None);
            // This reads the same AUTHTYPE key that SMTP reads as text further down. Which meaning
            // applies depends on the protocol.
            WebDavAuthentication = p.GetEnum<WebDavAuthentication>(PAuthType, WebDavAuthentication.Basic);

            Server = p.GetString(PServer);
            // Port falls back to "25" whatever the protocol, but Save writes PORT only in the SMTP
            // branch.
            Port = p.GetString(PPort, DSmtpPort);
            // The scheme is HTTPS unless the HTTP flag is set. A mailbox URL can later replace it
            // in the WebDAV branch.
            if (p.GetBoolean(PUseHttp)) HttpProtocol = HttpProtocol.Http;
            else HttpProtocol = HttpProtocol.Https;

            // Stored values "EWS2007" and "EWS2010", in any casing, are remapped to EWS after the
            // enum read above. They then go through the branch for protocols other than SMTP and
            // WebDAV.
            if (p.Has(PProtocolType)) {
                string legacyExchangeProtocol = p.GetString(PProtocolType);
                if (legacyExchangeProtocol.Equals("EWS2007", StringComparison.InvariantCultureIgnoreCase)) {
                    ProtocolType = SendEmailProtocol.EWS;
                } else if (legacyExchangeProtocol.Equals("EWS2010", StringComparison.InvariantCultureIgnoreCase)) {
                    ProtocolType = SendEmailProtocol.EWS;
                }
            }
            DisableChunking = p.GetBoolean(PDisableChunking);

            Username = p.GetString(PUsername);
            // When the key is missing, Password is not assigned, so it keeps any value it already
            // had. The same holds for the passphrase and proxy credentials below.
            if (p.Has(PPassword)) Password = context.Decrypt(p.GetString(PPassword));
            DomainName = p.GetString(PDomainName);

            Impersonate = p.GetBoolean(PImpersonate);

            if (ProtocolType == SendEmailProtocol.Smtp) {
                // A missing auth type falls back to "Auto", the same value Save leaves out.
                AuthType = p.GetString(PAuthType, DAuthType);
                // The USENTLM flag overrides AUTHTYPE with "Ntlm". Save never writes USENTLM; it
                // writes "Ntlm" under AUTHTYPE when auth is on, so a reloaded action reaches the
                // same value through the text read above.
                if (p.GetBoolean(PUseNtlm)) {
                    AuthType = "Ntlm";
                }
                // Authentication counts as on exactly when a username key is stored, because Save
                // writes USERNAME only when SmtpUseAuth is true.
                SmtpUseAuth = p.Has(PUsername);
                // Certificate settings are read only when some security mode is set, which mirrors
                // the condition Save uses.
                if (Security != Security.None) {
                    Certificate = p.GetString(PCertificate);
                    if (p.Has(PPassphrase)) Passphrase = context.Decrypt(p.GetString(PPassphrase));
                    IgnoreCertificate = p.GetBoolean(PIgnoreServerCert);
                }
            } else if (ProtocolType == SendEmailProtocol.Webdav) {
                // The mailbox URL is parsed after the USEHTTP and SERVER reads, so a four-part URL
                // replaces both of them.
                if (HasMailBoxURL) {
                    EWSUrlConstruct ewsInfo = BuildEWSUrlConstruct(p.GetString(PMailBoxURL));
                    HttpProtocol = ewsInfo.Protocol;
                    Server = ewsInfo.Server;
                    From = ewsInfo.EmailAddress;
                }
                // Auth counts as on when either a username or an auth type is stored. USEFORM
                // forces Form auth. Save then records Form under AUTHTYPE, which the enum read
                // near the top of Load picks up on the next load.
                if (p.Has(PUsername) || p.Has(PAuthType)) {
                    WebDavUseAuth = true;
                    if (p.GetBoolean(PUseForm)) {
                        WebDavAuthentication = WebDavAuthentication.Form;
                    }
                }
            } else {
                // Everything that is neither SMTP nor WebDAV is handled here, including the
                // remapped legacy EWS values.
                AutoDiscover = p.GetBoolean(PAutoDiscover);
                IgnoreCertificate = p.GetBoolean(PIgnoreServerCert);
                string authType = p.GetString(PAuthType);
                // The comparison ignores case, so "Default" or "DEFAULT" also selects default
                // credentials.
                if (authType.Equals("default", StringComparison.InvariantCultureIgnoreCase)) {
                    EWSUseDefault = true;
                } else {
                    EWSUseDefault = false;
                }
            }

            From = p.GetString(PFrom);
            To = p.GetString(PTo);
            Subject = p.GetString(PSubject);

            // A BODYFILE key takes priority over BODY. Only one of BodyFile and Body is assigned,
            // and the other keeps its prior value.
            UseBodyFile = p.Has(PBodyFile);
            if (UseBodyFile) {
                BodyFile = p.GetString(PBodyFile);
            } else {
                Body = p.GetString(PBody);
            }
            IsHTML = p.GetBoolean(PIsHTML);

            Attach = p.GetString(PAttach);
            Cc = p.GetString(PCc);
            ReplyTo = p.GetString(PReplyTo);
            Bcc = p.GetString(PBcc);
            XMailer = p.GetString(PXMailer, DXMailer);
            RequestDelivery = p.GetBoolean(PRequestDelivery);
            ReadReceipt = p.GetBoolean(PReadReceipt);
            Priority = p.GetEnum<EmailPriority>(PPriority, EmailPriority.Normal);
            Sensitivity = p.GetEnum<EmailSensitivity>(PSensitivity, EmailSensitivity.Normal);
            CustomHeaders = p.GetString(PCustomHeaders);

            // Server and credentials are read only for explicit proxy types; None and Default use
            // none of them. Credentials are read only for Socks5 and Http, and only when both the
            // username and password keys exist, so a lone username is ignored.
            ProxyType = p.GetEnum<ProxyType>(PProxyType, ProxyType.Default);
            ProxyPort = p.GetString(PProxyPort, DProxyPort);
            if (ProxyType != ProxyType.None && ProxyType != ProxyType.Default) {
                ProxyServer = p.GetString(PProxyServer);
                if (ProxyType == ProxyType.Socks5 || ProxyType == ProxyType.Http) {
                    if (p.Has(PProxyUsername) && p.Has(PProxyPassword)) {
                        ProxyUsername = p.GetString(PProxyUsername);
                        ProxyPassword = context.Decrypt(p.GetString(PProxyPassword));
                    }
                }
            }
        }

        /// <summary>
        /// Base state is written first. Connection keys follow for Host or the session name for
        /// Session, then the message keys. Most values equal to their Load fallback are skipped.
        /// </summary>
        public override void Save(AmlParam p, IContext context) {
            base.Save(p, context);
            if (ConnectionType == ConnectionType.Host) {
                // SMTP is left out because Load falls back to it when PROTOCOLTYPE is absent.
                if (ProtocolType != SendEmailProtocol.Smtp)
                    p.Set(PProtocolType, ProtocolType);
                if (ProtocolType == SendEmailProtocol.Smtp) {
                    p.Set(PServer, Server);
                    // The comparison is ordinal text, so "025" differs from "25" and is written.
                    if (!Port.Equals(DSmtpPort)) p.Set(PPort, Port);
                    if (DisableChunking) p.Set(PDisableChunking, DisableChunking);
                    if (SmtpUseAuth) {
                        // Auth type, username and password are written together only when auth is
                        // on. The password goes through context.Encrypt to pair with the Decrypt
                        // in Load.
                        if (!AuthType.Equals(DAuthType, StringComparison.InvariantCultureIgnoreCase))
                            p.Set(PAuthType, AuthType);
                        p.Set(PUsername, Username);
                        p.Set(PPassword, context.Encrypt(Password));
                    }
                    // Security and certificate keys are written only for a security mode other
                    // than None, which is the same condition Load uses before it reads them.
                    if (Security != Security.None) {
                        p.Set(PSecurity, Security);
                        if (!String.IsNullOrEmpty(Certificate)) p.Set(PCertificate, Certificate);
                        if (!String.IsNullOrEmpty(Passphrase)) p.Set(PPassphrase, context.Encrypt(Passphrase));
                        if (IgnoreCertificate) p.Set(PIgnoreServerCert, IgnoreCertificate);
                    }
                } else if (ProtocolType == SendEmailProtocol.Webdav) {
                    p.Set(PServer, Server);
                    // Load sets Https unless USEHTTP is true, so only the Http case needs a key.
                    if (HttpProtocol == HttpProtocol.Http) p.Set(PUseHttp, "yes");
                    if (WebDavUseAuth) {
                        // Basic is Load's fallback for AUTHTYPE, so it is not written. Default
                        // auth writes no username, password or domain.
                        if (WebDavAuthentication != WebDavAuthentication.Basic)
                            p.Set(PAuthType, WebDavAuthentication);
                        if (WebDavAuthentication != WebDavAuthentication.Default) {
                            p.Set(PUsername, Username);
                            p.Set(PPassword, context.Encrypt(Password));
                            p.Set(PDomainName, DomainName);
                        }
                    }
                } else {
                    // Written even when false. Server and scheme are needed only when the endpoint
                    // is not discovered automatically.
                    p.Set(PAutoDiscover, AutoDiscover);
                    if (!AutoDiscover) {
                        if (HttpProtocol == HttpProtocol.Http) p.Set(PUseHttp, "yes");
                        p.Set(PServer, Server);
                    }
                    if (IgnoreCertificate) p.Set(PIgnoreServerCert, IgnoreCertificate);
                    if (Impersonate) p.Set(PImpersonate, Impersonate);
                    // Default credentials store a marker under AUTHTYPE in place of a username and
                    // password. Load turns that marker back into EWSUseDefault.
                    if (!EWSUseDefault) {
                        p.Set(PUsername, Username);
                        p.Set(PPassword, context.Encrypt(Password));
                        if (!String.IsNullOrWhiteSpace(DomainName))
                            p.Set(PDomainName, DomainName);
                    } else {
                        p.Set(PAuthType, WebDavAuthentication.Default);
                    }
                }
                // Default is Load's fallback and is not written. None writes only the type; other
                // types add the server, the port when it is not "1028", and credentials for Socks5
                // and Http when a username is set.
                if (ProxyType != ProxyType.Default) {
                    p.Set(PProxyType, ProxyType);
                    if (ProxyType != ProxyType.None) {
                        p.Set(PProxyServer, ProxyServer);
                        if (!ProxyPort.Equals(DProxyPort)) p.Set(PProxyPort, ProxyPort);
                        if (!String.IsNullOrEmpty(ProxyUsername) && (ProxyType == ProxyType.Socks5 || ProxyType == ProxyType.Http)) {
                            p.Set(PProxyUsername, ProxyUsername);
                            p.Set(PProxyPassword, context.Encrypt(ProxyPassword));
                        }
                    }
                }
            } else if (ConnectionType == ConnectionType.Session) {
                // A session-based action keeps just the session name. Server and credentials come
                // from that session.
                context.Info.Action.SetSessionName(p, SessionName);
            }

            // Sender and recipient are written for every connection type, even when empty. Subject
            // and optional headers are written only when they hold text.
            p.Set(PFrom, From);
            p.Set(PTo, To);
            if (!String.IsNullOrEmpty(Subject)) p.Set(PSubject, Subject);

            // Only the active body source is written, matching Load's choice between BODYFILE and
            // BODY.
            if (UseBodyFile) {
                p.Set(PBodyFile, BodyFile);
            } else {
                p.Set(PBody, Body);
            }
            if (IsHTML) p.Set(PIsHTML, IsHTML);

            if (!String.IsNullOrWhiteSpace(Attach)) {
                p.Set(PAttach, Attach);
            }
            if (!String.IsNullOrEmpty(Cc)) p.Set(PCc, Cc);
            if (!String.IsNullOrEmpty(ReplyTo)) p.Set(PReplyTo, ReplyTo);
            if (!String.IsNullOrEmpty(Bcc)) p.Set(PBcc, Bcc);
            // XMailer.Equals is called on the property, so it must not be null. Load leaves it
            // non-null when the key is absent because it supplies "AutoMate" as the fallback.
            if (!XMailer.Equals(DXMailer, StringComparison.InvariantCultureIgnoreCase)) p.Set(PXMailer, XMailer);
            // Normal is Load's fallback for priority and sensitivity, so neither is written when
            // it equals Normal.
            if (Priority != EmailPriority.Normal) p.Set(PPriority, Priority);
            if (Sensitivity != EmailSensitivity.Normal) p.Set(PSensitivity, Sensitivity);
            if (RequestDelivery) p.Set(PRequestDelivery, RequestDelivery);
            if (ReadReceipt) p.Set(PReadReceipt, ReadReceipt);
            // Whitespace-only headers are treated as none and not written, like attachments
            // above.
            if (!String.IsNullOrWhiteSpace(CustomHeaders)) {
                p.Set(PCustomHeaders, CustomHeaders);
            }
        }
    }
}

/*
 * Maps the parameters of an Exchange session-creation action between an AmlParam store and
 * observable properties, each setter raising a change notification. Load reads every key, with
 * defaults, into the properties, and Save writes them back while leaving out values that equal a
 * default and keys that do not apply to the chosen protocol. The protocol, Webdav or EWS, decides
 * which server, URL and credential fields are read and written. Passwords pass through
 * context.Decrypt on load and context.Encrypt on save. RServer and REmailAddress throw when their
 * required values are blank.
 */
namespace AutoMate.Plugins.Email.Binders.Exchange {
    using AutoMate.Plugins.Email.Actions;
    using AutoMate.Plugins.Email.Constructs;
    using AutoMate.Utilities.v10;
    using System;

    public class CreateSessionBinder : GenericBinder {
        #region Parameters

        /// <summary>
        /// Keys under which each value is stored in the AmlParam; the D-prefixed constants further
        /// down are the defaults Load falls back to and the values Save treats as unchanged and
        /// omits.
        /// </summary>
        public const string PCurrentFolder = "CURRENTFOLDER";

        public const string PTimeout = "TIMEOUT";

        public const string PEmailAddress = "EMAILADDRESS";

        public const string PServerType = "SERVERTYPE";

        public const string PProtocolType = "PROTOCOLTYPE";

        public const string PUseHttp = "USEHTTP";

        public const string PServer = "SERVER";

        public const string PIgnoreServerCert = "IGNOREINVALIDCERTIFICATE";

        public const string PMailBoxURL = "MAILBOXURL";

        /// <summary>
        /// Although the key text ends in URL, Load and Save treat this key as a boolean flag.
        /// </summary>
        public const string PAutoDiscover = "AUTODISCOVERURL";

        public const string PAllowRedirection = "ALLOWREDIRECTION";

        public const string PVersion = "VERSION";

        /// <summary>
        /// Read twice by Load: once parsed into the WebDavAuthentication enum and once as raw text
        /// for the EWS "default" check.
        /// </summary>
        public const string PAuthType = "AUTHTYPE";

        public const string PUsername = "USERNAME";

        public const string PPassword = "PASSWORD";

        public const string PDomainName = "DOMAINNAME";

        public const string PImpersonate = "IMPERSONATE";

        public const string PUseNtlm = "USENTLM";

        public const string PUseForm = "USEFORM";

        public const string PProxyType = "PROXYTYPE";

        public const string PProxyPort = "PROXYPORT";

        public const string PProxyServer = "PROXYSERVER";

        public const string PProxyUsername = "PROXYUSERNAME";

        public const string PProxyPassword = "PROXYPASSWORD";

        /// <summary>
        /// Stored as text, so Save compares ProxyPort to it with an ordinal string match rather
        /// than a numeric one.
        /// </summary>
        public const string DProxyPort = "1028";

        public const string DTimeout = "100";

        public const string DCurrentFolder = "Inbox";

        public const string DExchangeVersion = "Exchange2013";

        #endregion
        #region Variables

        private string _EmailAddress;

        private string _Timeout;

        private string _CurrentFolder;

        /// <summary>
        /// Chooses the branch in both Load and Save: Webdav uses the mailbox URL and form options,
        /// while every other value takes the EWS branch with autodiscover and certificate options.
        /// </summary>
        private ExchangeProtocol _ProtocolType;

        private HttpProtocol _HttpProtocol;

        private bool _UseHTTP;

        private string _Server;

        private bool _IgnoreCertificate;

        private WebDavAuthentication _WebDavAuthentication;

        private string _MailBoxURL;

        private string _AuthType;

        private string _Username;

        private string _Password;

        private string _DomainName;

        private bool _Impersonate;

        private bool _UseNTLM;

        private bool _UseForm;

        private bool _AutoDiscover;

        /// <summary>
        /// True only when the EWS branch of Load finds AUTHTYPE equal to "default" in any case;
        /// Save then writes that marker instead of username and password.
        /// </summary>
        private bool _EWSUseDefault;

        private SlimProxyType _ProxyType;

        private string _ProxyServer;

        private string _ProxyPort;

        private string _ProxyUsername;

        private string _ProxyPassword;

        #endregion
        #region Properties

        public string EmailAddress {
            get { return this._EmailAddress; }

            set { this._EmailAddress = value; RaisePropertyChanged("EmailAddress"); }
        }

        public string Timeout {
            get { return this._Timeout; }

            set { this._Timeout = value; RaisePropertyChanged("Timeout"); }
        }

        public string CurrentFolder {
            get { return this._CurrentFolder; }

            set { this._CurrentFolder = value; RaisePropertyChanged("CurrentFolder"); }
        }

        public ExchangeProtocol ProtocolType {
            get { return this._ProtocolType; }

            set { this._ProtocolType = value; RaisePropertyChanged("ProtocolType"); }
        }

        public HttpProtocol HttpProtocol {
            get { return this._HttpProtocol; }

            set { this._HttpProtocol = value; RaisePropertyChanged("HttpProtocol"); }
        }

        public bool UseHTTP {
            get { return this._UseHTTP; }

            set { this._UseHTTP = value; RaisePropertyChanged("UseHTTP"); }
        }

        public string Server {
            get { return this._Server; }

            set { this._Server = value; RaisePropertyChanged("Server"); }
        }

        public bool IgnoreCertificate {
            get { return this._IgnoreCertificate; }

            set { this._IgnoreCertificate = value; RaisePropertyChanged("IgnoreCertificate"); }
        }

        public WebDavAuthentication WebDavAuthentication {
            get { return this._WebDavAuthentication; }

            set { this._WebDavAuthentication = value; RaisePropertyChanged("WebDavAuthentication"); }
        }

        public string MailBoxURL {
            get { return this._MailBoxURL; }

            set { this._MailBoxURL = value; RaisePropertyChanged("MailBoxURL"); }
        }

        public string AuthType {
            get { return this._AuthType; }

            set { this._AuthType = value; RaisePropertyChanged("AuthType"); }
        }

        public string Username {
            get { return this._Username; }

            set { this._Username = value; RaisePropertyChanged("Username"); }
        }

        public string Password {
            get { return this._Password; }

            set { this._Password = value; RaisePropertyChanged("Password"); }
        }

        public string DomainName {
            get { return this._DomainName; }

            set { this._DomainName = value; RaisePropertyChanged("DomainName"); }
        }

        public bool Impersonate {
            get { return this._Impersonate; }

            set { this._Impersonate = value; RaisePropertyChanged("Impersonate"); }
        }

        public bool UseNTLM {
            get { return this._UseNTLM; }

            set { this._UseNTLM = value; RaisePropertyChanged("UseNTLM"); }
        }

        public bool UseForm {
            get { return this._UseForm; }

            set { this._UseForm = value; RaisePropertyChanged("UseForm"); }
        }

        public bool AutoDiscover {
            get { return this._AutoDiscover; }

            set { this._AutoDiscover = value; RaisePropertyChanged("AutoDiscover"); }
        }

        public bool EWSUseDefault {
            get { return this._EWSUseDefault; }

            set { this._EWSUseDefault = value; RaisePropertyChanged("EWSUseDefault"); }
        }

        public SlimProxyType ProxyType {
            get { return this._ProxyType; }

            set { this._ProxyType = value; RaisePropertyChanged("ProxyType"); }
        }

        public string ProxyServer {
            get { return this._ProxyServer; }

            set { this._ProxyServer = value; RaisePropertyChanged("ProxyServer"); }
        }

        public string ProxyPort {
            get { return this._ProxyPort; }

            set { this._ProxyPort = value; RaisePropertyChanged("ProxyPort"); }
        }

        public string ProxyUsername {
            get { return this._ProxyUsername; }

            set { this._ProxyUsername = value; RaisePropertyChanged("ProxyUsername"); }
        }

        public string ProxyPassword {
            get { return this._ProxyPassword; }

            set { this._ProxyPassword = value; RaisePropertyChanged("ProxyPassword"); }
        }

        /// <summary>
        /// Checked accessor: Server itself may hold null or whitespace, but reading RServer then
        /// throws MissingRequiredParameterException naming the SERVER key.
        /// </summary>
        public string RServer {
            get {
                if (string.IsNullOrWhiteSpace(this.Server))
                    throw new MissingRequiredParameterException(PServer);
                return this.Server;
            }
        }

        /// <summary>
        /// Same check as RServer, naming the EMAILADDRESS key when the address is blank.
        /// </summary>
        public string REmailAddress {
            get {
                if (string.IsNullOrWhiteSpace(this.EmailAddress))
                    throw new MissingRequiredParameterException(PEmailAddress);
                return this.EmailAddress;
            }
        }

        #endregion

        /// <summary>
        /// Order matters: the Webdav branch overwrites HttpProtocol, Server, EmailAddress and
        /// WebDavAuthentication set earlier, so those plain reads must come first.
        /// </summary>
        public override void Load(AmlParam p, IContext context) {
            base.Load(p, context);

            this.SessionName = context.Info.Action.GetSessionName(p);
            this.EmailAddress = p.GetString(PEmailAddress);
            // An absent key yields "Inbox" and an absent TIMEOUT yields "100"; Save omits these
            // same values, so a round trip keeps them.
            this.CurrentFolder = p.GetString(PCurrentFolder, DCurrentFolder);
            this.Timeout = p.GetString(PTimeout, DTimeout);
            this.ProtocolType = p.GetEnum<ExchangeProtocol>(PProtocolType, ExchangeProtocol.EWS, false);
            // Basic is the fallback when AUTHTYPE is absent; USEFORM later replaces it with Form
            // for Webdav.
            this.WebDavAuthentication = p.GetEnum<WebDavAuthentication>(PAuthType, WebDavAuthentication.Basic, false);
            this.Server = p.GetString(PServer);
            // Defaulting to empty keeps the Equals call in the EWS branch from running on a
            // missing key.
            this.AuthType = p.GetString(PAuthType, string.Empty);

            // Only a true USEHTTP selects plain Http; a false or absent flag gives Https.
            if (p.GetBoolean(PUseHttp))
                this.HttpProtocol = HttpProtocol.Http;
            else
                this.HttpProtocol = HttpProtocol.Https;

            // The text values EWS2007 and EWS2010 both become EWS, replacing whatever the enum
            // read above produced for them.
            if (p.Has(PProtocolType)) {
                string protocolType = p.GetString(PProtocolType);
                if (protocolType.Equals("EWS2007", StringComparison.InvariantCultureIgnoreCase)) {
                    this.ProtocolType = ExchangeProtocol.EWS;
                }
                else if (protocolType.Equals("EWS2010", StringComparison.InvariantCultureIgnoreCase)) {
                    this.ProtocolType = ExchangeProtocol.EWS;
                }
            }
            this.Username = p.GetString(PUsername);
            // Without a PASSWORD key, Password is left as it was rather than cleared.
            if (p.Has(PPassword)) this.Password = context.Decrypt(p.GetString(PPassword));
            this.DomainName = p.GetString(PDomainName);
            this.Impersonate = p.GetBoolean(PImpersonate);

            if (this.ProtocolType == ExchangeProtocol.Webdav) {
                if (p.Has(PMailBoxURL)) {
                    EWSUrlConstruct ewsMailBoxConstruct = BuildEWSUrlConstruct(p.GetString(PMailBoxURL));
                    // These copies happen whenever the key is present, even if the URL did not
                    // split into four parts, in which case whatever the fresh construct holds
                    // replaces the values read above.
                    this.HttpProtocol = ewsMailBoxConstruct.Protocol;
                    this.Server = ewsMailBoxConstruct.Server;
                    this.EmailAddress = ewsMailBoxConstruct.EmailAddress;
                }
                if (p.GetBoolean(PUseForm)) {
                    this.WebDavAuthentication = Actions.WebDavAuthentication.Form;
                }
            }
            else {
                // Autodiscover and certificate flags are read only for EWS; for Webdav they keep
                // their previous values.
                this.AutoDiscover = p.GetBoolean(PAutoDiscover);
                this.IgnoreCertificate = p.GetBoolean(PIgnoreServerCert);
                if (this.AuthType.Equals("default", StringComparison.InvariantCultureIgnoreCase)) {
                    EWSUseDefault = true;
                }
                else {
                    EWSUseDefault = false;
                }
            }

            // The port is always read, defaulting to "1028", even when no explicit proxy is used.
            this.ProxyType = p.GetEnum<SlimProxyType>(PProxyType, SlimProxyType.Default, false);
            this.ProxyPort = p.GetString(PProxyPort, DProxyPort);

            // The proxy server is read only for explicit proxy types, and credentials only for
            // Http and only when both username and password keys exist.
            if (!(this.ProxyType == SlimProxyType.None || this.ProxyType == SlimProxyType.Default)) {
                this.ProxyServer = p.GetString(PProxyServer);
                if (this.ProxyType == SlimProxyType.Http) {
                    if (p.Has(PProxyUsername) && p.Has(PProxyPassword)) {
                        this.ProxyUsername = p.GetString(PProxyUsername);
                        this.ProxyPassword = context.Decrypt(p.GetString(PProxyPassword));
                    }
                }
            }

        }

        /// <summary>
        /// Mirrors Load: anything left out here comes back as Load's default, so the omissions
        /// below must match the defaults Load uses.
        /// </summary>
        public override void Save(AmlParam p, IContext context) {
            base.Save(p, context);

            context.Info.Action.SetSessionName(p, this.SessionName);
            // Protocol and email address are written for every protocol, since Load reads them for
            // every protocol.
            p.Set(PProtocolType, this.ProtocolType);

            p.Set(PEmailAddress, this.EmailAddress);

            if (ProtocolType == ExchangeProtocol.Webdav) {
                // Only Http is written, as "yes"; leaving USEHTTP out makes Load pick Https.
                if (this.HttpProtocol == Actions.HttpProtocol.Http)
                    p.Set(PUseHttp, "yes");
                p.Set(PServer, this.Server);
                // Basic is left out because it is Load's fallback for AUTHTYPE.
                if (this.WebDavAuthentication != Actions.WebDavAuthentication.Basic)
                    p.Set(PAuthType, this.WebDavAuthentication);
                // With Default authentication no credentials are stored; otherwise username,
                // encrypted password and domain are all written, even when empty.
                if (this.WebDavAuthentication != Actions.WebDavAuthentication.Default) {
                    p.Set(PUsername, this.Username);
                    p.Set(PPassword, context.Encrypt(Password));
                    p.Set(PDomainName, this.DomainName);
                }
            }
            else {
                // AutoDiscover is always written; scheme and server are kept only when
                // autodiscover is off.
                p.Set(PAutoDiscover, this.AutoDiscover);
                if (!AutoDiscover) {
                    if (this.HttpProtocol == Actions.HttpProtocol.Http)
                        p.Set(PUseHttp, "yes");
                    p.Set(PServer, this.Server);
                }
                // These two flags are written only when true.
                if (this.IgnoreCertificate)
                    p.Set(PIgnoreServerCert, this.IgnoreCertificate);
                if (this.Impersonate)
                    p.Set(PImpersonate, this.Impersonate);
                // Unlike the Webdav branch, the domain is written here only when it is not blank.
                if (!this.EWSUseDefault) {
                    p.Set(PUsername, this.Username);
                    p.Set(PPassword, context.Encrypt(Password));
                    if (!string.IsNullOrWhiteSpace(this.DomainName))
                        p.Set(PDomainName, this.DomainName);
                }
                else {
                    // Written to AUTHTYPE, the key Load compares with "default" to set
                    // EWSUseDefault again.
                    p.Set(PAuthType, WebDavAuthentication.Default);
                }
            }

            // The comparison ignores case, so "inbox" or "INBOX" is not written and reads back as
            // "Inbox".
            if (!this.CurrentFolder.Equals(DCurrentFolder, StringComparison.InvariantCultureIgnoreCase))
                p.Set(PCurrentFolder, this.CurrentFolder);

            if (!this.Timeout.Equals(DTimeout, StringComparison.InvariantCultureIgnoreCase))
                p.Set(PTimeout, this.Timeout);

            // Default proxy type writes nothing; None writes only the type, and explicit types
            // also write server, non-default port and Http credentials.
            if (this.ProxyType != SlimProxyType.Default) {
                p.Set(PProxyType, this.ProxyType);
                if (this.ProxyType != SlimProxyType.None) {
                    p.Set(PProxyServer, this.ProxyServer);
                    if (!this.ProxyPort.Equals(DProxyPort))
                        p.Set(PProxyPort, this.ProxyPort);
                    // Proxy credentials are written only for Http and only when a username is set,
                    // matching Load's Http-only read.
                    if (!string.IsNullOrEmpty(this.ProxyUsername) && this.ProxyType == SlimProxyType.Http) {
                        p.Set(PProxyUsername, this.ProxyUsername);
                        p.Set(PProxyPassword, context.Encrypt(this.ProxyPassword));
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty construct for blank input or for any URL that does not split into
        /// exactly four parts.
        /// </summary>
        private static EWSUrlConstruct BuildEWSUrlConstruct(string externalEWSUrl) {
            EWSUrlConstruct result = new EWSUrlConstruct();
            if (!string.IsNullOrWhiteSpace(externalEWSUrl)) {
                // Splitting on both ':' and '/' with empty entries removed drops the "//" after
                // the scheme, so a URL with a port or extra path segments yields more than four
                // parts and is not used.
                string[] splitEWSUrl = externalEWSUrl.Split(new char[] { ':', '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (splitEWSUrl.Length == 4) {
                    // The third part is skipped; an unrecognised scheme falls back to Https.
                    result.Protocol = StringUtilities.StringToEnum<HttpProtocol>(splitEWSUrl[0], HttpProtocol.Https);
                    result.Server = splitEWSUrl[1];
                    result.EmailAddress = splitEWSUrl[3];
                }
            }
            return result;
        }
    }
}

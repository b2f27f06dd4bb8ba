/*
 * Holds the mail-server connection settings shared by email steps and converts them to and from
 * the keys of an AmlParam. Load first decides whether the step uses a named session or a host,
 * then reads common values and branches on the protocol. Pop3 and Imap read NTLM and certificate
 * settings, Webdav may take its server, scheme and address from a mailbox URL, and the remaining
 * protocols read autodiscover and default-credential choices. Proxy settings are read last. Save
 * writes settings only for a host connection, follows the same protocol branches and omits values
 * equal to their defaults, while a session connection stores just its name. Passwords pass through
 * the context's Decrypt on load and Encrypt on save.
 */
using AutoMate.Plugins.Email.Actions;
using AutoMate.Plugins.Email.Core;
using System;
using AutoMate.Plugins.Email.Constructs;

namespace AutoMate.Plugins.Email.Binders.Email
{
    /// <summary>
    /// ArchiveAllMessagesBinder calls this class's Load and Save before handling its own keys, so
    /// the connection state is ready when the subclass reads it.
    /// </summary>
    public class EmailServerBinder : GenericBinder
    {
        /// <summary>
        /// Key names shared by Load and Save; a round trip only works while both use the same
        /// names.
        /// </summary>
        public const string PCurrentFolder = "CURRENTFOLDER";

        public const string PTimeout = "TIMEOUT";
        public const string PEmailAddress = "EMAILADDRESS";

        public const string PServerType = "SERVERTYPE";
        public const string PProtocolType = "PROTOCOLTYPE";

        // EWS specific
        public const string PUseHttp = "USEHTTP";

        // Common server settings
        public const string PServer = "SERVER";
        public const string PPort = "PORT";
        public const string PSecurity = "SECURITY";
        public const string PCertificate = "CERTIFICATE";
        public const string PPassphrase = "CERTIFICATEPASSPHRASE";
        public const string PIgnoreServerCert = "IGNOREINVALIDCERTIFICATE";
        public const string PDisableChunking = "DISABLECHUNKING";

        public const string PMailBoxURL = "MAILBOXURL";
        public const string PAutoDiscover = "AUTODISCOVERURL";
        public const string PAllowRedirection = "ALLOWREDIRECTION";
        public const string PVersion = "VERSION";
        public const string PImpersonate = "IMPERSONATE";

        public const string PAuthType = "AUTHTYPE";
        public const string PUsername = "USERNAME";
        public const string PPassword = "PASSWORD";
        public const string PDomainName = "DOMAINNAME";
        public const string PUseNtlm = "USENTLM";
        public const string PUseForm = "USEFORM";

        // Proxy
        public const string PProxyType = "PROXYTYPE";
        public const string PProxyPort = "PROXYPORT";
        public const string PProxyServer = "PROXYSERVER";
        public const string PProxyUsername = "PROXYUSERNAME";
        public const string PProxyPassword = "PROXYPASSWORD";

        // Defaults
        public const string DProxyPort = "1028";
        /// <summary>
        /// Default values are kept as strings. Load uses them as fallbacks and Save compares
        /// against them to skip writing unchanged values, so changing one changes what a step
        /// without that key loads as.
        /// </summary>
        public const string DExchangeTimeout = "100";
        public const string DTimeout = "60";
        public const string DCurrentFolder = "Inbox";
        public const string DImapPort = "143";
        public const string DImapImplicitPort = "993";
        public const string DPop3Port = "110";
        public const string DPop3ImplicitPort = "995";
        public const string DExchangeVersion = "Exchange2013";
        public const string DAuthType = "Auto";

        #region Fields
        private ConnectionType _ConnectionType;

        private string _EmailAddress;

        private string _Timeout;
        private string _CurrentFolder;

        private GetEmailProtocol _ProtocolType;
        private HttpProtocol _HttpProtocol;
        private bool _UseHTTP;

        private string _Server;
        private string _Port;
        private Actions.Security _Security;
        private string _Certificate;
        private string _Passphrase;
        private bool _IgnoreCertificate;
        private WebDavAuthentication _WebDavAuthentication;

        private string _MailBoxURL;
        private bool _HasMailBoxURL;

        /// <summary>
        /// _AuthType holds the raw AUTHTYPE text, while _WebDavAuthentication holds the same key
        /// read as an enum; Load fills both from one key.
        /// </summary>
        private string _AuthType;
        private string _Username;
        private string _Password;
        private string _DomainName;
        private bool _UseNTLM;
        private bool _UseForm;

        private bool _AutoDiscover;
        private bool _EWSUseDefault;
        private bool _Impersonate;

        private ProxyType _ProxyType;
        private string _ProxyServer;
        private string _ProxyPort;
        private string _ProxyUsername;
        private string _ProxyPassword;
        #endregion

        #region Properties
        public ConnectionType ConnectionType
        {
            get { return _ConnectionType; }
            set { _ConnectionType = value; RaisePropertyChanged("ConnectionType"); }
        }

        /// <summary>
        /// Gets or sets the email address.
        /// </summary>
        /// <value>The email address.</value>
        public string EmailAddress
        {
            get { return _EmailAddress; }
            set { _EmailAddress = value; RaisePropertyChanged("EmailAddress"); }
        }
        /// <summary>
        /// Gets or sets the timeout.
        /// </summary>
        /// <value>The timeout.</value>
        public string Timeout
        {
            get { return _Timeout; }
            set { _Timeout = value; RaisePropertyChanged("Timeout"); }
        }
        /// <summary>
        /// Gets or sets the current folder.
        /// </summary>
        /// <value>The current folder.</value>
        public string CurrentFolder
        {
            get { return _CurrentFolder; }
            set { _CurrentFolder = value; RaisePropertyChanged("CurrentFolder"); }
        }
        /// <summary>
        /// Gets or sets the type of the protocol.
        /// </summary>
        /// <value>The type of the protocol.</value>
        public GetEmailProtocol ProtocolType
        {
            get { return _ProtocolType; }
            set { _ProtocolType = value; RaisePropertyChanged("ProtocolType"); }
        }
        /// <summary>
        /// Gets or sets the type of the HTTP protocol.
        /// </summary>
        /// <value>The type of the HTTP protocol.</value>
        public HttpProtocol HttpProtocol
        {
            get { return _HttpProtocol; }
            set { _HttpProtocol = value; RaisePropertyChanged("HttpProtocol"); }
        }
        /// <summary>
        /// Gets or sets a value indicating whether [use HTTP].
        /// </summary>
        /// <value><c>true</c> if [use HTTP]; otherwise, <c>false</c>.</value>
        public bool UseHTTP
        {
            get { return _UseHTTP; }
            set { _UseHTTP = value; RaisePropertyChanged("UseHTTP"); }
        }
        /// <summary>
        /// Gets or sets the server.
        /// </summary>
        /// <value>The server.</value>
        public string Server
        {
            get { return _Server; }
            set { _Server = value; RaisePropertyChanged("Server"); }
        }
        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        /// <value>The port.</value>
        public string Port
        {
            get { return _Port; }
            set { _Port = value; RaisePropertyChanged("Port"); }
        }
        /// <summary>
        /// Gets or sets the security.
        /// </summary>
        /// <value>The security.</value>
        public Security Security
        {
            get { return _Security; }
            set { _Security = value; RaisePropertyChanged("Security"); }
        }

        /// <summary>
        /// Gets or sets the certificate.
        /// </summary>
        /// <value>The certificate.</value>
        public string Certificate
        {
            get { return _Certificate; }
            set { _Certificate = value; RaisePropertyChanged("Certificate"); }
        }
        /// <summary>
        /// Gets or sets the passphrase.
        /// </summary>
        /// <value>The passphrase.</value>
        public string Passphrase
        {
            get { return _Passphrase; }
            set { _Passphrase = value; RaisePropertyChanged("Passphrase"); }
        }

        /// <summary>
        /// Gets or sets the ssl ignore server certificate errors.
        /// </summary>
        /// <value>The ssl ignore server certificate errors.</value>
        public bool IgnoreCertificate
        {
            get { return _IgnoreCertificate; }
            set { _IgnoreCertificate = value; RaisePropertyChanged("IgnoreCertificate"); }
        }

        /// <summary>
        /// Gets or sets the type of the auth.
        /// </summary>
        /// <value>The type of the auth.</value>
        public WebDavAuthentication WebDavAuthentication
        {
            get { return _WebDavAuthentication; }
            set { _WebDavAuthentication = value; RaisePropertyChanged("WebDavAuthentication"); }
        }

        /// <summary>
        /// Gets or sets the mail box URL.
        /// </summary>
        /// <value>The mail box URL.</value>
        public string MailBoxURL
        {
            get { return _MailBoxURL; }
            set { _MailBoxURL = value; RaisePropertyChanged("MailBoxURL"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has mail box URL.
        /// </summary>
        /// <value><c>true</c> if this instance has mail box URL; otherwise, <c>false</c>.</value>
        public bool HasMailBoxURL
        {
            get { return _HasMailBoxURL; }
            set { _HasMailBoxURL = value; RaisePropertyChanged("HasMailBoxURL"); }
        }

        /// <summary>
        /// Gets or sets the type of the auth.
        /// </summary>
        /// <value>The type of the auth.</value>
        public string AuthType
        {
            get { return _AuthType; }
            set { _AuthType = value; RaisePropertyChanged("AuthType"); }
        }

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>The username.</value>
        public string Username
        {
            get { return _Username; }
            set { _Username = value; RaisePropertyChanged("Username"); }
        }
        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        public string Password
        {
            get { return _Password; }
            set { _Password = value; RaisePropertyChanged("Password"); }
        }
        /// <summary>
        /// Gets or sets the domain name.
        /// </summary>
        /// <value>The domain name.</value>
        public string DomainName
        {
            get { return _DomainName; }
            set { _DomainName = value; RaisePropertyChanged("DomainName"); }
        }

        public bool UseNTLM
        {
            get { return _UseNTLM; }
            set { _UseNTLM = value; RaisePropertyChanged("UseNTLM"); }
        }

        /// <summary>
        /// Gets or sets the use form based authentication.
        /// </summary>
        /// <value>The form based authentication.</value>
        public bool UseForm
        {
            get { return _UseForm; }
            set { _UseForm = value; RaisePropertyChanged("UseForm"); }
        }

        public bool AutoDiscover
        {
            get { return _AutoDiscover; }
            set { _AutoDiscover = value; RaisePropertyChanged("AutoDiscover"); }
        }

        /// <summary>
        /// Set by Load in the last protocol branch when the AUTHTYPE text is default; Save then
        /// writes AUTHTYPE as Default instead of username and password.
        /// </summary>
        public bool EWSUseDefault
        {
            get { return _EWSUseDefault; }
            set { _EWSUseDefault = value; RaisePropertyChanged("EWSUseDefault"); }
        }

        public bool Impersonate
        {
            get { return _Impersonate; }
            set { _Impersonate = value; RaisePropertyChanged("Impersonate"); }
        }

        public ProxyType ProxyType
        {
            get { return _ProxyType; }
            set { _ProxyType = value; RaisePropertyChanged("ProxyType"); }
        }

        public string ProxyServer
        {
            get { return _ProxyServer; }
            set { _ProxyServer = value; RaisePropertyChanged("ProxyServer"); }
        }

        public string ProxyPort
        {
            get { return _ProxyPort; }
            set { _ProxyPort = value; RaisePropertyChanged("ProxyPort"); }
        }

        public string ProxyUsername
        {
            get { return _ProxyUsername; }
            set { _ProxyUsername = value; RaisePropertyChanged("ProxyUsername"); }
        }

        public string ProxyPassword
        {
            get { return _ProxyPassword; }
            set { _ProxyPassword = value; RaisePropertyChanged("ProxyPassword"); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Checked read of Server that throws MissingRequiredParameterException with the key SERVER
        /// when it is blank; REmailAddress below does the same for EMAILADDRESS.
        /// </summary>
        public string RServer
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Server))
                    throw new MissingRequiredParameterException(PServer);

                return Server;
            }
        }

        public string REmailAddress
        {
            get
            {
                if (string.IsNullOrWhiteSpace(EmailAddress))
                    throw new MissingRequiredParameterException(PEmailAddress);

                return EmailAddress;
            }
        }

        /// <summary>
        /// Loads the specified p.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <param name="context"></param>
        public override void Load(AmlParam p, IContext context)
        {
            base.Load(p, context);


            // The session name is read for either connection type; only the HasSession test picks
            // Session or Host, and Save writes host settings only for Host.
            SessionName = context.Info.Action.GetSessionName(p);
            if (context.Info.Action.HasSession(p))
            {
                ConnectionType = ConnectionType.Session;
            }
            else
            {
                ConnectionType = ConnectionType.Host;
            }

            EmailAddress = p.GetString(PEmailAddress);

            // Absent keys fall back to Inbox and 60; the Webdav and last branches below read
            // TIMEOUT again with 100 as the fallback, replacing this value.
            CurrentFolder = p.GetString(PCurrentFolder, DCurrentFolder);
            Timeout = p.GetString(PTimeout, DTimeout);

            // The protocol falls back to Pop3 when PROTOCOLTYPE is absent; the text check below
            // can still override the parsed value.
            ProtocolType = p.GetEnum<GetEmailProtocol>(PProtocolType, GetEmailProtocol.Pop3);

            Security = p.GetEnum<Actions.Security>(PSecurity, Actions.Security.None);
            // AUTHTYPE is read twice: as a WebDavAuthentication enum with Basic as the fallback,
            // and as raw text with Auto as the fallback. Which one matters depends on the protocol
            // branch taken below.
            WebDavAuthentication = p.GetEnum<WebDavAuthentication>(PAuthType, WebDavAuthentication.Basic);
            AuthType = p.GetString(PAuthType, DAuthType);

            Server = p.GetString(PServer);
            // The port falls back to 110 for every protocol; Save writes PORT only when it differs
            // from 110.
            Port = p.GetString(PPort, DPop3Port);

            // USEHTTP true selects plain Http; an absent or false key means Https.
            HttpProtocol = p.GetBoolean(PUseHttp) ? HttpProtocol.Http : HttpProtocol.Https;

            // The text values EWS2007 and EWS2010, in any letter case, both map to EWS and replace
            // the enum value read above.
            if (p.Has(PProtocolType))
            {
                string protocolType = p.GetString(PProtocolType);
                if (protocolType.Equals("EWS2007", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.ProtocolType = GetEmailProtocol.EWS;
                }
                else if (protocolType.Equals("EWS2010", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.ProtocolType = GetEmailProtocol.EWS;
                }
            }

            Username = p.GetString(PUsername);
            // The password is decrypted only when the key exists; if the key is absent, Password
            // keeps its earlier value.
            if (p.Has(PPassword)) Password = context.Decrypt(p.GetString(PPassword));
            DomainName = p.GetString(PDomainName);

            // HasMailBoxURL reflects only whether the key is present; the URL itself is parsed
            // only in the Webdav branch.
            HasMailBoxURL = p.Has(PMailBoxURL);

            Impersonate = p.GetBoolean(PImpersonate);




            // For Pop3 and Imap, USENTLM replaces the auth text with Ntlm. Certificate settings
            // are read only when Security is not None, so with None they keep their earlier
            // values.
            if (ProtocolType == GetEmailProtocol.Pop3 || ProtocolType == GetEmailProtocol.Imap)
            {
                if (p.GetBoolean(PUseNtlm)) { AuthType = "Ntlm"; }
                if (Security != Actions.Security.None)
                {
                    Certificate = p.GetString(PCertificate);
                    if (p.Has(PPassphrase)) Passphrase = context.Decrypt(p.GetString(PPassphrase));
                    IgnoreCertificate = p.GetBoolean(PIgnoreServerCert);
                    
                }
            }
            else if (ProtocolType == GetEmailProtocol.Webdav)
            {
                // Webdav reads the timeout again with the Exchange fallback of 100 instead of 60.
                Timeout = p.GetString(PTimeout, DExchangeTimeout);
                // The scheme, server and email address parsed from the mailbox URL replace the
                // values read above; see BuildEWSUrlConstruct for the accepted form.
                if (HasMailBoxURL)
                {
                    EWSUrlConstruct ews = BuildEWSUrlConstruct(p.GetString(PMailBoxURL));
                    HttpProtocol = ews.Protocol;
                    Server = ews.Server;
                    EmailAddress = ews.EmailAddress;
                }
                // USEFORM true switches to form authentication whatever the AUTHTYPE enum value
                // was.
                if (p.GetBoolean(PUseForm))
                {
                    WebDavAuthentication = WebDavAuthentication.Form;
                }
            }
            else
            {
                // Every protocol other than Pop3, Imap and Webdav lands here, including EWS.
                Timeout = p.GetString(PTimeout, DExchangeTimeout);

                AutoDiscover = p.GetBoolean(PAutoDiscover);

                IgnoreCertificate = p.GetBoolean(PIgnoreServerCert);

                // This reads the raw AUTHTYPE text and leaves the AuthType property as it is. The
                // comparison is case-insensitive, so "Default" or "DEFAULT" also select
                // default credentials.
                var authType = p.GetString(PAuthType);
                if (authType.Equals("default", StringComparison.InvariantCultureIgnoreCase))
                {
                    EWSUseDefault = true;
                }
                else
                {
                    EWSUseDefault = false;
                }
            }
			
            // The proxy type falls back to Default and the port to 1028. Server and credentials
            // are read only for an explicit type other than None, and credentials only for Socks5
            // or Http when both the username and password keys are present; one key alone is
            // ignored.
            ProxyType = p.GetEnum<ProxyType>(PProxyType, ProxyType.Default);
            ProxyPort = p.GetString(PProxyPort, DProxyPort);
            if (ProxyType != ProxyType.None && ProxyType != ProxyType.Default)
            {
                ProxyServer = p.GetString(PProxyServer);
                if (ProxyType == ProxyType.Socks5 || ProxyType == ProxyType.Http)
                {
                    if (p.Has(PProxyUsername) && p.Has(PProxyPassword))
                    {
                        ProxyUsername = p.GetString(PProxyUsername);
                        ProxyPassword = context.Decrypt(p.GetString(PProxyPassword));
                    }
                }
            }

        }

        /// <summary>
        /// Saves the specified p.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <param name="context"></param>
        public override void Save(AmlParam p, IContext context)
        {
            base.Save(p, context);

            // Only a host connection writes server settings; a session connection writes just its
            // session name in the branch at the end.
            if (ConnectionType == ConnectionType.Host)
            {
                // Pop3 is Load's fallback protocol, so it is left out of the saved keys.
                if (ProtocolType != GetEmailProtocol.Pop3) p.Set(PProtocolType, ProtocolType);

                if (ProtocolType == GetEmailProtocol.Pop3 || ProtocolType == GetEmailProtocol.Imap)
                {
                    p.Set(PServer, Server);
                    // The port is compared with the Pop3 default for Imap too: an Imap port of 143
                    // is written, while 110 is omitted and reloads as 110.
                    if (!Port.Equals(DPop3Port)) p.Set(PPort, Port);

                    // AuthType is written only when it differs from Auto, ignoring case. An Ntlm
                    // value set from USENTLM is therefore saved as AUTHTYPE Ntlm, and USENTLM
                    // itself is never written.
                    if (!AuthType.Equals(DAuthType, StringComparison.InvariantCultureIgnoreCase)) p.Set(PAuthType, AuthType);
                    p.Set(PUsername, Username);
                    p.Set(PPassword, context.Encrypt(Password));
                    if (ProtocolType == GetEmailProtocol.Imap)
                    {
                        // The current folder is saved only for Imap, and only when it is not Inbox
                        // in any letter case.
                        if (!CurrentFolder.Equals(DCurrentFolder, StringComparison.InvariantCultureIgnoreCase)) p.Set(PCurrentFolder, CurrentFolder);
                    }
                    if (!Timeout.Equals(DTimeout, StringComparison.InvariantCultureIgnoreCase)) p.Set(PTimeout, Timeout);
                    

                    // Security None writes no certificate keys, which matches Load reading them
                    // only when Security is set.
                    if (Security != Actions.Security.None)
                    {
                        p.Set(PSecurity, Security);
                        if (!String.IsNullOrEmpty(Certificate)) p.Set(PCertificate, Certificate);
                        if (!String.IsNullOrEmpty(Passphrase)) p.Set(PPassphrase, context.Encrypt(Passphrase));
                        if (IgnoreCertificate) p.Set(PIgnoreServerCert, IgnoreCertificate);
                    }
                }
                else if (ProtocolType == GetEmailProtocol.Webdav)
                {
                    p.Set(PEmailAddress, EmailAddress);

                    // Only Http is marked, because Load treats a missing USEHTTP as Https.
                    if (HttpProtocol == HttpProtocol.Http) p.Set(PUseHttp, "yes");

                    p.Set(PServer, Server);

                    // Basic is Load's fallback for the enum, so it is omitted; any other kind is
                    // written under AUTHTYPE.
                    if (WebDavAuthentication != WebDavAuthentication.Basic) p.Set(PAuthType, WebDavAuthentication);

                    // Default authentication stores no credentials; every other kind writes the
                    // username, encrypted password and domain, even when they are empty.
                    if (WebDavAuthentication != WebDavAuthentication.Default)
                    {
                        p.Set(PUsername, Username);
                        p.Set(PPassword, context.Encrypt(Password));
                        p.Set(PDomainName, DomainName);
                    }
                    if (!CurrentFolder.Equals(DCurrentFolder, StringComparison.InvariantCultureIgnoreCase)) p.Set(PCurrentFolder, CurrentFolder);
                    if (!Timeout.Equals(DExchangeTimeout, StringComparison.InvariantCultureIgnoreCase)) p.Set(PTimeout, Timeout);
                }
                else
                {

                    // For EWS and the other remaining protocols, AUTODISCOVER is always written,
                    // but the scheme and server are written only when autodiscover is off.
                    p.Set(PEmailAddress, EmailAddress);
                    p.Set(PAutoDiscover, AutoDiscover);
                    if (!AutoDiscover)
                    {
                        if (HttpProtocol == HttpProtocol.Http) p.Set(PUseHttp, "yes");

                        p.Set(PServer, Server);
                    }

                    if (IgnoreCertificate) p.Set(PIgnoreServerCert, IgnoreCertificate);
                    if (Impersonate) p.Set(PImpersonate, Impersonate);
                    // With EWSUseDefault off, credentials are written. With it on, AUTHTYPE is set
                    // to WebDavAuthentication.Default instead, and Load sets EWSUseDefault when
                    // the AUTHTYPE text equals default in any case.
                    if (!EWSUseDefault)
                    {
                        p.Set(PUsername, Username);
                        p.Set(PPassword, context.Encrypt(Password));
                        if (!string.IsNullOrWhiteSpace(DomainName)) p.Set(PDomainName, DomainName);
                    }
                    else
                    {
                        p.Set(PAuthType, WebDavAuthentication.Default);
                    }
                    if (!CurrentFolder.Equals(DCurrentFolder, StringComparison.InvariantCultureIgnoreCase)) p.Set(PCurrentFolder, CurrentFolder);
                    // The timeout is compared with the Exchange default of 100, the same fallback
                    // this branch uses on Load.
                    if (!Timeout.Equals(DExchangeTimeout, StringComparison.InvariantCultureIgnoreCase)) p.Set(PTimeout, Timeout);
                }

                // A Default proxy writes no proxy keys and None writes only the type. An explicit
                // proxy writes its server, its port when not 1028, and credentials only for Socks5
                // or Http with a non-empty username.
                if (ProxyType != ProxyType.Default)
                {
                    p.Set(PProxyType, ProxyType);

                    if (ProxyType != ProxyType.None)
                    {
                        p.Set(PProxyServer, ProxyServer);
                        if (!ProxyPort.Equals(DProxyPort)) p.Set(PProxyPort, ProxyPort);
                        if (!String.IsNullOrEmpty(ProxyUsername))
                        {
                            if (ProxyType == ProxyType.Socks5 || ProxyType == ProxyType.Http)
                            {
                                p.Set(PProxyUsername, ProxyUsername);
                                p.Set(PProxyPassword, context.Encrypt(ProxyPassword));
                            }
                        }
                    }
                }
            }
            else if (ConnectionType == ConnectionType.Session)
            {
                // A session connection persists only the session name; all host, credential and
                // proxy keys are left out.
                context.Info.Action.SetSessionName(p, SessionName);
            }
        }

        private static EWSUrlConstruct BuildEWSUrlConstruct(string externalEWSUrl)
        {
            EWSUrlConstruct ews = new EWSUrlConstruct();

            if (!string.IsNullOrWhiteSpace(externalEWSUrl))
            {
                string[] splitEWSUrl = externalEWSUrl.Split(new string[] { ":", "/" }, StringSplitOptions.RemoveEmptyEntries);

                if (splitEWSUrl.Length == 4) // we have the expected output
                {
                    ews.Protocol = AutoMate.Utilities.v10.StringUtilities.StringToEnum<HttpProtocol>(splitEWSUrl[0], HttpProtocol.Https);
                    ews.Server = splitEWSUrl[1];
                    ews.EmailAddress = splitEWSUrl[3];
                }
            }

            return ews;
        }

        #endregion

    }
}

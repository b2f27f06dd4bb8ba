/*
 * Holds the connection settings shared by the Exchange binders and moves them between bindable
 * properties and an AmlParam. Load reads every key, decrypts stored passwords, and decides which
 * protocol, authentication and proxy fields apply. In host mode, Save writes back only the keys
 * the chosen protocol and proxy type use, and skips values equal to their defaults. In session
 * mode, Save stores only the session name. Subclasses call base.Load and base.Save before handling
 * their own keys.
 */
using System;
using AutoMate.Plugins.Email.Actions;
using AutoMate.Plugins.Email.Constructs;
using AutoMate.Utilities.v10;

namespace AutoMate.Plugins.Email.Binders.Exchange
{
    public class ExchangeServerBinder : GenericBinder
    {

        /// <summary>
        /// Keys under which each setting lives in the AmlParam. PAuthType is read three ways: as
        /// the WebDAV authentication enum, as the raw AuthType string, and for the EWS
        /// default-credentials test.
        /// </summary>
        public const String PCurrentFolder = "CURRENTFOLDER";
        public const String PTimeout = "TIMEOUT";
        public const String PEmailAddress = "EMAILADDRESS";
        public const String PServerType = "SERVERTYPE";
        public const String PProtocolType = "PROTOCOLTYPE";
        public const String PUseHttp = "USEHTTP";
        public const String PServer = "SERVER";
        public const String PIgnoreServerCert = "IGNOREINVALIDCERTIFICATE";
        public const String PMailBoxURL = "MAILBOXURL";
        public const String PAutoDiscover = "AUTODISCOVERURL";
        public const String PAllowRedirection = "ALLOWREDIRECTION";
        public const String PVersion = "VERSION";
        public const String PAuthType = "AUTHTYPE";
        public const String PUsername = "USERNAME";
        public const String PPassword = "PASSWORD";
        public const String PDomainName = "DOMAINNAME";
        public const String PImpersonate = "IMPERSONATE";
        public const String PUseNtlm = "USENTLM";
        public const String PUseForm = "USEFORM";
        public const String PProxyType = "PROXYTYPE";
        public const String PProxyPort = "PROXYPORT";
        public const String PProxyServer = "PROXYSERVER";
        public const String PProxyUsername = "PROXYUSERNAME";
        public const String PProxyPassword = "PROXYPASSWORD";

        //Defaults
        public const String DProxyPort = "1028";
        /// <summary>
        /// Load uses these as fallbacks, and Save leaves out any value equal to one of them.
        /// Timeout and CurrentFolder are compared ignoring case; ProxyPort is compared exactly.
        /// </summary>
        public const String DTimeout = "100";
        public const String DCurrentFolder = "Inbox";
        public const String DExchangeVersion = "Exchange2013";

        /// <summary>
        /// Set by Load from whether the action has a session. It decides whether Save writes the
        /// full host settings or only the session name.
        /// </summary>
        private ConnectionType _ConnectionType;
        private String _EmailAddress;
        private String _Timeout;
        private String _CurrentFolder;

        /// <summary>
        /// ProtocolType decides which fields Load fills and Save writes. WebDAV uses
        /// WebDavAuthentication and the mailbox URL; EWS uses AutoDiscover, IgnoreCertificate and
        /// EWSUseDefault.
        /// </summary>
        private ExchangeProtocol _ProtocolType;
        private HttpProtocol _HttpProtocol;
        private bool _UseHTTP;
        private String _Server;
        private bool _IgnoreCertificate;
        
       private WebDavAuthentication _WebDavAuthentication;
        private String _MailBoxURL;
        /// <summary>
        /// True when the stored parameters contain a MAILBOXURL key. For WebDAV, Load then takes
        /// the protocol, server and email address from that URL instead of from their own keys.
        /// </summary>
        private bool _HasMailBoxURL;
        private String _AuthType;
        private String _Username;
        private String _Password;
        private String _DomainName;
        private bool _Impersonate;
        private bool _UseNTLM;
        private bool _UseForm;
        private bool _AutoDiscover;
        /// <summary>
        /// True when EWS authentication uses default credentials. Save then stores AUTHTYPE instead
        /// of a username and password.
        /// </summary>
        private bool _EWSUseDefault;
        private SlimProxyType _ProxyType;
        private String _ProxyServer;
        private String _ProxyPort;
        private String _ProxyUsername;
        private String _ProxyPassword;


        /// <summary>
        /// Every setter stores the value and raises PropertyChanged with the property's name, so a
        /// bound editor refreshes. Each name string must match its property name.
        /// </summary>
        public ConnectionType ConnectionType
        {
            get { return _ConnectionType; }
            set
            {
                _ConnectionType = value;
                RaisePropertyChanged("ConnectionType");
            }
        }

        public String EmailAddress
        {
            get { return _EmailAddress; }
            set
            {
                _EmailAddress = value;
                RaisePropertyChanged("EmailAddress");
            }
        }

        public String Timeout
        {
            get { return _Timeout; }
            set
            {
                _Timeout = value;
                RaisePropertyChanged("Timeout");
            }
        }

        public String CurrentFolder
        {
            get { return _CurrentFolder; }
            set
            {
                _CurrentFolder = value;
                RaisePropertyChanged("CurrentFolder");
            }
        }

        public ExchangeProtocol ProtocolType
        {
            get { return _ProtocolType; }
            set
            {
                _ProtocolType = value;
                RaisePropertyChanged("ProtocolType");
            }
        }

        public HttpProtocol HttpProtocol
        {
            get { return _HttpProtocol; }
            set
            {
                _HttpProtocol = value;
                RaisePropertyChanged("HttpProtocol");
            }
        }

        public bool UseHTTP
        {
            get { return _UseHTTP; }
            set
            {
                _UseHTTP = value;
                RaisePropertyChanged("UseHTTP");
            }
        }

        public String Server
        {
            get { return _Server; }
            set
            {
                _Server = value;
                RaisePropertyChanged("Server");
            }
        }

        public bool IgnoreCertificate
        {
            get { return _IgnoreCertificate; }
            set
            {
                _IgnoreCertificate = value;
                RaisePropertyChanged("IgnoreCertificate");
            }
        }

        public WebDavAuthentication WebDavAuthentication
        {
            get { return _WebDavAuthentication; }
            set
            {
                _WebDavAuthentication = value;
                RaisePropertyChanged("WebDavAuthentication");
            }
        }

        public String MailBoxURL
        {
            get { return _MailBoxURL; }
            set
            {
                _MailBoxURL = value;
                RaisePropertyChanged("MailBoxURL");
            }
        }

        public bool HasMailBoxURL
        {
            get { return _HasMailBoxURL; }
            set
            {
                _HasMailBoxURL = value;
                RaisePropertyChanged("HasMailBoxURL");
            }
        }

        public String AuthType
        {
            get { return _AuthType; }
            set
            {
                _AuthType = value;
                RaisePropertyChanged("AuthType");
            }
        }

        public String Username
        {
            get { return _Username; }
            set
            {
                _Username = value;
                RaisePropertyChanged("Username");
            }
        }

        /// <summary>
        /// Holds the decrypted value. Load passes the stored text through context.Decrypt, and Save
        /// passes this value through context.Encrypt.
        /// </summary>
        public String Password
        {
            get { return _Password; }
            set
            {
                _Password = value;
                RaisePropertyChanged("Password");
            }
        }

        public String DomainName
        {
            get { return _DomainName; }
            set
            {
                _DomainName = value;
                RaisePropertyChanged("DomainName");
            }
        }

        public bool Impersonate
        {
            get { return _Impersonate; }
            set
            {
                _Impersonate = value;
                RaisePropertyChanged("Impersonate");
            }
        }

        public bool UseNTLM
        {
            get { return _UseNTLM; }
            set
            {
                _UseNTLM = value;
                RaisePropertyChanged("UseNTLM");
            }
        }

        public bool UseForm
        {
            get { return _UseForm; }
            set
            {
                _UseForm = value;
                RaisePropertyChanged("UseForm");
            }
        }

        public bool AutoDiscover
        {
            get { return _AutoDiscover; }
            set
            {
                _AutoDiscover = value;
                RaisePropertyChanged("AutoDiscover");
            }
        }
        
        public bool EWSUseDefault
        {
            get { return _EWSUseDefault; }
            set
            {
                _EWSUseDefault = value;
                RaisePropertyChanged("EWSUseDefault");
            }
        }

        public SlimProxyType ProxyType
        {
            get { return _ProxyType; }
            set
            {
                _ProxyType = value;
                RaisePropertyChanged("ProxyType");
            }
        }

        public String ProxyServer
        {
            get { return _ProxyServer; }
            set
            {
                _ProxyServer = value;
                RaisePropertyChanged("ProxyServer");
            }
        }

        public String ProxyPort
        {
            get { return _ProxyPort; }
            set
            {
                _ProxyPort = value;
                RaisePropertyChanged("ProxyPort");
            }
        }

        public String ProxyUsername
        {
            get { return _ProxyUsername; }
            set
            {
                _ProxyUsername = value;
                RaisePropertyChanged("ProxyUsername");
            }
        }

        public String ProxyPassword
        {
            get { return _ProxyPassword; }
            set
            {
                _ProxyPassword = value;
                RaisePropertyChanged("ProxyPassword");
            }
        }


        /// <summary>
        /// Throws MissingRequiredParameterException naming SERVER when Server is null, empty or
        /// whitespace; otherwise returns Server unchanged.
        /// </summary>
        public String RServer
        {
            get
            {
                if (String.IsNullOrWhiteSpace(Server))
                    throw new MissingRequiredParameterException(PServer);
                return Server;
            }
        }

        /// <summary>
        /// Same check as RServer, naming EMAILADDRESS.
        /// </summary>
        public String REmailAddress
        {
            get
            {
                if (String.IsNullOrWhiteSpace(EmailAddress))
                    throw new MissingRequiredParameterException(PEmailAddress);

                return EmailAddress;
            }
        }

        


        /// <summary>
        /// Order matters here. ProtocolType, HttpProtocol, Server, EmailAddress and
        /// WebDavAuthentication are set early and may be overwritten by later steps, so moving a
        /// step changes which value wins.
        /// </summary>
        public override void Load(AmlParam p, IContext context)
        {
            base.Load(p, context);
            // SessionName is read in both modes, but Save writes it back only in session mode.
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

            CurrentFolder = p.GetString(PCurrentFolder, DCurrentFolder);

            Timeout = p.GetString(PTimeout, DTimeout);

            // EWS is the fallback; the PROTOCOLTYPE check below can still change it.
            ProtocolType = p.GetEnum(PProtocolType, ExchangeProtocol.EWS);

            // The same AUTHTYPE key is read here as an enum with Basic as the fallback, then again
            // as a raw string and in the EWS branch.
            WebDavAuthentication = p.GetEnum(PAuthType, WebDavAuthentication.Basic);

            Server = p.GetString(PServer);

            AuthType = p.GetString(PAuthType, String.Empty);

            // USEHTTP is a flag that Save writes only for plain HTTP, so a missing key loads as
            // HTTPS.
            HttpProtocol = p.GetBoolean(PUseHttp) ? HttpProtocol.Http : HttpProtocol.Https;

            // The values "EWS2007" and "EWS2010", compared ignoring case, both load as EWS. With
            // no PROTOCOLTYPE but a DOMAINNAME key, the parameters load as WebDAV; with neither
            // key, the EWS fallback stays.
            if (p.Has(PProtocolType))
            {
                String protocolType = p.GetString(PProtocolType);

                if (protocolType.Equals("EWS2007", StringComparison.InvariantCultureIgnoreCase))
                {
                    ProtocolType = ExchangeProtocol.EWS;
                }
                else if (protocolType.Equals("EWS2010", StringComparison.InvariantCultureIgnoreCase))
                {
                    ProtocolType = ExchangeProtocol.EWS;
                }
            }
            else if (p.Has(PDomainName))
            {
                ProtocolType = ExchangeProtocol.Webdav;
            }

            Username = p.GetString(PUsername);

            // Decrypted only when the key exists, so a missing key leaves Password unchanged (null
            // on a new binder).
            if (p.Has(PPassword))
                Password = context.Decrypt(p.GetString(PPassword));

            DomainName = p.GetString(PDomainName);

            Impersonate = p.GetBoolean(PImpersonate);

            // This records only whether the key is present; the URL itself is read only on the
            // WebDAV path below.
            HasMailBoxURL = p.Has(PMailBoxURL);
            if (ProtocolType == ExchangeProtocol.Webdav)
            {
                if (HasMailBoxURL)
                {
                    // For WebDAV, a mailbox URL replaces the protocol, server and email address
                    // read above.
                    var constr = BuildEWSUrlConstruct(p.GetString(PMailBoxURL));
                    HttpProtocol = constr.Protocol;
                    Server = constr.Server;
                    EmailAddress = constr.EmailAddress;
                }
                // USEFORM sets WebDAV authentication to Form whatever AUTHTYPE said.
                if (p.GetBoolean(PUseForm))
                {
                    WebDavAuthentication = WebDavAuthentication.Form;
                }
            }
            else
            {
                AutoDiscover = p.GetBoolean(PAutoDiscover);
                IgnoreCertificate = p.GetBoolean(PIgnoreServerCert);
                String authType = p.GetString(PAuthType);

                // EWSUseDefault is true only when AUTHTYPE equals "default", ignoring case; Save
                // writes WebDavAuthentication.Default under AUTHTYPE when the flag is set.
                if (authType.Equals("default", StringComparison.InvariantCultureIgnoreCase))
                {
                    EWSUseDefault = true;
                }
                else
                {
                    EWSUseDefault = false;
                }
            }

            // The proxy server is read only for types other than None and Default. HTTP proxy
            // credentials are read only when both the username and password keys exist, and the
            // password is decrypted like the account password.
            ProxyType = p.GetEnum(PProxyType, SlimProxyType.Default);
            ProxyPort = p.GetString(PProxyPort, DProxyPort);
            if (ProxyType != SlimProxyType.None && ProxyType != SlimProxyType.Default)
            {
                ProxyServer = p.GetString(PProxyServer);
                if (ProxyType == SlimProxyType.Http)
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
        /// base.Save runs first. In host mode PROTOCOLTYPE and EMAILADDRESS are always written,
        /// followed by the keys of the chosen protocol.
        /// </summary>
        public override void Save(AmlParam p, IContext context)
        {
            base.Save(p, context);

            if (ConnectionType == ConnectionType.Host)
            {

                p.Set(PProtocolType, ProtocolType);

                p.Set(PEmailAddress, EmailAddress);

                if (ProtocolType == ExchangeProtocol.Webdav)
                {
                    //Write WebDav param
                    if (HttpProtocol == HttpProtocol.Http)
                        p.Set(PUseHttp, "yes");

                    p.Set(PServer, Server);
                    // Basic is Load's fallback, so it is not written and comes back on Load.
                    if (WebDavAuthentication != WebDavAuthentication.Basic)
                        p.Set(PAuthType, WebDavAuthentication);

                    // With Default authentication no credentials are stored. Any other WebDAV
                    // authentication writes the username, the encrypted password and the domain
                    // without checking for empty values.
                    if (WebDavAuthentication != WebDavAuthentication.Default)
                    {
                        p.Set(PUsername, Username);
                        p.Set(PPassword, context.Encrypt(Password));

                        p.Set(PDomainName, DomainName);
                    }
                }
                else
                {

                    // AUTODISCOVERURL is always written for EWS. The server and USEHTTP are
                    // written only when autodiscovery is off.
                    p.Set(PAutoDiscover, AutoDiscover);

                    if (!AutoDiscover)
                    {
                        if (HttpProtocol == HttpProtocol.Http)
                            p.Set(PUseHttp, "yes");

                        p.Set(PServer, Server);
                    }


                    // These flags are written only when true, so a false flag leaves its key
                    // absent.
                    if (IgnoreCertificate)
                        p.Set(PIgnoreServerCert, IgnoreCertificate);

                    if (Impersonate)
                        p.Set(PImpersonate, Impersonate);

                    // Default credentials are stored as AUTHTYPE instead of a username and
                    // password. The domain is written only when it has non-whitespace text.
                    if (!EWSUseDefault)
                    {
                        p.Set(PUsername, Username);
                        p.Set(PPassword, context.Encrypt(Password));

                        if (!String.IsNullOrWhiteSpace(DomainName))
                            p.Set(PDomainName, DomainName);
                    }
                    else
                    {
                        p.Set(PAuthType, WebDavAuthentication.Default);
                    }

                }

                // The comparison ignores case, so "inbox" counts as the default and is not stored.
                if (!CurrentFolder.Equals(DCurrentFolder, StringComparison.InvariantCultureIgnoreCase))
                    p.Set(PCurrentFolder, CurrentFolder);

                if (!Timeout.Equals(DTimeout, StringComparison.InvariantCultureIgnoreCase))
                    p.Set(PTimeout, Timeout);




                // Default writes nothing and None writes only the type. Other types also write the
                // server, the port unless it is exactly "1028", and, for HTTP with a non-empty
                // username, the username and encrypted password.
                if (ProxyType != SlimProxyType.Default)
                {
                    p.Set(PProxyType, ProxyType);

                    if (ProxyType != SlimProxyType.None)
                    {
                        p.Set(PProxyServer, ProxyServer);
                        if (!ProxyPort.Equals(DProxyPort))
                            p.Set(PProxyPort, ProxyPort);

                        if (!String.IsNullOrEmpty(ProxyUsername) && ProxyType == SlimProxyType.Http)
                        {
                            p.Set(PProxyUsername, ProxyUsername);
                            p.Set(PProxyPassword, context.Encrypt(ProxyPassword));
                        }

                    }
                }
            }
            else
            {
                // In session mode no host settings are written, only the session name.
                context.Info.Action.SetSessionName(p, SessionName);
            }

        }

        private static EWSUrlConstruct BuildEWSUrlConstruct(String externalEWSUrl)
        {
            var ewsUrlConstruct = new EWSUrlConstruct();

            if (!String.IsNullOrWhiteSpace(externalEWSUrl))
            {
                var splitSections = externalEWSUrl.Split(new[] {':', '/'}, StringSplitOptions.RemoveEmptyEntries);
                //[0] = protocol
                //[1] = server
                //[2] = path
                //[3] = email
                if (splitSections.Length == 4)
                {
                    ewsUrlConstruct.Protocol = splitSections[0].StringToEnum(HttpProtocol.Https);
                    ewsUrlConstruct.Server = splitSections[1];
                    ewsUrlConstruct.EmailAddress = splitSections[3];
                }
            }
            return ewsUrlConstruct;
        }


    }
}

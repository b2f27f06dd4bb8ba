/*
 * Holds the settings of a create-session email action and moves them between the action's AML
 * parameters and properties that call RaisePropertyChanged for the UI. Load reads each key,
 * passing a D-prefixed constant as its fallback, and decrypts secrets through the context. Save
 * writes keys back, leaving out values equal to those fallbacks and encrypting secrets, so a saved
 * action reloads to the same state. Both methods branch alike: SMTP, POP3 and IMAP share one path,
 * every other protocol takes a second path that Save splits into WebDAV and EWS, and proxy
 * settings come last.
 */
using System;
using System.Linq;
using System.Text;
using AutoMate.Plugins.Email.Actions;
using AutoMate.Plugins.Email.Core;
using AutoMate.Utilities.v10;
using AutoMate.Plugins.Utilities;

namespace AutoMate.Plugins.Email.Binders.Email
{
    public class CreateSessionBinder : GenericBinder
    {
        #region Constants


        public const string PEmailAddress = "EMAILADDRESS";
        public const string PCurrentFolder = "CURRENTFOLDER";
        public const string PTimeout = "TIMEOUT";

        // Protocol
        public const string PProtocolType = "PROTOCOLTYPE";

        // WebDav
        public const string PUseHttp = "USEHTTP";



        // Smtp, Imap, Pop3
        public const string PServer = "SERVER";
        /// <summary>
        /// PORT is read with DSmtpPort as its fallback for every protocol, so a POP3 or IMAP action
        /// lacking the key loads port 25.
        /// </summary>
        public const string PPort = "PORT";
        public const string PSecurity = "SECURITY";
        public const string PCertificate = "CERTIFICATE";
        /// <summary>
        /// The passphrase is stored encrypted and is only read or written when Security is not
        /// None.
        /// </summary>
        public const string PPassphrase = "CERTIFICATEPASSPHRASE";
        /// <summary>
        /// Read only inside the Security branch for SMTP, POP3 and IMAP, but unconditionally for
        /// every other protocol.
        /// </summary>
        public const string PIgnoreServerCert = "IGNOREINVALIDCERTIFICATE";
        public const string PDisableChunking = "DISABLECHUNKING";

        // Exchange
        public const string PAutoDiscover = "AUTODISCOVERURL";
        public const string PVersion = "VERSION";

        
        // Shared by both
        public const string PAuthType = "AUTHTYPE";
        /// <summary>
        /// For SMTP the mere presence of USERNAME switches SmtpUseAuth on in Load.
        /// </summary>
        public const string PUsername = "USERNAME";
        public const string PPassword = "PASSWORD";
        public const string PDomainName = "DOMAINNAME";
        public const string PImpersonate = "IMPERSONATE";

        // Proxy
        public const string PProxyType = "PROXYTYPE";
        public const string PProxyPort = "PROXYPORT";
        public const string PProxyServer = "PROXYSERVER";
        public const string PProxyUsername = "PROXYUSERNAME";
        public const string PProxyPassword = "PROXYPASSWORD";


        /// <summary>
        /// D-prefixed constants are the fallbacks Load passes to the AmlParam getters and the
        /// values Save compares against to omit unchanged settings; they are strings because
        /// Timeout, Port and ProxyPort are kept as text.
        /// </summary>
        public const string DProxyPort = "1028";
        public const string DTimeout = "60";
        /// <summary>
        /// Replaces DTimeout off the SMTP/POP3/IMAP path: Load re-reads TIMEOUT with it and Save
        /// compares against it, so there 100 rather than 60 is the value left out.
        /// </summary>
        public const string DExchangeTimeout = "100";
        public const string DExchangeVersion = "Exchange2013";
        public const string DCurrentFolder = "Inbox";

        // POP3/SMTP/IMAP
        public const string DSmtpPort = "25";
        public const string DSmtpImplicitPort = "465";
        public const string DImapPort = "143";
        public const string DImapImplicitPort = "993";
        public const string DPop3Port = "110";
        public const string DPop3ImplicitPort = "995";

        /// <summary>
        /// Save compares AuthType with this ignoring case, so Auto, auto and AUTO are all left out
        /// and reload as Auto.
        /// </summary>
        public const string DAuthType = "Auto";


        #endregion


        #region Private Fields

        /// <summary>
        /// Backing fields for the UI properties; each setter stores the value and then calls
        /// RaisePropertyChanged with the property's name.
        /// </summary>
        private string _EmailAddress;
        private string _Timeout;
        private string _CurrentFolder;
        /// <summary>
        /// Selects the branch in Load and Save; any value other than Smtp, Pop3 and Imap takes the
        /// WebDAV/EWS path.
        /// </summary>
        private EmailProtocol _ProtocolType;
        private HttpProtocol _HttpProtocol;
        private bool _UseHTTP;
        private string _Server;
        private bool _IgnoreCertificate;
        private WebDavAuthentication _WebDavAuthentication;
        /// <summary>
        /// Has no key of its own: Load sets it from whether USERNAME exists, and Save writes
        /// credentials only when it is true, keeping the two consistent.
        /// </summary>
        private bool _SmtpUseAuth;
        private bool _DisableChunking;
        /// <summary>
        /// This string and _WebDavAuthentication are both loaded from AUTHTYPE, one as text
        /// defaulting to Auto and one as an enum defaulting to Basic; SMTP, POP3 and IMAP save the
        /// text, WebDAV saves the enum.
        /// </summary>
        private string _AuthType;
        private string _Username;
        private string _Password;
        private string _DomainName;
        private bool _Impersonate;
        private string _Port;
        private Security _Security;
        private string _Certificate;
        private string _Passphrase;
        private bool _AutoDiscover;

        // EWS ONLY
        private bool _EWSUseDefault;  // Derived from the AuthType


        // Proxy Server
        private ProxyType _ProxyType;
        /// <summary>
        /// Load fills ProxyServer and the proxy credentials only for an explicit proxy type, so for
        /// None and Default they keep whatever they held before.
        /// </summary>
        private string _ProxyServer;
        private string _ProxyPort;
        private string _ProxyUsername;
        private string _ProxyPassword;

        #endregion Private Fields



        #region Public UI Interfaces

        /// <summary>
        /// Every UI property follows this pattern; setters do not compare old and new values, so
        /// assigning the same value still calls RaisePropertyChanged.
        /// </summary>
        public string EmailAddress
        {
            get
            {
                return _EmailAddress;
            }
            set
            {
                _EmailAddress = value;
                RaisePropertyChanged("EmailAddress");
            }
        }

        public string Timeout
        {
            get
            {
                return _Timeout;
            }
            set
            {
                _Timeout = value;
                RaisePropertyChanged("Timeout");
            }
        }

        public string CurrentFolder
        {
            get
            {
                return _CurrentFolder;
            }
            set
            {
                _CurrentFolder = value;
                RaisePropertyChanged("CurrentFolder");
            }
        }

        public EmailProtocol ProtocolType
        {
            get
            {
                return _ProtocolType;
            }
            set
            {
                _ProtocolType = value;
                RaisePropertyChanged("ProtocolType");
            }
        }

        public HttpProtocol HttpProtocol
        {
            get
            {
                return _HttpProtocol;
            }
            set
            {
                _HttpProtocol = value;
                RaisePropertyChanged("HttpProtocol");
            }
        }

        public bool UseHTTP
        {
            get
            {
                return _UseHTTP;
            }
            set
            {
                _UseHTTP = value;
                RaisePropertyChanged("UseHTTP");
            }
        }

        public string Server
        {
            get
            {
                return _Server;
            }
            set
            {
                _Server = value;
                RaisePropertyChanged("Server");
            }
        }

        public bool IgnoreCertificate
        {
            get
            {
                return _IgnoreCertificate;
            }
            set
            {
                _IgnoreCertificate = value;
                RaisePropertyChanged("IgnoreCertificate");
            }
        }

        public WebDavAuthentication WebDavAuthentication
        {
            get
            {
                return _WebDavAuthentication;
            }
            set
            {
                _WebDavAuthentication = value;
                RaisePropertyChanged("WebDavAuthentication");
            }
        }

        public bool SmtpUseAuth
        {
            get
            {
                return _SmtpUseAuth;
            }
            set
            {
                _SmtpUseAuth = value;
                RaisePropertyChanged("SmtpUseAuth");
            }
        }

        public bool DisableChunking
        {
            get
            {
                return _DisableChunking;
            }
            set
            {
                _DisableChunking = value;
                RaisePropertyChanged("DisableChunking");
            }
        }

        public string AuthType
        {
            get
            {
                return _AuthType;
            }
            set
            {
                _AuthType = value;
                RaisePropertyChanged("AuthType");
            }
        }

        public string Username
        {
            get
            {
                return _Username;
            }
            set
            {
                _Username = value;
                RaisePropertyChanged("Username");
            }
        }

        public string Password
        {
            get
            {
                return _Password;
            }
            set
            {
                _Password = value;
                RaisePropertyChanged("Password");
            }
        }

        public string DomainName
        {
            get
            {
                return _DomainName;
            }
            set
            {
                _DomainName = value;
                RaisePropertyChanged("DomainName");
            }
        }

        public bool Impersonate
        {
            get
            {
                return _Impersonate;
            }
            set
            {
                _Impersonate = value;
                RaisePropertyChanged("Impersonate");
            }
        }
        public string Port
        {
            get
            {
                return _Port;
            }
            set
            {
                _Port = value;
                RaisePropertyChanged("Port");
            }
        }

        public Security Security
        {
            get
            {
                return _Security;
            }
            set
            {
                _Security = value;
                RaisePropertyChanged("Security");
            }
        }

        public string Certificate
        {
            get
            {
                return _Certificate;
            }
            set
            {
                _Certificate = value;
                RaisePropertyChanged("Certificate");
            }
        }

        public string Passphrase
        {
            get
            {
                return _Passphrase;
            }
            set
            {
                _Passphrase = value;
                RaisePropertyChanged("Passphrase");
            }
        }

        public bool AutoDiscover
        {
            get
            {
                return _AutoDiscover;
            }
            set
            {
                _AutoDiscover = value;
                RaisePropertyChanged("AutoDiscover");
            }
        }

        public bool EWSUseDefault
        {
            get
            {
                return _EWSUseDefault;
            }
            set
            {
                _EWSUseDefault = value;
                RaisePropertyChanged("EWSUseDefault");
            }
        }

        public ProxyType ProxyType
        {
            get
            {
                return _ProxyType;
            }
            set
            {
                _ProxyType = value;
                RaisePropertyChanged("ProxyType");
            }
        }

        public string ProxyServer
        {
            get
            {
                return _ProxyServer;
            }
            set
            {
                _ProxyServer = value;
                RaisePropertyChanged("ProxyServer");
            }
        }

        public string ProxyPort
        {
            get
            {
                return _ProxyPort;
            }
            set
            {
                _ProxyPort = value;
                RaisePropertyChanged("ProxyPort");
            }
        }

        public string ProxyUsername
        {
            get
            {
                return _ProxyUsername;
            }
            set
            {
                _ProxyUsername = value;
                RaisePropertyChanged("ProxyUsername");
            }
        }

        public string ProxyPassword
        {
            get
            {
                return _ProxyPassword;
            }
            set
            {
                _ProxyPassword = value;
                RaisePropertyChanged("ProxyPassword");
            }
        }

        #endregion



        #region Public Properties

        /// <summary>
        /// Checked accessor: a null, empty or whitespace Server throws
        /// MissingRequiredParameterException naming the SERVER key instead of returning a blank
        /// value.
        /// </summary>
        public string RServer
        {
            get
            {
                if (String.IsNullOrWhiteSpace(Server))
                    throw new MissingRequiredParameterException(PServer);

                return Server;
            }
        }

        /// <summary>
        /// Same check for EMAILADDRESS; Load assigns EmailAddress only off the SMTP/POP3/IMAP path,
        /// so on that path its value does not come from the AML.
        /// </summary>
        public string REmailAddress
        {
            get
            {
                if (String.IsNullOrWhiteSpace(EmailAddress))
                    throw new MissingRequiredParameterException(PEmailAddress);

                return EmailAddress;
            }
        }

        #endregion

        #region Binder Implementation

        public override void Load(AmlParam p, IContext context)
        {
            base.Load(p, context);

            // Obtain common Session Name since it is a common parameter
            // in most actions
            SessionName = context.Info.Action.GetSessionName(p);


            // Example: with neither CURRENTFOLDER nor TIMEOUT present these load as Inbox and 60;
            // off the SMTP/POP3/IMAP path Timeout is then re-read below.
            CurrentFolder = p.GetString(PCurrentFolder, DCurrentFolder);
            Timeout = p.GetString(PTimeout, DTimeout);
            // A missing PROTOCOLTYPE falls back to Smtp, which decides the branch taken below.
            ProtocolType = p.GetEnum<EmailProtocol>(PProtocolType, EmailProtocol.Smtp);
            Security = p.GetEnum<Security>(PSecurity, Security.None);
            // AUTHTYPE read as an enum for WebDAV, defaulting to Basic; the same key is read again
            // as text below.
            WebDavAuthentication = p.GetEnum<WebDavAuthentication>(PAuthType, WebDavAuthentication.Basic);


            AuthType = p.GetString(PAuthType, DAuthType);
            Server = p.GetString(PServer);
            Port = p.GetString(PPort, DSmtpPort);
            // Only an explicit true selects Http; false or a missing key selects Https.
            if (p.GetBoolean(PUseHttp) == true)
                this.HttpProtocol = HttpProtocol.Http;
            else
                this.HttpProtocol = HttpProtocol.Https;

            Username = p.GetString(PUsername);
            // Decrypts only when the key exists, so an action without PASSWORD leaves Password as
            // it was.
            if (p.Has(PPassword))
                Password = context.Decrypt(p.GetString(PPassword));

            DomainName = p.GetString(PDomainName);
            Impersonate = p.GetBoolean(PImpersonate);


            if (ProtocolType == EmailProtocol.Smtp || ProtocolType == EmailProtocol.Pop3 || ProtocolType == EmailProtocol.Imap)
            {
                // SMTP keeps no separate auth flag in the AML: having a USERNAME key means
                // authentication is on.
                if (ProtocolType == EmailProtocol.Smtp)
                    SmtpUseAuth = p.Has(PUsername);

                // This is the same for all three
                DisableChunking = p.GetBoolean(PDisableChunking);

                // Certificate settings are read only for a secure mode, matching Save, which
                // writes them only in that case.
                if (Security != Security.None)
                {
                    Certificate = p.GetString(PCertificate);
                    if (p.Has(PPassphrase)) Passphrase = context.Decrypt(p.GetString(PPassphrase));
                    IgnoreCertificate = p.GetBoolean(PIgnoreServerCert);
                }
            }
            else
            {
                // EmailAddress and AutoDiscover are only read on this path.
                EmailAddress = p.GetString(PEmailAddress);
                // Overwrites the Timeout read above, so a missing key now gives 100.
                Timeout = p.GetString(PTimeout, DExchangeTimeout);
                AutoDiscover = p.GetBoolean(PAutoDiscover);
                IgnoreCertificate = p.GetBoolean(PIgnoreServerCert);

                // Exchange needs this done so we derive the EWS UseDefaultCredentials in the binder
                // versus the adapter
                var authType = p.GetString(PAuthType);
                // Raw AUTHTYPE text compared ignoring case; Save stores
                // WebDavAuthentication.Default under AUTHTYPE when EWSUseDefault is true so a
                // reload sets it again, and any other text gives false.
                if (authType.Equals("default", StringComparison.InvariantCultureIgnoreCase))
                {
                    EWSUseDefault = true;
                }
                else
                {
                    EWSUseDefault = false;
                }
            }





            // A missing PROXYTYPE gives Default, for which Save writes no proxy keys; the port is
            // read for every type, falling back to 1028.
            ProxyType = p.GetEnum<ProxyType>(PProxyType, ProxyType.Default);
            ProxyPort = p.GetString(PProxyPort, DProxyPort);

            // None and Default carry no server, so only an explicit proxy type reads one.
            if (ProxyType != ProxyType.None && ProxyType != ProxyType.Default)
            {
                ProxyServer = p.GetString(PProxyServer);

                if (ProxyType == ProxyType.Socks5 || ProxyType == ProxyType.Http)
                {
                    // Both keys must exist; a username without a password is not read at all.
                    if (p.Has(PProxyUsername) && p.Has(PProxyPassword))
                    {
                        ProxyUsername = p.GetString(PProxyUsername);
                        ProxyPassword = context.Decrypt(p.GetString(PProxyPassword));
                    }
                }
            }
        }

        public override void Save(AmlParam p, IContext context)
        {
            base.Save(p, context);

            // This is common between all protocols
            context.Info.Action.SetSessionName(p, SessionName);
            p.Set(PProtocolType, ProtocolType);


            if (ProtocolType == EmailProtocol.Smtp || ProtocolType == EmailProtocol.Pop3 || ProtocolType == EmailProtocol.Imap)
            {
                // Server and port are always written on this path, even when Port equals
                // DSmtpPort.
                p.Set(PServer, Server);
                p.Set(PPort, Port);
                if (DisableChunking) p.Set(PDisableChunking, DisableChunking);

                if (ProtocolType == EmailProtocol.Smtp)
                {
                    // Skipping credentials when SmtpUseAuth is off leaves USERNAME out, which is
                    // exactly what makes Load turn authentication off again.
                    if (SmtpUseAuth)
                    {
                        // Any AuthType other than Auto, compared ignoring case, is written and
                        // reloads as the same text.
                        if (!AuthType.Equals(DAuthType, StringComparison.InvariantCultureIgnoreCase))
                            p.Set(PAuthType, AuthType);
                        p.Set(PUsername, Username);
                        p.Set(PPassword, context.Encrypt(Password));

                    }
                }
                else
                {
                    // POP3 and IMAP have no auth toggle, so username and encrypted password are
                    // always stored.
                    if (!AuthType.Equals(DAuthType, StringComparison.InvariantCultureIgnoreCase))
                        p.Set(PAuthType, AuthType);
                    p.Set(PUsername, Username);
                    p.Set(PPassword, context.Encrypt(Password));
                }

                // Only IMAP stores a folder, and only a non-default one; since the comparison
                // ignores case, inbox is left out and reloads as Inbox.
                if (ProtocolType == EmailProtocol.Imap)
                {
                    if (!CurrentFolder.Equals(DCurrentFolder, StringComparison.InvariantCultureIgnoreCase))
                        p.Set(PCurrentFolder, CurrentFolder);
                }

                // This path compares with DTimeout, so 60 is left out.
                if (!Timeout.Equals(DTimeout, StringComparison.InvariantCultureIgnoreCase))
                    p.Set(PTimeout, Timeout);

                // SECURITY is written only when not None, Load's fallback, and the certificate
                // keys only inside it.
                if (Security != Security.None)
                {
                    p.Set(PSecurity, Security);
                    if (!string.IsNullOrEmpty(Certificate)) p.Set(PCertificate, Certificate);
                    if (!string.IsNullOrEmpty(Passphrase)) p.Set(PPassphrase, context.Encrypt(Passphrase));
                    if (IgnoreCertificate) p.Set(PIgnoreServerCert, IgnoreCertificate);
                }
            }
            else
            {
                if (ProtocolType == EmailProtocol.Webdav)
                {
                    p.Set(PEmailAddress, EmailAddress);

                    p.Set(PServer, Server);
                    if (HttpProtocol == HttpProtocol.Http) p.Set(PUseHttp, "yes");
                    // Basic is Load's fallback for the enum, so only other modes are written.
                    if (WebDavAuthentication != WebDavAuthentication.Basic) p.Set(PAuthType, WebDavAuthentication);
                    // Default authentication keeps no stored credentials, so username, password
                    // and domain are skipped.
                    if (WebDavAuthentication != WebDavAuthentication.Default)
                    {
                        p.Set(PUsername, Username);
                        p.Set(PPassword, context.Encrypt(Password));
                        p.Set(PDomainName, DomainName);
                    }

                    if (!CurrentFolder.Equals(DCurrentFolder, StringComparison.InvariantCultureIgnoreCase))
                        p.Set(PCurrentFolder, CurrentFolder);

                    // WebDAV compares with DExchangeTimeout, matching Load's re-read of TIMEOUT on
                    // this path.
                    if (!Timeout.Equals(DExchangeTimeout, StringComparison.InvariantCultureIgnoreCase))
                        p.Set(PTimeout, Timeout);
                }
                else
                {
                    p.Set(PEmailAddress, EmailAddress);
                    p.Set(PAutoDiscover, AutoDiscover);

                    // With AutoDiscover on, no server or USEHTTP is stored.
                    if (!AutoDiscover)
                    {
                        if (HttpProtocol == HttpProtocol.Http) p.Set(PUseHttp, "yes");
                        p.Set(PServer, Server);
                    }

                    if (IgnoreCertificate) p.Set(PIgnoreServerCert, IgnoreCertificate);
                    if (Impersonate) p.Set(PImpersonate, Impersonate);

                    // Stores either credentials with an optional domain or AUTHTYPE set to
                    // Default, not both.
                    if (!EWSUseDefault)
                    {
                        p.Set(PUsername, Username);
                        p.Set(PPassword, context.Encrypt(Password));

                        if (!String.IsNullOrWhiteSpace(DomainName))
                            p.Set(PDomainName, DomainName);
                    }
                    else
                    {
                        // Load recognises this only by comparing the stored AUTHTYPE text with
                        // default ignoring case, so this value is what restores EWSUseDefault on
                        // reload.
                        p.Set(PAuthType, WebDavAuthentication.Default);
                    }


                    if (!CurrentFolder.Equals(DCurrentFolder, StringComparison.InvariantCultureIgnoreCase))
                        p.Set(PCurrentFolder, CurrentFolder);

                    if (!Timeout.Equals(DExchangeTimeout, StringComparison.InvariantCultureIgnoreCase))
                        p.Set(PTimeout, Timeout);



                }


            }


            // Default, Load's fallback, writes no proxy keys at all; None writes only the type.
            if (ProxyType != ProxyType.Default)
            {
                p.Set(PProxyType, ProxyType);
                if (ProxyType != ProxyType.None)
                {
                    p.Set(PProxyServer, ProxyServer);

                    // Ordinal comparison: the port is left out only when it is exactly 1028.
                    if (!ProxyPort.Equals(DProxyPort))
                        p.Set(PProxyPort, ProxyPort);


                    // Credentials go out only for Socks5 and Http with a non-empty username,
                    // matching Load, which reads them only when both keys exist.
                    if (!String.IsNullOrEmpty(ProxyUsername) && (ProxyType == ProxyType.Socks5 || ProxyType == ProxyType.Http))
                    {
                        p.Set(PProxyUsername, ProxyUsername);
                        p.Set(PProxyPassword, context.Encrypt(ProxyPassword));
                    }
                }
            }

        }

        /// <summary>
        /// Splits an external EWS URL into protocol, server and email address. Splitting on colons
        /// and slashes with empty entries dropped turns scheme, host, one path segment and mailbox
        /// into four pieces: piece 0 becomes the protocol, 1 the server, 3 the email address, and 2
        /// is discarded. Null or blank input, a host with a port, extra path segments or any other
        /// count of pieces returns the new construct with none of these set.
        /// </summary>
        private static Constructs.EWSUrlConstruct BuildEWSUrlConstruct(string externalEWSUrl)
        {
            var ret = new Constructs.EWSUrlConstruct();
            if (!string.IsNullOrWhiteSpace(externalEWSUrl))
            {
                // Breaks down a URL of the form protocol://server/path/emailaddress
                string[] splitEWSUrl = externalEWSUrl.Split(new char[] { ':', '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (splitEWSUrl.Length == 4)
                {
                    // Falls back to Https when the scheme text does not convert.
                    ret.Protocol = splitEWSUrl[0].StringToEnum<HttpProtocol>(HttpProtocol.Https);
                    ret.Server = splitEWSUrl[1];
                    ret.EmailAddress = splitEWSUrl[3];
                }
            }
            return ret;
        }
        #endregion
    }
}

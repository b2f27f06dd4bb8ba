/*
 * Declares the option sets the email actions choose from: connection security, proxy kind,
 * protocols for getting and sending mail, Exchange object kinds, save and message-lookup modes,
 * HTTP scheme, WebDAV authentication, filter kind, comparison operator and time unit. Every member
 * outside Operator carries an EnumMarkup attribute that names a resource class and a Parameter
 * string, and some members also give a LabelResource key. The Slim enums repeat part of a fuller
 * enum with the same Parameter strings but different numeric values.
 */
namespace AutoMate.Plugins.Email.Actions
{
    using AutoMate.Resources.Plugins;
    using Email = AutoMate.Resources.Plugins.Email;
    using Common = AutoMate.Resources.Plugins.Common;

    /// <summary>
    /// Members take the values 0, 1 and 2 in declaration order, so reordering them changes any
    /// number that has been stored or cast.
    /// </summary>
    public enum Security
    {
        /// <summary>
        /// Only None sets a LabelResource here; Explicit and Implicit give just the resource class
        /// and Parameter.
        /// </summary>
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "none", LabelResource = "EnumLabelNoSecurity")]
        None,
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "explicit")]
        Explicit,
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "implicit")]
        Implicit
    }

    /// <summary>
    /// Default comes first, so it is value 0, which is what an uninitialized ProxyType field holds.
    /// </summary>
    public enum ProxyType
    {
        [EnumMarkup(ResourceClass = typeof(Common.R), Parameter = "default", LabelResource = "EnumLabelProxyDefault")]
        Default,
        [EnumMarkup(ResourceClass = typeof(Common.R), Parameter = "none", LabelResource = "EnumLabelProxyNone")]
        None,
        [EnumMarkup(ResourceClass = typeof(Common.R), Parameter = "socks4", LabelResource = "EnumLabelProxySocks4")]
        Socks4,
        [EnumMarkup(ResourceClass = typeof(Common.R), Parameter = "socks4a", LabelResource = "EnumLabelProxySocks4a")]
        Socks4a,
        [EnumMarkup(ResourceClass = typeof(Common.R), Parameter = "socks5", LabelResource = "EnumLabelProxySocks5")]
        Socks5,
        [EnumMarkup(ResourceClass = typeof(Common.R), Parameter = "http", LabelResource = "EnumLabelProxyHttp")]
        Http
    }

    /// <summary>
    /// Has the same Parameter strings as ProxyType's Default, None and Http, but Http is 2 here and
    /// 5 there, so casting 2 to ProxyType gives Socks4.
    /// </summary>
    public enum SlimProxyType
    {
        [EnumMarkup(ResourceClass = typeof(Common.R), Parameter = "default", LabelResource = "EnumLabelProxyDefault")]
        Default,
        [EnumMarkup(ResourceClass = typeof(Common.R), Parameter = "none", LabelResource = "EnumLabelProxyNone")]
        None,
        [EnumMarkup(ResourceClass = typeof(Common.R), Parameter = "http", LabelResource = "EnumLabelProxyHttp")]
        Http
    }

    /// <summary>
    /// The "webdav" and "ews" strings also appear in SendEmailProtocol and ExchangeProtocol with
    /// other values: Webdav is 2 here, 1 in SendEmailProtocol and 0 in ExchangeProtocol.
    /// </summary>
    public enum GetEmailProtocol
    {
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "pop3")]
        Pop3,
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "imap")]
        Imap,
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "webdav")]
        Webdav,
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "ews")]
        EWS
    }

    public enum SendEmailProtocol
    {
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "smtp")]
        Smtp,
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "webdav")]
        Webdav,
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "ews")]
        EWS
    }

    public enum ExchangeProtocol
    {
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "webdav")]
        Webdav,
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "ews")]
        EWS
    }

    public enum ExchangeObjectType
    {
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "appointment")]
        Appointment,
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "contact")]
        Contact,
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "email")]
        Email,
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "task")]
        Task
    }
    /// <summary>
    /// Email is dropped, so Task is 2 here but 3 in ExchangeObjectType.
    /// </summary>
    public enum SlimExchangeObjectType
    {
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "appointment")]
        Appointment,
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "contact")]
        Contact,
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "task")]
        Task
    }

    /// <summary>
    /// DoNotSave is 0, the default value; this is the type of the mode argument of
    /// ArchiveAllMessages.
    /// </summary>
    public enum SaveMode
    {
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "donotsave", LabelResource = "EnumLabelDoNotSave")]
        DoNotSave,
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "unique")]
        Unique,
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "overwrite")]
        Overwrite
    }

    /// <summary>
    /// These two modes match the two keys, a sequence number and a message ID, that
    /// IGetEmail.GetSingleMessages and DeleteSingleMessages take.
    /// </summary>
    public enum MessageMode
    {
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "id")]
        ID,
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "sequence")]
        Sequence
    }

    /// <summary>
    /// Https is listed first, so it is value 0 and the default.
    /// </summary>
    public enum HttpProtocol
    {
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "https")]
        Https,
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "http")]
        Http
    }

    public enum WebDavAuthentication
    {
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "basic")]
        Basic,
        /// <summary>
        /// This member's label key is EnumLabelDefault1, not the EnumLabelProxyDefault key that the
        /// proxy enums use.
        /// </summary>
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "default", LabelResource = "EnumLabelDefault1")]
        Default,
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "form")]
        Form
    }

    public enum FilterType
    {
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "custom")]
        Custom,
        [EnumMarkup(ResourceClass = typeof(Email.R), Parameter = "query")]
        Query
    }

    /// <summary>
    /// This is the only enum here with no EnumMarkup attributes, and its names use underscores.
    /// </summary>
    public enum Operator
    {
        Contains,
        Not_Contains,
        Equals,
        Less_Than,
        Greater_Than,
        Less_Than_Or_Equal_To,
        Greater_Than_Or_Equal_To
    }

    /// <summary>
    /// Takes its resources from the Common alias, as the proxy enums do, not from the Email alias.
    /// </summary>
    public enum Measure
    {
        [EnumMarkup(ResourceClass = typeof(Common.R), Parameter = "milliseconds")]
        Milliseconds,
        [EnumMarkup(ResourceClass = typeof(Common.R), Parameter = "seconds")]
        Seconds,
        [EnumMarkup(ResourceClass = typeof(Common.R), Parameter = "minutes")]
        Minutes,
        [EnumMarkup(ResourceClass = typeof(Common.R), Parameter = "hours")]
        Hours
    }
}

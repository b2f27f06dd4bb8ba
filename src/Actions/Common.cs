/*
 * Declares the enumerations shared by the email actions: protocol, priority and sensitivity
 * choices, a three-way filter, numeric error codes and the way an activity reaches its server.
 * Most members carry a markup attribute that names a resource class and a parameter string.
 * BoolFilter takes Yes and No from the common resources rather than the email ones.
 */
namespace AutoMate.Plugins.Email.Actions
{
    public enum EmailProtocol
    {
        [EnumMarkup(ResourceClass = typeof(Resources.Plugins.Email.R), Parameter = "smtp")]
        Smtp,
        [EnumMarkup(ResourceClass = typeof(Resources.Plugins.Email.R), Parameter = "pop3")]
        Pop3,
        [EnumMarkup(ResourceClass = typeof(Resources.Plugins.Email.R), Parameter = "imap")]
        Imap,
        [EnumMarkup(ResourceClass = typeof(Resources.Plugins.Email.R), Parameter = "webdav")]
        Webdav,
        [EnumMarkup(ResourceClass = typeof(Resources.Plugins.Email.R), Parameter = "ews")]
        EWS
    };

    public enum EmailPriority
    {
        [EnumMarkup(ResourceClass = typeof(Resources.Plugins.Email.R), Parameter = "low")]
        Low,
        [EnumMarkup(ResourceClass = typeof(Resources.Plugins.Email.R), Parameter = "normal")]
        Normal,
        [EnumMarkup(ResourceClass = typeof(Resources.Plugins.Email.R), Parameter = "high")]
        High
    }

    public enum EmailSensitivity
    {
        [EnumMarkup(ResourceClass = typeof(Resources.Plugins.Email.R), Parameter = "normal")]
        Normal,
        [EnumMarkup(ResourceClass = typeof(Resources.Plugins.Email.R), Parameter = "personal")]
        Personal,
        [EnumMarkup(ResourceClass = typeof(Resources.Plugins.Email.R), Parameter = "private")]
        Private,
        [EnumMarkup(ResourceClass = typeof(Resources.Plugins.Email.R), Parameter = "confidential")]
        Confidential
    }

    /// <summary>
    /// None has its own LabelResource entry in the email resources, while Yes and No use the shared
    /// common resource class. The filter can therefore leave a yes/no condition unset.
    /// </summary>
    public enum BoolFilter
    {
        [EnumMarkup(ResourceClass = typeof(Resources.Plugins.Email.R), LabelResource = "EnumLabelDoesNotMatter", Parameter = "none")]
        None,
        [EnumMarkup(ResourceClass = typeof(Resources.Plugins.Common.R), Parameter = "yes")]
        Yes,
        [EnumMarkup(ResourceClass = typeof(Resources.Plugins.Common.R), Parameter = "no")]
        No,
    }

    /// <summary>
    /// Every value is set explicitly and the numbers have gaps, for example 28015 to 28022, so a
    /// new member needs its own explicit value. ExchangeAction passes five of these codes to
    /// ActivityException when it declares its errors.
    /// </summary>
    public enum EmailErrors
    {
        FileNotExist = 28010,
        LogOnError = 28011,
        WrongUserName = 28012,
        WrongPassWord = 28013,
        ExceedLoginAttemps = 28014,
        UserNotLogOn = 28015,
        FileAlreadyExist = 28022,
        TimeOut = 28029,
        InvalidURI = 28034,
        UnauthorizedAccess = 28035,
        ExchangeFailed = 28036,
        ExchangeObjectNotFound = 28037,
        NoExchangeObjectsFound = 28038,
        HostNotFound = 28039,
        ConnectionRefused = 28040,
        CouldNotLogOnUser = 28041,
        MessageDoesNotExist = 28042,
        GetEmailFailed = 28043,
        SendEmailFailed = 28045,
        WrongFromEmail = 28046,
        InvalidCertificate = 28047,
        InvalidHostNameorIP = 28049,
        DefaultMailServerNotFound = 28050,
        FilesNotFound = 28051,
        AutoDiscoveryFailed = 28052,
        SessionNotValid = 28053,
        EmailFailed = 28054
    }

    /// <summary>
    /// The Exchange step descriptions test only for Host, which shows the email address. System and
    /// Session both fall to the branch that shows the session name.
    /// </summary>
    public enum ConnectionType
    {
        System,
        Host,
        Session
    }
}

// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data): its enumerations.
namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// These enumerations match the library's names, but some, such as ServiceError,
    /// WellKnownFolderName and MapiPropertyType, have fewer members here than in the library.
    /// </summary>
    public enum Importance { Low, Normal, High }

    public enum Sensitivity { Normal, Personal, Private, Confidential }

    public enum LegacyFreeBusyStatus { Free, Tentative, Busy, OOF, WorkingElsewhere, NoData }

    public enum SendInvitationsMode { SendToNone, SendOnlyToAll, SendToAllAndSaveCopy }

    public enum TaskStatus { NotStarted, InProgress, Completed, WaitingOnOthers, Deferred }

    public enum TaskMode { Normal, Request, RequestAccepted, RequestDeclined, Update, SelfDelegated }

    public enum AppointmentType { Single, Occurrence, Exception, RecurringMaster }

    public enum ExchangeVersion { Exchange2007_SP1, Exchange2010, Exchange2010_SP1, Exchange2010_SP2, Exchange2013 }

    public enum WellKnownFolderName
    {
        Root, MsgFolderRoot, Inbox, Drafts, SentItems, DeletedItems, Outbox, JunkEmail,
        Calendar, Contacts, Tasks, Notes, Journal
    }

    public enum EmailAddressKey { EmailAddress1, EmailAddress2, EmailAddress3 }

    public enum ImAddressKey { ImAddress1, ImAddress2, ImAddress3 }

    public enum PhoneNumberKey { BusinessPhone, HomePhone, MobilePhone, BusinessFax }

    public enum PhysicalAddressKey { Business, Home, Other }

    public enum FileAsMapping { None, SurnameCommaGivenName, GivenNameSpaceSurname }

    public enum ConnectingIdType { PrincipalName, SID, SmtpAddress }

    public enum BodyType { HTML, Text }

    public enum DefaultExtendedPropertySet { InternetHeaders }

    public enum MapiPropertyType { Binary, String }

    public enum BasePropertySet { IdOnly, FirstClassProperties }

    public enum SortDirection { Ascending, Descending }

    public enum FolderTraversal { Shallow, Deep }

    public enum LogicalOperator { And, Or }

    public enum DeleteMode { HardDelete, SoftDelete, MoveToDeletedItems }

    public enum SendCancellationsMode { SendToNone, SendOnlyToAll, SendToAllAndSaveCopy }

    public enum ConflictResolutionMode { NeverOverwrite, AutoResolve, AlwaysOverwrite }

    public enum SendInvitationsOrCancellationsMode
    {
        SendToNone, SendOnlyToAll, SendOnlyToChanged, SendToAllAndSaveCopy, SendToChangedAndSaveCopy
    }

    /// <summary>
    /// The library's ServiceError lists hundreds of response codes; this stub has only three.
    /// </summary>
    public enum ServiceError { ErrorInvalidRequest, ErrorItemNotFound, ErrorFolderNotFound }
}

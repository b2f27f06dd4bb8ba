// Stand-in for the WebDAV Exchange library's property names (Properties namespace): the schema names searched and returned.
namespace Independentsoft.Webdav.Exchange.Properties
{
    internal static class SchemaNs
    {
        internal const string D = "DAV:", H = "urn:schemas:httpmail:", M = "urn:schemas:mailheader:",
            C = "urn:schemas:calendar:", K = "urn:schemas:contacts:", X = "http://schemas.microsoft.com/mapi/",
            E = "http://schemas.microsoft.com/exchange/", O = "urn:schemas-microsoft-com:office:office#",
            T = "http://schemas.microsoft.com/mapi/proptag/";
        internal static PropertyName N(string ns, string name) => new PropertyName(name, ns);
    }

    public static class ItemProperty
    {
        public static readonly PropertyName ContentClass = SchemaNs.N(SchemaNs.D, "contentclass"),
            Subject = SchemaNs.N(SchemaNs.H, "subject"), Body = SchemaNs.N(SchemaNs.H, "textdescription"),
            HtmlDescription = SchemaNs.N(SchemaNs.H, "htmldescription"), Read = SchemaNs.N(SchemaNs.H, "read"),
            Keywords = SchemaNs.N(SchemaNs.O, "Keywords"), Sensitivity = SchemaNs.N(SchemaNs.E, "sensitivity"),
            BillingInformation = SchemaNs.N(SchemaNs.X, "billinginformation"), MileAge = SchemaNs.N(SchemaNs.X, "mileage"),
            CreationDate = SchemaNs.N(SchemaNs.D, "creationdate");
    }

    public static class MessageProperty
    {
        public static readonly PropertyName MessageID = SchemaNs.N(SchemaNs.M, "message-id"),
            FromEmail = SchemaNs.N(SchemaNs.H, "fromemail"), From = SchemaNs.N(SchemaNs.H, "from"),
            To = SchemaNs.N(SchemaNs.H, "to"), Cc = SchemaNs.N(SchemaNs.H, "cc"), Bcc = SchemaNs.N(SchemaNs.H, "bcc"),
            ReplyTo = SchemaNs.N(SchemaNs.H, "reply-to"),
            DateReceived = SchemaNs.N(SchemaNs.H, "datereceived"), XRef = SchemaNs.N(SchemaNs.M, "xref"),
            HasAttachment = SchemaNs.N(SchemaNs.H, "hasattachment"),
            AttachmentFileName = SchemaNs.N(SchemaNs.H, "attachmentfilename"),
            Importance = SchemaNs.N(SchemaNs.H, "importance"),
            RequestDeliveryReport = SchemaNs.N(SchemaNs.T, "x0023000B"), ReadReceipt = SchemaNs.N(SchemaNs.T, "x0029000B");
    }

    public static class MapiProperty
    {
        public static readonly PropertyName PR_TRANSPORT_MESSAGE_HEADERS = SchemaNs.N(SchemaNs.T, "x007D001E");
    }

    public static class AppointmentProperty
    {
        public static readonly PropertyName StartDate = SchemaNs.N(SchemaNs.C, "dtstart"), EndDate = SchemaNs.N(SchemaNs.C, "dtend"),
            Location = SchemaNs.N(SchemaNs.C, "location"), AllDayEvent = SchemaNs.N(SchemaNs.C, "alldayevent"),
            AllAttendees = SchemaNs.N(SchemaNs.X, "allattendees"), InstanceType = SchemaNs.N(SchemaNs.C, "instancetype"),
            BusyStatus = SchemaNs.N(SchemaNs.C, "busystatus"), IsMeetingRequest = SchemaNs.N(SchemaNs.X, "ismeeting"),
            Importance = MessageProperty.Importance, HasAttachment = MessageProperty.HasAttachment,
            Priority = SchemaNs.N(SchemaNs.H, "priority"), ReminderTime = SchemaNs.N(SchemaNs.X, "remindertime"),
            Resources = SchemaNs.N(SchemaNs.C, "resources"), ResponseRequested = SchemaNs.N(SchemaNs.C, "responserequested"),
            TimeZone = SchemaNs.N(SchemaNs.C, "timezone");
    }

    public static class TaskProperty
    {
        public static readonly PropertyName StartDate = SchemaNs.N(SchemaNs.X, "taskstartdate"),
            DueDate = SchemaNs.N(SchemaNs.X, "taskduedate"), IsComplete = SchemaNs.N(SchemaNs.X, "taskcomplete"),
            Owner = SchemaNs.N(SchemaNs.X, "taskowner"), Status = SchemaNs.N(SchemaNs.X, "taskstatus"),
            PercentComplete = SchemaNs.N(SchemaNs.X, "percentcomplete"), DateCompleted = SchemaNs.N(SchemaNs.X, "datecompleted"),
            Companies = SchemaNs.N(SchemaNs.X, "companies"), TotalWork = SchemaNs.N(SchemaNs.X, "totalwork"),
            ActualWork = SchemaNs.N(SchemaNs.X, "actualwork"), Priority = SchemaNs.N(SchemaNs.X, "priority"),
            To = MessageProperty.To, ReminderTime = AppointmentProperty.ReminderTime;
    }

    public static class ContactProperty
    {
        public static readonly PropertyName GivenName = SchemaNs.N(SchemaNs.K, "givenName"),
            MiddleName = SchemaNs.N(SchemaNs.K, "middlename"), Surname = SchemaNs.N(SchemaNs.K, "sn"),
            Organization = SchemaNs.N(SchemaNs.K, "o"), JobTitle = SchemaNs.N(SchemaNs.K, "title"),
            FileAs = SchemaNs.N(SchemaNs.K, "fileas"), Email1 = SchemaNs.N(SchemaNs.K, "email1"),
            TelephoneNumber = SchemaNs.N(SchemaNs.K, "telephoneNumber"), HomePhone = SchemaNs.N(SchemaNs.K, "homePhone"),
            Mobile = SchemaNs.N(SchemaNs.K, "mobile"), Department = SchemaNs.N(SchemaNs.K, "department"),
            Office = SchemaNs.N(SchemaNs.K, "roomnumber"), Profession = SchemaNs.N(SchemaNs.K, "profession"),
            Manager = SchemaNs.N(SchemaNs.K, "manager"), SecretaryName = SchemaNs.N(SchemaNs.K, "secretarycn"),
            SpouseName = SchemaNs.N(SchemaNs.K, "spousecn"), Birthday = SchemaNs.N(SchemaNs.K, "bday"),
            WeddingAnniversary = SchemaNs.N(SchemaNs.K, "weddinganniversary"), Street = SchemaNs.N(SchemaNs.K, "street"),
            City = SchemaNs.N(SchemaNs.K, "l"), State = SchemaNs.N(SchemaNs.K, "st"),
            PostalCode = SchemaNs.N(SchemaNs.K, "postalcode"), Country = SchemaNs.N(SchemaNs.K, "co"),
            HasAttachment = MessageProperty.HasAttachment, InstantMessengerAddress = SchemaNs.N(SchemaNs.K, "imaddress"),
            PersonalHomePage = SchemaNs.N(SchemaNs.K, "personalHomePage"),
            FacsimileTelephoneNumber = SchemaNs.N(SchemaNs.K, "facsimiletelephonenumber"),
            Nickname = SchemaNs.N(SchemaNs.K, "nickname");
    }
}

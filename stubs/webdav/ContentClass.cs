// Stand-in for the WebDAV Exchange library's item classes (ContentClass namespace): property bags keyed by schema name.
using System;
using System.Collections.Generic;
using Independentsoft.Webdav.Exchange.Properties;

namespace Independentsoft.Webdav.Exchange.ContentClass
{
    /// <summary>Holds an item's properties by full schema name; Url is set once the item is stored.</summary>
    public abstract class ContentItem
    {
        /// <summary>
        /// Property keys in this stub match without regard to case (OrdinalIgnoreCase), so
        /// "homeStreet" and "homestreet" are one key here. On the wire, WebDAV is different: each
        /// property is an XML element, and XML matches namespaces and names with case counted.
        /// </summary>
        internal Dictionary<string, object> Props = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal string Url;
        internal T G<T>(PropertyName p) => Props.TryGetValue(p.FullName, out object v) && v is T t ? t : default(T);
        internal void S(PropertyName p, object v)
        {
            if (v == null) Props.Remove(p.FullName);
            else Props[p.FullName] = v is DateTime d ? d.ToUniversalTime() : v;
        }
        internal static PropertyName N(string ns, string name) => new PropertyName(name, ns);
    }

    public class Message : ContentItem
    {
        internal static readonly PropertyName XMailerName = N(SchemaNs.M, "x-mailer");
        public string Subject { get => G<string>(ItemProperty.Subject); set => S(ItemProperty.Subject, value); }
        public string From { get => G<string>(MessageProperty.From); set => S(MessageProperty.From, value); }
        public string To { get => G<string>(MessageProperty.To); set => S(MessageProperty.To, value); }
        public string Cc { get => G<string>(MessageProperty.Cc); set => S(MessageProperty.Cc, value); }
        public string Bcc { get => G<string>(MessageProperty.Bcc); set => S(MessageProperty.Bcc, value); }
        public string ReplyTo { get => G<string>(MessageProperty.ReplyTo); set => S(MessageProperty.ReplyTo, value); }
        public string XMailer { get => G<string>(XMailerName); set => S(XMailerName, value); }
        public string HtmlBody { get => G<string>(ItemProperty.HtmlDescription); set => S(ItemProperty.HtmlDescription, value); }
        public string Body { get => G<string>(ItemProperty.Body); set => S(ItemProperty.Body, value); }
        public string[] Attachment { get; set; }
        public bool RequestDeliveryReport { get => G<bool>(MessageProperty.RequestDeliveryReport); set => S(MessageProperty.RequestDeliveryReport, value); }
        public bool ReadReceipt { get => G<bool>(MessageProperty.ReadReceipt); set => S(MessageProperty.ReadReceipt, value); }
        public Importance Importance { get => G<Importance>(MessageProperty.Importance); set => S(MessageProperty.Importance, value); }
        public Sensitivity Sensitivity { get => G<Sensitivity>(ItemProperty.Sensitivity); set => S(ItemProperty.Sensitivity, value); }
    }

    public class Appointment : ContentItem
    {
        internal static readonly PropertyName Recurring = N(SchemaNs.X, "isrecurring"),
            Offset = N(SchemaNs.C, "reminderoffset"), Status = N(SchemaNs.C, "meetingstatus");
        public string Subject { get => G<string>(ItemProperty.Subject); set => S(ItemProperty.Subject, value); }
        public string Location { get => G<string>(AppointmentProperty.Location); set => S(AppointmentProperty.Location, value); }
        public string Body { get => G<string>(ItemProperty.Body); set => S(ItemProperty.Body, value); }
        public string To { get => G<string>(MessageProperty.To); set => S(MessageProperty.To, value); }
        public string Resources { get => G<string>(AppointmentProperty.Resources); set => S(AppointmentProperty.Resources, value); }
        public DateTime StartDate { get => G<DateTime>(AppointmentProperty.StartDate); set => S(AppointmentProperty.StartDate, value); }
        public DateTime EndDate { get => G<DateTime>(AppointmentProperty.EndDate); set => S(AppointmentProperty.EndDate, value); }
        public bool AllDayEvent { get => G<bool>(AppointmentProperty.AllDayEvent); set => S(AppointmentProperty.AllDayEvent, value); }
        public bool ResponseRequested { get => G<bool>(AppointmentProperty.ResponseRequested); set => S(AppointmentProperty.ResponseRequested, value); }
        public bool IsRecurring { get => G<bool>(Recurring); set => S(Recurring, value); }
        public BusyStatus BusyStatus { get => G<BusyStatus>(AppointmentProperty.BusyStatus); set => S(AppointmentProperty.BusyStatus, value); }
        public long ReminderOffset { get => G<long>(Offset); set => S(Offset, value); }
        public Importance Importance { get => G<Importance>(AppointmentProperty.Importance); set => S(AppointmentProperty.Importance, value); }
        public Sensitivity Sensitivity { get => G<Sensitivity>(ItemProperty.Sensitivity); set => S(ItemProperty.Sensitivity, value); }
        public string[] Keywords { get => G<string[]>(ItemProperty.Keywords); set => S(ItemProperty.Keywords, value); }
        public string[] Attachment { get; set; }
        public MeetingStatus MeetingStatus { get => G<MeetingStatus>(Status); set => S(Status, value); }
    }

    public class Task : ContentItem
    {
        static readonly PropertyName commonStart = N(SchemaNs.X, "commonstart"), commonEnd = N(SchemaNs.X, "commonend"),
            reminderSet = N(SchemaNs.X, "reminderset");
        public string Subject { get => G<string>(ItemProperty.Subject); set => S(ItemProperty.Subject, value); }
        public string Body { get => G<string>(ItemProperty.Body); set => S(ItemProperty.Body, value); }
        public string To { get => G<string>(TaskProperty.To); set => S(TaskProperty.To, value); }
        public string MileAge { get => G<string>(ItemProperty.MileAge); set => S(ItemProperty.MileAge, value); }
        public string BillingInformation { get => G<string>(ItemProperty.BillingInformation); set => S(ItemProperty.BillingInformation, value); }
        public TaskStatus Status { get => G<TaskStatus>(TaskProperty.Status); set => S(TaskProperty.Status, value); }
        public DateTime StartDate { get => G<DateTime>(TaskProperty.StartDate); set => S(TaskProperty.StartDate, value); }
        public DateTime CommonStart { get => G<DateTime>(commonStart); set => S(commonStart, value); }
        public DateTime DueDate { get => G<DateTime>(TaskProperty.DueDate); set => S(TaskProperty.DueDate, value); }
        public DateTime CommonEnd { get => G<DateTime>(commonEnd); set => S(commonEnd, value); }
        public DateTime ReminderTime { get => G<DateTime>(TaskProperty.ReminderTime); set => S(TaskProperty.ReminderTime, value); }
        public DateTime DateCompleted { get => G<DateTime>(TaskProperty.DateCompleted); set => S(TaskProperty.DateCompleted, value); }
        public bool ReminderSet { get => G<bool>(reminderSet); set => S(reminderSet, value); }
        public Importance Priority { get => G<Importance>(TaskProperty.Priority); set => S(TaskProperty.Priority, value); }
        public Sensitivity Sensitivity { get => G<Sensitivity>(ItemProperty.Sensitivity); set => S(ItemProperty.Sensitivity, value); }
        public string[] Keywords { get => G<string[]>(ItemProperty.Keywords); set => S(ItemProperty.Keywords, value); }
        public string[] Attachment { get; set; }
        public string[] Companies { get => G<string[]>(TaskProperty.Companies); set => S(TaskProperty.Companies, value); }
        public int TotalWork { get => G<int>(TaskProperty.TotalWork); set => S(TaskProperty.TotalWork, value); }
        public int ActualWork { get => G<int>(TaskProperty.ActualWork); set => S(TaskProperty.ActualWork, value); }
        public float PercentComplete { get => G<float>(TaskProperty.PercentComplete); set => S(TaskProperty.PercentComplete, value); }
    }

    public class Contact : ContentItem
    {
        internal static readonly PropertyName FileAsId = N(SchemaNs.K, "fileasid");
        static readonly PropertyName email2 = N(SchemaNs.K, "email2"), email3 = N(SchemaNs.K, "email3"),
            homeStreet = N(SchemaNs.K, "homeStreet"), homeCity = N(SchemaNs.K, "homeCity"), homeState = N(SchemaNs.K, "homeState"),
            homePostalCode = N(SchemaNs.K, "homePostalCode"), homeCountry = N(SchemaNs.K, "homeCountry"),
            otherStreet = N(SchemaNs.K, "otherstreet"), otherCity = N(SchemaNs.K, "othercity"), otherState = N(SchemaNs.K, "otherstate"),
            otherPostalCode = N(SchemaNs.K, "otherpostalcode"), otherCountry = N(SchemaNs.K, "othercountry");
        public string GivenName { get => G<string>(ContactProperty.GivenName); set => S(ContactProperty.GivenName, value); }
        public string MiddleName { get => G<string>(ContactProperty.MiddleName); set => S(ContactProperty.MiddleName, value); }
        public string Surname { get => G<string>(ContactProperty.Surname); set => S(ContactProperty.Surname, value); }
        public string Body { get => G<string>(ItemProperty.Body); set => S(ItemProperty.Body, value); }
        public string Email1 { get => G<string>(ContactProperty.Email1); set => S(ContactProperty.Email1, value); }
        public string Email2 { get => G<string>(email2); set => S(email2, value); }
        public string Email3 { get => G<string>(email3); set => S(email3, value); }
        public string InstantMessengerAddress { get => G<string>(ContactProperty.InstantMessengerAddress); set => S(ContactProperty.InstantMessengerAddress, value); }
        public string PersonalHomePage { get => G<string>(ContactProperty.PersonalHomePage); set => S(ContactProperty.PersonalHomePage, value); }
        public string TelephoneNumber { get => G<string>(ContactProperty.TelephoneNumber); set => S(ContactProperty.TelephoneNumber, value); }
        public string HomePhone { get => G<string>(ContactProperty.HomePhone); set => S(ContactProperty.HomePhone, value); }
        public string Mobile { get => G<string>(ContactProperty.Mobile); set => S(ContactProperty.Mobile, value); }
        public string FacsimileTelephoneNumber { get => G<string>(ContactProperty.FacsimileTelephoneNumber); set => S(ContactProperty.FacsimileTelephoneNumber, value); }
        public string Street { get => G<string>(ContactProperty.Street); set => S(ContactProperty.Street, value); }
        public string City { get => G<string>(ContactProperty.City); set => S(ContactProperty.City, value); }
        public string State { get => G<string>(ContactProperty.State); set => S(ContactProperty.State, value); }
        public string PostalCode { get => G<string>(ContactProperty.PostalCode); set => S(ContactProperty.PostalCode, value); }
        public string Country { get => G<string>(ContactProperty.Country); set => S(ContactProperty.Country, value); }
        public string HomeStreet { get => G<string>(homeStreet); set => S(homeStreet, value); }
        public string HomeCity { get => G<string>(homeCity); set => S(homeCity, value); }
        public string HomeState { get => G<string>(homeState); set => S(homeState, value); }
        public string HomePostalCode { get => G<string>(homePostalCode); set => S(homePostalCode, value); }
        public string HomeCountry { get => G<string>(homeCountry); set => S(homeCountry, value); }
        public string OtherStreet { get => G<string>(otherStreet); set => S(otherStreet, value); }
        public string OtherCity { get => G<string>(otherCity); set => S(otherCity, value); }
        public string OtherState { get => G<string>(otherState); set => S(otherState, value); }
        public string OtherPostalCode { get => G<string>(otherPostalCode); set => S(otherPostalCode, value); }
        public string OtherCountry { get => G<string>(otherCountry); set => S(otherCountry, value); }
        public string Organization { get => G<string>(ContactProperty.Organization); set => S(ContactProperty.Organization, value); }
        public string SecretaryName { get => G<string>(ContactProperty.SecretaryName); set => S(ContactProperty.SecretaryName, value); }
        public string Department { get => G<string>(ContactProperty.Department); set => S(ContactProperty.Department, value); }
        public string JobTitle { get => G<string>(ContactProperty.JobTitle); set => S(ContactProperty.JobTitle, value); }
        public string Manager { get => G<string>(ContactProperty.Manager); set => S(ContactProperty.Manager, value); }
        public string Office { get => G<string>(ContactProperty.Office); set => S(ContactProperty.Office, value); }
        public string Profession { get => G<string>(ContactProperty.Profession); set => S(ContactProperty.Profession, value); }
        public string SpouseName { get => G<string>(ContactProperty.SpouseName); set => S(ContactProperty.SpouseName, value); }
        public string Nickname { get => G<string>(ContactProperty.Nickname); set => S(ContactProperty.Nickname, value); }
        public FileAsMappingID FileAsID { get => G<FileAsMappingID>(FileAsId); set => S(FileAsId, value); }
        public DateTime Birthday { get => G<DateTime>(ContactProperty.Birthday); set => S(ContactProperty.Birthday, value); }
        public DateTime WeddingAnniversary { get => G<DateTime>(ContactProperty.WeddingAnniversary); set => S(ContactProperty.WeddingAnniversary, value); }
        public string[] Keywords { get => G<string[]>(ItemProperty.Keywords); set => S(ItemProperty.Keywords, value); }
    }
}

// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data): items (message, appointment, task, contact) and their value types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using MimeKit;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// An item. The store keeps its own copy of each saved item; Bind and FindItems hand out copies,
    /// and only Save, Update, Move, Delete and sending change the store.
    /// </summary>
    public class Item
    {
        internal string ParentKey;
        internal long Seq;
        internal DateTime? SentAt;
        /// <summary>The message as stored, kept when a bind asks for another body type.</summary>
        internal MimeMessage StoredMime;
        internal Dictionary<string, KeyValuePair<ExtendedPropertyDefinition, object>> Extended =
            new Dictionary<string, KeyValuePair<ExtendedPropertyDefinition, object>>();

        internal Item(ExchangeService service) { Service = service; }

        public ExchangeService Service { get; private set; }
        public ItemId Id { get; internal set; }
        public string Subject { get; set; }
        public MessageBody Body { get; set; }
        public Importance Importance { get; set; } = Importance.Normal;
        public Sensitivity Sensitivity { get; set; } = Sensitivity.Normal;
        public StringList Categories { get; private set; } = new StringList();
        public AttachmentCollection Attachments { get; private set; } = new AttachmentCollection();
        public bool HasAttachments => Attachments.Count > 0;
        public DateTime DateTimeCreated { get; internal set; }
        public DateTime DateTimeReceived { get; internal set; }
        public InternetMessageHeaderCollection InternetMessageHeaders { get; internal set; } = new InternetMessageHeaderCollection();
        /// <summary>The item as an RFC 822 (.eml) message, as stored whatever body type was asked for.</summary>
        public MimeContent MimeContent
        {
            // This is built from the item on every read, even when the bind did not ask for it; in
            // EWS, MimeContent must be requested in the property set, or reading it throws.
            get
            {
                using (var stream = new MemoryStream())
                {
                    (StoredMime ?? ToMime()).WriteTo(stream);
                    return new MimeContent("UTF-8", stream.ToArray());
                }
            }
        }

        public static Item Bind(ExchangeService service, ItemId id) => BindAs<Item>(service, id, null);

        internal static T BindAs<T>(ExchangeService service, ItemId id, PropertySet propertySet) where T : Item
        {
            lock (MailStore.Sync)
            {
                Item found = service.Box().Find(id);
                if (!(found is T))
                    throw new ServiceLocalException("The item type returned by the service (" + found.GetType().Name + ") isn't compatible with the requested item type (" + typeof(T).Name + ").");
                var item = (T)found.CloneFor(service);
                if (propertySet != null && item.Body != null && item.Body.BodyType == BodyType.HTML)
                {
                    foreach (var def in propertySet.Properties.OfType<ExtendedPropertyDefinition>().Where(d => d.Tag == 0x1013))
                        item.Extended[def.Key] = new KeyValuePair<ExtendedPropertyDefinition, object>(def, Encoding.UTF8.GetBytes(item.Body.Text ?? ""));
                    if (propertySet.RequestedBodyType == BodyType.Text)
                    {
                        item.StoredMime = found.ToMime();
                        item.Body = new MessageBody(BodyType.Text, HtmlToText(item.Body.Text));
                    }
                }
                return item;
            }
        }

        /// <summary>Saves a new item into the folder.</summary>
        public void Save(FolderId parentFolderId)
        {
            if (Id != null) throw new ServiceLocalException("This operation can't be performed because this service object already has an ID.");
            lock (MailStore.Sync)
            {
                Mailbox box = Service.Box();
                string folder = box.Resolve(parentFolderId);
                BeforeSave(box);
                Id = new ItemId(MailStore.NewId("item"));
                ParentKey = folder;
                DateTimeCreated = DateTimeReceived = MailStore.Stamp();
                Seq = MailStore.NextSeq();
                box.Items[Id.UniqueId] = CloneFor(null);
            }
        }

        /// <summary>Writes this copy's values over the stored item (any conflict mode: last writer wins).</summary>
        public void Update(ConflictResolutionMode conflictResolutionMode)
        {
            // The conflict mode is ignored here. EWS checks it against the item's change key, so
            // NeverOverwrite fails on a stale copy.
            lock (MailStore.Sync)
            {
                Mailbox box = Service.Box();
                Item stored = box.Find(Id);
                BeforeSave(box);
                ParentKey = stored.ParentKey;
                var copy = CloneFor(null);
                copy.DateTimeCreated = stored.DateTimeCreated;
                copy.DateTimeReceived = stored.DateTimeReceived;
                copy.Seq = stored.Seq;
                box.Items[Id.UniqueId] = copy;
            }
        }

        /// <summary>MoveToDeletedItems moves the item to Deleted Items (from there, it is removed); other modes remove it.</summary>
        public void Delete(DeleteMode deleteMode)
        {
            // SoftDelete removes the item outright in this stub, whereas Exchange keeps a
            // soft-deleted item in Recoverable Items.
            lock (MailStore.Sync)
            {
                Mailbox box = Service.Box();
                Item stored = box.Find(Id);
                string deleted = box.WellKnownKey(WellKnownFolderName.DeletedItems);
                if (deleteMode == DeleteMode.MoveToDeletedItems && stored.ParentKey != deleted)
                    stored.ParentKey = ParentKey = deleted;
                else
                    box.Items.Remove(Id.UniqueId);
            }
        }

        /// <summary>
        /// This returns the same object, keeping its Id. In EWS, Move returns the item in its new
        /// folder, and that item has a new Id.
        /// </summary>
        public Item Move(FolderId destinationFolderId)
        {
            lock (MailStore.Sync)
            {
                Mailbox box = Service.Box();
                Item stored = box.Find(Id);
                stored.ParentKey = ParentKey = box.Resolve(destinationFolderId);
                return this;
            }
        }

        public void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value) =>
            Extended[extendedPropertyDefinition.Key] = new KeyValuePair<ExtendedPropertyDefinition, object>(extendedPropertyDefinition, value);

        /// <summary>
        /// Extended properties are present when set on the item or, for the HTML body (tag 0x1013),
        /// when the bind asked for it; schema properties are present when they have a value.
        /// </summary>
        public bool TryGetProperty(PropertyDefinitionBase propertyDefinition, out object value)
        {
            value = propertyDefinition.GetValue(this);
            return value != null;
        }

        internal object ExtendedValue(string key) => Extended.TryGetValue(key, out var entry) ? entry.Value : null;

        internal virtual void BeforeSave(Mailbox box) { }

        internal Item CloneFor(ExchangeService service)
        {
            var copy = (Item)MemberwiseClone();
            copy.Service = service;
            copy.StoredMime = null;
            copy.Categories = new StringList(Categories);
            copy.Attachments = new AttachmentCollection(Attachments);
            copy.InternetMessageHeaders = new InternetMessageHeaderCollection(InternetMessageHeaders);
            copy.Extended = new Dictionary<string, KeyValuePair<ExtendedPropertyDefinition, object>>(Extended);
            copy.CopyCollections();
            return copy;
        }

        internal virtual void CopyCollections() { }

        internal MimeMessage ToMime()
        {
            var m = new MimeMessage();
            if (this is EmailMessage e)
            {
                if (e.From != null) m.From.Add(e.From.ToMailbox());
                m.To.AddRange(e.ToRecipients.Select(a => a.ToMailbox()));
                m.Cc.AddRange(e.CcRecipients.Select(a => a.ToMailbox()));
                m.ReplyTo.AddRange(e.ReplyTo.Select(a => a.ToMailbox()));
                if (!string.IsNullOrEmpty(e.InternetMessageId)) m.MessageId = e.InternetMessageId.Trim('<', '>');
                if (e.IsReadReceiptRequested && e.From != null) m.Headers.Add("Disposition-Notification-To", e.From.Address);
            }
            m.Subject = Subject ?? "";
            m.Date = SentAt ?? (DateTimeCreated == default ? DateTime.Now : DateTimeCreated);
            if (Importance != Importance.Normal) m.Importance = Importance == Importance.High ? MessageImportance.High : MessageImportance.Low;
            if (Sensitivity != Sensitivity.Normal) m.Headers.Add("Sensitivity", Sensitivity == Sensitivity.Confidential ? "Company-Confidential" : Sensitivity.ToString());
            foreach (var entry in Extended.Values.Where(x => x.Key.PropertySet == DefaultExtendedPropertySet.InternetHeaders))
                m.Headers.Add(entry.Key.Name, Convert.ToString(entry.Value) ?? "");
            var body = new BodyBuilder();
            if (Body?.BodyType == BodyType.HTML) body.HtmlBody = Body.Text ?? "";
            else body.TextBody = Body?.Text ?? "";
            foreach (Attachment a in Attachments)
            {
                if (a is FileAttachment f) body.Attachments.Add(a.Name ?? "attachment", f.Content ?? new byte[0]);
                else if (a is ItemAttachment i && i.Item != null)
                    body.Attachments.Add(new MessagePart { Message = i.Item.ToMime(), ContentDisposition = new ContentDisposition(ContentDisposition.Attachment) { FileName = a.Name } });
            }
            m.Body = body.ToMessageBody();
            return m;
        }

        internal static string HtmlToText(string html)
        {
            if (string.IsNullOrEmpty(html)) return html;
            string s = Regex.Replace(html, @"<(script|style)[^>]*>.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"<br\s*/?>|</p\s*>|</div\s*>|</tr\s*>|</h\d\s*>|</li\s*>", "\n", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"<[^>]*>", "");
            return WebUtility.HtmlDecode(s).Trim();
        }
    }

    public class EmailMessage : Item
    {
        public EmailMessage(ExchangeService service) : base(service) { }

        public EmailAddress From { get; set; }
        public EmailAddressCollection ToRecipients { get; private set; } = new EmailAddressCollection();
        public EmailAddressCollection CcRecipients { get; private set; } = new EmailAddressCollection();
        public EmailAddressCollection BccRecipients { get; private set; } = new EmailAddressCollection();
        public EmailAddressCollection ReplyTo { get; private set; } = new EmailAddressCollection();
        public bool IsRead { get; set; }
        public bool IsDeliveryReceiptRequested { get; set; }
        public bool IsReadReceiptRequested { get; set; }
        public string InternetMessageId { get; internal set; }

        public static EmailMessage Bind(ExchangeService service, ItemId id, PropertySet propertySet) => BindAs<EmailMessage>(service, id, propertySet);

        /// <summary>
        /// Sends the message: each To/Cc/Bcc address gets a copy in the Inbox of its mailbox on the
        /// same server (Bcc hidden, unread), and the sender keeps a read copy in Sent Items.
        /// </summary>
        public void SendAndSaveCopy()
        {
            // Recipients outside this store get no copy. A draft this object was saved as stays in
            // its folder, because delivery makes new items. EWS sends to any address and moves a
            // saved draft into Sent Items.
            lock (MailStore.Sync)
            {
                Mailbox box = Service.Box();
                var recipients = ToRecipients.Concat(CcRecipients).Concat(BccRecipients).ToList();
                if (recipients.Count == 0)
                    throw new ServiceResponseException("At least one recipient is required.");
                if (recipients.Any(r => MailStore.DomainOf(r.Address) == null))
                    throw new ServiceResponseException("One or more recipients are invalid.");
                if (From == null || string.IsNullOrWhiteSpace(From.Address)) From = new EmailAddress(box.Address);
                BeforeSave(box);
                InternetMessageId = "<" + Guid.NewGuid().ToString("N") + "@" + MailStore.DomainOf(box.Address) + ">";
                SentAt = DateTime.Now;
                MimeMessage mime = ToMime();
                InternetMessageHeaders = new InternetMessageHeaderCollection(
                    mime.Headers.Concat(mime.Body.Headers).Select(h => new InternetMessageHeader(h.Field, h.Value)));
                var bcc = BccRecipients;
                foreach (string address in recipients.Select(r => r.Address.Trim().ToLowerInvariant()).Distinct())
                {
                    BccRecipients = new EmailAddressCollection();
                    Deliver(MailStore.Get(address), WellKnownFolderName.Inbox, false);
                }
                BccRecipients = bcc;
                Deliver(box, WellKnownFolderName.SentItems, true);
            }
        }

        void Deliver(Mailbox box, WellKnownFolderName folder, bool isRead)
        {
            var copy = (EmailMessage)CloneFor(null);
            copy.Id = new ItemId(MailStore.NewId("item"));
            copy.ParentKey = box.WellKnownKey(folder);
            copy.DateTimeCreated = copy.DateTimeReceived = MailStore.Stamp();
            copy.Seq = MailStore.NextSeq();
            copy.IsRead = isRead;
            box.Items[copy.Id.UniqueId] = copy;
        }

        internal override void BeforeSave(Mailbox box)
        {
            From?.FillName();
            foreach (var c in new[] { ToRecipients, CcRecipients, BccRecipients, ReplyTo }) c.FillNames();
        }

        internal override void CopyCollections()
        {
            From = From?.Copy();
            ToRecipients = new EmailAddressCollection(ToRecipients);
            CcRecipients = new EmailAddressCollection(CcRecipients);
            BccRecipients = new EmailAddressCollection(BccRecipients);
            ReplyTo = new EmailAddressCollection(ReplyTo);
        }
    }

    public class Appointment : Item
    {
        public Appointment(ExchangeService service) : base(service) { }

        public string Location { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool IsAllDayEvent { get; set; }
        public LegacyFreeBusyStatus LegacyFreeBusyStatus { get; set; } = LegacyFreeBusyStatus.Busy;
        public int ReminderMinutesBeforeStart { get; set; } = 15;
        public bool IsResponseRequested { get; set; } = true;
        public bool AllowNewTimeProposal { get; set; } = true;
        public AttendeeCollection RequiredAttendees { get; private set; } = new AttendeeCollection();
        public AttendeeCollection OptionalAttendees { get; private set; } = new AttendeeCollection();
        public AttendeeCollection Resources { get; private set; } = new AttendeeCollection();
        public bool IsMeeting => RequiredAttendees.Count + OptionalAttendees.Count + Resources.Count > 0;
        /// <summary>Items saved through this API are Single; recurring series are not made here.</summary>
        public AppointmentType AppointmentType { get; internal set; } = AppointmentType.Single;

        public static new Appointment Bind(ExchangeService service, ItemId id) => BindAs<Appointment>(service, id, null);
        public static Appointment Bind(ExchangeService service, ItemId id, PropertySet propertySet) => BindAs<Appointment>(service, id, propertySet);

        /// <summary>Saves into the folder; no invitations are delivered.</summary>
        public void Save(FolderId destinationFolderId, SendInvitationsMode sendInvitationsMode) => Save(destinationFolderId);

        /// <summary>
        /// Here and in Save above, the invitations mode is ignored and nothing is sent. EWS sends
        /// meeting requests or updates to attendees as the mode asks.
        /// </summary>
        public void Update(ConflictResolutionMode conflictResolutionMode, SendInvitationsOrCancellationsMode sendInvitationsOrCancellationsMode) =>
            Update(conflictResolutionMode);

        /// <summary>
        /// The cancellations mode is ignored, and CancelMeeting below drops its message text. EWS
        /// sends cancellation messages to the attendees.
        /// </summary>
        public void Delete(DeleteMode deleteMode, SendCancellationsMode sendCancellationsMode) => Delete(deleteMode);

        /// <summary>Cancels the meeting: it leaves its folder for Deleted Items.</summary>
        public void CancelMeeting(string cancellationMessageText) => Delete(DeleteMode.MoveToDeletedItems);

        internal override void BeforeSave(Mailbox box)
        {
            if (End < Start) throw new ServiceResponseException("EndDate is earlier than StartDate");
            foreach (var c in new[] { RequiredAttendees, OptionalAttendees, Resources }) c.FillNames();
        }

        internal override void CopyCollections()
        {
            RequiredAttendees = new AttendeeCollection(RequiredAttendees);
            OptionalAttendees = new AttendeeCollection(OptionalAttendees);
            Resources = new AttendeeCollection(Resources);
        }
    }

    public class Task : Item
    {
        internal DateTime? reminderDueBy;

        public Task(ExchangeService service) : base(service) { }

        public TaskStatus Status { get; set; }
        public double PercentComplete { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? DueDate { get; set; }
        /// <summary>Set when the task is saved as completed.</summary>
        public DateTime? CompleteDate { get; internal set; }
        public int? TotalWork { get; set; }
        public int? ActualWork { get; set; }
        public string Mileage { get; set; }
        public string BillingInformation { get; set; }
        public bool IsReminderSet { get; set; }
        /// <summary>Throws when no reminder time was ever set.</summary>
        public DateTime ReminderDueBy
        {
            get => reminderDueBy ?? throw new ServiceLocalException("ReminderDueBy has no value.");
            set => reminderDueBy = value;
        }
        /// <summary>The mailbox that saved the task.</summary>
        public string Owner { get; internal set; }
        public bool IsComplete => Status == TaskStatus.Completed;
        public TaskMode Mode { get; internal set; } = TaskMode.Normal;
        public StringList Contacts { get; private set; } = new StringList();
        public StringList Companies { get; private set; } = new StringList();

        public static new Task Bind(ExchangeService service, ItemId id) => BindAs<Task>(service, id, null);
        public static Task Bind(ExchangeService service, ItemId id, PropertySet propertySet) => BindAs<Task>(service, id, propertySet);

        internal override void BeforeSave(Mailbox box)
        {
            if (PercentComplete < 0 || PercentComplete > 100) throw new ServiceResponseException("PercentComplete must be between 0 and 100.");
            if (PercentComplete == 100) Status = TaskStatus.Completed;
            if (Status == TaskStatus.Completed) { PercentComplete = 100; CompleteDate = CompleteDate ?? DateTime.Now; }
            else CompleteDate = null;
            if (Owner == null) Owner = box.Address;
        }

        internal override void CopyCollections()
        {
            Contacts = new StringList(Contacts);
            Companies = new StringList(Companies);
        }
    }

    public class Contact : Item
    {
        public Contact(ExchangeService service) : base(service) { }

        public string GivenName { get; set; }
        public string MiddleName { get; set; }
        public string Surname { get; set; }
        public string NickName { get; set; }
        public string JobTitle { get; set; }
        public string CompanyName { get; set; }
        public string Department { get; set; }
        public string OfficeLocation { get; set; }
        public string Profession { get; set; }
        public string Manager { get; set; }
        public string AssistantName { get; set; }
        public string SpouseName { get; set; }
        public string BusinessHomePage { get; set; }
        public DateTime? Birthday { get; set; }
        public DateTime? WeddingAnniversary { get; set; }
        /// <summary>Worked out from FileAsMapping and the name parts when the contact is saved.</summary>
        public string FileAs { get; set; }
        public FileAsMapping FileAsMapping { get; set; }
        public CompleteName CompleteName => new CompleteName(this);
        public IndexedEntries<EmailAddressKey, EmailAddress> EmailAddresses { get; private set; } = new IndexedEntries<EmailAddressKey, EmailAddress>();
        public IndexedEntries<ImAddressKey, string> ImAddresses { get; private set; } = new IndexedEntries<ImAddressKey, string>();
        public IndexedEntries<PhoneNumberKey, string> PhoneNumbers { get; private set; } = new IndexedEntries<PhoneNumberKey, string>();
        public IndexedEntries<PhysicalAddressKey, PhysicalAddressEntry> PhysicalAddresses { get; private set; } = new IndexedEntries<PhysicalAddressKey, PhysicalAddressEntry>();

        public static new Contact Bind(ExchangeService service, ItemId id) => BindAs<Contact>(service, id, null);
        public static Contact Bind(ExchangeService service, ItemId id, PropertySet propertySet) => BindAs<Contact>(service, id, propertySet);

        internal override void BeforeSave(Mailbox box)
        {
            string given = GivenName?.Trim(), sur = Surname?.Trim();
            if (FileAsMapping == FileAsMapping.SurnameCommaGivenName)
                FileAs = string.IsNullOrEmpty(sur) ? given : string.IsNullOrEmpty(given) ? sur : sur + ", " + given;
            else if (FileAsMapping == FileAsMapping.GivenNameSpaceSurname || string.IsNullOrEmpty(FileAs))
                FileAs = string.Join(" ", new[] { given, sur }.Where(s => !string.IsNullOrEmpty(s)));
        }

        internal override void CopyCollections()
        {
            EmailAddresses = EmailAddresses.Copy(a => a?.Copy());
            ImAddresses = ImAddresses.Copy(s => s);
            PhoneNumbers = PhoneNumbers.Copy(s => s);
            PhysicalAddresses = PhysicalAddresses.Copy(p => p?.Copy());
        }
    }

    public sealed class CompleteName
    {
        internal CompleteName(Contact c) =>
            FullName = string.Join(" ", new[] { c.GivenName, c.MiddleName, c.Surname }.Select(s => s?.Trim()).Where(s => !string.IsNullOrEmpty(s)));
        public string FullName { get; }
    }

    /// <summary>Contact entries by key (e-mail, IM, phone, postal). Reading a missing key throws.</summary>
    public sealed class IndexedEntries<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> entries = new Dictionary<TKey, TValue>();

        public TValue this[TKey key]
        {
            get => entries.TryGetValue(key, out TValue v) ? v : throw new KeyNotFoundException("No entry for " + key + ".");
            set => entries[key] = value;
        }

        public bool TryGetValue(TKey key, out TValue value) => entries.TryGetValue(key, out value);

        internal IndexedEntries<TKey, TValue> Copy(Func<TValue, TValue> copyValue)
        {
            var c = new IndexedEntries<TKey, TValue>();
            foreach (var e in entries) c.entries[e.Key] = copyValue(e.Value);
            return c;
        }
    }

    public sealed class PhysicalAddressEntry
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string CountryOrRegion { get; set; }
        internal PhysicalAddressEntry Copy() => (PhysicalAddressEntry)MemberwiseClone();
    }

    public sealed class MessageBody
    {
        public MessageBody(BodyType bodyType, string text) { BodyType = bodyType; Text = text; }
        public BodyType BodyType { get; set; }
        public string Text { get; set; }
        /// <summary>A plain string becomes a text body.</summary>
        public static implicit operator MessageBody(string textBody) => new MessageBody(BodyType.Text, textBody);
        public static implicit operator string(MessageBody messageBody) => messageBody?.Text;
        public override string ToString() => Text ?? "";
    }

    public class EmailAddress
    {
        public EmailAddress() { }
        /// <summary>Takes "address" or "Name &lt;address&gt;".</summary>
        public EmailAddress(string smtpAddress)
        {
            // Unlike the library's constructor, which stores the string as the address, this one
            // also splits a "Name <address>" form into name and address.
            Match m = Regex.Match(smtpAddress ?? "", @"^\s*""?(.*?)""?\s*<([^<>]*)>\s*$");
            if (m.Success) { Name = m.Groups[1].Value.Trim(); Address = m.Groups[2].Value.Trim(); }
            else Address = smtpAddress?.Trim();
            if (Name == "") Name = null;
        }
        public EmailAddress(string name, string smtpAddress) { Name = name; Address = smtpAddress; }

        public string Name { get; set; }
        public string Address { get; set; }

        public static implicit operator EmailAddress(string smtpAddress) => new EmailAddress(smtpAddress);
        public override string ToString() => string.IsNullOrEmpty(Name) ? Address ?? "" : Name + " <" + Address + ">";

        internal void FillName() { if (string.IsNullOrEmpty(Name)) Name = Address; }
        internal EmailAddress Copy() => (EmailAddress)MemberwiseClone();

        internal MailboxAddress ToMailbox()
        {
            string name = Name == Address ? null : Name;
            try { return new MailboxAddress(name, Address ?? ""); }
            catch (Exception) { return new MailboxAddress(name, "invalid@invalid"); }
        }
    }

    public sealed class Attendee : EmailAddress
    {
        public Attendee(string smtpAddress) : base(smtpAddress) { }
    }

    /// <summary>A simple ordered list with Add and Count.</summary>
    public class ItemList<T> : IEnumerable<T>
    {
        internal readonly List<T> Items;
        internal ItemList(IEnumerable<T> items = null) { Items = items == null ? new List<T>() : items.ToList(); }
        public int Count => Items.Count;
        public T this[int index] => Items[index];
        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class StringList : ItemList<string>
    {
        public StringList() { }
        public StringList(IEnumerable<string> strings) : base(strings) { }
        public void Add(string s) => Items.Add(s);
    }

    public sealed class EmailAddressCollection : ItemList<EmailAddress>
    {
        public EmailAddressCollection() { }
        internal EmailAddressCollection(IEnumerable<EmailAddress> addresses) : base(addresses.Select(a => a.Copy())) { }
        public EmailAddress Add(string smtpAddress) { var a = new EmailAddress(smtpAddress); Items.Add(a); return a; }
        internal void FillNames() { foreach (var a in Items) a.FillName(); }
    }

    public sealed class AttendeeCollection : ItemList<Attendee>
    {
        public AttendeeCollection() { }
        internal AttendeeCollection(IEnumerable<Attendee> attendees) : base(attendees.Select(a => (Attendee)a.Copy())) { }
        public Attendee Add(string smtpAddress) { var a = new Attendee(smtpAddress); Items.Add(a); return a; }
        internal void FillNames() { foreach (var a in Items) a.FillName(); }
    }

    public sealed class InternetMessageHeader
    {
        public InternetMessageHeader(string name, string value) { Name = name; Value = value; }
        public string Name { get; }
        public string Value { get; }
    }

    public sealed class InternetMessageHeaderCollection : ItemList<InternetMessageHeader>
    {
        internal InternetMessageHeaderCollection(IEnumerable<InternetMessageHeader> headers = null) : base(headers) { }
    }

    public sealed class MimeContent
    {
        public MimeContent(string characterSet, byte[] content) { CharacterSet = characterSet; Content = content; }
        public string CharacterSet { get; }
        public byte[] Content { get; }
    }

    public abstract class Attachment
    {
        public string Name { get; internal set; }
    }

    public sealed class FileAttachment : Attachment
    {
        internal FileAttachment(string name, byte[] content) { Name = name; Content = content; }
        public byte[] Content { get; }
        /// <summary>Writes the attachment's bytes to the file.</summary>
        public void Load(string fileName) => File.WriteAllBytes(fileName, Content);
    }

    public sealed class ItemAttachment : Attachment
    {
        internal ItemAttachment(string name, Item item) { Name = name; Item = item; }
        /// <summary>
        /// In EWS, Load fetches the attached item from the server, and Item is empty until then;
        /// here it does nothing.
        /// </summary>
        public Item Item { get; }
        /// <summary>The attached item is always at hand; nothing needs fetching. (Items built here never carry item attachments.)</summary>
        public void Load(PropertySet propertySet) { }
    }

    public sealed class AttachmentCollection : ItemList<Attachment>
    {
        internal AttachmentCollection(IEnumerable<Attachment> attachments = null) : base(attachments) { }

        /// <summary>Reads the file now; the attachment is named after the file.</summary>
        public FileAttachment AddFileAttachment(string fileName)
        {
            // EWS reads the file when the item is saved.
            var a = new FileAttachment(Path.GetFileName(fileName), File.ReadAllBytes(fileName));
            Items.Add(a);
            return a;
        }
    }
}

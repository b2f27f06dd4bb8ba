// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data): property definitions, schemas and search filters, evaluated in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>A property of items or folders; it reads its value from an object (null when the object has none).</summary>
    public abstract class PropertyDefinitionBase
    {
        private readonly Func<object, object> getter;

        internal PropertyDefinitionBase(string name, Func<object, object> getter) { Name = name; this.getter = getter; }

        public string Name { get; }
        internal object GetValue(object target) => target == null ? null : getter(target);
        public override string ToString() => Name;
    }

    public sealed class PropertyDefinition : PropertyDefinitionBase
    {
        internal PropertyDefinition(string name, Func<object, object> getter) : base(name, getter) { }
    }

    /// <summary>One keyed entry of a contact's e-mail, IM, phone or postal address entries.</summary>
    public sealed class IndexedPropertyDefinition : PropertyDefinitionBase
    {
        internal IndexedPropertyDefinition(string name, string index, Func<object, object> getter) : base(name, getter) { Index = index; }
        public string Index { get; }
    }

    /// <summary>A MAPI property by tag, or a named property of a property set (internet headers).</summary>
    public sealed class ExtendedPropertyDefinition : PropertyDefinitionBase
    {
        /// <summary>
        /// For a tag, Name here is the tag in hex, such as 0x0037 for tag 55, and the key is
        /// "tag:55". The library leaves Name null for a property defined by tag and identifies it
        /// by Tag alone.
        /// </summary>
        public ExtendedPropertyDefinition(int tag, MapiPropertyType mapiType)
            : this("tag:" + tag, "0x" + tag.ToString("x4"), mapiType) { Tag = tag; }

        public ExtendedPropertyDefinition(DefaultExtendedPropertySet propertySet, string name, MapiPropertyType mapiType)
            : this(propertySet + ":" + name?.ToLowerInvariant(), name, mapiType) { PropertySet = propertySet; }

        /// <summary>
        /// MapiType is stored but plays no part in reading. The getter returns whatever the item
        /// holds under the key, and anything that is not an Item gives null. The library instead
        /// converts the value it receives to the declared MAPI type.
        /// </summary>
        private ExtendedPropertyDefinition(string key, string name, MapiPropertyType mapiType)
            : base(name, o => (o as Item)?.ExtendedValue(key)) { Key = key; MapiType = mapiType; }

        internal string Key { get; }
        public int? Tag { get; }
        public DefaultExtendedPropertySet? PropertySet { get; }
        public MapiPropertyType MapiType { get; }
    }

    public class ItemSchema
    {
        protected ItemSchema() { }

        protected static PropertyDefinition P<T>(string name, Func<T, object> get) where T : class =>
            new PropertyDefinition(name, o => o is T t ? get(t) : null);

        public static readonly PropertyDefinition Subject = P<Item>("Subject", i => i.Subject);
        public static readonly PropertyDefinition Body = P<Item>("Body", i => i.Body);
        public static readonly PropertyDefinition Importance = P<Item>("Importance", i => i.Importance);
        public static readonly PropertyDefinition Sensitivity = P<Item>("Sensitivity", i => i.Sensitivity);
        public static readonly PropertyDefinition Categories = P<Item>("Categories", i => i.Categories);
        public static readonly PropertyDefinition Attachments = P<Item>("Attachments", i => i.Attachments);
        public static readonly PropertyDefinition HasAttachments = P<Item>("HasAttachments", i => i.HasAttachments);
        public static readonly PropertyDefinition DateTimeCreated = P<Item>("DateTimeCreated", i => i.DateTimeCreated);
        public static readonly PropertyDefinition DateTimeReceived = P<Item>("DateTimeReceived", i => i.DateTimeReceived);
        public static readonly PropertyDefinition InternetMessageHeaders = P<Item>("InternetMessageHeaders", i => i.InternetMessageHeaders);
        public static readonly PropertyDefinition MimeContent = P<Item>("MimeContent", i => i.MimeContent);
        /// <summary>A task's reminder time.</summary>
        public static readonly PropertyDefinition ReminderDueBy = P<Task>("ReminderDueBy", t => t.reminderDueBy);
        /// <summary>An appointment's reminder lead time in minutes.</summary>
        public static readonly PropertyDefinition ReminderMinutesBeforeStart = P<Appointment>("ReminderMinutesBeforeStart", a => a.ReminderMinutesBeforeStart);
    }

    public class EmailMessageSchema : ItemSchema
    {
        protected EmailMessageSchema() { }

        public static readonly PropertyDefinition From = P<EmailMessage>("From", m => m.From);
        public static readonly PropertyDefinition ToRecipients = P<EmailMessage>("ToRecipients", m => m.ToRecipients);
        public static readonly PropertyDefinition CcRecipients = P<EmailMessage>("CcRecipients", m => m.CcRecipients);
        public static readonly PropertyDefinition BccRecipients = P<EmailMessage>("BccRecipients", m => m.BccRecipients);
        public static readonly PropertyDefinition ReplyTo = P<EmailMessage>("ReplyTo", m => m.ReplyTo);
        public static readonly PropertyDefinition IsRead = P<EmailMessage>("IsRead", m => m.IsRead);
        public static readonly PropertyDefinition IsReadReceiptRequested = P<EmailMessage>("IsReadReceiptRequested", m => m.IsReadReceiptRequested);
        public static readonly PropertyDefinition IsDeliveryReceiptRequested = P<EmailMessage>("IsDeliveryReceiptRequested", m => m.IsDeliveryReceiptRequested);
        public static readonly PropertyDefinition InternetMessageId = P<EmailMessage>("InternetMessageId", m => m.InternetMessageId);
    }

    public class AppointmentSchema : ItemSchema
    {
        protected AppointmentSchema() { }

        public static readonly PropertyDefinition Start = P<Appointment>("Start", a => a.Start);
        public static readonly PropertyDefinition End = P<Appointment>("End", a => a.End);
        public static readonly PropertyDefinition Location = P<Appointment>("Location", a => a.Location);
        public static readonly PropertyDefinition IsAllDayEvent = P<Appointment>("IsAllDayEvent", a => a.IsAllDayEvent);
        public static readonly PropertyDefinition LegacyFreeBusyStatus = P<Appointment>("LegacyFreeBusyStatus", a => a.LegacyFreeBusyStatus);
        public static readonly PropertyDefinition IsResponseRequested = P<Appointment>("IsResponseRequested", a => a.IsResponseRequested);
        public static readonly PropertyDefinition AllowNewTimeProposal = P<Appointment>("AllowNewTimeProposal", a => a.AllowNewTimeProposal);
        public static readonly PropertyDefinition RequiredAttendees = P<Appointment>("RequiredAttendees", a => a.RequiredAttendees);
        public static readonly PropertyDefinition OptionalAttendees = P<Appointment>("OptionalAttendees", a => a.OptionalAttendees);
        public static readonly PropertyDefinition Resources = P<Appointment>("Resources", a => a.Resources);
        public static readonly PropertyDefinition IsMeeting = P<Appointment>("IsMeeting", a => a.IsMeeting);
        public static readonly PropertyDefinition AppointmentType = P<Appointment>("AppointmentType", a => a.AppointmentType);
    }

    public class TaskSchema : ItemSchema
    {
        protected TaskSchema() { }

        public static readonly PropertyDefinition StartDate = P<Task>("StartDate", t => t.StartDate);
        public static readonly PropertyDefinition DueDate = P<Task>("DueDate", t => t.DueDate);
        public static readonly PropertyDefinition CompleteDate = P<Task>("CompleteDate", t => t.CompleteDate);
        public static readonly PropertyDefinition Status = P<Task>("Status", t => t.Status);
        public static readonly PropertyDefinition PercentComplete = P<Task>("PercentComplete", t => t.PercentComplete);
        public static readonly PropertyDefinition TotalWork = P<Task>("TotalWork", t => t.TotalWork);
        public static readonly PropertyDefinition ActualWork = P<Task>("ActualWork", t => t.ActualWork);
        public static readonly PropertyDefinition Mileage = P<Task>("Mileage", t => t.Mileage);
        public static readonly PropertyDefinition BillingInformation = P<Task>("BillingInformation", t => t.BillingInformation);
        public static readonly PropertyDefinition Owner = P<Task>("Owner", t => t.Owner);
        public static readonly PropertyDefinition IsComplete = P<Task>("IsComplete", t => t.IsComplete);
        public static readonly PropertyDefinition Mode = P<Task>("Mode", t => t.Mode);
        public static readonly PropertyDefinition Contacts = P<Task>("Contacts", t => t.Contacts);
        public static readonly PropertyDefinition Companies = P<Task>("Companies", t => t.Companies);
    }

    public class ContactSchema : ItemSchema
    {
        protected ContactSchema() { }

        static IndexedPropertyDefinition Entry<TKey, TValue>(string name, TKey key, Func<Contact, IndexedEntries<TKey, TValue>> entries, Func<TValue, object> part) =>
            new IndexedPropertyDefinition(name, key.ToString(), o => o is Contact c && entries(c).TryGetValue(key, out TValue v) && v != null ? part(v) : null);

        static IndexedPropertyDefinition Mail(string name, EmailAddressKey key) => Entry(name, key, c => c.EmailAddresses, a => a.Address);
        static IndexedPropertyDefinition Im(string name, ImAddressKey key) => Entry(name, key, c => c.ImAddresses, s => s);
        static IndexedPropertyDefinition Phone(string name, PhoneNumberKey key) => Entry(name, key, c => c.PhoneNumbers, s => s);
        static IndexedPropertyDefinition Postal(PhysicalAddressKey key, string part, Func<PhysicalAddressEntry, object> get) =>
            Entry(key + "Address" + part, key, c => c.PhysicalAddresses, get);

        public static readonly PropertyDefinition GivenName = P<Contact>("GivenName", c => c.GivenName);
        public static readonly PropertyDefinition MiddleName = P<Contact>("MiddleName", c => c.MiddleName);
        public static readonly PropertyDefinition Surname = P<Contact>("Surname", c => c.Surname);
        /// <summary>The full name (given, middle and surname).</summary>
        public static readonly PropertyDefinition DisplayName = P<Contact>("DisplayName", c => c.CompleteName.FullName);
        public static readonly PropertyDefinition FileAs = P<Contact>("FileAs", c => c.FileAs);
        public static readonly PropertyDefinition NickName = P<Contact>("NickName", c => c.NickName);
        public static readonly PropertyDefinition CompanyName = P<Contact>("CompanyName", c => c.CompanyName);
        public static readonly PropertyDefinition JobTitle = P<Contact>("JobTitle", c => c.JobTitle);
        public static readonly PropertyDefinition Department = P<Contact>("Department", c => c.Department);
        public static readonly PropertyDefinition OfficeLocation = P<Contact>("OfficeLocation", c => c.OfficeLocation);
        public static readonly PropertyDefinition Profession = P<Contact>("Profession", c => c.Profession);
        public static readonly PropertyDefinition Manager = P<Contact>("Manager", c => c.Manager);
        public static readonly PropertyDefinition AssistantName = P<Contact>("AssistantName", c => c.AssistantName);
        public static readonly PropertyDefinition SpouseName = P<Contact>("SpouseName", c => c.SpouseName);
        public static readonly PropertyDefinition BusinessHomePage = P<Contact>("BusinessHomePage", c => c.BusinessHomePage);
        public static readonly PropertyDefinition Birthday = P<Contact>("Birthday", c => c.Birthday);
        public static readonly PropertyDefinition WeddingAnniversary = P<Contact>("WeddingAnniversary", c => c.WeddingAnniversary);

        public static readonly IndexedPropertyDefinition EmailAddress1 = Mail("EmailAddress1", EmailAddressKey.EmailAddress1);
        public static readonly IndexedPropertyDefinition EmailAddress2 = Mail("EmailAddress2", EmailAddressKey.EmailAddress2);
        public static readonly IndexedPropertyDefinition EmailAddress3 = Mail("EmailAddress3", EmailAddressKey.EmailAddress3);
        public static readonly IndexedPropertyDefinition ImAddress1 = Im("ImAddress1", ImAddressKey.ImAddress1);
        public static readonly IndexedPropertyDefinition ImAddress2 = Im("ImAddress2", ImAddressKey.ImAddress2);
        public static readonly IndexedPropertyDefinition ImAddress3 = Im("ImAddress3", ImAddressKey.ImAddress3);
        public static readonly IndexedPropertyDefinition BusinessPhone = Phone("BusinessPhone", PhoneNumberKey.BusinessPhone);
        public static readonly IndexedPropertyDefinition HomePhone = Phone("HomePhone", PhoneNumberKey.HomePhone);
        public static readonly IndexedPropertyDefinition MobilePhone = Phone("MobilePhone", PhoneNumberKey.MobilePhone);
        public static readonly IndexedPropertyDefinition BusinessFax = Phone("BusinessFax", PhoneNumberKey.BusinessFax);

        public static readonly IndexedPropertyDefinition BusinessAddressStreet = Postal(PhysicalAddressKey.Business, "Street", a => a.Street);
        public static readonly IndexedPropertyDefinition BusinessAddressCity = Postal(PhysicalAddressKey.Business, "City", a => a.City);
        public static readonly IndexedPropertyDefinition BusinessAddressState = Postal(PhysicalAddressKey.Business, "State", a => a.State);
        public static readonly IndexedPropertyDefinition BusinessAddressPostalCode = Postal(PhysicalAddressKey.Business, "PostalCode", a => a.PostalCode);
        public static readonly IndexedPropertyDefinition BusinessAddressCountryOrRegion = Postal(PhysicalAddressKey.Business, "CountryOrRegion", a => a.CountryOrRegion);
        public static readonly IndexedPropertyDefinition HomeAddressStreet = Postal(PhysicalAddressKey.Home, "Street", a => a.Street);
        public static readonly IndexedPropertyDefinition HomeAddressCity = Postal(PhysicalAddressKey.Home, "City", a => a.City);
        public static readonly IndexedPropertyDefinition HomeAddressState = Postal(PhysicalAddressKey.Home, "State", a => a.State);
        public static readonly IndexedPropertyDefinition HomeAddressPostalCode = Postal(PhysicalAddressKey.Home, "PostalCode", a => a.PostalCode);
        public static readonly IndexedPropertyDefinition HomeAddressCountryOrRegion = Postal(PhysicalAddressKey.Home, "CountryOrRegion", a => a.CountryOrRegion);
        public static readonly IndexedPropertyDefinition OtherAddressStreet = Postal(PhysicalAddressKey.Other, "Street", a => a.Street);
        public static readonly IndexedPropertyDefinition OtherAddressCity = Postal(PhysicalAddressKey.Other, "City", a => a.City);
        public static readonly IndexedPropertyDefinition OtherAddressState = Postal(PhysicalAddressKey.Other, "State", a => a.State);
        public static readonly IndexedPropertyDefinition OtherAddressPostalCode = Postal(PhysicalAddressKey.Other, "PostalCode", a => a.PostalCode);
        public static readonly IndexedPropertyDefinition OtherAddressCountryOrRegion = Postal(PhysicalAddressKey.Other, "CountryOrRegion", a => a.CountryOrRegion);
    }

    public static class FolderSchema
    {
        /// <summary>
        /// This stub defines only DisplayName. The library's FolderSchema is a non-static schema
        /// class with many more folder properties, such as the folder's class and its total and
        /// unread counts.
        /// </summary>
        public static readonly PropertyDefinition DisplayName = new PropertyDefinition("DisplayName", o => (o as Folder)?.DisplayName);
    }

    /// <summary>
    /// A condition on items (or folders), evaluated in memory by Matches. Values may be given as
    /// text: it is read as a date, number, true/false or enum name when the property holds one.
    /// Text comparisons ignore case; on address and list properties a filter holds when any
    /// entry (address or display name) satisfies it.
    /// </summary>
    public abstract class SearchFilter
    {
        public abstract bool Matches(object item);

        public sealed class IsEqualTo : SearchFilter
        {
            private readonly PropertyDefinitionBase property; private readonly object value;
            /// <summary>
            /// Passing a PropertyDefinitionBase as the value still binds to this object overload,
            /// so it is compared as a plain object. On text properties that means comparing against
            /// its Name. The library has a separate overload that compares against the other
            /// property's value on the same item.
            /// </summary>
            public IsEqualTo(PropertyDefinitionBase propertyDefinition, object value) { property = propertyDefinition; this.value = value; }
            public override bool Matches(object item) => AreEqual(property.GetValue(item), value);
        }

        public sealed class IsGreaterThan : SearchFilter
        {
            private readonly PropertyDefinitionBase property; private readonly object value;
            public IsGreaterThan(PropertyDefinitionBase propertyDefinition, object value) { property = propertyDefinition; this.value = value; }
            public override bool Matches(object item) => Compare(property.GetValue(item), value) > 0;
        }

        public sealed class IsGreaterThanOrEqualTo : SearchFilter
        {
            private readonly PropertyDefinitionBase property; private readonly object value;
            public IsGreaterThanOrEqualTo(PropertyDefinitionBase propertyDefinition, object value) { property = propertyDefinition; this.value = value; }
            public override bool Matches(object item) => Compare(property.GetValue(item), value) >= 0;
        }

        public sealed class IsLessThan : SearchFilter
        {
            private readonly PropertyDefinitionBase property; private readonly object value;
            public IsLessThan(PropertyDefinitionBase propertyDefinition, object value) { property = propertyDefinition; this.value = value; }
            public override bool Matches(object item) => Compare(property.GetValue(item), value) < 0;
        }

        public sealed class IsLessThanOrEqualTo : SearchFilter
        {
            private readonly PropertyDefinitionBase property; private readonly object value;
            public IsLessThanOrEqualTo(PropertyDefinitionBase propertyDefinition, object value) { property = propertyDefinition; this.value = value; }
            public override bool Matches(object item) => Compare(property.GetValue(item), value) <= 0;
        }

        public sealed class ContainsSubstring : SearchFilter
        {
            private readonly PropertyDefinitionBase property; private readonly string value;
            public ContainsSubstring(PropertyDefinitionBase propertyDefinition, string value) { property = propertyDefinition; this.value = value ?? ""; }
            public override bool Matches(object item) => Texts(property.GetValue(item)).Any(t => t.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        public sealed class Not : SearchFilter
        {
            private readonly SearchFilter filter;
            public Not(SearchFilter searchFilter) { filter = searchFilter; }
            public override bool Matches(object item) => !filter.Matches(item);
        }

        /// <summary>And: all filters hold; Or: at least one does. Null entries are skipped; an empty collection matches everything.</summary>
        public sealed class SearchFilterCollection : SearchFilter, IEnumerable<SearchFilter>
        {
            private readonly List<SearchFilter> filters = new List<SearchFilter>();

            public SearchFilterCollection(LogicalOperator logicalOperator) { LogicalOperator = logicalOperator; }
            public SearchFilterCollection(LogicalOperator logicalOperator, params SearchFilter[] searchFilters) : this(logicalOperator, (IEnumerable<SearchFilter>)searchFilters) { }
            public SearchFilterCollection(LogicalOperator logicalOperator, IEnumerable<SearchFilter> searchFilters) : this(logicalOperator)
            {
                foreach (var f in searchFilters ?? Enumerable.Empty<SearchFilter>()) Add(f);
            }

            public LogicalOperator LogicalOperator { get; set; }
            public int Count => filters.Count;
            /// <summary>
            /// A null filter is silently dropped here, so it neither matches nor fails. The
            /// library's Add throws ArgumentNullException for null.
            /// </summary>
            public void Add(SearchFilter searchFilter) { if (searchFilter != null) filters.Add(searchFilter); }
            public IEnumerator<SearchFilter> GetEnumerator() => filters.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

            public override bool Matches(object item) =>
                filters.Count == 0 || (LogicalOperator == LogicalOperator.And ? filters.All(f => f.Matches(item)) : filters.Any(f => f.Matches(item)));
        }

        // ---- value semantics shared by the filters, the query text and sorting ----

        static bool IsNumber(object v) => v is int || v is long || v is double || v is float || v is decimal || v is short;

        static bool IsText(object v) => v is string || v is MessageBody || v is EmailAddress || v is Attachment || (v is IEnumerable && !(v is byte[]));

        internal static IEnumerable<string> Texts(object v)
        {
            switch (v)
            {
                case null: return Enumerable.Empty<string>();
                case string s: return new[] { s };
                case MessageBody b: return b.Text == null ? Enumerable.Empty<string>() : new[] { b.Text };
                case EmailAddress a: return new[] { a.Address, a.Name }.Where(s => s != null);
                case Attachment a: return a.Name == null ? Enumerable.Empty<string>() : new[] { a.Name };
                case byte[] _: return Enumerable.Empty<string>();
                case IEnumerable e: return e.Cast<object>().SelectMany(Texts).ToList();
                default: return new[] { Convert.ToString(v, CultureInfo.CurrentCulture) };
            }
        }

        internal static bool AreEqual(object v, object f)
        {
            if (v == null) return f == null || (f is string s && s.Length == 0);
            if (IsText(v))
            {
                string text = Convert.ToString(f, CultureInfo.CurrentCulture) ?? "";
                return Texts(v).Any(t => string.Equals(t, text, StringComparison.OrdinalIgnoreCase));
            }
            return Compare(v, f) == 0;
        }

        /// <summary>Sign of (value - filter value), or null when they can't be compared.</summary>
        internal static int? Compare(object v, object f)
        {
            if (v == null || f == null) return null;
            string s = f as string;
            switch (v)
            {
                case DateTime d:
                    if (f is DateTime fd || DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out fd)
                        || DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out fd))
                        return d.CompareTo(fd);
                    return null;
                case bool b:
                    if (f is bool fb || bool.TryParse(s?.Trim(), out fb)) return b.CompareTo(fb);
                    return null;
                case Enum e:
                    object fe = f;
                    if (s != null && !Enum.TryParse(v.GetType(), s.Trim().Replace(' ', '_'), true, out fe)) return null;
                    if (!(fe is Enum)) return null;
                    return Convert.ToInt64(e).CompareTo(Convert.ToInt64(fe));
                case object _ when IsNumber(v):
                    double fn = 0;
                    if (s == null ? !IsNumber(f) : !(double.TryParse(s, NumberStyles.Any, CultureInfo.CurrentCulture, out fn)
                                                             || double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out fn))) return null;
                    if (s == null) fn = Convert.ToDouble(f, CultureInfo.InvariantCulture);
                    return Convert.ToDouble(v, CultureInfo.InvariantCulture).CompareTo(fn);
                default:
                    return Math.Sign(string.Compare(Texts(v).FirstOrDefault() ?? "", Convert.ToString(f, CultureInfo.CurrentCulture), StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>Orders two property values for sorting; missing values sort first.</summary>
        internal static int CompareValues(object a, object b)
        {
            if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
            if (a.GetType() == b.GetType() && a is IComparable c) return c.CompareTo(b);
            return string.Compare(Texts(a).FirstOrDefault() ?? "", Texts(b).FirstOrDefault() ?? "", StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Reads query text for FindItems: bare words and "quoted phrases" are looked for in the
    /// subject, body, addresses, attendees, location, categories, attachment names and contact
    /// names; "name:value" looks in one property (a schema field name such as subject, body,
    /// location, or the short names from, to, cc, bcc, category, attachment, received, read),
    /// with an optional &gt;, &gt;=, &lt;, &lt;= or = before the value. Terms are joined by AND;
    /// OR between terms joins the groups around it; NOT or a leading '-' negates a term.
    /// </summary>
    internal static class QueryParser
    {
        static readonly Dictionary<string, PropertyDefinitionBase> named = BuildNames();

        static readonly PropertyDefinitionBase[] textProperties =
        {
            ItemSchema.Subject, ItemSchema.Body, ItemSchema.Categories, ItemSchema.Attachments,
            EmailMessageSchema.From, EmailMessageSchema.ToRecipients, EmailMessageSchema.CcRecipients,
            AppointmentSchema.Location, AppointmentSchema.RequiredAttendees, AppointmentSchema.OptionalAttendees,
            ContactSchema.DisplayName, ContactSchema.CompanyName, ContactSchema.EmailAddress1, ContactSchema.EmailAddress2,
            ContactSchema.EmailAddress3, TaskSchema.Contacts, TaskSchema.Companies
        };

        static Dictionary<string, PropertyDefinitionBase> BuildNames()
        {
            var map = new Dictionary<string, PropertyDefinitionBase>(StringComparer.OrdinalIgnoreCase);
            foreach (Type schema in new[] { typeof(EmailMessageSchema), typeof(AppointmentSchema), typeof(TaskSchema), typeof(ContactSchema) })
                foreach (FieldInfo field in schema.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy))
                    map[field.Name] = (PropertyDefinitionBase)field.GetValue(null);
            map["from"] = EmailMessageSchema.From; map["to"] = EmailMessageSchema.ToRecipients;
            map["cc"] = EmailMessageSchema.CcRecipients; map["bcc"] = EmailMessageSchema.BccRecipients;
            map["category"] = ItemSchema.Categories; map["attachment"] = ItemSchema.Attachments;
            map["received"] = ItemSchema.DateTimeReceived; map["read"] = EmailMessageSchema.IsRead;
            return map;
        }

        /// <summary>
        /// The library sends query text given to FindItems to the server as Advanced Query Syntax.
        /// Here it becomes in-memory filters built by this parser, so only the words and property
        /// names listed above are understood.
        /// </summary>
        public static SearchFilter Parse(string query)
        {
            if (string.IsNullOrWhiteSpace(query)) return null;
            var groups = new List<SearchFilter.SearchFilterCollection> { new SearchFilter.SearchFilterCollection(LogicalOperator.And) };
            bool negate = false;
            foreach (Match m in Regex.Matches(query, @"(?<neg>-)?(?:(?<prop>[A-Za-z]\w*):)?(?<val>""[^""]*""?|\S+)"))
            {
                string prop = m.Groups["prop"].Value, raw = m.Groups["val"].Value, val = raw.Trim('"');
                if (prop == "" && m.Groups["neg"].Value == "" && raw == val)
                {
                    if (val == "OR") { groups.Add(new SearchFilter.SearchFilterCollection(LogicalOperator.And)); continue; }
                    if (val == "AND") continue;
                    if (val == "NOT") { negate = true; continue; }
                }
                SearchFilter term = prop != "" && named.TryGetValue(prop, out var def) ? Term(def, val)
                                  : new AnyText(prop == "" ? val : prop + ":" + val);
                groups[groups.Count - 1].Add(negate || m.Groups["neg"].Value != "" ? new SearchFilter.Not(term) : term);
                negate = false;
            }
            return groups.Count == 1 ? groups[0] : new SearchFilter.SearchFilterCollection(LogicalOperator.Or, groups);
        }

        static SearchFilter Term(PropertyDefinitionBase def, string val)
        {
            if (val.StartsWith(">=")) return new SearchFilter.IsGreaterThanOrEqualTo(def, val.Substring(2));
            if (val.StartsWith("<=")) return new SearchFilter.IsLessThanOrEqualTo(def, val.Substring(2));
            if (val.StartsWith(">")) return new SearchFilter.IsGreaterThan(def, val.Substring(1));
            if (val.StartsWith("<")) return new SearchFilter.IsLessThan(def, val.Substring(1));
            if (val.StartsWith("=")) return new SearchFilter.IsEqualTo(def, val.Substring(1));
            return new FieldText(def, val);
        }

        /// <summary>Text properties: contains; dates: the same day (or instant, when a time is given); others: equal.</summary>
        sealed class FieldText : SearchFilter
        {
            readonly PropertyDefinitionBase def; readonly string text;
            public FieldText(PropertyDefinitionBase def, string text) { this.def = def; this.text = text; }
            public override bool Matches(object item)
            {
                object v = def.GetValue(item);
                if (v is DateTime d && DateTime.TryParse(text, out DateTime q))
                    return q.TimeOfDay == TimeSpan.Zero ? d.Date == q.Date : d == q;
                if (v is string || v is MessageBody || v is EmailAddress || (v is IEnumerable && !(v is byte[])))
                    return Texts(v).Any(t => t.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
                return AreEqual(v, text);
            }
        }

        sealed class AnyText : SearchFilter
        {
            readonly string text;
            public AnyText(string text) { this.text = text; }
            public override bool Matches(object item) =>
                textProperties.Any(p => Texts(p.GetValue(item)).Any(t => t.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0));
        }
    }
}

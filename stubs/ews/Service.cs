// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data): the service, folders, views and an in-memory mailbox store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    /// <summary>Thrown by AutodiscoverUrl when no EWS address can be found for a mailbox.</summary>
    public class AutodiscoverLocalException : Microsoft.Exchange.WebServices.Data.ServiceLocalException
    {
        public AutodiscoverLocalException(string message) : base(message) { }
    }
}

namespace Microsoft.Exchange.WebServices.Data
{
    public class ServiceLocalException : Exception
    {
        public ServiceLocalException(string message) : base(message) { }
    }

    /// <summary>An error the (in-memory) server reports for a request.</summary>
    public class ServiceResponseException : Exception
    {
        public ServiceResponseException(string message) : this(ServiceError.ErrorInvalidRequest, message) { }
        public ServiceResponseException(ServiceError errorCode, string message) : base(message) { ErrorCode = errorCode; }
        public ServiceError ErrorCode { get; }
    }

    public sealed class WebCredentials
    {
        internal readonly string User, Domain;
        public WebCredentials(string username, string password) : this(username, password, null) { }
        /// <summary>
        /// The password is dropped in this stub, unlike the EWS Managed API, which sends it with
        /// the user name and domain to authenticate each request.
        /// </summary>
        public WebCredentials(string username, string password, string domain) { User = username; Domain = domain; }
    }

    public sealed class ImpersonatedUserId
    {
        public ImpersonatedUserId(ConnectingIdType idType, string id) { IdType = idType; Id = id; }
        public ConnectingIdType IdType { get; }
        public string Id { get; }
    }

    public sealed class ExchangeServerInfo
    {
        public int MajorVersion { get; internal set; }
        public int MinorVersion { get; internal set; }
    }

    /// <summary>
    /// Talks to an in-memory store of one organisation: mailboxes keyed by address, the same
    /// whichever Url (server, scheme) reaches them. The mailbox used is the impersonated address,
    /// else the address given to AutodiscoverUrl, else the credentials' user (user@domain-of-Url
    /// when the name has no '@').
    /// </summary>
    public class ExchangeService
    {
        private string autodiscoverAddress;

        public ExchangeService() : this(ExchangeVersion.Exchange2013) { }
        public ExchangeService(ExchangeVersion requestedServerVersion) { RequestedServerVersion = requestedServerVersion; }

        public ExchangeVersion RequestedServerVersion { get; }
        public Uri Url { get; set; }
        public WebCredentials Credentials { get; set; }
        public bool UseDefaultCredentials { get; set; }
        public ImpersonatedUserId ImpersonatedUserId { get; set; }
        /// <summary>
        /// UserAgent and WebProxy are only stored in this stub, unlike the EWS Managed API, which
        /// sends the agent string with each request and routes requests through the given proxy.
        /// </summary>
        public string UserAgent { get; set; }
        public IWebProxy WebProxy { get; set; }
        /// <summary>Null until the first request reaches the server.</summary>
        public ExchangeServerInfo ServerInfo { get; private set; }

        /// <summary>
        /// Sets Url to https://&lt;domain&gt;/EWS/Exchange.asmx. The lookup is redirected once, to
        /// https://autodiscover.&lt;domain&gt;/autodiscover/autodiscover.xml, which the callback must
        /// accept; a refused redirect or a malformed address fails as "couldn't be located".
        /// </summary>
        public void AutodiscoverUrl(string emailAddress, Func<string, bool> redirectionUrlValidationCallback)
        {
            // No network lookup happens in this stub: the address is derived from the mailbox
            // domain alone. The EWS Managed API instead queries Autodiscover endpoints over HTTP
            // and DNS and follows the server's answers.
            string domain = MailStore.DomainOf(emailAddress);
            if (domain == null || Uri.CheckHostName(domain) == UriHostNameType.Unknown)
                throw NotLocated();
            if (redirectionUrlValidationCallback == null
                || !redirectionUrlValidationCallback("https://autodiscover." + domain + "/autodiscover/autodiscover.xml"))
                throw NotLocated();
            Url = new Uri("https://" + domain + "/EWS/Exchange.asmx");
            autodiscoverAddress = emailAddress.Trim();
        }

        static Exception NotLocated() =>
            new Autodiscover.AutodiscoverLocalException("The Autodiscover service couldn't be located.");

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, ItemView view) => FindItems(parentFolderId, (SearchFilter)null, view);

        /// <summary>Query text: words, "phrases" and property:value terms, joined by AND unless OR stands between them.</summary>
        public FindItemsResults<Item> FindItems(FolderId parentFolderId, string queryString, ItemView view) =>
            FindItems(parentFolderId, QueryParser.Parse(queryString), view);

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, SearchFilter searchFilter, ItemView view)
        {
            lock (MailStore.Sync)
            {
                Mailbox box = Box();
                string folder = box.Resolve(parentFolderId);
                var found = box.Items.Values.Where(i => i.ParentKey == folder && (searchFilter == null || searchFilter.Matches(i)));
                var sorted = view.OrderBy.Sort(found).ToList();
                var page = sorted.Skip(view.Offset).Take(view.PageSize).Select(i => i.CloneFor(this));
                return new FindItemsResults<Item>(page, view.Offset + view.PageSize < sorted.Count);
            }
        }

        /// <summary>Only occurrences and exceptions of recurring series that overlap the view are returned.</summary>
        public FindItemsResults<Appointment> FindItems(FolderId parentFolderId, CalendarView view)
        {
            lock (MailStore.Sync)
            {
                Mailbox box = Box();
                string folder = box.Resolve(parentFolderId);
                // Single (non-recurring) appointments are left out in this stub, unlike EWS, whose
                // calendar view returns them together with the expanded occurrences and
                // exceptions.
                var found = box.Items.Values.OfType<Appointment>()
                    .Where(a => a.ParentKey == folder && (a.AppointmentType == AppointmentType.Occurrence || a.AppointmentType == AppointmentType.Exception)
                                && a.Start < view.EndDate && a.End > view.StartDate)
                    .OrderBy(a => a.Start).Select(a => (Appointment)a.CloneFor(this));
                return new FindItemsResults<Appointment>(found, false);
            }
        }

        public FindFoldersResults FindFolders(FolderId parentFolderId, FolderView view) => FindFolders(parentFolderId, null, view);

        public FindFoldersResults FindFolders(FolderId parentFolderId, SearchFilter searchFilter, FolderView view)
        {
            lock (MailStore.Sync)
            {
                Mailbox box = Box();
                var parents = new HashSet<string> { box.Resolve(parentFolderId) };
                var found = new List<Folder>();
                foreach (Folder f in box.Folders)   // parents come before their children
                    if (f.ParentKey != null && parents.Contains(f.ParentKey))
                    {
                        if (searchFilter == null || searchFilter.Matches(f)) found.Add(f);
                        if (view.Traversal == FolderTraversal.Deep) parents.Add(f.Key);
                    }
                var page = found.Skip(view.Offset).Take(view.PageSize).Select(f => f.CloneFor(this));
                return new FindFoldersResults(page, view.Offset + view.PageSize < found.Count);
            }
        }

        /// <summary>The mailbox this service works on; every request comes through here (callers hold MailStore.Sync).</summary>
        internal Mailbox Box()
        {
            if (Url == null)
                throw new ServiceLocalException("The Url property on the ExchangeService object must be set.");
            Mailbox box = MailStore.Get(MailboxAddress());
            // The version is fixed at 15.0 in this stub, unlike the EWS Managed API, which fills
            // ServerInfo from the version the responding server reports.
            if (ServerInfo == null) ServerInfo = new ExchangeServerInfo { MajorVersion = 15, MinorVersion = 0 };
            return box;
        }

        internal string MailboxAddress()
        {
            // The id is taken as a mailbox address whatever IdType says, unlike EWS, where a
            // principal name or SID identifies the account in its own way.
            if (!string.IsNullOrWhiteSpace(ImpersonatedUserId?.Id)) return ImpersonatedUserId.Id.Trim();
            if (autodiscoverAddress != null) return autodiscoverAddress;
            string user = Credentials != null && !UseDefaultCredentials ? Credentials.User : Environment.UserName;
            if (string.IsNullOrWhiteSpace(user))
                throw new ServiceResponseException("The request failed. The remote server returned an error: (401) Unauthorized.");
            user = user.Trim();
            if (user.Contains('\\')) user = user.Substring(user.LastIndexOf('\\') + 1);
            return user.Contains('@') ? user : user + "@" + Url.Host;
        }
    }

    public sealed class ItemId
    {
        public ItemId(string uniqueId) { UniqueId = uniqueId; }
        public string UniqueId { get; }
        public override string ToString() => UniqueId;
    }

    public sealed class FolderId
    {
        public FolderId(WellKnownFolderName folderName) { FolderName = folderName; }
        public FolderId(string uniqueId) { UniqueId = uniqueId; }
        public WellKnownFolderName? FolderName { get; }
        public string UniqueId { get; }
        public static implicit operator FolderId(WellKnownFolderName folderName) => new FolderId(folderName);
        public override string ToString() => UniqueId ?? FolderName.ToString();
        /// <summary>The same well-known name, or the same unique id.</summary>
        public override bool Equals(object obj) => obj is FolderId other && FolderName == other.FolderName && UniqueId == other.UniqueId;
        public override int GetHashCode() => ToString().GetHashCode();
    }

    public class Folder
    {
        internal string Key, ParentKey;
        internal WellKnownFolderName? WellKnown;

        public Folder(ExchangeService service) { Service = service; }

        public ExchangeService Service { get; private set; }
        public FolderId Id => Key == null ? null : new FolderId(Key);
        public FolderId ParentFolderId => ParentKey == null ? null : new FolderId(ParentKey);
        public string DisplayName { get; set; }

        public static Folder Bind(ExchangeService service, FolderId id)
        {
            lock (MailStore.Sync)
            {
                Mailbox box = service.Box();
                string key = box.Resolve(id);
                return box.Folders.First(f => f.Key == key).CloneFor(service);
            }
        }

        /// <summary>Creates this folder under the given parent; names are unique among siblings.</summary>
        public void Save(FolderId parentFolderId)
        {
            lock (MailStore.Sync)
            {
                Mailbox box = Service.Box();
                string parent = box.Resolve(parentFolderId);
                if (string.IsNullOrWhiteSpace(DisplayName))
                    throw new ServiceResponseException("A folder needs a display name.");
                // A duplicate name throws with ErrorCode ErrorInvalidRequest in this stub, unlike
                // EWS, which reports ErrorFolderExists.
                if (box.Folders.Any(f => f.ParentKey == parent && string.Equals(f.DisplayName, DisplayName, StringComparison.OrdinalIgnoreCase)))
                    throw new ServiceResponseException("A folder with the specified name already exists.");
                Key = MailStore.NewId("folder");
                ParentKey = parent;
                box.Folders.Add(CloneFor(null));
            }
        }

        internal Folder CloneFor(ExchangeService service)
        {
            var copy = (Folder)MemberwiseClone();
            copy.Service = service;
            return copy;
        }
    }

    public sealed class PropertySet
    {
        internal readonly List<PropertyDefinitionBase> Properties = new List<PropertyDefinitionBase>();

        public PropertySet(params PropertyDefinitionBase[] additionalProperties) : this(BasePropertySet.IdOnly, additionalProperties) { }

        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinitionBase[] additionalProperties)
        {
            BasePropertySet = basePropertySet;
            if (additionalProperties != null) Properties.AddRange(additionalProperties);
        }

        public BasePropertySet BasePropertySet { get; }
        /// <summary>With Text, an HTML body is handed back as plain text.</summary>
        public BodyType? RequestedBodyType { get; set; }
        public void Add(PropertyDefinitionBase property) => Properties.Add(property);
    }

    public sealed class OrderByCollection : IEnumerable<KeyValuePair<PropertyDefinitionBase, SortDirection>>
    {
        private readonly List<KeyValuePair<PropertyDefinitionBase, SortDirection>> keys = new List<KeyValuePair<PropertyDefinitionBase, SortDirection>>();

        public void Add(PropertyDefinitionBase property, SortDirection direction) =>
            keys.Add(new KeyValuePair<PropertyDefinitionBase, SortDirection>(property, direction));

        public int Count => keys.Count;
        public IEnumerator<KeyValuePair<PropertyDefinitionBase, SortDirection>> GetEnumerator() => keys.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>By the keys in turn; with no keys, newest received first. Ties keep save order.</summary>
        internal IEnumerable<Item> Sort(IEnumerable<Item> items)
        {
            var list = keys.Count > 0 ? keys : new List<KeyValuePair<PropertyDefinitionBase, SortDirection>>
                { new KeyValuePair<PropertyDefinitionBase, SortDirection>(ItemSchema.DateTimeReceived, SortDirection.Descending) };
            bool descending = list[list.Count - 1].Value == SortDirection.Descending;
            return items.OrderBy(i => i, Comparer<Item>.Create((a, b) =>
            {
                foreach (var key in list)
                {
                    int c = SearchFilter.CompareValues(key.Key.GetValue(a), key.Key.GetValue(b));
                    if (c != 0) return key.Value == SortDirection.Descending ? -c : c;
                }
                return descending ? b.Seq.CompareTo(a.Seq) : a.Seq.CompareTo(b.Seq);
            }));
        }
    }

    public class ItemView
    {
        public ItemView(int pageSize, int offset = 0) { PageSize = pageSize; Offset = offset; }
        public int PageSize { get; set; }
        public int Offset { get; set; }
        public PropertySet PropertySet { get; set; }
        public OrderByCollection OrderBy { get; } = new OrderByCollection();
    }

    public class CalendarView
    {
        public CalendarView(DateTime startDate, DateTime endDate) { StartDate = startDate; EndDate = endDate; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public PropertySet PropertySet { get; set; }
    }

    public class FolderView
    {
        public FolderView(int pageSize, int offset = 0) { PageSize = pageSize; Offset = offset; }
        public int PageSize { get; set; }
        public int Offset { get; set; }
        public PropertySet PropertySet { get; set; }
        public FolderTraversal Traversal { get; set; }
    }

    public sealed class FindItemsResults<TItem> where TItem : Item
    {
        internal FindItemsResults(IEnumerable<TItem> items, bool moreAvailable) { Items = new Collection<TItem>(items.ToList()); MoreAvailable = moreAvailable; }
        public Collection<TItem> Items { get; }
        public bool MoreAvailable { get; }
    }

    public sealed class FindFoldersResults
    {
        internal FindFoldersResults(IEnumerable<Folder> folders, bool moreAvailable) { Folders = new Collection<Folder>(folders.ToList()); MoreAvailable = moreAvailable; }
        public Collection<Folder> Folders { get; }
        public bool MoreAvailable { get; }
    }

    /// <summary>One mailbox: its folder tree (parents listed before children) and its items by id.</summary>
    internal sealed class Mailbox
    {
        public readonly string Address;
        public readonly List<Folder> Folders = new List<Folder>();
        public readonly Dictionary<string, Item> Items = new Dictionary<string, Item>();

        public Mailbox(string address)
        {
            Address = address;
            string root = Add(WellKnownFolderName.Root, "Root", null);
            string top = Add(WellKnownFolderName.MsgFolderRoot, "Top of Information Store", root);
            Add(WellKnownFolderName.Inbox, "Inbox", top);
            Add(WellKnownFolderName.Drafts, "Drafts", top);
            Add(WellKnownFolderName.SentItems, "Sent Items", top);
            Add(WellKnownFolderName.DeletedItems, "Deleted Items", top);
            Add(WellKnownFolderName.Outbox, "Outbox", top);
            Add(WellKnownFolderName.JunkEmail, "Junk Email", top);
            Add(WellKnownFolderName.Calendar, "Calendar", top);
            Add(WellKnownFolderName.Contacts, "Contacts", top);
            Add(WellKnownFolderName.Tasks, "Tasks", top);
            Add(WellKnownFolderName.Notes, "Notes", top);
            Add(WellKnownFolderName.Journal, "Journal", top);
        }

        string Add(WellKnownFolderName name, string displayName, string parent)
        {
            var f = new Folder(null) { Key = MailStore.NewId("folder"), ParentKey = parent, WellKnown = name, DisplayName = displayName };
            Folders.Add(f);
            return f.Key;
        }

        public string Resolve(FolderId id)
        {
            Folder f = id == null ? null
                : id.FolderName != null ? Folders.FirstOrDefault(x => x.WellKnown == id.FolderName)
                : Folders.FirstOrDefault(x => x.Key == id.UniqueId);
            if (f == null) throw new ServiceResponseException(ServiceError.ErrorFolderNotFound, "The specified folder could not be found in the store.");
            return f.Key;
        }

        public string WellKnownKey(WellKnownFolderName name) => Resolve(new FolderId(name));

        public Item Find(ItemId id)
        {
            if (id?.UniqueId != null && Items.TryGetValue(id.UniqueId, out Item item)) return item;
            throw new ServiceResponseException(ServiceError.ErrorItemNotFound, "The specified object was not found in the store.");
        }
    }

    /// <summary>The process-wide store: mailbox address (lower case) -> mailbox.</summary>
    internal static class MailStore
    {
        public static readonly object Sync = new object();
        static readonly Dictionary<string, Mailbox> boxes = new Dictionary<string, Mailbox>();
        static DateTime lastStamp;
        static long seq;

        public static Mailbox Get(string address)
        {
            string key = address.Trim().ToLowerInvariant();
            if (!boxes.TryGetValue(key, out var box)) boxes[key] = box = new Mailbox(key);
            return box;
        }

        public static string NewId(string kind) => kind + "-" + Guid.NewGuid().ToString("N");

        /// <summary>Local time, strictly increasing, so saves keep their order.</summary>
        public static DateTime Stamp()
        {
            DateTime now = DateTime.Now;
            lastStamp = now > lastStamp ? now : lastStamp.AddTicks(1);
            return lastStamp;
        }

        public static long NextSeq() => ++seq;

        /// <summary>The part after '@' of a one-'@' address with both parts present, else null.</summary>
        public static string DomainOf(string address)
        {
            string a = address?.Trim();
            int at = a?.IndexOf('@') ?? -1;
            if (at <= 0 || at != a.LastIndexOf('@') || at == a.Length - 1 || a.Any(char.IsWhiteSpace)) return null;
            return a.Substring(at + 1);
        }
    }
}

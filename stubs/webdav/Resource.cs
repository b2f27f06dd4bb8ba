// Stand-in for the WebDAV Exchange library's Resource, working on an in-memory Exchange mailbox store (no network).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Independentsoft.Webdav.Exchange.ContentClass;
using Independentsoft.Webdav.Exchange.Properties;
using Independentsoft.Webdav.Exchange.Sql;
using MimeKit;
using MimeKit.Utils;

namespace Independentsoft.Webdav.Exchange
{
    public class Resource
    {
        readonly WebdavSession session;
        readonly string stored;

        /// <summary>
        /// Opens the mailbox at session.UserMailbox, creating it in the store when new. The URLs it hands
        /// out are under session.UserMailbox, whichever scheme or form of the user the store knows it by.
        /// </summary>
        public Resource(WebdavSession session)
        {
            this.session = session;
            string url = (session.UserMailbox ?? "").Trim().TrimEnd('/');
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri u) || u.AbsolutePath.Trim('/').Length == 0)
                throw new ArgumentException("UserMailbox must be a mailbox URL such as http://server/exchange/user: " + session.UserMailbox);
            lock (MailStore.Sync) stored = MailStore.Open(url).Address;
            Mailbox = new Mailbox(Uri.UnescapeDataString(url));
        }

        public Mailbox Mailbox { get; }

        string User => Mailbox.Address.Substring(Mailbox.Address.LastIndexOf('/') + 1);

        /// <summary>
        /// Forms sign-in against the store: the URL must be an http(s) URL on this mailbox's server and
        /// the session's credentials must carry a user name (the store keeps no passwords). Otherwise it throws.
        /// </summary>
        public void PerformFormsBasedAuthentication(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri u) || !u.Scheme.StartsWith("http", StringComparison.OrdinalIgnoreCase)
                || !u.Host.Equals(new Uri(Mailbox.Address).Host, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Forms sign-in needs an http(s) URL on " + new Uri(Mailbox.Address).Host + ": " + url);
            NetworkCredential credential = session.Credentials?.GetCredential(u, "Forms");
            if (string.IsNullOrEmpty(credential?.UserName))
                throw new UnauthorizedAccessException("Forms sign-in to " + url + " failed: the session's credentials have no user name.");
        }

        public void SendMessage(Message message) => SendMessage(message, null);

        /// <summary>
        /// Keeps the sent copy (read) in Sent Items and delivers a copy (unread, no Bcc) to the Inbox of
        /// each To/Cc/Bcc recipient's mailbox on this server, found by the address's local part.
        /// properties are extra MIME headers (urn:schemas:mailheader: names).
        /// </summary>
        public void SendMessage(Message message, Property[] properties)
        {
            properties = (properties ?? new Property[0]).Where(p => !string.IsNullOrWhiteSpace(p.Name)).ToArray();
            lock (MailStore.Sync)
            {
                var e = new StoreEntry(message.Props);
                string host = new Uri(Mailbox.Address).Host;
                DateTime now = DateTime.UtcNow;
                if (string.IsNullOrWhiteSpace(message.From)) e.Put(MessageProperty.From, User + "@" + host);
                e.Put(ItemProperty.ContentClass, ContentClassType.Message);
                e.Put(MessageProperty.MessageID, "<" + MimeUtils.GenerateMessageId(host) + ">");
                e.Put(MessageProperty.DateReceived, now);
                e.Put(ItemProperty.CreationDate, now);
                foreach (Property p in properties) e.Props[p.Namespace + p.Name.ToLowerInvariant()] = p.Value ?? "";
                MailStore.Read(e, message.Attachment);
                Derive(e);
                e.Mime = ToMime(e, properties);
                string text = Encoding.UTF8.GetString(e.Mime);
                e.Put(MapiProperty.PR_TRANSPORT_MESSAGE_HEADERS, text.Substring(0, Math.Max(0, text.IndexOf("\r\n\r\n", StringComparison.Ordinal)) + 2));

                var sent = e.Clone();
                sent.Put(ItemProperty.Read, true);
                MailStore.Add(Mailbox.Address + "/Sent Items", sent);
                e.Put(MessageProperty.Bcc, null);
                e.Put(ItemProperty.Read, false);
                foreach (string box in Recipients(message.To, message.Cc, message.Bcc))
                    MailStore.Add(box + "/Inbox", e.Clone());
            }
        }

        public void Delete(string url)
        {
            lock (MailStore.Sync) MailStore.Remove(MailStore.Get(url));
        }

        /// <summary>
        /// Moves an item to destinationUrl (folder URL + "/" + name); a missing destination folder of the
        /// mailbox is created. When the name is taken: overwrite replaces it, else allowRename picks
        /// name-N.ext, else it throws.
        /// </summary>
        public void Move(string sourceUrl, string destinationUrl, bool overwrite, bool allowRename)
        {
            lock (MailStore.Sync) MailStore.Move(MailStore.Get(sourceUrl), destinationUrl, overwrite, allowRename);
        }

        public MultiStatus Search(SqlQuery query) => Search(query.From.Url, query);

        /// <summary>
        /// Evaluates the WHERE text on the items (and subfolders) in the folder at url, or at every depth
        /// below it for Scope.Deep. A url not starting with "http" is relative to the mailbox. Each
        /// response holds one value per selected name.
        /// </summary>
        public MultiStatus Search(string url, SqlQuery query)
        {
            var test = SqlText.Parse(query.Where?.ToString());
            lock (MailStore.Sync)
            {
                return new MultiStatus(MailStore.Under(Absolute(url), query.From.Scope == Scope.Deep).Where(e => test(e.Props))
                    .Select(e => new Response(Local(e.Url) + (e.IsFolder ? "/" : ""), query.Select.Names
                        .Select(n => new Property(n.Name, n.Namespace, SqlText.Format(e.Get(n)))).ToArray())).ToArray());
            }
        }

        /// <summary>Each attachment's Address is the item URL + "/" + its file name.</summary>
        public Attachment[] GetAttachment(string url)
        {
            lock (MailStore.Sync)
            {
                var e = MailStore.Get(url);
                return e.Files.Select(f => new Attachment(f.Name, Local(e.Url) + "/" + f.Name)).ToArray();
            }
        }

        /// <summary>An item URL gives the item as MIME text (.eml); an attachment address gives the file's bytes.</summary>
        public Stream GetInputStream(string url)
        {
            lock (MailStore.Sync)
            {
                var e = MailStore.Find(url);
                if (e != null && !e.IsFolder) return new MemoryStream(e.Mime ?? ToMime(e, null), false);
                int cut = (url ?? "").TrimEnd('/').LastIndexOf('/');
                var owner = cut > 0 ? MailStore.Find(url.Substring(0, cut)) : null;
                string name = Uri.UnescapeDataString(url.TrimEnd('/').Substring(cut + 1));
                var file = owner == null ? default : owner.Files.FirstOrDefault(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (file.Data == null) throw MailStore.NotFound(url);
                return new MemoryStream(file.Data, false);
            }
        }

        /// <summary>Stores the meeting in the organizer's Calendar and a copy in each other attendee's (To) Calendar.</summary>
        public MultiStatus SendMeetingRequest(Appointment appointment)
        {
            lock (MailStore.Sync)
            {
                var result = CreateItem(appointment);
                var e = MailStore.Get(appointment.Url);
                foreach (string box in Recipients(appointment.To).Where(b => MailStore.Key(b) != MailStore.Key(Mailbox.Address)))
                    MailStore.Add(box + "/Calendar", e.Clone());
                return result;
            }
        }

        public MultiStatus CreateItem(Appointment appointment) => Save(appointment, "Calendar", ContentClassType.Appointment, appointment.Attachment);
        public MultiStatus CreateItem(Task task) => Save(task, "Tasks", ContentClassType.Task, task.Attachment);
        public MultiStatus CreateItem(Contact contact) => Save(contact, "Contacts", ContentClassType.Person, null);
        public MultiStatus SaveItem(Appointment appointment) => CreateItem(appointment);
        public MultiStatus SaveItem(Task task) => CreateItem(task);
        public MultiStatus SaveItem(Contact contact) => CreateItem(contact);

        public Appointment GetAppointment(string url) => Load<Appointment>(url, ContentClassType.Appointment);
        public Task GetTask(string url) => Load<Task>(url, ContentClassType.Task);
        public Contact GetContact(string url) => Load<Contact>(url, ContentClassType.Person);

        /// <summary>A stored URL of this mailbox as this session reaches it.</summary>
        string Local(string url) => MailStore.Key(url).StartsWith(MailStore.Key(stored) + "/") ? Mailbox.Address + url.Substring(stored.Length) : url;

        string Absolute(string url) => string.IsNullOrEmpty(url) ? Mailbox.Address
            : url.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? url : Mailbox.Address + "/" + url.Trim('/');

        /// <summary>
        /// A new item goes to the mailbox's folder; an item read with Get... (it knows its URL) is
        /// updated in place. Attachment files are read now and added to those it has.
        /// </summary>
        MultiStatus Save(ContentItem item, string folder, string contentClass, string[] files)
        {
            lock (MailStore.Sync)
            {
                var old = item.Url == null ? null : MailStore.Find(item.Url);
                var e = new StoreEntry(item.Props);
                e.Put(ItemProperty.ContentClass, contentClass);
                e.Put(ItemProperty.CreationDate, old?.Get(ItemProperty.CreationDate) ?? DateTime.UtcNow);
                if (old != null) e.Files.AddRange(old.Files);
                MailStore.Read(e, files);
                Derive(e);
                if (old == null) item.Url = Local(MailStore.Add(Absolute(folder), e).Url);
                else { old.Props = e.Props; old.Files = e.Files; }
                return new MultiStatus(new Response(item.Url, null));
            }
        }

        T Load<T>(string url, string contentClass) where T : ContentItem, new()
        {
            lock (MailStore.Sync)
            {
                var e = MailStore.Get(url);
                if (!contentClass.Equals(e.Get(ItemProperty.ContentClass)))
                    throw new InvalidOperationException(url + " is not an item of class " + contentClass);
                return new T { Url = Local(e.Url), Props = new Dictionary<string, object>(e.Props, StringComparer.OrdinalIgnoreCase) };
            }
        }

        /// <summary>Fills the properties that no item class writes.</summary>
        void Derive(StoreEntry e)
        {
            e.Put(MessageProperty.HasAttachment, e.Files.Count > 0);
            e.Put(MessageProperty.AttachmentFileName, e.Files.Count > 0 ? e.Files.Select(f => f.Name).ToArray() : null);
            switch (e.Get(ItemProperty.ContentClass) as string)
            {
                case ContentClassType.Message:
                    if (string.IsNullOrEmpty(e.Get(ItemProperty.Body) as string) && e.Get(ItemProperty.HtmlDescription) is string html)
                        e.Put(ItemProperty.Body, WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", "")).Trim());
                    e.Put(MessageProperty.FromEmail, Addresses(e.Get(MessageProperty.From) as string).Select(a => a.Address).FirstOrDefault());
                    e.Put(MessageProperty.ReadReceipt, e.Get(MessageProperty.ReadReceipt) ?? false);
                    e.Put(MessageProperty.RequestDeliveryReport, e.Get(MessageProperty.RequestDeliveryReport) ?? false);
                    break;
                case ContentClassType.Appointment:
                    e.Put(AppointmentProperty.AllDayEvent, e.Get(AppointmentProperty.AllDayEvent) ?? false);
                    e.Put(AppointmentProperty.ResponseRequested, e.Get(AppointmentProperty.ResponseRequested) ?? false);
                    e.Put(AppointmentProperty.InstanceType, e.Get(Appointment.Recurring) is true ? InstanceType.Master : InstanceType.Single);
                    e.Put(AppointmentProperty.IsMeetingRequest, e.Get(Appointment.Status) is MeetingStatus.Confirmed);
                    e.Put(AppointmentProperty.AllAttendees, e.Get(MessageProperty.To));
                    e.Put(AppointmentProperty.Priority, e.Get(AppointmentProperty.Importance) is Importance i ? (object)((int)i - 1) : null);
                    long offset = e.Get(Appointment.Offset) is long o ? o : 0;
                    e.Put(AppointmentProperty.ReminderTime, offset > 0 && e.Get(AppointmentProperty.StartDate) is DateTime start ? (object)start.AddSeconds(-offset) : null);
                    e.Put(AppointmentProperty.TimeZone, TimeZoneInfo.Local.Id);
                    break;
                case ContentClassType.Task:
                    e.Put(TaskProperty.IsComplete, e.Get(TaskProperty.Status) is TaskStatus.Completed);
                    e.Put(TaskProperty.Owner, User);
                    break;
                case ContentClassType.Person:
                    string given = e.Get(ContactProperty.GivenName) as string, sur = e.Get(ContactProperty.Surname) as string;
                    var parts = e.Get(Contact.FileAsId) is FileAsMappingID.LastSpaceFirst ? new[] { sur, given } : new[] { given, sur };
                    e.Put(ContactProperty.FileAs, string.Join(" ", parts.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim())));
                    break;
            }
        }

        /// <summary>Mailboxes of this server (the mailbox URL's parent + "/" + local part) for the addresses.</summary>
        List<string> Recipients(params string[] lists)
        {
            string server = Mailbox.Address.Substring(0, Mailbox.Address.LastIndexOf('/'));
            return lists.SelectMany(Addresses).Select(a => a.Address.Split('@')[0].Trim()).Where(l => l.Length > 0)
                .Select(l => MailStore.Open(server + "/" + l).Address).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>Address text split on ',' and ';' outside quotes and angle brackets.</summary>
        static IEnumerable<MailboxAddress> Addresses(string text)
        {
            var parts = new List<string>();
            var sb = new StringBuilder();
            bool quoted = false;
            int angle = 0;
            foreach (char c in text ?? "")
            {
                if (c == '"') quoted = !quoted;
                else if (!quoted && c == '<') angle++;
                else if (!quoted && c == '>' && angle > 0) angle--;
                if (!quoted && angle == 0 && (c == ',' || c == ';')) { parts.Add(sb.ToString()); sb.Clear(); }
                else sb.Append(c);
            }
            parts.Add(sb.ToString());
            return parts.Select(p => p.Trim()).Where(p => p.Length > 0)
                .Select(p => MailboxAddress.TryParse(p, out MailboxAddress a) ? a : new MailboxAddress("", p)).ToList();
        }

        /// <summary>The item as a MIME message (headers, text/HTML body, attachments), CRLF line ends.</summary>
        static byte[] ToMime(StoreEntry e, Property[] headers)
        {
            var m = new MimeMessage();
            m.From.AddRange(Addresses(e.Get(MessageProperty.From) as string));
            m.To.AddRange(Addresses(e.Get(MessageProperty.To) as string));
            m.Cc.AddRange(Addresses(e.Get(MessageProperty.Cc) as string));
            m.ReplyTo.AddRange(Addresses(e.Get(MessageProperty.ReplyTo) as string));
            m.Subject = e.Get(ItemProperty.Subject) as string ?? "";
            m.Date = (DateTime)(e.Get(MessageProperty.DateReceived) ?? e.Get(ItemProperty.CreationDate) ?? DateTime.UtcNow);
            if (e.Get(MessageProperty.MessageID) is string id) m.MessageId = id.Trim('<', '>');
            if (e.Get(Message.XMailerName) is string mailer) m.Headers.Add("X-Mailer", mailer);
            if (e.Get(MessageProperty.Importance) is Importance imp && imp != Importance.Normal)
                m.Importance = imp == Importance.High ? MessageImportance.High : MessageImportance.Low;
            if (e.Get(ItemProperty.Sensitivity) is Sensitivity s && s != Sensitivity.Normal)
                m.Headers.Add("Sensitivity", s == Sensitivity.Confidential ? "Company-Confidential" : s.ToString());
            if (e.Get(MessageProperty.FromEmail) is string fromEmail)
            {
                if (e.Get(MessageProperty.ReadReceipt) is true) m.Headers.Add("Disposition-Notification-To", fromEmail);
                if (e.Get(MessageProperty.RequestDeliveryReport) is true) m.Headers.Add("Return-Receipt-To", fromEmail);
            }
            foreach (Property p in headers ?? new Property[0]) m.Headers.Add(p.Name, p.Value ?? "");
            var body = new BodyBuilder { TextBody = e.Get(ItemProperty.Body) as string, HtmlBody = e.Get(ItemProperty.HtmlDescription) as string };
            foreach (var f in e.Files) body.Attachments.Add(f.Name, f.Data);
            m.Body = body.ToMessageBody();
            var options = FormatOptions.Default.Clone();
            options.NewLineFormat = NewLineFormat.Dos;
            using (var ms = new MemoryStream())
            {
                m.WriteTo(options, ms);
                return ms.ToArray();
            }
        }
    }

    /// <summary>One item or folder: URL, properties by full schema name, attached files, MIME text of a sent message.</summary>
    internal class StoreEntry
    {
        internal string Url;
        internal bool IsFolder;
        internal Dictionary<string, object> Props;
        internal List<(string Name, byte[] Data)> Files = new List<(string, byte[])>();
        internal byte[] Mime;
        internal StoreEntry(IDictionary<string, object> props) { Props = new Dictionary<string, object>(props, StringComparer.OrdinalIgnoreCase); }
        internal string Key => MailStore.Key(Url);
        internal object Get(PropertyName p) => Props.TryGetValue(p.FullName, out object v) ? v : null;
        internal void Put(PropertyName p, object v) { if (v == null) Props.Remove(p.FullName); else Props[p.FullName] = v; }
        internal StoreEntry Clone() => new StoreEntry(Props) { IsFolder = IsFolder, Files = new List<(string, byte[])>(Files), Mime = Mime };
    }

    /// <summary>
    /// The static registry of mailboxes by URL (http://server/exchange/user). A new mailbox gets the
    /// folders Inbox, Calendar, Contacts, Tasks, Sent Items and Deleted Items. Folder URL = mailbox +
    /// "/" + path (e.g. Inbox/Archive); item URL = folder + "/" + subject-N.EML. URLs match without
    /// regard to case, %-escaping, a trailing slash, the scheme (http or https) or the user's domain
    /// (user@domain is the mailbox of user on that server).
    /// </summary>
    internal static class MailStore
    {
        internal static readonly object Sync = new object();
        static readonly List<string> boxes = new List<string>();
        static readonly List<StoreEntry> all = new List<StoreEntry>();
        static int next;

        internal static string Key(string url) => Regex.Replace(Uri.UnescapeDataString(url ?? "").Trim().TrimEnd('/').ToLowerInvariant(),
            @"^https?://([^/]*/[^/]*/[^/@]*)(@[^/]*)?", "$1");
        internal static Exception NotFound(string url) => new System.Net.Http.HttpRequestException("404 Not Found: " + url, null, HttpStatusCode.NotFound);
        internal static StoreEntry Find(string url) { string k = Key(url); return all.Find(e => e.Key == k); }
        internal static StoreEntry Get(string url) => Find(url) ?? throw NotFound(url);

        /// <summary>The mailbox at url, created when new; its Address is the URL as first registered.</summary>
        internal static Mailbox Open(string url)
        {
            string box = boxes.Find(b => Key(b) == Key(url));
            if (box == null)
            {
                boxes.Add(box = Uri.UnescapeDataString(url.Trim()).TrimEnd('/'));
                foreach (string f in new[] { "Inbox", "Calendar", "Contacts", "Tasks", "Sent Items", "Deleted Items" }) Folder(box + "/" + f);
            }
            return new Mailbox(box);
        }

        /// <summary>
        /// The folder at url, created with any missing parents inside its mailbox. A top folder's class
        /// follows its name (else urn:content-classes:folder); a subfolder takes its parent's.
        /// </summary>
        static StoreEntry Folder(string url)
        {
            var f = Find(url);
            if (f != null) return f.IsFolder ? f : throw new InvalidOperationException(url + " is not a folder");
            string path = Uri.UnescapeDataString(url.Trim()).TrimEnd('/');
            int cut = path.LastIndexOf('/');
            string parentUrl = path.Substring(0, Math.Max(0, cut)), name = path.Substring(cut + 1), cls;
            string box = boxes.Find(b => Key(b) == Key(parentUrl));
            if (box != null)
            {
                parentUrl = box;
                cls = name == "Calendar" ? ContentClassType.CalendarFolder : name == "Contacts" ? ContentClassType.ContactFolder
                    : name == "Tasks" ? ContentClassType.TaskFolder
                    : name == "Inbox" || name == "Sent Items" || name == "Deleted Items" ? ContentClassType.MailFolder : ContentClassType.Folder;
            }
            else
            {
                if (!boxes.Any(b => Key(parentUrl).StartsWith(Key(b) + "/"))) throw NotFound(url);
                var parent = Folder(parentUrl);
                parentUrl = parent.Url;
                cls = parent.Get(ItemProperty.ContentClass) as string;
            }
            f = new StoreEntry(new Dictionary<string, object>()) { Url = parentUrl + "/" + name, IsFolder = true };
            f.Put(ItemProperty.ContentClass, cls);
            all.Add(f);
            return f;
        }

        /// <summary>The URL of an existing folder or mailbox root, as stored.</summary>
        static string FolderUrl(string url) =>
            boxes.Find(b => Key(b) == Key(url)) ?? (Find(url) is StoreEntry f && f.IsFolder ? f.Url : throw NotFound(url));

        internal static void Read(StoreEntry e, string[] paths)
        {
            foreach (string path in paths ?? new string[0]) e.Files.Add((Path.GetFileName(path), File.ReadAllBytes(path)));
        }

        /// <summary>Stores e in an existing folder under a new name made from its subject.</summary>
        internal static StoreEntry Add(string folderUrl, StoreEntry e)
        {
            string folder = FolderUrl(folderUrl);
            string subject = e.Get(ItemProperty.Subject) as string ?? "";
            string name = new string(subject.Select(c => char.IsLetterOrDigit(c) || c == '-' ? c : '_').Take(40).ToArray()).Trim('_');
            e.Url = folder + "/" + (name.Length == 0 ? "item" : name) + "-" + (++next) + ".EML";
            all.Add(e);
            return e;
        }

        internal static List<StoreEntry> Under(string folderUrl, bool deep)
        {
            string k = Key(FolderUrl(folderUrl));
            return all.Where(e => deep ? e.Key.StartsWith(k + "/") : e.Key.Substring(0, Math.Max(0, e.Key.LastIndexOf('/'))) == k).ToList();
        }

        internal static void Remove(StoreEntry e)
        {
            string k = e.Key;
            all.RemoveAll(x => x.Key == k || x.Key.StartsWith(k + "/"));
        }

        internal static void Move(StoreEntry e, string dest, bool overwrite, bool allowRename)
        {
            dest = Uri.UnescapeDataString(dest.Trim()).TrimEnd('/');
            int cut = dest.LastIndexOf('/');
            string folderUrl = dest.Substring(0, Math.Max(0, cut)), name = dest.Substring(cut + 1);
            string folder = boxes.Find(b => Key(b) == Key(folderUrl)) ?? Folder(folderUrl).Url, target = folder + "/" + name;
            if (Key(target) == e.Key) return;
            var taken = Find(target);
            for (int n = 1; taken != null && !overwrite && allowRename; n++)
                taken = Find(target = folder + "/" + Path.GetFileNameWithoutExtension(name) + "-" + n + Path.GetExtension(name));
            if (taken != null)
            {
                if (!overwrite) throw new InvalidOperationException("412 Precondition Failed: " + target + " exists");
                Remove(taken);
            }
            string old = e.Url, k = e.Key;
            foreach (var x in all.Where(x => x.Key == k || x.Key.StartsWith(k + "/")).ToList()) x.Url = target + x.Url.Substring(old.Length);
        }
    }
}

// Stand-in for the WebDAV Exchange library's session, result and enumeration types (no network is used).
using System.Linq;
using System.Net;

namespace Independentsoft.Webdav.Exchange
{
    public enum Importance { Low, Normal, High }

    public enum Sensitivity { Normal, Personal, Private, Confidential }

    public enum BusyStatus { Free, Tentative, Busy, OutOfOffice }

    public enum InstanceType { Single, Master }

    public enum MeetingStatus { None, Confirmed }

    public enum TaskStatus { NotStarted, InProgress, Completed, WaitingOnOthers, Deferred }

    public enum FileAsMappingID { None, LastSpaceFirst }

    /// <summary>The DAV:contentclass values of items and folders.</summary>
    public static class ContentClassType
    {
        public const string Message = "urn:content-classes:message", Appointment = "urn:content-classes:appointment",
            Task = "urn:content-classes:task", Person = "urn:content-classes:person",
            MailFolder = "urn:content-classes:mailfolder", TaskFolder = "urn:content-classes:taskfolder",
            ContactFolder = "urn:content-classes:contactfolder", Folder = "urn:content-classes:folder",
            CalendarFolder = "urn:content-classes:calendarfolder";
    }

    public class WebdavSession
    {
        internal readonly ICredentials Credentials;
        public WebdavSession(ICredentials credentials) { Credentials = credentials; }
        /// <summary>Kept only; the in-memory store makes no connection.</summary>
        public IWebProxy Proxy { get; set; }
        /// <summary>Mailbox URL, e.g. http://server/exchange/user.</summary>
        public string UserMailbox { get; set; }
    }

    public class Mailbox
    {
        internal Mailbox(string address) { Address = address; }
        /// <summary>The mailbox URL without a trailing slash.</summary>
        public string Address { get; }
        public string Root => Address + "/";
    }

    public class PropertyName
    {
        public PropertyName(string name, string ns) { Name = name; Namespace = ns; }
        public string Name { get; }
        public string Namespace { get; }
        internal string FullName => Namespace + Name;
    }

    public class Property
    {
        public Property(string name, string ns, string value) { Name = name; Namespace = ns; Value = value; }
        public string Name { get; }
        public string Namespace { get; }
        public string Value { get; }
        internal string FullName => Namespace + Name;
    }

    public class Response
    {
        internal Response(string href, Property[] properties) { HRef = href; Values = properties; }
        public string HRef { get; }
        internal readonly Property[] Values;
    }

    public class MultiStatus
    {
        internal MultiStatus(params Response[] responses) { Response = responses; }
        public Response[] Response { get; }
    }

    public class SearchResultRecord
    {
        internal SearchResultRecord(string address, Property[] properties) { Address = address; Property = properties; }
        public string Address { get; }
        /// <summary>One value per requested name, in request order.</summary>
        public Property[] Property { get; }
    }

    public class SearchResult
    {
        public SearchResult(MultiStatus multiStatus, PropertyName[] propertyNames)
        {
            Record = multiStatus.Response.Select(r => new SearchResultRecord(r.HRef, propertyNames.Select(n =>
                r.Values?.FirstOrDefault(p => p.FullName == n.FullName) ?? new Property(n.Name, n.Namespace, null)).ToArray())).ToArray();
        }
        public SearchResultRecord[] Record { get; }
        public int Count => Record.Length;
    }

    public class Attachment
    {
        internal Attachment(string fileName, string address) { FileName = fileName; Address = address; }
        public string FileName { get; }
        public string Address { get; }
    }
}

// Replaces Rebex.Net's ImapSearchParameter (Rebex is not used): each one is a MailKit SearchQuery.
using System;
using MailKit.Search;

namespace Rebex.Net
{
    public class ImapSearchParameter
    {
        internal readonly SearchQuery Query;

        private ImapSearchParameter(SearchQuery query) { Query = query; }

        public static ImapSearchParameter Subject(string text) { return new ImapSearchParameter(SearchQuery.SubjectContains(text)); }
        public static ImapSearchParameter From(string text) { return new ImapSearchParameter(SearchQuery.FromContains(text)); }
        public static ImapSearchParameter To(string text) { return new ImapSearchParameter(SearchQuery.ToContains(text)); }
        public static ImapSearchParameter CC(string text) { return new ImapSearchParameter(SearchQuery.CcContains(text)); }
        public static ImapSearchParameter Body(string text) { return new ImapSearchParameter(SearchQuery.BodyContains(text)); }

        // Arrival (the server's INTERNALDATE) on or after the day of 'from' and before the day of 'to'.
        public static ImapSearchParameter Arrived(DateTime from, DateTime to)
        {
            return new ImapSearchParameter(SearchQuery.DeliveredAfter(from).And(SearchQuery.DeliveredBefore(to)));
        }

        public static ImapSearchParameter HasFlagsAllOf(ImapMessageFlags flags)
        {
            return new ImapSearchParameter((flags & ImapMessageFlags.Seen) != 0 ? SearchQuery.Seen : SearchQuery.All);
        }

        public static ImapSearchParameter HasFlagsNoneOf(ImapMessageFlags flags)
        {
            return new ImapSearchParameter((flags & ImapMessageFlags.Seen) != 0 ? SearchQuery.NotSeen : SearchQuery.All);
        }

        public static ImapSearchParameter And(params ImapSearchParameter[] parameters)
        {
            SearchQuery query = null;
            foreach (ImapSearchParameter parameter in parameters)
                query = query == null ? parameter.Query : query.And(parameter.Query);
            return new ImapSearchParameter(query ?? SearchQuery.All);
        }
    }
}

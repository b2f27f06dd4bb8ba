// Replaces Rebex.Mime's MimeHeader and its collection (Rebex is not used): filled from MimeKit's HeaderList.
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Rebex.Mime
{
    public class MimeHeader
    {
        internal MimeHeader(string name, string raw)
        {
            Name = name;
            Raw = raw;
        }

        public string Name { get; }

        // The value as written in the message: text after the colon, folding kept, final line break dropped.
        public string Raw { get; }
    }

    public class MimeHeaderCollection : IEnumerable<MimeHeader>
    {
        private readonly List<MimeHeader> headers = new List<MimeHeader>();

        internal MimeHeaderCollection() { }

        internal MimeHeaderCollection(MimeKit.HeaderList list)
        {
            foreach (MimeKit.Header header in list)
                headers.Add(new MimeHeader(header.Field, Encoding.UTF8.GetString(header.RawValue).TrimEnd('\r', '\n')));
        }

        public int Count { get { return headers.Count; } }

        public void Add(string name, string value)
        {
            headers.Add(new MimeHeader(name, value));
        }

        public IEnumerator<MimeHeader> GetEnumerator() { return headers.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

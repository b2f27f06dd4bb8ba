// Replaces the file writing behind Rebex's Save methods (Rebex is not used): MimeKit writes the bytes.
using System.IO;
using MimeKit;

namespace Rebex.IO
{
    internal static class EntityFile
    {
        private static readonly FormatOptions Crlf = new FormatOptions { NewLineFormat = NewLineFormat.Dos };

        // A whole message, as an .eml file with CRLF line ends.
        internal static void SaveMessage(MimeMessage message, string path)
        {
            using (FileStream stream = File.Create(path))
                message.WriteTo(Crlf, stream);
        }

        // An attachment's decoded content; an attached message is written as .eml text.
        internal static void SaveContent(MimeEntity entity, string path)
        {
            using (FileStream stream = File.Create(path))
            {
                var part = entity as MimePart;
                var message = entity as MessagePart;
                if (part != null && part.Content != null)
                    part.Content.DecodeTo(stream);
                else if (message != null && message.Message != null)
                    message.Message.WriteTo(Crlf, stream);
            }
        }
    }
}

// Replaces Rebex.Mail's Attachment and LinkedResource (Rebex is not used): they wrap MimeKit parts.
using System.IO;
using MimeKit;
using Rebex.IO;

namespace Rebex.Mail
{
    public class Attachment
    {
        internal readonly string SourcePath;
        private readonly MimeEntity entity;

        // An attachment to send, read from this file.
        public Attachment(string path)
        {
            SourcePath = path;
            FileName = Path.GetFileName(path);
        }

        internal Attachment(MimeEntity entity)
        {
            this.entity = entity;
            FileName = MimeView.FileName(entity);
        }

        public string FileName { get; }

        public void Save(string path)
        {
            if (entity != null)
                EntityFile.SaveContent(entity, path);
            else
                File.Copy(SourcePath, path, true);
        }
    }

    public class LinkedResource
    {
        private readonly MimeEntity entity;

        internal LinkedResource(MimeEntity entity)
        {
            this.entity = entity;
            FileName = MimeView.FileName(entity);
            ContentType = new Rebex.Mime.Headers.ContentType(entity.ContentType);
        }

        public Rebex.Mime.Headers.ContentType ContentType { get; }

        public string FileName { get; }

        public void Save(string path)
        {
            EntityFile.SaveContent(entity, path);
        }
    }
}

/*
 * Holds attachment-saving options: whether to save, the SaveMode, a destination that starts as an
 * empty string, and a ReOcurrenceConstruct that starts null.
 */
using AutoMate.Plugins.Email.Actions;

namespace AutoMate.Plugins.Email.Constructs
{
    public class AttachmentOptionsConstruct
    {
        public bool SaveAttachment { get; set; }
        public SaveMode Mode { get; set; }
        public string Destination { get; set; }
        public ReOcurrenceConstruct ReOcurrenceConstruct { get; set; }

        public AttachmentOptionsConstruct()
        {
            Destination = string.Empty;
        }
    }
}

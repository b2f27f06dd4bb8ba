/*
 * Describes message filter fields: text for From, To, Subject, Cc and Body, BoolFilter values for
 * attachments and read state, and two optional date bounds.
 */
using AutoMate.Plugins.Email.Datasets;
using AutoMate.Plugins.Email.Actions;
using AutoMate.Plugins.Utilities;

namespace AutoMate.Plugins.Email.Core
{
    public interface IFilterBinder
    {
    
        string From { get; set; }
        string To { get; set; }
        string Subject { get; set; }
        string Cc { get; set; }
        string Body { get; set; }
        BoolFilter HasAttachments { get; set; }
        BoolFilter HasRead { get; set; }
        /// <summary>
        /// Each date bound is a settable bool paired with a get-only DateTimeBinder, so callers can
        /// change the binder's contents but cannot replace it.
        /// </summary>
        bool HasIfNewerThan { get; set; }
        AutoMate.Plugins.Utilities.DateTimeBinder IfNewerThan { get; }
        bool HasIfOlderThan { get; set; }
        AutoMate.Plugins.Utilities.DateTimeBinder IfOlderThan { get; }
    }
}

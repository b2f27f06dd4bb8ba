/*
 * Carries the criteria the IMAP and POP3 clients read when listing, archiving or deleting mail;
 * nothing is filtered unless UseFilter is set, and each date bound counts only when its own Use
 * flag is also set.
 */
using System;

namespace AutoMate.Plugins.Email.Filters
{
    public class MessageFilter
    {
        public String From { get; set; }
        public String To { get; set; }
        public String CC { get; set; }
        public String BCC { get; set; }
        public String Subject { get; set; }
        public String Body { get; set; }
        public String HasAttachment { get; set; }
        public String HasBeenRead { get; set; }
        
        public Boolean UseNewerThanDate { get; set; }
        public DateTime NewerThanDate { get; set; }
        public Boolean UseOlderThanDate { get; set; }
        public DateTime OlderThanDate { get; set; }
        public Boolean UseFilter { get; set; }
        public String QueryString { get; set; }
        
        public MessageFilter() {}
    }
}

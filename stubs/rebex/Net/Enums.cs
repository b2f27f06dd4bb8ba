// Replaces Rebex.Net's option and status enums (Rebex is not used): MailKit does the work they choose.
using System;

namespace Rebex.Net
{
    public enum SmtpSecurity { Unsecure, Explicit, Implicit }
    public enum ImapSecurity { None, Explicit, Implicit }
    public enum Pop3Security { None, Explicit, Implicit }

    // Auto lets MailKit pick; the others force one SASL mechanism (ClearText: IMAP LOGIN or POP3 USER/PASS).
    public enum SmtpAuthentication { Auto, Plain, Login, CramMD5, DigestMD5, Ntlm, GssApi }
    public enum ImapAuthentication { Auto, ClearText, Plain, Login, CramMD5, DigestMD5, Ntlm, GssApi }
    public enum Pop3Authentication { Auto, ClearText, Apop, Plain, Login, CramMD5, DigestMD5, Ntlm, GssApi }

    [Flags]
    public enum SmtpExtensions { Pipelining = 1, Chunking = 2 }

    [Flags]
    public enum DeliveryStatusNotificationConditions { None = 0, Success = 1, Failure = 2, Delay = 4 }

    public enum DeliveryStatusNotificationOriginalMessageMethod { HeadersOnly = 1 }

    [Flags]
    public enum ImapListFields { Envelope = 1, Flags = 2, Size = 4 }

    [Flags]
    public enum ImapMessageFlags { Seen = 1 }

    [Flags]
    public enum Pop3ListFields { FastList = 0, Envelope = 1, Size = 2 }
}

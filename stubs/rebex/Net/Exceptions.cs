// Replaces Rebex.Net's SmtpException and Pop3Exception (Rebex is not used): thrown by the MailKit-backed clients.
using System;

namespace Rebex.Net
{
    public enum SmtpExceptionStatus { ConnectionClosed }

    public class SmtpException : Exception
    {
        public SmtpException(string message, SmtpExceptionStatus status, Exception inner) : base(message, inner) { Status = status; }
        public SmtpExceptionStatus Status { get; }
    }

    public enum Pop3ExceptionStatus { ServerLoginFailed }

    public class Pop3Exception : Exception
    {
        public Pop3Exception(string message, Pop3ExceptionStatus status, Exception inner) : base(message, inner) { Status = status; }
        public Pop3ExceptionStatus Status { get; }
    }
}

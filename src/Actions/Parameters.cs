/*
 * Holds default settings as string constants: the standard plain and implicit-TLS ports for SMTP,
 * IMAP and POP3, default mailbox folder names, and two timeout values, one of them for Exchange.
 */
using AutoMate.Plugins.Email.Actions;

namespace AutoMate.Plugins.Email.Actions
{
  public class Parameters
  {
    public const string Default_SmtpPort = "25";
    public const string Default_SmtpImplicitPort = "465";
    public const string Default_ImapPort = "143";
    public const string Default_ImapImplicitPort = "993";
    public const string Default_Pop3Port = "110";
    public const string Default_Pop3ImplicitPort = "995";
    public const string Default_AppointmentFolder = "Calendar";
    public const string Default_ContactFolder = "Contacts";
    public const string Default_TaskFolder = "Tasks";
    public const string Default_EmailFolder = "Inbox";
    public const string Default_Timeout = "60";
    public const string Default_ExchangeTimeout = "100";
  }
}

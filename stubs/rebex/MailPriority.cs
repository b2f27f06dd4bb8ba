// Replaces Rebex.Mail's MailPriority (Rebex is not used: its mail work is done by MailKit/MimeKit).
namespace Rebex.Mail
{
    public enum MailPriority { Low, Normal, High }
}

/*
 * Declares Connect, SendEmail taking a MessageConstruct, and Disconnect for mail senders.
 */
using AutoMate.Plugins.Email.Constructs;
using AutoMate.Plugins.Email.Actions;

namespace AutoMate.Plugins.Email.Core
{
    public interface ISendEmail
    {
        void Connect();
        void SendEmail(MessageConstruct msgConstruct);
        void Disconnect();
    }
}

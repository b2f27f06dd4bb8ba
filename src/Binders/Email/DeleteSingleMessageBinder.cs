/*
 * Holds which message a delete-single-message action targets and moves it between AML parameters
 * and properties, with server settings handled by EmailServerBinder. One MessageID string carries
 * either a message ID or a sequence value, and MessageMode records which one and so which AML key
 * is used.
 */
using System;
using System.Text;
using AutoMate.Plugins.Email.Actions;
using AutoMate.Utilities.v10;
using AutoMate.Plugins.Email.Core;

namespace AutoMate.Plugins.Email.Binders.Email
{
    public class DeleteSingleMessageBinder : EmailServerBinder
    {
        #region Constants

        public const string PMessageID = "MESSAGEID";
        public const string PMessage = "MESSAGE";

        #endregion Attribute Constants



        #region Private Fields

        private MessageMode _MessageMode;
        private string _MessageID;
        #endregion



        #region Public UI Interfaces

        public MessageMode MessageMode
        {
            get
            {
                return _MessageMode;
            }
            set
            {
                _MessageMode = value;
                RaisePropertyChanged("MessageMode");
            }
        }

        public string MessageID
        {
            get
            {
                return _MessageID;
            }
            set
            {
                _MessageID = value;
                RaisePropertyChanged("MessageID");
            }
        }

        #endregion Public UI Interfaces


        #region Binder Implementation

        public override void Load(AmlParam p, IContext context)
        {
            base.Load(p, context);

            // Optional if they want to get a particular message ID
            if (p.Has(PMessage))
            {
                // MESSAGE takes precedence: if both keys exist, MESSAGEID is ignored.
                MessageMode = MessageMode.Sequence;
                MessageID = p.GetString(PMessage);
            }
            else
            {
                // Without MESSAGE, ID mode is assumed even when MESSAGEID is missing too.
                MessageMode = MessageMode.ID;
                MessageID = p.GetString(PMessageID);
            }
        }

        public override void Save(AmlParam p, IContext context)
        {
            base.Save(p, context);

            // Exactly one key is written, so a reload picks the same mode.
            if (MessageMode == MessageMode.ID)
                p.Set(PMessageID, MessageID);
            else
                p.Set(PMessage, MessageID);
        }

        #endregion Binder Implementation
    }
}

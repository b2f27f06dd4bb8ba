/*
 * Holds the settings of a get-single-message action: the dataset that receives the message, which
 * message to fetch, a remove flag and how attachments are saved, with server settings from
 * EmailServerBinder. Load and Save mirror each other, storing flags only when they differ from
 * what Load would assume, and MessageMode decides whether MessageID is written under the ID key or
 * the sequence key. RResultDataset gives callers a checked dataset name.
 */
using System;
using System.Text;
using AutoMate.Plugins.Email.Actions;
using AutoMate.Plugins.Email.Core;
using AutoMate.Utilities.v10;


namespace AutoMate.Plugins.Email.Binders.Email
{
    public class GetSingleMessageBinder : EmailServerBinder
    {
        #region Constants

        // For Automation
        public const string PResultDataset = "RESULTDATASET";

        // Not for UI/newer builds but to be retained for backwards compatibility
        public const string PRemoveMessage = "REMOVEMESSAGE";

        /// <summary>
        /// Both keys feed the single MessageID property; MessageMode records which one applied.
        /// </summary>
        public const string PMessageID = "MESSAGEID";
        public const string PMessage = "MESSAGE";

        // For handling attachments
        public const string PSaveAttachments = "SAVEATTACHMENTS";
        public const string PAttachDestination = "ATTACHMENTDEST";
        public const string PSaveMode = "SAVEMODE";
        #endregion Constants

        #region Private Fields
        private string _ResultDataset;
        /// <summary>
        /// Save writes REMOVEMESSAGE only when true.
        /// </summary>
        private bool _RemoveMessage;

        private MessageMode _MessageMode;
        private string _MessageID;

        // For handling attachments
        private bool _SaveAttachments;
        private string _AttachDestination;
        /// <summary>
        /// DoNotSave is Load's fallback and is never written by Save.
        /// </summary>
        private SaveMode _SaveMode;

        #endregion Private Fields

        #region Public UI Interfaces

        public string ResultDataset
        {
            get
            {
                return _ResultDataset;
            }
            set
            {
                _ResultDataset = value;
                RaisePropertyChanged("ResultDataset");
            }
        }

        public bool RemoveMessage
        {
            get
            {
                return _RemoveMessage;
            }
            set
            {
                _RemoveMessage = value;
                RaisePropertyChanged("RemoveMessage");
            }
        }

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

        public bool SaveAttachments
        {
            get
            {
                return _SaveAttachments;
            }
            set
            {
                _SaveAttachments = value;
                RaisePropertyChanged("SaveAttachments");
            }
        }

        public string AttachDestination
        {
            get
            {
                return _AttachDestination;
            }
            set
            {
                _AttachDestination = value;
                RaisePropertyChanged("AttachDestination");
            }
        }

        public SaveMode SaveMode
        {
            get
            {
                return _SaveMode;
            }
            set
            {
                _SaveMode = value;
                RaisePropertyChanged("SaveMode");
            }
        }

        #endregion Public UI Interfaces

        #region Public Properties

        /// <summary>
        /// Throws MissingRequiredParameterException naming RESULTDATASET when ResultDataset is
        /// null, empty or whitespace, instead of returning a blank name.
        /// </summary>
        public string RResultDataset
        {
            get
            {
                if (String.IsNullOrWhiteSpace(ResultDataset))
                    throw new MissingRequiredParameterException(PResultDataset);

                return ResultDataset;
            }
        }

        #endregion Public Properties

        #region Binder Implementation
        public override void Load(AmlParam p, IContext context)
        {
            base.Load(p, context);

            ResultDataset = p.GetString(PResultDataset);

            // More for backwards compatibility
            RemoveMessage = p.GetBoolean(PRemoveMessage);

            // Optional if they want to get a particular message ID
            if (p.Has(PMessage))
            {
                // MESSAGE takes precedence over MESSAGEID; without it ID mode is assumed even if
                // MESSAGEID is missing.
                MessageMode = MessageMode.Sequence;
                MessageID = p.GetString(PMessage);
            }
            else
            {
                MessageMode = MessageMode.ID;
                MessageID = p.GetString(PMessageID);
            }

            // Handle attachments
            SaveAttachments = p.GetBoolean(PSaveAttachments, true);
            // SaveAttachments falls back to true above, so an action without SAVEATTACHMENTS saves
            // attachments; the destination and mode are read whatever the flag.
            AttachDestination = p.GetString(PAttachDestination);
            SaveMode = p.GetEnum<SaveMode>(PSaveMode, SaveMode.DoNotSave);

        }


        public override void Save(AmlParam p, IContext context)
        {
            base.Save(p, context);

            // The dataset name is always written, even blank; checking it is left to
            // RResultDataset.
            p.Set(PResultDataset, ResultDataset);
            if (RemoveMessage) p.Set(PRemoveMessage, RemoveMessage);

            // Exactly one message key is written, so a reload restores the same mode.
            if (MessageMode == MessageMode.ID)
                p.Set(PMessageID, MessageID);
            else
                p.Set(PMessage, MessageID);

            // With saving on, the destination is always written and SAVEMODE only when not
            // DoNotSave; with it off, only the false flag is stored and destination and mode are
            // dropped.
            if (SaveAttachments)
            {
                p.Set(PAttachDestination, AttachDestination);
                if (SaveMode != SaveMode.DoNotSave)
                    p.Set(PSaveMode, SaveMode);

            }
            else
            {
                // False must be stored explicitly, since an absent key loads as true.
                p.Set(PSaveAttachments, SaveAttachments, true);
            }

        }
        #endregion Binder Implementation
    }
}

/*
 * Holds the settings of an email action that reads whole messages into a named dataset. It can
 * also save their attachments to a destination under a chosen save mode. The same text,
 * attachment, read-state and date filters apply, with the body filter loaded and saved alongside
 * the other text filters. Load reads the base binder's settings and then every key of this class,
 * falling back to defaults for absent keys. Save writes back sparsely, so most keys reach the
 * store only when they differ from those defaults or are switched on.
 */
using System;
using AutoMate.Plugins.Utilities;
using AutoMate.Plugins.Email.Actions;

namespace AutoMate.Plugins.Email.Binders.Email
{
    public class GetAllMessagesBinder : EmailServerBinder, Core.IFilterBinder
    {
        // ReSharper disable MemberCanBePrivate.Global
        // ReSharper disable InconsistentNaming
        // ReSharper disable UnusedAutoPropertyAccessor.Global
        public const string PResultDataset = "RESULTDATASET";

        public const string PRemoveMessage = "REMOVEMESSAGE"; 

        /// <summary>
        /// SaveAttachments decides in Save whether ATTACHMENTDEST and SAVEMODE are written at all.
        /// </summary>
        public const string PSaveAttachments = "SAVEATTACHMENTS";
        public const string PAttachDestination = "ATTACHMENTDEST";
        public const string PSaveMode = "SAVEMODE";

        /// <summary>
        /// As with the other keys, these strings identify stored values, so renaming one hides
        /// values saved under the old text.
        /// </summary>
        public const string PFrom = "FROM";
        public const string PTo = "TO";
        public const string PSubject = "SUBJECT";
        public const string PCc = "CC";
        public const string PBody = "BODY";
        public const string PHasAttachments = "HASATTACHMENT";
        public const string PHasRead = "HASBEENREAD";
        public const string PIfOlder = "IFOLDERTHAN";
        public const string PIfNewer = "IFNEWERTHAN";


        private string _ResultDataset;
        public string ResultDataset
        {
            get { return _ResultDataset; }
            // Each setter raises a change notification under the literal property name, which has
            // to stay in step with the property if it is renamed.
            set { _ResultDataset = value; RaisePropertyChanged("ResultDataset"); }
        }

        private bool _RemoveMessage = false;
        public bool RemoveMessage
        {
            get { return _RemoveMessage; }
            set { _RemoveMessage = value; RaisePropertyChanged("RemoveMessage"); }
        }

        private bool _SaveAttachments = false;
        public bool SaveAttachments
        {
            get { return _SaveAttachments; }
            set { _SaveAttachments = value; RaisePropertyChanged("SaveAttachments"); }
        }
        private string _AttachDestination;
        public string AttachDestination
        {
            get { return _AttachDestination; }
            set { _AttachDestination = value; RaisePropertyChanged("AttachDestination"); }
        }
        private SaveMode _SaveMode;
        public SaveMode SaveMode
        {
            get { return _SaveMode; }
            set { _SaveMode = value; RaisePropertyChanged("SaveMode"); }
        }

        private string _From;
        public string From
        {
            get { return _From; }
            set { _From = value; RaisePropertyChanged("From"); }
        }
        private string _To;
        public string To
        {
            get { return _To; }
            set { _To = value; RaisePropertyChanged("To"); }
        }
        private string _Subject;
        public string Subject
        {
            get { return _Subject; }
            set { _Subject = value; RaisePropertyChanged("Subject"); }
        }
        private string _Cc;
        public string Cc
        {
            get { return _Cc; }
            set { _Cc = value; RaisePropertyChanged("Cc"); }
        }
        private string _Body;
        public string Body
        {
            get { return _Body; }
            set { _Body = value; RaisePropertyChanged("Body"); }
        }
        private BoolFilter _HasAttachments;
        public BoolFilter HasAttachments
        {
            get { return _HasAttachments; }
            set { _HasAttachments = value; RaisePropertyChanged("HasAttachments"); }
        }
        private BoolFilter _HasRead;
        public BoolFilter HasRead
        {
            get { return _HasRead; }
            set { _HasRead = value; RaisePropertyChanged("HasRead"); }
        }

        private bool _HasIfNewerThan = false;
        public bool HasIfNewerThan
        {
            get { return _HasIfNewerThan; }
            set { _HasIfNewerThan = value; RaisePropertyChanged("HasIfNewerThan"); }
        }

        public DateTimeBinder IfNewerThan { get; private set; }

        private bool _HasIfOlderThan = false;
        public bool HasIfOlderThan       
        {
            get { return _HasIfOlderThan; }
            set { _HasIfOlderThan = value; RaisePropertyChanged("HasIfOlderThan"); }
        }
        /// <summary>
        /// Both date binders are created in the constructor and never replaced, so Load and Save
        /// use them without null checks.
        /// </summary>
        public DateTimeBinder IfOlderThan { get; private set; }

        public GetAllMessagesBinder()
        {
            IfNewerThan = new DateTimeBinder();
            IfOlderThan = new DateTimeBinder();
        }

        /// <summary>
        /// Null, empty or whitespace-only text, for example "", throws
        /// MissingRequiredParameterException naming RESULTDATASET instead of returning an unusable
        /// name.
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

        public override void Load(AmlParam p, IContext context)
        {
            base.Load(p, context);

            // True is passed as the fallback, so a store with no SAVEATTACHMENTS key loads with
            // saving on; Save depends on this by writing the key only when it is false.
            SaveAttachments = p.GetBoolean(PSaveAttachments, true);
            AttachDestination = p.GetString(PAttachDestination);
            // DoNotSave is used when the key is absent, and Save skips writing exactly that value,
            // so the two stay consistent.
            SaveMode = p.GetEnum(PSaveMode, SaveMode.DoNotSave);

            ResultDataset = p.GetString(PResultDataset);
            RemoveMessage = p.GetBoolean(PRemoveMessage);

            From = p.GetString(PFrom);
            To = p.GetString(PTo);
            Subject = p.GetString(PSubject);
            Cc = p.GetString(PCc);
            // Body is read with the other text filters; an absent key leaves it as GetString
            // returns it, and Save writes it back only when it is non-empty.
            Body = p.GetString(PBody);
            HasAttachments = p.GetEnum(PHasAttachments, BoolFilter.None);
            HasRead = p.GetEnum(PHasRead, BoolFilter.None);
            // The flag follows the key's presence on every load, so a binder that is loaded
            // twice does not keep a limit switched on from the earlier load.
            HasIfNewerThan = p.Has(PIfNewer);
            IfNewerThan.DateTimeExpression = p.GetString(PIfNewer);
            HasIfOlderThan = p.Has(PIfOlder);
            IfOlderThan.DateTimeExpression = p.GetString(PIfOlder);
        }

        public override void Save(AmlParam p, IContext context)
        {
            base.Save(p, context);

            p.Set(PResultDataset, ResultDataset);

            if (RemoveMessage)
                p.Set(PRemoveMessage, RemoveMessage);

            // Example: with SaveAttachments true and SaveMode DoNotSave, only ATTACHMENTDEST is
            // written, whatever its value. With SaveAttachments false, only SAVEATTACHMENTS is
            // written and the destination and mode are not stored.
            if (SaveAttachments)
            {
                p.Set(PAttachDestination, AttachDestination);
                if (SaveMode != SaveMode.DoNotSave)
                    p.Set(PSaveMode, SaveMode);
            }
            else
            {
                p.Set(PSaveAttachments, SaveAttachments, true);
            }

            if (!String.IsNullOrEmpty(From))
                p.Set(PFrom, From);
            if (!String.IsNullOrEmpty(To))
                p.Set(PTo, To);
            if (!String.IsNullOrEmpty(Subject))
                p.Set(PSubject, Subject);
            if (!String.IsNullOrEmpty(Body))
                p.Set(PBody, Body);
            if (!String.IsNullOrEmpty(Cc))
                p.Set(PCc, Cc);

            // None means no attachment filter and is the fallback Load uses, so it is not written.
            if(HasAttachments != BoolFilter.None)
                p.Set(PHasAttachments, HasAttachments);

            // The read-state filter is stored only for a non-POP3 protocol or a Session
            // connection; otherwise it is left out on save even though Load reads it.
            if (ProtocolType != GetEmailProtocol.Pop3 
                || ConnectionType == ConnectionType.Session)
            {
                if (HasRead != BoolFilter.None)
                    p.Set(PHasRead, HasRead);
            }

            // Each date limit is written only while its flag is on, and the next Load turns the
            // flag back on only if the key is present.
            if (HasIfNewerThan)
            {
                p.Set(PIfNewer, IfNewerThan.DateTimeExpression);
            }

            if (HasIfOlderThan)
            {
                p.Set(PIfOlder, IfOlderThan.DateTimeExpression);
            }
        }
    }
}

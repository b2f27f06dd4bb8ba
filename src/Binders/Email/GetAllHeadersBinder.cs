/*
 * Holds the settings of an email action that reads message headers into a named dataset. Optional
 * filters cover sender, recipients, subject, CC, attachments, read state and a date range. Load
 * fills the properties from an AmlParam after the base binder has read its own part. Save writes
 * them back but leaves out filters that are empty or at their neutral value, so an absent key
 * reads back as the same default. RResultDataset is the checked way to get a dataset name that
 * must be present.
 */
using System;
using AutoMate.Plugins.Utilities;
using AutoMate.Plugins.Email.Actions;

namespace AutoMate.Plugins.Email.Binders.Email
{
    public class GetAllHeadersBinder : EmailServerBinder, Core.IFilterBinder
    {
        // ReSharper disable MemberCanBePrivate.Global
        // ReSharper disable InconsistentNaming
        // ReSharper disable UnusedAutoPropertyAccessor.Global
        public const string PResultDataset = "RESULTDATASET";

        public const string PRemoveMessage = "REMOVEMESSAGE"; 

        /// <summary>
        /// These strings are the keys under which values sit in the parameter store; changing one
        /// means Load no longer finds values saved under the old key.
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
            // The string passed to RaisePropertyChanged must match the property name exactly;
            // every setter in this class follows that pattern, so a rename has to change both.
            set { _ResultDataset = value; RaisePropertyChanged("ResultDataset"); }
        }

        private bool _RemoveMessage = false;
        public bool RemoveMessage
        {
            get { return _RemoveMessage; }
            set { _RemoveMessage = value; RaisePropertyChanged("RemoveMessage"); }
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

        /// <summary>
        /// Tells whether the IfNewerThan limit applies; Load sets it from the key's presence.
        /// </summary>
        private bool _HasIfNewerThan = false;
        public bool HasIfNewerThan
        {
            get { return _HasIfNewerThan; }
            set { _HasIfNewerThan = value; RaisePropertyChanged("HasIfNewerThan"); }
        }

        /// <summary>
        /// Created once in the constructor, after which only its DateTimeExpression changes, so
        /// Load can assign to it without a null check; HasIfNewerThan decides whether the
        /// expression counts.
        /// </summary>
        public DateTimeBinder IfNewerThan { get; private set; }

        private bool _HasIfOlderThan = false;
        public bool HasIfOlderThan       
        {
            get { return _HasIfOlderThan; }
            set { _HasIfOlderThan = value; RaisePropertyChanged("HasIfOlderThan"); }
        }
        public DateTimeBinder IfOlderThan { get; private set; }

        public GetAllHeadersBinder()
        {
            IfNewerThan = new DateTimeBinder();
            IfOlderThan = new DateTimeBinder();
        }

        /// <summary>
        /// Use this instead of ResultDataset where a name is required: null, empty or
        /// whitespace-only text such as "  " throws MissingRequiredParameterException naming the
        /// RESULTDATASET key.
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
            // The base binder loads its own settings first; this method then reads only this
            // class's keys.
            base.Load(p, context);

            ResultDataset = p.GetString(PResultDataset);
            RemoveMessage = p.GetBoolean(PRemoveMessage);

            From = p.GetString(PFrom);
            To = p.GetString(PTo);
            Subject = p.GetString(PSubject);
            Cc = p.GetString(PCc);
            // An absent key falls back to BoolFilter.None, which is the value Save treats as no
            // filter and does not write.
            HasAttachments = p.GetEnum(PHasAttachments, BoolFilter.None);
            HasRead = p.GetEnum(PHasRead, BoolFilter.None);
            // The presence of the key, not its text, switches the limit on; this matches Save,
            // which writes the key only while the flag is set.
            HasIfNewerThan = p.Has(PIfNewer);
            IfNewerThan.DateTimeExpression = p.GetString(PIfNewer);
            HasIfOlderThan = p.Has(PIfOlder);
            IfOlderThan.DateTimeExpression = p.GetString(PIfOlder);
        }

        public override void Save(AmlParam p, IContext context)
        {
            base.Save(p, context);

            p.Set(PResultDataset, ResultDataset);

            // Only true is written, so a false setting leaves no key in the store.
            if (RemoveMessage)
                p.Set(PRemoveMessage, RemoveMessage);

            if (!String.IsNullOrEmpty(From))
                p.Set(PFrom, From);
            if (!String.IsNullOrEmpty(To))
                p.Set(PTo, To);
            if (!String.IsNullOrEmpty(Subject))
                p.Set(PSubject, Subject);
            if (!String.IsNullOrEmpty(Cc))
                p.Set(PCc, Cc);

            if (HasAttachments != BoolFilter.None)
                p.Set(PHasAttachments, HasAttachments);

            // HasRead is stored only when the protocol is not POP3 or the connection type is
            // Session; for a POP3 action on any other connection type the read filter is dropped
            // on save, although Load still reads it.
            if (ProtocolType != GetEmailProtocol.Pop3
                || ConnectionType == ConnectionType.Session)
            {
                if (HasRead != BoolFilter.None)
                    p.Set(PHasRead, HasRead);
            }

            // Example: a limit that is switched off keeps its expression in memory, but nothing is
            // written, so the next Load finds no key and sets HasIfNewerThan to false.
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

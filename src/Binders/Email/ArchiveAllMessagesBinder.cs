/*
 * Holds the settings of an archive-all-messages step on top of the shared mail-server connection
 * settings, and maps each one to a named key in an AmlParam. Load first lets the base class read
 * the connection, then reads the destination, save mode, result dataset, removal flag, text and
 * flag filters and the two date bounds. Save mirrors Load and writes most optional keys only when
 * they differ from Load's fallback values, so a reload restores the same state. Every property
 * setter raises a change notification named after the property.
 */
using System;
using AutoMate.Plugins.Email.Actions;
using AutoMate.Plugins.Email.Core;
using AutoMate.Plugins.Utilities;

namespace AutoMate.Plugins.Email.Binders.Email
{
    /// <summary>
    /// Adds message filters and archive options to the inherited server connection; the constants
    /// below are the key names each setting is stored under.
    /// </summary>
    public class ArchiveAllMessagesBinder : EmailServerBinder, IFilterBinder
    {
        #region parameter constants
        /// <summary>
        /// Load and Save must use the same key names; renaming one changes which stored value an
        /// existing step is read from.
        /// </summary>
        public const string PResultDataset = "RESULTDATASET";
        public const string PRemoveMessage = "REMOVEMESSAGE";
        public const string PDestination = "DEST";
        public const string PSaveMode = "SAVEMODE";
        public const string PFrom = "FROM";
        public const string PTo = "TO";
        public const string PSubject = "SUBJECT";
        public const string PCc = "CC";
        public const string PBody = "BODY";
        public const string PHasAttachments = "HASATTACHMENT";
        public const string PHasRead = "HASBEENREAD";
        public const string PIfOlder = "IFOLDERTHAN";
        public const string PIfNewer = "IFNEWERTHAN";
        #endregion

        #region fields
        private string _ResultDataset;
        private bool _RemoveMessage;
        private string _Destination;
        private SaveMode _SaveMode;
        private string _From;
        private string _To;
        private string _Subject;
        private string _Cc;
        private string _Body;
        private BoolFilter _HasAttachments;
        private BoolFilter _HasRead;
        /// <summary>
        /// These flags record whether a date bound was given; Save writes a date expression only
        /// when its flag is true.
        /// </summary>
        private bool _HasIfNewerThan;
        private bool _HasIfOlderThan;
        #endregion

        /// <summary>
        /// Both date binders are created once here and have private setters, so Load and Save never
        /// find them null and only their expressions change.
        /// </summary>
        public ArchiveAllMessagesBinder()
        {
            IfNewerThan = new DateTimeBinder();
            IfOlderThan = new DateTimeBinder();
        }

        #region properties
        public string ResultDataset
        {
            get { return _ResultDataset; }
            set { _ResultDataset = value; RaisePropertyChanged("ResultDataset"); }
        }

        public bool RemoveMessage
        {
            get { return _RemoveMessage; }
            set { _RemoveMessage = value; RaisePropertyChanged("RemoveMessage"); }
        }

        public string Destination
        {
            get { return _Destination; }
            set { _Destination = value; RaisePropertyChanged("Destination"); }
        }

        public SaveMode SaveMode
        {
            get { return _SaveMode; }
            set { _SaveMode = value; RaisePropertyChanged("SaveMode"); }
        }

        public string From
        {
            get { return _From; }
            set { _From = value; RaisePropertyChanged("From"); }
        }

        public string To
        {
            get { return _To; }
            set { _To = value; RaisePropertyChanged("To"); }
        }

        public string Subject
        {
            get { return _Subject; }
            set { _Subject = value; RaisePropertyChanged("Subject"); }
        }
        public string Cc
        {
            get { return _Cc; }
            set { _Cc = value; RaisePropertyChanged("Cc"); }
        }

        public string Body
        {
            get { return _Body; }
            set { _Body = value; RaisePropertyChanged("Body"); }
        }

        public BoolFilter HasAttachments
        {
            get { return _HasAttachments; }
            set { _HasAttachments = value; RaisePropertyChanged("HasAttachments"); }
        }

        public BoolFilter HasRead
        {
            get { return _HasRead; }
            set { _HasRead = value; RaisePropertyChanged("HasRead"); }
        }

        public bool HasIfNewerThan
        {
            get { return _HasIfNewerThan; }
            set { _HasIfNewerThan = value; RaisePropertyChanged("HasIfNewerThan"); }
        }

        public DateTimeBinder IfNewerThan
        {
            get;
            private set;
        }

        public bool HasIfOlderThan
        {
            get { return _HasIfOlderThan; }
            set { _HasIfOlderThan = value; RaisePropertyChanged("HasIfOlderThan"); }
        }

        public DateTimeBinder IfOlderThan
        {
            get;
            private set;
        }

        #endregion

        #region methods
        /// <summary>
        /// Checked read of ResultDataset: a null, empty or whitespace-only name raises
        /// MissingRequiredParameterException with the key RESULTDATASET, so callers get either a
        /// usable name or that exception.
        /// </summary>
        public string RResultDataset
        {
            get
            {
                if (string.IsNullOrWhiteSpace(ResultDataset))
                    throw new MissingRequiredParameterException(PResultDataset);

                return ResultDataset;
            }
        }

        /// <summary>
        /// Loads the specified p.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <param name="context"></param>
        public override void Load(AmlParam p, IContext context)
        {
            // The base call runs first, so ConnectionType and ProtocolType are already set; Save
            // relies on them to decide whether HASBEENREAD is written.
            base.Load(p, context);

            Destination = p.GetString(PDestination);
            // Absent keys fall back to DoNotSave here and to None for the two flag filters below;
            // Save treats these same values as defaults and omits them.
            SaveMode = p.GetEnum<SaveMode>(PSaveMode, SaveMode.DoNotSave);
            ResultDataset = p.GetString(PResultDataset);
            RemoveMessage = p.GetBoolean(PRemoveMessage);
            From = p.GetString(PFrom);
            To = p.GetString(PTo);
            Subject = p.GetString(PSubject);
            Cc = p.GetString(PCc);
            Body = p.GetString(PBody);
            HasAttachments = p.GetEnum<BoolFilter>(PHasAttachments, BoolFilter.None);
            HasRead = p.GetEnum<BoolFilter>(PHasRead, BoolFilter.None);
            // The Has flags follow the keys' presence, and the expressions are always assigned.
            HasIfNewerThan = p.Has(PIfNewer);
            IfNewerThan.DateTimeExpression = p.GetString(PIfNewer);
            HasIfOlderThan = p.Has(PIfOlder);
            IfOlderThan.DateTimeExpression = p.GetString(PIfOlder);
        }

        /// <summary>
        /// Saves the specified p.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <param name="context"></param>
        public override void Save(AmlParam p, IContext context)
        {
            // Result dataset and destination are always written, even when empty. The other keys
            // are written only when set: for example, RemoveMessage false or SaveMode DoNotSave
            // leaves its key out, and Load restores the same default.
            base.Save(p, context);
            p.Set(PResultDataset, ResultDataset);
            if (RemoveMessage) p.Set(PRemoveMessage, RemoveMessage);
            p.Set(PDestination, Destination);
            if (SaveMode != SaveMode.DoNotSave) p.Set(PSaveMode, SaveMode);
            if (!String.IsNullOrEmpty(From)) p.Set(PFrom, From);
            if (!String.IsNullOrEmpty(To)) p.Set(PTo, To);
            if (!String.IsNullOrEmpty(Subject)) p.Set(PSubject, Subject);
            if (!String.IsNullOrEmpty(Body)) p.Set(PBody, Body);
            if (!String.IsNullOrEmpty(Cc)) p.Set(PCc, Cc);
            if (HasAttachments != BoolFilter.None) p.Set(PHasAttachments, HasAttachments);
            if (ProtocolType != GetEmailProtocol.Pop3 || ConnectionType == ConnectionType.Session) //only show the flag if they can choose it, or they are creating a session. It defaults to Pop3
            {
                // For a host connection using Pop3, the read filter is not written even if it was
                // set, so a reload returns None.
                if (HasRead != BoolFilter.None) p.Set(PHasRead, HasRead);
            }
            // A date expression is saved only while its flag is on; with HasIfNewerThan false, any
            // typed expression is dropped and the flag reloads as false.
            if (HasIfNewerThan)
            {
                p.Set(PIfNewer, IfNewerThan.DateTimeExpression);
            }
            if (HasIfOlderThan)
            {
                p.Set(PIfOlder, IfOlderThan.DateTimeExpression);
            }
        }
        #endregion
    }
}

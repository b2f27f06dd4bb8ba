/*
 * Holds the filter criteria of a delete-all-messages action and moves them between AML parameters
 * and properties that call RaisePropertyChanged, while server and connection settings go through
 * EmailServerBinder via base.Load and base.Save. Text filters and the tri-state attachment and
 * read flags are written only when set, the read-state filter only where the protocol and
 * connection allow it, and each date bound only when its Has flag is on.
 */
using System;
using System.Text;
using AutoMate.Plugins.Email.Actions;
using AutoMate.Utilities.v10;
using AutoMate.Plugins.Email.Core;
using AutoMate.Plugins.Utilities;

namespace AutoMate.Plugins.Email.Binders.Email
{
    public class DeleteAllMessagesBinder : EmailServerBinder, IFilterBinder
    {
        #region Constants
        /// <summary>
        /// Every filter key is optional, and Save writes each only when its filter is in use.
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

        #endregion Attribute Constants

        #region Private Fields
        private string _From;
        private string _To;
        private string _Subject;
        private string _Cc;
        private string _Body;
        /// <summary>
        /// BoolFilter.None means no filtering on this criterion; it is Load's fallback and the
        /// value Save leaves out.
        /// </summary>
        private BoolFilter _HasAttachments;
        private BoolFilter _HasRead;
        /// <summary>
        /// Whether each date bound is in use is kept apart from the expression text inside the
        /// matching DateTimeBinder.
        /// </summary>
        private bool _HasIfNewerThan;
        private bool _HasIfOlderThan;

        /// <summary>
        /// Both DateTimeBinder instances are created here and only replaced through private
        /// setters, which nothing else in the class calls, so Load and Save can use them without
        /// null checks.
        /// </summary>
        public DeleteAllMessagesBinder()
        {
            IfNewerThan = new DateTimeBinder();
            IfOlderThan = new DateTimeBinder();
        }
        #endregion



        #region Public UI Interfaces

        public string From
        {
            get
            {
                return _From;
            }
            set
            {
                _From = value;
                RaisePropertyChanged("From");
            }
        }

        public string To
        {
            get
            {
                return _To;
            }
            set
            {
                _To = value;
                RaisePropertyChanged("To");
            }
        }

        public string Subject
        {
            get
            {
                return _Subject;
            }
            set
            {
                _Subject = value;
                RaisePropertyChanged("Subject");
            }
        }

        public string Cc
        {
            get
            {
                return _Cc;
            }
            set
            {
                _Cc = value;
                RaisePropertyChanged("Cc");
            }
        }

        public string Body
        {
            get
            {
                return _Body;
            }
            set
            {
                _Body = value;
                RaisePropertyChanged("Body");
            }
        }

        public BoolFilter HasAttachments
        {
            get
            {
                return _HasAttachments;
            }
            set
            {
                _HasAttachments = value;
                RaisePropertyChanged("HasAttachments");
            }
        }

        public BoolFilter HasRead
        {
            get
            {
                return _HasRead;
            }
            set
            {
                _HasRead = value;
                RaisePropertyChanged("HasRead");
            }
        }

        public bool HasIfNewerThan
        {
            get { return _HasIfNewerThan; }
            set
            {
                _HasIfNewerThan = value;
                RaisePropertyChanged("HasIfNewerThan");
            }
        }

        private DateTimeBinder _IfNewerThan;

        /// <summary>
        /// Callers edit DateTimeExpression on the existing instance; the reference itself cannot be
        /// swapped from outside.
        /// </summary>
        public DateTimeBinder IfNewerThan
        {
            get { return _IfNewerThan; }
            private set { _IfNewerThan = value; }
        }

        public bool HasIfOlderThan
        {
            get { return _HasIfOlderThan; }
            set
            {
                _HasIfOlderThan = value;
                RaisePropertyChanged("HasIfOlderThan");
            }
        }

        private DateTimeBinder _IfOlderThan;

        public DateTimeBinder IfOlderThan
        {
            get { return _IfOlderThan; }
            private set { _IfOlderThan = value; }
        }

        #endregion Public UI Interfaces

        #region Binder Implementation

        public override void Load(AmlParam p, IContext context)
        {
            base.Load(p, context);

            From = p.GetString(PFrom);
            To = p.GetString(PTo);
            Subject = p.GetString(PSubject);
            Cc = p.GetString(PCc);
            Body = p.GetString(PBody);

            HasAttachments = p.GetEnum<BoolFilter>(PHasAttachments, BoolFilter.None);
            HasRead = p.GetEnum<BoolFilter>(PHasRead, BoolFilter.None);

            // The flag comes from the key's presence while the expression is read regardless, so
            // with no IFNEWERTHAN key HasIfNewerThan is false and Save skips the expression.
            HasIfNewerThan = p.Has(PIfNewer);
            IfNewerThan.DateTimeExpression = p.GetString(PIfNewer);

            // Same presence rule for the older-than bound.
            HasIfOlderThan = p.Has(PIfOlder);
            IfOlderThan.DateTimeExpression = p.GetString(PIfOlder);
        }

        public override void Save(AmlParam p, IContext context)
        {
            base.Save(p, context);

            // Null or empty text filters are left out of the AML.
            if (!String.IsNullOrEmpty(From)) p.Set(PFrom, From);
            if (!String.IsNullOrEmpty(To)) p.Set(PTo, To);
            if (!String.IsNullOrEmpty(Subject)) p.Set(PSubject, Subject);
            if (!String.IsNullOrEmpty(Body)) p.Set(PBody, Body);
            if (!String.IsNullOrEmpty(Cc)) p.Set(PCc, Cc);
            // Only a real attachment filter is written; None is what Load falls back to.
            if (HasAttachments != BoolFilter.None) p.Set(PHasAttachments, HasAttachments);

            // The read-state filter is saved unless the protocol is POP3 on a connection that is
            // not a session; in that case a HasRead value set in the UI is dropped.
            if (ProtocolType != GetEmailProtocol.Pop3 || ConnectionType == ConnectionType.Session)
            {
                if (HasRead != BoolFilter.None) p.Set(PHasRead, HasRead);
            }

            // Only when the flag is on; otherwise an expression held in IfNewerThan stays in
            // memory but is not saved.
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

/*
 * Moves the GetObjects action's settings between an AmlParam and change-notifying properties used
 * for binding. Several flags are not stored themselves but are recovered on Load from which keys
 * exist: Reoccurrences from the start-date key, SaveAttachments from the attachment-destination
 * key, and FilterType from whether the query is blank. Save therefore writes those keys only when
 * the matching flag is set, and it omits values equal to their Load fallbacks, so Load and Save
 * must stay in step. Filter properties keep spaces in their operators while in memory and
 * underscores while stored.
 */
using System.Collections.ObjectModel;
using AutoMate.Plugins.Email;
using AutoMate.Plugins.Email.Actions;
using AutoMate.Plugins.Email.Data;

namespace AutoMate.Plugins.Email.Binders.Exchange
{
    /// <summary>
    /// Binder that implements the GetObjects action. Since it has more members than the other binders,
    /// it has been moved to its on binder class, even though it is also an ExchangeServerBinder.
    /// </summary>
    public class GetObjectsBinder : ExchangeServerBinder, IMultiObjectBinder
    {
        public const string PExchangeObjectType = "EXCHANGEOBJECTTYPE";
        public const string PResultDataset = "RESULTDATASET";
        public const string PQuery = "QUERY";
        public const string PAttachDestination = "ATTACHMENTDEST";
        public const string PSaveMode = "SAVEMODE";

        /// <summary>
        /// These three keys also serve as change-notification names, and their values equal the
        /// property names. Changing one renames both the stored key and the notification.
        /// </summary>
        public const string PReoccurrences = "Reoccurrences";
        public const string PStartDate     = "StartDate";
        public const string PEndDate       = "EndDate";

        private ExchangeObjectType _ExchangeObjectType;
        private string _ResultDataset;
        private FilterType _FilterType;
        private string _Query;

        private bool _Reoccurrences;
        private string _StartDate;
        private string _EndDate;

        private bool _SaveAttachments;
        private string _AttachDestination;
        private SaveMode _SaveMode;

        public ExchangeObjectType ExchangeObjectType
        {
            get { return _ExchangeObjectType; }
            set { _ExchangeObjectType = value; RaisePropertyChanged("ExchangeObjectType"); }
        }

        public string ResultDataset
        {
            get { return _ResultDataset; }
            set { _ResultDataset = value; RaisePropertyChanged("ResultDataset"); }
        }

        private ObservableCollection<Property> _ObjectProperties;
        public ObservableCollection<Property> ObjectProperties { get { return _ObjectProperties; } private set { _ObjectProperties = value; } }

        public FilterType FilterType
        {
            get { return _FilterType; }
            set { _FilterType = value; RaisePropertyChanged("FilterType"); }
        }

        public string Query
        {
            get { return _Query; }
            set { _Query = value; RaisePropertyChanged("Query"); }
        }

        public bool Reoccurrences
        {
            get { return _Reoccurrences; }
            set { _Reoccurrences = value; RaisePropertyChanged(PReoccurrences); }
        }

        public string StartDate
        {
            get { return _StartDate; }
            set { _StartDate = value; RaisePropertyChanged(PStartDate); }
        }

        public string EndDate
        {
            get { return _EndDate; }
            set { _EndDate = value; RaisePropertyChanged(PEndDate); }
        }

        public bool SaveAttachments
        {
            get { return _SaveAttachments; }
            set { _SaveAttachments = value; RaisePropertyChanged("SaveAttachments"); }
        }

        public string AttachDestination
        {
            get { return _AttachDestination; }
            set { _AttachDestination = value; RaisePropertyChanged("AttachDestination"); }
        }

        public SaveMode SaveMode
        {
            get { return _SaveMode; }
            set { _SaveMode = value; RaisePropertyChanged("SaveMode"); }
        }

        public GetObjectsBinder()
        {
            ObjectProperties = new ObservableCollection<Property>();
        }

        public override void Load(AmlParam p, IContext context)
        {
            base.Load(p, context);
            ExchangeObjectType = p.GetEnum(PExchangeObjectType, ExchangeObjectType.Appointment);
            ResultDataset      = p.GetString(PResultDataset);

            // A non-appointment type never saves StartDate, so after a round-trip Reoccurrences
            // comes back false for it.
            Reoccurrences = p.Has(PStartDate);   // does this param exist to say if its checked or not
            StartDate = p.GetString(PStartDate);
            EndDate   = p.GetString(PEndDate);
            if (ExchangeObjectType == ExchangeObjectType.Appointment && Reoccurrences)
            {
                StartDate = p.GetString(PStartDate);
                EndDate   = p.GetString(PEndDate);
            }

            AttachDestination = p.GetString(PAttachDestination);
            SaveMode = p.GetEnum(PSaveMode, SaveMode.DoNotSave);
            // Example: with SaveAttachments true, the destination is written and this reads true.
            // If SaveAttachments was false, neither destination nor mode was saved, so this is
            // false and SaveMode falls back to DoNotSave.
            SaveAttachments = p.Has(PAttachDestination);     // does this param exist

            Query = p.GetString(PQuery);
            // A blank query selects Custom, so a binder saved in Query mode with an empty query
            // reloads in Custom mode.
            if (string.IsNullOrWhiteSpace(Query))
                FilterType = FilterType.Custom;
            else
                FilterType = FilterType.Query;

            ObjectProperties.Clear();
            foreach(Property property in p.GetObjects<Property>())
            {
                // Each underscore in a stored operator becomes a space, so a stored A_B is shown
                // as A B.
                property.Operator = property.Operator.Replace('_', ' ');
                ObjectProperties.Add(property);
            }
        }

        public override void Save(AmlParam p, IContext context)
        {
            base.Save(p, context);

            // Appointment is the Load fallback, so the type is only written when a different one
            // is chosen.
            if(ExchangeObjectType != ExchangeObjectType.Appointment)
                p.Set(PExchangeObjectType, ExchangeObjectType);

            if (!string.IsNullOrWhiteSpace(ResultDataset))
                p.Set(PResultDataset, ResultDataset);

            // Dates are written only for appointments with recurrence on, and the presence of the
            // StartDate key is what Load reads back as the Reoccurrences flag.
            if (ExchangeObjectType == ExchangeObjectType.Appointment && Reoccurrences)
            {
                p.Set(PStartDate, StartDate);
                p.Set(PEndDate,   EndDate);
            }

            if(SaveAttachments)
            {
                p.Set(PAttachDestination, AttachDestination);
                // DoNotSave is the Load fallback for a missing mode, so it is left unwritten.
                if (SaveMode != SaveMode.DoNotSave)
                    p.Set(PSaveMode, SaveMode);
            }

            // In Query mode only the query text is written, and the stored Property objects are
            // not touched in this branch.
            if (FilterType == FilterType.Query)
            {
                if (!string.IsNullOrWhiteSpace(Query))
                    p.Set(PQuery, Query);
            }
            else
            {
                // The old query and objects are removed, so an empty list stores no filters; the
                // operators are written with underscores and then given their spaces back.
                p.Set(PQuery, null);
                p.RemoveObjects();
                foreach (Property property in ObjectProperties)
                    property.Operator = property.Operator.Replace(' ', '_');
                p.AddObjects(ObjectProperties);
                foreach (Property property in ObjectProperties)
                    property.Operator = property.Operator.Replace('_', ' ');
            }
        }
    }
}

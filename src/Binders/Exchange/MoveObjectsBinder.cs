/*
 * Binds the settings for moving Exchange objects of one type into a target folder, along with a
 * dataset name for the result. Objects are picked by a query or by a list of property filters.
 * Load works out the filter mode from whether a query is stored, and shows filter operators with
 * spaces in place of underscores. Save writes the folder and dataset, then either the query or the
 * filter list with underscores restored. ExchangeServerBinder's Load and Save run first for the
 * connection keys.
 */
using System;
using System.Collections.ObjectModel;
using AutoMate.Plugins.Email.Actions;
using AutoMate.Plugins.Email.Data;
using AutoMate.Resources.Plugins;

namespace AutoMate.Plugins.Email.Binders.Exchange
{
    public class MoveObjectsBinder : ExchangeServerBinder, IMultiObjectBinder
    {
        public const String PExchangeObjectType = "EXCHANGEOBJECTTYPE";
        public const String PResultDataset = "RESULTDATASET";
        public const String PQuery = "QUERY";
        public const String PFolder = "FOLDER";

        private ExchangeObjectType _ExchangeObjectType;
        private String _ResultDataset;
        private FilterType _FilterType;
        private String _Folder;
        private String _Query;

        public ExchangeObjectType ExchangeObjectType
        {
            get { return _ExchangeObjectType; }
            set
            {
                _ExchangeObjectType = value;
                RaisePropertyChanged("ExchangeObjectType");
            }
        }

        /// <summary>
        /// Read from and written to RESULTDATASET; this binder only stores the name.
        /// </summary>
        public String ResultDataset
        {
            get { return _ResultDataset; }
            set
            {
                _ResultDataset = value;
                RaisePropertyChanged("ResultDataset");
            }
        }

        public ObservableCollection<Property> ObjectProperties { get; private set; }

        public FilterType FilterType
        {
            get { return _FilterType; }
            set
            {
                _FilterType = value;
                RaisePropertyChanged("FilterType");
            }
        }

        public String Folder
        {
            get { return _Folder; }
            set
            {
                _Folder = value;
                RaisePropertyChanged("Folder");
            }
        }

        public String Query
        {
            get { return _Query; }
            set
            {
                _Query = value;
                RaisePropertyChanged("Query");
            }
        }

      

        

        /// <summary>
        /// Throws MissingRequiredParameterException naming FOLDER when Folder is null, empty or
        /// whitespace. Save writes Folder without this check.
        /// </summary>
        public String RFolder
        {
            get
            {
                if (String.IsNullOrWhiteSpace(Folder))
                    throw new MissingRequiredParameterException(PFolder);

                return Folder;
            }
        }

        public MoveObjectsBinder()
        {
            ObjectProperties = new ObservableCollection<Property>();
        }

        public override void Load(AmlParam p, IContext context)
        {
            base.Load(p, context);

            ExchangeObjectType = p.GetEnum(PExchangeObjectType, ExchangeObjectType.Appointment);

            Folder = p.GetString(PFolder);

            ResultDataset = p.GetString(PResultDataset);
            Query = p.GetString(PQuery);

            // A QUERY with non-whitespace text selects Query mode; a missing or blank one selects
            // Custom. A blank query is never written, so the parameters reload as Custom.
            if (!String.IsNullOrWhiteSpace(Query))
                FilterType = FilterType.Query;
            else
                FilterType = FilterType.Custom;

            // Cleared first so a repeated Load replaces the rows instead of adding to them.
            ObjectProperties.Clear();

            foreach (var objectProperty in p.GetObjects<Property>())
            {
                // Stored operators use underscores where the editor shows spaces, so a stored
                // "A_B" loads as "A B".
                objectProperty.Operator = objectProperty.Operator.Replace('_', ' ');
                ObjectProperties.Add(objectProperty);
            }
        }

        public override void Save(AmlParam p, IContext context)
        {
            base.Save(p, context);
            // Appointment is Load's fallback, so it is not stored.
            if (ExchangeObjectType != ExchangeObjectType.Appointment)
                p.Set(PExchangeObjectType, ExchangeObjectType);

            // Folder and dataset are written in either filter mode.
            p.Set(PFolder, Folder);
            p.Set(PResultDataset, ResultDataset);

            // In query mode the filter list is not written. In custom mode, the old query and
            // objects are removed first, so an empty list stores no filters.
            if (FilterType == FilterType.Query)
            {
                if (!String.IsNullOrWhiteSpace(Query))
                    p.Set(PQuery, Query);
            }
            else
            {
                p.Set(PQuery, null);
                p.RemoveObjects();
                if (ObjectProperties.Count > 0)
                {
                    foreach (var objectProperty in ObjectProperties)
                    {
                        // This changes the bound Property objects in place for writing; the
                        // spaces are put back once they are written.
                        objectProperty.Operator = objectProperty.Operator.Replace(' ', '_');
                    }

                    p.AddObjects(ObjectProperties);
                    // If AddObjects throws, this restore loop does not run and the operators keep
                    // their underscores.
                    foreach (var objectProperty in ObjectProperties)
                        objectProperty.Operator = objectProperty.Operator.Replace('_', ' ');
                }
            }
        }
        
    }
}

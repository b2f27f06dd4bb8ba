/*
 * Binds the settings of an action that deletes Exchange objects of one type, picked either by a
 * query string or by a list of property filters. Load works out the filter mode from whether a
 * query is stored, and turns underscores in filter operators into spaces for editing. Save writes
 * either the query or the filter list, turning the spaces back into underscores.
 * ExchangeServerBinder's Load and Save run first and handle the connection keys.
 */
using System;
using System.Collections.ObjectModel;
using AutoMate.Plugins.Email.Actions;
using AutoMate.Plugins.Email.Data;

namespace AutoMate.Plugins.Email.Binders.Exchange
{
    public class DeleteObjectsBinder : ExchangeServerBinder, IMultiObjectBinder
    {
        public const String PExchangeObjectType = "EXCHANGEOBJECTTYPE";
        public const String PQuery = "QUERY";

        private ExchangeObjectType _ExchangeObjectType;

        private FilterType _FilterType;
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

        
        public FilterType FilterType
        {
            get { return _FilterType; }
            set
            {
                _FilterType = value;
                RaisePropertyChanged("FilterType");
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
        /// Filter rows shown for editing. Save writes these same instances, so it changes their
        /// operators in place and then restores them.
        /// </summary>
        public ObservableCollection<Property> ObjectProperties { get; private set; }

        public DeleteObjectsBinder()
        {
            ObjectProperties = new ObservableCollection<Property>();
        }

        public override void Load(AmlParam p, IContext context)
        {
            base.Load(p, context);

            ExchangeObjectType = p.GetEnum(PExchangeObjectType, ExchangeObjectType.Appointment);

            Query = p.GetString(PQuery);

            // The mode is not stored on its own. A QUERY with non-whitespace text means Query
            // mode. Anything else, including a missing key or one holding only spaces, means
            // Custom.
            if (!String.IsNullOrWhiteSpace(Query))
                FilterType = FilterType.Query;
            else
                FilterType = FilterType.Custom;

            // Cleared first, so a second Load replaces the rows of an earlier one instead of
            // adding to them.
            ObjectProperties.Clear();

            foreach (var objectProperty in p.GetObjects<Property>())
            {
                // Stored operators hold underscores where the editor shows spaces, so a stored
                // "A_B" loads as "A B".
                objectProperty.Operator = objectProperty.Operator.Replace('_', ' ');
                ObjectProperties.Add(objectProperty);
            }
        }

        public override void Save(AmlParam p, IContext context)
        {
            base.Save(p, context);

            // Appointment is Load's fallback, so it is left out here and comes back when the
            // parameters are loaded.
            if (ExchangeObjectType != ExchangeObjectType.Appointment)
                p.Set(PExchangeObjectType, ExchangeObjectType);

            // In Query mode only the query is written, and RemoveObjects and AddObjects are not
            // called. A blank query writes nothing.
            if (FilterType == FilterType.Query)
            {
                if (!String.IsNullOrWhiteSpace(Query))
                    p.Set(PQuery, Query);
            }
            else
            {
                // The old query and objects are removed even when no filter is left. Save
                // rewrites the operators on the live objects and puts the spaces back after.
                p.Set(PQuery, null);
                p.RemoveObjects();
                if (ObjectProperties.Count > 0)
                {
                    foreach (var objectProperty in ObjectProperties)
                    {
                        objectProperty.Operator = objectProperty.Operator.Replace(' ', '_');
                    }

                    p.AddObjects(ObjectProperties);
                    // If AddObjects throws, this loop does not run and the operators keep their
                    // underscores.
                    foreach (var objectProperty in ObjectProperties)
                        objectProperty.Operator = objectProperty.Operator.Replace('_', ' ');
                }
            }
        }
       
    }
}

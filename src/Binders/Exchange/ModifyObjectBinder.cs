/*
 * Binds the settings for changing one Exchange object: its type, its address and the property
 * values to apply. Load replaces the property list with the stored objects. Save rewrites them
 * after ExchangeServerBinder has written the connection keys. Operators are kept exactly as
 * stored, with no underscore conversion.
 */
using System;
using System.Collections.ObjectModel;
using AutoMate.Plugins.Email.Actions;
using AutoMate.Plugins.Email.Data;

namespace AutoMate.Plugins.Email.Binders.Exchange
{
    public class ModifyObjectBinder : ExchangeServerBinder, IMultiObjectBinder
    {
        public const String PExchangeObjectType = "EXCHANGEOBJECTTYPE";
        public const String PObjectID = "EXCHANGEOBJECTADDRESS";

        /// <summary>
        /// Uses SlimExchangeObjectType rather than ExchangeObjectType. Appointment is the fallback
        /// on Load and is left out on Save.
        /// </summary>
        private SlimExchangeObjectType _ExchangeObjectType;
        private String _ObjectID;

        public ObservableCollection<Property> ObjectProperties { get; private set; }

        public SlimExchangeObjectType ExchangeObjectType
        {
            get { return _ExchangeObjectType; }
            set
            {
                _ExchangeObjectType = value;
                RaisePropertyChanged("ExchangeObjectType");
            }
        }

        public String ObjectID
        {
            get { return _ObjectID; }
            set
            {
                _ObjectID = value;
                RaisePropertyChanged("ObjectID");
            }
        }

        
        /// <summary>
        /// Throws MissingRequiredParameterException naming EXCHANGEOBJECTADDRESS when ObjectID is
        /// null, empty or whitespace; ObjectID itself does no check.
        /// </summary>
        public String RObjectID
        {
            get
            {
                if (String.IsNullOrWhiteSpace(ObjectID))
                    throw new MissingRequiredParameterException(PObjectID);

                return ObjectID;
            }
        }

        public ModifyObjectBinder()
        {
            ObjectProperties = new ObservableCollection<Property>();
        }

        public override void Load(AmlParam p, IContext context)
        {
            base.Load(p, context);
            ExchangeObjectType = p.GetEnum(PExchangeObjectType, SlimExchangeObjectType.Appointment);
            ObjectID = p.GetString(PObjectID);
            // Cleared first so a second Load does not add to the rows of an earlier one.
            ObjectProperties.Clear();

            foreach (var objectProperty in p.GetObjects<Property>())
            {
                ObjectProperties.Add(objectProperty);
            }
        }

        public override void Save(AmlParam p, IContext context)
        {
            base.Save(p, context);

            if (ExchangeObjectType != SlimExchangeObjectType.Appointment)
                p.Set(PExchangeObjectType, ExchangeObjectType);

            // Written even when empty; only RObjectID requires a value.
            p.Set(PObjectID, ObjectID);

            // Previously stored objects are cleared even when no property is left.
            p.RemoveObjects();
            if (ObjectProperties.Count > 0)
            {
                p.AddObjects<Property>(ObjectProperties);
            }
        }

       
    }
}

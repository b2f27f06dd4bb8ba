/*
 * Moves the CreateObject action's settings between an AmlParam and properties that raise change
 * notifications for binding. Load reads the object type, the result variable and the list of
 * Property objects, and Save writes them back. Save leaves out values that match their Load
 * fallbacks, so the stored parameters stay minimal. ObjectProperties is one collection created in
 * the constructor and afterwards only cleared and refilled, so anything bound to it keeps the same
 * instance.
 */
using System.Collections.ObjectModel;
using AutoMate.Plugins.Email;
using AutoMate.Plugins.Email.Actions;
using AutoMate.Plugins.Email.Data;

namespace AutoMate.Plugins.Email.Binders.Exchange
{

    /// <summary>
    /// Binder that implements the CreateObject action. Since it has more members than the other binders,
    /// it has been moved to its on binder class, even though it is also an ExchangeServerBinder.
    /// </summary>
    public class CreateObjectBinder : ExchangeServerBinder, IMultiObjectBinder
    {
        public const string PExchangeObjectType = "EXCHANGEOBJECTTYPE";
        public const string PResultVariable     = "RESULTVARIABLE";
        
        private SlimExchangeObjectType _ExchangeObjectType;
        private string _ResultVariable;

        public SlimExchangeObjectType ExchangeObjectType
        {
            get { return _ExchangeObjectType; }
            set { _ExchangeObjectType = value; RaisePropertyChanged("ExchangeObjectType"); }
        }

        public string ResultVariable
        {
            get { return _ResultVariable; }
            set { _ResultVariable = value; RaisePropertyChanged("ResultVariable"); }
        }

        private ObservableCollection<Property> _ObjectProperties;
        public ObservableCollection<Property> ObjectProperties { get { return _ObjectProperties; } private set { _ObjectProperties = value; } }

        public CreateObjectBinder()
        {
            ObjectProperties = new ObservableCollection<Property>();
        }

        public override void Load(AmlParam p, IContext context)
        {
            base.Load(p, context);

            // Appointment is passed as the fallback and Save never writes Appointment, so an
            // absent key and an Appointment type round-trip to the same value.
            ExchangeObjectType = p.GetEnum(PExchangeObjectType, SlimExchangeObjectType.Appointment);
            ResultVariable = p.GetString(PResultVariable);
            // Cleared before refilling so that a second Load replaces the previous properties
            // instead of appending to them.
            ObjectProperties.Clear();
            foreach(Property property in p.GetObjects<Property>())
                ObjectProperties.Add(property);
        }

        public override void Save(AmlParam p, IContext context)
        {
            base.Save(p, context);

            if (ExchangeObjectType != SlimExchangeObjectType.Appointment)
                p.Set(PExchangeObjectType, ExchangeObjectType);
            if(!string.IsNullOrWhiteSpace(ResultVariable))
                p.Set(PResultVariable, ResultVariable);
            // Previously stored objects are cleared even when no property is left.
            p.RemoveObjects();
            if(ObjectProperties.Count > 0)
            {
                p.AddObjects(ObjectProperties);
            }
        }
    }

}

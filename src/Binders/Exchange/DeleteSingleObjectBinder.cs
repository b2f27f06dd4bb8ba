/*
 * Binds the connection settings plus the address of the one Exchange object to delete, kept under
 * EXCHANGEOBJECTADDRESS.
 */
using System;
using AutoMate.Resources.Plugins;

namespace AutoMate.Plugins.Email.Binders.Exchange
{
    public class DeleteSingleObjectBinder : ExchangeServerBinder
    {
        public const String PObjectID = "EXCHANGEOBJECTADDRESS";

        private String _ObjectID;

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
        /// Throws MissingRequiredParameterException naming the key when ObjectID is null, empty or
        /// whitespace; ObjectID itself returns the value unchecked.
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

        
        public override void Load(AmlParam p, IContext context)
        {
            base.Load(p, context);
            ObjectID = p.GetString(PObjectID);
        }
        public override void Save(AmlParam p, IContext context)
        {
            base.Save(p, context);
            // Written with no check, even when empty.
            p.Set(PObjectID, ObjectID);
        }

        
        
    }
}

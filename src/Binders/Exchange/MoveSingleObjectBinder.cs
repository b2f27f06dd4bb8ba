/*
 * Binds the connection settings plus one Exchange object's address and the folder to move it into.
 * Load and Save handle both keys after ExchangeServerBinder has handled its own.
 */
using System;
using AutoMate.Plugins.Email.Actions;
using AutoMate.Resources.Plugins;

namespace AutoMate.Plugins.Email.Binders.Exchange
{
    public class MoveSingleObjectBinder : ExchangeServerBinder
    {
        public const String PObjectID = "EXCHANGEOBJECTADDRESS";
        public const String PFolder = "FOLDER";

        private String _ObjectID;
        private String _Folder;

        public String ObjectID
        {
            get { return _ObjectID; }
            set
            {
                _ObjectID = value;
                RaisePropertyChanged("ObjectID");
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

        /// <summary>
        /// RObjectID and RFolder each throw MissingRequiredParameterException naming their key when
        /// the value is null, empty or whitespace; otherwise they return the value.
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

        public String RFolder
        {
            get
            {
                if (String.IsNullOrWhiteSpace(Folder))
                    throw new MissingRequiredParameterException(PFolder);

                return Folder;
            }
        }

        
        public override void Load(AmlParam p, IContext context)
        {
            base.Load(p, context);
            ObjectID = p.GetString(PObjectID);
            Folder = p.GetString(PFolder);
        }

        public override void Save(AmlParam p, IContext context)
        {
            base.Save(p, context);
            // Both keys are written without any check, so only the R properties reject an empty
            // value.
            p.Set(PObjectID,ObjectID);
            p.Set(PFolder, Folder);
        }
    }
}

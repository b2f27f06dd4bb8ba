using System;
using System.Linq;
using AutoMate.Plugins.Email.Actions;
using AutoMate.Utilities.v10;


namespace AutoMate.Plugins.Email.Binders.Email
{
    /// <summary>
    /// The end-session step stores nothing beyond the base options and the session name.
    /// </summary>
    public class EndSessionBinder : GenericBinder
    {

        #region Binder Implementation
        public override void Load(AmlParam p, IContext context)
        {
            base.Load(p, context);

            // Pull the session name from the AML
            SessionName = context.Info.Action.GetSessionName(p);

            // Note: that there isn't anything extra to pull from the AML here,
            // except the base class and the common Session Code
        }


        public override void Save(AmlParam p, IContext context)
        {
            base.Save(p, context);

            // Sets the common Session name into the AML 
            context.Info.Action.SetSessionName(p, SessionName);

        }
        #endregion Binder Implementation

    }
}

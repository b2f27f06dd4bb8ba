/*
 * Loads and saves only the session name for an Exchange end-session action, after the base binder
 * handles its own parameters.
 */
namespace AutoMate.Plugins.Email.Binders.Exchange {
    using AutoMate.Plugins.Email.Actions;

    public class EndSessionBinder : GenericBinder {

        public override void Load(AmlParam p, IContext context) {
            base.Load(p, context);

            this.SessionName = context.Info.Action.GetSessionName(p);
        }

        public override void Save(AmlParam p, IContext context) {
            base.Save(p, context);

            context.Info.Action.SetSessionName(p, this.SessionName);
        }
    }
}

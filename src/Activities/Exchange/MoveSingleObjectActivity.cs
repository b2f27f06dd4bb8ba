/*
 * Moves one Exchange object, found by RObjectID, into RFolder through the connection from
 * Connection.Run. The step summary shows ObjectID, Folder and the host or session target.
 */
using AutoMate.Plugins;
using AutoMate.Plugins.Email.Actions;
using AutoMate.Plugins.Email.Binders.Exchange;
using AutoMate.Plugins.Email.Activities;
using AutoMate.Plugins.Email.Activities.Exchange;
using AutoMate.Resources.Plugins.Email;

namespace AutoMate.Plugins.Email.Activities.Exchange
{
    [Activity(Id = "move_single", BinderType = typeof(MoveSingleObjectBinder), BelongsTo = typeof(ExchangeAction))]
    [ActivityMetadata(
        ResourceClass = typeof(AutoMate.Resources.Plugins.Email.R),
        HelpId = 1002609,
        LabelResource = "ActivityLabelExchangeMoveSingleObject", 
        TitleResource = "ActivityTitleExchangeMoveSingleObject", 
        CategoryResource = "CategoryObject", 
        KeywordsResource = "KeywordsExchangeMoveSingleObject")]
    [LegacyActivity(Selector = "action")]
    public class MoveSingleObjectActivity : ActivityInfo
    {
        public override void DescribeStep(DescribeStepArgs args)
        {
            MoveSingleObjectBinder activityBinder = (MoveSingleObjectBinder)args.Binder;
            // The object id comes first and the folder second in the format string, followed by
            // the connection target chosen by ConnectionType.
            args.Builder.AppendFormat(R.ActivitySDExchangeMoveSingleObject, activityBinder.ObjectID, activityBinder.Folder);
            if (activityBinder.ConnectionType == ConnectionType.Host)
            {
                args.Builder.AppendFormat(R.ActivitySDExchangeEmail, activityBinder.EmailAddress);
            }
            else
            {
                args.Builder.AppendFormat(R.ActivitySDExchangeSession, activityBinder.SessionName);
            }
        }

        public override void Execute(ExecuteArgs args)
        {
            MoveSingleObjectBinder bind = (MoveSingleObjectBinder)args.Binder;
            // No variable or dataset is written; the step only performs the move.
            Connection.Run(args, c => c.ExchangeServer.MoveSingleObject(bind.RObjectID, bind.RFolder));
        }
    }
}

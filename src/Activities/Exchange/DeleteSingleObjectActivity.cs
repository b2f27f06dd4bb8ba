/*
 * Deletes a single Exchange object by its id, whatever the object's type, through the connection
 * that Connection.Run provides.
 */
using AutoMate.Plugins;
using AutoMate.Plugins.Email.Actions;
using AutoMate.Plugins.Email.Binders.Exchange;
using AutoMate.Plugins.Email.Activities;
using AutoMate.Plugins.Email.Activities.Exchange;
using AutoMate.Resources.Plugins.Email;

namespace AutoMate.Plugins.Email.Activities.Exchange
{
    [ActivityMetadata(
        ResourceClass = typeof(AutoMate.Resources.Plugins.Email.R),
        HelpId = 1002604,
        LabelResource = "ActivityLabelExchangeDeleteSingleObject", 
        TitleResource = "ActivityTitleExchangeDeleteSingleObject", 
        CategoryResource = "CategoryObject", 
        KeywordsResource = "KeywordsExchangeDeleteSingleObject")]
    [Activity(Id = "delete_single", BinderType = typeof(DeleteSingleObjectBinder), BelongsTo = typeof(ExchangeAction))]
    [LegacyActivity(Selector = "action")]
    public class DeleteSingleObjectActivity : ActivityInfo
    {
        public override void DescribeStep(DescribeStepArgs args)
        {
            DeleteSingleObjectBinder activityBinder = (DeleteSingleObjectBinder)args.Binder;

            // The summary shows ObjectID, while Execute passes RObjectID; these are two separate
            // binder members.
            args.Builder.AppendFormat(R.ActivitySDExchangeDeleteSingleObject, activityBinder.ObjectID);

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
            DeleteSingleObjectBinder bind = (DeleteSingleObjectBinder)args.Binder;
            // No type switch is needed here because the server call takes only the id. Nothing is
            // stored in a variable afterwards.
            Connection.Run(args, c => c.ExchangeServer.DeleteSingleObject(bind.RObjectID));
        }
    }
}

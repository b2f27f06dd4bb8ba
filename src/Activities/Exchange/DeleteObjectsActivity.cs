/*
 * Deletes every Exchange object of one type that matches the step's query and property list, over
 * a host or session connection. Unlike the create and modify steps, it switches on the full
 * ExchangeObjectType, so emails can be deleted as well. Nothing is written back to variables or
 * datasets.
 */
using System.Collections.Generic;
using AutoMate.Plugins;
using AutoMate.Plugins.Email.Data;
using AutoMate.Plugins.Email.Actions;
using AutoMate.Plugins.Email.Binders.Exchange;
using AutoMate.Plugins.Email.Activities;
using AutoMate.Plugins.Email.Activities.Exchange;
using AutoMate.Resources.Plugins.Email;

namespace AutoMate.Plugins.Email.Activities.Exchange
{
    [ActivityMetadata(
        ResourceClass = typeof(AutoMate.Resources.Plugins.Email.R),
        HelpId = 1002603,
        LabelResource = "ActivityLabelExchangeDeleteObjects", 
        TitleResource = "ActivityTitleExchangeDeleteObjects", 
        CategoryResource = "CategoryObject", 
        KeywordsResource = "KeywordsExchangeDeleteObjects")]
    [Activity(Id = "delete", BinderType = typeof(DeleteObjectsBinder), BelongsTo = typeof(ExchangeAction))]
    [LegacyActivity(Selector = "action")]
    public class DeleteObjectsActivity : ActivityInfo
    {
        public override void DescribeStep(DescribeStepArgs args)
        {
            DeleteObjectsBinder activityBinder = (DeleteObjectsBinder)args.Binder;

            // The summary shows the object type and the connection target only; the query does not
            // appear in it.
            args.Builder.AppendFormat(R.ActivitySDExchangeDeleteObjects, activityBinder.ExchangeObjectType);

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
            DeleteObjectsBinder bind = (DeleteObjectsBinder)args.Binder;
            List<Property> properties = new List<Property>(bind.ObjectProperties);
            Connection.Run(args, c =>
            {
                // Contact, Email and Task each have their own delete call. Any other type goes to
                // DeleteAppointments, with false and an empty string as its two extra arguments.
                if (bind.ExchangeObjectType == ExchangeObjectType.Contact)
                    c.ExchangeServer.DeleteContacts(properties, bind.Query);
                else if (bind.ExchangeObjectType == ExchangeObjectType.Email)
                    c.ExchangeServer.DeleteEmails(properties, bind.Query);
                else if (bind.ExchangeObjectType == ExchangeObjectType.Task)
                    c.ExchangeServer.DeleteTasks(properties, bind.Query);
                else
                    c.ExchangeServer.DeleteAppointments(properties, bind.Query, false, string.Empty);
            });
        }
    }
}

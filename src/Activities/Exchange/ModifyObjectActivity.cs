/*
 * Updates one existing contact, task or appointment, found by RObjectID, with the step's property
 * list. DescribeStep reports the object id, the type and the connection target. Execute runs the
 * matching Modify call inside Connection.Run and returns nothing to the workflow.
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
        HelpId = 1002607,
        LabelResource = "ActivityLabelExchangeModifyObject", 
        TitleResource = "ActivityTitleExchangeModifyObject", 
        CategoryResource = "CategoryObject", 
        KeywordsResource = "KeywordsExchangeModifyObject")]
    [Activity(Id = "modify", BinderType = typeof(ModifyObjectBinder), BelongsTo = typeof(ExchangeAction))]
    [LegacyActivity(Selector = "action")]
    public class ModifyObjectActivity : ActivityInfo
    {
        public override void DescribeStep(DescribeStepArgs args)
        {
            ModifyObjectBinder activityBinder = (ModifyObjectBinder)args.Binder;
            // The format string receives the object id first and the object type second.
            args.Builder.AppendFormat(R.ActivitySDExchangeModifyObject, activityBinder.ObjectID, activityBinder.ExchangeObjectType);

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
            ModifyObjectBinder bind = (ModifyObjectBinder)args.Binder;
            List<Property> properties = new List<Property>(bind.ObjectProperties);
            Connection.Run(args, c =>
            {
                // This uses the same slim type switch as the create step: Contact and Task are
                // checked, and every other value goes to ModifyAppointment. Emails have no branch
                // here.
                if (bind.ExchangeObjectType == SlimExchangeObjectType.Contact)
                    c.ExchangeServer.ModifyContact(bind.RObjectID, properties);
                else if (bind.ExchangeObjectType == SlimExchangeObjectType.Task)
                    c.ExchangeServer.ModifyTask(bind.RObjectID, properties);
                else
                    c.ExchangeServer.ModifyAppointment(bind.RObjectID, properties);
            });
        }
    }
}

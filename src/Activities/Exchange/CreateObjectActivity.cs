/*
 * Creates one contact, task or appointment on an Exchange server from the step's property list,
 * and can store the new object's id in a variable. DescribeStep builds the step summary from the
 * same binder. Execute hands the server work to Connection.Run, which supplies the connection c to
 * the callback.
 */
using System.Collections.Generic;
using AutoMate.Plugins;
using AutoMate.Plugins.Email.Data;
using AutoMate.Plugins.Email.Actions;
using AutoMate.Plugins.Email.Binders.Exchange;
using AutoMate.Plugins.Email.Activities;
using AutoMate.Plugins.Email.Activities.Exchange;
using AutoMate.Resources.Plugins.Email;
using AutoMate.Utilities.v10;

namespace AutoMate.Plugins.Email.Activities.Exchange
{
    [Activity(Id = "create", BinderType = typeof(CreateObjectBinder), BelongsTo = typeof(ExchangeAction))]
    [LegacyActivity(Selector = "action")]
    [ActivityMetadata(
        ResourceClass = typeof(AutoMate.Resources.Plugins.Email.R),
        HelpId = 1002601,
        LabelResource = "ActivityLabelExchangeCreateObject", 
        TitleResource = "ActivityTitleExchangeCreateObject", 
        CategoryResource = "CategoryObject", 
        KeywordsResource = "KeywordsExchangeCreateObject")]
    public class CreateObjectActivity : ActivityInfo
    {
        /// <summary>
        /// The summary holds the object type, then the result variable only when one is named. It
        /// ends with either the email address for Host connections or the session name for any
        /// other connection type.
        /// </summary>
        public override void DescribeStep(DescribeStepArgs args)
        {
            CreateObjectBinder activityBinder = (CreateObjectBinder)args.Binder;
            args.Builder.AppendFormat(R.ActivitySDExchangeCreateObject, activityBinder.ExchangeObjectType);
            if (!string.IsNullOrWhiteSpace(activityBinder.ResultVariable))
                args.Builder.AppendFormat(R.ActivitySDExchangeVariable, activityBinder.ResultVariable);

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
            CreateObjectBinder bind = (CreateObjectBinder)args.Binder;
            // Copies the binder's properties into a new List before the callback runs, and the
            // Create call receives that list.
            List<Property> properties = new List<Property>(bind.ObjectProperties);
            Connection.Run(args, c =>
            {
                string id;
                // This check uses SlimExchangeObjectType and tests only Contact and Task. Any
                // other value creates an appointment.
                if (bind.ExchangeObjectType == SlimExchangeObjectType.Contact)
                    id = c.ExchangeServer.CreateContact(properties);
                else if (bind.ExchangeObjectType == SlimExchangeObjectType.Task)
                    id = c.ExchangeServer.CreateTask(properties);
                else
                    id = c.ExchangeServer.CreateAppointment(properties);
                // A blank or whitespace variable name means the returned id is discarded; the step
                // does not fail.
                if (!string.IsNullOrWhiteSpace(bind.ResultVariable))
                    args.Context.SetVariable(bind.ResultVariable, id);
            });
        }
    }
}

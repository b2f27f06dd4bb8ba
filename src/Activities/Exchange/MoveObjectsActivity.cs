/*
 * Moves every Exchange object of one type that matches a query into the folder RFolder, and can
 * store the moved objects as a dataset. It has the same shape as the delete step, with the folder
 * added both to the summary and to each server call.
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
    [LegacyActivity(Selector = "action")]
    [Activity(Id = "move", BinderType = typeof(MoveObjectsBinder), BelongsTo = typeof(ExchangeAction))]
    [ActivityMetadata(
        ResourceClass = typeof(AutoMate.Resources.Plugins.Email.R),
        HelpId = 1002608,
        LabelResource = "ActivityLabelExchangeMoveObjects", 
        TitleResource = "ActivityTitleExchangeMoveObjects", 
        CategoryResource = "CategoryObject", 
        KeywordsResource = "KeywordsExchangeMoveObjects")]
    public class MoveObjectsActivity : ActivityInfo
    {
        public override void DescribeStep(DescribeStepArgs args)
        {
            MoveObjectsBinder activityBinder = (MoveObjectsBinder)args.Binder;
            // The summary uses the Folder member, while Execute uses RFolder.
            args.Builder.AppendFormat(R.ActivitySDExchangeMoveObjects, activityBinder.ExchangeObjectType, activityBinder.Folder);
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
            MoveObjectsBinder bind = (MoveObjectsBinder)args.Binder;
            List<Property> properties = new List<Property>(bind.ObjectProperties);
            Connection.Run(args, c =>
            {
                System.Collections.IEnumerable moved;
                // Contact, Email and Task each have their own Move call; anything else is moved as
                // appointments.
                if (bind.ExchangeObjectType == ExchangeObjectType.Contact)
                    moved = c.ExchangeServer.MoveContacts(properties, bind.Query, bind.RFolder);
                else if (bind.ExchangeObjectType == ExchangeObjectType.Email)
                    moved = c.ExchangeServer.MoveEmails(properties, bind.Query, bind.RFolder);
                else if (bind.ExchangeObjectType == ExchangeObjectType.Task)
                    moved = c.ExchangeServer.MoveTasks(properties, bind.Query, bind.RFolder);
                else
                    moved = c.ExchangeServer.MoveAppointments(properties, bind.Query, bind.RFolder);
                // The returned items are kept only when a dataset name is given. A blank name
                // still performs the move.
                if (!string.IsNullOrWhiteSpace(bind.ResultDataset))
                    args.Context.SetDataset(bind.ResultDataset, moved);
            });
        }
    }
}

using AutoMate.Plugins;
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
    }
}

/*
 * Ends a named session of the Exchange action. DescribeStep names the session, and Execute removes
 * it from the context by that name.
 */
#region Using
using AutoMate.Plugins.Email.Binders.Exchange;
using AutoMate.Resources.Plugins.Email;
#endregion

namespace AutoMate.Plugins.Email.Activities.Exchange
{
  [Activity(Id = "end_session", BinderType = typeof(EndSessionBinder), BelongsTo = typeof(Actions.ExchangeAction))]
  [ActivityMetadata(ResourceClass = typeof(R), LabelResource = "ActivityLabelExchangeEndSession", TitleResource = "ActivityTitleExchangeEndSession", CategoryResource = "CategorySession", KeywordsResource = "KeywordsExchangeEndSession", HelpId = 1002605)]
  public class EndSessionActivity : ActivityInfo
  {
    public override void DescribeStep(DescribeStepArgs args)
    {
      EndSessionBinder bind = (EndSessionBinder)args.Binder;
      args.Builder.AppendFormat(R.ActivitySDExchangeEndSession, bind.SessionName);
    }

    /// <summary>
    /// Execute works only from the session name on the base binder, so unlike DescribeStep it needs
    /// no cast to EndSessionBinder.
    /// </summary>
    public override void Execute(ExecuteArgs args)
    {
      args.Context.GetSession(args.Binder.SessionName);
      args.Context.EndSession(args.Binder.SessionName);
    }
  }
}

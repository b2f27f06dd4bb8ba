/*
 * Closes the connection held by a named session, then removes the session from the context.
 */
#region Using
using AutoMate.Plugins.Email.Binders.Email;
using AutoMate.Resources.Plugins.Email;
#endregion

namespace AutoMate.Plugins.Email.Activities.Email
{
  [Activity(Id = "end_session", BinderType = typeof(EndSessionBinder), BelongsTo = typeof(Actions.EmailAction))]
  [ActivityMetadata(ResourceClass = typeof(R), LabelResource = "ActivityLabelExchangeEndSession", TitleResource = "ActivityTitleExchangeEndSession", CategoryResource = "CategorySession", KeywordsResource = "KeywordsExchangeEndSession", HelpId = 1002204)]
  public class EndSessionActivity : ActivityInfo
  {
    public override void DescribeStep(DescribeStepArgs args)
    {
      EndSessionBinder bind = (EndSessionBinder)args.Binder;
      args.Builder.AppendFormat(R.ActivitySDEmailEndSession, bind.SessionName);
    }

    public override void Execute(ExecuteArgs args)
    {
      // The session is looked up and closed inside Guard. EndSession on the next line sits outside
      // it, so it runs only once the Guard call has returned.
      Connection.Guard(args.Binder, () => Connection.Close(Connection.Session(args.Context, args.Binder.SessionName)));
      args.Context.EndSession(args.Binder.SessionName);
    }
  }
}

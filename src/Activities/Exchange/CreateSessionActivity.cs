/*
 * Opens an Exchange connection and stores it as a named session for the Exchange action.
 */
#region Using
using AutoMate.Plugins.Email.Binders.Exchange;
using AutoMate.Resources.Plugins.Email;
#endregion

namespace AutoMate.Plugins.Email.Activities.Exchange
{
  [Activity(Id = "create_session", BinderType = typeof(CreateSessionBinder), BelongsTo = typeof(Actions.ExchangeAction))]
  [ActivityMetadata(ResourceClass = typeof(R), LabelResource = "ActivityLabelExchangeCreateSession", TitleResource = "ActivityTitleExchangeCreateSession", CategoryResource = "CategorySession", KeywordsResource = "KeywordsExchangeCreateSession", CreatesSession = true, HelpId = 1002602)]
  public class CreateSessionActivity : ActivityInfo
  {
    public override void DescribeStep(DescribeStepArgs args)
    {
      CreateSessionBinder bind = (CreateSessionBinder)args.Binder;
      args.Builder.AppendFormat(R.ActivitySDExchangeCreateSession, bind.SessionName, bind.ProtocolType);
      // Unlike the email action's session step, the description always names the mailbox address,
      // whatever ProtocolType is.
      args.Builder.AppendFormat(R.ActivitySDExchangeEmail, bind.EmailAddress);
    }

    /// <summary>
    /// Connects with the step's protocol and keeps the connection under the session name.
    /// </summary>
    public override void Execute(ExecuteArgs args)
    {
      CreateSessionBinder bind = (CreateSessionBinder)args.Binder;
      // Only the ExchangeServer from Open's result is kept, wrapped in a new ExchangeConstruct
      // marked IsConnected. The session is stored only if Open returns without throwing, and the
      // whole sequence runs inside Guard.
      Connection.Guard(bind, () => args.Context.SetSession(bind.SessionName,
        new Constructs.ExchangeConstruct { ExchangeServer = Connection.Open(bind).ExchangeServer, IsConnected = true }));
    }
  }
}

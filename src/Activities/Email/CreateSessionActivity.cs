/*
 * Opens an email connection and stores it as a named session, so later steps can use it through
 * their session branch instead of connecting themselves.
 */
#region Using
using AutoMate.Plugins.Email.Binders.Email;
using AutoMate.Resources.Plugins.Email;
#endregion

namespace AutoMate.Plugins.Email.Activities.Email
{
  [Activity(Id = "create_session", BinderType = typeof(CreateSessionBinder), BelongsTo = typeof(Actions.EmailAction))]
  [ActivityMetadata(ResourceClass = typeof(R), LabelResource = "ActivityLabelExchangeCreateSession", TitleResource = "ActivityTitleExchangeCreateSession", CategoryResource = "CategorySession", KeywordsResource = "KeywordsExchangeCreateSession", CreatesSession = true, HelpId = 1002201)]
  public class CreateSessionActivity : ActivityInfo
  {
    /// <summary>
    /// EWS and Webdav sessions are described by mailbox address, and every other protocol by server
    /// name.
    /// </summary>
    public override void DescribeStep(DescribeStepArgs args)
    {
      CreateSessionBinder bind = (CreateSessionBinder)args.Binder;
      args.Builder.AppendFormat(R.ActivitySDEmailCreateSession, bind.SessionName, bind.ProtocolType);
      if ((bind.ProtocolType == Actions.EmailProtocol.EWS) || (bind.ProtocolType == Actions.EmailProtocol.Webdav))
      {
        args.Builder.AppendFormat(R.ActivitySDExchangeEmail, bind.EmailAddress);
      }
      else
      {
        args.Builder.AppendFormat(R.ActivitySDEmailServer, bind.Server);
      }
    }

    /// <summary>
    /// Connects with the step's protocol and keeps the connection under the session name.
    /// </summary>
    public override void Execute(ExecuteArgs args)
    {
      CreateSessionBinder bind = (CreateSessionBinder)args.Binder;
      // Connection.Open runs before SetSession because its result is SetSession's argument, so a
      // failed connect never stores a session. Both calls sit inside Guard, which also receives
      // the binder.
      Connection.Guard(bind, () => args.Context.SetSession(bind.SessionName, Connection.Open(bind)));
    }
  }
}

/*
 * Deletes one message, chosen by ID or by sequence number, from IMAP/POP3 or Exchange.
 */
#region Using
using AutoMate.Plugins.Email.Binders.Email;
using AutoMate.Resources.Plugins.Email;
#endregion

namespace AutoMate.Plugins.Email.Activities.Email
{
  [LegacyActivity(ActionTag = "AMGETEMAIL", Selector = "action")]
  [Activity(Id = "remove_message", BinderType = typeof(DeleteSingleMessageBinder), BelongsTo = typeof(Actions.EmailAction))]
  [ActivityMetadata(ResourceClass = typeof(R), LabelResource = "ActivityLabelEmailDeleteSingleMessage", TitleResource = "ActivityTitleEmailDeleteSingleMessage", CategoryResource = "CategoryDelete", KeywordsResource = "KeywordsEmailDeleteSingleMessage", HelpId = 1002203)]
  public class DeleteSingleMessageActivity : ActivityInfo
  {
    public override void DescribeStep(DescribeStepArgs args)
    {
      DeleteSingleMessageBinder bind = (DeleteSingleMessageBinder)args.Binder;
      // Host connections name the server and optional user; session connections name only the
      // session.
      if (bind.ConnectionType == Actions.ConnectionType.Host)
      {
        args.Builder.AppendFormat(R.ActivitySDEmail, bind.ProtocolType);
        args.Builder.AppendFormat(R.ActivitySDEmailDeleteSingleMessage, bind.MessageID, bind.Server);
        if (!string.IsNullOrWhiteSpace(bind.Username))
          args.Builder.AppendFormat(R.ActivitySDUsername, bind.Username);
      }
      else
        args.Builder.AppendFormat(R.ActivitySDEmailDeleteSingleMessageSession, bind.MessageID, bind.SessionName);
    }

    public override void Execute(ExecuteArgs args)
    {
      DeleteSingleMessageBinder bind = (DeleteSingleMessageBinder)args.Binder;
      // In Sequence mode, MessageID must hold an integer: int.Parse throws on text such as "abc"
      // rather than yielding 0.
      bool bySequence = bind.MessageMode == Actions.MessageMode.Sequence;
      Connection.Run(args, c =>
      {
        // The IMAP/POP3 call gets either a number or an ID: MessageID "3" gives (3, null) in
        // Sequence mode and (0, "3") in any other mode. Exchange always receives the raw MessageID
        // string, whatever the mode.
        if (c.ImapPop3Server != null) c.ImapPop3Server.DeleteSingleMessages(bySequence ? int.Parse(bind.MessageID) : 0, bySequence ? null : bind.MessageID);
        else c.ExchangeServer.DeleteSingleMessages(bind.MessageID);
      });
    }
  }
}

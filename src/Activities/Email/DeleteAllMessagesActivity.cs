/*
 * Deletes every message that matches the step's filter, from IMAP/POP3 or Exchange, and returns
 * nothing to the script. DescribeStep describes the step, and Execute performs it through
 * Connection.Run.
 */
#region Using
using AutoMate.Plugins.Email.Binders.Email;
using AutoMate.Resources.Plugins.Email;
#endregion

namespace AutoMate.Plugins.Email.Activities.Email
{
  [LegacyActivity(ActionTag = "AMGETEMAIL", Selector = "action")]
  [Activity(Id = "remove_all_messages", BinderType = typeof(DeleteAllMessagesBinder), BelongsTo = typeof(Actions.EmailAction))]
  [ActivityMetadata(ResourceClass = typeof(R), LabelResource = "ActivityLabelEmailDeleteAllMessages", TitleResource = "ActivityTitleEmailDeleteAllMessages", CategoryResource = "CategoryDelete", KeywordsResource = "KeywordsEmailDeleteAllMessages", HelpId = 1002202)]
  public class DeleteAllMessagesActivity : ActivityInfo
  {
    /// <summary>
    /// Only a Host connection names the protocol, server and optional user; otherwise only the
    /// session is named. No dataset is mentioned because Execute stores none.
    /// </summary>
    public override void DescribeStep(DescribeStepArgs args)
    {
      DeleteAllMessagesBinder bind = (DeleteAllMessagesBinder)args.Binder;
      if (bind.ConnectionType == Actions.ConnectionType.Host)
      {
        args.Builder.AppendFormat(R.ActivitySDEmail, bind.ProtocolType);
        args.Builder.AppendFormat(R.ActivitySDEmailDeleteAllMessages, bind.Server);
        if (!string.IsNullOrWhiteSpace(bind.Username))
          args.Builder.AppendFormat(R.ActivitySDUsername, bind.Username);
      }
      else
        args.Builder.AppendFormat(R.ActivitySDEmailDeleteAllMessagesSession, bind.SessionName);
    }

    public override void Execute(ExecuteArgs args)
    {
      DeleteAllMessagesBinder bind = (DeleteAllMessagesBinder)args.Binder;
      // The filter is built from the binder before Run obtains a connection. The lambda then
      // deletes through ImapPop3Server when it is set, otherwise through ExchangeServer.
      Filters.MessageFilter filter = Connection.GetFilter(bind);
      Connection.Run(args, c =>
      {
        if (c.ImapPop3Server != null) c.ImapPop3Server.DeleteAllMessages(filter);
        else c.ExchangeServer.DeleteAllMessages(filter);
      });
    }
  }
}

/*
 * Archives every message that passes the step's filter to a destination, on IMAP/POP3 or Exchange,
 * and stores the result as a dataset. DescribeStep builds the step's readable summary from the
 * binder. Execute builds the filter, lets Connection.Run supply a connection, and calls whichever
 * server that connection holds.
 */
#region Using
using System.Linq;
using AutoMate.Plugins.Email.Binders.Email;
using AutoMate.Resources.Plugins.Email;
#endregion

namespace AutoMate.Plugins.Email.Activities.Email
{
  [Activity(Id = "archive_messages", BinderType = typeof(ArchiveAllMessagesBinder), BelongsTo = typeof(Actions.EmailAction))]
  [ActivityMetadata(ResourceClass = typeof(R), LabelResource = "ActivityLabelEmailArchiveAllMessages", TitleResource = "ActivityTitleEmailArchiveAllMessages", CategoryResource = "CategoryGet", KeywordsResource = "KeywordsEmailArchiveAllMessages", HelpId = 1002209)]
  public class ArchiveAllMessagesActivity : ActivityInfo
  {
    /// <summary>
    /// A Host connection names the protocol, server, destination, optional user and dataset. Any
    /// other connection type names only the destination and session. The removal note is added in
    /// both cases.
    /// </summary>
    public override void DescribeStep(DescribeStepArgs args)
    {
      ArchiveAllMessagesBinder bind = (ArchiveAllMessagesBinder)args.Binder;
      if (bind.ConnectionType == Actions.ConnectionType.Host)
      {
        args.Builder.AppendFormat(R.ActivitySDEmail, bind.ProtocolType);
        args.Builder.AppendFormat(R.ActivitySDEmailArchiveAllMessages, bind.Server, bind.Destination);
        if (!string.IsNullOrWhiteSpace(bind.Username))
          args.Builder.AppendFormat(R.ActivitySDUsername, bind.Username);
        args.Builder.AppendFormat(R.ActivitySDDataset, bind.ResultDataset);
      }
      else
        args.Builder.AppendFormat(R.ActivitySDEmailArchiveAllMessagesSession, bind.Destination, bind.SessionName);

      if (bind.RemoveMessage)
        args.Builder.Append(R.ActivitySDEmailRemoveMail);
    }

    public override void Execute(ExecuteArgs args)
    {
      ArchiveAllMessagesBinder bind = (ArchiveAllMessagesBinder)args.Binder;
      Filters.MessageFilter filter = Connection.GetFilter(bind);
      // ImapPop3Server is used when it is set, otherwise ExchangeServer. The returned rows are
      // stored under RResultDataset.
      Connection.Run(args, c => args.Context.SetDataset(bind.RResultDataset, c.ImapPop3Server != null
        ? c.ImapPop3Server.ArchiveAllMessages(filter, bind.RemoveMessage, bind.Destination, bind.SaveMode)
        : c.ExchangeServer.ArchiveAllMessages(filter, bind.RemoveMessage, bind.Destination, bind.SaveMode)));
    }
  }
}

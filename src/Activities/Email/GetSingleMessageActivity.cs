/*
 * Fetches one message, chosen by ID or by sequence number, optionally saving its attachments and
 * removing it, and stores it as a one-row dataset. DescribeStep mirrors GetAllMessagesActivity
 * with the message ID added. Execute reads the binder values first, then lets Connection.Run
 * supply the connection.
 */
#region Using
using System.Linq;
using AutoMate.Plugins.Email.Binders.Email;
using AutoMate.Resources.Plugins.Email;
#endregion

namespace AutoMate.Plugins.Email.Activities.Email
{
  [LegacyActivity(ActionTag = "AMGETEMAIL", Selector = "action")]
  [Activity(Id = "one_message", BinderType = typeof(GetSingleMessageBinder), BelongsTo = typeof(Actions.EmailAction))]
  [ActivityMetadata(ResourceClass = typeof(R), LabelResource = "ActivityLabelEmailGetSingleMessage", TitleResource = "ActivityTitleEmailGetSingleMessage", CategoryResource = "CategoryGet", KeywordsResource = "KeywordsEmailGetSingleMessage", HelpId = 1002207)]
  public class GetSingleMessageActivity : ActivityInfo
  {
    public override void DescribeStep(DescribeStepArgs args)
    {
      GetSingleMessageBinder bind = (GetSingleMessageBinder)args.Binder;
      if (bind.ConnectionType == Actions.ConnectionType.Host)
      {
        args.Builder.AppendFormat(R.ActivitySDEmail, bind.ProtocolType);
        args.Builder.AppendFormat(R.ActivitySDEmailGetSingleMessage, bind.MessageID, bind.Server);
        if (!string.IsNullOrWhiteSpace(bind.Username))
          args.Builder.AppendFormat(R.ActivitySDUsername, bind.Username);
      }
      else
        args.Builder.AppendFormat(R.ActivitySDEmailGetSingleMessageSession, bind.MessageID, bind.SessionName);
      args.Builder.AppendFormat(R.ActivitySDDataset, bind.ResultDataset);

      if (bind.SaveAttachments)
      {
        args.Builder.AppendFormat(R.ActivitySDSaveAttachment, bind.AttachDestination);
        if (bind.SaveMode == Actions.SaveMode.Unique)
          args.Builder.Append(R.ActivitySDUniqueAttachment);
        else if (bind.SaveMode == Actions.SaveMode.Overwrite)
          args.Builder.Append(R.ActivitySDOverwriteAttachment);
      }

      if (bind.RemoveMessage)
        args.Builder.Append(R.ActivitySDEmailRemoveMail);
    }

    /// <summary>
    /// The message is addressed by its ID or, for POP3 and IMAP, by its sequence number.
    /// </summary>
    public override void Execute(ExecuteArgs args)
    {
      GetSingleMessageBinder bind = (GetSingleMessageBinder)args.Binder;
      // The dataset name and attachment options are read from the binder before Run, so the lambda
      // only fetches and stores.
      string dataset = bind.RResultDataset;
      Constructs.AttachmentOptionsConstruct options = Connection.GetAttachmentOptions(bind.SaveAttachments, bind.SaveMode, bind.AttachDestination);
      bool bySequence = bind.MessageMode == Actions.MessageMode.Sequence;
      Connection.Run(args, c =>
      {
        // For IMAP/POP3, a Sequence-mode MessageID such as "7" becomes (7, null), and any other
        // mode gives (0, "7"); int.Parse throws on non-numeric text. Exchange always gets the
        // MessageID string.
        Datasets.MessageDataset message = c.ImapPop3Server != null
          ? c.ImapPop3Server.GetSingleMessages(bySequence ? int.Parse(bind.MessageID) : 0, bySequence ? null : bind.MessageID, bind.RemoveMessage, options)
          : c.ExchangeServer.GetSingleMessages(bind.MessageID, bind.RemoveMessage, options);
        // A null result is turned into the MessageDoesNotExist error declared by EmailAction, so
        // no dataset is written for a missing message.
        if (message == null)
          throw new ActivityException(Actions.EmailErrors.MessageDoesNotExist, R.ErrorMessageDoesNotExist);
        // The single message is wrapped in a one-element array, which gives a dataset of exactly
        // one row.
        args.Context.SetDataset(dataset, new[] { message });
      });
    }
  }
}

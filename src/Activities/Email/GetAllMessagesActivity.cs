/*
 * Fetches all messages that match the step's filter from IMAP/POP3 or Exchange, optionally saving
 * their attachments and removing the messages, and stores them as a dataset. Execute prepares the
 * filter and the attachment options once, then passes both to whichever server the connection
 * provides.
 */
#region Using
using System.Linq;
using AutoMate.Plugins.Email.Binders.Email;
using AutoMate.Resources.Plugins.Email;
#endregion

namespace AutoMate.Plugins.Email.Activities.Email
{
  [LegacyActivity(ActionTag = "AMGETEMAIL", Selector = "action")]
  [Activity(Id = "all_messages", BinderType = typeof(GetAllMessagesBinder), BelongsTo = typeof(Actions.EmailAction))]
  [ActivityMetadata(ResourceClass = typeof(R), LabelResource = "ActivityLabelEmailGetAllMessages", TitleResource = "ActivityTitleEmailGetAllMessages", CategoryResource = "CategoryGet", KeywordsResource = "KeywordsEmailGetAllMessages", HelpId = 1002206)]
  public class GetAllMessagesActivity : ActivityInfo
  {
    public override void DescribeStep(DescribeStepArgs args)
    {
      GetAllMessagesBinder bind = (GetAllMessagesBinder)args.Binder;
      // Host connections list the protocol, server and optional user; otherwise only the session
      // name is given.
      if (bind.ConnectionType == Actions.ConnectionType.Host)
      {
        args.Builder.AppendFormat(R.ActivitySDEmail, bind.ProtocolType);
        args.Builder.AppendFormat(R.ActivitySDEmailGetAllMessages, bind.Server);
        if (!string.IsNullOrWhiteSpace(bind.Username))
          args.Builder.AppendFormat(R.ActivitySDUsername, bind.Username);
      }
      else
        args.Builder.AppendFormat(R.ActivitySDEmailGetAllMessagesSession, bind.SessionName);
      args.Builder.AppendFormat(R.ActivitySDDataset, bind.ResultDataset);

      // Attachment details appear only when SaveAttachments is set. Unique and Overwrite each add
      // a note, and any other SaveMode adds none.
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

    public override void Execute(ExecuteArgs args)
    {
      GetAllMessagesBinder bind = (GetAllMessagesBinder)args.Binder;
      Filters.MessageFilter filter = Connection.GetFilter(bind);
      // SaveAttachments, SaveMode and AttachDestination are gathered into one options object,
      // which both server branches receive unchanged.
      Constructs.AttachmentOptionsConstruct options = Connection.GetAttachmentOptions(bind.SaveAttachments, bind.SaveMode, bind.AttachDestination);
      // ImapPop3Server is chosen when it is set, otherwise ExchangeServer. The result is stored
      // under RResultDataset.
      Connection.Run(args, c => args.Context.SetDataset(bind.RResultDataset, c.ImapPop3Server != null
        ? c.ImapPop3Server.GetAllMessages(filter, bind.RemoveMessage, options)
        : c.ExchangeServer.GetAllMessages(filter, bind.RemoveMessage, options)));
    }
  }
}

/*
 * Sends one email through SMTP or Exchange. DescribeStep summarises the subject, recipients and
 * sender, plus how the connection is chosen. Execute copies the binder's fields into a
 * MessageConstruct and passes it to whichever server Connection.Run provides.
 */
#region Using
using AutoMate.Plugins.Email.Binders.Email;
using AutoMate.Resources.Plugins.Email;
#endregion

namespace AutoMate.Plugins.Email.Activities.Email
{
  [LegacyActivity(ActionTag = "AMSENDEMAIL")]
  [Activity(Id = "send", BinderType = typeof(SendMessageBinder), BelongsTo = typeof(Actions.EmailAction), DefaultAttribute = "BODY")]
  [ActivityMetadata(ResourceClass = typeof(R), LabelResource = "ActivityLabelEmailSendMessage", TitleResource = "ActivityTitleEmailSendMessage", CategoryResource = "CategorySend", KeywordsResource = "KeywordsEmailSendMessage", HelpId = 1002208)]
  public class SendMessageActivity : ActivityInfo
  {
    public override void DescribeStep(DescribeStepArgs args)
    {
      SendMessageBinder bind = (SendMessageBinder)args.Binder;
      args.Builder.AppendFormat(R.ActivitySDEmailSendMessage, bind.Subject, bind.To, bind.From);

      // System means the global mail settings and Host means the step's own protocol. Any other
      // connection type is described by its session name.
      if (bind.ConnectionType == Actions.ConnectionType.System)
      {
        args.Builder.AppendFormat(R.ActivitySDEmailGlobalSettings);
      }
      else if (bind.ConnectionType == Actions.ConnectionType.Host)
      {
        args.Builder.AppendFormat(R.ActivitySDEmailProtocol, bind.ProtocolType);
      }
      else
      {
        args.Builder.AppendFormat(R.ActivitySDExchangeSession, bind.SessionName);
      }
    }

    public override void Execute(ExecuteArgs args)
    {
      SendMessageBinder bind = (SendMessageBinder)args.Binder;
      Constructs.MessageConstruct message = new Constructs.MessageConstruct
      {
        From = bind.RFrom,
        To = bind.RTo,
        Subject = bind.Subject,
        IsBodyFile = bind.UseBodyFile,
        Body = bind.UseBodyFile ? bind.BodyFile : bind.Body,
        IsHTML = bind.IsHTML,
        AttachmentPath = bind.Attach,
        CC = bind.Cc,
        BCC = bind.Bcc,
        ReplyTo = bind.ReplyTo,
        XMailer = bind.XMailer,
        Importance = bind.Priority.ToString(),
        Sensitivity = bind.Sensitivity.ToString(),
        IsDeliveryReceiptRequested = bind.RequestDelivery,
        IsReadReceiptRequested = bind.ReadReceipt,
        CustomHeaders = bind.CustomHeaders
      };
      Connection.Run(args, c =>
      {
        // SmtpServer is used when the connection has one, otherwise ExchangeServer.
        if (c.SmtpServer != null) c.SmtpServer.SendEmail(message);
        else c.ExchangeServer.SendEmail(message);
      });
    }
  }
}

/*
 * Reads the headers of all messages that match the step's filter, optionally removing the
 * messages, and stores the headers as a dataset.
 */
#region Using
using System.Linq;
using AutoMate.Plugins.Email.Binders.Email;
using AutoMate.Resources.Plugins.Email;
#endregion

namespace AutoMate.Plugins.Email.Activities.Email
{
  [LegacyActivity(ActionTag = "AMGETEMAIL", Selector = "action")]
  [Activity(Id = "all_headers", BinderType = typeof(GetAllHeadersBinder), BelongsTo = typeof(Actions.EmailAction))]
  [ActivityMetadata(ResourceClass = typeof(R), LabelResource = "ActivityLabelEmailGetAllHeaders", TitleResource = "ActivityTitleEmailGetAllHeaders", CategoryResource = "CategoryGet", KeywordsResource = "KeywordsEmailGetAllHeaders", HelpId = 1002205)]
  public class GetAllHeadersActivity : ActivityInfo
  {
    public override void DescribeStep(DescribeStepArgs args)
    {
      GetAllHeadersBinder bind = (GetAllHeadersBinder)args.Binder;
      // Host connections list the protocol, server and optional user; otherwise only the session
      // is named.
      if (bind.ConnectionType == Actions.ConnectionType.Host)
      {
        args.Builder.AppendFormat(R.ActivitySDEmail, bind.ProtocolType);
        args.Builder.AppendFormat(R.ActivitySDEmailGetAllHeaders, bind.Server);
        if (!string.IsNullOrWhiteSpace(bind.Username))
          args.Builder.AppendFormat(R.ActivitySDUsername, bind.Username);
      }
      else
        args.Builder.AppendFormat(R.ActivitySDEmailGetAllHeadersSession, bind.SessionName);
      // The dataset name is appended for Host and session connections alike. The removal note is
      // added only when RemoveMessage is set.
      args.Builder.AppendFormat(R.ActivitySDDataset, bind.ResultDataset);

      if (bind.RemoveMessage)
        args.Builder.Append(R.ActivitySDEmailRemoveMail);
    }

    public override void Execute(ExecuteArgs args)
    {
      GetAllHeadersBinder bind = (GetAllHeadersBinder)args.Binder;
      Filters.MessageFilter filter = Connection.GetFilter(bind);
      // The filter is built before Run. Inside the lambda, ImapPop3Server is used when set,
      // otherwise ExchangeServer; either one receives the same RemoveMessage flag and filter, and
      // the rows are stored under RResultDataset.
      Connection.Run(args, c => args.Context.SetDataset(bind.RResultDataset, c.ImapPop3Server != null
        ? c.ImapPop3Server.GetAllHeaders(bind.RemoveMessage, filter)
        : c.ExchangeServer.GetAllHeaders(bind.RemoveMessage, filter)));
    }
  }
}

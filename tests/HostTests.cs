/*
 * Checks the editor-facing side of the e-mail and Exchange steps, mostly without running them.
 * Tasks.NewRunner gives a runner whose Read parses an AML line into a Step with Params, Binder and
 * Activity. Describe gives the step's one-line text, and Save writes a binder back into
 * parameters. Several tests make the round trip Read, Save, ToElement and Read again, or change
 * binder properties in code before saving, as an editor would. Others cover the upgrade of older
 * tags, the error codes each action declares, the name lists the editors show, and a required
 * value missing at run time.
 */
using System.IO;
using System.Linq;
using AutoMate.Core;
using AutoMate.Plugins;
using AutoMate.Plugins.Email.Actions;
using AutoMate.Plugins.Email.Activities.Email;
using AutoMate.Plugins.Email.Binders.Email;
using AutoMate.Plugins.Email.Data;
using Xunit;

public class HostTests
{
    [Fact]
    public void DescribesAStep()
    {
        TaskRunner runner = Tasks.NewRunner();
        Step step = runner.Read("<AMEMAIL ACTIVITY=\"send\" SERVER=\"127.0.0.1\" FROM=\"a@test.local\" TO=\"b@test.local\" SUBJECT=\"Hi\" BODY=\"Hello\" />");
        // The line gives no PROTOCOLTYPE, yet Describe names Smtp, so Smtp is what a send without
        // a protocol reads as.
        Assert.Equal("Send e-mail with subject \"Hi\" to \"b@test.local\" from \"a@test.local\" using Smtp", runner.Describe(step));
    }

    // One step per binder family: the editor's path load(save(x)) keeps exactly the keys it was given.
    [Theory]
    [InlineData("<AMEMAIL ACTIVITY=\"create_session\" SESSION=\"s1\" PROTOCOLTYPE=\"imap\" SERVER=\"h\" PORT=\"1143\" USERNAME=\"u\" PASSWORD=\"p\" />")]
    [InlineData("<AMEMAIL ACTIVITY=\"create_session\" SESSION=\"s1\" PROTOCOLTYPE=\"pop3\" SERVER=\"h\" PORT=\"1110\" USERNAME=\"u\" PASSWORD=\"p\" DISABLECHUNKING=\"yes\" />")]
    [InlineData("<AMEMAIL ACTIVITY=\"end_session\" SESSION=\"s1\" />")]
    [InlineData("<AMEMAIL ACTIVITY=\"send\" SERVER=\"h\" PORT=\"2525\" FROM=\"a@x\" TO=\"b@x\" SUBJECT=\"S\" BODY=\"B\" PRIORITY=\"high\" />")]
    [InlineData("<AMEMAIL ACTIVITY=\"all_messages\" PROTOCOLTYPE=\"imap\" SERVER=\"h\" USERNAME=\"u\" PASSWORD=\"p\" RESULTDATASET=\"d\" ATTACHMENTDEST=\"/tmp\" SAVEMODE=\"unique\" SUBJECT=\"x\" HASATTACHMENT=\"yes\" />")]
    [InlineData("<AMEMAIL ACTIVITY=\"remove_message\" SESSION=\"s1\" MESSAGE=\"3\" />")]
    [InlineData("<AMEXCHANGE ACTIVITY=\"create_session\" SESSION=\"x1\" PROTOCOLTYPE=\"ews\" EMAILADDRESS=\"a@x\" AUTODISCOVERURL=\"yes\" USERNAME=\"u\" PASSWORD=\"p\" />")]
    [InlineData("<AMEXCHANGE ACTIVITY=\"get\" SESSION=\"x1\" EXCHANGEOBJECTTYPE=\"task\" RESULTDATASET=\"d\"><PROPERTY NAME=\"Subject\" OPERATOR=\"Equals\" VALUE=\"R\" /></AMEXCHANGE>")]
    [InlineData("<AMEXCHANGE ACTIVITY=\"move_single\" SESSION=\"x1\" EXCHANGEOBJECTADDRESS=\"id1\" FOLDER=\"Inbox/Archive\" />")]
    public void LoadOfSaveKeepsTheKeys(string line)
    {
        TaskRunner runner = Tasks.NewRunner();
        Step given = runner.Read(line);
        // The tag is the text between < and the first space, such as AMEMAIL or AMEXCHANGE, so
        // ToElement writes the same element name.
        string tag = line.Substring(1, line.IndexOf(' ') - 1);
        string saved = runner.Save(given).ToElement(tag).ToString();
        // Keys are compared sorted, because Params need not keep the order of the line.
        Assert.Equal(given.Params.Keys.OrderBy(k => k), runner.Read(saved).Params.Keys.OrderBy(k => k));
        // Saving the reloaded step again must give identical text, so the output is stable after
        // one round trip.
        Assert.Equal(saved, runner.Save(runner.Read(saved)).ToElement(tag).ToString());
    }

    [Theory]
    [InlineData("webdav")]
    [InlineData("ews")]
    public void ASendStepSwitchedToSmtpWithAuthenticationSaves(string protocol)
    {
        TaskRunner runner = Tasks.NewRunner();
        // The step is read as webdav or ews and then switched to Smtp with authentication in code.
        // USERNAME must still be saved from the binder after the switch.
        Step step = runner.Read("<AMEMAIL ACTIVITY=\"send\" PROTOCOLTYPE=\"" + protocol + "\" SERVER=\"h\" FROM=\"a@x\" TO=\"b@x\" />");
        SendMessageBinder binder = (SendMessageBinder)step.Binder;
        binder.ProtocolType = SendEmailProtocol.Smtp;
        binder.SmtpUseAuth = true;
        binder.Username = "u";
        Assert.Equal("u", runner.Save(step).GetString("USERNAME"));
    }

    // The editor saves into the step's own parameters: a query left for filters, and filters all
    // removed, must not come back.
    [Theory]
    [InlineData("get")]
    [InlineData("delete")]
    [InlineData("move")]
    public void SavingEmptiedFiltersDropsTheOldQueryAndFilters(string activity)
    {
        TaskRunner runner = Tasks.NewRunner();
        Step step = runner.Read("<AMEXCHANGE ACTIVITY=\"" + activity + "\" SESSION=\"x1\" FOLDER=\"Archive\" QUERY=\"subject:R\"><PROPERTY NAME=\"Subject\" OPERATOR=\"Equals\" VALUE=\"R\" /></AMEXCHANGE>");
        // dynamic because the binder type differs for each activity, and each one is expected to
        // have FilterType and ObjectProperties.
        dynamic binder = step.Binder;
        binder.FilterType = FilterType.Custom;
        binder.ObjectProperties.Clear();
        // Saves into the step's own Params, which still hold QUERY and the PROPERTY element from
        // Read, so the save itself must remove them.
        step.Binder.Save(step.Params, runner.Context);
        Assert.False(step.Params.Has("QUERY"));
        Assert.Empty(step.Params.GetObjects<Property>());
    }

    [Fact]
    public void UpgradesLegacyLinesAndRunsTheLegacyActivity()
    {
        // Checks UpgradeAML on its own first, then checks that the old tags read as the new
        // activities.
        EmailAction_Upgrade();
        TaskRunner runner = Tasks.NewRunner();
        Step step = runner.Read("<AMGETEMAIL SERVER=\"h\" USERNAME=\"u\" RESULTDATASET=\"d\" />");
        Assert.IsType<GetAllHeadersActivity>(step.Activity);
        Assert.IsType<SendMessageActivity>(runner.Read("<AMSENDEMAIL SERVER=\"h\" FROM=\"a@x\" TO=\"b@x\">Text</AMSENDEMAIL>").Activity);
        // The text content of an AMSENDEMAIL element becomes the binder's Body.
        Assert.Equal("Text", ((SendMessageBinder)runner.Read("<AMSENDEMAIL SERVER=\"h\" FROM=\"a@x\" TO=\"b@x\">Text</AMSENDEMAIL>").Binder).Body);
    }

    private static void EmailAction_Upgrade()
    {
        var action = new AutoMate.Plugins.Email.Actions.EmailAction();
        // Codes 28043 and 28045 inside AM_ERRORS both become 28054. The same number in another
        // attribute, such as SUBJECT, is left alone.
        Assert.Equal("<AMEMAIL AM_ERRORS=\"28054,28054\" />", action.UpgradeAML("<AMGETEMAIL AM_ERRORS=\"28043,28045\" />", 0, 0, 0));
        Assert.Equal("<AMEMAIL SUBJECT=\"28043\" />", action.UpgradeAML("<AMGETEMAIL SUBJECT=\"28043\" />", 0, 0, 0));
    }

    [Fact]
    public void ListsTheDeclaredExceptionsWithTheirCodes()
    {
        TaskRunner runner = Tasks.NewRunner();
        // Maps each action's type name to the codes of the exceptions it declares.
        var codes = runner.Actions.ToDictionary(a => a.GetType().Name, a => runner.DeclaredExceptions(a).Select(e => e.Code).ToList());
        Assert.Contains(28039, codes["EmailAction"]);
        Assert.Contains(28050, codes["EmailAction"]);
        Assert.Contains(28037, codes["ExchangeAction"]);
        // 28039 is declared by EmailAction but not by ExchangeAction, so each action has a list of
        // its own.
        Assert.DoesNotContain(28039, codes["ExchangeAction"]);
    }

    [Fact]
    public void ListsTheEditorsNames()
    {
        Assert.Contains("Ntlm", AutoMate.Plugins.Email.Utilities.GetSmtpAuthentication());
        Assert.Contains("Auto", AutoMate.Plugins.Email.Utilities.GetImapAuthentication());
        Assert.Contains("Apop", AutoMate.Plugins.Email.Utilities.GetPop3Authentication());
        Assert.Contains("Less Than Or Equal To", AutoMate.Plugins.Email.Utilities.GetEnumNames());
        Assert.Contains("Exchange2013", AutoMate.Plugins.Email.Utilities.GetExchangeVersionNames());
        // With true, the name maps give each field's type, such as bool for HasBeenRead and
        // TaskMode for a task's Mode.
        Assert.Equal(typeof(bool), AutoMate.Plugins.Email.Utilities.GetEmailNames(true)["HasBeenRead"]);
        Assert.Equal(typeof(Microsoft.Exchange.WebServices.Data.TaskMode), AutoMate.Plugins.Email.Utilities.GetTaskNames(true)["Mode"]);
        Assert.Contains("StartTime", AutoMate.Plugins.Email.Utilities.GetAppointmentNames(false).Keys);
        Assert.Contains("FullName", AutoMate.Plugins.Email.Utilities.GetContactNames(true).Keys);
    }

    [Fact]
    public void ReadsTimoutAsTimeout()
    {
        // The attribute spelled TIMOUT must land in Timeout as the text 30.
        Step step = Tasks.NewRunner().Read("<AMEMAIL ACTIVITY=\"all_headers\" SERVER=\"h\" TIMOUT=\"30\" RESULTDATASET=\"d\" />");
        Assert.Equal("30", ((GetAllHeadersBinder)step.Binder).Timeout);
    }

    [Fact]
    public void AStepMissingARequiredValueFails()
    {
        string output;
        // The step has no FROM, so the run must stop with error 1002 naming FROM.
        Tasks.Run("<AMEMAIL ACTIVITY=\"send\" SERVER=\"127.0.0.1\" TO=\"b@test.local\" />", out output);
        Assert.Contains("error 1002: The required parameter FROM is missing.", output);
    }
}

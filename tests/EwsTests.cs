/*
 * Exercises the AMEXCHANGE and AMEMAIL steps over EWS from start to finish. Each test builds AML
 * step text with the Mailbox and Task helpers, runs it through Tasks.Run, and asserts on the
 * datasets, variables and sessions left in the runner's context. Steps in one run share that
 * context, so a value stored by RESULTVARIABLE or RESULTDATASET is read by later steps as %name%
 * or by the assertions. Tests that give distinct user names work on separate mailboxes. Error
 * cases run with an output string and look for an error code in it.
 */
using System;
using System.IO;
using System.Linq;
using AutoMate.Core;
using AutoMate.Plugins.Email.Datasets;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

/// <summary>Both actions over EWS, against the in-memory EWS stand-in; each test uses a mailbox of its own.</summary>
public class EwsTests
{
    private static string Mailbox(string user, string folder = "Inbox")
    {
        return "EMAILADDRESS=\"" + user + "@ews.test\" SERVER=\"ews.test\" USERNAME=\"" + user + "@ews.test\" PASSWORD=\"secret\" CURRENTFOLDER=\"" + folder + "\"";
    }

    /// <summary>
    /// Builds a create-task step for the user's Tasks folder through Tasks.CreateTask. Callers
    /// concatenate several of these to fill a mailbox, and some add attributes or properties by
    /// replacing text in the returned step.
    /// </summary>
    private static string Task(string user, string subject, int percent)
    {
        return Tasks.CreateTask(Mailbox(user, "Tasks"), subject, percent);
    }

    [Fact]
    public void CreatesModifiesAndGetsItemsInASession()
    {
        // The first five steps share session x, so only create_session names the mailbox. The
        // create stores the new item's id in id, and the modify addresses it as %id%. StartTime is
        // given as an expression and EndTime as plain text. The get filters with lowercase review
        // against the subject Review and still expects one match. The last two steps use no
        // session and name the mailbox themselves.
        TaskRunner runner = Tasks.Run(
            "<AMEXCHANGE ACTIVITY=\"create_session\" SESSION=\"x\" " + Mailbox("ann", "Calendar") + " />" +
            "<AMEXCHANGE ACTIVITY=\"create\" SESSION=\"x\" RESULTVARIABLE=\"id\"><PROPERTY NAME=\"Subject\" VALUE=\"Review\" />" +
            "<PROPERTY NAME=\"StartTime\" VALUE=\"%DateSerial(2026,12,21)+TimeSerial(10,00,00)%\" /><PROPERTY NAME=\"EndTime\" VALUE=\"2026-12-21 11:00\" /></AMEXCHANGE>" +
            "<AMEXCHANGE ACTIVITY=\"modify\" SESSION=\"x\" EXCHANGEOBJECTADDRESS=\"%id%\"><PROPERTY NAME=\"Location\" VALUE=\"Room 2\" /></AMEXCHANGE>" +
            "<AMEXCHANGE ACTIVITY=\"get\" SESSION=\"x\" RESULTDATASET=\"found\"><PROPERTY NAME=\"Subject\" OPERATOR=\"Equals\" VALUE=\"review\" /></AMEXCHANGE>" +
            "<AMEXCHANGE ACTIVITY=\"end_session\" SESSION=\"x\" />" +
            "<AMEXCHANGE ACTIVITY=\"create\" EXCHANGEOBJECTTYPE=\"contact\" RESULTVARIABLE=\"c\" " + Mailbox("ann", "Contacts") + "><PROPERTY NAME=\"First\" VALUE=\"Bob\" /><PROPERTY NAME=\"Last\" VALUE=\"Stone\" /></AMEXCHANGE>" +
            "<AMEXCHANGE ACTIVITY=\"get\" EXCHANGEOBJECTTYPE=\"contact\" RESULTDATASET=\"contacts\" " + Mailbox("ann", "Contacts") + " />");
        // Single checks that the Equals filter found exactly one item despite the different case.
        // IsType checks that a Calendar folder yields appointment datasets.
        AppointmentDataset found = Assert.IsType<AppointmentDataset>(Assert.Single(runner.Context.Datasets["found"]));
        Assert.Equal(runner.Context.Variables["id"], found.Id);
        Assert.Equal("Room 2", found.Location);
        // The StartTime expression must have been evaluated before it was stored, so parsing the
        // stored text gives the moment the DateSerial and TimeSerial parts name.
        Assert.Equal(new DateTime(2026, 12, 21, 10, 0, 0), DateTime.Parse(found.StartTime));
        // FileAs is built as "Last, First" from the created contact: Last Stone and First Bob give
        // "Stone, Bob".
        Assert.Equal("Stone, Bob", ((ContactDataset)Assert.Single(runner.Context.Datasets["contacts"])).FileAs);
        // end_session must have removed session x from the context.
        Assert.Empty(runner.Context.Sessions);
        // Running a step also records the account in the email settings file as address, EWS
        // service URL and version joined by |, with the URL built from SERVER.
        Assert.Contains("ann@ews.test|https://ews.test/EWS/Exchange.asmx|Exchange2013", File.ReadAllText(AutoMate.Utilities.v10.InfoManager.GetEmailSettingFilePath()));
    }

    // A modify changes what it gives and keeps the rest: the task's PercentComplete is set, the contact's address stays;
    // its e-mail addresses are split on semicolons, as on create.
    [Fact]
    public void ModifiesTheGivenFieldsOnly()
    {
        TaskRunner runner = Tasks.Run(
            "<AMEXCHANGE ACTIVITY=\"create\" EXCHANGEOBJECTTYPE=\"contact\" RESULTVARIABLE=\"c\" " + Mailbox("kim", "Contacts") + "><PROPERTY NAME=\"First\" VALUE=\"Kay\" /><PROPERTY NAME=\"City\" VALUE=\"Oslo\" /></AMEXCHANGE>" +
            "<AMEXCHANGE ACTIVITY=\"modify\" EXCHANGEOBJECTTYPE=\"contact\" EXCHANGEOBJECTADDRESS=\"%c%\" " + Mailbox("kim", "Contacts") + "><PROPERTY NAME=\"JobTitle\" VALUE=\"Buyer\" /><PROPERTY NAME=\"Email\" VALUE=\"a@x.test;b@x.test\" /></AMEXCHANGE>" +
            "<AMEXCHANGE ACTIVITY=\"get\" EXCHANGEOBJECTTYPE=\"contact\" RESULTDATASET=\"contacts\" " + Mailbox("kim", "Contacts") + "><PROPERTY NAME=\"Email\" OPERATOR=\"Equals\" VALUE=\"b@x.test\" /></AMEXCHANGE>" +
            Task("kim", "Audit", 40).Replace("<AMEXCHANGE ", "<AMEXCHANGE RESULTVARIABLE=\"t\" ") +
            "<AMEXCHANGE ACTIVITY=\"modify\" EXCHANGEOBJECTTYPE=\"task\" EXCHANGEOBJECTADDRESS=\"%t%\" " + Mailbox("kim", "Tasks") + "><PROPERTY NAME=\"PercentComplete\" VALUE=\"75\" /></AMEXCHANGE>" +
            "<AMEXCHANGE ACTIVITY=\"get\" EXCHANGEOBJECTTYPE=\"task\" RESULTDATASET=\"tasks\" " + Mailbox("kim", "Tasks") + " />");
        ContactDataset contact = (ContactDataset)Assert.Single(runner.Context.Datasets["contacts"]);
        // City was set by the create and not named in the modify, so it must have survived the
        // modify.
        Assert.Equal("Oslo", contact.City);
        Assert.Equal("Buyer", contact.JobTitle);
        // PercentComplete comes back as the text "75", not as a number.
        Assert.Equal("75", ((TaskDataset)Assert.Single(runner.Context.Datasets["tasks"])).PercentComplete);
    }

    [Fact]
    public void ConnectsWithDefaultCredentialsAndImpersonation()
    {
        // The create uses AUTHTYPE default and IMPERSONATE yes, with no USERNAME or PASSWORD. The
        // get then reads the same ivy mailbox with the ordinary Mailbox credentials, so finding
        // Ida shows the create reached that mailbox.
        TaskRunner runner = Tasks.Run(
            "<AMEXCHANGE ACTIVITY=\"create\" EXCHANGEOBJECTTYPE=\"contact\" EMAILADDRESS=\"ivy@ews.test\" SERVER=\"ews.test\" AUTHTYPE=\"default\" IMPERSONATE=\"yes\" CURRENTFOLDER=\"Contacts\">" +
            "<PROPERTY NAME=\"First\" VALUE=\"Ida\" /></AMEXCHANGE>" +
            "<AMEXCHANGE ACTIVITY=\"get\" EXCHANGEOBJECTTYPE=\"contact\" RESULTDATASET=\"found\" " + Mailbox("ivy", "Contacts") + " />");
        Assert.Equal("Ida", ((ContactDataset)Assert.Single(runner.Context.Datasets["found"])).First);
    }

    [Fact]
    public void MovesAndDeletesItems()
    {
        // Setup goes straight through the EWS managed API classes with cid's credentials. It
        // creates an Archive folder under cid's Tasks, so the move step has a Tasks/Archive
        // target.
        ExchangeService service = new ExchangeService { Url = new Uri("https://ews.test/EWS/Exchange.asmx"), Credentials = new WebCredentials("cid@ews.test", "secret") };
        new Folder(service) { DisplayName = "Archive" }.Save(WellKnownFolderName.Tasks);
        // Subject Contains "o" matches one and two but not three, so the move takes two tasks. The
        // delete then removes three through QUERY, which leaves Tasks empty.
        TaskRunner runner = Tasks.Run(Task("cid", "one", 10) + Task("cid", "two", 20) + Task("cid", "three", 30) +
            "<AMEXCHANGE ACTIVITY=\"move\" EXCHANGEOBJECTTYPE=\"task\" FOLDER=\"Tasks/Archive\" RESULTDATASET=\"moved\" " + Mailbox("cid", "Tasks") + "><PROPERTY NAME=\"Subject\" OPERATOR=\"Contains\" VALUE=\"o\" /></AMEXCHANGE>" +
            "<AMEXCHANGE ACTIVITY=\"delete\" EXCHANGEOBJECTTYPE=\"task\" QUERY=\"three\" " + Mailbox("cid", "Tasks") + " />" +
            "<AMEXCHANGE ACTIVITY=\"get\" EXCHANGEOBJECTTYPE=\"task\" RESULTDATASET=\"archived\" " + Mailbox("cid", "Tasks/Archive") + " />" +
            "<AMEXCHANGE ACTIVITY=\"get\" EXCHANGEOBJECTTYPE=\"task\" RESULTDATASET=\"left\" " + Mailbox("cid", "Tasks") + " />");
        // Sorting makes the comparison independent of the order in which the move reports the
        // items.
        Assert.Equal(new[] { "one", "two" }, runner.Context.Datasets["moved"].Cast<TaskDataset>().Select(t => t.Subject).OrderBy(s => s));
        // Keeps one archived task's Id for the single-item steps of the second run.
        TaskDataset archived = runner.Context.Datasets["archived"].Cast<TaskDataset>().First();
        Assert.Equal(2, runner.Context.Datasets["archived"].Count);
        Assert.Empty(runner.Context.Datasets["left"]);

        // A fresh run. move_single brings the task back to Tasks by id without EXCHANGEOBJECTTYPE,
        // and delete_single then removes it by the same id. For that to work, the move must leave
        // the Id unchanged.
        runner = Tasks.Run(
            "<AMEXCHANGE ACTIVITY=\"move_single\" EXCHANGEOBJECTADDRESS=\"" + archived.Id + "\" FOLDER=\"Tasks\" " + Mailbox("cid", "Tasks/Archive") + " />" +
            "<AMEXCHANGE ACTIVITY=\"get\" EXCHANGEOBJECTTYPE=\"task\" RESULTDATASET=\"back\" " + Mailbox("cid", "Tasks") + " />" +
            "<AMEXCHANGE ACTIVITY=\"delete_single\" EXCHANGEOBJECTADDRESS=\"" + archived.Id + "\" " + Mailbox("cid", "Tasks") + " />" +
            "<AMEXCHANGE ACTIVITY=\"get\" EXCHANGEOBJECTTYPE=\"task\" RESULTDATASET=\"gone\" " + Mailbox("cid", "Tasks") + " />");
        Assert.Equal(archived.Id, ((TaskDataset)Assert.Single(runner.Context.Datasets["back"])).Id);
        // gone is empty because the only task in Tasks was the one just deleted.
        Assert.Empty(runner.Context.Datasets["gone"]);
    }

    // Past the first page, delete and move take every match; a move into the searched folder itself keeps them there, and ends.
    [Theory]
    [InlineData("delete", "", 0)]
    [InlineData("move", "FOLDER=\"DeletedItems\"", 0)]
    [InlineData("move", "FOLDER=\"Tasks\"", 25)]
    public void DeletesOrMovesEveryMatchAcrossPages(string activity, string folder, int left)
    {
        // A user name per case keeps the three theory cases out of each other's mailboxes, for
        // example pagdelete0, pagmove0 and pagmove25.
        string user = "pag" + activity + left;
        // Twenty-five tasks, with subjects task 1 to task 25 and percents 1 to 25.
        string steps = string.Concat(Enumerable.Range(1, 25).Select(i => Task(user, "task " + i, i)));
        // The step has no filter, so every task in Tasks matches. For the delete case, folder is
        // empty text and adds only a space.
        TaskRunner runner = Tasks.Run(steps +
            "<AMEXCHANGE ACTIVITY=\"" + activity + "\" EXCHANGEOBJECTTYPE=\"task\" " + folder + " " + Mailbox(user, "Tasks") + " />" +
            "<AMEXCHANGE ACTIVITY=\"get\" EXCHANGEOBJECTTYPE=\"task\" RESULTDATASET=\"left\" " + Mailbox(user, "Tasks") + " />");
        // left is 0 when every task was deleted or moved to DeletedItems, and 25 when the move
        // target is Tasks itself.
        Assert.Equal(left, runner.Context.Datasets["left"].Count);
    }

    // Reading with REMOVEMESSAGE past the first page returns and removes every message.
    [Fact]
    public void ReadsAndRemovesEveryMessageAcrossPages()
    {
        // Each send goes from eve to pam over EWS, so repeating it 25 times puts 25 messages in
        // pam's Inbox.
        string send = "<AMEMAIL ACTIVITY=\"send\" PROTOCOLTYPE=\"ews\" SERVER=\"ews.test\" USERNAME=\"eve@ews.test\" PASSWORD=\"p\" FROM=\"eve@ews.test\" TO=\"pam@ews.test\" SUBJECT=\"Note\" BODY=\"b\" />";
        string box = "PROTOCOLTYPE=\"ews\" " + Mailbox("pam");
        // The first all_headers returns and removes every message, and the second reads whatever
        // remains.
        TaskRunner runner = Tasks.Run(string.Concat(Enumerable.Repeat(send, 25)) +
            "<AMEMAIL ACTIVITY=\"all_headers\" " + box + " REMOVEMESSAGE=\"yes\" RESULTDATASET=\"taken\" />" +
            "<AMEMAIL ACTIVITY=\"all_headers\" " + box + " RESULTDATASET=\"left\" />");
        Assert.Equal(25, runner.Context.Datasets["taken"].Count);
        Assert.Empty(runner.Context.Datasets["left"]);
    }

    // Each operator of GetBaseSearchFilter, as the get step's property filter.
    [Theory]
    [InlineData("Contains", "Subject", "ET", "beta")]
    [InlineData("Not_Contains", "Subject", "a", "")]
    [InlineData("Equals", "Subject", "Beta", "beta")]
    [InlineData("Less_Than", "PercentComplete", "50", "alpha")]
    [InlineData("Greater_Than", "PercentComplete", "50", "gamma")]
    [InlineData("Less Than Or Equal To", "PercentComplete", "50", "alpha,beta")]
    [InlineData("Greater_Than_Or_Equal_To", "PercentComplete", "50", "beta,gamma")]
    public void FiltersByEachOperator(string op, string name, string value, string expected)
    {
        // A random eight-character suffix gives each theory case a fresh mailbox, since every case
        // creates the same three tasks.
        string user = "op" + Guid.NewGuid().ToString("N").Substring(0, 8);
        // The three tasks have percents 10, 50 and 90. For example, Less Than Or Equal To 50 keeps
        // alpha (10) and beta (50), giving alpha,beta. Not_Contains "a" gives empty text because
        // all three subjects contain a. Contains ET and Equals Beta both find beta, so matching
        // ignores case. Operator names are given both with underscores and with spaces, and both
        // forms must parse.
        TaskRunner runner = Tasks.Run(Task(user, "alpha", 10) + Task(user, "beta", 50) + Task(user, "gamma", 90) +
            "<AMEXCHANGE ACTIVITY=\"get\" EXCHANGEOBJECTTYPE=\"task\" RESULTDATASET=\"found\" " + Mailbox(user, "Tasks") + ">" +
            "<PROPERTY NAME=\"" + name + "\" OPERATOR=\"" + op + "\" VALUE=\"" + value + "\" /></AMEXCHANGE>");
        // Subjects are sorted and comma-joined, giving empty text when nothing matched.
        Assert.Equal(expected, string.Join(",", runner.Context.Datasets["found"].Cast<TaskDataset>().Select(t => t.Subject).OrderBy(s => s)));
    }

    // Editor fields of several values: a task's To, each of a contact's e-mail addresses.
    [Fact]
    public void FiltersOnEachValueOfAField()
    {
        // Only Call gets a To property, spliced in before its closing tag, so Contains bea@ must
        // look at each address, not just the first. Mia's second address is at home.test, so
        // Contains home finds her through that second value. Not Contains home then returns Bo,
        // who has no address, and excludes Mia.
        TaskRunner runner = Tasks.Run(Task("lea", "Pay rent", 0) + Task("lea", "Call", 0).Replace("</AMEXCHANGE>", "<PROPERTY NAME=\"To\" VALUE=\"al@x.test;bea@x.test\" /></AMEXCHANGE>") +
            "<AMEXCHANGE ACTIVITY=\"get\" EXCHANGEOBJECTTYPE=\"task\" RESULTDATASET=\"tasks\" " + Mailbox("lea", "Tasks") + "><PROPERTY NAME=\"To\" OPERATOR=\"Contains\" VALUE=\"bea@\" /></AMEXCHANGE>" +
            "<AMEXCHANGE ACTIVITY=\"create\" EXCHANGEOBJECTTYPE=\"contact\" " + Mailbox("lea", "Contacts") + "><PROPERTY NAME=\"First\" VALUE=\"Mia\" /><PROPERTY NAME=\"Email\" VALUE=\"mia@x.test;mg@home.test\" /></AMEXCHANGE>" +
            "<AMEXCHANGE ACTIVITY=\"create\" EXCHANGEOBJECTTYPE=\"contact\" " + Mailbox("lea", "Contacts") + "><PROPERTY NAME=\"First\" VALUE=\"Bo\" /></AMEXCHANGE>" +
            "<AMEXCHANGE ACTIVITY=\"get\" EXCHANGEOBJECTTYPE=\"contact\" RESULTDATASET=\"home\" " + Mailbox("lea", "Contacts") + "><PROPERTY NAME=\"Email\" OPERATOR=\"Contains\" VALUE=\"home\" /></AMEXCHANGE>" +
            "<AMEXCHANGE ACTIVITY=\"get\" EXCHANGEOBJECTTYPE=\"contact\" RESULTDATASET=\"other\" " + Mailbox("lea", "Contacts") + "><PROPERTY NAME=\"Email\" OPERATOR=\"Not Contains\" VALUE=\"home\" /></AMEXCHANGE>");
        Assert.Equal("Call", ((TaskDataset)Assert.Single(runner.Context.Datasets["tasks"])).Subject);
        Assert.Equal("Mia", ((ContactDataset)Assert.Single(runner.Context.Datasets["home"])).First);
        Assert.Equal("Bo", ((ContactDataset)Assert.Single(runner.Context.Datasets["other"])).First);
    }

    [Fact]
    public void SendsAndReadsMailOverEws()
    {
        // NewFolder gives a fresh directory that holds the attachment source and later the saved
        // attachments and archived messages.
        string folder = Tasks.NewFolder();
        File.WriteAllText(Path.Combine(folder, "a.txt"), "attached");
        string bob = "PROTOCOLTYPE=\"ews\" " + Mailbox("dan");
        // The first send carries its own credentials, an HTML body escaped for XML and a wildcard
        // attachment. The second send goes through session eve. The reads then filter dan's Inbox:
        // headers by Subject Sec, which matches only Second, and messages by HasAttachment, which
        // matches only First.
        TaskRunner runner = Tasks.Run(
            "<AMEMAIL ACTIVITY=\"send\" PROTOCOLTYPE=\"ews\" SERVER=\"ews.test\" USERNAME=\"eve@ews.test\" PASSWORD=\"p\" FROM=\"eve@ews.test\" TO=\"dan@ews.test\" SUBJECT=\"First\" BODY=\"&lt;p&gt;oné&lt;/p&gt;\" HTML=\"yes\" ATTACH=\"" + folder + "/*.txt\" />" +
            "<AMEMAIL ACTIVITY=\"create_session\" SESSION=\"eve\" PROTOCOLTYPE=\"ews\" " + Mailbox("eve") + " />" +
            "<AMEMAIL ACTIVITY=\"send\" SESSION=\"eve\" FROM=\"eve@ews.test\" TO=\"dan@ews.test\" SUBJECT=\"Second\" BODY=\"two\" />" +
            "<AMEMAIL ACTIVITY=\"end_session\" SESSION=\"eve\" />" +
            "<AMEMAIL ACTIVITY=\"all_headers\" " + bob + " RESULTDATASET=\"headers\" SUBJECT=\"Sec\" />" +
            "<AMEMAIL ACTIVITY=\"all_messages\" " + bob + " RESULTDATASET=\"messages\" ATTACHMENTDEST=\"" + folder + "\" SAVEMODE=\"unique\" HASATTACHMENT=\"yes\" />" +
            "<AMEMAIL ACTIVITY=\"archive_messages\" " + bob + " RESULTDATASET=\"archived\" DEST=\"" + folder + "\" />");
        Assert.Equal("Second", ((MessageDataset)Assert.Single(runner.Context.Datasets["headers"])).Subject);
        MessageDataset first = Assert.IsType<MessageDataset>(Assert.Single(runner.Context.Datasets["messages"]));
        // Body holds the HTML as plain text and BodyHtml holds the original markup, with é kept
        // intact in both.
        Assert.Equal("oné", first.Body.Trim());
        Assert.Equal("<p>oné</p>", first.BodyHtml);
        // SAVEMODE unique saves into folder, which already holds a.txt, so the attachment is
        // written as a_1.txt.
        Assert.Equal("attached", File.ReadAllText(Path.Combine(folder, "a_1.txt")));
        Assert.Equal(2, runner.Context.Datasets["archived"].Count);
        // archive_messages writes each message as an .eml file named after its subject, such as
        // First.eml.
        Assert.True(File.Exists(Path.Combine(folder, "First.eml")));

        string output;
        // one_message without RESULTDATASET must fail with error 1002. MessageID is escaped with
        // SecurityElement.Escape because it sits inside an attribute value.
        Tasks.Run("<AMEMAIL ACTIVITY=\"one_message\" " + bob + " MESSAGEID=\"" + System.Security.SecurityElement.Escape(first.MessageID) + "\" REMOVEMESSAGE=\"yes\" SAVEATTACHMENTS=\"no\" />", out output);
        Assert.Contains("error 1002: The required parameter RESULTDATASET is missing.", output);
        // The message read by id is removed by id, leaving Second. remove_all_messages then
        // empties the Inbox.
        runner = Tasks.Run(
            "<AMEMAIL ACTIVITY=\"one_message\" " + bob + " MESSAGEID=\"" + System.Security.SecurityElement.Escape(first.MessageID) + "\" RESULTDATASET=\"one\" SAVEATTACHMENTS=\"no\" />" +
            "<AMEMAIL ACTIVITY=\"remove_message\" " + bob + " MESSAGEID=\"" + System.Security.SecurityElement.Escape(first.MessageID) + "\" />" +
            "<AMEMAIL ACTIVITY=\"all_headers\" " + bob + " RESULTDATASET=\"left\" />" +
            "<AMEMAIL ACTIVITY=\"remove_all_messages\" " + bob + " />" +
            "<AMEMAIL ACTIVITY=\"all_headers\" " + bob + " RESULTDATASET=\"none\" />");
        Assert.Equal("First", ((MessageDataset)Assert.Single(runner.Context.Datasets["one"])).Subject);
        Assert.Equal("Second", ((MessageDataset)Assert.Single(runner.Context.Datasets["left"])).Subject);
        Assert.Empty(runner.Context.Datasets["none"]);
    }

    /// <summary>
    /// unique keeps the old a.txt and adds a second file holding new. overwrite leaves one file
    /// holding new. donotsave leaves the one old file untouched.
    /// </summary>
    [Theory]
    [InlineData("unique", 2, "new")]
    [InlineData("overwrite", 1, "new")]
    [InlineData("donotsave", 1, "old")]
    public void SavesAttachmentsPerSaveMode(string mode, int files, string content)
    {
        string folder = Tasks.NewFolder();
        File.WriteAllText(Path.Combine(folder, "a.txt"), "new");
        string user = "sm" + mode;
        TaskRunner runner = Tasks.Run(
            "<AMEXCHANGE ACTIVITY=\"create\" " + Mailbox(user, "Calendar") + "><PROPERTY NAME=\"Subject\" VALUE=\"With file\" />" +
            "<PROPERTY NAME=\"StartTime\" VALUE=\"2026-12-21 10:00\" /><PROPERTY NAME=\"EndTime\" VALUE=\"2026-12-21 11:00\" /><PROPERTY NAME=\"Attachments\" VALUE=\"" + folder + "/a.txt\" /></AMEXCHANGE>");
        string saved = Tasks.NewFolder();
        File.WriteAllText(Path.Combine(saved, "a.txt"), "old");
        // The get gives no EXCHANGEOBJECTTYPE, so the Calendar folder returns the appointment.
        // ATTACHMENTDEST then saves its attachment into saved, where an a.txt holding old already
        // waits.
        Tasks.Run("<AMEXCHANGE ACTIVITY=\"get\" RESULTDATASET=\"found\" ATTACHMENTDEST=\"" + saved + "\" SAVEMODE=\"" + mode + "\" " + Mailbox(user, "Calendar") + " />");
        Assert.Equal(files, Directory.GetFiles(saved).Length);
        // Picks the file with the longest path. In unique mode that is the renamed copy, whose
        // name is longer than a.txt; in the other modes it is the only file.
        Assert.Equal(content, File.ReadAllText(Directory.GetFiles(saved).OrderBy(f => f.Length).Last()));
    }

    [Fact]
    public void AnUnknownIdIsNotFound()
    {
        string output;
        // item-none names no item, so delete_single must report error 28037.
        Tasks.Run("<AMEXCHANGE ACTIVITY=\"delete_single\" EXCHANGEOBJECTADDRESS=\"item-none\" " + Mailbox("fay") + " />", out output);
        Assert.Contains("error 28037", output);
    }

    [Fact]
    public void AutodiscoverFailureIsReported()
    {
        string output;
        // An address without a domain part leaves autodiscover nothing to look up, and the step
        // must report 28052.
        Tasks.Run("<AMEXCHANGE ACTIVITY=\"create_session\" SESSION=\"x\" EMAILADDRESS=\"no-domain\" AUTODISCOVERURL=\"yes\" USERNAME=\"u\" PASSWORD=\"p\" />", out output);
        Assert.Contains("error 28052", output);
    }
}

/*
 * Exercises the email plugin's AMEXCHANGE and AMEMAIL steps over WebDAV by building task XML as
 * strings, running it through Tasks.Run and checking the datasets, variables and sessions left in
 * the runner's context, or the files written to temp folders. Mailbox supplies the connection
 * attributes every step shares, and Task wraps Tasks.CreateTask for a user's Tasks folder. Tests
 * with two runs start a new runner for the second, so its context starts over: values such as item
 * ids and message IDs are spliced into the second task's text, and the second run relies on the
 * items the first left in the mailbox.
 */
using System;
using System.IO;
using System.Linq;
using AutoMate.Core;
using AutoMate.Plugins.Email.Datasets;
using Xunit;

/// <summary>Both actions over WebDAV, against the in-memory WebDAV stand-in; each test uses a mailbox of its own.</summary>
public class WebdavTests
{
    /// <summary>
    /// Returns bare attributes for splicing into a start tag after a space; the user name is both
    /// address and login, and the folder defaults to Inbox.
    /// </summary>
    private static string Mailbox(string user, string folder = "Inbox")
    {
        return "PROTOCOLTYPE=\"webdav\" USEHTTP=\"yes\" SERVER=\"dav.test\" EMAILADDRESS=\"" + user + "\" USERNAME=\"" + user + "\" PASSWORD=\"secret\" CURRENTFOLDER=\"" + folder + "\"";
    }

    private static string Task(string user, string subject, int percent)
    {
        return Tasks.CreateTask(Mailbox(user, "Tasks"), subject, percent);
    }

    /// <summary>
    /// Steps in session x share the Calendar mailbox, so create, modify, get and both moves need no
    /// connection attributes of their own; the final get, after end_session, names Calendar/Old
    /// itself.
    /// </summary>
    [Fact]
    public void CreatesModifiesGetsMovesAndDeletesItems()
    {
        TaskRunner runner = Tasks.Run(
            "<AMEXCHANGE ACTIVITY=\"create_session\" SESSION=\"x\" " + Mailbox("ann", "Calendar") + " />" +
            "<AMEXCHANGE ACTIVITY=\"create\" SESSION=\"x\" RESULTVARIABLE=\"id\"><PROPERTY NAME=\"Subject\" VALUE=\"Review\" /><PROPERTY NAME=\"Sensitivity\" VALUE=\"Private\" />" +
            "<PROPERTY NAME=\"StartTime\" VALUE=\"2026-12-21 10:00\" /><PROPERTY NAME=\"EndTime\" VALUE=\"2026-12-21 11:00\" /></AMEXCHANGE>" +
            "<AMEXCHANGE ACTIVITY=\"create\" SESSION=\"x\" RESULTVARIABLE=\"id2\"><PROPERTY NAME=\"Subject\" VALUE=\"Planning\" />" +
            "<PROPERTY NAME=\"StartTime\" VALUE=\"2026-12-22 10:00\" /><PROPERTY NAME=\"EndTime\" VALUE=\"2026-12-22 11:00\" /></AMEXCHANGE>" +
            "<AMEXCHANGE ACTIVITY=\"modify\" SESSION=\"x\" EXCHANGEOBJECTADDRESS=\"%id%\"><PROPERTY NAME=\"Location\" VALUE=\"Room 2\" /></AMEXCHANGE>" +
            "<AMEXCHANGE ACTIVITY=\"get\" SESSION=\"x\" RESULTDATASET=\"found\"><PROPERTY NAME=\"Sensitivity\" OPERATOR=\"Equals\" VALUE=\"Private\" /></AMEXCHANGE>" +
            "<AMEXCHANGE ACTIVITY=\"move_single\" SESSION=\"x\" EXCHANGEOBJECTADDRESS=\"%id%\" FOLDER=\"Calendar/Old\" />" +
            "<AMEXCHANGE ACTIVITY=\"move\" SESSION=\"x\" FOLDER=\"Calendar/Old\" RESULTDATASET=\"moved\"><PROPERTY NAME=\"Subject\" OPERATOR=\"Contains\" VALUE=\"%Plan%\" /></AMEXCHANGE>" +
            "<AMEXCHANGE ACTIVITY=\"end_session\" SESSION=\"x\" />" +
            "<AMEXCHANGE ACTIVITY=\"get\" RESULTDATASET=\"old\" " + Mailbox("ann", "Calendar/Old") + " />");
        // Only Review is Private, so exactly one appointment must match; its Id equalling the id
        // variable shows create's RESULTVARIABLE holds the address that modify then used.
        AppointmentDataset found = Assert.IsType<AppointmentDataset>(Assert.Single(runner.Context.Datasets["found"]));
        Assert.Equal(runner.Context.Variables["id"], found.Id);
        Assert.Equal("Room 2", found.Location);
        Assert.Equal("Planning", ((AppointmentDataset)Assert.Single(runner.Context.Datasets["moved"])).Subject);
        // Review moved by address and Planning by the Contains filter, so both end in
        // Calendar/Old; sorting makes the check independent of read order.
        Assert.Equal(new[] { "Planning", "Review" }, runner.Context.Datasets["old"].Cast<AppointmentDataset>().Select(a => a.Subject).OrderBy(s => s));
        // end_session must have removed session x from the context.
        Assert.Empty(runner.Context.Sessions);

        // Read from this run's dataset before the next run replaces the runner and its context.
        string old = runner.Context.Datasets["old"].Cast<AppointmentDataset>().First(a => a.Subject == "Review").Id;
        // The QUERY condition uses &quot; because it sits inside an XML attribute; delete_single
        // runs first, so left holds only Planning and the later delete empties the folder.
        runner = Tasks.Run(
            "<AMEXCHANGE ACTIVITY=\"delete_single\" EXCHANGEOBJECTADDRESS=\"" + old + "\" " + Mailbox("ann", "Calendar/Old") + " />" +
            "<AMEXCHANGE ACTIVITY=\"get\" RESULTDATASET=\"left\" " + Mailbox("ann", "Calendar/Old") + " />" +
            "<AMEXCHANGE ACTIVITY=\"delete\" QUERY=\"&quot;urn:schemas:httpmail:subject&quot; = 'Planning'\" " + Mailbox("ann", "Calendar/Old") + " />" +
            "<AMEXCHANGE ACTIVITY=\"get\" RESULTDATASET=\"none\" " + Mailbox("ann", "Calendar/Old") + " />");
        Assert.Equal("Planning", ((AppointmentDataset)Assert.Single(runner.Context.Datasets["left"])).Subject);
        Assert.Empty(runner.Context.Datasets["none"]);
    }

    // What create and modify write reads back and filters as given: a contact's modified company beside its kept address, a task's work in minutes.
    [Fact]
    public void ReadsBackAModifiedContactAndGivenWork()
    {
        // Modify sends only Company, so City from create must survive; TotalWork is given and
        // filtered as 90.
        TaskRunner runner = Tasks.Run(
            "<AMEXCHANGE ACTIVITY=\"create\" EXCHANGEOBJECTTYPE=\"contact\" RESULTVARIABLE=\"c\" " + Mailbox("hal", "Contacts") + "><PROPERTY NAME=\"Last\" VALUE=\"Kim\" /><PROPERTY NAME=\"Company\" VALUE=\"Contoso\" /><PROPERTY NAME=\"City\" VALUE=\"Bergen\" /></AMEXCHANGE>" +
            "<AMEXCHANGE ACTIVITY=\"modify\" EXCHANGEOBJECTTYPE=\"contact\" EXCHANGEOBJECTADDRESS=\"%c%\" " + Mailbox("hal", "Contacts") + "><PROPERTY NAME=\"Company\" VALUE=\"Fabrikam\" /></AMEXCHANGE>" +
            "<AMEXCHANGE ACTIVITY=\"get\" EXCHANGEOBJECTTYPE=\"contact\" RESULTDATASET=\"contacts\" " + Mailbox("hal", "Contacts") + " />" +
            "<AMEXCHANGE ACTIVITY=\"create\" EXCHANGEOBJECTTYPE=\"task\" " + Mailbox("hal", "Tasks") + "><PROPERTY NAME=\"Subject\" VALUE=\"Report\" /><PROPERTY NAME=\"TotalWork\" VALUE=\"90\" />" +
            "<PROPERTY NAME=\"StartDate\" VALUE=\"2026-12-21 09:00\" /><PROPERTY NAME=\"DueDate\" VALUE=\"2026-12-23 09:00\" /></AMEXCHANGE>" +
            "<AMEXCHANGE ACTIVITY=\"get\" EXCHANGEOBJECTTYPE=\"task\" RESULTDATASET=\"tasks\" " + Mailbox("hal", "Tasks") + "><PROPERTY NAME=\"TotalWork\" OPERATOR=\"Equals\" VALUE=\"90\" /></AMEXCHANGE>");
        // Exactly one contact is expected in the Contacts folder after create and modify.
        ContactDataset contact = (ContactDataset)Assert.Single(runner.Context.Datasets["contacts"]);
        Assert.Equal("Fabrikam", contact.Company);
        Assert.Equal("Bergen", contact.City);
        // TotalWork reads back as the string "90", the value that was written.
        Assert.Equal("90", ((TaskDataset)Assert.Single(runner.Context.Datasets["tasks"])).TotalWork);
    }

    // Each operator of GetBaseWhere, as the get step's property filter (Contains is a LIKE pattern).
    [Theory]
    [InlineData("Contains", "Subject", "%ET%", "beta")]
    [InlineData("Not_Contains", "Subject", "%a%", "")]
    [InlineData("Equals", "Subject", "beta", "beta")]
    [InlineData("Less_Than", "PercentComplete", "50", "alpha")]
    [InlineData("Greater_Than", "PercentComplete", "50", "gamma")]
    [InlineData("Less Than Or Equal To", "PercentComplete", "50", "alpha,beta")]
    [InlineData("Greater_Than_Or_Equal_To", "PercentComplete", "50", "beta,gamma")]
    public void FiltersByEachOperator(string op, string name, string value, string expected)
    {
        // A fresh user per case keeps other cases' tasks out of this mailbox. Example: Less Than
        // Or Equal To 50 over 10, 50 and 90 keeps alpha and beta; Not_Contains %a% drops all
        // three, since each subject has an a.
        string user = "op" + Guid.NewGuid().ToString("N").Substring(0, 8);
        TaskRunner runner = Tasks.Run(Task(user, "alpha", 10) + Task(user, "beta", 50) + Task(user, "gamma", 90) +
            "<AMEXCHANGE ACTIVITY=\"get\" EXCHANGEOBJECTTYPE=\"task\" RESULTDATASET=\"found\" " + Mailbox(user, "Tasks") + ">" +
            "<PROPERTY NAME=\"" + name + "\" OPERATOR=\"" + op + "\" VALUE=\"" + value + "\" /></AMEXCHANGE>");
        // An empty match joins to the empty string, the expected value in the Not_Contains case.
        Assert.Equal(expected, string.Join(",", runner.Context.Datasets["found"].Cast<TaskDataset>().Select(t => t.Subject).OrderBy(s => s)));
    }

    [Fact]
    public void SendsAndReadsMail()
    {
        // The folder is both the attachment source and, later, where attachments and archives are
        // saved.
        string folder = Tasks.NewFolder();
        File.WriteAllText(Path.Combine(folder, "a.txt"), "attached");
        // bob holds the attributes of dan's Inbox, where both sent messages arrive.
        string bob = Mailbox("dan");
        // The first send connects by MAILBOXURL and attaches a.txt; the second goes through a
        // session. The Sec% filter keeps only Second, HASATTACHMENT keeps only First, and
        // archive_messages writes every message in the Inbox to the folder.
        TaskRunner runner = Tasks.Run(
            "<AMEMAIL ACTIVITY=\"send\" PROTOCOLTYPE=\"webdav\" MAILBOXURL=\"http://dav.test/exchange/eve\" USERNAME=\"eve\" PASSWORD=\"p\" FROM=\"eve@dav.test\" TO=\"dan@dav.test\" SUBJECT=\"First\" BODY=\"one\" ATTACH=\"" + folder + "/*.txt\" />" +
            "<AMEMAIL ACTIVITY=\"create_session\" SESSION=\"eve\" " + Mailbox("eve") + " USEFORM=\"yes\" />" +
            "<AMEMAIL ACTIVITY=\"send\" SESSION=\"eve\" FROM=\"eve@dav.test\" TO=\"dan@dav.test\" REPLYTO=\"help@dav.test\" SUBJECT=\"Second\" BODY=\"two\" />" +
            "<AMEMAIL ACTIVITY=\"end_session\" SESSION=\"eve\" />" +
            "<AMEMAIL ACTIVITY=\"all_headers\" " + bob + " RESULTDATASET=\"headers\" SUBJECT=\"Sec%\" />" +
            "<AMEMAIL ACTIVITY=\"all_messages\" " + bob + " RESULTDATASET=\"messages\" ATTACHMENTDEST=\"" + folder + "\" SAVEMODE=\"unique\" HASATTACHMENT=\"yes\" />" +
            "<AMEMAIL ACTIVITY=\"archive_messages\" " + bob + " RESULTDATASET=\"archived\" DEST=\"" + folder + "\" />");
        // Exactly one header should match Sec%, and its ReplyAddress carries the REPLYTO given at
        // send.
        MessageDataset second = (MessageDataset)Assert.Single(runner.Context.Datasets["headers"]);
        Assert.Equal("Second", second.Subject);
        Assert.Equal("help@dav.test", second.ReplyAddress);
        MessageDataset first = Assert.IsType<MessageDataset>(Assert.Single(runner.Context.Datasets["messages"]));
        // Trim allows for line endings the body gains in transport.
        Assert.Equal("one", first.Body.Trim());
        // a.txt already exists in the folder, so unique save mode writes the copy as a_1.txt.
        Assert.Equal("attached", File.ReadAllText(Path.Combine(folder, "a_1.txt")));
        // Both messages are archived; each file is named from its subject, such as First.eml.
        Assert.Equal(2, runner.Context.Datasets["archived"].Count);
        Assert.Contains("Subject: First", File.ReadAllText(Path.Combine(folder, "First.eml")));

        // Escape keeps characters such as angle brackets in the message ID from breaking the
        // attribute.
        runner = Tasks.Run(
            "<AMEMAIL ACTIVITY=\"one_message\" " + bob + " MESSAGEID=\"" + System.Security.SecurityElement.Escape(first.MessageID) + "\" RESULTDATASET=\"one\" SAVEATTACHMENTS=\"no\" />" +
            "<AMEMAIL ACTIVITY=\"remove_message\" " + bob + " MESSAGEID=\"" + System.Security.SecurityElement.Escape(first.MessageID) + "\" />" +
            "<AMEMAIL ACTIVITY=\"all_headers\" " + bob + " RESULTDATASET=\"left\" />" +
            "<AMEMAIL ACTIVITY=\"remove_all_messages\" " + bob + " />" +
            "<AMEMAIL ACTIVITY=\"all_headers\" " + bob + " RESULTDATASET=\"none\" />");
        // one_message fetches First by ID; removing it leaves Second, and remove_all_messages
        // empties the Inbox.
        Assert.Equal("First", ((MessageDataset)Assert.Single(runner.Context.Datasets["one"])).Subject);
        Assert.Equal("Second", ((MessageDataset)Assert.Single(runner.Context.Datasets["left"])).Subject);
        Assert.Empty(runner.Context.Datasets["none"]);
    }

    /// <summary>
    /// The Attachments property takes a file pattern; get then saves each item's attachments into a
    /// second folder.
    /// </summary>
    [Fact]
    public void SavesItemAttachments()
    {
        string folder = Tasks.NewFolder();
        File.WriteAllText(Path.Combine(folder, "notes.txt"), "agenda");
        string saved = Tasks.NewFolder();
        TaskRunner runner = Tasks.Run(
            "<AMEXCHANGE ACTIVITY=\"create\" " + Mailbox("gus", "Calendar") + "><PROPERTY NAME=\"Subject\" VALUE=\"With file\" />" +
            "<PROPERTY NAME=\"StartTime\" VALUE=\"2026-12-21 10:00\" /><PROPERTY NAME=\"EndTime\" VALUE=\"2026-12-21 11:00\" /><PROPERTY NAME=\"Attachments\" VALUE=\"" + folder + "/*.txt\" /></AMEXCHANGE>" +
            "<AMEXCHANGE ACTIVITY=\"get\" RESULTDATASET=\"found\" ATTACHMENTDEST=\"" + saved + "\" SAVEMODE=\"overwrite\" " + Mailbox("gus", "Calendar") + " />");
        // HasAttachments is a string, so it is compared with "True".
        Assert.True(((AppointmentDataset)Assert.Single(runner.Context.Datasets["found"])).HasAttachments == "True");
        // Overwrite mode keeps the file's own name.
        Assert.Equal("agenda", File.ReadAllText(Path.Combine(saved, "notes.txt")));
    }

    /// <summary>
    /// Uses the Run overload that skips the error check, so a failing step can be asserted on.
    /// </summary>
    [Fact]
    public void AnUnknownItemUrlIsNotFound()
    {
        string output;
        Tasks.Run("<AMEXCHANGE ACTIVITY=\"delete_single\" EXCHANGEOBJECTADDRESS=\"http://dav.test/exchange/hal/Inbox/none.EML\" " + Mailbox("hal") + " />", out output);
        // Deleting an address with no item must report error 28037 in the runner's output.
        Assert.Contains("error 28037", output);
    }
}

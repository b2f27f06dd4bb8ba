/*
 * Drives the AMEMAIL step against local SMTP, POP3 and IMAP servers. Their ports come from the
 * SMTP_PORT, POP3_PORT, IMAP_PORT and IMAPS_PORT environment variables, with fixed fallbacks.
 * Helpers build attribute text: Smtp for sending, Imap and Pop3 for a user's mailbox at
 * test.local, and Send for a whole send step from alice. Deliver empties a mailbox and sends one
 * message at a time, waiting for each, so message numbers follow send order; tests that read right
 * after sending depend on this. Assertions compare sorted subject lists from the result datasets,
 * or look for error codes in the run's output.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using AutoMate.Core;
using AutoMate.Plugins.Email.Datasets;
using Xunit;

/// <summary>
/// The e-mail action over SMTP, POP3 and IMAP against the real local servers (stubs/mail/servers.sh,
/// started by test.sh); ports come from the settings that script writes. Each test empties the
/// mailbox it reads first.
/// </summary>
public class MailTests
{
    /// <summary>
    /// An unset variable gives the fallback, so with SMTP_PORT unset the port is 2525.
    /// </summary>
    private static string Port(string name, string fallback) { return Environment.GetEnvironmentVariable(name) ?? fallback; }
    /// <summary>
    /// Built once, when the class is first used, so SMTP_PORT is read only at that moment.
    /// </summary>
    private static readonly string Smtp = "SERVER=\"127.0.0.1\" PORT=\"" + Port("SMTP_PORT", "2525") + "\"";

    /// <summary>
    /// extra is appended last, after a space, for attributes such as REMOVEMESSAGE or SECURITY.
    /// </summary>
    private static string Imap(string user, string extra = "")
    {
        return "PROTOCOLTYPE=\"imap\" SERVER=\"127.0.0.1\" PORT=\"" + Port("IMAP_PORT", "1143") + "\" USERNAME=\"" + user + "@test.local\" PASSWORD=\"secret\" " + extra;
    }

    private static string Pop3(string user, string extra = "")
    {
        return "PROTOCOLTYPE=\"pop3\" SERVER=\"127.0.0.1\" PORT=\"" + Port("POP3_PORT", "1110") + "\" USERNAME=\"" + user + "@test.local\" PASSWORD=\"secret\" " + extra;
    }

    /// <summary>
    /// Every message comes from alice with the body "Body of" followed by the subject, which
    /// FiltersMessages later searches with BODY "of lunch".
    /// </summary>
    private static string Send(string to, string subject, string extra = "")
    {
        return "<AMEMAIL ACTIVITY=\"send\" " + Smtp + " FROM=\"alice@test.local\" TO=\"" + to + "@test.local\" SUBJECT=\"" + subject + "\" BODY=\"Body of " + subject + "\" " + extra + " />";
    }

    /// <summary>
    /// Empties the mailbox, then runs each send and waits until it has arrived, so sequence numbers
    /// follow the sends. It reads over POP3, which leaves the IMAP read flags alone.
    /// </summary>
    private static void Deliver(string user, params string[] sends)
    {
        // Clears earlier messages for this user so the count starts at zero.
        Tasks.Run("<AMEMAIL ACTIVITY=\"remove_all_messages\" " + Pop3(user) + " />");
        // count is both the 1-based index of the send and the number of messages expected once it
        // has arrived.
        for (int count = 1; count <= sends.Length; count++)
        {
            Tasks.Run(sends[count - 1]);
            // Polls the header count every 100 ms until it reaches count. The assert fails on the
            // hundredth retry, after about ten seconds of waiting.
            for (int i = 0; Tasks.Run("<AMEMAIL ACTIVITY=\"all_headers\" " + Pop3(user) + " RESULTDATASET=\"h\" />").Context.Datasets["h"].Count < count; i++)
            {
                Assert.True(i < 100, "the message did not arrive");
                Thread.Sleep(100);
            }
        }
    }

    /// <summary>
    /// Sorted and comma-joined so results compare whatever order the server returns them in, giving
    /// empty text for an empty dataset.
    /// </summary>
    private static string Subjects(TaskRunner runner, string dataset)
    {
        return string.Join(",", runner.Context.Datasets[dataset].Cast<MessageDataset>().Select(m => m.Subject).OrderBy(s => s));
    }

    [Fact]
    public void SendsWithEveryOptionAndReadsBackOverImapAndPop3()
    {
        string folder = Tasks.NewFolder();
        File.WriteAllText(Path.Combine(folder, "a.txt"), "first");
        File.WriteAllText(Path.Combine(folder, "b.txt"), "second");
        File.WriteAllText(Path.Combine(folder, "body.html"), "<p>Hello <b>Bob</b></p>");
        // The Replace strips the BODY attribute that Send adds, so the body comes only from
        // BODYFILE's HTML. Both .txt files are attached by wildcard.
        Deliver("bob", Send("bob", "Full", "CC=\"alice@test.local\" BCC=\"alice@test.local\" REPLYTO=\"alice@test.local\" PRIORITY=\"high\" SENSITIVITY=\"private\" " +
            "REQUESTDELIVERYREPORT=\"yes\" READRECEIPT=\"yes\" XMAILER=\"Tester\" CUSTOMHEADERS=\"X-Test;42\" BODYFILE=\"" + folder + "/body.html\" HTML=\"yes\" " +
            "ATTACH=\"" + folder + "/*.txt\"").Replace("BODY=\"Body of Full\" ", ""));
        string saved = Tasks.NewFolder();
        // IMAP reads the whole message and saves the attachments under their own names into the
        // empty saved folder. POP3 then reads headers, showing that both protocols see the same
        // single message.
        TaskRunner runner = Tasks.Run(
            "<AMEMAIL ACTIVITY=\"all_messages\" " + Imap("bob") + " RESULTDATASET=\"imap\" ATTACHMENTDEST=\"" + saved + "\" SAVEMODE=\"unique\" />" +
            "<AMEMAIL ACTIVITY=\"all_headers\" " + Pop3("bob") + " RESULTDATASET=\"pop3\" />");
        MessageDataset message = Assert.IsType<MessageDataset>(Assert.Single(runner.Context.Datasets["imap"]));
        Assert.Equal("Full", message.Subject);
        Assert.Contains("<b>Bob</b>", message.BodyHtml);
        Assert.Contains("alice@test.local", message.CcAddress);
        Assert.Contains("alice@test.local", message.ReplyAddress);
        // Each option given to the send must show up as a header in the message's header text.
        foreach (string header in new[] { "X-Test:", "X-Mailer:", "Sensitivity:", "Disposition-Notification-To:", "X-Priority:" })
            Assert.Contains(header, message.Headers);
        Assert.Equal("first", File.ReadAllText(Path.Combine(saved, "a.txt")));
        Assert.Equal("second", File.ReadAllText(Path.Combine(saved, "b.txt")));
        Assert.Equal("Full", ((MessageDataset)Assert.Single(runner.Context.Datasets["pop3"])).Subject);
    }

    [Fact]
    public void SendsAndReadsThroughSessions()
    {
        // The SMTP session carries the credentials once, and the send names only the session.
        TaskRunner runner = Tasks.Run(
            "<AMEMAIL ACTIVITY=\"remove_all_messages\" " + Pop3("carol") + " />" +
            "<AMEMAIL ACTIVITY=\"create_session\" SESSION=\"out\" PROTOCOLTYPE=\"smtp\" " + Smtp + " USERNAME=\"alice@test.local\" PASSWORD=\"secret\" />" +
            "<AMEMAIL ACTIVITY=\"send\" SESSION=\"out\" FROM=\"alice@test.local\" TO=\"carol@test.local\" SUBJECT=\"In session\" BODY=\"x\" />" +
            "<AMEMAIL ACTIVITY=\"end_session\" SESSION=\"out\" />");
        Assert.Empty(runner.Context.Sessions);
        // Delivery is not immediate, so an IMAP session is opened and closed on each try, up to
        // 100 tries 100 ms apart, until the header list is non-empty.
        for (int i = 0; i < 100; i++)
        {
            runner = Tasks.Run(
                "<AMEMAIL ACTIVITY=\"create_session\" SESSION=\"in\" " + Imap("carol") + " />" +
                "<AMEMAIL ACTIVITY=\"all_headers\" SESSION=\"in\" RESULTDATASET=\"h\" />" +
                "<AMEMAIL ACTIVITY=\"end_session\" SESSION=\"in\" />");
            if (runner.Context.Datasets["h"].Count > 0) break;
            Thread.Sleep(100);
        }
        Assert.Equal("In session", Subjects(runner, "h"));
    }

    [Fact]
    public void SendsThroughTheHostsDefaultMailServer()
    {
        TaskRunner runner = Tasks.NewRunner();
        // With an empty default mail server and no SERVER on the step, the send must fail with
        // 28050.
        runner.Context.DefaultMailServer = string.Empty;
        string output;
        Tasks.Run("<AMEMAIL ACTIVITY=\"send\" FROM=\"alice@test.local\" TO=\"carol@test.local\" SUBJECT=\"s\" BODY=\"b\" />", out output, runner);
        Assert.Contains("error 28050", output);

        // The host default, given as host:port, now takes the place of a step SERVER. Deliver with
        // no sends only empties carol's mailbox.
        runner.Context.DefaultMailServer = "127.0.0.1:" + Port("SMTP_PORT", "2525");
        Deliver("carol");
        Tasks.Run("<AMEMAIL ACTIVITY=\"send\" FROM=\"alice@test.local\" TO=\"carol@test.local\" SUBJECT=\"Default server\" BODY=\"b\" />", out output, runner);
        Assert.DoesNotContain("error", output);
    }

    [Theory]
    [InlineData("imap")]
    [InlineData("pop3")]
    public void GetsArchivesAndRemovesMessages(string protocol)
    {
        // box builds the same mailbox for either protocol, so one test body covers both cases.
        Func<string, string> box = extra => protocol == "imap" ? Imap("bob", extra) : Pop3("bob", extra);
        Deliver("bob", Send("bob", "One"), Send("bob", "Two"), Send("bob", "Three"));
        string archive = Tasks.NewFolder();
        // An existing One.eml makes SAVEMODE unique write the archived One as One_1.eml and leave
        // "old" in place.
        File.WriteAllText(Path.Combine(archive, "One.eml"), "old");
        // MESSAGE 2 reads by sequence number, which Deliver made follow send order, so it is Two.
        TaskRunner runner = Tasks.Run(
            "<AMEMAIL ACTIVITY=\"archive_messages\" " + box("") + " DEST=\"" + archive + "\" SAVEMODE=\"unique\" RESULTDATASET=\"archived\" />" +
            "<AMEMAIL ACTIVITY=\"one_message\" " + box("") + " MESSAGE=\"2\" RESULTDATASET=\"second\" SAVEATTACHMENTS=\"no\" />");
        Assert.Equal("One,Three,Two", Subjects(runner, "archived"));
        Assert.Equal("old", File.ReadAllText(Path.Combine(archive, "One.eml")));
        Assert.Contains("Subject: One", File.ReadAllText(Path.Combine(archive, "One_1.eml")));
        MessageDataset second = (MessageDataset)Assert.Single(runner.Context.Datasets["second"]);
        Assert.Equal("Two", second.Subject);

        // Escaped so the id fits inside an attribute value.
        string id = System.Security.SecurityElement.Escape(second.MessageID);
        // Removing Two by id and then message 1 (One) leaves Three. all_messages with
        // REMOVEMESSAGE then takes Three and leaves none.
        runner = Tasks.Run(
            "<AMEMAIL ACTIVITY=\"one_message\" " + box("") + " MESSAGEID=\"" + id + "\" RESULTDATASET=\"byId\" SAVEATTACHMENTS=\"no\" />" +
            "<AMEMAIL ACTIVITY=\"remove_message\" " + box("") + " MESSAGEID=\"" + id + "\" />" +
            "<AMEMAIL ACTIVITY=\"remove_message\" " + box("") + " MESSAGE=\"1\" />" +
            "<AMEMAIL ACTIVITY=\"all_headers\" " + box("") + " RESULTDATASET=\"left\" />" +
            "<AMEMAIL ACTIVITY=\"all_messages\" " + box("REMOVEMESSAGE=\"yes\"") + " RESULTDATASET=\"taken\" SAVEATTACHMENTS=\"no\" />" +
            "<AMEMAIL ACTIVITY=\"all_headers\" " + box("") + " RESULTDATASET=\"none\" />");
        Assert.Equal("Two", Subjects(runner, "byId"));
        Assert.Equal("Three", Subjects(runner, "left"));
        Assert.Equal("Three", Subjects(runner, "taken"));
        Assert.Empty(runner.Context.Datasets["none"]);
    }

    [Fact]
    public void FiltersMessages()
    {
        string folder = Tasks.NewFolder();
        File.WriteAllText(Path.Combine(folder, "a.txt"), "x");
        // Of the three messages, only Report June has an attachment and only Lunch has a CC.
        Deliver("bob", Send("bob", "Report May"), Send("bob", "Report June", "ATTACH=\"" + folder + "/a.txt\""), Send("bob", "Lunch", "CC=\"alice@test.local\""));
        // Reading message 1 over IMAP marks Report May read, so unread gives Report June and
        // Lunch. Subject report matches both reports regardless of case. The early cutoff counts
        // all three as newer and none as older. IMAP all_messages with REMOVEMESSAGE then takes
        // the attached Report June, and POP3 removes the remaining report, leaving Lunch.
        TaskRunner runner = Tasks.Run(
            "<AMEMAIL ACTIVITY=\"one_message\" " + Imap("bob") + " MESSAGE=\"1\" RESULTDATASET=\"read\" SAVEATTACHMENTS=\"no\" />" +
            "<AMEMAIL ACTIVITY=\"all_headers\" " + Imap("bob") + " RESULTDATASET=\"unread\" HASBEENREAD=\"no\" />" +
            "<AMEMAIL ACTIVITY=\"all_headers\" " + Imap("bob") + " RESULTDATASET=\"subject\" SUBJECT=\"report\" />" +
            "<AMEMAIL ACTIVITY=\"all_headers\" " + Pop3("bob") + " RESULTDATASET=\"attached\" HASATTACHMENT=\"yes\" />" +
            "<AMEMAIL ACTIVITY=\"all_headers\" " + Imap("bob") + " RESULTDATASET=\"cc\" CC=\"alice\" />" +
            "<AMEMAIL ACTIVITY=\"all_messages\" " + Pop3("bob") + " RESULTDATASET=\"body\" BODY=\"of lunch\" SAVEATTACHMENTS=\"no\" />" +
            "<AMEMAIL ACTIVITY=\"all_headers\" " + Imap("bob") + " RESULTDATASET=\"newer\" IFNEWERTHAN=\"%DateSerial(2000,01,01)+TimeSerial(00,00,00)%\" />" +
            "<AMEMAIL ACTIVITY=\"all_headers\" " + Pop3("bob") + " RESULTDATASET=\"older\" IFOLDERTHAN=\"%DateSerial(2000,01,01)+TimeSerial(00,00,00)%\" />" +
            "<AMEMAIL ACTIVITY=\"all_messages\" " + Imap("bob", "REMOVEMESSAGE=\"yes\"") + " RESULTDATASET=\"taken\" HASATTACHMENT=\"yes\" SAVEATTACHMENTS=\"no\" />" +
            "<AMEMAIL ACTIVITY=\"remove_all_messages\" " + Pop3("bob") + " SUBJECT=\"report\" />" +
            "<AMEMAIL ACTIVITY=\"all_headers\" " + Imap("bob") + " RESULTDATASET=\"left\" />");
        Assert.Equal("Report June,Report May", Subjects(runner, "subject"));
        Assert.Equal("Report June", Subjects(runner, "attached"));
        Assert.Equal("Lunch", Subjects(runner, "cc"));
        Assert.Equal("Lunch", Subjects(runner, "body"));
        // Both sides are sorted: the expected list by OrderBy and the actual list inside Subjects.
        Assert.Equal("Report June,Lunch".Split(',').OrderBy(x => x), Subjects(runner, "unread").Split(','));
        Assert.Equal(3, runner.Context.Datasets["newer"].Count);
        Assert.Empty(runner.Context.Datasets["older"]);
        Assert.Equal("Report June", Subjects(runner, "taken"));
        Assert.Equal("Lunch", Subjects(runner, "left"));
    }

    [Fact]
    public void RefusesAnUntrustedCertificateUnlessTold()
    {
        string output;
        // Swaps the IMAP port for the IMAPS port and asks for implicit TLS. The tag is left open
        // so each run can add attributes before closing it.
        string step = "<AMEMAIL ACTIVITY=\"all_headers\" " + Imap("bob", "SECURITY=\"implicit\"").Replace(Port("IMAP_PORT", "1143"), Port("IMAPS_PORT", "1993")) + " RESULTDATASET=\"h\" ";
        // Without IGNOREINVALIDCERTIFICATE, the server's certificate is refused with 28047.
        Tasks.Run(step + "/>", out output);
        Assert.Contains("error 28047", output);
        Tasks.Run(step + "IGNOREINVALIDCERTIFICATE=\"yes\" />", out output);
        Assert.DoesNotContain("error", output);
        // Explicit TLS on SMTP with the same flag must also send without an error.
        Tasks.Run(Send("bob", "Over TLS", "SECURITY=\"explicit\" IGNOREINVALIDCERTIFICATE=\"yes\""), out output);
        Assert.DoesNotContain("error", output);
    }

    [Fact]
    public void RefusesAWrongPassword()
    {
        string output;
        // A wrong password must give 28041 over IMAP, POP3 and authenticated SMTP alike.
        Tasks.Run("<AMEMAIL ACTIVITY=\"all_headers\" " + Imap("bob").Replace("secret", "wrong") + " RESULTDATASET=\"h\" />", out output);
        Assert.Contains("error 28041", output);
        Tasks.Run("<AMEMAIL ACTIVITY=\"all_headers\" " + Pop3("bob").Replace("secret", "wrong") + " RESULTDATASET=\"h\" />", out output);
        Assert.Contains("error 28041", output);
        Tasks.Run(Send("bob", "s", "USERNAME=\"alice@test.local\" PASSWORD=\"wrong\""), out output);
        Assert.Contains("error 28041", output);
    }
}

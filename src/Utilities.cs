/*
 * Turns mail objects into flat MessageDataset records, saves messages and their attachments to
 * disk, checks messages against filters, and lists names for settings. Each
 * GetMessageDatasetConstruct overload copies the sender, recipients, subject, headers, message id
 * and date into text fields, and skips any value the source leaves empty. Some overloads also pass
 * through GetAttachments and SaveEmail. Both of these write files through GetUniqueFileName or a
 * delete-then-save step, depending on SaveMode. The class keeps no state between calls, so the
 * static methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

using Rebex.IO;
using Rebex.Mail;
using Rebex.Mime;
using Rebex.Net;

using Microsoft.Exchange.WebServices.Data;

using AutoMate.Plugins.Email.Actions;
using AutoMate.Plugins.Email.Constructs;
using AutoMate.Plugins.Email.Datasets;
using AutoMate.Plugins.Email.Filters;
using AutoMate.Resources.Plugins.Email;
using System.Linq;

namespace AutoMate.Plugins.Email
{
    public class Utilities
    {
        /// <summary>
        /// Reads a whole text file and returns its text with control characters removed by
        /// RemoveCharacters, so callers get text with tabs and newlines but no other characters
        /// below a space.
        /// </summary>
        public static string GetFileContents(string fileName)
        {
            string fileContent = string.Empty;
            // The file is opened read-only and decoded with the system's default ANSI code page,
            // so a UTF-8 file without a BOM may read non-ASCII characters wrongly.
            using (FileStream fStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            using (StreamReader sReader = new StreamReader(fStream, Encoding.Default))
                fileContent = sReader.ReadToEnd();
            // The stream is closed before filtering, so the file handle is released even if
            // filtering takes long on a large file.
            fileContent = RemoveCharacters(fileContent);
            return fileContent;
        }

        /// <summary>
        /// Builds a new string one character at a time. For example, "a\r\nb\x01" becomes "a" +
        /// Environment.NewLine + "b", because the carriage return and the 0x01 byte are dropped and
        /// the line feed is expanded.
        /// </summary>
        private static string RemoveCharacters(string fileContent)
        {
            StringBuilder file = new StringBuilder();
            for (int i = 0; i < fileContent.Length; i++)
            {
                char ch = fileContent[i];
                // Every character from a space upward, including all non-ASCII characters, is kept
                // unchanged.
                if (ch >= ' ')
                {
                    file.Append(ch);
                }
                else
                {
                    switch (ch)
                    {
                        case '\t':
                            file.Append(ch);
                            break;
                        // A bare line feed is written as the platform newline, so Unix and Windows
                        // line endings come out the same.
                        case '\n':
                            file.Append(Environment.NewLine);
                            break;
                        // Carriage returns, NUL and every other control character are dropped.
                        // This is why a "\r\n" pair does not become a doubled newline.
                        default:
                            break;
                    }
                }
            }
            fileContent = file.ToString();
            return fileContent;
        }

        #region POP3 Message Construct

        /// <summary>
        /// Builds a dataset from a POP3 message summary. Only the address, subject, header, id and
        /// date fields are set, and body and attachment fields stay at their defaults.
        /// </summary>
        public static MessageDataset GetMessageDatasetConstruct(Pop3MessageInfo message)
        {
            MessageDataset messageSingle = new MessageDataset();

            if (message.From != null)
                messageSingle.FromAddress = message.From.ToString();

            if (message.To != null)
                messageSingle.ToAddress = message.To.ToString();

            if (message.CC != null)
                messageSingle.CcAddress = message.CC.ToString();

            if (message.ReplyTo != null)
                messageSingle.ReplyAddress = message.ReplyTo.ToString();

            // An empty subject is left unset rather than copied as an empty string.
            if (!string.IsNullOrEmpty(message.Subject))
            {
                messageSingle.Subject = message.Subject;
            }

            // Headers become one "Name:Raw" line each. With no headers the Headers field is left
            // unset.
            if (message.Headers != null && message.Headers.Count > 0)
            {
                StringBuilder headers = new StringBuilder();

                foreach (MimeHeader header in message.Headers)
                {
                    // There is no space after the colon, so a header named Subject with raw value
                    // " Hi" gives "Subject: Hi" only if Raw already begins with the space.
                    headers.Append(string.Format("{0}:{1}", header.Name, header.Raw)).AppendLine();
                }

                // TrimEnd removes the newline after the last header, and also any trailing
                // whitespace in the last header's value.
                messageSingle.Headers = headers.ToString().TrimEnd();
            }

            if (message.MessageId != null)
                messageSingle.MessageID = message.MessageId.ToString();

            // The date is converted to the machine's local time and formatted with the current
            // culture, so the same message can give different text on differently configured
            // hosts.
            if (message.Date != null)
                messageSingle.DateReceived = message.Date.LocalTime.ToString();

            return messageSingle;
        }

        #endregion

        #region IMAP Message Construct

        /// <summary>
        /// The IMAP variant fills exactly the same fields in the same way as the POP3 overload
        /// above.
        /// </summary>
        public static MessageDataset GetMessageDatasetConstruct(ImapMessageInfo message)
        {
            MessageDataset messageSingle = new MessageDataset();

            if (message.From != null)
                messageSingle.FromAddress = message.From.ToString();

            if (message.To != null)
                messageSingle.ToAddress = message.To.ToString();

            if (message.CC != null)
                messageSingle.CcAddress = message.CC.ToString();

            if (message.ReplyTo != null)
                messageSingle.ReplyAddress = message.ReplyTo.ToString();

            if (!string.IsNullOrEmpty(message.Subject))
            {
                messageSingle.Subject = message.Subject;
            }

            if (message.Headers != null && message.Headers.Count > 0)
            {
                StringBuilder headers = new StringBuilder();

                foreach (MimeHeader header in message.Headers)
                {
                    headers.Append(string.Format("{0}:{1}", header.Name, header.Raw)).AppendLine();
                }

                messageSingle.Headers = headers.ToString().TrimEnd();
            }

            if (message.MessageId != null)
                messageSingle.MessageID = message.MessageId.ToString();

            if (message.Date != null)
                messageSingle.DateReceived = message.Date.LocalTime.ToString();

            return messageSingle;
        }

        #endregion

        #region Get Message Dataset Construct

        /// <summary>
        /// Header-only dataset for a fully loaded MailMessage. It reads no body text and touches no
        /// attachments or files.
        /// </summary>
        public static MessageDataset GetMessageDatasetConstruct(MailMessage message)
        {
            MessageDataset messageSingle = new MessageDataset();

            if (message.From != null)
                messageSingle.FromAddress = message.From.ToString();

            if (message.To != null)
                messageSingle.ToAddress = message.To.ToString();

            if (message.CC != null)
                messageSingle.CcAddress = message.CC.ToString();

            if (message.ReplyTo != null)
                messageSingle.ReplyAddress = message.ReplyTo.ToString();

            if (!string.IsNullOrEmpty(message.Subject))
            {
                messageSingle.Subject = message.Subject;
            }

            if (message.Headers != null && message.Headers.Count > 0)
            {
                StringBuilder headers = new StringBuilder();

                foreach (MimeHeader header in message.Headers)
                {
                    headers.Append(string.Format("{0}:{1}", header.Name, header.Raw)).AppendLine();
                }

                messageSingle.Headers = headers.ToString().TrimEnd();
            }

            if (message.MessageId != null)
                messageSingle.MessageID = message.MessageId.ToString();

            if (message.Date != null)
                messageSingle.DateReceived = message.Date.LocalTime.ToString();

            return messageSingle;
        }

        /// <summary>
        /// Full dataset for a MailMessage: the header fields plus plain and HTML bodies, and
        /// attachment names. It may also write attachments to disk, depending on attachFilter.
        /// </summary>
        public static MessageDataset GetMessageDatasetConstruct(MailMessage message, AttachmentOptionsConstruct attachFilter)
        {
            MessageDataset messageSingle = new MessageDataset();

            if (message.From != null)
                messageSingle.FromAddress = message.From.ToString();

            if (message.To != null)
                messageSingle.ToAddress = message.To.ToString();

            if (message.CC != null)
                messageSingle.CcAddress = message.CC.ToString();

            if (message.ReplyTo != null)
                messageSingle.ReplyAddress = message.ReplyTo.ToString();

            if (!string.IsNullOrEmpty(message.Subject))
            {
                messageSingle.Subject = message.Subject;
            }

            // The plain-text body is copied only when non-empty.
            if (!string.IsNullOrEmpty(message.BodyText))
            {
                messageSingle.Body = message.BodyText;
            }

            // The HTML body is stored separately, so a message with only an HTML part leaves Body
            // unset.
            if (!string.IsNullOrEmpty(message.BodyHtml))
            {
                messageSingle.BodyHtml = message.BodyHtml;
            }

            if (message.Headers != null && message.Headers.Count > 0)
            {
                StringBuilder headers = new StringBuilder();

                foreach (MimeHeader header in message.Headers)
                {
                    headers.Append(string.Format("{0}:{1}", header.Name, header.Raw)).AppendLine();
                }

                messageSingle.Headers = headers.ToString().TrimEnd();
            }

            if (message.MessageId != null)
                messageSingle.MessageID = message.MessageId.ToString();

            if (message.Date != null)
                messageSingle.DateReceived = message.Date.LocalTime.ToString();

            // Runs last, after the text fields are set. If saving an attachment throws, the
            // dataset is never returned.
            messageSingle.Attachments = GetAttachments(message, attachFilter);

            return messageSingle;
        }

        /// <summary>
        /// Builds a dataset and also writes the whole message as an .eml file under destination,
        /// and stores the resulting path in File. HTML body is not copied here, and attachments are
        /// only listed by name, not saved.
        /// </summary>
        public static MessageDataset GetArchiveMessageDatasetConstruct(MailMessage message, string destination, SaveMode mode) 
        {
            MessageDataset messageSingle = new MessageDataset();

            if (message.From != null)
                messageSingle.FromAddress = message.From.ToString();

            if (message.To != null)
                messageSingle.ToAddress = message.To.ToString();

            if (message.CC != null)
                messageSingle.CcAddress = message.CC.ToString();

            if (message.ReplyTo != null)
                messageSingle.ReplyAddress = message.ReplyTo.ToString();

            if (!string.IsNullOrEmpty(message.Subject))
            {
                messageSingle.Subject = message.Subject;
            }

            if (!string.IsNullOrEmpty(message.BodyText))
            {
                messageSingle.Body = message.BodyText;
            }

            if (message.Headers != null && message.Headers.Count > 0)
            {
                StringBuilder headers = new StringBuilder();

                foreach (MimeHeader header in message.Headers)
                {
                    headers.Append(string.Format("{0}:{1}", header.Name, header.Raw)).AppendLine();
                }

                messageSingle.Headers = headers.ToString().TrimEnd();
            }

            if (message.MessageId != null)
                messageSingle.MessageID = message.MessageId.ToString();

            if (message.Date != null)
                messageSingle.DateReceived = message.Date.LocalTime.ToString();

            // Uses the listing overload, which writes no attachment files.
            messageSingle.Attachments = GetAttachments(message);

            // The message is saved after all fields are read. The path comes back even when
            // Skip-style modes left an existing file untouched.
            messageSingle.File = SaveEmail(message, destination, mode);

            return messageSingle;
        }

        #endregion

        #region Save mail message into EML format

        /// <summary>
        /// Derives an .eml file name from the subject and writes the message there according to
        /// mode, then returns the full path chosen.
        /// </summary>
        private static string SaveEmail(MailMessage message, string destination, SaveMode mode)
        {
            string subject = message.Subject;

            // Whitespace-only subjects are treated as empty here, unlike the dataset builders,
            // which only check for null or empty.
            if (string.IsNullOrWhiteSpace(subject))
            {	// If mail subject line is empty, then it will save the mail in the name 'NoSubject'
                subject = R.NoSubject;
            }

            // Each invalid file-name character becomes a space. For example, the subject "Re:
            // Q1/Q2" becomes "Re  Q1 Q2", giving "Re  Q1 Q2.eml".
            char[] invalid = System.IO.Path.GetInvalidFileNameChars();

            for (int i = 0; i < invalid.Length; ++i)
            {	// If mail subject line contains any character that is invalid to save file then replace with a space.
                char c = invalid[i];
                subject = subject.Replace(c, ' ');
            }

            // Combine is given destination unchanged, so destination must be a valid directory
            // path.
            string fName = System.IO.Path.Combine(destination, subject + ".eml");

            // Unique mode picks a free name first, so an existing file is never replaced. The
            // returned path may carry a numeric suffix such as "_1".
            if (mode == SaveMode.Unique)
            {
                fName = GetUniqueFileName(fName);
                message.Save(fName);
            }
            else if (mode == SaveMode.Overwrite)
            {
                // Overwrite mode deletes any existing file before saving, so the new file fully
                // replaces the old one.
                if (File.Exists(fName))
                {
                    File.Delete(fName);
                }

                message.Save(fName);
            }
            else
            {
                // Any other mode writes only when no file exists, and otherwise leaves the old
                // file as is while still returning its path.
                if (!File.Exists(fName))
                    message.Save(fName);
            }

            return fName;
        }

        #endregion

        #region Get name of attachement

        /// <summary>
        /// Returns the names of attachments and linked (inline) resources, one per line, without
        /// writing anything. Regular attachments come first, then resources.
        /// </summary>
        private static string GetAttachments(MailMessage message)
        {
            StringBuilder sbAttachName = new StringBuilder();

            // Attachments with no file name are skipped entirely and add no blank line.
            foreach (Rebex.Mail.Attachment attach in message.Attachments)
            {
                if (!string.IsNullOrEmpty(attach.FileName))
                {
                    sbAttachName.AppendLine(attach.FileName);
                }
            }

            // Inline resources often lack a file name, so the Content-Type "name" parameter is
            // tried first.
            foreach (LinkedResource attach in message.Resources)
            {
                string name = string.Empty;
                if (attach.ContentType != null)
                {
                    try
                    {   // may have unexpected value format. Name doesn't seems to be a part of RFC, so try to option it safe.
                        name = attach.ContentType.Parameters["name"];
                    }
                    catch { }
                }

                // The resource's own FileName is used only when the Content-Type parameter gave
                // nothing, or when reading it threw.
                if (string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(attach.FileName))
                {
                    name = attach.FileName;
                }

                if (!string.IsNullOrEmpty(name))
                {
                    sbAttachName.AppendLine(name);
                }
            }
            // Trim removes the final newline. With no named parts the result is an empty string,
            // not null.
            return sbAttachName.ToString().Trim();
        }

        /// <summary>
        /// Same listing as the one-argument overload, but each name is cleaned of invalid
        /// characters and placed under attachFilter.Destination. The file is written only when
        /// SaveAttachment is set. The returned list holds the final file names, including any
        /// unique suffix, even when nothing was saved.
        /// </summary>
        private static string GetAttachments(MailMessage message, AttachmentOptionsConstruct attachFilter)
        {
            StringBuilder sbAttachName = new StringBuilder();

            foreach (Rebex.Mail.Attachment attach in message.Attachments)
            {
                // Names are cleaned here but not in the listing overload, so the two overloads can
                // report the same attachment differently.
                string fName = attach.FileName;

                if (!string.IsNullOrEmpty(fName))
                {
                    char[] invalid = System.IO.Path.GetInvalidFileNameChars();

                    for (int i = 0; i < invalid.Length; ++i)
                    {
                        char c = invalid[i];
                        fName = fName.Replace(c, ' ');
                    }

                    // Destination is combined even when SaveAttachment is false, because the
                    // unique-name and existence logic works on full paths.
                    fName = System.IO.Path.Combine(attachFilter.Destination, fName);

                    // The three branches below follow the same SaveMode rules as SaveEmail: Unique
                    // renames, Overwrite deletes then saves, and any other mode saves only if the
                    // file is absent.
                    if (attachFilter.SaveAttachment) // To save the attachment
                    {
                        if (attachFilter.Mode == SaveMode.Unique)
                        {
                            // With two attachments both named "a.txt", the first is saved as
                            // "a.txt" and the second as "a_1.txt", because the first file exists
                            // by the time the second is checked.
                            fName = GetUniqueFileName(fName);
                            attach.Save(fName);
                        }
                        else if (attachFilter.Mode == SaveMode.Overwrite)
                        {
                            if (File.Exists(fName))
                            {
                                File.Delete(fName);
                            }

                            attach.Save(fName);
                        }
                        else
                        {
                            if (!File.Exists(fName))
                                attach.Save(fName);
                        }
                    }

                    // Only the file name part is listed, not the directory.
                    sbAttachName.Append(System.IO.Path.GetFileName(fName)).AppendLine();
                }
            }

            // Inline resources go through the same name lookup as in the listing overload, then
            // the same cleaning and saving as attachments.
            foreach (LinkedResource attach in message.Resources)
            {
                string name = string.Empty;
                if (attach.ContentType != null)
                {
                    try
                    {   // may have unexpected value format. Name doesn't seems to be a part of RFC, so try to option it safe.
                        name = attach.ContentType.Parameters["name"];
                    }
                    catch { }
                }

                // Fallback when the Content-Type name is absent or could not be read.
                if (string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(attach.FileName))
                    name = attach.FileName;


                if (!string.IsNullOrEmpty(name))
                {
                    char[] invalid = System.IO.Path.GetInvalidFileNameChars();

                    for (int i = 0; i < invalid.Length; ++i)
                    {
                        char c = invalid[i];
                        name = name.Replace(c, ' ');
                    }

                    // Resources and attachments share one Destination, so a resource can collide
                    // with an attachment's name. In Unique mode it then gets a suffix.
                    string fName = System.IO.Path.Combine(attachFilter.Destination, name);

                    if (attachFilter.SaveAttachment) // To save the attachment
                    {
                        if (attachFilter.Mode == SaveMode.Unique)
                        {
                            fName = GetUniqueFileName(fName);
                            attach.Save(fName);
                        }
                        else if (attachFilter.Mode == SaveMode.Overwrite)
                        {
                            if (File.Exists(fName))
                            {
                                File.Delete(fName);
                            }

                            attach.Save(fName);
                        }
                        else
                        {
                            if (!File.Exists(fName))
                                attach.Save(fName);
                        }
                    }

                    // Resource names follow attachment names in the returned list.
                    sbAttachName.Append(System.IO.Path.GetFileName(fName)).AppendLine();
                }
            }

            return sbAttachName.ToString().Trim();
        }



        #endregion

        #region Get unique filename if file already exists then return same filename with appended index
        /// <summary>
        /// Returns fName unchanged if no such file exists. Otherwise it keeps changing a trailing
        /// "_N" suffix until the path is free, checking only whether the file exists at the time of
        /// the call.
        /// </summary>
        public static string GetUniqueFileName(string fName)
        {
            // A file created between this check and the later save is not detected.
            if (File.Exists(fName))
            {
                bool done = false;

                do
                {
                    // Each pass re-reads the name from the latest candidate, so the suffix grows
                    // step by step: "r.eml", then "r_1.eml", then "r_2.eml".
                    string fNameNoExt = System.IO.Path.GetFileNameWithoutExtension(fName);

                    int underScoreIndex = fNameNoExt.LastIndexOf("_");

                    // An underscore at position 0 is not treated as a separator, so "_5.eml"
                    // becomes "_5_1.eml" rather than "_6.eml".
                    if (underScoreIndex > 0)
                    {
                        string afterUS = fNameNoExt.Substring(underScoreIndex + 1, fNameNoExt.Length - underScoreIndex - 1);

                        int num = 0;

                        // A numeric tail is incremented in place. For example, "report_7.eml"
                        // becomes "report_8.eml", and "report_007.eml" becomes "report_8.eml"
                        // because the leading zeros are lost in parsing.
                        if (int.TryParse(afterUS, out num))
                        {
                            num++;

                            // The directory and extension of the current candidate are kept, and
                            // only the base name changes.
                            fName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(fName), string.Format("{0}_{1}{2}", fNameNoExt.Substring(0, underScoreIndex), num, System.IO.Path.GetExtension(fName)));

                            if (!File.Exists(fName))
                                done = true;
                        }
                        else
                        {
                            // A non-numeric tail gets "_1" appended, so "my_file.eml" becomes
                            // "my_file_1.eml". The next pass then counts up from that new numeric
                            // tail.
                            fName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(fName), string.Format("{0}_1{1}", fNameNoExt, System.IO.Path.GetExtension(fName)));

                            if (!File.Exists(fName))
                                done = true;
                        }
                    }
                    else
                    {
                        // A name with no underscore after its first character gets "_1" appended,
                        // for example "notes.txt" becoming "notes_1.txt".
                        fName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(fName), string.Format("{0}_1{1}", fNameNoExt, System.IO.Path.GetExtension(fName)));

                        if (!File.Exists(fName))
                            done = true;
                    }
                } while (!done);
            }

            return fName;
        }
        #endregion 

        #region Matching Criteria Methods

        /// <summary>
        /// Searches data for the pattern anywhere, ignoring case. The pattern is not anchored, so
        /// "bob" matches "Bob.Smith@host". The Regex is built on every call, and an invalid pattern
        /// makes the constructor throw.
        /// </summary>
        private static bool IsMatching(string regex, string data)
        {
            Regex r = new Regex(regex, RegexOptions.IgnoreCase);
            return r.IsMatch(data);
        }

        /// <summary>
        /// Returns true only when every filter criterion that is set accepts the message, and stops
        /// at the first failing one. Text criteria are regular expressions tried against the
        /// address or text. HasAttachment must not be null, because Equals is called on it.
        /// </summary>
        public static bool IsMailMessageMatchAllCriteria(MessageFilter msgFilter, MailMessage mailMessage)
        {
            // Starts true so that a filter with no criteria set accepts every message.
            bool match = true;

            if (!string.IsNullOrEmpty(msgFilter.From))
            {
                // When the message has no From value, match keeps its earlier value (always true
                // at this point), so a missing field passes the criterion instead of failing it.
                // The same applies to To, CC, Subject and Body below.
                if (mailMessage.From != null)
                {
                    match = IsMatching(msgFilter.From, mailMessage.From.ToString());
                }

                // Every false result returns at once, so when a later criterion starts, match is
                // always true.
                if (!match) return false;
            }

            if (!string.IsNullOrEmpty(msgFilter.To))
            {
                if (mailMessage.To != null)
                {
                    match = IsMatching(msgFilter.To, mailMessage.To.ToString());
                }

                if (!match) return false;
            }
            if (!string.IsNullOrEmpty(msgFilter.CC))
            {
                if (mailMessage.CC != null)
                {
                    match = IsMatching(msgFilter.CC, mailMessage.CC.ToString());
                }

                if (!match) return false;
            }

            if (!string.IsNullOrEmpty(msgFilter.Subject))
            {
                // An empty subject or body counts as missing and passes, even if the pattern would
                // fail on an empty string.
                if (!string.IsNullOrEmpty(mailMessage.Subject))
                {
                    match = IsMatching(msgFilter.Subject, mailMessage.Subject);
                }

                if (!match) return false;
            }

            if (!string.IsNullOrEmpty(msgFilter.Body))
            {
                if (!string.IsNullOrEmpty(mailMessage.BodyText))
                {
                    match = IsMatching(msgFilter.Body, mailMessage.BodyText);
                }

                if (!match) return false;
            }

            // "yes" needs at least one regular attachment. Linked resources in message.Resources
            // are not counted.
            if (msgFilter.HasAttachment.Equals("yes", StringComparison.OrdinalIgnoreCase))
            {
                if (mailMessage.Attachments.Count > 0)
                    match = true;
                else
                    return false;
            }

            // Any HasAttachment value other than "yes" or "no", compared case-insensitively,
            // places no attachment requirement.
            if (msgFilter.HasAttachment.Equals("no", StringComparison.OrdinalIgnoreCase))
            {
                if (mailMessage.Attachments.Count == 0)
                    match = true;
                else
                    return false;
            }

            // Both date bounds are exclusive and compare the message time converted to local time;
            // a message without a date passes neither.
            if (msgFilter.UseNewerThanDate)
            {
                if (mailMessage.Date != null && mailMessage.Date.LocalTime > msgFilter.NewerThanDate)
                    match = true;
                else
                    return false;
            }

            if (msgFilter.UseOlderThanDate)
            {
                if (mailMessage.Date != null && mailMessage.Date.LocalTime < msgFilter.OlderThanDate)
                    match = true;
                else
                    return false;
            }

            // Reaching here means no criterion failed, so this is always true.
            return match;
        }

        #endregion

        #region For to Fetching Names of Enums and Filters as a list

        /// <summary>
        /// Lazily yields the SMTP authentication enum names in declaration order, for use as
        /// selectable options. The two methods below do the same for IMAP and POP3.
        /// </summary>
        public static IEnumerable<string> GetSmtpAuthentication()
        {
            foreach (String name in Enum.GetNames(typeof(SmtpAuthentication)))
            {
                yield return name;
            }
        }

        public static IEnumerable<string> GetImapAuthentication()
        {
            foreach (String name in Enum.GetNames(typeof(ImapAuthentication)))
            {
                yield return name;
            }
        }

        public static IEnumerable<string> GetPop3Authentication()
        {
            foreach (String name in Enum.GetNames(typeof(Pop3Authentication)))
            {
                yield return name;
            }
        }

        /// <summary>
        /// Maps each public property name of TaskConstruct, or of TaskFilter when useFilter is
        /// true, to the Type that the matching instance's GetPropertyType returns for it. The
        /// dictionary is sorted by name with the default culture-aware string comparer.
        /// </summary>
        public static SortedDictionary<string, Type> GetTaskNames(bool useFilter)
        {
            SortedDictionary<string, Type> taskCategory = new SortedDictionary<string, Type>();

            // Both instances are created on every call, though only the one chosen by useFilter is
            // queried.
            TaskFilter taskFilter = new TaskFilter();

            TaskConstruct task = new TaskConstruct();

            PropertyInfo[] myPropertyInfo = null;

            // Reflection returns public instance and static properties, including inherited ones.
            // Every one of them becomes a key.
            if (!useFilter)
                myPropertyInfo = typeof(TaskConstruct).GetProperties();
            else
                myPropertyInfo = typeof(TaskFilter).GetProperties();

            foreach (PropertyInfo taskProperty in myPropertyInfo)
            {
                if (!useFilter)
                {
                    // Add throws on a repeated key, so two reflected properties sharing a name
                    // would make the call fail.
                    taskCategory.Add(taskProperty.Name, task.GetPropertyType(taskProperty.Name));
                }
                else
                {
                    taskCategory.Add(taskProperty.Name, taskFilter.GetPropertyType(taskProperty.Name));
                }
            }

            return taskCategory;
        }

        /// <summary>
        /// Same property-to-type mapping as GetTaskNames, built from AppointmentConstruct or
        /// AppointmentFilter.
        /// </summary>
        public static SortedDictionary<string, Type> GetAppointmentNames(bool useFilter)
        {
            SortedDictionary<string, Type> appointmentCategory = new SortedDictionary<string, Type>();

            AppointmentFilter appointmentFilter = new AppointmentFilter();

            AppointmentConstruct appointment = new AppointmentConstruct();

            PropertyInfo[] myPropertyInfo = null;

            if (!useFilter)
                myPropertyInfo = typeof(AppointmentConstruct).GetProperties();
            else
                myPropertyInfo = typeof(AppointmentFilter).GetProperties();

            foreach (PropertyInfo appProperty in myPropertyInfo)
            {
                if (!useFilter)
                {
                    appointmentCategory.Add(appProperty.Name, appointment.GetPropertyType(appProperty.Name));
                }
                else
                {
                    appointmentCategory.Add(appProperty.Name, appointmentFilter.GetPropertyType(appProperty.Name));
                }
            }

            return appointmentCategory;
        }

        /// <summary>
        /// Same property-to-type mapping, built from ContactConstruct or ContactFilter.
        /// </summary>
        public static SortedDictionary<string, Type> GetContactNames(bool useFilter)
        {
            SortedDictionary<string, Type> contactCategory = new SortedDictionary<string, Type>();

            ContactFilter contactFilter = new ContactFilter();

            ContactConstruct contact = new ContactConstruct();

            PropertyInfo[] myPropertyInfo = null;

            if (!useFilter)
                myPropertyInfo = typeof(ContactConstruct).GetProperties();
            else
                myPropertyInfo = typeof(ContactFilter).GetProperties();

            foreach (PropertyInfo contaProperty in myPropertyInfo)
            {
                if (!useFilter)
                {
                    contactCategory.Add(contaProperty.Name, contact.GetPropertyType(contaProperty.Name));
                }
                else
                {
                    contactCategory.Add(contaProperty.Name, contactFilter.GetPropertyType(contaProperty.Name));
                }
            }

            return contactCategory;
        }

        /// <summary>
        /// Same property-to-type mapping, built from EmailConstruct or EmailFilter.
        /// </summary>
        public static SortedDictionary<string, Type> GetEmailNames(bool useFilter)
        {
            SortedDictionary<string, Type> emailCategory = new SortedDictionary<string, Type>();

            EmailFilter emailFilter = new EmailFilter();

            EmailConstruct email = new EmailConstruct();

            PropertyInfo[] myPropertyInfo = null;

            if (!useFilter)
                myPropertyInfo = typeof(EmailConstruct).GetProperties();
            else
                myPropertyInfo = typeof(EmailFilter).GetProperties();

            foreach (PropertyInfo emailProperty in myPropertyInfo)
            {
                if (!useFilter)
                {
                    emailCategory.Add(emailProperty.Name, email.GetPropertyType(emailProperty.Name));
                }
                else
                {
                    emailCategory.Add(emailProperty.Name, emailFilter.GetPropertyType(emailProperty.Name));
                }
            }

            return emailCategory;
        }

        /// <summary>
        /// Yields Operator names as display text with every underscore turned into a space, so a
        /// name "A_B" comes out as "A B". Callers turning text back into an enum value must reverse
        /// this.
        /// </summary>
        public static IEnumerable<string> GetEnumNames()
        {
            foreach (String name in Enum.GetNames(typeof(Operator)))
            {
                yield return name.Replace('_', ' ');
            }
        }

        /// <summary>
        /// Lazily yields the names of the Exchange Web Services ExchangeVersion values in
        /// declaration order, unchanged.
        /// </summary>
        public static IEnumerable<string> GetExchangeVersionNames()
        {
            foreach (string value in Enum.GetNames(typeof(ExchangeVersion)))
            {
                yield return value;
            }
        }
        #endregion
    }
}

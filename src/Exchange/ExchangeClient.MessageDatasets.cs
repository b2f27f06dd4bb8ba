/*
 * Builds Exchange Web Services search filters from name, operator and value conditions, and copies
 * fetched messages and appointments into flat text datasets. A condition list is resolved against
 * a per-item-type field table, each condition becomes a filter through GetBaseSearchFilter, and
 * GetPropertySearchFilter joins them with And. The e-mail action's MessageFilter is first turned
 * into such a list. MatchesAppointmentFilter checks the same kind of list in memory through
 * IsMatch. The GetMessageDataset overloads and GetAppointmentDataset turn item properties into
 * strings and can save the message or its attachments to disk according to a SaveMode; the static
 * field tables are lookups shared by all of these methods.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using Microsoft.Exchange.WebServices.Data;

using AutoMate.Plugins.Email.Actions;
using AutoMate.Plugins.Email.Constructs;
using AutoMate.Plugins.Email.Core;
using AutoMate.Plugins.Email.Data;
using AutoMate.Plugins.Email.Datasets;
using AutoMate.Plugins.Email.Filters;

using AutoMate.Utilities.v10;
using System.IO;

namespace AutoMate.Plugins.Email.Exchange
{
    public partial class ExchangeClient : IExchange
    {
        #region Methods [Private/Static]

        /// <summary>
        /// Turns an operator word into the EWS filter for the given field, ignoring letter case.
        /// Spaces become underscores first, so "Less Than" and "less_than" both reach IsLessThan.
        /// Every branch passes the value as the string it was given.
        /// </summary>
        static SearchFilter GetBaseSearchFilter(PropertyDefinitionBase propDefination, string op, string value)
        {
            // Only the space character is replaced, so an operator written with any other
            // separator matches no branch.
            op = op.Replace(' ', '_');

            if (op.Equals("Contains", StringComparison.OrdinalIgnoreCase))
                return new SearchFilter.ContainsSubstring(propDefination, value);

            else if (op.Equals("Not_Contains", StringComparison.OrdinalIgnoreCase))
                return new SearchFilter.Not(new SearchFilter.ContainsSubstring(propDefination, value));

            else if (op.Equals("Equals", StringComparison.OrdinalIgnoreCase))
                return new SearchFilter.IsEqualTo(propDefination, value);

            else if (op.Equals("Less_Than", StringComparison.OrdinalIgnoreCase))
                return new SearchFilter.IsLessThan(propDefination, value);

            else if (op.Equals("Greater_Than", StringComparison.OrdinalIgnoreCase))
                return new SearchFilter.IsGreaterThan(propDefination, value);

            else if (op.Equals("Less_Than_Or_Equal_To", StringComparison.OrdinalIgnoreCase))
                return new SearchFilter.IsLessThanOrEqualTo(propDefination, value);

            else if (op.Equals("Greater_Than_Or_Equal_To", StringComparison.OrdinalIgnoreCase))
                return new SearchFilter.IsGreaterThanOrEqualTo(propDefination, value);

            // An unknown operator gives null, and GetPropertySearchFilter drops such a condition
            // instead of failing.
            return null;
        }

        // The property names of the object filters (Filters/*Filter.cs) and the fields they search.
        static readonly Dictionary<string, PropertyDefinitionBase> AppointmentFields = new Dictionary<string, PropertyDefinitionBase>
        {
            { "Subject", ItemSchema.Subject }, { "Location", AppointmentSchema.Location }, { "StartTime", AppointmentSchema.Start },
            { "EndTime", AppointmentSchema.End }, { "AllDayEvent", AppointmentSchema.IsAllDayEvent }, { "Body", ItemSchema.Body },
            { "Importance", ItemSchema.Importance }, { "Sensitivity", ItemSchema.Sensitivity }, { "RequiredAttendees", AppointmentSchema.RequiredAttendees },
            { "OptionalAttendees", AppointmentSchema.OptionalAttendees }, { "Resources", AppointmentSchema.Resources }, { "Categorize", ItemSchema.Categories },
            { "BusyStatus", AppointmentSchema.LegacyFreeBusyStatus }, { "AllowNewTimeProposals", AppointmentSchema.AllowNewTimeProposal },
            { "RequestResponses", AppointmentSchema.IsResponseRequested }, { "Reminder", ItemSchema.ReminderMinutesBeforeStart },
            { "HasAttachments", ItemSchema.HasAttachments }, { "IsMeeting", AppointmentSchema.IsMeeting }, { "AppointmentType", AppointmentSchema.AppointmentType }
        };

        /// <summary>
        /// A key can mean different things per item type: "Reminder" here is the due-by time, while
        /// AppointmentFields maps it to minutes before start, and "To" searches the task's
        /// contacts. Keys use the dictionary's default comparer, so condition names must match
        /// their case exactly.
        /// </summary>
        static readonly Dictionary<string, PropertyDefinitionBase> TaskFields = new Dictionary<string, PropertyDefinitionBase>
        {
            { "StartDate", TaskSchema.StartDate }, { "DueDate", TaskSchema.DueDate }, { "Status", TaskSchema.Status }, { "Subject", ItemSchema.Subject },
            { "Body", ItemSchema.Body }, { "Importance", ItemSchema.Importance }, { "Sensitivity", ItemSchema.Sensitivity }, { "Categorize", ItemSchema.Categories },
            { "Reminder", ItemSchema.ReminderDueBy }, { "ActualWork", TaskSchema.ActualWork }, { "TotalWork", TaskSchema.TotalWork },
            { "BillingInformation", TaskSchema.BillingInformation }, { "Company", TaskSchema.Companies }, { "Mileage", TaskSchema.Mileage },
            { "PercentComplete", TaskSchema.PercentComplete }, { "DateCompleted", TaskSchema.CompleteDate }, { "Owner", TaskSchema.Owner },
            { "HasAttachments", ItemSchema.HasAttachments }, { "Mode", TaskSchema.Mode }, { "IsComplete", TaskSchema.IsComplete },
            { "To", TaskSchema.Contacts }
        };

        /// <summary>
        /// "Email" and "ImAddress" point at the first address slots, which are the keys of
        /// AddressEntries, so GetPropertySearchFilter widens a condition on them to all three
        /// slots. Street, city, state, postal code, country and web page are the business ones.
        /// </summary>
        static readonly Dictionary<string, PropertyDefinitionBase> ContactFields = new Dictionary<string, PropertyDefinitionBase>
        {
            { "First", ContactSchema.GivenName }, { "Middle", ContactSchema.MiddleName }, { "Last", ContactSchema.Surname }, { "FileAs", ContactSchema.FileAs },
            { "Company", ContactSchema.CompanyName }, { "Categorize", ItemSchema.Categories }, { "BusinessPhone", ContactSchema.BusinessPhone },
            { "HomePhone", ContactSchema.HomePhone }, { "BusinessFax", ContactSchema.BusinessFax }, { "MobilePhone", ContactSchema.MobilePhone },
            { "Email", ContactSchema.EmailAddress1 }, { "ImAddress", ContactSchema.ImAddress1 }, { "WebPage", ContactSchema.BusinessHomePage },
            { "Street", ContactSchema.BusinessAddressStreet }, { "City", ContactSchema.BusinessAddressCity }, { "State", ContactSchema.BusinessAddressState },
            { "ZIPOrPostalCode", ContactSchema.BusinessAddressPostalCode }, { "CountryOrRegion", ContactSchema.BusinessAddressCountryOrRegion },
            { "Body", ItemSchema.Body }, { "JobTitle", ContactSchema.JobTitle }, { "Department", ContactSchema.Department }, { "Office", ContactSchema.OfficeLocation },
            { "Profession", ContactSchema.Profession }, { "ManagerName", ContactSchema.Manager }, { "AssistantName", ContactSchema.AssistantName },
            { "NickName", ContactSchema.NickName }, { "Spouse", ContactSchema.SpouseName }, { "Birthday", ContactSchema.Birthday },
            { "Anniversary", ContactSchema.WeddingAnniversary }, { "HasAttachments", ItemSchema.HasAttachments }, { "FullName", ContactSchema.DisplayName },
            { "DateTimeCreated", ItemSchema.DateTimeCreated }
        };

        // A contact keeps up to three e-mail and three IM addresses: a condition on Email or
        // ImAddress is put on each of them, and holds when any address meets it (Not Contains:
        // when none contains the text).
        static readonly Dictionary<PropertyDefinitionBase, PropertyDefinitionBase[]> AddressEntries = new Dictionary<PropertyDefinitionBase, PropertyDefinitionBase[]>
        {
            { ContactSchema.EmailAddress1, new PropertyDefinitionBase[] { ContactSchema.EmailAddress1, ContactSchema.EmailAddress2, ContactSchema.EmailAddress3 } },
            { ContactSchema.ImAddress1, new PropertyDefinitionBase[] { ContactSchema.ImAddress1, ContactSchema.ImAddress2, ContactSchema.ImAddress3 } }
        };

        /// <summary>
        /// GetSearchFilter's condition names are resolved against this table, so they must match
        /// its keys exactly; "HasBeenRead" searches IsRead and "DateReceived" searches the received
        /// time.
        /// </summary>
        static readonly Dictionary<string, PropertyDefinitionBase> EmailFields = new Dictionary<string, PropertyDefinitionBase>
        {
            { "From", EmailMessageSchema.From }, { "To", EmailMessageSchema.ToRecipients }, { "Cc", EmailMessageSchema.CcRecipients },
            { "Bcc", EmailMessageSchema.BccRecipients }, { "Subject", ItemSchema.Subject }, { "Body", ItemSchema.Body }, { "Importance", ItemSchema.Importance },
            { "Sensitivity", ItemSchema.Sensitivity }, { "RequestDeliveryReceipt", EmailMessageSchema.IsDeliveryReceiptRequested },
            { "RequestReadReceipt", EmailMessageSchema.IsReadReceiptRequested }, { "ReplyTo", EmailMessageSchema.ReplyTo },
            { "HasAttachments", ItemSchema.HasAttachments }, { "HasBeenRead", EmailMessageSchema.IsRead }, { "DateReceived", ItemSchema.DateTimeReceived }
        };

        /// <summary>
        /// All the conditions of the property list joined with And; null when none applies, so
        /// that the caller's query string or the whole folder is searched instead.
        /// </summary>
        static SearchFilter GetPropertySearchFilter(List<Property> properties, Dictionary<string, PropertyDefinitionBase> fields)
        {
            // One entry is added for each usable condition; the collection is returned only if it
            // has at least one.
            var filters = new SearchFilter.SearchFilterCollection(LogicalOperator.And);
            foreach (Property property in properties)
            {
                PropertyDefinitionBase field;
                PropertyDefinitionBase[] entries;
                // A condition is skipped when its operator is null or its name is not a key of the
                // table.
                if (property.Operator != null && fields.TryGetValue(property.Name, out field))
                {
                    SearchFilter filter = GetBaseSearchFilter(field, property.Operator, property.Value);
                    // For an address field, the filter built on the first slot only shows that the
                    // operator is known and whether it is negated; it is then replaced by one
                    // filter per slot. Example: Email Contains "sales" becomes Or of three
                    // ContainsSubstring filters on slots 1 to 3, and Email Not Contains "sales"
                    // becomes And of three Not filters.
                    if (filter != null && AddressEntries.TryGetValue(field, out entries))
                        filter = new SearchFilter.SearchFilterCollection(filter is SearchFilter.Not ? LogicalOperator.And : LogicalOperator.Or,
                            entries.Select(entry => GetBaseSearchFilter(entry, property.Operator, property.Value)));
                    if (filter != null)
                        filters.Add(filter);
                }
            }
            // Example: one usable condition plus one with an unknown operator gives an And
            // collection holding a single filter.
            return filters.Count == 0 ? null : filters;
        }

        /// <summary>
        /// This wrapper and the three below only choose the item type's field table; the conditions
        /// are handled the same way for each.
        /// </summary>
        static SearchFilter GetAppointmentSearchFilter(List<Property> properties)
        {
            return GetPropertySearchFilter(properties, AppointmentFields);
        }

        static SearchFilter GetTaskSearchFilter(List<Property> properties)
        {
            return GetPropertySearchFilter(properties, TaskFields);
        }

        static SearchFilter GetContactSearchFilter(List<Property> properties)
        {
            return GetPropertySearchFilter(properties, ContactFields);
        }

        static SearchFilter GetEmailSearchFilter(List<Property> properties)
        {
            return GetPropertySearchFilter(properties, EmailFields);
        }

        /// <summary>
        /// The e-mail action's filter: text criteria are substrings, the flags "yes" or "no", and
        /// the dates bound the received time.
        /// </summary>
        static SearchFilter GetSearchFilter(MessageFilter msgFilter)
        {
            // The criteria are turned into Property conditions so that they take the same path as
            // the object filters. A null or empty criterion adds nothing, so a MessageFilter with
            // nothing set gives null.
            var properties = new List<Property>();
            AddCondition(properties, "From", "Contains", msgFilter.From);
            AddCondition(properties, "To", "Contains", msgFilter.To);
            AddCondition(properties, "Cc", "Contains", msgFilter.CC);
            AddCondition(properties, "Subject", "Contains", msgFilter.Subject);
            AddCondition(properties, "Body", "Contains", msgFilter.Body);
            // Flags add a condition only when set to "yes" or "no"; any other text leaves that
            // flag out of the search.
            AddFlagCondition(properties, "HasAttachments", msgFilter.HasAttachment);
            AddFlagCondition(properties, "HasBeenRead", msgFilter.HasBeenRead);
            // Dates are sent in the round-trip "o" format. Greater_Than and Less_Than are strict,
            // so a message received exactly at a bound is left out.
            if (msgFilter.UseNewerThanDate)
                AddCondition(properties, "DateReceived", "Greater_Than", msgFilter.NewerThanDate.ToString("o"));
            if (msgFilter.UseOlderThanDate)
                AddCondition(properties, "DateReceived", "Less_Than", msgFilter.OlderThanDate.ToString("o"));
            return GetEmailSearchFilter(properties);
        }

        static void AddCondition(List<Property> properties, string name, string op, string value)
        {
            // Only null or empty values are skipped; a whitespace-only value still becomes a
            // condition.
            if (!string.IsNullOrEmpty(value))
                properties.Add(new Property { Name = name, Operator = op, Value = value });
        }

        /// <summary>Only "yes" or "no" (any letter case) add a condition on the flag.</summary>
        static void AddFlagCondition(List<Property> properties, string name, string flag)
        {
            // Example: "YES" sets yes and adds Equals "True"; "no" adds Equals "False"; null or
            // "maybe" adds nothing. bool.ToString gives the capitalised "True" or "False".
            bool yes = "yes".Equals(flag, StringComparison.OrdinalIgnoreCase);
            if (yes || "no".Equals(flag, StringComparison.OrdinalIgnoreCase))
                AddCondition(properties, name, "Equals", yes.ToString());
        }

        /// <summary>
        /// The appointment filter checked on one appointment in memory: each condition against
        /// the appointment's value of that field.
        /// </summary>
        bool MatchesAppointmentFilter(List<Property> properties, Appointment appointment)
        {
            // Names that are not in AppointmentFields and null operators are skipped, as in
            // GetPropertySearchFilter. Unlike them, a field the appointment does not hold makes
            // the whole match fail.
            foreach (Property property in properties)
            {
                PropertyDefinitionBase field;
                object value;
                if (property.Operator == null || !AppointmentFields.TryGetValue(property.Name, out field))
                    continue;
                // The operator is normalised the same way GetBaseSearchFilter does it. A null
                // condition value counts as empty text, so Contains with no value matches every
                // value.
                if (!appointment.TryGetProperty(field, out value) || !IsMatch(value, property.Operator.Replace(' ', '_'), property.Value ?? string.Empty))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Contains and Not Contains look at the value's string form and ignore case; a null value
        /// converts to an empty string.
        /// </summary>
        static bool IsMatch(object value, string op, string text)
        {
            if (op.Equals("Contains", StringComparison.OrdinalIgnoreCase))
                return Convert.ToString(value).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
            if (op.Equals("Not_Contains", StringComparison.OrdinalIgnoreCase))
                return Convert.ToString(value).IndexOf(text, StringComparison.OrdinalIgnoreCase) < 0;
            int order;
            // The date text is parsed with the current culture, while numbers use the invariant
            // culture; text that does not parse throws FormatException to the caller.
            if (value is DateTime)
                order = ((DateTime)value).CompareTo(DateTime.Parse(text));
            else if (value is bool || value is Enum)
                order = string.Compare(value.ToString(), text, StringComparison.OrdinalIgnoreCase);
            else if (value is IConvertible && !(value is string))
                order = Convert.ToDouble(value).CompareTo(double.Parse(text, CultureInfo.InvariantCulture));
            else
                order = string.Compare(Convert.ToString(value), text, StringComparison.OrdinalIgnoreCase);
            if (op.Equals("Equals", StringComparison.OrdinalIgnoreCase)) return order == 0;
            if (op.Equals("Less_Than", StringComparison.OrdinalIgnoreCase)) return order < 0;
            if (op.Equals("Greater_Than", StringComparison.OrdinalIgnoreCase)) return order > 0;
            if (op.Equals("Less_Than_Or_Equal_To", StringComparison.OrdinalIgnoreCase)) return order <= 0;
            if (op.Equals("Greater_Than_Or_Equal_To", StringComparison.OrdinalIgnoreCase)) return order >= 0;
            // An operator none of the tests know counts as a match, so it never excludes the
            // appointment.
            return true;
        }

        /// <summary>
        /// The child folder of that display name (any letter case), or null when there is none.
        /// </summary>
        FolderId GetChildFolderId(FolderId parentFolder, string folderName)
        {
            // Only one page of up to 1000 child folders is read, so a folder past that page is not
            // found. Only ids and display names are requested.
            var view = new FolderView(1000);
            view.PropertySet = new PropertySet(BasePropertySet.IdOnly);
            view.PropertySet.Add(FolderSchema.DisplayName);
            // Shallow traversal looks at direct children only, not at deeper folders.
            view.Traversal = FolderTraversal.Shallow;
            foreach (var folder in Service.FindFolders(parentFolder, view).Folders)
            {
                // When several names differ only in letter case, the first one the server returns
                // wins.
                if (folder.DisplayName.Equals(folderName, StringComparison.OrdinalIgnoreCase))
                    return folder.Id;
            }
            return null;
        }

        /// <summary>
        /// The attendees' addresses joined with ';', the form that creating an appointment reads.
        /// </summary>
        static string GetAttendees(AttendeeCollection attendees)
        {
            // Only addresses are kept and names are dropped. An empty collection gives an empty
            // string.
            return string.Join(";", attendees.Select(a => a.Address));
        }

        /// <summary>
        /// Each address is written as "Name &lt;Address&gt;" and followed by a comma; the last
        /// comma is trimmed. Example: two recipients give "N1 &lt;a1&gt;,N2 &lt;a2&gt;" with no
        /// space after the comma, and an empty collection gives "".
        /// </summary>
        static string GetEmailAddress(EmailAddressCollection emails)
        {
            var sb = new StringBuilder();

            foreach (var add in emails)
            {
                sb.Append(string.Format("{0} <{1}>,", add.Name, add.Address));
            }

            return sb.ToString().TrimEnd(',');
        }

        /// <summary>
        /// The lightest overload copies addresses, subject, headers, message id and received time.
        /// It copies no body, lists no attachments and writes nothing to disk. Fields that are not
        /// set keep the dataset's defaults.
        /// </summary>
        public static MessageDataset GetMessageDataset(EmailMessage message)
        {
            var result = new MessageDataset();

            // The sender gets the same "Name <Address>" form as a GetEmailAddress entry, without
            // the comma.
            if (message.From != null)
                result.FromAddress = string.Format("{0} <{1}>", message.From.Name, message.From.Address);

            if ((message.ToRecipients != null) && (message.ToRecipients.Count > 0))
                result.ToAddress = GetEmailAddress(message.ToRecipients);

            if ((message.CcRecipients != null) && (message.CcRecipients.Count > 0))
                result.CcAddress = GetEmailAddress(message.CcRecipients);

            if ((message.ReplyTo != null) && (message.ReplyTo.Count > 0))
                result.ReplyAddress = GetEmailAddress(message.ReplyTo);

            if (!string.IsNullOrEmpty(message.Subject))
            {
                result.Subject = message.Subject;
            }

            // Each header becomes one "Name:Value" line with no space after the colon. TrimEnd
            // removes the last line break and any trailing whitespace of the last value.
            if ((message.InternetMessageHeaders != null) && (message.InternetMessageHeaders.Count > 0))
            {
                var sb = new StringBuilder();
                foreach (var header in message.InternetMessageHeaders)
                {
                    sb.AppendLine(string.Format("{0}:{1}", header.Name, header.Value));
                }

                result.Headers = sb.ToString().TrimEnd();
            }

            if (message.InternetMessageId != null)
                result.MessageID = message.InternetMessageId;

            // The received time uses the current culture's default format, not the "o" format used
            // for searching.
            result.DateReceived = message.DateTimeReceived.ToString();

            return result;
        }

        /// <summary>
        /// Adds the body text, the HTML body and the attachments. Attachments are saved as
        /// attachFilter says; a null attachFilter lists their sanitised names without saving
        /// anything.
        /// </summary>
        public static MessageDataset GetMessageDataset(EmailMessage message, AttachmentOptionsConstruct attachFilter)
        {
            var result = new MessageDataset();

            if (message.From != null)
                result.FromAddress = string.Format("{0} <{1}>", message.From.Name, message.From.Address);

            if ((message.ToRecipients != null) && (message.ToRecipients.Count > 0))
                result.ToAddress = GetEmailAddress(message.ToRecipients);

            if ((message.CcRecipients != null) && (message.CcRecipients.Count > 0))
                result.CcAddress = GetEmailAddress(message.CcRecipients);

            if ((message.ReplyTo != null) && (message.ReplyTo.Count > 0))
                result.ReplyAddress = GetEmailAddress(message.ReplyTo);

            if (!string.IsNullOrEmpty(message.Subject))
            {
                result.Subject = message.Subject;
            }

            // The check uses the body's string form, and the body's Text is what gets copied.
            if (!string.IsNullOrEmpty(message.Body))
            {
                result.Body = message.Body.Text;
            }

            object ocontent = null;
            // An extended MAPI property is read as raw bytes and decoded as UTF-8. When
            // TryGetProperty returns false, BodyHtml stays unset; the cast expects a byte array.
            ExtendedPropertyDefinition htmlContent = new ExtendedPropertyDefinition(0x1013, MapiPropertyType.Binary);
            if (message.TryGetProperty(htmlContent, out ocontent))
            {
                result.BodyHtml = Encoding.UTF8.GetString((byte[])ocontent);
            }

            if ((message.InternetMessageHeaders != null) && (message.InternetMessageHeaders.Count > 0))
            {
                var sb = new StringBuilder();
                foreach (var header in message.InternetMessageHeaders)
                {
                    sb.AppendLine(string.Format("{0}:{1}", header.Name, header.Value));
                }

                result.Headers = sb.ToString().TrimEnd();
            }

            if (message.InternetMessageId != null)
                result.MessageID = message.InternetMessageId;

            result.DateReceived = message.DateTimeReceived.ToString();

            // Only a message flagged as having attachments has its attachments listed or saved.
            if (message.HasAttachments)
                result.Attachments = GetAttachments(message, attachFilter);

            return result;
        }

        /// <summary>
        /// Copies the same fields as the overload above except the HTML body. It lists attachment
        /// names without saving them and saves the whole message as an .eml file under destination.
        /// </summary>
        public static MessageDataset GetMessageDataset(EmailMessage message, string destination, SaveMode mode)
        {
            var result = new MessageDataset();

            if (message.From != null)
                result.FromAddress = string.Format("{0} <{1}>", message.From.Name, message.From.Address);

            if ((message.ToRecipients != null) && (message.ToRecipients.Count > 0))
                result.ToAddress = GetEmailAddress(message.ToRecipients);

            if ((message.CcRecipients != null) && (message.CcRecipients.Count > 0))
                result.CcAddress = GetEmailAddress(message.CcRecipients);

            if ((message.ReplyTo != null) && (message.ReplyTo.Count > 0))
                result.ReplyAddress = GetEmailAddress(message.ReplyTo);

            if (!string.IsNullOrEmpty(message.Subject))
            {
                result.Subject = message.Subject;
            }

            if (!string.IsNullOrEmpty(message.Body))
            {
                result.Body = message.Body.Text;
            }

            if ((message.InternetMessageHeaders != null) && (message.InternetMessageHeaders.Count > 0))
            {
                var sb = new StringBuilder();
                foreach (var header in message.InternetMessageHeaders)
                {
                    sb.AppendLine(string.Format("{0}:{1}", header.Name, header.Value));
                }

                result.Headers = sb.ToString().TrimEnd();
            }

            if (message.InternetMessageId != null)
                result.MessageID = message.InternetMessageId;

            result.DateReceived = message.DateTimeReceived.ToString();

            // This lists the names without saving any attachment, unlike the attachFilter
            // overload.
            if (message.HasAttachments)
                result.Attachments = GetAttachments(message);

            // File receives the computed path even when SaveEmail did not write it, for example
            // when the file already existed.
            result.File = SaveEmail(message, destination, mode);

            return result;
        }

        /// <summary>
        /// The file name comes from the subject; a blank subject uses the resource text instead.
        /// Each character the platform forbids in file names becomes a space, so "Plan/Budget"
        /// gives "Plan Budget.eml".
        /// </summary>
        static string SaveEmail(EmailMessage message, string destination, SaveMode mode)
        {
            string name = message.Subject;
            if (string.IsNullOrWhiteSpace(name))
            {
                name = Resources.Plugins.Email.R.NoSubject;
            }

            foreach (char c in System.IO.Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, ' ');
            }

            string file = Path.Combine(destination, name + ".eml");

            bool writeFile = false;

            // Unique writes to the path GetUniqueFileName returns. Overwrite deletes an existing
            // file first. Any other mode writes only when no file is there; otherwise the existing
            // file is kept and its path returned.
            if (mode == SaveMode.Unique)
            {
                file = GetUniqueFileName(file);
                writeFile = true;
            }
            else if (mode == SaveMode.Overwrite)
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }

                writeFile = true;
            }
            else if (!System.IO.File.Exists(file))
                writeFile = true;

            // Nothing is written when MimeContent is null, yet the path is still returned.
            // FileMode.Create creates the file or truncates an existing one.
            if(writeFile)
                if (message.MimeContent != null)
                {
                    var content = message.MimeContent;
                    using (FileStream fs = new FileStream(file, FileMode.Create))
                    {
                        fs.Write(content.Content, 0, content.Content.Length);
                    }
                }

            return file;
        }

        /// <summary>
        /// Returns one line per attachment, holding the file name it was saved under, or would be
        /// saved under.
        /// </summary>
        static string GetAttachments(Item message, AttachmentOptionsConstruct attachFilter)
        {
            var sb = new StringBuilder();
            foreach (var attachment in message.Attachments)
            {
                string name = attachment.Name;
                // A blank name is replaced by a new GUID so each attachment still gets a file
                // name.
                if (string.IsNullOrWhiteSpace(name))
                {
                    name = Guid.NewGuid().ToString();
                }

                foreach (char c in System.IO.Path.GetInvalidFileNameChars())
                {
                    name = name.Replace(c, ' ');
                }

                string path = name;

                // Without options, path stays the bare sanitised name and nothing is saved.
                if (attachFilter != null)
                {
                    path = Path.Combine(attachFilter.Destination, name);

                    // FileAttachment.Load(path) writes the attachment's content to that file; the
                    // three modes act as in SaveEmail.
                    if (attachment is FileAttachment)
                    {
                        var fileAttachment = (attachment as FileAttachment);

                        if (attachFilter.SaveAttachment)
                        {
                            if (attachFilter.Mode == SaveMode.Unique)
                            {
                                path = GetUniqueFileName(path);
                                fileAttachment.Load(path);

                            }
                            else if (attachFilter.Mode == SaveMode.Overwrite)
                            {
                                if (File.Exists(path))
                                {
                                    File.Delete(path);
                                }

                                fileAttachment.Load(path);

                            }
                            else
                            {
                                // In any mode other than Unique or Overwrite, an existing file is
                                // kept and not written again.
                                if (!System.IO.File.Exists(path))
                                    fileAttachment.Load(path);
                            }
                        }

                    }
                    else
                    {
                        // Any attachment that is not a FileAttachment comes here. The as-cast
                        // gives null for anything that is not an ItemAttachment either, so such an
                        // attachment is never loaded or written, but its name is still listed.
                        var item = (attachment as ItemAttachment);

                        if (attachFilter.SaveAttachment)
                        {
                            // ".eml" is added only when saving, so only a saved embedded item is
                            // listed with that extension.
                            path = path + ".eml";
                            bool writeFile = false;

                            if (attachFilter.Mode == SaveMode.Unique)
                            {
                                path = GetUniqueFileName(path);
                                writeFile = true;
                            }
                            else if (attachFilter.Mode == SaveMode.Overwrite)
                            {
                                if (File.Exists(path))
                                {
                                    File.Delete(path);
                                }

                                writeFile = true;
                            }
                            else if (!System.IO.File.Exists(path))
                                writeFile = true;

                            if (item != null && writeFile)
                            {
                                // Loads the embedded item's MIME content. Only an embedded
                                // EmailMessage that has MIME content is written.
                                item.Load(new PropertySet(ItemSchema.MimeContent));

                                if ((item.Item != null) && (item.Item is EmailMessage))
                                {
                                    var email = (item.Item as EmailMessage);
                                    var content = email.MimeContent;
                                    if (content != null)
                                    {
                                        using (FileStream fs = new FileStream(path, FileMode.Create))
                                        {
                                            fs.Write(content.Content, 0, content.Content.Length);
                                        }
                                    }
                                }
                            }
                        }
                    }

                }

                // GetFileName removes the destination folder. In Unique mode the listed name is
                // the one GetUniqueFileName chose.
                sb.AppendLine(Path.GetFileName(path));
            }

            // Trim removes the final line break; a message with no attachments gives "".
            return sb.ToString().Trim();
        }

        /// <summary>
        /// Lists names only and saves nothing. Null or empty names are skipped rather than replaced
        /// by GUIDs, so the list can be shorter than the attachment count.
        /// </summary>
        static string GetAttachments(Item message)
        {
            var sb = new StringBuilder();
            foreach (var attachment in message.Attachments)
            {
                string name = attachment.Name;
                if (!string.IsNullOrEmpty(name))
                    sb.AppendLine(name);
            }

            return sb.ToString().Trim();
        }

        /// <summary>
        /// Each property is read inside its own try block, so an exception on one property, such as
        /// a property that was not loaded, leaves only that field unset and the others are still
        /// filled. Values are stored as text: attendees are joined with ";" and categories with
        /// ",".
        /// </summary>
        static AppointmentDataset GetAppointmentDataset(Appointment appointment, AttachmentOptionsConstruct attachOptions)
        {
            AppointmentDataset result = new AppointmentDataset();
            try
            {
                if (!string.IsNullOrEmpty(appointment.Subject))
                {
                    result.Subject = appointment.Subject;
                }
            }
            catch { }

            try
            {
                if (!string.IsNullOrEmpty(appointment.Location))
                {
                    result.Location = appointment.Location;
                }
            }
            catch { }

            try
            {
                if (!string.IsNullOrEmpty(appointment.Body))
                {
                    result.Body = appointment.Body.Text;
                }
            }
            catch { }

            try
            {
                result.StartTime = appointment.Start.ToString();
            }
            catch { }

            try
            {
                result.EndTime = appointment.End.ToString();
            }
            catch { }

            try
            {
                result.AllDayEvent = appointment.IsAllDayEvent.ToString();
            }
            catch { }

            try
            {
                result.IsMeeting = appointment.IsMeeting.ToString();
            }
            catch { }

            try
            {
                if (appointment.Id != null)
                    result.Id = appointment.Id.ToString();
            }
            catch { }

            try
            {
                result.BusyStatus = appointment.LegacyFreeBusyStatus.ToString();
            }
            catch { }

            try
            {
                // Example: the categories Red and Blue give "Red,Blue".
                if (appointment.Categories != null && appointment.Categories.Count > 0)
                {
                    result.Categorize = string.Join(",", appointment.Categories);
                }
            }
            catch { }

            try
            {
                result.Importance = appointment.Importance.ToString();
            }
            catch { }

            try
            {
                result.Sensitivity = appointment.Sensitivity.ToString();
            }
            catch { }

            try
            {
                if (appointment.RequiredAttendees != null && appointment.RequiredAttendees.Count > 0)
                    result.RequiredAttendees = GetAttendees(appointment.RequiredAttendees);
            }
            catch { }

            try
            {
                if (appointment.OptionalAttendees != null && appointment.OptionalAttendees.Count > 0)
                    result.OptionalAttendees = GetAttendees(appointment.OptionalAttendees);
            }
            catch { }

            try
            {
                if (appointment.Resources != null && appointment.Resources.Count > 0)
                    result.Resources = GetAttendees(appointment.Resources);
            }
            catch { }

            try
            {
                // Attachments are saved as attachOptions says. An exception while saving is
                // swallowed and leaves Attachments unset, even if some files were already written.
                if (appointment.HasAttachments)
                    result.Attachments = GetAttachments(appointment, attachOptions);
            }
            catch { }

            try
            {
                result.AppointmentType = appointment.AppointmentType.ToString();
            }
            catch { }

            try
            {
                // Stored as the number of minutes, for example "15".
                result.Reminder = appointment.ReminderMinutesBeforeStart.ToString();
            }
            catch { }

            try
            {
                result.RequestResponses = appointment.IsResponseRequested.ToString();
            }
            catch { }

            try
            {
                result.AllowNewTimeProposals = appointment.AllowNewTimeProposal.ToString();
            }
            catch { }

            try
            {
                // Stored as "True" or "False", apart from the list of attachment names above.
                result.HasAttachments = appointment.HasAttachments.ToString();
            }
            catch { }

            return result;
        }

        #endregion
    }
}

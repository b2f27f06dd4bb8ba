/*
 * Turns the plugin's text-only construct objects into Exchange Web Services items: it patches
 * existing appointments, tasks and contacts by id, creates tasks and contacts in the folder named
 * by Server.CurrentFolder, and lists the mailbox folder tree. Every field arrives as a string, so
 * dates go through DateTime.Parse, numbers through Convert, enum names through
 * StringUtilities.StringToEnum and lists through Split. Create paths assign most fields outright,
 * while modify paths touch a field only when its text is non-empty, so a blank field means leave
 * it as it is. Each method ends in one server round trip, Save or Update, on the Service
 * connection shared by the partial class.
 */
using AutoMate.Plugins.Email.Constructs;
using AutoMate.Plugins.Email.Core;
using AutoMate.Utilities.v10;
using System;
using System.Collections.Generic;
using System.IO;

namespace AutoMate.Plugins.Email.Exchange
{
    public partial class ExchangeClient : IExchange
    {
        /// <summary>
        /// Modify Appointment
        /// </summary>
        private void ModifyAppointment(string itemId, AppointmentConstruct appointment)
        {
            // Bind fetches the stored appointment from the server by its id string, and the
            // managed API tracks which properties are then set, so Update sends only the fields
            // changed below.
            var appt = Microsoft.Exchange.WebServices.Data.Appointment.Bind(Service, new Microsoft.Exchange.WebServices.Data.ItemId(itemId));

            if (appt != null)
            {
                // Each field below follows one rule: null or empty text leaves the stored value
                // untouched, so a caller cannot clear a field by passing a blank.
                if (!string.IsNullOrEmpty(appointment.Subject))
                    appt.Subject = appointment.Subject;
                if (!string.IsNullOrEmpty(appointment.Location))
                    appt.Location = appointment.Location;
                // DateTime.Parse reads the text with the current culture and throws
                // FormatException on text it cannot read, which aborts the whole modify before
                // anything is sent.
                if (!string.IsNullOrEmpty(appointment.StartTime))
                    appt.Start = DateTime.Parse(appointment.StartTime);
                if (!string.IsNullOrEmpty(appointment.EndTime))
                    appt.End = DateTime.Parse(appointment.EndTime);
                // Any non-empty value other than true in any letter case, such as yes or 1, turns
                // the flag off; RequestResponses and AllowNewTimeProposals below use the same
                // rule.
                if (!string.IsNullOrEmpty(appointment.AllDayEvent))
                {
                    if (appointment.AllDayEvent.Equals("true", StringComparison.OrdinalIgnoreCase))
                        appt.IsAllDayEvent = true;
                    else
                        appt.IsAllDayEvent = false;
                }
                if (!string.IsNullOrEmpty(appointment.Body))
                    appt.Body = appointment.Body;
                // The status name goes to StringUtilities.StringToEnum with Busy passed as the
                // second argument.
                if (!string.IsNullOrEmpty(appointment.BusyStatus))
                    appt.LegacyFreeBusyStatus = StringUtilities.StringToEnum(appointment.BusyStatus, Microsoft.Exchange.WebServices.Data.LegacyFreeBusyStatus.Busy);
                // Here Reminder is a whole number of minutes before the start, such as 15; text
                // like 1.5 makes Convert.ToInt32 throw FormatException.
                if (!string.IsNullOrEmpty(appointment.Reminder))
                    appt.ReminderMinutesBeforeStart = Convert.ToInt32(appointment.Reminder);
                if (!string.IsNullOrEmpty(appointment.Importance))
                    appt.Importance = StringUtilities.StringToEnum(appointment.Importance, Microsoft.Exchange.WebServices.Data.Importance.Normal);
                if (!string.IsNullOrEmpty(appointment.Sensitivity))
                    appt.Sensitivity = StringUtilities.StringToEnum(appointment.Sensitivity, Microsoft.Exchange.WebServices.Data.Sensitivity.Normal);
                // Categories are split on commas with no trimming, so "Red, Blue" adds "Red" and "
                // Blue". They are added to the categories already on the item rather than
                // replacing them.
                if (!string.IsNullOrWhiteSpace(appointment.Categorize))
                {
                    foreach (string s in appointment.Categorize.Split(','))
                        appt.Categories.Add(s);
                }
                if (!string.IsNullOrEmpty(appointment.Attachments))
                {
                    // Attachment paths are separated by semicolons. The file-name part may hold
                    // wildcards, so reports\*.pdf attaches every matching file, and a pattern that
                    // matches nothing adds no attachment.
                    foreach (string filename in appointment.Attachments.Split(';'))
                    {
                        // Path.GetDirectoryName returns an empty string for a bare file name, and
                        // Directory.GetFiles rejects an empty path, so every entry must include a
                        // folder.
                        string[] fileArray = Directory.GetFiles(Path.GetDirectoryName(filename), Path.GetFileName(filename));
                        foreach (string file in fileArray)
                            appt.Attachments.AddFileAttachment(file);
                    }
                }
                // Attendees are split on semicolons without trimming and added to those already on
                // the meeting; optional attendees and resources below work the same way.
                if (!string.IsNullOrWhiteSpace(appointment.RequiredAttendees))
                {
                    foreach (string attendee in appointment.RequiredAttendees.Split(';'))
                        appt.RequiredAttendees.Add(attendee);
                }
                if (!string.IsNullOrWhiteSpace(appointment.OptionalAttendees))
                {
                    foreach (string attendee in appointment.OptionalAttendees.Split(';'))
                        appt.OptionalAttendees.Add(attendee);
                }
                if (!string.IsNullOrWhiteSpace(appointment.Resources))
                {
                    foreach (string resource in appointment.Resources.Split(';'))
                        appt.Resources.Add(resource);
                }
                if (!string.IsNullOrEmpty(appointment.RequestResponses))
                {
                    if (appointment.RequestResponses.Equals("true", StringComparison.OrdinalIgnoreCase))
                        appt.IsResponseRequested = true;
                    else
                        appt.IsResponseRequested = false;
                }
                if (!string.IsNullOrEmpty(appointment.AllowNewTimeProposals))
                {
                    if (appointment.AllowNewTimeProposals.Equals("true", StringComparison.OrdinalIgnoreCase))
                        appt.AllowNewTimeProposal = true;
                    else
                        appt.AllowNewTimeProposal = false;
                }
                // AlwaysOverwrite writes these values even if the item changed on the server after
                // Bind. SendToAllAndSaveCopy sends the updated meeting to every attendee and keeps
                // a copy in Sent Items.
                appt.Update(Microsoft.Exchange.WebServices.Data.ConflictResolutionMode.AlwaysOverwrite, Microsoft.Exchange.WebServices.Data.SendInvitationsOrCancellationsMode.SendToAllAndSaveCopy);
            }
        }

        /// <summary>
        /// Create a Task
        /// </summary>
        private string CreateTask(TaskConstruct task)
        {
            // The task is built locally against Service and exists on the server only after Save
            // below.
            Microsoft.Exchange.WebServices.Data.Task newTask = new Microsoft.Exchange.WebServices.Data.Task(Service);

            // Subject, Body, Mileage and BillingInformation are assigned as given, with no
            // emptiness check, unlike the guarded assignments in ModifyTask.
            newTask.Subject = task.Subject;
            newTask.Status = StringUtilities.StringToEnum(task.Status, Microsoft.Exchange.WebServices.Data.TaskStatus.NotStarted);
            // StartDate and DueDate are parsed unchecked, so both must be present and readable; a
            // null value makes DateTime.Parse throw ArgumentNullException.
            newTask.StartDate = DateTime.Parse(task.StartDate);
            newTask.DueDate = DateTime.Parse(task.DueDate);
            newTask.Body = task.Body;

            // Unlike the appointment reminder, which counts minutes, a task reminder is an
            // absolute date and time. Setting one also turns IsReminderSet on.
            if (!string.IsNullOrEmpty(task.Reminder))
            {
                newTask.IsReminderSet = true;
                newTask.ReminderDueBy = DateTime.Parse(task.Reminder);
            }
            // PercentComplete is parsed as a double with the current culture, so both 50 and 50.5
            // are accepted.
            if (!string.IsNullOrEmpty(task.PercentComplete))
                newTask.PercentComplete = Convert.ToDouble(task.PercentComplete);

            // Importance and Sensitivity always go to StringToEnum, even when empty, with Normal
            // passed as the second argument.
            newTask.Importance = StringUtilities.StringToEnum(task.Importance, Microsoft.Exchange.WebServices.Data.Importance.Normal);
            newTask.Sensitivity = StringUtilities.StringToEnum(task.Sensitivity, Microsoft.Exchange.WebServices.Data.Sensitivity.Normal);

            if (!string.IsNullOrWhiteSpace(task.Categorize))
            {
                foreach (string s in task.Categorize.Split(','))
                    newTask.Categories.Add(s);
            }
            if (!string.IsNullOrEmpty(task.Attachments))
            {
                foreach (string filename in task.Attachments.Split(';'))
                {
                    string[] fileArray = Directory.GetFiles(Path.GetDirectoryName(filename), Path.GetFileName(filename));
                    foreach (string file in fileArray)
                        newTask.Attachments.AddFileAttachment(file);
                }
            }
            // Each semicolon-separated name in To is added, untrimmed, to the task's Contacts
            // collection.
            if (!string.IsNullOrWhiteSpace(task.To))
            {
                foreach (string t in task.To.Split(';'))
                    newTask.Contacts.Add(t);
            }
            // TotalWork and ActualWork take whole numbers; decimal or non-numeric text throws
            // FormatException before Save.
            if (!string.IsNullOrEmpty(task.TotalWork))
                newTask.TotalWork = Convert.ToInt32(task.TotalWork);
            if (!string.IsNullOrEmpty(task.ActualWork))
                newTask.ActualWork = Convert.ToInt32(task.ActualWork);
            // Companies are split on commas, unlike the semicolon lists used for contacts and
            // attachments.
            if (!string.IsNullOrWhiteSpace(task.Company))
            {
                foreach (string s in task.Company.Split(','))
                    newTask.Companies.Add(s);
            }
            newTask.Mileage = task.Mileage;
            newTask.BillingInformation = task.BillingInformation;

            // The target folder is resolved at save time from the path held in
            // Server.CurrentFolder, so that path must already be set when this runs.
            var parentFolderId = GetFolderIdFromPath(Server.CurrentFolder);

            newTask.Save(parentFolderId);
            // Id is read only after Save, because the server assigns it during the save.
            return newTask.Id.ToString();
        }

        /// <summary>
        /// Update an existing Task
        /// </summary>
        private void ModifyTask(string itemId, TaskConstruct task)
        {
            // Fields below are applied only when given, following the same blank-means-unchanged
            // rule as ModifyAppointment.
            var update = Microsoft.Exchange.WebServices.Data.Task.Bind(Service, new Microsoft.Exchange.WebServices.Data.ItemId(itemId));

            if (!string.IsNullOrEmpty(task.Subject))
                update.Subject = task.Subject;
            if (!string.IsNullOrEmpty(task.Status))
                update.Status = StringUtilities.StringToEnum(task.Status, Microsoft.Exchange.WebServices.Data.TaskStatus.NotStarted);
            if (!string.IsNullOrEmpty(task.StartDate))
                update.StartDate = DateTime.Parse(task.StartDate);
            if (!string.IsNullOrEmpty(task.DueDate))
                update.DueDate = DateTime.Parse(task.DueDate);
            if (!string.IsNullOrEmpty(task.Body))
                update.Body = task.Body;
            if (!string.IsNullOrEmpty(task.Reminder))
            {
                // Giving a reminder turns it on, but a blank reminder never turns an existing one
                // off.
                update.IsReminderSet = true;
                update.ReminderDueBy = DateTime.Parse(task.Reminder);
            }
            if (!string.IsNullOrEmpty(task.PercentComplete))
                update.PercentComplete = Convert.ToDouble(task.PercentComplete);
            if (!string.IsNullOrEmpty(task.Importance))
                update.Importance = StringUtilities.StringToEnum(task.Importance, Microsoft.Exchange.WebServices.Data.Importance.Normal);
            if (!string.IsNullOrEmpty(task.Sensitivity))
                update.Sensitivity = StringUtilities.StringToEnum(task.Sensitivity, Microsoft.Exchange.WebServices.Data.Sensitivity.Normal);
            if (!string.IsNullOrWhiteSpace(task.Categorize))
            {
                foreach (string s in task.Categorize.Split(','))
                    update.Categories.Add(s);
            }
            if (!string.IsNullOrEmpty(task.Attachments))
            {
                foreach (string filename in task.Attachments.Split(';'))
                {
                    string[] fileArray = Directory.GetFiles(Path.GetDirectoryName(filename), Path.GetFileName(filename));
                    foreach (string file in fileArray)
                        update.Attachments.AddFileAttachment(file);
                }
            }
            if (!string.IsNullOrWhiteSpace(task.To))
            {
                foreach (string t in task.To.Split(';'))
                    update.Contacts.Add(t);
            }
            if (!string.IsNullOrEmpty(task.TotalWork))
                update.TotalWork = Convert.ToInt32(task.TotalWork);
            if (!string.IsNullOrEmpty(task.ActualWork))
                update.ActualWork = Convert.ToInt32(task.ActualWork);
            if (!string.IsNullOrWhiteSpace(task.Company))
            {
                foreach (string s in task.Company.Split(','))
                    update.Companies.Add(s);
            }
            // Mileage and BillingInformation use a whitespace check, so a value of only spaces
            // also leaves them unchanged, unlike the empty-only checks above.
            if (!string.IsNullOrWhiteSpace(task.Mileage))
                update.Mileage = task.Mileage;
            if (!string.IsNullOrWhiteSpace(task.BillingInformation))
                update.BillingInformation = task.BillingInformation;

            // AutoResolve, unlike the AlwaysOverwrite used for appointments, lets the server
            // resolve conflicts with changes made since Bind instead of forcing these values.
            update.Update(Microsoft.Exchange.WebServices.Data.ConflictResolutionMode.AutoResolve);
        }

        /// <summary>
        /// Create a new Contact
        /// </summary>
        private string CreateContact(ContactConstruct contact)
        {
            // Names, body and the detail fields are copied as given, with no emptiness check.
            Microsoft.Exchange.WebServices.Data.Contact newContact = new Microsoft.Exchange.WebServices.Data.Contact(Service);
            newContact.GivenName = contact.First;
            newContact.MiddleName = contact.Middle;
            newContact.Surname = contact.Last;
            // File-as is fixed to surname then given name, so Last A and First B file as "A, B"
            // whatever the input.
            newContact.FileAsMapping = Microsoft.Exchange.WebServices.Data.FileAsMapping.SurnameCommaGivenName;
            newContact.Body = contact.Body;

            if (!string.IsNullOrEmpty(contact.Email))
            {
                // i counts slots. The key enum is cast from 0, 1 and 2, and the loop stops once i
                // passes 2, so at most three addresses are kept; from a;b;c;d, d is dropped.
                int i = 0;

                foreach (var emailAddress in contact.Email.Split(';'))
                {
                    // i++ yields its value before incrementing, so the first address goes to key 0
                    // and i is already 1 when the check below runs.
                    newContact.EmailAddresses[(Microsoft.Exchange.WebServices.Data.EmailAddressKey)i++] = new Microsoft.Exchange.WebServices.Data.EmailAddress(emailAddress);
                    if (i > 2)
                        break;
                }
            }

            if (!string.IsNullOrEmpty(contact.ImAddress))
            {
                int i = 0;

                // IM addresses follow the same three-slot rule as email addresses.
                foreach (var imAddress in contact.ImAddress.Split(';'))
                {
                    newContact.ImAddresses[(Microsoft.Exchange.WebServices.Data.ImAddressKey)i++] = imAddress;
                    if (i > 2)
                        break;
                }
            }

            // Each phone number goes into its own fixed key, and only when given.
            if (!string.IsNullOrEmpty(contact.BusinessPhone))
                newContact.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.BusinessPhone] = contact.BusinessPhone;
            if (!string.IsNullOrEmpty(contact.HomePhone))
                newContact.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.HomePhone] = contact.HomePhone;
            if (!string.IsNullOrEmpty(contact.MobilePhone))
                newContact.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.MobilePhone] = contact.MobilePhone;
            if (!string.IsNullOrEmpty(contact.BusinessFax))
                newContact.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.BusinessFax] = contact.BusinessFax;
            
            // On create the address entry is always written, even when every part is null, into
            // the slot chosen from AddressType with Business passed as the second argument.
            Microsoft.Exchange.WebServices.Data.PhysicalAddressEntry addressEntry = new Microsoft.Exchange.WebServices.Data.PhysicalAddressEntry();
            addressEntry.Street = contact.Street;
            addressEntry.City = contact.City;
            addressEntry.State = contact.State;
            addressEntry.PostalCode = contact.ZIPOrPostalCode;
            addressEntry.CountryOrRegion = contact.CountryOrRegion;
            var type = StringUtilities.StringToEnum(contact.AddressType, Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Business);
            newContact.PhysicalAddresses[type] = addressEntry;

            newContact.CompanyName = contact.Company;
            newContact.AssistantName = contact.AssistantName;
            newContact.Department = contact.Department;
            newContact.JobTitle = contact.JobTitle;
            newContact.Manager = contact.ManagerName;
            newContact.OfficeLocation = contact.Office;
            newContact.Profession = contact.Profession;
            newContact.SpouseName = contact.Spouse;
            newContact.BusinessHomePage = contact.WebPage;
            newContact.NickName = contact.NickName;

            // Birthday and Anniversary are skipped when blank or whitespace; any other text must
            // parse as a date, or the whole create throws before Save.
            if (!string.IsNullOrWhiteSpace(contact.Birthday))
                newContact.Birthday = DateTime.Parse(contact.Birthday);

            if (!string.IsNullOrWhiteSpace(contact.Anniversary))
                newContact.WeddingAnniversary = DateTime.Parse(contact.Anniversary);

            if (!string.IsNullOrWhiteSpace(contact.Categorize))
            {
                foreach (string s in contact.Categorize.Split(','))
                    newContact.Categories.Add(s);
            }

            // As in CreateTask, the folder comes from Server.CurrentFolder, and the id is read
            // after Save assigns it.
            var parentFolderId = GetFolderIdFromPath(Server.CurrentFolder);
            newContact.Save(parentFolderId);

            return newContact.Id.ToString();
        }

        /// <summary>
        /// Modify an existing contact
        /// </summary>
        private void ModifyContact(string itemId, ContactConstruct contact)
        {
            // The stored contact is bound from the server so that Update changes only the fields
            // set below.
            var update = Microsoft.Exchange.WebServices.Data.Contact.Bind(Service, new Microsoft.Exchange.WebServices.Data.ItemId(itemId));

            if (!string.IsNullOrEmpty(contact.First))
                update.GivenName = contact.First;
            if (!string.IsNullOrEmpty(contact.Middle))
                update.MiddleName = contact.Middle;
            if (!string.IsNullOrEmpty(contact.Last))
                update.Surname = contact.Last;
            if (!string.IsNullOrEmpty(contact.Body))
                update.Body = contact.Body;
            if (!string.IsNullOrEmpty(contact.Email))
            {
                // Email and IM slots are overwritten in order from slot 0, so giving one address
                // replaces only the first slot and leaves the second and third as stored.
                int i = 0;

                foreach (var emailAddress in contact.Email.Split(';'))
                {
                    update.EmailAddresses[(Microsoft.Exchange.WebServices.Data.EmailAddressKey)i++] = new Microsoft.Exchange.WebServices.Data.EmailAddress(emailAddress);
                    if (i > 2)
                        break;
                }
            }

            if (!string.IsNullOrEmpty(contact.ImAddress))
            {
                int i = 0;

                foreach (var imAddress in contact.ImAddress.Split(';'))
                {
                    update.ImAddresses[(Microsoft.Exchange.WebServices.Data.ImAddressKey)i++] = imAddress;
                    if (i > 2)
                        break;
                }
            }

            if (!string.IsNullOrEmpty(contact.BusinessPhone))
            {
                update.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.BusinessPhone] = contact.BusinessPhone;
            }
            if (!string.IsNullOrEmpty(contact.HomePhone))
                update.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.HomePhone] = contact.HomePhone;
            if (!string.IsNullOrEmpty(contact.MobilePhone))
                update.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.MobilePhone] = contact.MobilePhone;
            if (!string.IsNullOrEmpty(contact.BusinessFax))
                update.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.BusinessFax] = contact.BusinessFax;

            // Like the other fields in this method, the address stays as it is when no part of it
            // is given; when any part is, the whole entry is written, blank parts included.
            Microsoft.Exchange.WebServices.Data.PhysicalAddressEntry addressEntry = new Microsoft.Exchange.WebServices.Data.PhysicalAddressEntry();
            addressEntry.Street = contact.Street;
            addressEntry.City = contact.City;
            addressEntry.State = contact.State;
            addressEntry.PostalCode = contact.ZIPOrPostalCode;
            addressEntry.CountryOrRegion = contact.CountryOrRegion;
            // When AddressType is missing or not a PhysicalAddressKey name, the Business slot is
            // used, so address parts given without a type write over the business address.
            var type = StringUtilities.StringToEnum(contact.AddressType, Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Business);
            // In C#, null parts concatenate as empty strings, so this test passes when any one
            // part has text; setting only City, for example, gives a non-empty result.
            if (!string.IsNullOrEmpty(contact.Street + contact.City + contact.State + contact.ZIPOrPostalCode + contact.CountryOrRegion))
                update.PhysicalAddresses[type] = addressEntry;

            if (!string.IsNullOrEmpty(contact.Company))
                update.CompanyName = contact.Company;
            if (!string.IsNullOrEmpty(contact.AssistantName))
                update.AssistantName = contact.AssistantName;
            if (!string.IsNullOrEmpty(contact.Department))
                update.Department = contact.Department;
            if (!string.IsNullOrEmpty(contact.JobTitle))
                update.JobTitle = contact.JobTitle;
            if (!string.IsNullOrEmpty(contact.ManagerName))
                update.Manager = contact.ManagerName;
            if (!string.IsNullOrEmpty(contact.Office))
                update.OfficeLocation = contact.Office;
            if (!string.IsNullOrEmpty(contact.Profession))
                update.Profession = contact.Profession;
            if (!string.IsNullOrEmpty(contact.Spouse))
                update.SpouseName = contact.Spouse;
            if (!string.IsNullOrEmpty(contact.NickName))
                update.NickName = contact.NickName;
            if (!string.IsNullOrWhiteSpace(contact.Birthday))
                update.Birthday = DateTime.Parse(contact.Birthday);
            if (!string.IsNullOrWhiteSpace(contact.Anniversary))
                update.WeddingAnniversary = DateTime.Parse(contact.Anniversary);
            // Categories are appended to the stored list rather than replacing it.
            if (!string.IsNullOrWhiteSpace(contact.Categorize))
            {
                foreach (string s in contact.Categorize.Split(','))
                    update.Categories.Add(s);
            }

            // Uses the same AutoResolve conflict mode as ModifyTask.
            update.Update(Microsoft.Exchange.WebServices.Data.ConflictResolutionMode.AutoResolve);
        }

        /// <summary>
        /// Get Exchange Folders
        /// </summary>
        public List<string> GetFolders()
        {
            // GetSubFolders fills this one list in place across all six calls, so entries appear
            // in the order the roots are walked.
            var results = new List<string>();

            // A FolderId built from a WellKnownFolderName needs no server lookup. Its
            // FolderName.ToString() gives a label such as Inbox, which GetSubFolders receives as
            // its second argument.
            var inbox = new Microsoft.Exchange.WebServices.Data.FolderId(Microsoft.Exchange.WebServices.Data.WellKnownFolderName.Inbox);
            GetSubFolders(inbox, inbox.FolderName.ToString(), results);

            var contacts = new Microsoft.Exchange.WebServices.Data.FolderId(Microsoft.Exchange.WebServices.Data.WellKnownFolderName.Contacts);
            GetSubFolders(contacts, contacts.FolderName.ToString(), results);

            var calendar = new Microsoft.Exchange.WebServices.Data.FolderId(Microsoft.Exchange.WebServices.Data.WellKnownFolderName.Calendar);
            GetSubFolders(calendar, calendar.FolderName.ToString(), results);

            var sentItems = new Microsoft.Exchange.WebServices.Data.FolderId(Microsoft.Exchange.WebServices.Data.WellKnownFolderName.SentItems);
            GetSubFolders(sentItems, sentItems.FolderName.ToString(), results);

            var deletedItems = new Microsoft.Exchange.WebServices.Data.FolderId(Microsoft.Exchange.WebServices.Data.WellKnownFolderName.DeletedItems);
            GetSubFolders(deletedItems, deletedItems.FolderName.ToString(), results);

            var tasks = new Microsoft.Exchange.WebServices.Data.FolderId(Microsoft.Exchange.WebServices.Data.WellKnownFolderName.Tasks);
            GetSubFolders(tasks, tasks.FolderName.ToString(), results);

            // The list holds the entries from the six walks in fixed order: Inbox, Contacts,
            // Calendar, SentItems, DeletedItems, Tasks.
            return results;
        }
    }
}

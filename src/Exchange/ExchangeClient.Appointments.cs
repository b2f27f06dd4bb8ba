using AutoMate.Core;
using AutoMate.Plugins.Email.Constructs;
using AutoMate.Plugins.Email.Core;
using AutoMate.Plugins.Email.Datasets;
using AutoMate.Plugins.Email.Filters;
using AutoMate.Resources.Plugins.Email;
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AutoMate.Plugins.Email.Exchange
{
    public partial class ExchangeClient : IExchange
    {
        /// <summary>
        /// Fetches the specified Message from Exchange
        /// </summary>
        /// <param name="messageID">Message ID to filter by</param>
        /// <param name="removeMail">Indicates if the message should be deleted from Mailbox</param>
        /// <param name="attachFilter">Attachment filter options</param>
        /// <returns>MessageDataset object</returns>
        public MessageDataset GetSingleMessages(string messageID, bool removeMail, AttachmentOptionsConstruct attachFilter)
        {
            // Extended MAPI property requested in binary form. It is added only to the second
            // property set so that a failing request can be retried without it.
            ExtendedPropertyDefinition htmlContent = new ExtendedPropertyDefinition(4115, MapiPropertyType.Binary);
            List<PropertyDefinitionBase> props = new List<PropertyDefinitionBase>();
            props.Add(ItemSchema.InternetMessageHeaders);
            props.Add(EmailMessageSchema.From);
            props.Add(ItemSchema.Subject);
            props.Add(EmailMessageSchema.CcRecipients);
            props.Add(EmailMessageSchema.ToRecipients);
            props.Add(EmailMessageSchema.ReplyTo);
            props.Add(ItemSchema.DateTimeReceived);
            props.Add(EmailMessageSchema.InternetMessageId);
            props.Add(ItemSchema.Body);
            props.Add(ItemSchema.Attachments);
            props.Add(ItemSchema.HasAttachments);
            props.Add(EmailMessageSchema.IsRead);
            // Two property sets built from the same list. The first is taken before the extended
            // property is appended, so it holds everything except that property.
            var propertySetWithoutHtmlContent = new PropertySet(props.ToArray());
            // Ask for a plain-text body in place of HTML, so the dataset receives readable text.
            propertySetWithoutHtmlContent.RequestedBodyType = BodyType.Text;

            props.Add(htmlContent);
            var propertySetWithHtmlContent = new PropertySet(props.ToArray());
            propertySetWithHtmlContent.RequestedBodyType = BodyType.Text;

            MessageDataset msgData = null;
            FolderId folid = GetFolderIdFromPath(Server.CurrentFolder);
            int offset = 0;
            bool moreMessages = true;
            while (moreMessages)
            {
                // The search view returns only IDs and the received date, which keeps each page
                // small. The full properties are loaded per item by the Bind calls below.
                ItemView view = new ItemView(pageSize, offset) { PropertySet = new PropertySet(BasePropertySet.IdOnly, new PropertyDefinitionBase[] { ItemSchema.DateTimeReceived }), OrderBy = { { ItemSchema.DateTimeReceived, SortDirection.Descending } } };
                FindItemsResults<Item> mailItems = null;

                // Matches on the Internet Message-ID header, not on the server-side item ID.
                SearchFilter.IsEqualTo queryFilter = new SearchFilter.IsEqualTo(EmailMessageSchema.InternetMessageId, messageID);
                mailItems = Service.FindItems(folid, queryFilter, view);

                foreach (var item in mailItems.Items)
                {
                    EmailMessage emailMessageResult = null;

                    try
                    {
                        // Try the richer property set first. If the bind fails, for example
                        // because the extended property can't be returned for this item, bind
                        // again without it so the message is still read.
                        emailMessageResult = EmailMessage.Bind(Service, item.Id, propertySetWithHtmlContent);
                    }
                    catch
                    {
                        emailMessageResult = EmailMessage.Bind(Service, item.Id, propertySetWithoutHtmlContent);
                    }

                    // When more than one item matches, each one overwrites msgData, so the last
                    // item bound is returned. With no match, null is returned.
                    msgData = GetMessageDataset(emailMessageResult, attachFilter);

                    // The dataset is built before the delete, so its content comes from the bound
                    // copy.
                    if (removeMail)
                       emailMessageResult.Delete(DeleteMode.MoveToDeletedItems);

                }
                if (!mailItems.MoreAvailable)
                    moreMessages = false;
                // Move to the next page only while the server reports more results. This avoids an
                // extra empty request after the last page. Removed messages leave the view, so the
                // next page then starts at the same offset.
                if (moreMessages && !removeMail)
                    offset += pageSize;
            }

            return msgData;
        }

        /// <summary>
        /// Deletes All Messages as according to filter
        /// </summary>
        public void DeleteAllMessages(MessageFilter msgFilter)
        {

            // Offset is never advanced here. Each deleted item leaves the view, so every new query
            // at offset 0 returns the next unprocessed page. The loop ends once the server reports
            // nothing more available.
            int offset = 0;
            bool moreMessages = true;
            FolderId folId = GetFolderIdFromPath(Server.CurrentFolder);

            while (moreMessages)
            {
                ItemView view = new ItemView(pageSize, offset) { PropertySet = new PropertySet(BasePropertySet.IdOnly, new PropertyDefinitionBase[] { ItemSchema.DateTimeReceived }), OrderBy = { { ItemSchema.DateTimeReceived, SortDirection.Descending } } };
                FindItemsResults<Item> mailItems = null;
                // Three ways to select messages. With no filter, every item in the folder.
                // Otherwise a non-empty query string takes precedence over the structured filter
                // fields.
                if (!msgFilter.UseFilter)
                {
                    mailItems = Service.FindItems(folId, view);
                }
                else
                {
                    if (!string.IsNullOrEmpty(msgFilter.QueryString))
                    {
                        mailItems = Service.FindItems(folId, msgFilter.QueryString, view);
                    }
                    else
                    {
                        SearchFilter filter = GetSearchFilter(msgFilter);
                        mailItems = Service.FindItems(folId, filter, view);
                    }
                }

                foreach (var item in mailItems.Items)
                {
                    // Deleted items are moved to Deleted Items, so they can still be recovered
                    // from there.
                    item.Delete(DeleteMode.MoveToDeletedItems);
                }

                if (!mailItems.MoreAvailable)
                    moreMessages = false;
            }
        }

        /// <summary>
        /// Delete a specific Messages according to the ID given
        /// </summary>
        /// <param name="messageID">Message ID filter criteria</param>
        public void DeleteSingleMessages(string messageID)
        {

            // Offset stays at 0 for the same reason as in DeleteAllMessages: deleted items drop
            // out of the next query's results.
            int offset = 0;
            bool moreMessages = true;
            FolderId folId = GetFolderIdFromPath(Server.CurrentFolder);

            while (moreMessages)
            {
                ItemView view = new ItemView(pageSize, offset) { PropertySet = new PropertySet(BasePropertySet.IdOnly, new PropertyDefinitionBase[] { ItemSchema.DateTimeReceived }), OrderBy = { { ItemSchema.DateTimeReceived, SortDirection.Descending } } };
                FindItemsResults<Item> mailItems = null;


                SearchFilter.IsEqualTo queryFilter = new SearchFilter.IsEqualTo(EmailMessageSchema.InternetMessageId, messageID);
                mailItems = Service.FindItems(folId, queryFilter, view);

                foreach (var item in mailItems.Items)
                {
                    item.Delete(DeleteMode.MoveToDeletedItems);
                }

                if (!mailItems.MoreAvailable)
                    moreMessages = false;
            }
        }

        /// <summary>
        /// Creates an appointment in the calendar
        /// </summary>
        /// <param name="appointmentProperties">Appointment properties to create the appointment from</param>
        /// <returns>Id of the created exchange item</returns>
        public string CreateAppointment(List<AutoMate.Plugins.Email.Data.Property> appointmentProperties)
        {
            // Maps the workflow's generic property list onto a typed construct, then uses the
            // construct overload to do the work.
            AppointmentConstruct exchangeConstruct = new AppointmentConstruct();
            GetExchangeConstruct(appointmentProperties, exchangeConstruct);
            return CreateAppointment(exchangeConstruct);
        }

        /// <summary>
        /// Modify an Appointment in the calendar
        /// </summary>
        /// <param name="itemId">Id of the appointment item to be modified</param>
        /// <param name="appointmentProperties">Updated Appointment properties</param>
        public void ModifyAppointment(string itemId, List<AutoMate.Plugins.Email.Data.Property> appointmentProperties)
        {
            // Same mapping as CreateAppointment, but the construct is applied to the existing item
            // with the given ID.
            AppointmentConstruct exchangeConstruct = new AppointmentConstruct();
            GetExchangeConstruct(appointmentProperties, exchangeConstruct);
            ModifyAppointment(itemId, exchangeConstruct);
        }

        /// <summary>
        /// Fetches Appointments in the calendar by appointment properties
        /// </summary>
        /// <param name="appointmentProperties">Appointment filters</param>
        /// <param name="queryString">Equal to query string</param>
        /// <param name="attachFilter">Attachment filter options</param>
        /// <returns>AppointmentDataset</returns>
        public List<AppointmentDataset> GetAppointments(List<AutoMate.Plugins.Email.Data.Property> appointmentProperties, string queryString, AttachmentOptionsConstruct attachFilter)
        {
            // FirstClassProperties with a text body is the set loaded for each matched
            // appointment. The search view itself carries only IDs.
            var propSet = new PropertySet(BasePropertySet.FirstClassProperties);
            propSet.RequestedBodyType = BodyType.Text;

            List<AppointmentDataset> appointments = new List<AppointmentDataset>();

            // The filter is built once from the properties and reused for every page.
            SearchFilter appointmentFilter = GetAppointmentSearchFilter(appointmentProperties);
            FolderId folId = GetFolderIdFromPath(Server.CurrentFolder);
            int offset = 0;
            bool moreAppointments = true;

            while (moreAppointments)
            {
                // Appointments are paged newest-created first. Messages, by contrast, are ordered
                // by received date.
                var view = new ItemView(pageSize, offset) { PropertySet = new PropertySet(BasePropertySet.IdOnly, new PropertyDefinitionBase[] { ItemSchema.DateTimeCreated }), OrderBy = { { ItemSchema.DateTimeCreated, SortDirection.Descending } } };

                FindItemsResults<Item> findResults = GetFindItemsResults(queryString, appointmentFilter, view, folId);

                foreach (var result in findResults.Items)
                {
                    // Each result is re-bound because the search view returned only the item ID
                    // and the creation date.
                    Appointment appointment = Appointment.Bind(Service, result.Id, propSet);
                    appointments.Add(GetAppointmentDataset(appointment, attachFilter));
                }

                // Recurrence expansion runs only when a recurrence construct is supplied and its
                // flag is set, and only with the first page, since it does not depend on the page.
                // A null construct means none is wanted.
                bool reOccurence = false;
                if (attachFilter.ReOcurrenceConstruct != null)
                {
                    reOccurence = attachFilter.ReOcurrenceConstruct.ReOcurrence;
                }

                if (reOccurence && offset == 0)
                {
                    // DateTime.Parse uses the current culture and throws FormatException on text
                    // it cannot read. The start and end strings must therefore be valid dates
                    // whenever recurrence is enabled.
                    DateTime startDate = DateTime.Parse(attachFilter.ReOcurrenceConstruct.StartDate);
                    DateTime endDate = DateTime.Parse(attachFilter.ReOcurrenceConstruct.EndDate);

                    // A CalendarView expands recurring series into individual occurrences between
                    // the two dates. A plain item search cannot return these occurrences.
                    var calView = new CalendarView(startDate, endDate);
                    // This search always uses the default Calendar folder, not
                    // Server.CurrentFolder.
                    var appointmentCollection = Service.FindItems(WellKnownFolderName.Calendar, calView);

                    foreach (var result in appointmentCollection.Items)
                    {
                        var appointment = result as Appointment;
                        // Only generated occurrences are checked against the properties.
                        // Exceptions, meaning modified occurrences, are skipped, and single or
                        // master items fall through without being added.
                        if (appointment.AppointmentType == AppointmentType.Occurrence)
                        {
                            // This filter check evaluates the properties against
                            // one appointment in memory, since these results do not come from a
                            // server-side filter.
                            if (MatchesAppointmentFilter(appointmentProperties, appointment))
                            {
                                var recurAppointment = Appointment.Bind(Service, result.Id, propSet);
                                appointments.Add(GetAppointmentDataset(recurAppointment, attachFilter));
                            }
                        }
                        else if (appointment.AppointmentType == (AppointmentType.Exception))
                        {
                            continue;
                        }
                    }
                }

                if (!findResults.MoreAvailable)
                    moreAppointments = false;

                if (moreAppointments)
                    offset += pageSize;
            }

            return appointments;
        }

        /// <summary>
        /// Deletes the specified appointments in the calendar
        /// </summary>
        /// <param name="appointmentProperties">Appointment filters</param>
        /// <param name="queryString">Equal to query string</param>
        /// <param name="cancelAppointment">Cancel the appointment instead of deletion</param>
        /// <param name="cancelMessage">Cancellation message</param>
        /// <returns>List of AppointmentDataset</returns>
        public List<AppointmentDataset> DeleteAppointments(List<AutoMate.Plugins.Email.Data.Property> appointmentProperties, string queryString, bool cancelAppointment, string cancelMessage)
        {
            // Loaded before any change, so the returned details describe the appointment as it
            // was.
            var propSet = new PropertySet(BasePropertySet.FirstClassProperties);
            propSet.RequestedBodyType = BodyType.Text;

            List<AppointmentDataset> appointments = new List<AppointmentDataset>();

            SearchFilter appointmentFilter = GetAppointmentSearchFilter(appointmentProperties);
            FolderId folId = GetFolderIdFromPath(Server.CurrentFolder);
            // Deleted items leave the view, so every request starts at offset 0.
            int offset = 0;
            bool moreAppointments = true;

            while (moreAppointments)
            {
                var view = new ItemView(pageSize, offset) { PropertySet = new PropertySet(BasePropertySet.IdOnly, new PropertyDefinitionBase[] { ItemSchema.DateTimeCreated }), OrderBy = { { ItemSchema.DateTimeCreated, SortDirection.Descending } } };
                FindItemsResults<Item> findResults = GetFindItemsResults(queryString, appointmentFilter, view, folId);

                foreach (var result in findResults.Items)
                {
                    Appointment appointment = Appointment.Bind(Service, result.Id, propSet);
                    // The dataset is captured before the cancel or delete, because the item
                    // changes or is gone afterwards. Passing null for the attachment filter means
                    // no attachment options are applied.
                    appointments.Add(GetAppointmentDataset(appointment, null));
                    if (cancelAppointment)
                    {
                        // Cancelling sends the cancellation text to the attendees.
                        appointment.CancelMeeting(cancelMessage);
                    }
                    else
                    {
                        // Plain delete still sends cancellations to all attendees, and the item
                        // goes to Deleted Items.
                        appointment.Delete(DeleteMode.MoveToDeletedItems,SendCancellationsMode.SendOnlyToAll);
                    }
                }

                if (!findResults.MoreAvailable)
                    moreAppointments = false;
            }

            return appointments;
        }

        /// <summary>
        /// Moves the specified appointments in the calendar to another folder
        /// </summary>
        /// <param name="appointmentProperties">Appointment filters</param>
        /// <param name="queryString">Equal to query string</param>
        /// <param name="destinationFolder">Destination folder to move to</param>
        /// <returns>List of AppointmentDataset</returns>
        public List<AppointmentDataset> MoveAppointments(List<AutoMate.Plugins.Email.Data.Property> appointmentProperties, string queryString, string destinationFolder)
        {
            var propSet = new PropertySet(BasePropertySet.FirstClassProperties);
            propSet.RequestedBodyType = BodyType.Text;

            List<AppointmentDataset> appointments = new List<AppointmentDataset>();

            // The destination is resolved before the loop, so an invalid folder path fails before
            // any appointment is moved.
            FolderId destFolderId = GetFolderIdFromPath(destinationFolder);
            SearchFilter appointmentFilter = GetAppointmentSearchFilter(appointmentProperties);
            FolderId folId = GetFolderIdFromPath(Server.CurrentFolder);
            // Moved items leave the view, so every request starts at offset 0, unless they are
            // moved into the searched folder itself.
            int offset = 0;
            bool moreAppointments = true;

            while (moreAppointments)
            {
                var view = new ItemView(pageSize, offset) { PropertySet = new PropertySet(BasePropertySet.IdOnly, new PropertyDefinitionBase[] { ItemSchema.DateTimeCreated }), OrderBy = { { ItemSchema.DateTimeCreated, SortDirection.Descending } } };
                FindItemsResults<Item> findResults = GetFindItemsResults(queryString, appointmentFilter, view, folId);

                foreach (var result in findResults.Items)
                {
                    Appointment appointment = Appointment.Bind(Service, result.Id, propSet);
                    // Details are recorded before Move, so they reflect the item in its source
                    // folder.
                    appointments.Add(GetAppointmentDataset(appointment, null));
                    appointment.Move(destFolderId);
                }

                if (!findResults.MoreAvailable)
                    moreAppointments = false;

                if (moreAppointments && destFolderId.Equals(folId))
                    offset += pageSize;
            }

            return appointments;
        }

        /// <summary>
        /// Moves the specified task to another folder
        /// </summary>
        /// <param name="taskProperties">Task filters</param>
        /// <param name="queryString">Equal to query string</param>
        /// <param name="destinationFolder">Destination folder to move to</param>
        /// <returns>List of TaskDataset</returns>
        public List<TaskDataset> MoveTasks(List<AutoMate.Plugins.Email.Data.Property> taskProperties, string queryString, string destinationFolder)
        {
            var propSet = new PropertySet(BasePropertySet.FirstClassProperties);
            propSet.RequestedBodyType = BodyType.Text;

            List<TaskDataset> tasks = new List<TaskDataset>();

            // The destination is resolved first, so a bad path fails before any task is moved.
            FolderId destFolderId = GetFolderIdFromPath(destinationFolder);
            // The list is used here as task filters through GetTaskSearchFilter.
            SearchFilter taskFilter = GetTaskSearchFilter(taskProperties);
            FolderId folId = GetFolderIdFromPath(Server.CurrentFolder);
            // Moved items leave the view, so every request starts at offset 0, unless they are
            // moved into the searched folder itself.
            int offset = 0;
            bool moreTasks = true;

            while (moreTasks)
            {
                var view = new ItemView(pageSize, offset) { PropertySet = new PropertySet(BasePropertySet.IdOnly, new PropertyDefinitionBase[] { ItemSchema.DateTimeCreated }), OrderBy = { { ItemSchema.DateTimeCreated, SortDirection.Descending } } };
                FindItemsResults<Item> findResults = GetFindItemsResults(queryString, taskFilter, view, folId);

                foreach (var result in findResults.Items)
                {
                    Task task = Task.Bind(Service, result.Id, propSet);
                    // The task dataset is taken before the move and uses no attachment filter.
                    tasks.Add(GetTaskDataset(task, null));
                    task.Move(destFolderId);
                }

                if (!findResults.MoreAvailable)
                    moreTasks = false;

                if (moreTasks && destFolderId.Equals(folId))
                    offset += pageSize;
            }

            return tasks;
        }
    }
}

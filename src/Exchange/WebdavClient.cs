/*
 * Carries out the IExchange operations over WebDAV with the Independentsoft Webdav library:
 * sending mail, reading, archiving, moving and deleting messages, and creating, changing,
 * searching, moving and deleting appointments, tasks and contacts. Connect must run first, because
 * it builds the shared Resource that all the other methods call. Reads follow one path: build a
 * list of property names and a Where clause, run an SQL search on the configured current folder
 * through GetSearchResult, then turn each result record into a dataset object. Message records are
 * mapped by property name through msgMapping and reflection; appointment, task, contact and email
 * records are read by their fixed position in the property list. Writes copy string fields from a
 * construct onto a library item, convert them to dates, numbers or enums, and then save the item
 * or send it.
 */
using System.Collections.Generic;
using System.Reflection;
using AutoMate.Plugins.Email.Actions;
using AutoMate.Plugins.Email.Constructs;
using AutoMate.Plugins.Email.Core;
using System;
using System.IO;
using Independentsoft.Webdav.Exchange;
using System.Text;
using AutoMate.Resources.Plugins.Email;
using Independentsoft.Webdav.Exchange.ContentClass;
using Independentsoft.Webdav.Exchange.Properties;
using AutoMate.Plugins.Email.Filters;
using AutoMate.Plugins.Email.Datasets;
using System.Net;
using Independentsoft.Webdav.Exchange.Sql;
using AutoMate.Utilities.v10;
using AutoMate.Plugins.Email.Data;
using Property = AutoMate.Plugins.Email.Data.Property;
using Operator = Independentsoft.Webdav.Exchange.Sql.Operator;

namespace AutoMate.Plugins.Email.Exchange
{
    /// <summary>
    /// Keeps one WebDAV session per instance. The constructor only stores the settings and opens no
    /// connection.
    /// </summary>
    public class WebdavClient : IExchange
    {
        /// <summary>
        /// Created by Connect and then used by every search, send, move, delete and save. It stays
        /// null until Connect has run, so calling any other member first fails on the null
        /// reference.
        /// </summary>
        Resource resource = null;
        /// <summary>
        /// Supplies the credentials, proxy, mailbox URL and current folder. The search methods read
        /// CurrentFolder each time they run, so a change to it on this object affects the next
        /// search.
        /// </summary>
        ExchangeServerConstruct serverConstruct = null;
        /// <summary>
        /// Maps a WebDAV property name, as it comes back in a search record, to the name of a
        /// MessageDataset property that GetMessageDataset sets through reflection. It is null until
        /// PopulateMessageMappings first runs.
        /// </summary>
        Dictionary<String, string> msgMapping = null;

        /// <summary>
        /// Stores the settings and does nothing else. Connect builds the session from them later.
        /// </summary>
        public WebdavClient(ExchangeServerConstruct serverConstruct)
        {
            this.serverConstruct = serverConstruct;
        }

        /// <summary>
        /// Rebuilds the map from scratch with a new Dictionary on every call. Because of that,
        /// repeated calls from each read method never hit a duplicate-key error from Add. Only the
        /// ten property names added here are ever copied into a MessageDataset; any other property
        /// in a record is skipped.
        /// </summary>
        private void PopulateMessageMappings()
        {
            // Assigning a new dictionary, rather than adding to the old one, is what lets the read
            // methods call this method again and again.
            msgMapping = new Dictionary<string, string>();
            msgMapping.Add(MapiProperty.PR_TRANSPORT_MESSAGE_HEADERS.Name, "Headers");
            msgMapping.Add(MessageProperty.MessageID.Name, "MessageID");
            msgMapping.Add(MessageProperty.FromEmail.Name, "FromAddress");
            msgMapping.Add(MessageProperty.To.Name, "ToAddress");
            msgMapping.Add(MessageProperty.Cc.Name, "CcAddress");
            msgMapping.Add(MessageProperty.ReplyTo.Name, "ReplyAddress");
            msgMapping.Add(MessageProperty.DateReceived.Name, "DateReceived");
            msgMapping.Add(ItemProperty.Subject.Name, "Subject");
            msgMapping.Add(ItemProperty.Body.Name, "Body");
            msgMapping.Add(ItemProperty.HtmlDescription.Name, "BodyHtml");
        }

        /// <summary>
        /// Builds the session in a fixed order: credentials, optional proxy, mailbox URL, the
        /// Resource, and last forms-based sign-in. Forms sign-in has to come after the Resource
        /// exists because it is called on that Resource. The AuthenticationType check ignores case,
        /// so "Default" and "FORM" also match.
        /// </summary>
        public void Connect()
        {
            ICredentials credentials;

            // This flag only picks the credential source.
            bool defaultAuth = serverConstruct.AuthenticationType.Equals("default", StringComparison.OrdinalIgnoreCase);

            if (defaultAuth)
            {
                // Uses the process identity: the credentials of whoever runs the program.
                credentials = CredentialCache.DefaultCredentials;
            }
            else
            {
                // Covers every type other than "default", including "form". So forms-based sign-in
                // also starts from the user name, password and domain given here.
                credentials = new NetworkCredential(serverConstruct.UserName, serverConstruct.Password,
                                                        serverConstruct.DomainName);
            }

            WebdavSession session = new WebdavSession(credentials);
            ProxyConstruct proxy = serverConstruct.Proxy;

            // The proxy is set only when a server name is given. An empty server leaves the
            // session on its default network path.
            if (!String.IsNullOrEmpty(proxy.Server))
            {
                WebProxy proxyServer = new WebProxy(proxy.Server, proxy.Port);
                // Proxy credentials are attached only when a proxy user name is given, and they
                // carry no domain.
                if (!String.IsNullOrEmpty(proxy.Username))
                    proxyServer.Credentials = new NetworkCredential(proxy.Username, proxy.Password);

                session.Proxy = proxyServer;
            }

            // The mailbox URL is stored before the Resource is built from the session. Forms
            // sign-in then goes to the same URL.
            session.UserMailbox = serverConstruct.MailBoxURL;

            resource = new Resource(session);

            bool formsAuth = serverConstruct.AuthenticationType.Equals("form", StringComparison.OrdinalIgnoreCase);

            // A third check of the same string: "form" adds a sign-in step on top of the
            // NetworkCredential chosen earlier.
            if (formsAuth)
            {
                resource.PerformFormsBasedAuthentication(serverConstruct.MailBoxURL);
            }
        }

        /// <summary>
        /// Fills a library Message from the construct, resolves any body file and attachment masks
        /// on the local disk, and sends it through the Resource. Connect must have run. The custom
        /// header path and the plain path differ only in which SendMessage overload is called.
        /// </summary>
        public void SendEmail(MessageConstruct msgConstruct)
        {
            Message message = new Independentsoft.Webdav.Exchange.ContentClass.Message();
            message.Subject = msgConstruct.Subject;
            message.From = msgConstruct.From;
            message.To = msgConstruct.To;
            message.Cc = msgConstruct.CC;
            message.ReplyTo = msgConstruct.ReplyTo;
            message.Bcc = msgConstruct.BCC;
            message.XMailer = msgConstruct.XMailer;

            // When IsBodyFile is set, Body holds a file path. The file's text replaces it on the
            // construct, so the caller's object is changed and afterwards holds the text and not
            // the path.
            if (msgConstruct.IsBodyFile)
            {
                string txtDoc = Utilities.GetFileContents(msgConstruct.Body);
                msgConstruct.Body = txtDoc;
            }

            // One body text goes either to HtmlBody or to Body, never to both.
            if (msgConstruct.IsHTML)
                message.HtmlBody = msgConstruct.Body;
            else
                message.Body = msgConstruct.Body;

            // AttachmentPath is a list split on ';'. Each entry is a directory plus a file name
            // mask, and every file that matches is attached. For example, a path in one folder
            // ending in "*.pdf" followed by ';' and a path ending in "a.txt" attaches every PDF in
            // the first folder plus a.txt.
            if (!String.IsNullOrEmpty(msgConstruct.AttachmentPath))
            {
                string[] filepaths = msgConstruct.AttachmentPath.Split(new char[] { ';' });
                List<string> files = new List<string>();
                foreach (string file in filepaths)
                {
                    string directory = Path.GetDirectoryName(file);
                    string fileMask = Path.GetFileName(file);
                    // Directory.GetFiles throws when the directory does not exist. An entry with
                    // no directory part gives an empty directory argument, which also throws, so
                    // every entry needs a folder.
                    string[] matchedFiles = Directory.GetFiles(directory, fileMask);
                    foreach (string matchedFile in matchedFiles)
                    {
                        files.Add(matchedFile);
                    }
                }

                // A mask that matches nothing adds no files and raises no error, so a message can
                // be sent with fewer attachments than listed.
                message.Attachment = files.ToArray();
            }

            // The receipt flags are only ever set to true. A false value leaves the library
            // default.
            if (msgConstruct.IsDeliveryReceiptRequested)
                message.RequestDeliveryReport = true;

            if (msgConstruct.IsReadReceiptRequested)
                message.ReadReceipt = true;

            // The text is turned into an enum by the StringToEnum extension, with Normal passed as
            // the default value.
            message.Importance = msgConstruct.Importance.StringToEnum<Importance>(Importance.Normal);
            message.Sensitivity = msgConstruct.Sensitivity.StringToEnum<Sensitivity>(Sensitivity.Normal);

            // CustomHeaders is a flat ';' list of alternating names and values, sent as properties
            // in the urn:schemas:mailheader: namespace.
            if (!String.IsNullOrEmpty(msgConstruct.CustomHeaders))
            {
                List<Independentsoft.Webdav.Exchange.Property> properties = new List<Independentsoft.Webdav.Exchange.Property>();
                string[] headers = msgConstruct.CustomHeaders.Split(new char[] { ';' });

                // The loop moves two places per header. For example, "X-A;1;X-B" gives X-A = "1"
                // and X-B = "", because after X-B the index reaches the array length and the value
                // keeps its empty default.
                for (int i = 0; i < headers.Length; )
                {
                    string name = headers[i];
                    string value = string.Empty;
                    i++;
                    if (i != headers.Length)
                        value = headers[i];

                    // Every header is sent, including one with an empty value. An empty name, as
                    // in a trailing ';', is still added as a property.
                    properties.Add(new Independentsoft.Webdav.Exchange.Property(name, "urn:schemas:mailheader:", value));
                    i++;
                }

                resource.SendMessage(message, properties.ToArray());
            }
            else
            {
                resource.SendMessage(message);
            }
        }

        /// <summary>
        /// Returns datasets for the messages matching the filter in the current folder. No body or
        /// HTML properties are requested, so only headers, addresses, date and subject come back.
        /// No attachment filter is passed, so attachments are never looked up. With removeMail set,
        /// each item is deleted right after its dataset is built.
        /// </summary>
        public List<MessageDataset> GetAllHeaders(bool removeMail, MessageFilter msgFilter)
        {
            List<MessageDataset> list = new List<MessageDataset>();

            // Must come before GetMessageDataset, which reads msgMapping.
            this.PopulateMessageMappings();

            // Only the properties that are also keys in msgMapping end up in the dataset. XRef,
            // HasAttachment, Read and ContentClass are requested but are not mapped.
            List<PropertyName> propertyNames = new List<PropertyName>();
            propertyNames.Add(ItemProperty.ContentClass);
            propertyNames.Add(MapiProperty.PR_TRANSPORT_MESSAGE_HEADERS);
            propertyNames.Add(MessageProperty.MessageID);
            propertyNames.Add(MessageProperty.XRef);
            propertyNames.Add(MessageProperty.FromEmail);
            propertyNames.Add(MessageProperty.To);
            propertyNames.Add(MessageProperty.Cc);
            propertyNames.Add(MessageProperty.ReplyTo);
            propertyNames.Add(MessageProperty.DateReceived);
            propertyNames.Add(ItemProperty.Subject);
            propertyNames.Add(MessageProperty.HasAttachment);
            propertyNames.Add(ItemProperty.Read);

            // The filter always starts with a content class condition for messages, so other item
            // types in the same folder are left out.
            Where where = MailSearch(msgFilter);

            SearchResult result = GetSearchResult(serverConstruct.CurrentFolder, propertyNames.ToArray(), where);

            foreach (SearchResultRecord record in result.Record)
            {
                list.Add(GetMessageDataset(record, null));
                // Deleting after the dataset has been added keeps the record's data, even though
                // the item is gone from the server.
                if (removeMail)
                    resource.Delete(record.Address);
            }

            return list;
        }

        /// <summary>
        /// Same as GetAllHeaders but also requests Body and the HTML description, which map to Body
        /// and BodyHtml. It also passes the attachment options on, so that each message's
        /// attachments are listed and, if SaveAttachment is set, saved to disk before the message
        /// is deleted.
        /// </summary>
        public List<MessageDataset> GetAllMessages(MessageFilter msgFilter, bool removeMail, AttachmentOptionsConstruct attachFilter)
        {
            List<MessageDataset> list = new List<MessageDataset>();

            this.PopulateMessageMappings();

            List<PropertyName> propertyNames = new List<PropertyName>();
            propertyNames.Add(ItemProperty.ContentClass);
            propertyNames.Add(MapiProperty.PR_TRANSPORT_MESSAGE_HEADERS);
            propertyNames.Add(MessageProperty.MessageID);
            propertyNames.Add(MessageProperty.XRef);
            propertyNames.Add(MessageProperty.FromEmail);
            propertyNames.Add(MessageProperty.To);
            propertyNames.Add(MessageProperty.Cc);
            propertyNames.Add(MessageProperty.ReplyTo);
            propertyNames.Add(MessageProperty.DateReceived);
            propertyNames.Add(ItemProperty.Subject);
            propertyNames.Add(ItemProperty.Body);
            propertyNames.Add(ItemProperty.HtmlDescription);
            propertyNames.Add(MessageProperty.HasAttachment);
            propertyNames.Add(ItemProperty.Read);
            propertyNames.Add(MessageProperty.Bcc);
                
            Where where = MailSearch(msgFilter);

            SearchResult result = GetSearchResult(serverConstruct.CurrentFolder, propertyNames.ToArray(), where);

            foreach (SearchResultRecord record in result.Record)
            {
                // The attachments are fetched inside GetMessageDataset from the message's address.
                // That has to happen before the Delete below, while the address still exists.
                list.Add(GetMessageDataset(record, attachFilter));

                if (removeMail)
                    resource.Delete(record.Address);

            }

            return list;
        }

        /// <summary>
        /// Archives every matching message as an .eml file under destination, using the chosen
        /// SaveMode, and returns one dataset per message whose File property holds the path that
        /// was written to. Attachment names are listed but never saved on their own.
        /// </summary>
        public List<MessageDataset> ArchiveAllMessages(MessageFilter msgFilter, bool removeMail, string destination, SaveMode mode)
        {
            List<MessageDataset> list = new List<MessageDataset>();

            this.PopulateMessageMappings();

            List<PropertyName> propertyNames = new List<PropertyName>();
            propertyNames.Add(ItemProperty.ContentClass);
            propertyNames.Add(MapiProperty.PR_TRANSPORT_MESSAGE_HEADERS);
            propertyNames.Add(MessageProperty.MessageID);
            propertyNames.Add(MessageProperty.XRef);
            propertyNames.Add(MessageProperty.FromEmail);
            propertyNames.Add(MessageProperty.To);
            propertyNames.Add(MessageProperty.Cc);
            propertyNames.Add(MessageProperty.ReplyTo);
            propertyNames.Add(MessageProperty.DateReceived);
            propertyNames.Add(ItemProperty.Subject);
            propertyNames.Add(ItemProperty.Body);
            propertyNames.Add(ItemProperty.HtmlDescription);
            propertyNames.Add(MessageProperty.HasAttachment);
            propertyNames.Add(ItemProperty.Read);
            propertyNames.Add(MessageProperty.Bcc);

            Where where = MailSearch(msgFilter);

            SearchResult result = GetSearchResult(serverConstruct.CurrentFolder, propertyNames.ToArray(), where);

            foreach (SearchResultRecord record in result.Record)
            {
                // This is the overload that takes a destination and mode. It saves the whole
                // message through SaveEmail, and that save has to finish before the Delete below.
                list.Add(GetMessageDataset(record, destination, mode));
                if (removeMail)
                    resource.Delete(record.Address);

            }

            return list;
        }

        /// <summary>
        /// Finds a message by its Message-ID header in the current folder and returns null unless
        /// exactly one item matches. With no matches or with duplicates it returns null and deletes
        /// nothing, even when removeMail is set.
        /// </summary>
        public MessageDataset GetSingleMessages(string messageID, bool removeMail, AttachmentOptionsConstruct attachFilter)
        {
            MessageDataset dataset = null;

            // Needed because GetMessageDataset reads msgMapping.
            this.PopulateMessageMappings();

            List<PropertyName> propertyNames = new List<PropertyName>();
            propertyNames.Add(ItemProperty.ContentClass);
            propertyNames.Add(MapiProperty.PR_TRANSPORT_MESSAGE_HEADERS);
            propertyNames.Add(MessageProperty.MessageID);
            propertyNames.Add(MessageProperty.XRef);
            propertyNames.Add(MessageProperty.FromEmail);
            propertyNames.Add(MessageProperty.To);
            propertyNames.Add(MessageProperty.Cc);
            propertyNames.Add(MessageProperty.ReplyTo);
            propertyNames.Add(MessageProperty.DateReceived);
            propertyNames.Add(ItemProperty.Subject);
            propertyNames.Add(ItemProperty.Body);
            propertyNames.Add(ItemProperty.HtmlDescription);
                
            // Builds the clause by hand instead of through MailSearch: message content class AND
            // Message-ID equal to the given text, so the match is exact and not a LIKE match.
            Where where = new Where();          

            Condition condition1 = new Condition(ItemProperty.ContentClass, Operator.Equals, ContentClassType.Message);
            Condition condition2 = new Condition(MessageProperty.MessageID, Operator.Equals, messageID);
            
            where.Add(condition1);
            where.Add(LogicalOperator.And);
            where.Add(condition2);

            SearchResult result = GetSearchResult(serverConstruct.CurrentFolder, propertyNames.ToArray(), where);

            // Count must be exactly 1. Two items with the same Message-ID are treated the same as
            // none at all.
            if (result.Count == 1)
            {
                SearchResultRecord record = result.Record[0];
                dataset = GetMessageDataset(record, attachFilter);

                if (removeMail)
                    resource.Delete(record.Address);
            }

            return dataset;
        }

        /// <summary>
        /// Deletes every message that matches the filter in the current folder, with no datasets
        /// built. That is why msgMapping is not filled here. The long property list only shapes the
        /// search query; none of it is read.
        /// </summary>
        public void DeleteAllMessages(MessageFilter msgFilter)
        {
            List<PropertyName> propertyNames = new List<PropertyName>();
            propertyNames.Add(ItemProperty.ContentClass);
            propertyNames.Add(MapiProperty.PR_TRANSPORT_MESSAGE_HEADERS);
            propertyNames.Add(MessageProperty.MessageID);
            propertyNames.Add(MessageProperty.XRef);
            propertyNames.Add(MessageProperty.FromEmail);
            propertyNames.Add(MessageProperty.To);
            propertyNames.Add(MessageProperty.Cc);
            propertyNames.Add(MessageProperty.ReplyTo);
            propertyNames.Add(MessageProperty.DateReceived);
            propertyNames.Add(ItemProperty.Subject);
            propertyNames.Add(ItemProperty.Body);
            propertyNames.Add(ItemProperty.HtmlDescription);
            propertyNames.Add(MessageProperty.HasAttachment);
            propertyNames.Add(ItemProperty.Read);
            propertyNames.Add(MessageProperty.Bcc);

            Where where = MailSearch(msgFilter);

          
            SearchResult result = GetSearchResult(serverConstruct.CurrentFolder, propertyNames.ToArray(), where);

            foreach (SearchResultRecord record in result.Record)
            {
               // Each record is deleted by its address, one request per item.
               resource.Delete(record.Address);
            }
        }

        /// <summary>
        /// Deletes by exact Message-ID, and only when exactly one message in the current folder
        /// matches. Zero or several matches delete nothing, and no error is raised.
        /// </summary>
        public void DeleteSingleMessages(string messageID)
        {
            List<PropertyName> propertyNames = new List<PropertyName>();
            propertyNames.Add(ItemProperty.ContentClass);
            propertyNames.Add(MapiProperty.PR_TRANSPORT_MESSAGE_HEADERS);
            propertyNames.Add(MessageProperty.MessageID);
            propertyNames.Add(MessageProperty.XRef);
            propertyNames.Add(MessageProperty.FromEmail);
            propertyNames.Add(MessageProperty.To);
            propertyNames.Add(MessageProperty.Cc );
            propertyNames.Add(MessageProperty.ReplyTo);
            propertyNames.Add(MessageProperty.DateReceived);
            propertyNames.Add(ItemProperty.Subject);
            propertyNames.Add(ItemProperty.Body);
            propertyNames.Add(ItemProperty.HtmlDescription);

            Where where = new Where();

            Condition condition1 = new Condition(ItemProperty.ContentClass, Operator.Equals, ContentClassType.Message);
            Condition condition2 = new Condition(MessageProperty.MessageID, Operator.Equals, messageID);
            
            where.Add(condition1);
            where.Add(LogicalOperator.And);
            where.Add(condition2);

            SearchResult result = GetSearchResult(serverConstruct.CurrentFolder, propertyNames.ToArray(), where);

            if (result.Count == 1)
            {
                SearchResultRecord record = result.Record[0];
                resource.Delete(record.Address);
            }
        }

        /// <summary>
        /// Copies the named properties onto a fresh AppointmentConstruct by reflection and then
        /// calls the private overload, which builds and stores the item. It returns the new item's
        /// address.
        /// </summary>
        public string CreateAppointment(List<Property> appointmentProperties)
        {
            AppointmentConstruct appointment = new AppointmentConstruct();

            GetExchangeConstruct(appointmentProperties, appointment);

            return CreateAppointment(appointment);
        }

        /// <summary>
        /// Only the properties named in the list are set on the construct; the rest stay null. The
        /// private ModifyAppointment skips empty fields, so those keep their values on the server.
        /// </summary>
        public void ModifyAppointment(string itemId, List<Property> appointmentProperties)
        {
            AppointmentConstruct appointment = new AppointmentConstruct();

            GetExchangeConstruct(appointmentProperties, appointment);

            ModifyAppointment(itemId, appointment);
        }

        /// <summary>
        /// Searches appointments with the given properties or raw query, then moves each match. The
        /// dataset is built before the move, so its Id is the address the item had before it was
        /// moved.
        /// </summary>
        public List<AppointmentDataset> MoveAppointments(List<Property> appointmentProperties, string queryString, string destinationFolder)
        {
            List<AppointmentDataset> list = new List<AppointmentDataset>();

            // Uses the property list only when queryString is empty. Otherwise the raw query
            // becomes the whole Where clause.
            SearchResult results = this.GetAppointmentsSearchResults(appointmentProperties, queryString);

            foreach (SearchResultRecord record in results.Record)
            {
                list.Add(GetAppointmentDataset(record, null));
                this.MoveSingleObject(record.Address, destinationFolder);
            }

            return list;
        }

        /// <summary>
        /// Builds a dataset for each matching appointment and then deletes the item. The two cancel
        /// arguments are not used in this method.
        /// </summary>
        public List<AppointmentDataset> DeleteAppointments(List<Property> appointmentProperties, string queryString, bool cancelAppointment, string cancelMessage)
        {

            List<AppointmentDataset> list = new List<AppointmentDataset>();

            SearchResult results = this.GetAppointmentsSearchResults(appointmentProperties, queryString);

            foreach (SearchResultRecord record in results.Record)
            {
                list.Add(GetAppointmentDataset(record, null));
                this.resource.Delete(record.Address);
            }

            return list;
        }

        /// <summary>
        /// Read-only search. The attachment options are passed on, so attachments may be saved to
        /// disk as each dataset is built.
        /// </summary>
        public List<AppointmentDataset> GetAppointments(List<Property> appointmentProperties, string queryString, AttachmentOptionsConstruct attachFilter)
        {
           
            List<AppointmentDataset> list = new List<AppointmentDataset>();

            SearchResult results = this.GetAppointmentsSearchResults(appointmentProperties, queryString);

            foreach (SearchResultRecord record in results.Record)
            {
                list.Add(GetAppointmentDataset(record, attachFilter));
            }

            return list;
        }

        /// <summary>
        /// Copies the named properties onto a TaskConstruct and creates the task through the
        /// private overload. That overload parses StartDate and DueDate without checking them
        /// first, so both must be given.
        /// </summary>
        public string CreateTask(List<Property> taskProperties)
        {
            TaskConstruct task = new TaskConstruct();

            GetExchangeConstruct(taskProperties, task);

            return this.CreateTask(task);
        }

        /// <summary>
        /// Changes only the task fields that are given non-empty values, through the private
        /// overload.
        /// </summary>
        public void ModifyTask(string itemId, List<Property> taskProperties)
        {
            TaskConstruct task = new TaskConstruct();

            GetExchangeConstruct(taskProperties, task);

            this.ModifyTask(itemId, task);
        }

        /// <summary>
        /// Each task's dataset is taken before MoveSingleObject, so the returned Id is the address
        /// before the move.
        /// </summary>
        public List<TaskDataset> MoveTasks(List<Property> taskProperties, string queryString, string destinationFolder)
        {
            List<TaskDataset> list = new List<TaskDataset>();

            SearchResult results = this.GetTasksSearchResults(taskProperties, queryString);

            foreach (SearchResultRecord record in results.Record)
            {
                list.Add(GetTaskDataset(record, null));
                this.MoveSingleObject(record.Address, destinationFolder);
            }

            return list;
        }

        /// <summary>
        /// Deletes each matching task after recording its dataset. No attachment options are
        /// passed, so nothing is saved to disk.
        /// </summary>
        public List<TaskDataset> DeleteTasks(List<Property> taskProperties, string queryString)
        {

            List<TaskDataset> list = new List<TaskDataset>();

            SearchResult results = this.GetTasksSearchResults(taskProperties, queryString);

            foreach (SearchResultRecord record in results.Record)
            {
                list.Add(GetTaskDataset(record, null));
                this.resource.Delete(record.Address);
            }

            return list;
        }

        /// <summary>
        /// Read-only task search. Attachments are listed or saved as the options say.
        /// </summary>
        public List<TaskDataset> GetTasks(List<Property> taskProperties, string queryString, AttachmentOptionsConstruct attachFilter)
        {

            List<TaskDataset> list = new List<TaskDataset>();

            SearchResult results = this.GetTasksSearchResults(taskProperties, queryString);

            foreach (SearchResultRecord record in results.Record)
            {
                list.Add(GetTaskDataset(record, attachFilter));
            }

            return list;
        }

        /// <summary>
        /// Copies the named properties onto a ContactConstruct and creates the contact. The private
        /// overload calls AddressType.Equals directly, so AddressType has to be set.
        /// </summary>
        public string CreateContact(List<Property> contactProperties)
        {
            ContactConstruct contact = new ContactConstruct();

            GetExchangeConstruct(contactProperties, contact);

            return CreateContact(contact);
        }

        /// <summary>
        /// Only contact fields with non-empty values are written to the stored contact. See the
        /// private overload for how address parts are handled.
        /// </summary>
        public void ModifyContact(string itemId, List<Property> contactProperties)
        {
            ContactConstruct contact = new ContactConstruct();

            GetExchangeConstruct(contactProperties, contact);

            ModifyContact(itemId, contact);
        }

        /// <summary>
        /// Each contact's dataset is recorded with its address before the move.
        /// </summary>
        public List<ContactDataset> MoveContacts(List<Property> contactProperties, string queryString, string destinationFolder)
        {
            List<ContactDataset> list = new List<ContactDataset>();

            SearchResult results = this.GetContactsSearchResults(contactProperties, queryString);

            foreach (SearchResultRecord record in results.Record)
            {
                list.Add(GetContactDataset(record, null));
                this.MoveSingleObject(record.Address, destinationFolder);
            }

            return list;
        }

        /// <summary>
        /// Each matching contact is read into a dataset and then deleted.
        /// </summary>
        public List<ContactDataset> DeleteContacts(List<Property> contactProperties, string queryString)
        {

            List<ContactDataset> list = new List<ContactDataset>();

            SearchResult results = this.GetContactsSearchResults(contactProperties, queryString);

            foreach (SearchResultRecord record in results.Record)
            {
                list.Add(GetContactDataset(record, null));
                this.resource.Delete(record.Address);
            }

            return list;
        }

        /// <summary>
        /// Read-only contact search. Attachment handling follows the options passed in.
        /// </summary>
        public List<ContactDataset> GetContacts(List<Property> contactProperties, string queryString, AttachmentOptionsConstruct attachFilter)
        {

            List<ContactDataset> list = new List<ContactDataset>();

            SearchResult results = this.GetContactsSearchResults(contactProperties, queryString);

            foreach (SearchResultRecord record in results.Record)
            {
                list.Add(GetContactDataset(record, attachFilter));
            }

            return list;
        }

        /// <summary>
        /// Moves matching messages. The list argument holds email search properties.
        /// </summary>
        public List<EmailDataset> MoveEmails(List<Property> emailProperties, string queryString, string destinationFolder)
        {
            // The dataset comes first so that the returned Id is the old address. GetEmailDataset
            // reads positions 1 to 16 of the property list in GetEmailsSearchResults.
            List<EmailDataset> list = new List<EmailDataset>();

            // An empty queryString builds the clause from emailProperties; a non-empty one is used
            // as the raw Where text instead.
            SearchResult results = this.GetEmailsSearchResults(emailProperties, queryString);

            foreach (SearchResultRecord record in results.Record)
            {
                list.Add(GetEmailDataset(record, null));
                this.MoveSingleObject(record.Address, destinationFolder);
            }

            return list;
        }

        /// <summary>
        /// Deletes each matching email after its dataset is built. With a null attachment filter no
        /// attachments are read.
        /// </summary>
        public List<EmailDataset> DeleteEmails(List<Property> emailProperties, string queryString)
        {

            List<EmailDataset> list = new List<EmailDataset>();

            SearchResult results = this.GetEmailsSearchResults(emailProperties, queryString);

            foreach (SearchResultRecord record in results.Record)
            {
                list.Add(GetEmailDataset(record, null));
                this.resource.Delete(record.Address);
            }

            return list;
        }

        /// <summary>
        /// Read-only email search. Passing attachment options lists the attachments of each item
        /// and may save them.
        /// </summary>
        public List<EmailDataset> GetEmails(List<Property> emailProperties, string queryString, AttachmentOptionsConstruct attachFilter)
        {

            List<EmailDataset> list = new List<EmailDataset>();

            SearchResult results = this.GetEmailsSearchResults(emailProperties, queryString);

            foreach (SearchResultRecord record in results.Record)
            {
                list.Add(GetEmailDataset(record, attachFilter));
            }

            return list;
        }

        /// <summary>
        /// Deletes the item at the given address through the Resource, with no search and no check
        /// that it exists.
        /// </summary>
        public void DeleteSingleObject(string itemId)
        {
            resource.Delete(itemId);
        }

        /// <summary>
        /// Builds the destination as mailbox address, '/', the folder with any leading or trailing
        /// '/' removed, '/', and the last path segment of itemId. For example, folder "/Archive/"
        /// and an item ending in "/Inbox/a.EML" give the mailbox address plus "/Archive/a.EML". The
        /// move is skipped when that address equals itemId, that is, when the item is already in
        /// that folder.
        /// </summary>
        public void MoveSingleObject(string itemId, string destinationFolder)
        {
            string urlFormat = "{0}{1}{2}{1}{3}";
            // Only '/' is trimmed and searched for. A folder written with '\\' is inserted as it
            // stands.
            string dest = String.Format(urlFormat, resource.Mailbox.Address, Path.AltDirectorySeparatorChar, destinationFolder.Trim(Path.AltDirectorySeparatorChar),
                itemId.Substring(itemId.LastIndexOf(Path.AltDirectorySeparatorChar) + 1));
            
            if (!itemId.Equals(dest))
                this.resource.Move(itemId, dest, false, true);
        }

        /// <summary>
        /// Lists the attachments at messageUrl and returns their file names, one per line with the
        /// final line break trimmed. When options are given, each attachment may also be written
        /// under Destination according to SaveAttachment and Mode. With no attachments it returns
        /// an empty string.
        /// </summary>
        public string GetAllAttachment(string messageUrl, AttachmentOptionsConstruct attachFilter)
        {
            StringBuilder fileNames = new StringBuilder();

            Attachment[] attachments = resource.GetAttachment(messageUrl);

            foreach (Attachment attachment in attachments)
            {
                string fileName;

                // Uses the attachment's own file name. Without one it falls back to the last '/'
                // segment of its address.
                if (!String.IsNullOrEmpty(attachment.FileName))
                {
                    fileName = attachment.FileName;
                }
                else
                {
                    string address = attachment.Address;
                    fileName = address.Substring(address.LastIndexOf("/") + 1);
                }

                // Each character that is not valid in a file name becomes a space. For example,
                // "a:b?.txt" becomes "a b .txt", so a save to disk cannot fail on the name.
                foreach (var c in Path.GetInvalidFileNameChars())
                {
                    fileName = fileName.Replace(c, ' ');
                }

                // With no options this stays the bare name, and nothing is saved.
                string savedFile = fileName;

                if (attachFilter != null)
                {
                    // The full path is worked out even when SaveAttachment is false. It then only
                    // decides which name is reported.
                    savedFile = Path.Combine(attachFilter.Destination, fileName);

                    if (attachFilter.SaveAttachment)
                    {
                        // Unique writes to the name from Utilities.GetUniqueFileName; Overwrite
                        // deletes an existing file first; any other mode writes only when no file
                        // is there yet. The delete matters because SaveAttachmentToFile opens with
                        // FileMode.CreateNew, which throws if the file exists.
                        if (attachFilter.Mode == SaveMode.Unique)
                        {
                            savedFile = Utilities.GetUniqueFileName(savedFile);
                        
                            SaveAttachmentToFile(attachment.Address, savedFile);
                        }
                        else if (attachFilter.Mode == SaveMode.Overwrite)
                        {
                            if (File.Exists(savedFile))
                            {
                               File.Delete(savedFile);
                            }
                            SaveAttachmentToFile(attachment.Address, savedFile);
                        }
                        else if (!File.Exists(savedFile))
                            SaveAttachmentToFile(attachment.Address, savedFile);
                    }
                }

                // Reports only the file name, not the folder. In Unique mode it is the name
                // actually used, which can differ from the attachment's name.
                fileNames.AppendLine(Path.GetFileName(savedFile));
            }

            return fileNames.ToString().TrimEnd();
        }

        /// <summary>
        /// Lists attachment names only, with no cleaning and no saving. ArchiveAllMessages uses it
        /// for messages that are saved whole as .eml.
        /// </summary>
        public string GetAllAttachment(string messageUrl)
        {
            StringBuilder fileNames = new StringBuilder();

            Attachment[] attachments = resource.GetAttachment(messageUrl);

            foreach (Attachment attachment in attachments)
            {
                string fileName;

                if (!String.IsNullOrEmpty(attachment.FileName))
                {
                    fileName = attachment.FileName;
                }
                else
                {
                    string address = attachment.Address;
                    // An address with no '/' gives LastIndexOf -1, so +1 starts at index 0 and the
                    // whole address is used as the name.
                    fileName = address.Substring(address.LastIndexOf("/") + 1);
                }

                fileNames.AppendLine(fileName);
            }

            return fileNames.ToString().TrimEnd();
        }

        /// <summary>
        /// Writes the whole item stream at messageUrl to destination\subject.eml, with the same three
        /// SaveMode rules as attachments. Returns the full path chosen.
        /// </summary>
        public string SaveEmail(string messageUrl, string subject, string destination, SaveMode mode)
        {
            // The subject is used as the file name, so two messages with the same subject share
            // one target path. The SaveMode decides what happens on the second save.
            string fileName = subject;

            if (String.IsNullOrWhiteSpace(fileName))
            {
                // A blank or whitespace-only subject uses the resource string for no subject,
                // which keeps the file from being named just ".eml".
                fileName = AutoMate.Resources.Plugins.Email.R.NoSubject;
            }

            // Invalid file name characters become spaces. For example, the subject "Re: Q1/Q2"
            // gives "Re  Q1 Q2.eml".
            foreach (var c in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(c, ' ');
            }

            // The path always includes destination.
            string savedFile = Path.Combine(destination, fileName + ".eml");

            if (mode == SaveMode.Unique)
            {
                // The stream is written to the path returned by Utilities.GetUniqueFileName, and
                // that path is what the method returns.
                savedFile = Utilities.GetUniqueFileName(savedFile);

                SaveAttachmentToFile(messageUrl, savedFile);
            }
            else if (mode == SaveMode.Overwrite)
            {
                // The existing file is removed first because the writer opens with CreateNew and
                // would throw otherwise.
                if (File.Exists(savedFile))
                {
                    File.Delete(savedFile);
                }
                SaveAttachmentToFile(messageUrl, savedFile);
            }
            else if (!File.Exists(savedFile))
                SaveAttachmentToFile(messageUrl, savedFile);

            // In the skip case the returned path names the file already on disk, which was not
            // written in this call.
            return savedFile;
        }

        /// <summary>
        /// Copies the raw stream at the given URL into a new file. FileMode.CreateNew throws
        /// IOException when the file already exists, so callers check or delete first. SaveEmail
        /// uses it for whole messages as well as attachments.
        /// </summary>
        public void SaveAttachmentToFile(string attachmentUrl, string destination)
        {
            using (FileStream fs = new FileStream(destination, FileMode.CreateNew))
            {
                using (Stream attachStream = resource.GetInputStream(attachmentUrl))
                {
                    // Copies in 2048-byte pieces until Read returns 0. For example, 5000 bytes are
                    // written as 2048, 2048 and 904.
                    byte[] buffer = new byte[2048];

                    int length = 0;

                    while ((length = attachStream.Read(buffer, 0, buffer.Length)) > 0)
                        fs.Write(buffer, 0, length);
                }
            }
        }

        /// <summary>
        /// Fills a MessageDataset by name: each record property with a non-empty value whose name
        /// is a key in msgMapping is written, through reflection, to the MessageDataset property of
        /// the mapped name. Unmapped names, and names that MessageDataset does not have, are
        /// skipped. PopulateMessageMappings must have run first.
        /// </summary>
        private MessageDataset GetMessageDataset(SearchResultRecord msgRecord, AttachmentOptionsConstruct attachFilter)
        {
            MessageDataset dataset = new MessageDataset();

            foreach (Independentsoft.Webdav.Exchange.Property msgProperty in msgRecord.Property)
            {
                // Empty values are skipped, so such a property keeps the dataset's default instead
                // of being set to "".
                if (!String.IsNullOrEmpty(msgProperty.Value))
                {
                    string datasetProperty = String.Empty;
                    
                    if (msgMapping.TryGetValue(msgProperty.Name, out datasetProperty))
                    {
                        PropertyInfo propertyInfo = typeof(MessageDataset).GetProperty(datasetProperty);

                        if (propertyInfo != null)
                        {
                            // SetValue passes a string, so each mapped target property has to be
                            // of type string.
                            propertyInfo.SetValue(dataset, msgProperty.Value, null);
                        }
                    }
                }
            }

            dataset.Address = msgRecord.Address;

            // The server date is parsed and written back in local time with the current culture's
            // default format, so the text depends on where the program runs.
            if (!String.IsNullOrEmpty(dataset.DateReceived))
            {
                DateTime date = DateTime.Parse(dataset.DateReceived);
                dataset.DateReceived = date.ToLocalTime().ToString();
            }

            // Attachments are listed, and maybe saved, only when options are given. The read
            // methods pass null when they do not need them.
            if (attachFilter != null && !String.IsNullOrEmpty(dataset.Address))
                dataset.Attachments = this.GetAllAttachment(dataset.Address, attachFilter);

            return dataset;
        }

        /// <summary>
        /// Fills the dataset in the same way as the overload above, then lists the attachment names
        /// and saves the whole message as an .eml file. It returns the dataset with File set to the
        /// path SaveEmail gives back.
        /// </summary>
        private MessageDataset GetMessageDataset(SearchResultRecord msgRecord, string destination, SaveMode mode)
        {
            MessageDataset dataset = new MessageDataset();

            foreach (Independentsoft.Webdav.Exchange.Property msgProperty in msgRecord.Property)
            {
                if (!String.IsNullOrEmpty(msgProperty.Value))
                {
                    string datasetProperty = String.Empty;

                    if (msgMapping.TryGetValue(msgProperty.Name, out datasetProperty))
                    {
                        PropertyInfo propertyInfo = typeof(MessageDataset).GetProperty(datasetProperty);

                        if (propertyInfo != null)
                        {
                            propertyInfo.SetValue(dataset, msgProperty.Value, null);
                        }
                    }
                }
            }

            dataset.Address = msgRecord.Address;

            if (!String.IsNullOrEmpty(dataset.DateReceived))
            {
                DateTime date = DateTime.Parse(dataset.DateReceived);
                dataset.DateReceived = date.ToLocalTime().ToString();
            }

            // Names only. The attachments stay inside the saved .eml and are not written out
            // separately.
            if (!String.IsNullOrEmpty(dataset.Address))
                dataset.Attachments = this.GetAllAttachment(dataset.Address);

            // Uses the mapped Subject for the file name. A message with an empty subject left
            // Subject unset, and SaveEmail then uses the no-subject name.
            dataset.File = SaveEmail(dataset.Address, dataset.Subject, destination, mode);

            return dataset;
        }

        /// <summary>
        /// Reads record properties by position, and the positions must match the order of the list
        /// in GetAppointmentsSearchResults: 0 is ContentClass and is skipped, 1 StartDate, 2
        /// EndDate, up to 14 HasAttachment. Reordering or inserting names there shifts every field
        /// here. Each read is wrapped on its own, so a missing index or a failed conversion leaves
        /// only that field at its default.
        /// </summary>
        private AppointmentDataset GetAppointmentDataset(SearchResultRecord msgRecord, AttachmentOptionsConstruct attachFilter)
        {
            AppointmentDataset dataset = new AppointmentDataset();

            dataset.Id = msgRecord.Address;

            try
            {
                // The start time is stored as raw text here and converted to local time further
                // down.
                dataset.StartTime = msgRecord.Property[1].Value;
            }
            catch { }

            try
            {
                dataset.EndTime = msgRecord.Property[2].Value;
            }
            catch { }
            
            try
            {
            dataset.Subject = msgRecord.Property[3].Value;
            }
            catch { }

             try
             {
            dataset.Body = msgRecord.Property[4].Value;
             }
            catch { }
            
            try
            {
            dataset.Location = msgRecord.Property[5].Value;
            }
            catch { }

            try
            {
            dataset.AllDayEvent = msgRecord.Property[6].Value;
            }
            catch { }
            
            try
            {
            dataset.RequiredAttendees = msgRecord.Property[7].Value;
            }
            catch { }
            
            try
            {
                // InstanceType comes back as a number. Its integer is cast to the InstanceType
                // enum and stored by name. For example, a value "0" gives the name of the enum
                // member whose value is 0, or "0" itself if no member has it.
                int ordinal = Convert.ToInt32(msgRecord.Property[8].Value);
            dataset.AppointmentType = ((InstanceType)ordinal).ToString();
            }
            catch { }
            
            try
            {
                // BusyStatus is cast from its numeric value in the same way.
                int ordinal = Convert.ToInt32(msgRecord.Property[9].Value);
            dataset.BusyStatus = ((BusyStatus)ordinal).ToString();
            }
            catch { }
            
            try
            {
            dataset.Categorize = msgRecord.Property[10].Value;
            }
            catch { }
            
            try
            {
            dataset.IsMeeting = msgRecord.Property[11].Value;
            }
            catch { }
            
            try
            {
                // Sensitivity and Importance are numeric on the server and are stored by their
                // enum names.
                int ordinal = Convert.ToInt32(msgRecord.Property[12].Value);
            dataset.Sensitivity = ((Sensitivity)ordinal).ToString();
            }
            catch { }
            
            try
            {
                int ordinal = Convert.ToInt32(msgRecord.Property[13].Value);
            dataset.Importance = ((Importance)ordinal).ToString();
            }
            catch { }
            
            try
            {
            dataset.HasAttachments = msgRecord.Property[14].Value;
            }
            catch { }

            // Local-time conversion runs after all the reads, on any value that was filled. An
            // unparsable date throws here, because this code is not inside any try.
            if (!String.IsNullOrEmpty(dataset.StartTime))
            {
                DateTime date = DateTime.Parse(dataset.StartTime);
                dataset.StartTime = date.ToLocalTime().ToString();
            }

            if (!String.IsNullOrEmpty(dataset.EndTime))
            {
                DateTime date = DateTime.Parse(dataset.EndTime);
                dataset.EndTime = date.ToLocalTime().ToString();
            }

            // Attachments are read from the item's address only when options are passed.
            if (attachFilter != null && !String.IsNullOrEmpty(dataset.Id))
                dataset.Attachments = this.GetAllAttachment(dataset.Id, attachFilter);

            return dataset;
        }

        /// <summary>
        /// Reads task fields by position, to match GetTasksSearchResults: 1 StartDate, 2 DueDate, 3
        /// Subject, and so on up to 19 ReminderTime. Any change to that list has to be mirrored
        /// here. A failed read leaves only its own field unset.
        /// </summary>
        private TaskDataset GetTaskDataset(SearchResultRecord msgRecord, AttachmentOptionsConstruct attachFilter)
        {
            TaskDataset dataset = new TaskDataset();

            dataset.Id = msgRecord.Address;

            try
            {
            dataset.StartDate = msgRecord.Property[1].Value;
            }
            catch { }
            
            try
            {
            dataset.DueDate = msgRecord.Property[2].Value;
            }
            catch { }
            
            try
            {
            dataset.Subject = msgRecord.Property[3].Value;
            }
            catch { }
            
            try
            {
            dataset.Body = msgRecord.Property[4].Value;
            }
            catch { }
            
            try
            {
            dataset.IsComplete = msgRecord.Property[5].Value;
            }
            catch { }
            
            try
            {
            dataset.Owner = msgRecord.Property[6].Value;
            }
            catch { }
            
            try
            {
                // The numeric status is cast to the TaskStatus enum and stored by name.
                int ordinal = Convert.ToInt32(msgRecord.Property[7].Value);
            dataset.Status = ((TaskStatus)ordinal).ToString();
            }
            catch { }
            
            try
            {
            dataset.PercentComplete = msgRecord.Property[8].Value;
            }
            catch { }
            
            try
            {
            dataset.DateCompleted = msgRecord.Property[9].Value;
            }
            catch { }
            
            try
            {
            dataset.Categorize = msgRecord.Property[10].Value;
            }
            catch { }
            
            try
            {
            dataset.Company = msgRecord.Property[11].Value;
            }
            catch { }
            
            try
            {
            // TotalWork and ActualWork are copied as the raw server text, with no change of unit.
            dataset.TotalWork = msgRecord.Property[12].Value;
            }
            catch { }
            
            try
            {
            dataset.ActualWork = msgRecord.Property[13].Value;
            }
            catch { }
            
            try
            {
                int ordinal = Convert.ToInt32(msgRecord.Property[14].Value);
            dataset.Sensitivity = ((Sensitivity)ordinal).ToString();
            }
            catch { }
            
            try
            {
                int ordinal = Convert.ToInt32(msgRecord.Property[15].Value);
            dataset.Importance = ((Importance)ordinal).ToString();
            }
            catch { }
            
            try
            {
            dataset.To = msgRecord.Property[16].Value;
            }
            catch { }
            
            try
            {
            dataset.Mileage = msgRecord.Property[17].Value;
            }
            catch { }
            
            try
            {
            dataset.BillingInformation = msgRecord.Property[18].Value;
            }
            catch { }
            
            try
            {
            dataset.Reminder = msgRecord.Property[19].Value;
            }
            catch { }

            // Four date fields are turned to local time when present. These parses are not
            // wrapped, so a value DateTime.Parse cannot read throws out of the method.
            if (!String.IsNullOrEmpty(dataset.StartDate))
            {
                DateTime date = DateTime.Parse(dataset.StartDate);
                dataset.StartDate = date.ToLocalTime().ToString();
            }

            if (!String.IsNullOrEmpty(dataset.DueDate))
            {
                DateTime date = DateTime.Parse(dataset.DueDate);
                dataset.DueDate = date.ToLocalTime().ToString();
            }

            if (!String.IsNullOrEmpty(dataset.DateCompleted))
            {
                DateTime date = DateTime.Parse(dataset.DateCompleted);
                dataset.DateCompleted = date.ToLocalTime().ToString();
            }

            if (!String.IsNullOrEmpty(dataset.Reminder))
            {
                DateTime date = DateTime.Parse(dataset.Reminder);
                dataset.Reminder = date.ToLocalTime().ToString();
            }

            if (attachFilter != null && !String.IsNullOrEmpty(dataset.Id))
                dataset.Attachments = this.GetAllAttachment(dataset.Id, attachFilter);

            return dataset;
        }

        /// <summary>
        /// Reads contact fields by position, to match GetContactsSearchResults: 1 GivenName through
        /// 30 FacsimileTelephoneNumber. A change to that list needs the same change here.
        /// </summary>
        private ContactDataset GetContactDataset(SearchResultRecord msgRecord, AttachmentOptionsConstruct attachFilter)
        {
            ContactDataset dataset = new ContactDataset();

            dataset.Id = msgRecord.Address;

            try
            {
            dataset.First = msgRecord.Property[1].Value;
            }
            catch { }
            
            try
            {
            dataset.Middle = msgRecord.Property[2].Value;
            }
            catch { }
            
            try
            {
            dataset.Last = msgRecord.Property[3].Value;
            }
            catch { }
            
            try
            {
            dataset.Company = msgRecord.Property[4].Value;
            }
            catch { }
            
            try
            {
            dataset.JobTitle = msgRecord.Property[5].Value;
            }
            catch { }
            
            try
            {
            // FileAs is read from position 6, which the query fills with ContactProperty.FileAs.
            dataset.FileAs = msgRecord.Property[6].Value;
            }
            catch { }
            
            try
            {
            // Only the first email address is requested and read, so Email2 and Email3 never reach
            // the dataset.
            dataset.Email = msgRecord.Property[7].Value;
            }
            catch { }
            
            try
            {
            dataset.BusinessPhone = msgRecord.Property[8].Value;
            }
            catch { }
            
            try
            {
            dataset.HomePhone = msgRecord.Property[9].Value;
            }
            catch { }
            
            try
            {
            dataset.MobilePhone = msgRecord.Property[10].Value;
            }
            catch { }
            
            try
            {
            dataset.Body = msgRecord.Property[11].Value;
            }
            catch { }
            
            try
            {
            dataset.Department = msgRecord.Property[12].Value;
            }
            catch { }
            
            try
            {
            dataset.Office = msgRecord.Property[13].Value;
            }
            catch {  }
            
            try
            {
            dataset.Profession = msgRecord.Property[14].Value;
            }
            catch{}
            
            try
            {
            dataset.ManagerName = msgRecord.Property[15].Value;
            }
            catch{}
            
            try
            {
            dataset.AssistantName = msgRecord.Property[16].Value;
            }
            catch{}
            
            try
            {
            dataset.Spouse = msgRecord.Property[17].Value;
            }
            catch{}
            
            try
            {
            dataset.Birthday = msgRecord.Property[18].Value;
            }
            catch{}
            
            try
            {
            dataset.Anniversary = msgRecord.Property[19].Value;
            }
            catch{}
            
            try
            {
            dataset.Categorize = msgRecord.Property[20].Value;
            }
            catch{}
            
            try
            {
            dataset.DateTimeCreated = msgRecord.Property[21].Value;
            }
            catch{}
            
            // The five address parts share one try. If any read throws, the parts after it stay
            // unset and AddressType is not set. Only the business address fields are requested, so
            // AddressType is always "Business" when it is set.
            try
            {
            dataset.Street = msgRecord.Property[22].Value;
                dataset.City = msgRecord.Property[23].Value;
                dataset.State = msgRecord.Property[24].Value;
                dataset.ZIPOrPostalCode = msgRecord.Property[25].Value;
                dataset.CountryOrRegion = msgRecord.Property[26].Value;
                dataset.AddressType = "Business";
            }
            catch{}
            
            try
            {
            dataset.HasAttachments = msgRecord.Property[27].Value;
            }
            catch{}
            
            try
            {
            dataset.ImAddress = msgRecord.Property[28].Value;
            }
            catch{}
            
            try
            {
            dataset.WebPage = msgRecord.Property[29].Value;
            }
            catch{}
            
            try
            {
            dataset.BusinessFax = msgRecord.Property[30].Value;
            }
            catch{}

            // Only the creation date is converted to local time. Birthday and Anniversary stay as
            // the raw server text.
            if (!String.IsNullOrEmpty(dataset.DateTimeCreated))
            {
                DateTime date = DateTime.Parse(dataset.DateTimeCreated);
                dataset.DateTimeCreated = date.ToLocalTime().ToString();
            }

            if (attachFilter != null && !String.IsNullOrEmpty(dataset.Id))
                dataset.Attachments = this.GetAllAttachment(dataset.Id, attachFilter);

            return dataset;
        }

        /// <summary>
        /// Reads email fields by position, to match GetEmailsSearchResults: 1 transport headers, 2
        /// Message-ID, 3 sender address, on to 16 delivery report. Unlike GetMessageDataset it
        /// needs no msgMapping. Each field has its own try, so a missing property leaves just that
        /// field unset.
        /// </summary>
        private EmailDataset GetEmailDataset(SearchResultRecord msgRecord, AttachmentOptionsConstruct attachFilter)
        {
            EmailDataset dataset = new EmailDataset();

            dataset.Id = msgRecord.Address;

            try
            {
                dataset.Headers = msgRecord.Property[1].Value;
            }
            catch { }
            
            try
            {
                dataset.MessageID = msgRecord.Property[2].Value;
            }
            catch { }
            
            try
            {
                // Position 3 is MessageProperty.FromEmail in the query list, so From holds the
                // sender's address.
                dataset.From = msgRecord.Property[3].Value;
            }
            catch { }
            
            try
            {
                dataset.To = msgRecord.Property[4].Value;
            }
            catch { }
            
            try
            {
                dataset.Cc = msgRecord.Property[5].Value;
            }
            catch { }
            
            try
            {
                dataset.Bcc = msgRecord.Property[6].Value;
            }
            catch { }
            
            try
            {
                dataset.ReplyTo = msgRecord.Property[7].Value;
            }
            catch { }
            
            try
            {
                dataset.DateReceived = msgRecord.Property[8].Value;
            }
            catch { }

            try
            {
                dataset.Subject = msgRecord.Property[9].Value;
            }
            catch { }

            try
            {
                dataset.Body = msgRecord.Property[10].Value;
            }
            catch { }

            try
            {
                dataset.HasAttachments = msgRecord.Property[11].Value;
            }
            catch { }

            try
            {
                dataset.HasBeenRead = msgRecord.Property[12].Value;
            }
            catch { }

            try
            {
                // Sensitivity and Importance are numeric and stored by their enum names, as for
                // appointments.
                int ordinal = Convert.ToInt32(msgRecord.Property[13].Value);
                dataset.Sensitivity = ((Sensitivity)ordinal).ToString();
            }
            catch { }

            try
            {
                int ordinal = Convert.ToInt32(msgRecord.Property[14].Value);
                dataset.Importance = ((Importance)ordinal).ToString();
            }
            catch { }

            try
            {
                dataset.RequestReadReceipt = msgRecord.Property[15].Value;
            }
            catch { }

            try
            {
                dataset.RequestDeliveryReceipt = msgRecord.Property[16].Value;
            }
            catch { }

            // The received date is converted to local time with the current culture's format.
            if (!String.IsNullOrEmpty(dataset.DateReceived))
            {
                DateTime date = DateTime.Parse(dataset.DateReceived);
                dataset.DateReceived = date.ToLocalTime().ToString();
            }

            if (attachFilter != null && !String.IsNullOrEmpty(dataset.Id))
                dataset.Attachments = this.GetAllAttachment(dataset.Id, attachFilter);

            return dataset;
        }

        /// <summary>
        /// Runs SELECT names FROM folderURL WHERE clause. A folderURL that starts with "http", in
        /// any case, is also given to the Resource as the search target; any other value uses the
        /// overload without a URL. The result is wrapped with the same property names, which is
        /// what lets the dataset builders read values by position.
        /// </summary>
        private SearchResult GetSearchResult(string folderURL, PropertyName[] propertyNames, Where where)
        {
            Select select = new Select(propertyNames);
            From from = new From(folderURL);
            SqlQuery query = new SqlQuery(select, from, where);
            MultiStatus result = null;

            if (folderURL.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                result = resource.Search(folderURL, query);
            }
            else
            {
                result = resource.Search(query);
            }

            // Records follow the order of propertyNames, so the index of a property here is its
            // index in the array that was passed in.
            SearchResult searchResult = new SearchResult(result, propertyNames);

            return searchResult;
        }

        /// <summary>
        /// Appends "AND &lt;condition&gt;" to where, so where must already hold at least one
        /// condition. Operator names are matched case-insensitively, spaces read as underscores. Contains and Not_Contains
        /// become LIKE and NOT LIKE on the raw value. The value is passed through as written, so
        /// any wildcard must be part of it.
        /// </summary>
        private static void GetBaseWhere(Where where, PropertyName propName, string op, string value)
        {
            op = op.Replace(' ', '_');
            where.Add(LogicalOperator.And);
            if (op.Equals("Contains", StringComparison.OrdinalIgnoreCase))
                where.Add(new Like(propName, value));
            else if (op.Equals("Not_Contains", StringComparison.OrdinalIgnoreCase))
            {
                where.Add(" ( ");
                where.Add(LogicalOperator.Not);
                where.Add(new Like(propName, value));
                where.Add(" ) ");
            }
            else if (op.Equals("Equals", StringComparison.OrdinalIgnoreCase))
                where.Add(new Condition(propName, Operator.Equals, value));
            else if (op.Equals("Less_Than", StringComparison.OrdinalIgnoreCase))
                where.Add(new Condition(propName, Operator.LessThan, value));
            else if (op.Equals("Greater_Than", StringComparison.OrdinalIgnoreCase))
                where.Add(new Condition(propName, Operator.GreaterThan, value));
            else if (op.Equals("Less_Than_Or_Equal_To", StringComparison.OrdinalIgnoreCase))
                where.Add(new Condition(propName, Operator.LessThanOrEquals, value));
            else if (op.Equals("Greater_Than_Or_Equal_To", StringComparison.OrdinalIgnoreCase))
                where.Add(new Condition(propName, Operator.GreaterThanOrEquals, value));
        }

        /// <summary>
        /// Same as the string version, but the value is a boolean, and there is no Contains or
        /// Not_Contains, because LIKE needs text. Accepted operators are Equals and the four
        /// comparisons, with case ignored and spaces read as underscores.
        /// </summary>
        private static void GetBaseWhere(Where where, PropertyName propName, string op, bool value)
        {
            op = op.Replace(' ', '_');
            where.Add(LogicalOperator.And);
            if (op.Equals("Equals", StringComparison.OrdinalIgnoreCase))
                where.Add(new Condition(propName, Operator.Equals, value));
            else if (op.Equals("Less_Than", StringComparison.OrdinalIgnoreCase))
                where.Add(new Condition(propName, Operator.LessThan, value));
            else if (op.Equals("Greater_Than", StringComparison.OrdinalIgnoreCase))
                where.Add(new Condition(propName, Operator.GreaterThan, value));
            else if (op.Equals("Less_Than_Or_Equal_To", StringComparison.OrdinalIgnoreCase))
                where.Add(new Condition(propName, Operator.LessThanOrEquals, value));
            else if (op.Equals("Greater_Than_Or_Equal_To", StringComparison.OrdinalIgnoreCase))
                where.Add(new Condition(propName, Operator.GreaterThanOrEquals, value));
        }

        /// <summary>
        /// Date version for comparisons on date properties. The callers have already parsed the
        /// text with DateTime.Parse. Like the boolean version it has no Contains forms.
        /// </summary>
        private static void GetBaseWhere(Where where, PropertyName propName, string op, DateTime value)
        {
            op = op.Replace(' ', '_');

            where.Add(LogicalOperator.And);
            if (op.Equals("Equals", StringComparison.OrdinalIgnoreCase))
                where.Add(new Condition(propName, Operator.Equals, value));
            else if (op.Equals("Less_Than", StringComparison.OrdinalIgnoreCase))
                where.Add(new Condition(propName, Operator.LessThan, value));
            else if (op.Equals("Greater_Than", StringComparison.OrdinalIgnoreCase))
                where.Add(new Condition(propName, Operator.GreaterThan, value));
            else if (op.Equals("Less_Than_Or_Equal_To", StringComparison.OrdinalIgnoreCase))
                where.Add(new Condition(propName, Operator.LessThanOrEquals, value));
            else if (op.Equals("Greater_Than_Or_Equal_To", StringComparison.OrdinalIgnoreCase))
                where.Add(new Condition(propName, Operator.GreaterThanOrEquals, value));
        }

        /// <summary>
        /// Builds the appointment search clause. With an empty queryString it starts from the
        /// appointment content class and ANDs one condition per recognised property name, with case
        /// ignored; unknown names are skipped. With a non-empty queryString that raw text is the
        /// whole clause, and the property list and the content class condition are both ignored.
        /// </summary>
        static Where GetAppointmentWhereClause(List<Property> appointmentProperties, string queryString)
        {
            Where where = new Where();

            if (String.IsNullOrEmpty(queryString))
            {
                // The content class condition has to come first. GetBaseWhere always puts an AND
                // in front of its condition, so it needs a condition already in the clause.
                Condition condition1 = new Condition(ItemProperty.ContentClass, Operator.Equals, ContentClassType.Appointment);

                where.Add(condition1);

                foreach (AutoMate.Plugins.Email.Data.Property p in appointmentProperties)
                {
                    if (p.Name.Equals("Subject", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, ItemProperty.Subject, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Location", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, AppointmentProperty.Location, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("StartTime", StringComparison.OrdinalIgnoreCase))
                    {
                        // Parsed before the call. Text that DateTime.Parse cannot read throws
                        // FormatException and stops the whole search.
                        DateTime start = DateTime.Parse(p.Value);
                        GetBaseWhere(where, AppointmentProperty.StartDate, p.Operator, start);
                    }
                    else if (p.Name.Equals("EndTime", StringComparison.OrdinalIgnoreCase))
                    {
                        DateTime end = DateTime.Parse(p.Value);
                        GetBaseWhere(where, AppointmentProperty.EndDate, p.Operator, end);
                    }
                    else if (p.Name.Equals("AllDayEvent", StringComparison.OrdinalIgnoreCase))
                    {
                        // Convert.ToBoolean accepts "true" or "false" in any case and throws on
                        // other text, such as "yes".
                        bool allDay = Convert.ToBoolean(p.Value);
                        GetBaseWhere(where, AppointmentProperty.AllDayEvent, p.Operator, allDay);
                    }
                    else if (p.Name.Equals("Body", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, ItemProperty.Body, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Importance", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, AppointmentProperty.Importance, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Sensitivity", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, ItemProperty.Sensitivity, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("RequiredAttendees", StringComparison.OrdinalIgnoreCase))
                    {
                        // RequiredAttendees and OptionalAttendees both filter on the same
                        // AllAttendees property, so each one tests the whole attendee list.
                        GetBaseWhere(where, AppointmentProperty.AllAttendees, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("OptionalAttendees", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, AppointmentProperty.AllAttendees, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Resources", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, AppointmentProperty.Resources, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Categorize", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, ItemProperty.Keywords, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("BusyStatus", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, AppointmentProperty.BusyStatus, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("RequestResponses", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, AppointmentProperty.ResponseRequested, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Reminder", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, AppointmentProperty.ReminderTime, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("StartTimeZone", StringComparison.OrdinalIgnoreCase))
                    {
                        // StartTimeZone and EndTimeZone both map to the single TimeZone property.
                        GetBaseWhere(where, AppointmentProperty.TimeZone, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("EndTimeZone", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, AppointmentProperty.TimeZone, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("HasAttachments", StringComparison.OrdinalIgnoreCase))
                    {
                        bool hasAttach = Convert.ToBoolean(p.Value);
                        GetBaseWhere(where, AppointmentProperty.HasAttachment, p.Operator, hasAttach);
                    }
                    else if (p.Name.Equals("IsMeeting", StringComparison.OrdinalIgnoreCase))
                    {
                        bool isMeeting = Convert.ToBoolean(p.Value);
                        GetBaseWhere(where, AppointmentProperty.IsMeetingRequest, p.Operator, isMeeting);
                    }
                    else if (p.Name.Equals("AppointmentType", StringComparison.OrdinalIgnoreCase))
                    {
                        // AppointmentType is compared as text against InstanceType, so the value
                        // has to be in the form the server stores.
                        GetBaseWhere(where, AppointmentProperty.InstanceType, p.Operator, p.Value);
                    }

                }
            }
            else
            {
                where.Add(queryString);
            }

            return where;
        }

        /// <summary>
        /// Builds the task search clause: the task content class, then one AND condition for each
        /// recognised name, or the raw queryString alone when that is not empty. Dates are parsed
        /// before they are compared, and IsComplete goes through Convert.ToBoolean. The other
        /// fields are compared as text.
        /// </summary>
        static Where GetTaskWhereClause(List<Property> taskProperties, string queryString)
        {
            Where where = new Where();

            if (String.IsNullOrEmpty(queryString))
            {
                Condition condition1 = new Condition(ItemProperty.ContentClass, Operator.Equals, ContentClassType.Task);

                where.Add(condition1);

                foreach (AutoMate.Plugins.Email.Data.Property p in taskProperties)
                {
                    if (p.Name.Equals("StartDate", StringComparison.OrdinalIgnoreCase))
                    {
                        DateTime date = DateTime.Parse(p.Value);
                        GetBaseWhere(where, TaskProperty.StartDate, p.Operator, date);
                    }
                    else if (p.Name.Equals("DueDate", StringComparison.OrdinalIgnoreCase))
                    {
                        DateTime date = DateTime.Parse(p.Value);
                        GetBaseWhere(where, TaskProperty.DueDate, p.Operator, date);
                    }
                    else if (p.Name.Equals("Status", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, TaskProperty.Status, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Subject", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, ItemProperty.Subject, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Body", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, ItemProperty.Body, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Importance", StringComparison.OrdinalIgnoreCase))
                    {
                        // Importance filters on the task Priority property, the same property that
                        // CreateTask fills from Importance.
                        GetBaseWhere(where, TaskProperty.Priority, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Sensitivity", StringComparison.OrdinalIgnoreCase))
                    {

                        GetBaseWhere(where, ItemProperty.Sensitivity, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Categorize", StringComparison.OrdinalIgnoreCase))
                    {

                        GetBaseWhere(where, ItemProperty.Keywords, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Reminder", StringComparison.OrdinalIgnoreCase))
                    {
                        DateTime date = DateTime.Parse(p.Value);
                        // Reminder is parsed as a date and compared to ReminderTime, while
                        // CreateTask also treats Reminder as a date.
                        GetBaseWhere(where, TaskProperty.ReminderTime, p.Operator, date);
                    }
                    else if (p.Name.Equals("ActualWork", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, TaskProperty.ActualWork, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("TotalWork", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, TaskProperty.TotalWork, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("BillingInformation", StringComparison.OrdinalIgnoreCase))
                    {

                        GetBaseWhere(where, ItemProperty.BillingInformation, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Company", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, TaskProperty.Companies, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Mileage", StringComparison.OrdinalIgnoreCase))
                    {

                        GetBaseWhere(where, ItemProperty.MileAge, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("PercentComplete", StringComparison.OrdinalIgnoreCase))
                    {

                        GetBaseWhere(where, TaskProperty.PercentComplete, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("DateCompleted", StringComparison.OrdinalIgnoreCase))
                    {
                        DateTime date = DateTime.Parse(p.Value);

                        GetBaseWhere(where, TaskProperty.DateCompleted, p.Operator, date);
                    }

                    else if (p.Name.Equals("To", StringComparison.OrdinalIgnoreCase))
                    {

                        GetBaseWhere(where, TaskProperty.To, p.Operator, p.Value);
                    }

                    else if (p.Name.Equals("Owner", StringComparison.OrdinalIgnoreCase))
                    {

                        GetBaseWhere(where, TaskProperty.Owner, p.Operator, p.Value);
                    }

                    else if (p.Name.Equals("IsComplete", StringComparison.OrdinalIgnoreCase))
                    {
                        // Only "true" or "false", in any case, convert. Other text throws before
                        // the clause is finished.
                        bool isComplete = Convert.ToBoolean(p.Value);
                        GetBaseWhere(where, TaskProperty.IsComplete, p.Operator, isComplete);
                    }
                }
            }
            else
            {
                where.Add(queryString);
            }
            return where;
        }

        /// <summary>
        /// Builds the contact search clause from the person content class plus one AND condition
        /// for each recognised name. A non-empty queryString replaces it all. Birthday and
        /// Anniversary are parsed as dates; every other field is compared as text, with LIKE for
        /// the Contains operators.
        /// </summary>
        static Where GetContactWhereClause(List<Property> contactProperties, string queryString)
        {
            Where where = new Where();

            if (String.IsNullOrEmpty(queryString))
            {
                Condition condition1 = new Condition(ItemProperty.ContentClass, Operator.Equals, ContentClassType.Person);

                where.Add(condition1);

                foreach (AutoMate.Plugins.Email.Data.Property p in contactProperties)
                {
                    if (p.Name.Equals("First", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, ContactProperty.GivenName, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Middle", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, ContactProperty.MiddleName, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Last", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, ContactProperty.Surname, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("FileAs", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, ContactProperty.FileAs, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Company", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, ContactProperty.Organization, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Categorize", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, ItemProperty.Keywords, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("BusinessPhone", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, ContactProperty.TelephoneNumber, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("HomePhone", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, ContactProperty.HomePhone, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("BusinessFax", StringComparison.OrdinalIgnoreCase))
                    {
                        // BusinessFax is also the name the reader uses for position 30, so a field
                        // can be searched on and read back under the same name.
                        GetBaseWhere(where, ContactProperty.FacsimileTelephoneNumber, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("MobilePhone", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, ContactProperty.Mobile, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Email", StringComparison.OrdinalIgnoreCase))
                    {
                        // Email searches only the first email slot, so addresses stored in Email2
                        // or Email3 do not match.
                        GetBaseWhere(where, ContactProperty.Email1, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("ImAddress", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, ContactProperty.InstantMessengerAddress, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Body", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, ItemProperty.Body, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("JobTitle", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, ContactProperty.JobTitle, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Department", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, ContactProperty.Department, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Office", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, ContactProperty.Office, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Profession", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, ContactProperty.Profession, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("ManagerName", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, ContactProperty.Manager, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("AssistantName", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, ContactProperty.SecretaryName, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("NickName", StringComparison.OrdinalIgnoreCase))
                    {
                        // NickName can be searched on, though no nickname property is requested,
                        // so it never shows up in a ContactDataset.
                        GetBaseWhere(where, ContactProperty.Nickname, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Spouse", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, ContactProperty.SpouseName, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Birthday", StringComparison.OrdinalIgnoreCase))
                    {
                        DateTime date = DateTime.Parse(p.Value);
                        GetBaseWhere(where, ContactProperty.Birthday, p.Operator, date);
                    }
                    else if (p.Name.Equals("Anniversary", StringComparison.OrdinalIgnoreCase))
                    {
                        DateTime date = DateTime.Parse(p.Value);
                        GetBaseWhere(where, ContactProperty.WeddingAnniversary, p.Operator, date);
                    }
                }
            }
            else
            {
                where.Add(queryString);
            }

            return where;
        }

        /// <summary>
        /// Builds the email search clause from the message content class plus AND conditions for
        /// each recognised name, or uses queryString as the raw clause when it is not empty. Four
        /// names go through Convert.ToBoolean and DateReceived goes through DateTime.Parse, so bad
        /// text in any of them throws before the search is sent.
        /// </summary>
        static Where GetEmailWhereClause(List<Property> emailProperties, string queryString)
        {
            Where where = new Where();

            if (String.IsNullOrEmpty(queryString))
            {
                Condition condition1 = new Condition(ItemProperty.ContentClass, Operator.Equals, ContentClassType.Message);

                where.Add(condition1);

                foreach (AutoMate.Plugins.Email.Data.Property p in emailProperties)
                {
                    if (p.Name.Equals("From", StringComparison.OrdinalIgnoreCase))
                    {
                        // From filters on MessageProperty.From, while the results are read from
                        // FromEmail, so the compared value may be formatted differently from the
                        // returned one.
                        GetBaseWhere(where, MessageProperty.From, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("To", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, MessageProperty.To, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Cc", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, MessageProperty.Cc, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Subject", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, ItemProperty.Subject, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Body", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, ItemProperty.Body, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Attachments", StringComparison.OrdinalIgnoreCase))
                    {
                        // Attachments matches against attachment file names. With Contains, the
                        // value needs its own wildcard, such as "%.pdf".
                        GetBaseWhere(where, MessageProperty.AttachmentFileName, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Importance", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, MessageProperty.Importance, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("Sensitivity", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, ItemProperty.Sensitivity, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("RequestDeliveryReceipt", StringComparison.OrdinalIgnoreCase))
                    {
                        bool isDelivery = Convert.ToBoolean(p.Value);
                        GetBaseWhere(where, MessageProperty.RequestDeliveryReport, p.Operator, isDelivery);
                    }
                    else if (p.Name.Equals("RequestReadReceipt", StringComparison.OrdinalIgnoreCase))
                    {
                        bool isRead = Convert.ToBoolean(p.Value);
                        GetBaseWhere(where, MessageProperty.ReadReceipt, p.Operator, isRead);
                    }
                    else if (p.Name.Equals("ReplyTo", StringComparison.OrdinalIgnoreCase))
                    {
                        GetBaseWhere(where, MessageProperty.ReplyTo, p.Operator, p.Value);
                    }
                    else if (p.Name.Equals("HasAttachments", StringComparison.OrdinalIgnoreCase))
                    {
                        bool hasAttach = Convert.ToBoolean(p.Value);
                        GetBaseWhere(where, MessageProperty.HasAttachment, p.Operator, hasAttach);
                    }
                    else if (p.Name.Equals("HasBeenRead", StringComparison.OrdinalIgnoreCase))
                    {
                        bool hasBeenRead = Convert.ToBoolean(p.Value);
                        GetBaseWhere(where, ItemProperty.Read, p.Operator, hasBeenRead);
                    }
                    else if (p.Name.Equals("DateReceived", StringComparison.OrdinalIgnoreCase))
                    {
                        DateTime date = DateTime.Parse(p.Value);
                        GetBaseWhere(where, MessageProperty.DateReceived, p.Operator, date);
                    }
                }
            }
            else
            {
                where.Add(queryString);
            }

            return where;
        }

        /// <summary>
        /// Lists the properties an appointment search returns, in the order GetAppointmentDataset
        /// reads by index, then runs the query on the current folder. Adding, removing or
        /// reordering names here means changing the index reads in GetAppointmentDataset to match.
        /// </summary>
        private SearchResult GetAppointmentsSearchResults(List<Property> appointmentProperties, string queryString)
        {
            List<PropertyName> propertyNames = new List<PropertyName>();
            propertyNames.Add(ItemProperty.ContentClass);
            propertyNames.Add(AppointmentProperty.StartDate); 
            propertyNames.Add(AppointmentProperty.EndDate);  
            propertyNames.Add(ItemProperty.Subject);
            propertyNames.Add(ItemProperty.Body); 
            propertyNames.Add(AppointmentProperty.Location);
            propertyNames.Add(AppointmentProperty.AllDayEvent);
            propertyNames.Add(AppointmentProperty.AllAttendees); 
            propertyNames.Add(AppointmentProperty.InstanceType); 
            propertyNames.Add(AppointmentProperty.BusyStatus); 
            propertyNames.Add(ItemProperty.Keywords); 
            propertyNames.Add(AppointmentProperty.IsMeetingRequest); 
            propertyNames.Add(ItemProperty.Sensitivity);
            propertyNames.Add(AppointmentProperty.Importance);
            propertyNames.Add(AppointmentProperty.HasAttachment);

            Where where = GetAppointmentWhereClause(appointmentProperties, queryString);

            SearchResult results = this.GetSearchResult(serverConstruct.CurrentFolder, propertyNames.ToArray(), where);
            return results;
        }

        /// <summary>
        /// Property order for task searches. Position n here is the field read from Property[n] in
        /// GetTaskDataset, from StartDate at 1 to ReminderTime at 19.
        /// </summary>
        private SearchResult GetTasksSearchResults(List<Property> taskProperties, string queryString)
        {
            List<PropertyName> propertyNames = new List<PropertyName>();
            propertyNames.Add(ItemProperty.ContentClass);
            propertyNames.Add(TaskProperty.StartDate);
            propertyNames.Add(TaskProperty.DueDate);
            propertyNames.Add(ItemProperty.Subject);
            propertyNames.Add(ItemProperty.Body);
            propertyNames.Add(TaskProperty.IsComplete);
            propertyNames.Add(TaskProperty.Owner); 
            propertyNames.Add(TaskProperty.Status);
            propertyNames.Add(TaskProperty.PercentComplete); 
            propertyNames.Add(TaskProperty.DateCompleted); 
            propertyNames.Add(ItemProperty.Keywords); 
            propertyNames.Add(TaskProperty.Companies); 
            propertyNames.Add(TaskProperty.TotalWork);
            propertyNames.Add(TaskProperty.ActualWork);
            propertyNames.Add(ItemProperty.Sensitivity);
            propertyNames.Add(TaskProperty.Priority);
            propertyNames.Add(TaskProperty.To); 
            propertyNames.Add(ItemProperty.MileAge); 
            propertyNames.Add(ItemProperty.BillingInformation); 
            propertyNames.Add(TaskProperty.ReminderTime); 

            Where where = GetTaskWhereClause(taskProperties, queryString);

            SearchResult results = this.GetSearchResult(serverConstruct.CurrentFolder, propertyNames.ToArray(), where);
            return results;
        }

        /// <summary>
        /// Property order for contact searches, read by index in GetContactDataset: names at 1 to
        /// 3, the address parts at 22 to 26 and the fax number at 30. Any change has to keep the
        /// two in step.
        /// </summary>
        private SearchResult GetContactsSearchResults(List<Property> contactProperties, string queryString)
        {
            List<PropertyName> propertyNames = new List<PropertyName>();
            propertyNames.Add(ItemProperty.ContentClass);
            propertyNames.Add(ContactProperty.GivenName);
            propertyNames.Add(ContactProperty.MiddleName);
            propertyNames.Add(ContactProperty.Surname);
            propertyNames.Add(ContactProperty.Organization);
            propertyNames.Add(ContactProperty.JobTitle);
            propertyNames.Add(ContactProperty.FileAs);
            propertyNames.Add(ContactProperty.Email1);
            propertyNames.Add(ContactProperty.TelephoneNumber);
            propertyNames.Add(ContactProperty.HomePhone);
            propertyNames.Add(ContactProperty.Mobile);
            propertyNames.Add(ItemProperty.Body);
            propertyNames.Add(ContactProperty.Department);
            propertyNames.Add(ContactProperty.Office); 
            propertyNames.Add(ContactProperty.Profession); 
            propertyNames.Add(ContactProperty.Manager); 
            propertyNames.Add(ContactProperty.SecretaryName); 
            propertyNames.Add(ContactProperty.SpouseName); 
            propertyNames.Add(ContactProperty.Birthday); 
            propertyNames.Add(ContactProperty.WeddingAnniversary); 
            propertyNames.Add(ItemProperty.Keywords);
            propertyNames.Add(ItemProperty.CreationDate); 
            propertyNames.Add(ContactProperty.Street); 
            propertyNames.Add(ContactProperty.City); 
            propertyNames.Add(ContactProperty.State); 
            propertyNames.Add(ContactProperty.PostalCode); 
            propertyNames.Add(ContactProperty.Country); 
            propertyNames.Add(ContactProperty.HasAttachment); 
            propertyNames.Add(ContactProperty.InstantMessengerAddress); 
            propertyNames.Add(ContactProperty.PersonalHomePage); 
            propertyNames.Add(ContactProperty.FacsimileTelephoneNumber); 

            Where where = GetContactWhereClause(contactProperties, queryString);

            SearchResult results = this.GetSearchResult(serverConstruct.CurrentFolder, propertyNames.ToArray(), where);
            return results;
        }

        /// <summary>
        /// Property order for email searches, read by index in GetEmailDataset from transport
        /// headers at 1 to delivery report at 16. The HTML description is not requested, so
        /// EmailDataset carries only the plain body.
        /// </summary>
        private SearchResult GetEmailsSearchResults(List<Property> emailProperties, string queryString)
        {
            List<PropertyName> propertyNames = new List<PropertyName>();
            propertyNames.Add(ItemProperty.ContentClass);
            propertyNames.Add(MapiProperty.PR_TRANSPORT_MESSAGE_HEADERS);
            propertyNames.Add(MessageProperty.MessageID);
            propertyNames.Add(MessageProperty.FromEmail);
            propertyNames.Add(MessageProperty.To);
            propertyNames.Add(MessageProperty.Cc);
            propertyNames.Add(MessageProperty.Bcc);
            propertyNames.Add(MessageProperty.ReplyTo);
            propertyNames.Add(MessageProperty.DateReceived);
            propertyNames.Add(ItemProperty.Subject);
            propertyNames.Add(ItemProperty.Body);
            propertyNames.Add(MessageProperty.HasAttachment);
            propertyNames.Add(ItemProperty.Read);
             
            propertyNames.Add(ItemProperty.Sensitivity);
            propertyNames.Add(MessageProperty.Importance);
            propertyNames.Add(MessageProperty.ReadReceipt);
            propertyNames.Add(MessageProperty.RequestDeliveryReport);

            Where where = GetEmailWhereClause(emailProperties, queryString);

            SearchResult results = this.GetSearchResult(serverConstruct.CurrentFolder, propertyNames.ToArray(), where);
            return results;
        }

        /// <summary>
        /// Turns a MessageFilter into a Where clause for messages only. When UseFilter is false the
        /// clause is just the content class condition, whatever else the filter holds. Text fields
        /// become LIKE conditions on the text as given, so a partial match needs wildcards in the
        /// filter value. Every condition is joined with AND.
        /// </summary>
        private static Where MailSearch(MessageFilter msgFilter)
        {
            Where where = new Where();

            Condition condition1 = new Condition(ItemProperty.ContentClass, Operator.Equals, ContentClassType.Message);
            where.Add(condition1);

            if (msgFilter.UseFilter)
            {

                if (!String.IsNullOrEmpty(msgFilter.Subject))
                {
                    // The subject text goes into LIKE as it stands. A value with no '%' matches
                    // only a whole subject equal to it.
                    Like cond = new Like(ItemProperty.Subject, msgFilter.Subject);
                    where.Add(LogicalOperator.And);
                    where.Add(cond);
                }

                if (!String.IsNullOrEmpty(msgFilter.From))
                {
                    Like cond = new Like(MessageProperty.FromEmail, msgFilter.From);
                    where.Add(LogicalOperator.And);
                    where.Add(cond);
                }

                if (!String.IsNullOrEmpty(msgFilter.To))
                {
                    Like cond = new Like(MessageProperty.To, msgFilter.To);
                    where.Add(LogicalOperator.And);
                    where.Add(cond);
                }

                if (!String.IsNullOrEmpty(msgFilter.CC))
                {
                    Like cond = new Like(MessageProperty.Cc, msgFilter.CC);
                    where.Add(LogicalOperator.And);
                    where.Add(cond);
                }

                if (!String.IsNullOrEmpty(msgFilter.Body))
                {
                    Like cond = new Like(ItemProperty.Body, msgFilter.Body);
                    where.Add(LogicalOperator.And);
                    where.Add(cond);
                }

                if (msgFilter.UseNewerThanDate)
                {
                    // Both date ends are inclusive: NewerThanDate uses >= and OlderThanDate uses
                    // <=. Setting both keeps messages received between them, including the two
                    // bounds.
                    Condition cond = new Condition(MessageProperty.DateReceived, Operator.GreaterThanOrEquals, msgFilter.NewerThanDate);
                    where.Add(LogicalOperator.And);
                    where.Add(cond);
                }

                if (msgFilter.UseOlderThanDate)
                {
                    Condition cond = new Condition(MessageProperty.DateReceived, Operator.LessThanOrEquals, msgFilter.OlderThanDate);
                    where.Add(LogicalOperator.And);
                    where.Add(cond);
                }

                // HasBeenRead and HasAttachment are three-way text values: "yes" adds a true test,
                // "no" adds a false test, and anything else adds nothing. Case is ignored.
                if (msgFilter.HasBeenRead.Equals("no", StringComparison.OrdinalIgnoreCase))
                {
                    Condition cond = new Condition(ItemProperty.Read, Operator.Equals, false);
                    where.Add(LogicalOperator.And);
                    where.Add(cond);
                }

                if (msgFilter.HasBeenRead.Equals("yes", StringComparison.OrdinalIgnoreCase))
                {
                    Condition cond = new Condition(ItemProperty.Read, Operator.Equals, true);
                    where.Add(LogicalOperator.And);
                    where.Add(cond);
                }

                if (msgFilter.HasAttachment.Equals("no", StringComparison.OrdinalIgnoreCase))
                {
                    Condition cond = new Condition(MessageProperty.HasAttachment, Operator.Equals, false);
                    where.Add(LogicalOperator.And);
                    where.Add(cond);
                }

                if (msgFilter.HasAttachment.Equals("yes", StringComparison.OrdinalIgnoreCase))
                {
                    Condition cond = new Condition(MessageProperty.HasAttachment, Operator.Equals, true);
                    where.Add(LogicalOperator.And);
                    where.Add(cond);
                }
            }

            return where;
        }

        /// <summary>
        /// Lists every folder under the mailbox root at any depth, as paths relative to the mailbox
        /// address. Only the content class is selected because only the addresses are needed.
        /// </summary>
        public List<string> GetFolders()
        {
            List<string> list = new List<string>();

            PropertyName[] propNames = { ItemProperty.ContentClass };

            Select select = new Select(propNames);
            // Scope.Deep makes the search go through every level below the root, not just the
            // direct children.
            From from = new From(resource.Mailbox.Root, Scope.Deep);
            Where where = new Where();

            // Five folder content classes are joined with OR, so a generic folder is listed just
            // as a mail, task, contact or calendar folder is.
            Condition condition1 = new Condition(ItemProperty.ContentClass, Operator.Equals, ContentClassType.MailFolder);
            Condition condition2 = new Condition(ItemProperty.ContentClass, Operator.Equals, ContentClassType.TaskFolder);
            Condition condition3 = new Condition(ItemProperty.ContentClass, Operator.Equals, ContentClassType.ContactFolder);
            Condition condition4 = new Condition(ItemProperty.ContentClass, Operator.Equals, ContentClassType.Folder);
            Condition condition5 = new Condition(ItemProperty.ContentClass, Operator.Equals, ContentClassType.CalendarFolder);

            where.Add(condition1);
            where.Add(LogicalOperator.Or);
            where.Add(condition2);
            where.Add(LogicalOperator.Or);
            where.Add(condition3);
            where.Add(LogicalOperator.Or);
            where.Add(condition4);
            where.Add(LogicalOperator.Or);
            where.Add(condition5);

            SqlQuery query = new SqlQuery(select, from, where);

            MultiStatus result = resource.Search(query);

            SearchResult searchResult = new SearchResult(result, propNames);

            foreach (SearchResultRecord record in searchResult.Record)
            {
                string folderName = record.Address;
                // Strips the mailbox address and any surrounding '/'. For example, the mailbox
                // address followed by "/Inbox/Sub/" gives "Inbox/Sub". This assumes each folder
                // address starts with the mailbox address.
                folderName = folderName.Substring(resource.Mailbox.Address.Length).Trim(Path.AltDirectorySeparatorChar);
                list.Add(folderName);
            }

            return list;
        }

        /// <summary>
        /// Copies each Property value onto the construct's public property of the same name,
        /// through reflection. The name match is case-sensitive, so "subject" does not set Subject.
        /// Names that match no property are skipped. Values are set as strings, so every target
        /// property has to be of type string.
        /// </summary>
        static void GetExchangeConstruct(List<Property> constructProperties, object construct)
        {
            Type constructType = construct.GetType();

            if (constructProperties.Count > 0)
            {
                foreach (Property objectProperty in constructProperties)
                {
                    PropertyInfo propertyInfo = constructType.GetProperty(objectProperty.Name);

                    if (propertyInfo != null)
                    {
                        propertyInfo.SetValue(construct, objectProperty.Value, null);
                    }
                }
            }
        }

        /// <summary>
        /// Builds an Appointment from the construct and stores it. StartTime and EndTime are parsed
        /// without checks, so both must hold text DateTime.Parse can read. With RequiredAttendees
        /// it becomes a confirmed meeting and goes out through SendMeetingRequest; otherwise it is
        /// created in place. Either way it returns the address from the first response.
        /// </summary>
        private string CreateAppointment(AppointmentConstruct appointment)
        {
            string itemId = string.Empty;

            Independentsoft.Webdav.Exchange.ContentClass.Appointment item = new Independentsoft.Webdav.Exchange.ContentClass.Appointment();

            item.Subject = appointment.Subject;
            item.Location = appointment.Location;
            item.StartDate = DateTime.Parse(appointment.StartTime);
            item.EndDate = DateTime.Parse(appointment.EndTime);
            item.Body = appointment.Body;

            // Only "true", in any case, turns the all-day flag on. Any other text leaves the
            // library default.
            if (!String.IsNullOrEmpty(appointment.AllDayEvent))
            {
                if (appointment.AllDayEvent.Equals("true", StringComparison.OrdinalIgnoreCase))
                    item.AllDayEvent = true;
            }

            // The busy status is read with StringToEnum, and Tentative is passed as the default
            // value.
            item.BusyStatus = appointment.BusyStatus.StringToEnum<BusyStatus>(BusyStatus.Tentative);

            if (!String.IsNullOrEmpty(appointment.Reminder))
            {
                // Reminder holds minutes before the start, and the library offset takes seconds.
                // For example, "15" gives 900. Text that is not a whole number throws.
                long minutesBeforeStart = Convert.ToInt64(appointment.Reminder);

                item.ReminderOffset = minutesBeforeStart * 60;
            }

            item.Importance = appointment.Importance.StringToEnum<Importance>(Importance.Normal);
            item.Sensitivity = appointment.Sensitivity.StringToEnum<Sensitivity>(Sensitivity.Normal);

            // Categories are split on ',' with spaces left in. For example, "Work, Home" gives
            // "Work" and " Home".
            if (!String.IsNullOrWhiteSpace(appointment.Categorize))
                item.Keywords = appointment.Categorize.Split(new char[] { ',' });

            // Attachment entries use the same ';' separated directory-and-mask form as SendEmail,
            // and each matching local file is attached.
            if (!String.IsNullOrEmpty(appointment.Attachments))
            {
                string[] filepaths = appointment.Attachments.Split(new char[] { ';' });
                List<string> files = new List<string>();
                foreach (string file in filepaths)
                {
                    string directory = Path.GetDirectoryName(file);
                    string fileMask = Path.GetFileName(file);
                    string[] matchedFiles = Directory.GetFiles(directory, fileMask);
                    foreach (string matchedFile in matchedFiles)
                    {
                        files.Add(matchedFile);
                    }
                }

                item.Attachment = files.ToArray();
            }

            // Attendees are what makes the item a meeting. The response request is only honoured
            // inside this block.
            if (!String.IsNullOrWhiteSpace(appointment.RequiredAttendees))
            {
                item.To = appointment.RequiredAttendees;

                if (!String.IsNullOrEmpty(appointment.RequestResponses))
                {
                    if (appointment.RequestResponses.Equals("true", StringComparison.OrdinalIgnoreCase))
                        item.ResponseRequested = true;
                }

                // Setting Confirmed here is what the check further down looks at to choose
                // SendMeetingRequest instead of CreateItem.
                item.MeetingStatus = MeetingStatus.Confirmed;
            }



            if (!String.IsNullOrWhiteSpace(appointment.Resources))
            {
                item.Resources = appointment.Resources;
            }

            // Every appointment made here is a single, non-recurring one.
            item.IsRecurring = false;

            if (item.MeetingStatus == MeetingStatus.Confirmed)
            {
                MultiStatus multiStatus = resource.SendMeetingRequest(item);
                // The item's address is taken from the first response of the MultiStatus, so the
                // call relies on the server returning at least one response.
                itemId = multiStatus.Response[0].HRef;
            }
            else
            {
                MultiStatus multiStatus = resource.CreateItem(item);
                itemId = multiStatus.Response[0].HRef;
            }
            return itemId;
        }

        /// <summary>
        /// Loads the stored appointment, writes only the fields given non-empty values, and saves
        /// it again with SaveItem. AllDayEvent and RequestResponses accept "true" or "false" so
        /// they can also be cleared. Giving attendees makes the item a confirmed meeting, but it is
        /// saved, not sent as a new request.
        /// </summary>
        private void ModifyAppointment(string itemId, AppointmentConstruct appointment)
        {
            Independentsoft.Webdav.Exchange.ContentClass.Appointment item = resource.GetAppointment(itemId);

            if (!String.IsNullOrEmpty(appointment.Subject))
                item.Subject = appointment.Subject;

            if (!String.IsNullOrEmpty(appointment.Location))
                item.Location = appointment.Location;

            // Start and end are changed on their own, so a new start alone can come after the end
            // already stored.
            if (!String.IsNullOrEmpty(appointment.StartTime))
                item.StartDate = DateTime.Parse(appointment.StartTime);

            if (!String.IsNullOrEmpty(appointment.EndTime))
                item.EndDate = DateTime.Parse(appointment.EndTime);

            if (!String.IsNullOrEmpty(appointment.Body))
                item.Body = appointment.Body;

            if (!String.IsNullOrEmpty(appointment.AllDayEvent))
            {
                if (appointment.AllDayEvent.Equals("true", StringComparison.OrdinalIgnoreCase))
                    item.AllDayEvent = true;

                // Unlike CreateAppointment, "false" clears the flag here. Other text leaves the
                // stored value as it is.
                if (appointment.AllDayEvent.Equals("false", StringComparison.OrdinalIgnoreCase))
                    item.AllDayEvent = false;
            }

            if (!String.IsNullOrWhiteSpace(appointment.BusyStatus))
                item.BusyStatus = appointment.BusyStatus.StringToEnum<BusyStatus>(BusyStatus.Tentative);

            if (!String.IsNullOrEmpty(appointment.Reminder))
            {
                long minutesBeforeStart = Convert.ToInt64(appointment.Reminder);

                // Minutes times 60, as in CreateAppointment. For example, "30" gives an offset of
                // 1800 seconds.
                item.ReminderOffset = minutesBeforeStart * 60;
            }

            if (!String.IsNullOrWhiteSpace(appointment.Importance))
                item.Importance = appointment.Importance.StringToEnum<Importance>(Importance.Normal);

            if (!String.IsNullOrWhiteSpace(appointment.Sensitivity))
                item.Sensitivity = appointment.Sensitivity.StringToEnum<Sensitivity>(Sensitivity.Normal);

            if (!String.IsNullOrWhiteSpace(appointment.Categorize))
                item.Keywords = appointment.Categorize.Split(new char[] { ',' });

            // Any attachment entry replaces the item's attachment list with the files matched now.
            if (!String.IsNullOrEmpty(appointment.Attachments))
            {
                string[] filepaths = appointment.Attachments.Split(new char[] { ';' });
                List<string> files = new List<string>();
                foreach (string file in filepaths)
                {
                    string directory = Path.GetDirectoryName(file);
                    string fileMask = Path.GetFileName(file);
                    string[] matchedFiles = Directory.GetFiles(directory, fileMask);
                    foreach (string matchedFile in matchedFiles)
                    {
                        files.Add(matchedFile);
                    }
                }

                item.Attachment = files.ToArray();
            }

            if (!String.IsNullOrWhiteSpace(appointment.RequiredAttendees))
            {
                item.To = appointment.RequiredAttendees;
                
                item.MeetingStatus = MeetingStatus.Confirmed;
            }

            // This runs whether or not attendees were given in this call, so the flag can change
            // on an existing meeting.
            if (!String.IsNullOrEmpty(appointment.RequestResponses))
            {
                if (appointment.RequestResponses.Equals("true", StringComparison.OrdinalIgnoreCase))
                    item.ResponseRequested = true;
                if (appointment.RequestResponses.Equals("false", StringComparison.OrdinalIgnoreCase))
                    item.ResponseRequested = false;
            }

            // Every change is written in the single SaveItem call at the end. An exception in any
            // parse above leaves the stored item unchanged.
            resource.SaveItem(item);
        }

        /// <summary>
        /// Builds a Task and creates it in the current mailbox through CreateItem, returning the
        /// address from the first response. StartDate and DueDate are always parsed and each goes
        /// into two properties, so both must be given as valid dates.
        /// </summary>
        private string CreateTask(TaskConstruct task)
        {
            Independentsoft.Webdav.Exchange.ContentClass.Task item = new Independentsoft.Webdav.Exchange.ContentClass.Task();
            string itemId = string.Empty;
            item.Subject = task.Subject;

            // Status text becomes a TaskStatus by StringToEnum, with NotStarted passed as the
            // default value.
            item.Status = task.Status.StringToEnum<Independentsoft.Webdav.Exchange.TaskStatus>(Independentsoft.Webdav.Exchange.TaskStatus.NotStarted);

            // The same parsed start is written to StartDate and CommonStart; the due date goes the
            // same way to DueDate and CommonEnd.
            item.StartDate = item.CommonStart = DateTime.Parse(task.StartDate);
            item.DueDate = item.CommonEnd = DateTime.Parse(task.DueDate);

            item.Body = task.Body;

            // A reminder is switched on only when a reminder time is given. Here Reminder is an
            // absolute date, not a number of minutes as for appointments.
            if (!String.IsNullOrEmpty(task.Reminder))
            {
                item.ReminderSet = true;
                item.ReminderTime = DateTime.Parse(task.Reminder);
            }

            // Task importance is stored in the Priority property.
            item.Priority = task.Importance.StringToEnum<Importance>(Importance.Normal);
            item.Sensitivity = task.Sensitivity.StringToEnum<Sensitivity>(Sensitivity.Normal);

            if (!String.IsNullOrWhiteSpace(task.Categorize))
                item.Keywords = task.Categorize.Split(new char[] { ',' });

            if (!String.IsNullOrEmpty(task.Attachments))
            {
                string[] filepaths = task.Attachments.Split(new char[] { ';' });
                List<string> files = new List<string>();
                foreach (string file in filepaths)
                {
                    string directory = Path.GetDirectoryName(file);
                    string fileMask = Path.GetFileName(file);
                    string[] matchedFiles = Directory.GetFiles(directory, fileMask);
                    foreach (string matchedFile in matchedFiles)
                    {
                        files.Add(matchedFile);
                    }
                }

                item.Attachment = files.ToArray();
            }

            if (!String.IsNullOrWhiteSpace(task.To))
            {
                item.To = task.To;
            }

            if (!String.IsNullOrEmpty(task.TotalWork))
            {
                // TotalWork and ActualWork are whole numbers of minutes. Text with a decimal
                // point, or any other non-integer text, throws.
                int minutes = Convert.ToInt32(task.TotalWork);
                item.TotalWork = minutes;
            }
            if (!String.IsNullOrEmpty(task.ActualWork))
            {
                int minutes = Convert.ToInt32(task.ActualWork);
                item.ActualWork = minutes;
            }

            if (!String.IsNullOrEmpty(task.PercentComplete))
            {
                // PercentComplete is parsed as a float with the current culture, so "0.5" or "50"
                // is stored just as written.
                float percentComplete = Convert.ToSingle(task.PercentComplete);
                item.PercentComplete = percentComplete;
            }

            if (!String.IsNullOrWhiteSpace(task.Company))
            {
                // Companies are split on ',' in the same way as categories, with spaces kept.
                item.Companies = task.Company.Split(new char[] { ',' });
            }

            if (!String.IsNullOrEmpty(task.DateCompleted))
            {
                item.DateCompleted = DateTime.Parse(task.DateCompleted);
            }

            // Mileage and billing text are copied even when they are null or empty, unlike the
            // guarded fields above.
            item.MileAge = task.Mileage;
            item.BillingInformation = task.BillingInformation;
           
            // CreateItem stores the task and returns a MultiStatus. Its first response carries the
            // new address.
            MultiStatus multiStatus = resource.CreateItem(item);
            itemId = multiStatus.Response[0].HRef;
           
            return itemId;
        }

        /// <summary>
        /// Loads the task at itemId, writes only the fields given non-empty values, and saves it
        /// with SaveItem. A reminder can be set or moved here, but never switched off. The date
        /// fields keep their Common pairs in step when they change.
        /// </summary>
        private void ModifyTask(string itemId, TaskConstruct task)
        {
            Independentsoft.Webdav.Exchange.ContentClass.Task item = resource.GetTask(itemId);

            if (!String.IsNullOrEmpty(task.Subject))
                item.Subject = task.Subject;

            if (!String.IsNullOrEmpty(task.Status))
                item.Status = task.Status.StringToEnum<Independentsoft.Webdav.Exchange.TaskStatus>(Independentsoft.Webdav.Exchange.TaskStatus.NotStarted);

            if (!String.IsNullOrEmpty(task.StartDate))
                item.StartDate = item.CommonStart = DateTime.Parse(task.StartDate);

            if (!String.IsNullOrEmpty(task.DueDate))
                item.DueDate = item.CommonEnd = DateTime.Parse(task.DueDate);

            if (!String.IsNullOrEmpty(task.Body))
                item.Body = task.Body;

            // A given reminder date turns the reminder on and sets its time.
            if (!String.IsNullOrEmpty(task.Reminder))
            {
                item.ReminderSet = true;
                item.ReminderTime = DateTime.Parse(task.Reminder);
            }

            if (!String.IsNullOrEmpty(task.Importance))
                item.Priority = task.Importance.StringToEnum<Importance>(Importance.Normal);

            if (!String.IsNullOrEmpty(task.Sensitivity))
                item.Sensitivity = task.Sensitivity.StringToEnum<Sensitivity>(Sensitivity.Normal);

            if (!String.IsNullOrWhiteSpace(task.Categorize))
                item.Keywords = task.Categorize.Split(new char[] { ',' });

            // Any attachment entry replaces the attachment list with the files that match now.
            if (!String.IsNullOrEmpty(task.Attachments))
            {
                string[] filepaths = task.Attachments.Split(new char[] { ';' });
                List<string> files = new List<string>();
                foreach (string file in filepaths)
                {
                    string directory = Path.GetDirectoryName(file);
                    string fileMask = Path.GetFileName(file);
                    string[] matchedFiles = Directory.GetFiles(directory, fileMask);
                    foreach (string matchedFile in matchedFiles)
                    {
                        files.Add(matchedFile);
                    }
                }

                item.Attachment = files.ToArray();
            }

            if (!String.IsNullOrWhiteSpace(task.To))
            {
                item.To = task.To;
            }

            if (!String.IsNullOrEmpty(task.TotalWork))
            {
                int minutes = Convert.ToInt32(task.TotalWork);
                item.TotalWork = minutes;
            }
            if (!String.IsNullOrEmpty(task.ActualWork))
            {
                int minutes = Convert.ToInt32(task.ActualWork);
                item.ActualWork = minutes;
            }

            if (!String.IsNullOrEmpty(task.PercentComplete))
            {
                float percentComplete = Convert.ToSingle(task.PercentComplete);
                item.PercentComplete = percentComplete;
            }

            if (!String.IsNullOrWhiteSpace(task.Company))
            {
                item.Companies = task.Company.Split(new char[] { ',' });
            }

            if (!String.IsNullOrEmpty(task.DateCompleted))
            {
                item.DateCompleted = DateTime.Parse(task.DateCompleted);
            }

            // Unlike CreateTask, these two are guarded, so empty text leaves the stored values in
            // place.
            if (!String.IsNullOrEmpty(task.Mileage))
                item.MileAge = task.Mileage;
            if (!String.IsNullOrEmpty(task.BillingInformation))
                item.BillingInformation = task.BillingInformation;
            resource.SaveItem(item);
        }

        /// <summary>
        /// Builds a Contact, always filed as last name then first name, and creates it with
        /// CreateItem. It returns the address from the first response. The AddressType text decides
        /// which of the three address sets gets the street, city, state, postal code and country.
        /// </summary>
        private string CreateContact(ContactConstruct contact)
        {
            Independentsoft.Webdav.Exchange.ContentClass.Contact item = new Independentsoft.Webdav.Exchange.ContentClass.Contact();

            string itemId = string.Empty;
            item.GivenName = contact.First;
            item.MiddleName = contact.Middle;
            item.Surname = contact.Last;

            item.FileAsID = FileAsMappingID.LastSpaceFirst;
            
            item.Body = contact.Body;

            // Up to three addresses, separated by ';', fill Email1 to Email3 in order. For
            // example, "a;b;c;d" gives a, b and c, and d is ignored.
            if (!String.IsNullOrEmpty(contact.Email))
            {
                string[] emails = contact.Email.Split(new char[] { ';'});
                int count = 0;
                foreach (string email in emails)
                {
                    if (count == 0)
                        item.Email1 = email;
                    else if (count == 1)
                        item.Email2 = email;
                    else if (count == 2)
                        item.Email3 = email;
                    count++;
                    // The count goes up after each address. Entries past the third get no slot,
                    // and the loop stops once the count passes 3.
                    if (count > 3)
                        break;
                }
            }

            item.InstantMessengerAddress = contact.ImAddress;
            item.PersonalHomePage = contact.WebPage;

            item.TelephoneNumber = contact.BusinessPhone;
            item.HomePhone = contact.HomePhone;
            item.Mobile = contact.MobilePhone;
            item.FacsimileTelephoneNumber = contact.BusinessFax;

            // AddressType "home" or "other", in any case, picks that set. Any other value,
            // including "business", fills the main address fields.
            if (contact.AddressType.Equals("home", StringComparison.OrdinalIgnoreCase))
            {
                item.HomeStreet = contact.Street;
                item.HomeCity = contact.City;
                item.HomeState = contact.State;
                item.HomePostalCode = contact.ZIPOrPostalCode;
                item.HomeCountry = contact.CountryOrRegion;
            }
            else if (contact.AddressType.Equals("other", StringComparison.OrdinalIgnoreCase))
            {
                item.OtherStreet = contact.Street;
                item.OtherCity = contact.City;
                item.OtherState = contact.State;
                item.OtherPostalCode = contact.ZIPOrPostalCode;
                item.OtherCountry = contact.CountryOrRegion;
            }
            else 
            {
                item.Street = contact.Street;
                item.City = contact.City;
                item.State = contact.State;
                item.PostalCode = contact.ZIPOrPostalCode;
                item.Country = contact.CountryOrRegion;
            }

            item.Organization = contact.Company;
            item.SecretaryName = contact.AssistantName;
            item.Department = contact.Department;
            item.JobTitle = contact.JobTitle;
            item.Manager = contact.ManagerName;
            item.Office = contact.Office;
            item.Profession = contact.Profession;
            item.SpouseName = contact.Spouse;
            item.Nickname = contact.NickName;


            // Birthday and anniversary are parsed only when not blank. Text DateTime.Parse cannot
            // read throws before the contact is created.
            if (!String.IsNullOrWhiteSpace(contact.Birthday))
                item.Birthday = DateTime.Parse(contact.Birthday);

            if (!String.IsNullOrWhiteSpace(contact.Anniversary))
                item.WeddingAnniversary = DateTime.Parse(contact.Anniversary);

            // Categories are split on ',' with surrounding spaces kept.
            if (!String.IsNullOrWhiteSpace(contact.Categorize))
                item.Keywords = contact.Categorize.Split(new char[] { ',' });

            
            // The first response's HRef is taken as the new contact's address.
            MultiStatus multiStatus = resource.CreateItem(item);
            itemId = multiStatus.Response[0].HRef;
            return itemId;
        }

        /// <summary>
        /// Loads the contact and changes the fields that are given non-empty values. When any
        /// address part is given, all five are written to the chosen set, blank parts included.
        /// </summary>
        private void ModifyContact(string itemId, ContactConstruct contact)
        {
            // Fetches the stored contact first, so every field not changed below keeps its server
            // value when SaveItem writes it back.
            Independentsoft.Webdav.Exchange.ContentClass.Contact item = resource.GetContact(itemId);

            if (!String.IsNullOrEmpty(contact.First))
                item.GivenName = contact.First;

            if (!String.IsNullOrEmpty(contact.Middle))
                item.MiddleName = contact.Middle;

            if (!String.IsNullOrEmpty(contact.Last))
                item.Surname = contact.Last;

            if (!String.IsNullOrEmpty(contact.Body))
                item.Body = contact.Body;

            // Any email text rewrites the slots in order, and only as many as are given. One
            // address replaces Email1 and leaves Email2 and Email3 as they were.
            if (!String.IsNullOrEmpty(contact.Email))
            {
                string[] emails = contact.Email.Split(new char[] { ';' });
                int count = 0;
                foreach (string email in emails)
                {
                    if (count == 0)
                        item.Email1 = email;
                    else if (count == 1)
                        item.Email2 = email;
                    else if (count == 2)
                        item.Email3 = email;
                    count++;
                    if (count > 3)
                        break;
                }
            }

            if (!String.IsNullOrEmpty(contact.ImAddress))
                item.InstantMessengerAddress = contact.ImAddress;

            if (!String.IsNullOrEmpty(contact.WebPage))
                item.PersonalHomePage = contact.WebPage;

            if (!String.IsNullOrEmpty(contact.BusinessPhone))
                item.TelephoneNumber = contact.BusinessPhone;
            if (!String.IsNullOrEmpty(contact.HomePhone))
                item.HomePhone = contact.HomePhone;
            if (!String.IsNullOrEmpty(contact.MobilePhone))
                item.Mobile = contact.MobilePhone;
            if (!String.IsNullOrEmpty(contact.BusinessFax))
                item.FacsimileTelephoneNumber = contact.BusinessFax;

            // The five parts are joined and tested once. For example, only a city of "Paris" makes
            // the test true, and then street, state, postal code and country in the chosen set are
            // overwritten with their empty values.
            bool address = !String.IsNullOrEmpty(contact.Street + contact.City + contact.State + contact.ZIPOrPostalCode + contact.CountryOrRegion);
            // Each branch checks address first, so AddressType is only compared when an address
            // part is given.
            if (address && contact.AddressType.Equals("home", StringComparison.OrdinalIgnoreCase))
            {
                item.HomeStreet = contact.Street;
                item.HomeCity = contact.City;
                item.HomeState = contact.State;
                item.HomePostalCode = contact.ZIPOrPostalCode;
                item.HomeCountry = contact.CountryOrRegion;
            }
            else if (address && contact.AddressType.Equals("other", StringComparison.OrdinalIgnoreCase))
            {
                item.OtherStreet = contact.Street;
                item.OtherCity = contact.City;
                item.OtherState = contact.State;
                item.OtherPostalCode = contact.ZIPOrPostalCode;
                item.OtherCountry = contact.CountryOrRegion;
            }
            else if (address)
            {
                item.Street = contact.Street;
                item.City = contact.City;
                item.State = contact.State;
                item.PostalCode = contact.ZIPOrPostalCode;
                item.Country = contact.CountryOrRegion;
            }

            if (!String.IsNullOrEmpty(contact.Company))
                item.Organization = contact.Company;
            if (!String.IsNullOrEmpty(contact.AssistantName))
                item.SecretaryName = contact.AssistantName;
            if (!String.IsNullOrEmpty(contact.Department))
                item.Department = contact.Department;
            if (!String.IsNullOrEmpty(contact.JobTitle))
                item.JobTitle = contact.JobTitle;
            if (!String.IsNullOrEmpty(contact.ManagerName))
                item.Manager = contact.ManagerName;
            if (!String.IsNullOrEmpty(contact.Office))
                item.Office = contact.Office;
            if (!String.IsNullOrEmpty(contact.Profession))
                item.Profession = contact.Profession;
            if (!String.IsNullOrEmpty(contact.Spouse))
                item.SpouseName = contact.Spouse;
            if (!String.IsNullOrEmpty(contact.NickName))
                item.Nickname = contact.NickName;

            // Dates are parsed only when present, and text that cannot be parsed throws before
            // SaveItem.
            if (!String.IsNullOrEmpty(contact.Birthday))
                item.Birthday = DateTime.Parse(contact.Birthday);

            if (!String.IsNullOrEmpty(contact.Anniversary))
                item.WeddingAnniversary = DateTime.Parse(contact.Anniversary);

            // A non-empty Categorize replaces all existing categories with the ','-split list.
            if (!String.IsNullOrEmpty(contact.Categorize))
                item.Keywords = contact.Categorize.Split(new char[] { ',' });
            
            // All the changes go to the server in this one save.
            resource.SaveItem(item);
        }
    }
}

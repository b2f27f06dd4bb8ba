/*
 * Runs search-driven task, contact and email operations against an Exchange mailbox through the
 * EWS managed API, plus delete and move of single items by id and resolution of folder paths. Each
 * bulk method turns its property list into a search filter, resolves the server's current folder
 * path with GetFolderIdFromPath, then pages through find results sorted newest-created first. Each
 * hit is bound again with first-class properties and a text body and turned into a dataset. Read
 * methods step through pages by offset, while delete and move methods re-query until the server
 * reports no more matches. Create and modify methods only fill a construct from the property list
 * and pass it on to the overload taking that construct; all methods share the Service connection,
 * the Server's current folder and the class's page size.
 */
using Exchange = Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using Rebex.Net;
using System.IO;
using AutoMate.Plugins.Email.Core;
using AutoMate.Plugins.Email.Datasets;
using AutoMate.Plugins.Email.Data;
using AutoMate.Plugins.Email.Constructs;
using Rebex.Mail;
using Rebex.Mime.Headers;
using SysFile = System.IO.File;
using AutoMate.Utilities.v10;

namespace AutoMate.Plugins.Email.Exchange
{
    public partial class ExchangeClient: IExchange
    {
        #region [ Task Methods ]
        /// <summary>
        /// Deletes every task in the current folder that matches both the property filter and the
        /// query string, sending each to Deleted Items. Returns one dataset per deleted task, built
        /// with a null attachment filter.
        /// </summary>
        public List<TaskDataset> DeleteTasks(List<Property> taskProperties, string queryString)
        {
            // The full first-class properties with a plain-text body are fetched only by the
            // per-item Bind below. The find view itself asks for nothing but ids and creation
            // time.
            Exchange::PropertySet propertySet = new Exchange::PropertySet(Exchange::BasePropertySet.FirstClassProperties);
            propertySet.RequestedBodyType = Exchange::BodyType.Text;
            List<TaskDataset> datasetCollection = new List<TaskDataset>();

            //build search query
            Exchange::SearchFilter searchFilter = GetTaskSearchFilter(taskProperties);

            Exchange::FolderId currentFolder = GetFolderIdFromPath(Server.CurrentFolder);

            // Deleted items leave the view, so every request starts at offset 0.
            int offset = 0;
            bool moreItemsExists = true;

            while (moreItemsExists)
            {
                //get all task items
                Exchange::ItemView itemView = new Exchange::ItemView(pageSize, offset);
                itemView.PropertySet = new Exchange::PropertySet(Exchange::BasePropertySet.IdOnly,
                                                Exchange::ItemSchema.DateTimeCreated);
                // Sorting by creation time descending means each page holds the newest remaining
                // matches.
                itemView.OrderBy.Add(Exchange::ItemSchema.DateTimeCreated, Exchange::SortDirection.Descending);

                // The query string and the property-derived filter both go to GetFindItemsResults,
                // which fetches one page of matches from the current folder.
                Exchange::FindItemsResults<Exchange::Item> finditemResults = GetFindItemsResults(queryString, searchFilter, itemView, currentFolder);

                foreach (Exchange::Item item in finditemResults.Items)
                {
                    Exchange::Task taskObject = Exchange::Task.Bind(Service, item.Id, propertySet);
                    // The dataset is built before Delete, so the result holds the task as it was
                    // found.
                    datasetCollection.Add(GetTaskDataset(taskObject, null));
                    taskObject.Delete(Exchange::DeleteMode.MoveToDeletedItems);
                }

                // With the offset held at zero, the loop ends only when the server reports no
                // further matches. For 120 matching tasks and a page size of 50, three requests at
                // offset 0 return 50, 50 and 20 items.
                if (!finditemResults.MoreAvailable)
                    moreItemsExists = false;
            }

            return datasetCollection;

        }

        /// <summary>
        /// Returns a dataset for each matching task in the current folder, newest-created first,
        /// with the given attachment options applied to each. Nothing is changed on the server.
        /// </summary>
        public List<TaskDataset> GetTasks(List<Property> taskProperties, string queryString, AttachmentOptionsConstruct attachFilter)
        {
            Exchange::PropertySet propertySet = new Exchange::PropertySet(Exchange::BasePropertySet.FirstClassProperties);
            propertySet.RequestedBodyType = Exchange::BodyType.Text;
            List<TaskDataset> datasetCollection = new List<TaskDataset>();

            //build search query
            Exchange::SearchFilter searchFilter = GetTaskSearchFilter(taskProperties);

            Exchange::FolderId currentFolder = GetFolderIdFromPath(Server.CurrentFolder);

            int offset = 0;
            bool moreItemsExists = true;

            while (moreItemsExists)
            {
                //get all task items
                Exchange::ItemView itemView = new Exchange::ItemView(pageSize, offset);
                itemView.PropertySet = new Exchange::PropertySet(Exchange::BasePropertySet.IdOnly,
                                                Exchange::ItemSchema.DateTimeCreated);
                itemView.OrderBy.Add(Exchange::ItemSchema.DateTimeCreated, Exchange::SortDirection.Descending);

                Exchange::FindItemsResults<Exchange::Item> finditemResults = GetFindItemsResults(queryString, searchFilter, itemView, currentFolder);

                foreach (Exchange::Item item in finditemResults.Items)
                {
                    Exchange::Task taskObject = Exchange::Task.Bind(Service, item.Id, propertySet);
                    datasetCollection.Add(GetTaskDataset(taskObject, attachFilter));
                }

                if (!finditemResults.MoreAvailable)
                    moreItemsExists = false;

                // Items stay where they are, so the offset walks forward one page per request.
                // With a page size of 50 the requests use offsets 0, 50 and 100 until
                // MoreAvailable is false.
                if (moreItemsExists)
                    offset = offset + pageSize;
            }

            return datasetCollection;

        }

        /// <summary>
        /// Fills a fresh TaskConstruct from the property list and passes it to the CreateTask
        /// overload that takes a construct, returning that overload's string.
        /// </summary>
        public string CreateTask(List<Property> taskProperties)
        {
            TaskConstruct taskConstructObject = new TaskConstruct();
            GetExchangeConstruct(taskProperties, taskConstructObject);

            return CreateTask(taskConstructObject);
        }

        /// <summary>
        /// Uses the same property-to-construct step as CreateTask, then hands the item id and the
        /// construct to the construct overload of ModifyTask.
        /// </summary>
        public void ModifyTask(string itemId, List<Property> taskProperties)
        {
            TaskConstruct taskConstructObject = new TaskConstruct();
            GetExchangeConstruct(taskProperties, taskConstructObject);

            ModifyTask(itemId, taskConstructObject);
        }
        #endregion

        #region [ Contact Methods ]

        /// <summary>
        /// Contact counterpart of CreateTask: the properties fill a ContactConstruct, and the
        /// construct overload produces the returned string.
        /// </summary>
        public string CreateContact(List<Property> contactProperties)
        {
            ContactConstruct contactConstructObject = new ContactConstruct();
            GetExchangeConstruct(contactProperties, contactConstructObject);

            return CreateContact(contactConstructObject);
        }

        /// <summary>
        /// Builds a ContactConstruct from the properties and applies it to the item with the given
        /// id through the construct overload.
        /// </summary>
        public void ModifyContact(string itemId, List<Property> contactProperties)
        {
            ContactConstruct contactConstructObject = new ContactConstruct();
            GetExchangeConstruct(contactProperties, contactConstructObject);

            ModifyContact(itemId, contactConstructObject);
        }

        /// <summary>
        /// Moves every matching contact in the current folder to the folder resolved from
        /// destinationFolder. Returns one dataset per contact, built before its move and with no
        /// attachment filter.
        /// </summary>
        public List<ContactDataset> MoveContacts(List<Property> contactProperties, string queryString, string destinationFolder)
        {
            Exchange::PropertySet propertySet = new Exchange::PropertySet(Exchange::BasePropertySet.FirstClassProperties);
            propertySet.RequestedBodyType = Exchange::BodyType.Text;
            List<ContactDataset> datasetCollection = new List<ContactDataset>();

            // Resolved once, before any search. An unknown subfolder name falls back to the
            // well-known root, as GetFolderIdFromPath shows, so contacts can land in that root
            // instead.
            Exchange::FolderId destinationFolderId = GetFolderIdFromPath(destinationFolder);

            //build search query
            Exchange::SearchFilter searchFilter = GetContactSearchFilter(contactProperties);

            Exchange::FolderId currentFolder = GetFolderIdFromPath(Server.CurrentFolder);

            // Moved items leave the view, so every request starts at offset 0, unless they are
            // moved into the searched folder itself.
            int offset = 0;
            bool moreItemsExists = true;

            while (moreItemsExists)
            {
                //get all contact items
                Exchange::ItemView itemView = new Exchange::ItemView(pageSize, offset);
                itemView.PropertySet = new Exchange::PropertySet(Exchange::BasePropertySet.IdOnly,
                                                Exchange::ItemSchema.DateTimeCreated);

                itemView.OrderBy.Add(Exchange::ItemSchema.DateTimeCreated, Exchange::SortDirection.Descending);

                Exchange::FindItemsResults<Exchange::Item> finditemResults = GetFindItemsResults(queryString, searchFilter, itemView, currentFolder);

                foreach (Exchange::Item item in finditemResults.Items)
                {
                    Exchange::Contact contactObject = Exchange::Contact.Bind(Service, item.Id, propertySet);
                    // The dataset is captured before Move, while the bound contact still reflects
                    // its place in the searched folder.
                    datasetCollection.Add(GetContactDataset(contactObject, null));
                    contactObject.Move(destinationFolderId);
                }

                if (!finditemResults.MoreAvailable)
                    moreItemsExists = false;

                // When the destination is the searched folder, moved contacts stay in the results.
                // The offset must then advance, or the same first page would be fetched and moved
                // again on every pass. With a page size of 50 the offsets run 0, 50, 100.
                if (moreItemsExists && destinationFolderId.Equals(currentFolder))
                    offset = offset + pageSize;
            }

            return datasetCollection;
        }

        /// <summary>
        /// Delete counterpart of MoveContacts: each matching contact is sent to Deleted Items after
        /// its dataset is captured.
        /// </summary>
        public List<ContactDataset> DeleteContacts(List<Property> contactProperties, string queryString)
        {
            Exchange::PropertySet propertySet = new Exchange::PropertySet(Exchange::BasePropertySet.FirstClassProperties);
            propertySet.RequestedBodyType = Exchange::BodyType.Text;
            List<ContactDataset> datasetCollection = new List<ContactDataset>();

            //build search query
            Exchange::SearchFilter searchFilter = GetContactSearchFilter(contactProperties);

            Exchange::FolderId currentFolder = GetFolderIdFromPath(Server.CurrentFolder);

            // Deleted items leave the view, so every request starts at offset 0.
            int offset = 0;
            bool moreItemsExists = true;

            while (moreItemsExists)
            {
                //get all contact items
                Exchange::ItemView itemView = new Exchange::ItemView(pageSize, offset);
                itemView.PropertySet = new Exchange::PropertySet(Exchange::BasePropertySet.IdOnly,
                                                Exchange::ItemSchema.DateTimeCreated);
                itemView.OrderBy.Add(Exchange::ItemSchema.DateTimeCreated, Exchange::SortDirection.Descending);

                Exchange::FindItemsResults<Exchange::Item> finditemResults = GetFindItemsResults(queryString, searchFilter, itemView, currentFolder);

                foreach (Exchange::Item item in finditemResults.Items)
                {
                    Exchange::Contact contactObject = Exchange::Contact.Bind(Service, item.Id, propertySet);
                    datasetCollection.Add(GetContactDataset(contactObject, null));
                    contactObject.Delete(Exchange::DeleteMode.MoveToDeletedItems);
                }

                // As in DeleteTasks, the loop ends because deleted contacts drop out of the view.
                // Each offset-0 request eventually comes back with MoreAvailable false.
                if (!finditemResults.MoreAvailable)
                    moreItemsExists = false;
            }

            return datasetCollection;
        }

        /// <summary>
        /// Read-only contact search over the current folder. Each dataset has the caller's
        /// attachment options applied.
        /// </summary>
        public List<ContactDataset> GetContacts(List<Property> contactProperties, string queryString, AttachmentOptionsConstruct attachFilter)
        {
            Exchange::PropertySet propertySet = new Exchange::PropertySet(Exchange::BasePropertySet.FirstClassProperties);
            propertySet.RequestedBodyType = Exchange::BodyType.Text;
            List<ContactDataset> datasetCollection = new List<ContactDataset>();

            //build search query
            Exchange::SearchFilter searchFilter = GetContactSearchFilter(contactProperties);

            Exchange::FolderId currentFolder = GetFolderIdFromPath(Server.CurrentFolder);

            int offset = 0;
            bool moreItemsExists = true;

            while (moreItemsExists)
            {
                //get all contact items
                Exchange::ItemView itemView = new Exchange::ItemView(pageSize, offset);
                itemView.PropertySet = new Exchange::PropertySet(Exchange::BasePropertySet.IdOnly,
                                                Exchange::ItemSchema.DateTimeCreated);
                itemView.OrderBy.Add(Exchange::ItemSchema.DateTimeCreated, Exchange::SortDirection.Descending);

                Exchange::FindItemsResults<Exchange::Item> finditemResults = GetFindItemsResults(queryString, searchFilter, itemView, currentFolder);

                foreach (Exchange::Item item in finditemResults.Items)
                {
                    Exchange::Contact contactObject = Exchange::Contact.Bind(Service, item.Id, propertySet);
                    datasetCollection.Add(GetContactDataset(contactObject, attachFilter));
                }

                if (!finditemResults.MoreAvailable)
                    moreItemsExists = false;

                // Same paging as GetTasks: the offset grows by one page size per request and stops
                // once the server reports nothing more.
                if (moreItemsExists)
                    offset = offset + pageSize;
            }

            return datasetCollection;
        }
        #endregion

        #region [ Emails Methods ]
        /// <summary>
        /// Moves every matching email in the current folder to the destination path and returns
        /// their data. The property list feeds the email search filter.
        /// </summary>
        public List<EmailDataset> MoveEmails(List<Property> emailProperties, string queryString, string destinationFolder)
        {
            // Only the per-item Bind uses this property set. The find view below carries ids and
            // creation time alone.
            Exchange::PropertySet propertySet = new Exchange::PropertySet(Exchange::BasePropertySet.FirstClassProperties);
            propertySet.RequestedBodyType = Exchange::BodyType.Text;
            List<EmailDataset> datasetCollection = new List<EmailDataset>();

            // Resolved before the search, so a bad destination path takes effect before any email
            // is touched.
            Exchange::FolderId destinationFolderId = GetFolderIdFromPath(destinationFolder);

            //build search query
            Exchange::SearchFilter searchFilter = GetEmailSearchFilter(emailProperties);

            Exchange::FolderId currentFolder = GetFolderIdFromPath(Server.CurrentFolder);

            // Moved items leave the view, so every request starts at offset 0, unless they are
            // moved into the searched folder itself.
            int offset = 0;
            bool moreItemsExists = true;

            while (moreItemsExists)
            {
                //get all email items
                Exchange::ItemView itemView = new Exchange::ItemView(pageSize, offset);
                itemView.PropertySet = new Exchange::PropertySet(Exchange::BasePropertySet.IdOnly,
                                                Exchange::ItemSchema.DateTimeCreated);

                itemView.OrderBy.Add(Exchange::ItemSchema.DateTimeCreated, Exchange::SortDirection.Descending);

                Exchange::FindItemsResults<Exchange::Item> finditemResults = GetFindItemsResults(queryString, searchFilter, itemView, currentFolder);

                foreach (Exchange::Item item in finditemResults.Items)
                {
                    Exchange::EmailMessage emailObject = Exchange::EmailMessage.Bind(Service, item.Id, propertySet);
                    // The null attachment filter here matches the other move and delete methods.
                    // Attachment options are applied only by the Get methods.
                    datasetCollection.Add(GetEmailDataset(emailObject, null));
                    emailObject.Move(destinationFolderId);
                }

                if (!finditemResults.MoreAvailable)
                    moreItemsExists = false;

                // Same rule as in MoveContacts: paging forward happens only when moved emails stay
                // in the searched folder.
                if (moreItemsExists && destinationFolderId.Equals(currentFolder))
                    offset = offset + pageSize;
            }

            return datasetCollection;
        }

        /// <summary>
        /// Email counterpart of DeleteContacts: matching messages are sent to Deleted Items, and
        /// their datasets are returned in newest-created order.
        /// </summary>
        public List<EmailDataset> DeleteEmails(List<Property> emailProperties, string queryString)
        {
            Exchange::PropertySet propertySet = new Exchange::PropertySet(Exchange::BasePropertySet.FirstClassProperties);
            propertySet.RequestedBodyType = Exchange::BodyType.Text;
            List<EmailDataset> datasetCollection = new List<EmailDataset>();

            //build search query
            Exchange::SearchFilter searchFilter = GetEmailSearchFilter(emailProperties);

            Exchange::FolderId currentFolder = GetFolderIdFromPath(Server.CurrentFolder);

            // Deleted items leave the view, so every request starts at offset 0.
            int offset = 0;
            bool moreItemsExists = true;

            while (moreItemsExists)
            {
                //get all email items
                Exchange::ItemView itemView = new Exchange::ItemView(pageSize, offset);
                itemView.PropertySet = new Exchange::PropertySet(Exchange::BasePropertySet.IdOnly,
                                                Exchange::ItemSchema.DateTimeCreated);
                itemView.OrderBy.Add(Exchange::ItemSchema.DateTimeCreated, Exchange::SortDirection.Descending);

                Exchange::FindItemsResults<Exchange::Item> finditemResults = GetFindItemsResults(queryString, searchFilter, itemView, currentFolder);

                foreach (Exchange::Item item in finditemResults.Items)
                {
                    Exchange::EmailMessage emailObject = Exchange::EmailMessage.Bind(Service, item.Id, propertySet);
                    datasetCollection.Add(GetEmailDataset(emailObject, null));
                    // Delete runs per message right after its dataset is added, so if a later Bind
                    // or Delete throws, the messages already handled are gone while the list being
                    // built is lost.
                    emailObject.Delete(Exchange::DeleteMode.MoveToDeletedItems);
                }

                if (!finditemResults.MoreAvailable)
                    moreItemsExists = false;
            }

            return datasetCollection;
        }

        /// <summary>
        /// Read-only email search over the current folder. Each dataset has the caller's attachment
        /// options applied.
        /// </summary>
        public List<EmailDataset> GetEmails(List<Property> emailProperties, string queryString, AttachmentOptionsConstruct attachFilter)
        {
            Exchange::PropertySet propertySet = new Exchange::PropertySet(Exchange::BasePropertySet.FirstClassProperties);
            propertySet.RequestedBodyType = Exchange::BodyType.Text;
            List<EmailDataset> datasetCollection = new List<EmailDataset>();

            //build search query
            Exchange::SearchFilter searchFilter = GetEmailSearchFilter(emailProperties);

            Exchange::FolderId currentFolder = GetFolderIdFromPath(Server.CurrentFolder);

            int offset = 0;
            bool moreItemsExists = true;

            while (moreItemsExists)
            {
                //get all email items
                Exchange::ItemView itemView = new Exchange::ItemView(pageSize, offset);
                itemView.PropertySet = new Exchange::PropertySet(Exchange::BasePropertySet.IdOnly,
                                                Exchange::ItemSchema.DateTimeCreated);
                itemView.OrderBy.Add(Exchange::ItemSchema.DateTimeCreated, Exchange::SortDirection.Descending);

                Exchange::FindItemsResults<Exchange::Item> finditemResults = GetFindItemsResults(queryString, searchFilter, itemView, currentFolder);

                foreach (Exchange::Item item in finditemResults.Items)
                {
                    Exchange::EmailMessage emailObject = Exchange::EmailMessage.Bind(Service, item.Id, propertySet);
                    datasetCollection.Add(GetEmailDataset(emailObject, attachFilter));
                }

                if (!finditemResults.MoreAvailable)
                    moreItemsExists = false;

                // The offset advances only while more pages remain, giving requests at 0,
                // pageSize, 2×pageSize and so on.
                if (moreItemsExists)
                    offset = offset + pageSize;
            }

            return datasetCollection;
        }
        #endregion

        #region [ Common Methods ]
        /// <summary>
        /// Binds the item by its id string as a generic Item, whatever its type, and moves it to
        /// Deleted Items.
        /// </summary>
        public void DeleteSingleObject(string itemId)
        {
            Exchange::Item exchangeItem = Exchange::Item.Bind(Service, new Exchange::ItemId(itemId));

            if (exchangeItem != null)
            {
                exchangeItem.Delete(Exchange::DeleteMode.MoveToDeletedItems);
            }
        }

        /// <summary>
        /// Binds any item by id and moves it to the folder resolved from the path. The path is
        /// resolved only after the bind has succeeded.
        /// </summary>
        public void MoveSingleObject(string itemId, string destinationFolder)
        {
            Exchange::Item exchangeItem = Exchange::Item.Bind(Service, new Exchange::ItemId(itemId));

            if (exchangeItem != null)
            {
                Exchange::FolderId destinationFolderId = GetFolderIdFromPath(destinationFolder);

                if (destinationFolderId != null)
                    exchangeItem.Move(destinationFolderId);
            }
        }

        /// <summary>
        /// Returns the Service endpoint URL as text, or an empty string when no Service is set.
        /// </summary>
        public string GetServiceUrl()
        {
            if (Service != null)
            {
                return Service.Url.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Turns a slash-separated path into a folder id. The first segment names a well-known
        /// folder, and each later segment is looked up by name as a child of the folder found so
        /// far. A null path throws at Split.
        /// </summary>
        private Exchange::FolderId GetFolderIdFromPath(string path)
        {
            //[*only if it's at the start*] => /default/subfolder[*or any number of folders in a row*]
            //parse to get the Well Known Folder
            string[] folders = path.Split(System.IO.Path.AltDirectorySeparatorChar);
            // The first segment is converted to a WellKnownFolderName, with Inbox passed as the
            // fallback value.
            Exchange::WellKnownFolderName wellKnownFolder = AutoMate.Utilities.v10.StringUtilities.StringToEnum<Exchange::WellKnownFolderName>(folders[0], Exchange::WellKnownFolderName.Inbox);
            // The well-known name converts implicitly to a FolderId, which serves as the starting
            // parent for the child lookups.
            Exchange::FolderId rootFolder = wellKnownFolder;

            //iterate from second folder
            for (int folderIndex = 0; folderIndex < folders.Length - 1; folderIndex++)
            {
                //look up the child folder by the name
                string folderName = folders[folderIndex + 1];

                // Trace for "Inbox/Projects/Archive": index 0 looks up Projects under Inbox, then
                // index 1 looks up Archive under Projects. A single-segment path skips the loop
                // and returns the well-known folder.
                rootFolder = GetChildFolderId(rootFolder, folderName);

                // If any segment is not found, the whole path falls back to the well-known root,
                // not to the deepest folder that was found.
                if (rootFolder == null)
                    return wellKnownFolder;
            }

            return rootFolder;
        }
        #endregion
    }
}

/*
 * Declares the contracts for mailbox back ends. IGetEmail covers reading headers or full messages,
 * archiving and deleting. IExchange adds sending and per-kind management of appointments, tasks,
 * contacts and emails. Both start with Connect, but only IGetEmail declares Disconnect. Their list
 * retrieval and delete methods take a MessageFilter, and methods that return message content also
 * take an AttachmentOptionsConstruct.
 */
using System.Collections.Generic;
using AutoMate.Plugins.Email.Datasets;
using AutoMate.Plugins.Email.Filters;
using AutoMate.Plugins.Email.Constructs;
using AutoMate.Plugins.Email.Actions;
using AutoMate.Plugins.Email.Binders.Exchange;

namespace AutoMate.Plugins.Email.Core
{
    public interface IGetEmail
    {
        /// <summary>
        /// None of the other members takes server or credential arguments.
        /// </summary>
        void Connect();
        /// <summary>
        /// Here removeMail comes before the filter, while GetAllMessages and ArchiveAllMessages
        /// take the filter first, so positional calls must watch the order.
        /// </summary>
        List<MessageDataset> GetAllHeaders(bool removeMail, MessageFilter msgFilter);
        List<MessageDataset> GetAllMessages(MessageFilter msgFilter, bool removeMail, AttachmentOptionsConstruct attachFilter);
        /// <summary>
        /// The destination and SaveMode decide where and how messages are written, and the archived
        /// messages are returned as datasets.
        /// </summary>
        List<MessageDataset> ArchiveAllMessages(MessageFilter msgFilter,bool removeMail, string destination, SaveMode mode);
        /// <summary>
        /// Takes both a sequence number and a message ID; MessageMode's ID and Sequence values name
        /// these two keys.
        /// </summary>
        MessageDataset GetSingleMessages(int sequenceNumber, string messageID, bool removeMail, AttachmentOptionsConstruct attachFilter);
        void DeleteAllMessages(MessageFilter msgFilter);
        void DeleteSingleMessages(int sequenceNumber, string messageID);
        void Disconnect();
    }

    /// <summary>
    /// Unlike IGetEmail, it declares SendEmail and no Disconnect, and its single-message members
    /// take only a string ID with no sequence number.
    /// </summary>
    public interface IExchange
    {
        void Connect();
        void SendEmail(MessageConstruct msgConstruct);
        List<MessageDataset> GetAllHeaders(bool removeMail, MessageFilter msgFilter);
        List<MessageDataset> GetAllMessages(MessageFilter msgFilter, bool removeMail, AttachmentOptionsConstruct attachFilter);
        List<MessageDataset> ArchiveAllMessages(MessageFilter msgFilter, bool removeMail, string destination, SaveMode mode);
        MessageDataset GetSingleMessages(string messageID, bool removeMail, AttachmentOptionsConstruct attachFilter);
        void DeleteAllMessages(MessageFilter msgFilter);
        void DeleteSingleMessages(string messageID);
        //Appointments
        string CreateAppointment(List<Data.Property> appointmentProperties);
        void ModifyAppointment(string itemId, List<Data.Property> appointmentProperties);
        /// <summary>
        /// The bulk Move, Delete and Get methods for each kind take a property list and a
        /// queryString and return the matching items as datasets of that kind.
        /// </summary>
        List<AppointmentDataset> MoveAppointments(List<Data.Property> appointmentProperties, string queryString, string destinationFolder);
        /// <summary>
        /// Only appointment deletion adds the cancelAppointment flag and the cancelMessage text.
        /// </summary>
        List<AppointmentDataset> DeleteAppointments(List<Data.Property> appointmentProperties, string queryString, bool cancelAppointment, string cancelMessage);
        List<AppointmentDataset> GetAppointments(List<Data.Property> appointmentProperties, string queryString, AttachmentOptionsConstruct attachFilter);

        //Tasks
        string CreateTask(List<Data.Property> taskProperties);
        void ModifyTask(string itemId, List<Data.Property> taskProperties);
        List<TaskDataset> MoveTasks(List<Data.Property> taskProperties, string queryString, string destinationFolder);
        List<TaskDataset> DeleteTasks(List<Data.Property> taskProperties, string queryString);
        List<TaskDataset> GetTasks(List<Data.Property> taskProperties, string queryString, AttachmentOptionsConstruct attachFilter);

        //Contacts
        string CreateContact(List<Data.Property> contactProperties);
        void ModifyContact(string itemId, List<Data.Property> contactProperties);
        List<ContactDataset> MoveContacts(List<Data.Property> contactProperties, string queryString, string destinationFolder);
        List<ContactDataset> DeleteContacts(List<Data.Property> contactProperties, string queryString);
        List<ContactDataset> GetContacts(List<Data.Property> contactProperties, string queryString, AttachmentOptionsConstruct attachFilter);

        //Email
        List<EmailDataset> MoveEmails(List<Data.Property> emailProperties, string queryString, string destinationFolder);
        List<EmailDataset> DeleteEmails(List<Data.Property> emailProperties, string queryString);
        List<EmailDataset> GetEmails(List<Data.Property> emailProperties, string queryString, AttachmentOptionsConstruct attachFilter);


        /// <summary>
        /// These act on a single item of any kind by its ID, unlike the per-kind bulk methods
        /// above.
        /// </summary>
        void DeleteSingleObject(string itemId);
        void MoveSingleObject(string itemId, string destinationFolder);
    }
}

/*
 * Holds the fields of an appointment as strings, each starting empty, and tells callers which .NET
 * or Exchange Web Services type each named field should be converted to. GetPropertyType is the
 * only logic: it matches the name against fixed groups and falls back to string.
 */
using System;

namespace AutoMate.Plugins.Email.Constructs
{
    public class AppointmentConstruct
    {
        public string Subject { get; set; }
        public string Location { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string AllDayEvent { get; set; }
        public string Body { get; set; }
        public string Importance { get; set; }
        public string Sensitivity { get; set; }
        public string RequiredAttendees { get; set; }
        public string OptionalAttendees { get; set; }
        public string Resources { get; set; }
        public string Categorize { get; set; }
        public string BusyStatus { get; set; }
        public string AllowNewTimeProposals { get; set; }
        public string RequestResponses { get; set; }
        public string Reminder { get; set; }
        public string SendInvitationsMode { get; set; }
        public string Attachments { get; set; }

        public AppointmentConstruct()
        {
            Subject = string.Empty;
            Location = string.Empty;
            StartTime = string.Empty;
            EndTime = string.Empty;
            AllDayEvent = string.Empty;
            Body = string.Empty;
            Importance = string.Empty;
            Sensitivity = string.Empty;
            RequiredAttendees = string.Empty;
            OptionalAttendees = string.Empty;
            Resources = string.Empty;
            Categorize = string.Empty;
            BusyStatus = string.Empty;
            AllowNewTimeProposals = string.Empty;
            RequestResponses = string.Empty;
            Reminder = string.Empty;
            Attachments = string.Empty;
            SendInvitationsMode = string.Empty;
        }

        /// <summary>
        /// Names are compared with case-sensitive ordinal Equals, so "starttime" falls through to
        /// string, and a null name throws NullReferenceException. Because the method is virtual,
        /// subclasses may map further names.
        /// </summary>
        public virtual Type GetPropertyType(string propertyName)
        {
            if (propertyName.Equals("StartTime") || propertyName.Equals("EndTime"))
                return typeof(DateTime);
            // These three flags map to Boolean while their properties hold text, so callers must
            // convert between the two.
            if(propertyName.Equals("AllDayEvent") || propertyName.Equals("AllowNewTimeProposals") || propertyName.Equals("RequestResponses"))
                return typeof(Boolean);
            if(propertyName.Equals("Importance"))
                return typeof(Microsoft.Exchange.WebServices.Data.Importance);
            if (propertyName.Equals("Sensitivity"))
                return typeof(Microsoft.Exchange.WebServices.Data.Sensitivity);
            // BusyStatus maps to the EWS LegacyFreeBusyStatus enum, not to a type named after the
            // property.
            if (propertyName.Equals("BusyStatus"))
                return typeof(Microsoft.Exchange.WebServices.Data.LegacyFreeBusyStatus);
            if (propertyName.Equals("SendInvitationsMode"))
                return typeof(Microsoft.Exchange.WebServices.Data.SendInvitationsMode);
            // Every other name, including Reminder, Attachments, the attendee lists and unknown
            // names, is treated as string.
            return typeof(string);
        }
    }
}

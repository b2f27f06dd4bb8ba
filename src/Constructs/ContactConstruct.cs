/*
 * Holds a contact's fields as strings and reports which of them should be converted to DateTime,
 * with all other names treated as text.
 */
using System;

namespace AutoMate.Plugins.Email.Constructs
{
    public class ContactConstruct
    {
        public string First { get; set; }
        public string Middle { get; set; }
        public string Last { get; set; }
        public string FileAs { get; set; }
        public string Company { get; set; }
        public string Categorize { get; set; }
        public string BusinessPhone { get; set; }
        public string HomePhone { get; set; }
        public string BusinessFax { get; set; }
        public string MobilePhone { get; set; }
        public string Email { get; set; }
        public string ImAddress { get; set; }
        public string WebPage { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZIPOrPostalCode { get; set; }
        public string CountryOrRegion { get; set; }
        public string AddressType { get; set; }
        public string Body { get; set; }
        public string JobTitle { get; set; }
        public string Department { get; set; }
        public string Office { get; set; }
        public string Profession { get; set; }
        public string ManagerName { get; set; }
        public string AssistantName { get; set; }
        public string NickName { get; set; }
        public string Spouse { get; set; }
        /// <summary>
        /// Birthday and Anniversary are kept as strings and start as empty strings from the
        /// constructor, which DateTime parsing rejects.
        /// </summary>
        public string Birthday { get; set; }
        public string Anniversary { get; set; }

        /// <summary>
        /// FileAs and WebPage are not initialised here and start as null, while all other fields
        /// start empty.
        /// </summary>
        public ContactConstruct()
        {
            First = string.Empty;
            Middle = string.Empty;
            Last = string.Empty;
            Company = string.Empty;
            Categorize = string.Empty;
            BusinessPhone = string.Empty;
            HomePhone = string.Empty;
            BusinessFax = string.Empty;
            MobilePhone = string.Empty;
            Email = string.Empty;
            ImAddress = string.Empty;
            Street = string.Empty;
            City = string.Empty;
            State = string.Empty;
            ZIPOrPostalCode = string.Empty;
            CountryOrRegion = string.Empty;
            AddressType = string.Empty;
            Body = string.Empty;
            JobTitle = string.Empty;
            Department = string.Empty;
            Office = string.Empty;
            Profession = string.Empty;
            ManagerName = string.Empty;
            AssistantName = string.Empty;
            NickName = string.Empty;
            Spouse = string.Empty;
            Birthday = string.Empty;
            Anniversary = string.Empty;
        }

        /// <summary>
        /// Only Birthday and Anniversary map to DateTime, matched with case-sensitive ordinal
        /// Equals. Every other name returns string, including the phone numbers, ZIPOrPostalCode
        /// and names not declared here. A null propertyName throws NullReferenceException because
        /// Equals is called on it. The method is virtual, so derived types can add mappings.
        /// </summary>
        public virtual Type GetPropertyType(string propertyName)
        {
            if(propertyName.Equals("Birthday") || propertyName.Equals("Anniversary"))
                return typeof(DateTime);
            return typeof(string);
        }
    }
}

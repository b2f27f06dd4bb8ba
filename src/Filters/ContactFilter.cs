/*
 * Adds contact filter fields that start as empty strings, and reports what type each field's text
 * stands for.
 */
using System;
using AutoMate.Plugins.Email.Constructs;

namespace AutoMate.Plugins.Email.Filters
{
	public class ContactFilter : ContactConstruct
	{
		public string HasAttachments { get; set; }

		public string FullName { get; set; }

		public string DateTimeCreated { get; set; }

		public ContactFilter()
		{
			HasAttachments = string.Empty;
			FullName = string.Empty;
			DateTimeCreated = string.Empty;
		}

		/// <summary>
		/// Names match case-sensitively: HasAttachments maps to bool and DateTimeCreated to string,
		/// while any other name, FullName included, falls through to the base class.
		/// </summary>
		public override Type GetPropertyType(string propertyName)
		{
			if (propertyName.Equals("HasAttachments"))
				return typeof(bool);
			if (propertyName.Equals("DateTimeCreated"))
				return typeof(string);
			return base.GetPropertyType(propertyName);
		}
	}
}

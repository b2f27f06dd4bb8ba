/*
 * Adds email filter fields that start as empty strings, and reports the type each field's text
 * stands for.
 */
using System;
using AutoMate.Plugins.Email.Constructs;

namespace AutoMate.Plugins.Email.Filters
{
	public class EmailFilter : EmailConstruct
	{
		public string HasAttachments { get; set; }

		public string HasBeenRead { get; set; }

		public string DateReceived { get; set; }

		public EmailFilter()
		{
			HasAttachments = string.Empty;
			HasBeenRead = string.Empty;
			DateReceived = string.Empty;
		}

		/// <summary>
		/// Exact, case-sensitive names: HasAttachments and HasBeenRead map to bool, DateReceived to
		/// DateTime, and every other name goes to the base class.
		/// </summary>
		public override Type GetPropertyType(string propertyName)
		{
			if (propertyName.Equals("HasAttachments") || propertyName.Equals("HasBeenRead"))
				return typeof(bool);
			if (propertyName.Equals("DateReceived"))
				return typeof(DateTime);
			return base.GetPropertyType(propertyName);
		}
	}
}

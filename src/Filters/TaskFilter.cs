/*
 * Adds task filter fields that start as empty strings, and reports the type each field's text
 * stands for, including the EWS TaskMode enum.
 */
using System;
using AutoMate.Plugins.Email.Constructs;
using Microsoft.Exchange.WebServices.Data;

namespace AutoMate.Plugins.Email.Filters
{
	public class TaskFilter : TaskConstruct
	{
		public string Owner { get; set; }

		public string HasAttachments { get; set; }

		public string Mode { get; set; }

		public string IsComplete { get; set; }

		public TaskFilter()
		{
			Owner = string.Empty;
			HasAttachments = string.Empty;
			Mode = string.Empty;
			IsComplete = string.Empty;
		}

		/// <summary>
		/// Exact, case-sensitive names: HasAttachments and IsComplete give bool and Mode gives
		/// TaskMode, while any other name, Owner included, is left to the base class.
		/// </summary>
		public override Type GetPropertyType(string propertyName)
		{
			if (propertyName.Equals("HasAttachments") || propertyName.Equals("IsComplete"))
				return typeof(bool);
			if (propertyName.Equals("Mode"))
				return typeof(TaskMode);
			return base.GetPropertyType(propertyName);
		}
	}
}

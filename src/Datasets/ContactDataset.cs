/*
 * Extends the contact filter fields with an identifier and attachment text.
 */
using AutoMate.Plugins.Email.Filters;

namespace AutoMate.Plugins.Email.Datasets
{
	public class ContactDataset : ContactFilter
	{
		public string Id { get; set; }

		public string Attachments { get; set; }
	}
}

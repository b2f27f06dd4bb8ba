/*
 * Extends the email filter fields with header text, a message identifier and an id.
 */
using AutoMate.Plugins.Email.Filters;
using Rebex.Mail;

namespace AutoMate.Plugins.Email.Datasets
{
	public class EmailDataset : EmailFilter
	{
		public string Headers { get; set; }

		public string MessageID { get; set; }

		public string Id { get; set; }
	}
}

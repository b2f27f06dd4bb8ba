/*
 * Carries one message's addresses, subject, bodies, headers, date, identifiers and file, all as
 * plain strings.
 */
namespace AutoMate.Plugins.Email.Datasets
{
	public class MessageDataset
	{
		public string FromAddress { get; set; }

		public string ToAddress { get; set; }

		public string CcAddress { get; set; }

		public string ReplyAddress { get; set; }

		public string Attachments { get; set; }

		public string Subject { get; set; }

		public string Body { get; set; }

		public string Headers { get; set; }

		/// <summary>
		/// Kept as text; nothing here parses or checks it as a date.
		/// </summary>
		public string DateReceived { get; set; }

		public string MessageID { get; set; }

		public string Address { get; set; }

		public string BodyHtml { get; set; }

		public string File { get; set; }

		/// <summary>
		/// Sets every property to an empty string, so a newly built instance has no null fields
		/// until a caller assigns one.
		/// </summary>
		public MessageDataset()
		{
			FromAddress = string.Empty;
			ToAddress = string.Empty;
			CcAddress = string.Empty;
			ReplyAddress = string.Empty;
			Attachments = string.Empty;
			Subject = string.Empty;
			Body = string.Empty;
			Headers = string.Empty;
			DateReceived = string.Empty;
			MessageID = string.Empty;
			Address = string.Empty;
			BodyHtml = string.Empty;
			File = string.Empty;
		}
	}
}

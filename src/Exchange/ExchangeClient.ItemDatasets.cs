/*
 * Turns Exchange tasks, contacts and e-mail messages into string-valued datasets, finds a free
 * file name, runs item searches, validates server certificates and redirections, copies named
 * values onto objects and creates calendar appointments. The dataset builders read each item
 * property in its own try block. A property that is unloaded or fails to read leaves only its own
 * field unset. When an item has attachments, each builder passes its options to GetAttachments,
 * which may also save files through GetUniqueFileName. CreateAppointment and GetFindItemsResults
 * use the instance's Service, and CreateAppointment also uses Server.CurrentFolder.
 */
using AutoMate.Plugins.Email.Constructs;
using AutoMate.Plugins.Email.Core;
using AutoMate.Plugins.Email.Datasets;
using AutoMate.Resources.Plugins;
using AutoMate.Utilities.v10;
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using SearchFilter = Microsoft.Exchange.WebServices.Data.SearchFilter;
using Task = Microsoft.Exchange.WebServices.Data.Task;

namespace AutoMate.Plugins.Email.Exchange
{
	/// <summary>
	/// Exchange Client
	/// </summary>
	public partial class ExchangeClient : IExchange
	{
		#region Get datasets

		/// <summary>
		/// Get Task Dataset
		/// </summary>
		/// <param name="task"></param>
		/// <param name="attachOptions"></param>
		/// <returns></returns>
		private static TaskDataset GetTaskDataset(Task task, AttachmentOptionsConstruct attachOptions)
		{
			// Every field of the dataset starts unset and is filled only when its read succeeds. A
			// caller therefore cannot tell an empty property from one that failed to load.
			TaskDataset returnDataset = new TaskDataset();

			try
			{
				if (!String.IsNullOrEmpty(task.Subject)) { returnDataset.Subject = task.Subject; }
			}
			catch { }
			try
			{
				if (!String.IsNullOrEmpty(task.Owner)) { returnDataset.Owner = task.Owner; }
			}
			catch { }
			try
			{
				// The string test goes through MessageBody's implicit conversion to text. An empty
				// body leaves Body unset rather than setting it to an empty string.
				if (!String.IsNullOrEmpty(task.Body)) { returnDataset.Body = task.Body.Text; }
			}
			catch { }
			try
			{
				// A null start date is skipped. Otherwise the date is formatted with
				// DateTime.ToString in the current culture.
				if (task.StartDate != null)
					returnDataset.StartDate = task.StartDate.Value.ToString();
			}
			catch { }
			try
			{
				if (task.DueDate != null)
					returnDataset.DueDate = task.DueDate.Value.ToString();
			}
			catch { }
			try
			{
				if (task.CompleteDate != null)
					returnDataset.DateCompleted = task.CompleteDate.Value.ToString();
			}
			catch { }
			try
			{
				// The reminder time is turned into text with no null check. If reading it throws,
				// the catch leaves Reminder unset.
				returnDataset.Reminder = task.ReminderDueBy.ToString();
			}
			catch { }
			try
			{
				returnDataset.IsComplete = task.IsComplete.ToString();
			}
			catch { }
			try
			{
				returnDataset.Mode = task.Mode.ToString();
			}
			catch { }
			try
			{
				if (task.Id != null)
					returnDataset.Id = task.Id.ToString();
			}
			catch { }
			try
			{
				returnDataset.Status = task.Status.ToString();
			}
			catch { }
			try
			{
				if (task.Categories != null && task.Categories.Count > 0)
				{
					// The categories are joined with commas and no spaces, so the categories Red
					// and Work give "Red,Work".
					returnDataset.Categorize = string.Join(",", task.Categories);
				}
			}
			catch { }
			try
			{
				returnDataset.Importance = task.Importance.ToString();
			}
			catch { }
			try
			{
				returnDataset.Sensitivity = task.Sensitivity.ToString();
			}
			catch { }
			try
			{
				// The task's contacts go into the To field, joined with commas in the same way as
				// categories.
				if (task.Contacts != null && task.Contacts.Count > 0)
					returnDataset.To = string.Join(",", task.Contacts);
			}
			catch { }
			try
			{
				// The flag is written before the attachment list. If saving an attachment throws,
				// HasAttachments is still set and only Attachments stays unset.
				returnDataset.HasAttachments = task.HasAttachments.ToString();
				// With attachment options, GetAttachments may also write the files to disk.
				// Otherwise it only lists the attachment names.
				if (task.HasAttachments) returnDataset.Attachments = GetAttachments(task, attachOptions);
			}
			catch { }
			try
			{
				if (task.TotalWork != null)
					returnDataset.TotalWork = task.TotalWork.Value.ToString();
			}
			catch { }
			try
			{
				if (task.ActualWork != null)
					returnDataset.ActualWork = task.ActualWork.Value.ToString();
			}
			catch { }
			try
			{
				returnDataset.Mileage = task.Mileage;
			}
			catch { }
			try
			{
				returnDataset.BillingInformation = task.BillingInformation;
			}
			catch { }
			try
			{
				// The companies are joined with no null check. A null collection makes String.Join
				// throw, and the catch leaves Company unset.
				returnDataset.Company = String.Join(",", task.Companies);
			}
			catch { }
			try
			{
				returnDataset.PercentComplete = task.PercentComplete.ToString();
			}
			catch { }

			return returnDataset;
		}

		/// <summary>
		/// Get Contact Dataset
		/// </summary>
		/// <param name="contact"></param>
		/// <param name="attachOptions"></param>
		/// <returns></returns>
		private static ContactDataset GetContactDataset(Contact contact, AttachmentOptionsConstruct attachOptions)
		{
			// Fields are filled in the same way as in GetTaskDataset: each read is isolated, and
			// failures leave their field unset.
			ContactDataset returnDataset = new ContactDataset();

			try
			{
				// A null CompleteName throws here, and the catch leaves FullName unset.
				if (!String.IsNullOrEmpty(contact.CompleteName.FullName))
				{
					returnDataset.FullName = contact.CompleteName.FullName;
				}
			}
			catch { }
			try
			{
				returnDataset.First = contact.GivenName;
			}
			catch { }
			try
			{
				returnDataset.Middle = contact.MiddleName;
			}
			catch { }
			try
			{
				returnDataset.Last = contact.Surname;
			}
			catch { }
			try
			{
				if (!String.IsNullOrEmpty(contact.Body)) { returnDataset.Body = contact.Body.Text; }
			}
			catch { }
			try
			{
				if (!String.IsNullOrEmpty(contact.JobTitle)) { returnDataset.JobTitle = contact.JobTitle; }
			}
			catch { }
			try
			{
				if (contact.EmailAddresses != null)
				{
					StringBuilder emailAddresses = new StringBuilder();
					EmailAddress emailAddressEntry;
					// The loop indices 0 to 2, cast to EmailAddressKey, cover the contact's three
					// e-mail slots. Slots with no entry are skipped, so no empty segments appear
					// between the separators.
					for (int i = 0; i < 3; i++)
					{
						if (contact.EmailAddresses.TryGetValue((EmailAddressKey)i, out emailAddressEntry))
							emailAddresses.Append(emailAddressEntry.Address + ";");
					}
					returnDataset.Email = emailAddresses.ToString().TrimEnd(';');
				}
			}
			catch { }
			try
			{
				// If this phone lookup throws, for example because the number is absent, the catch
				// leaves BusinessPhone unset. The other phone numbers are each read on their own.
				returnDataset.BusinessPhone = contact.PhoneNumbers[PhoneNumberKey.BusinessPhone].ToString();
			}
			catch { }
			try
			{
				returnDataset.HomePhone = contact.PhoneNumbers[PhoneNumberKey.HomePhone].ToString();
			}
			catch { }
			try
			{
				returnDataset.MobilePhone = contact.PhoneNumbers[PhoneNumberKey.MobilePhone].ToString();
			}
			catch { }
			try
			{
				returnDataset.BusinessFax = contact.PhoneNumbers[PhoneNumberKey.BusinessFax].ToString();
			}
			catch { }
			try
			{
				returnDataset.DateTimeCreated = contact.DateTimeCreated.ToString();
			}
			catch { }
			try
			{
				// Only the business address is read. All five parts share one try block, so a
				// failure part-way keeps the parts already copied.
				returnDataset.Street = contact.PhysicalAddresses[PhysicalAddressKey.Business].Street;
				returnDataset.City = contact.PhysicalAddresses[PhysicalAddressKey.Business].City;
				returnDataset.State = contact.PhysicalAddresses[PhysicalAddressKey.Business].State;
				returnDataset.ZIPOrPostalCode = contact.PhysicalAddresses[PhysicalAddressKey.Business].PostalCode;
				returnDataset.CountryOrRegion = contact.PhysicalAddresses[PhysicalAddressKey.Business].CountryOrRegion;
				// AddressType is assigned last, so it is set only when all five address reads
				// succeed.
				returnDataset.AddressType = "Business";
			}
			catch { }
			try
			{
				if (contact.Birthday != null)
				{
					returnDataset.Birthday = contact.Birthday.ToString();
				}
			}
			catch { }
			try
			{
				if (contact.WeddingAnniversary != null)
				{
					returnDataset.Anniversary = contact.WeddingAnniversary.ToString();
				}
			}
			catch { }
			try
			{
				if (contact.Id != null)
					returnDataset.Id = contact.Id.ToString();
			}
			catch { }
			try
			{
				returnDataset.ManagerName = contact.Manager;
			}
			catch { }
			try
			{
				returnDataset.AssistantName = contact.AssistantName;
			}
			catch { }
			try
			{
				returnDataset.Company = contact.CompanyName;
			}
			catch { }
			try
			{
				if (contact.ImAddresses != null)
				{
					StringBuilder imAddresses = new StringBuilder();
					string returnIMString;
					// IM addresses follow the same three-slot scheme as e-mail, with the indices
					// cast to ImAddressKey and joined with ';'.
					for (int i = 0; i < 3; i++)
					{
						if (contact.ImAddresses.TryGetValue((ImAddressKey)i, out returnIMString))
							imAddresses.Append(returnIMString + ";");
					}
					returnDataset.ImAddress = imAddresses.ToString().TrimEnd(';');
				}
			}
			catch { }
			try
			{
				returnDataset.WebPage = contact.BusinessHomePage;
			}
			catch { }
			try
			{
				returnDataset.Office = contact.OfficeLocation;
			}
			catch { }
			try
			{
				returnDataset.Department = contact.Department;
			}
			catch { }
			try
			{
				returnDataset.Profession = contact.Profession;
			}
			catch { }
			try
			{
				returnDataset.NickName = contact.NickName;
			}
			catch { }
			try
			{
				returnDataset.Spouse = contact.SpouseName;
			}
			catch { }
			try
			{
				returnDataset.FileAs = contact.FileAs;
			}
			catch { }
			try
			{
				if (contact.Categories != null && contact.Categories.Count > 0)
				{
					returnDataset.Categorize = string.Join(",", contact.Categories);
				}
			}
			catch { }
			try
			{
				returnDataset.HasAttachments = contact.HasAttachments.ToString();
				// The attachment list is built only when the contact reports attachments, and any
				// saving follows attachOptions.
				if (contact.HasAttachments) returnDataset.Attachments = GetAttachments(contact, attachOptions);
			}
			catch { }

			return returnDataset;
		}

		/// <summary>
		/// Get Email Dataset
		/// </summary>
		/// <param name="message"></param>
		/// <param name="attachFilter"></param>
		/// <returns></returns>
		public static EmailDataset GetEmailDataset(EmailMessage message, AttachmentOptionsConstruct attachFilter)
		{
			EmailDataset returnDataSet = new EmailDataset();
			try
			{
				// The sender is formatted as "Name <address>", the same form GetEmailAddress uses
				// for each recipient.
				if (message.From != null) returnDataSet.From = string.Format("{0} <{1}>", message.From.Name, message.From.Address);
			}
			catch { }
			try
			{
				// Recipient lists are written only when they are non-empty. An empty list leaves
				// the field unset rather than setting it to an empty string.
				if (message.ToRecipients != null && message.ToRecipients.Count > 0)
					returnDataSet.To = GetEmailAddress(message.ToRecipients);
			}
			catch { }
			try
			{
				if (message.CcRecipients != null && message.CcRecipients.Count > 0)
					returnDataSet.Cc = GetEmailAddress(message.CcRecipients);
			}
			catch { }
			try
			{
				if (message.ReplyTo != null && message.ReplyTo.Count > 0)
					returnDataSet.ReplyTo = GetEmailAddress(message.ReplyTo);
			}
			catch { }
			try
			{
				if (!string.IsNullOrEmpty(message.Subject))
				{
					returnDataSet.Subject = message.Subject;
				}
			}
			catch { }
			try
			{
				if (!string.IsNullOrEmpty(message.Body))
				{
					returnDataSet.Body = message.Body.Text;
				}
			}
			catch { }
			try
			{
				if (message.InternetMessageHeaders != null &&
					message.InternetMessageHeaders.Count > 0)
				{
					StringBuilder headers = new StringBuilder();
					foreach (InternetMessageHeader header in message.InternetMessageHeaders)
					{
						// Each header is written as "Name:Value" on its own line, with no space
						// after the colon.
						headers.AppendLine(string.Format("{0}:{1}", header.Name, header.Value));
					}
					// TrimEnd removes the final line break, and any trailing whitespace in the
					// last header value as well.
					returnDataSet.Headers = headers.ToString().TrimEnd();
				}
			}
			catch { }
			try
			{
				if (message.InternetMessageId != null) returnDataSet.MessageID = message.InternetMessageId;
			}
			catch { }
			try
			{
				returnDataSet.DateReceived = message.DateTimeReceived.ToString();
			}
			catch { }
			try
			{
				returnDataSet.HasAttachments = message.HasAttachments.ToString();
				// With attachFilter set, the listed names are the names of the saved files, which
				// may be renamed when the save mode is Unique.
				if (message.HasAttachments) returnDataSet.Attachments = GetAttachments(message, attachFilter);
			}
			catch { }
			try
			{
				returnDataSet.HasBeenRead = message.IsRead.ToString();
			}
			catch { }
			try
			{
				returnDataSet.RequestReadReceipt = message.IsReadReceiptRequested.ToString();
			}
			catch { }
			try
			{
				returnDataSet.RequestDeliveryReceipt = message.IsDeliveryReceiptRequested.ToString();
			}
			catch { }
			try
			{
				returnDataSet.Importance = message.Importance.ToString();
			}
			catch { }
			try
			{
				returnDataSet.Sensitivity = message.Sensitivity.ToString();
			}
			catch { }
			try
			{
				// Id is read without a null check. If it is missing, the exception is caught and
				// Id stays unset.
				returnDataSet.Id = message.Id.ToString();
			}
			catch { }
			return returnDataSet;
		}
		#endregion Get datasets

		#region Get unique file name

		/// <summary>
		/// Get unique file name
		/// </summary>
		/// <param name="fName"></param>
		/// <returns></returns>
		public static string GetUniqueFileName(string fName)
		{
			// A path that does not exist is returned unchanged. Otherwise the loop keeps changing
			// the name until it finds one that does not exist on disk.
			if (File.Exists(fName))
			{
				bool freeNameFound = false;
				while (!freeNameFound)
				{
					// The name is re-read from fName on each pass, so each attempt builds on the
					// one before it.
					var filename = Path.GetFileNameWithoutExtension(fName);
					var index = filename.LastIndexOf("_");
					// The underscore must come after the first character. A name such as "_a" is
					// treated as having no suffix.
					if (index > 0)
					{
						// For "report_3", the suffix is "3", which parses. The next attempt is
						// "report_4" with the same extension.
						var suffix = filename.Substring(index + 1, filename.Length - index - 1);
						var number = 0;
						if (int.TryParse(suffix, out number))
						{
							number++;
							fName = Path.Combine(Path.GetDirectoryName(fName), string.Format("{0}_{1}{2}", filename.Substring(0, index), number, Path.GetExtension(fName)));
							if (!File.Exists(fName)) { freeNameFound = true; }
						}
						else
						{
							// A non-numeric suffix starts the counter. "my_file.txt" becomes
							// "my_file_1.txt", which later passes step to "my_file_2.txt".
							fName = Path.Combine(Path.GetDirectoryName(fName), string.Format("{0}_1{1}", filename, Path.GetExtension(fName)));
							if (!File.Exists(fName)) { freeNameFound = true; }
						}
					}
					else
					{
						// With no underscore, "report.eml" becomes "report_1.eml". If that exists
						// too, the numeric branch then tries "report_2.eml".
						fName = Path.Combine(Path.GetDirectoryName(fName), string.Format("{0}_1{1}", filename, Path.GetExtension(fName)));
						if (!File.Exists(fName)) { freeNameFound = true; }
					}
				}
			}

			return fName;
		}
		#endregion Get unique file name

		#region Get find items results
		/// <summary>
		/// Get Find Item Results
		/// </summary>
		/// <param name="queryString"></param>
		/// <param name="searchFilter"></param>
		/// <param name="view"></param>
		/// <param name="parentFolder"></param>
		/// <returns></returns>
		private FindItemsResults<Item> GetFindItemsResults(string queryString, SearchFilter searchFilter, ItemView view, FolderId parentFolder)
		{
			// A search filter takes priority over the query string. When neither is given, every
			// item in the folder that fits the view is returned.
			FindItemsResults<Item> findResults = null;

			if (searchFilter != null)
			{
				findResults = Service.FindItems(parentFolder, searchFilter, view);
			}
			else
			{
				if (!string.IsNullOrEmpty(queryString))
				{
					findResults = Service.FindItems(parentFolder, queryString, view);
				}
				else
				{
					findResults = Service.FindItems(parentFolder, view);
				}
			}
			return findResults;
		}
		#endregion Get find items results

		#region Exchange Configuration Settings

		/// <summary>
		/// Certificate Validation CallBack
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="certificate"></param>
		/// <param name="chain"></param>
		/// <param name="sslPolicyErrors"></param>
		/// <returns></returns>
		private bool CertificateValidationCallBack(
			Object sender,
			X509Certificate certificate,
			X509Chain chain,
			SslPolicyErrors sslPolicyErrors)
		{
			//Bypass of certificate chain validation
			if (Server.IgnoreServerCertificate) return true;

			// If there are no errors in the certificate chain, then it's due to a ServicePointManager error
			if (sslPolicyErrors == SslPolicyErrors.None)
			{
				return true;
			}

			//There are errors in the certificate chain. Examine the errors, and return true only
			//if the chain itself reports no error and the name matches the host.
			if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == 0 &&
				(sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != 0)
			{
				//When working against on-premise Exchange Server we can get errors in 
				// the chain if the root CA isn't trusted on this machine. Such a server is
				// reached with IgnoreServerCertificate set.
				if (chain != null && chain.ChainStatus != null)
				{
					// Each status in the chain is checked in turn. The first self-signed untrusted
					// root or the first other error ends the check with false.
					foreach (X509ChainStatus status in chain.ChainStatus)
					{
						if ((certificate.Subject == certificate.Issuer) &&
							(status.Status == X509ChainStatusFlags.UntrustedRoot))
						{
							// A self-signed certificate with an untrusted root proves no identity.
							return false;
						}
						else
						{
							if (status.Status != X509ChainStatusFlags.NoError)
							{
								// If there are any other errors in the certificate chain, the certificate is invalid,
								// so the method returns false.
								return false;
							}
						}
					}
				}

				// When processing reaches this line, no element of the chain reports an error.
				return true;
			}
			else
			{
				// If there are any other errors in the certificate, the certificate is invalid,
				// so the method returns false.
				return false;
			}
		}

		/// <summary>
		/// Validate Redirect URL Callback
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		private bool ValidateRedirectionUrlCallback(string url)
		{
			// Only the configured setting decides the result. The redirection URL itself is not
			// inspected.
			if (Server.AllowRedirection) return true;
			return false;
		}
		#endregion Exchange Configuration Settings

		#region Exchange common function
		/// <summary>
		/// Get Exchange Construct
		/// </summary>
		/// <param name="constructProperties"></param>
		/// <param name="construct"></param>
		private static void GetExchangeConstruct(List<Data.Property> constructProperties, Object construct)
		{
			// Values are copied onto the object by reflection, matching on property name. Names
			// the object's type lacks are skipped without error.
			Type type = construct.GetType();

			if (constructProperties.Count > 0)
			{
				foreach (Data.Property p in constructProperties)
				{
					var objProperty = type.GetProperty(p.Name);
					if (objProperty != null)
					{
						// SetValue assigns the value as it is. A value whose type does not fit the
						// property makes SetValue throw, and that exception reaches the caller.
						objProperty.SetValue(construct, p.Value, null);
					}
				}
			}
		}
		#endregion Exchange common function

		#region Exchange methods

		#region Appointment methods

		#region Create Appointment
		/// <summary>
		/// Create a calendar appointment
		/// </summary>
		/// <param name="appointment">Appointment construct</param>
		/// <returns>Unique appointment ID</returns>
		private string CreateAppointment(AppointmentConstruct appointment)
		{
			Appointment emailAppointment = new Appointment(Service);
			emailAppointment.Subject = appointment.Subject;
			emailAppointment.Location = appointment.Location;
			// DateTime.Parse uses the current culture and throws on text it cannot read, before
			// anything is saved.
			emailAppointment.Start = DateTime.Parse(appointment.StartTime);
			emailAppointment.End = DateTime.Parse(appointment.EndTime);
			if (!string.IsNullOrEmpty(appointment.AllDayEvent))
			{
				// Only a case-insensitive "true" sets the flag. Any other text leaves the item's
				// default.
				if (appointment.AllDayEvent.Equals("true", StringComparison.OrdinalIgnoreCase)) emailAppointment.IsAllDayEvent = true;
			}
			emailAppointment.Body = appointment.Body;
			emailAppointment.LegacyFreeBusyStatus = appointment.BusyStatus.StringToEnum(LegacyFreeBusyStatus.Busy);
			// Reminder must be a whole number of minutes. Non-numeric text makes Convert.ToInt32
			// throw.
			if (!string.IsNullOrEmpty(appointment.Reminder)) emailAppointment.ReminderMinutesBeforeStart = Convert.ToInt32(appointment.Reminder);
			emailAppointment.Importance = appointment.Importance.StringToEnum(Importance.Normal);
			emailAppointment.Sensitivity = appointment.Sensitivity.StringToEnum(Sensitivity.Normal);
			if (!string.IsNullOrWhiteSpace(appointment.Categorize))
			{
				// The categories are split on commas without trimming, so "Red, Work" adds "Red"
				// and " Work".
				foreach (string category in appointment.Categorize.Split(new char[] { ',' }))
				{
					emailAppointment.Categories.Add(category);
				}
			}
			if (!string.IsNullOrEmpty(appointment.Attachments))
			{
				foreach (string file in appointment.Attachments.Split(new char[] { ';' }))
				{
					// Each ';'-separated entry is split into a directory and a file-name pattern.
					// "C:\\in\\*.pdf" therefore attaches every matching file, and a pattern that
					// matches nothing adds none.
					string[] files = Directory.GetFiles(Path.GetDirectoryName(file), Path.GetFileName(file));
					foreach (string path in files)
					{
						emailAppointment.Attachments.AddFileAttachment(path);
					}
				}
			}
			if (!string.IsNullOrWhiteSpace(appointment.RequiredAttendees))
			{
				// Attendees are split on ';', the same form GetAttendees produces when an
				// appointment is read back.
				foreach (string attendee in appointment.RequiredAttendees.Split(new char[] { ';' }))
				{
					emailAppointment.RequiredAttendees.Add(attendee);
				}
			}
			if (!string.IsNullOrWhiteSpace(appointment.OptionalAttendees))
			{
				foreach (string attendee in appointment.OptionalAttendees.Split(new char[] { ';' }))
				{
					emailAppointment.OptionalAttendees.Add(attendee);
				}
			}
			if (!string.IsNullOrWhiteSpace(appointment.Resources))
			{
				foreach (string resource in appointment.Resources.Split(new char[] { ';' }))
				{
					emailAppointment.Resources.Add(resource);
				}
			}
			if (!string.IsNullOrEmpty(appointment.RequestResponses))
			{
				if (appointment.RequestResponses.Equals("true", StringComparison.OrdinalIgnoreCase)) emailAppointment.IsResponseRequested = true;
			}
			if (!string.IsNullOrEmpty(appointment.AllowNewTimeProposals))
			{
				if (appointment.AllowNewTimeProposals.Equals("true", StringComparison.OrdinalIgnoreCase)) emailAppointment.AllowNewTimeProposal = true;
			}
			// The appointment is saved into the folder at Server.CurrentFolder.
			FolderId parentFolderId = GetFolderIdFromPath(Server.CurrentFolder);
			SendInvitationsMode sendInvitationMode = appointment.SendInvitationsMode.StringToEnum(SendInvitationsMode.SendToAllAndSaveCopy);
			// The invitations mode comes from the construct's text, with SendToAllAndSaveCopy
			// passed as the default argument.
			emailAppointment.Save(parentFolderId, sendInvitationMode);
			// The Id is read after Save, because the server assigns it when the appointment is
			// stored.
			return emailAppointment.Id.ToString();
		}
		#endregion Create Appointment
		#endregion Appointment methods

		#endregion Exchange methods
	}
}

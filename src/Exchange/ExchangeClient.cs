/*
 * Wraps an Exchange Web Services connection to send mail and to read, archive or remove messages
 * in the configured folder. The constructor only stores the server settings, so Connect must run
 * first; it builds the ExchangeService that every other method uses. Connect may take the version
 * from a local settings file and may fill in the service URL through auto discovery. The three
 * reading methods share one pattern: they page through the folder newest first, fetching only item
 * ids, then bind each item with a fuller property set and turn it into a MessageDataset.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.IO;
using AutoMate.Plugins.Email.Actions;
using AutoMate.Plugins.Email.Core;
using AutoMate.Plugins.Email.Datasets;
using AutoMate.Plugins.Email.Filters;
using AutoMate.Plugins.Email.Constructs;
using AutoMate.Utilities.v10;
using Microsoft.Exchange.WebServices.Data;

#endregion

namespace AutoMate.Plugins.Email.Exchange
{
	public partial class ExchangeClient : IExchange
	{
		#region Constants

		/// <summary>
		/// Number of item ids requested per FindItems call. It is also the offset step when paging
		/// without removal.
		/// </summary>
		private const int pageSize = 20;

		#endregion

		#region Members

		/// <summary>
		/// Null until Connect runs, so every public method other than Connect needs Connect to have
		/// been called first.
		/// </summary>
		private ExchangeService _Service;
		private ExchangeServerConstruct _Server;

		#endregion

		#region Properties

		private ExchangeService Service
		{
			get { return _Service; }
			set { _Service = value; }
		}

		private ExchangeServerConstruct Server
		{
			get { return _Server; }
			set { _Server = value; }
		}
		#endregion
		#region Constructors

		public ExchangeClient(ExchangeServerConstruct serverConstruct)
		{
			Server = serverConstruct;
		}
		#endregion

		#region Methods

		/// <summary>
		/// Builds and configures Service from Server in a fixed order: version lookup, optional
		/// discovery, version-specific service creation, credentials, impersonation, URL, user
		/// agent, then proxy.
		/// </summary>
		public void Connect()
		{
			StreamReader sr = null;
			string emailFilePath = InfoManager.GetEmailSettingFilePath();
			string text = string.Empty;
			if (File.Exists(emailFilePath))
			{
				try
				{
					sr = new StreamReader(new FileStream(emailFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read));
					text = sr.ReadToEnd();
				}
				finally
				{
					if (sr != null)
					{
						sr.Close();
					}
				}
				// Settings lines are expected as three '|' separated fields, with the version in
				// the third. For example, a line of the form address|x|Exchange2010_SP1 sets
				// Version to "Exchange2010_SP1". If several lines start with the address, the last
				// one wins, and lines with any other field count are ignored.
				if (text.Contains(Server.EmailAddress))
				{
					// Splitting on both newline characters with RemoveEmptyEntries keeps "\r\n"
					// from producing blank lines.
					string[] lines = text.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
					foreach(string line in lines)
					{
						if (line.StartsWith(Server.EmailAddress))
						{
							string[] items = line.Split('|');
							if (items.Length == 3)
							{
								Server.Version = items[2];
							}
						}
					}
				}
			}
			// Discovery also runs when no version is known, because the URL check below must then
			// have a discovered URL.
			if (string.IsNullOrWhiteSpace(Server.Version) || Server.UseAutoDiscovery)
			{
				Discover.AutoDiscoverEWSUrl(Server);
				if (string.IsNullOrWhiteSpace(Server.ExternalEWSUrl))
				{
                    throw new ActivityException(EmailErrors.AutoDiscoveryFailed, Resources.Plugins.Email.R.ErrorAutoDiscoveryFailed1);
				}
			}
			// ServicePointManager is static, so this callback applies to every HTTPS connection in
			// the process, not only to this client.
			ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;
			if (string.IsNullOrWhiteSpace(Server.Version))
			{
				Service = new ExchangeService();
			}
			else
			{
				// Enum.Parse throws if the stored version is not an exact ExchangeVersion member
				// name.
				ExchangeVersion ev = (ExchangeVersion)Enum.Parse(typeof(ExchangeVersion), Server.Version);
				Service = new ExchangeService(ev);
			}            
			// Only the value "default", in any letter case, uses the current Windows identity. Any
			// other value, including empty, uses the stored user name and password, with the
			// domain added only when one is set.
			if (!(string.IsNullOrWhiteSpace(Server.AuthenticationType)) && (Server.AuthenticationType.Equals("default", StringComparison.OrdinalIgnoreCase)))
			{
				Service.UseDefaultCredentials = true;
			}
			else
			{
				if (string.IsNullOrEmpty(Server.DomainName))
					Service.Credentials = new WebCredentials(Server.UserName, Server.Password);
				else
					Service.Credentials = new WebCredentials(Server.UserName, Server.Password, Server.DomainName);
			}
			if (Server.Impersonate)
				Service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, Server.EmailAddress);

            Service.Url = new Uri(Server.ExternalEWSUrl);
			if (!(string.IsNullOrWhiteSpace(Server.UserAgent)))
				Service.UserAgent = Server.UserAgent;
			ProxyConstruct proxy = Server.Proxy;
			// A proxy is set only when a proxy server is named. Proxy credentials are attached
			// only when both user name and password are present.
			if (!string.IsNullOrEmpty(proxy.Server))
			{
				WebProxy wp = new WebProxy(proxy.Server, proxy.Port);
				if (!string.IsNullOrEmpty(proxy.Username) && !string.IsNullOrEmpty(proxy.Password))
				{
					wp.Credentials = new NetworkCredential(proxy.Username, proxy.Password);
				}
				Service.WebProxy = wp;
			}
		}
		#endregion

		#region Public Methods

		public void SendEmail(MessageConstruct msgConstruct)
		{
			EmailMessage message = new EmailMessage(Service);
			message.Subject = msgConstruct.Subject;
			if (!string.IsNullOrEmpty(msgConstruct.From))
			{
				message.From = msgConstruct.From;
			}
			if (!string.IsNullOrEmpty(msgConstruct.To))
			{
				// Only To entries go through MailAddress, which throws on a malformed address. CC,
				// BCC and ReplyTo strings are passed to EWS as they are.
				string[] recipients = msgConstruct.To.Split(';');
				foreach (string recipient in recipients)
				{
					MailAddress ma = new MailAddress(recipient);
					message.ToRecipients.Add(ma.Address);
				}
			}
			if (!string.IsNullOrEmpty(msgConstruct.CC))
			{
				string[] ccs = msgConstruct.CC.Split(';');
				foreach (string cc in ccs)
				{
					message.CcRecipients.Add(cc);
				}
			}
			if (!string.IsNullOrEmpty(msgConstruct.BCC))
			{
				string[] bccs = msgConstruct.BCC.Split(';');
				foreach (string bcc in bccs)
				{
					message.BccRecipients.Add(bcc);
				}
			}
			if (!string.IsNullOrEmpty(msgConstruct.ReplyTo))
			{
				string[] replytos = msgConstruct.ReplyTo.Split(';');
				foreach (string replyto in replytos)
				{
					message.ReplyTo.Add(replyto);
				}
			}
			if (msgConstruct.IsBodyFile)
			{
				// When IsBodyFile is set, Body holds a file path. It is replaced on the caller's
				// MessageConstruct by the file's text, so the object carries the contents
				// afterwards.
				string bodyText = Utilities.GetFileContents(msgConstruct.Body);
				msgConstruct.Body = bodyText;
			}
			if (msgConstruct.IsHTML)
			{
				message.Body = new MessageBody(BodyType.HTML, msgConstruct.Body);
			}
			else
			{
				message.Body = new MessageBody(BodyType.Text, msgConstruct.Body);
			}

			if (!string.IsNullOrEmpty(msgConstruct.AttachmentPath))
			{
				string[] attachments = msgConstruct.AttachmentPath.Split(';');
				foreach (string attachment in attachments)
				{
					// Each entry is split into a folder and a file name that may hold wildcards.
					// For example, C:\out\*.pdf attaches every PDF in C:\out, while a name that
					// matches nothing attaches nothing.
					string[] files = Directory.GetFiles(Path.GetDirectoryName(attachment), Path.GetFileName(attachment));
					foreach (string fileName in files)
						message.Attachments.AddFileAttachment(fileName);
				}
			}

			// StringToEnum is given Normal as its fallback for Importance here, and for
			// Sensitivity on the next line.
			message.Importance = StringUtilities.StringToEnum<Importance>(msgConstruct.Importance, Importance.Normal);
			message.Sensitivity = StringUtilities.StringToEnum<Sensitivity>(msgConstruct.Sensitivity, Sensitivity.Normal);
			message.IsDeliveryReceiptRequested = msgConstruct.IsDeliveryReceiptRequested;
			message.IsReadReceiptRequested = msgConstruct.IsReadReceiptRequested;

			if (!string.IsNullOrEmpty(msgConstruct.CustomHeaders))
			{
				// Headers alternate name and value, and the loop steps two at a time through the
				// inner i++. For example, "X-A;1;X-B" sets X-A to "1" and X-B to an empty value,
				// because the list ends before X-B's value.
				string[] headers = msgConstruct.CustomHeaders.Split(';');
				for (int i = 0; i < headers.Length; i++)
				{
					string headerName = headers[i];
					string headerValue = string.Empty;
					i++;
					if (i != headers.Length)
						headerValue = headers[i];

					message.SetExtendedProperty(new ExtendedPropertyDefinition(DefaultExtendedPropertySet.InternetHeaders, headerName, MapiPropertyType.String), headerValue);
				}
			}

			// Sends the message and keeps a copy in the sender's Sent Items.
			message.SendAndSaveCopy();
		}
		/// <summary>
		/// Returns header-level data for matching messages and can move each message to Deleted
		/// Items as it is read.
		/// </summary>
		public List<MessageDataset> GetAllHeaders(bool removeMail, MessageFilter msgFilter)
		{

			List<PropertyDefinitionBase> propertyDefinitionBase = new List<PropertyDefinitionBase>();
			propertyDefinitionBase.Add(ItemSchema.InternetMessageHeaders);
			propertyDefinitionBase.Add(EmailMessageSchema.From);
			propertyDefinitionBase.Add(ItemSchema.Subject);
			propertyDefinitionBase.Add(EmailMessageSchema.CcRecipients);
			propertyDefinitionBase.Add(EmailMessageSchema.ToRecipients);
			propertyDefinitionBase.Add(EmailMessageSchema.ReplyTo);
			propertyDefinitionBase.Add(ItemSchema.DateTimeReceived);
			propertyDefinitionBase.Add(EmailMessageSchema.InternetMessageId);
			propertyDefinitionBase.Add(ItemSchema.HasAttachments);
			propertyDefinitionBase.Add(EmailMessageSchema.IsRead);

			PropertySet propertySet = new PropertySet(propertyDefinitionBase.ToArray());
			// Folder lookup happens once, before paging begins.
			FolderId fid = GetFolderIdFromPath(Server.CurrentFolder);
			var messages = new List<MessageDataset>();
			int offset = 0;
			bool moreItems = true;
			while (moreItems)
			{
				ItemView view = new ItemView(pageSize, offset);
				// The search returns only ids and receive times; the full property set is loaded
				// per item by Bind, at one extra request per message.
				view.PropertySet = new PropertySet(BasePropertySet.IdOnly, ItemSchema.DateTimeReceived);
				view.OrderBy.Add(ItemSchema.DateTimeReceived, SortDirection.Descending);
				FindItemsResults<Item> results = null;
				// Without UseFilter, every item is returned. With it, a non-empty QueryString
				// takes precedence over the structured filter built from msgFilter.
				if (!msgFilter.UseFilter)
				{
					results = Service.FindItems(fid, view);
				}
				else
				{
					if (!string.IsNullOrEmpty(msgFilter.QueryString))
					{
						results = Service.FindItems(fid, msgFilter.QueryString, view);
					}
					else
					{
						SearchFilter filter = GetSearchFilter(msgFilter);
						results = Service.FindItems(fid, filter, view);
					}
				}
				foreach (Item item in results.Items)
				{
					EmailMessage message = EmailMessage.Bind(Service, item.Id, propertySet);
					messages.Add(GetMessageDataset(message));
					if (removeMail)
						message.Delete(DeleteMode.MoveToDeletedItems);
				}
				if (!results.MoreAvailable)
					moreItems = false;
				// Removed items leave the folder, so the next page is again at offset 0. Without
				// removal the offset moves on: with 45 items, pages start at 0, 20 and 40, and the
				// third page reports no more items.
				if (moreItems && !removeMail)
					offset += pageSize;
			}

			return messages;
		}
		/// <summary>
		/// Like GetAllHeaders, but it also loads the text body and attachments, passing
		/// attachFilter to the dataset builder.
		/// </summary>
		public List<MessageDataset> GetAllMessages(MessageFilter msgFilter, bool removeMail, AttachmentOptionsConstruct attachFilter)
		{
			ExtendedPropertyDefinition htmlContent = new ExtendedPropertyDefinition(0x1013, MapiPropertyType.Binary);
			List<PropertyDefinitionBase> propertyDefinitionBase = new List<PropertyDefinitionBase>();
			propertyDefinitionBase.Add(ItemSchema.InternetMessageHeaders);
			propertyDefinitionBase.Add(EmailMessageSchema.From);
			propertyDefinitionBase.Add(ItemSchema.Subject);
			propertyDefinitionBase.Add(EmailMessageSchema.CcRecipients);
			propertyDefinitionBase.Add(EmailMessageSchema.ToRecipients);
			propertyDefinitionBase.Add(EmailMessageSchema.ReplyTo);
			propertyDefinitionBase.Add(ItemSchema.DateTimeReceived);
			propertyDefinitionBase.Add(EmailMessageSchema.InternetMessageId);
			propertyDefinitionBase.Add(ItemSchema.Body);
			propertyDefinitionBase.Add(ItemSchema.Attachments);
			propertyDefinitionBase.Add(ItemSchema.HasAttachments);
			propertyDefinitionBase.Add(EmailMessageSchema.IsRead);
			// propertySet is built before htmlContent is added to the list, so it excludes that
			// property. The set on the following lines includes it.
			PropertySet propertySet = new PropertySet(propertyDefinitionBase.ToArray()) { RequestedBodyType = BodyType.Text };

			propertyDefinitionBase.Add(htmlContent);
			PropertySet propertySetWithHtmlContent = new PropertySet(propertyDefinitionBase.ToArray()) { RequestedBodyType = BodyType.Text };
			FolderId fid = GetFolderIdFromPath(Server.CurrentFolder);
			var messages = new List<MessageDataset>();
			int offset = 0;
			bool moreItems = true;
			while (moreItems)
			{
				ItemView view = new ItemView(pageSize, offset);
				view.PropertySet = new PropertySet(BasePropertySet.IdOnly, ItemSchema.DateTimeReceived);
				view.OrderBy.Add(ItemSchema.DateTimeReceived, SortDirection.Descending);
				FindItemsResults<Item> results = null;
				if (!msgFilter.UseFilter)
				{
					results = Service.FindItems(fid, view);
				}
				else
				{
					if (!string.IsNullOrEmpty(msgFilter.QueryString))
					{
						results = Service.FindItems(fid, msgFilter.QueryString, view);
					}
					else
					{
						SearchFilter filter = GetSearchFilter(msgFilter);
						results = Service.FindItems(fid, filter, view);
					}
				}
				foreach (Item item in results.Items)
				{
					EmailMessage message = null;
					try
					{
						// Binding with the extra binary property is tried first. If that bind
						// throws for any reason, the item is bound again without it, so one item's
						// failure does not end the loop.
						message = EmailMessage.Bind(Service, item.Id, propertySetWithHtmlContent);
					}
					catch
					{
						message = EmailMessage.Bind(Service, item.Id, propertySet);
					}
					messages.Add(GetMessageDataset(message, attachFilter));
					if (removeMail)
						message.Delete(DeleteMode.MoveToDeletedItems);
				}
				if (!results.MoreAvailable)
					moreItems = false;
				if (moreItems && !removeMail)
					offset += pageSize;
			}

			return messages;
		}
		/// <summary>
		/// Loads the same data plus MimeContent, and passes destination and mode to the dataset
		/// builder for each message. Paging and removal work as in the other readers.
		/// </summary>
		public List<MessageDataset> ArchiveAllMessages(MessageFilter msgFilter, bool removeMail, string destination, SaveMode mode)
		{
			List<PropertyDefinitionBase> propertyDefinitionBase = new List<PropertyDefinitionBase>();
			propertyDefinitionBase.Add(ItemSchema.MimeContent);
			propertyDefinitionBase.Add(ItemSchema.InternetMessageHeaders);
			propertyDefinitionBase.Add(EmailMessageSchema.From);
			propertyDefinitionBase.Add(ItemSchema.Subject);
			propertyDefinitionBase.Add(EmailMessageSchema.CcRecipients);
			propertyDefinitionBase.Add(EmailMessageSchema.ToRecipients);
			propertyDefinitionBase.Add(EmailMessageSchema.ReplyTo);
			propertyDefinitionBase.Add(ItemSchema.DateTimeReceived);
			propertyDefinitionBase.Add(EmailMessageSchema.InternetMessageId);
			propertyDefinitionBase.Add(ItemSchema.Body);
			propertyDefinitionBase.Add(ItemSchema.Attachments);
			propertyDefinitionBase.Add(ItemSchema.HasAttachments);
			propertyDefinitionBase.Add(EmailMessageSchema.IsRead);
			PropertySet propertySet = new PropertySet(propertyDefinitionBase.ToArray()) { RequestedBodyType = BodyType.Text };
			FolderId fid = GetFolderIdFromPath(Server.CurrentFolder);
			var messages = new List<MessageDataset>();
			int offset = 0;
			bool moreItems = true;
			while (moreItems)
			{
				ItemView view = new ItemView(pageSize, offset);
				view.PropertySet = new PropertySet(BasePropertySet.IdOnly, ItemSchema.DateTimeReceived);
				view.OrderBy.Add(ItemSchema.DateTimeReceived, SortDirection.Descending);
				FindItemsResults<Item> results = null;
				if (!msgFilter.UseFilter)
				{
					results = Service.FindItems(fid, view);
				}
				else
				{
					if (!string.IsNullOrEmpty(msgFilter.QueryString))
					{
						results = Service.FindItems(fid, msgFilter.QueryString, view);
					}
					else
					{
						SearchFilter filter = GetSearchFilter(msgFilter);
						results = Service.FindItems(fid, filter, view);
					}
				}
				foreach (Item item in results.Items)
				{
					EmailMessage message = EmailMessage.Bind(Service, item.Id, propertySet);
					messages.Add(GetMessageDataset(message, destination, mode));
					if (removeMail)
						message.Delete(DeleteMode.MoveToDeletedItems);
				}
				if (!results.MoreAvailable)
					moreItems = false;
				// As above, the offset stays at 0 when messages are removed, because each removed
				// message leaves the folder.
				if (moreItems && !removeMail)
					offset += pageSize;
			}

			return messages;
		}

		#endregion
	}
}

/*
 * Finds an account's Exchange Web Services address through Autodiscover and saves it, with the
 * server version, in the email settings file. AutoDiscoverEWSUrl tries each ExchangeVersion in
 * turn, building a service with the construct's credentials and writing ExternalEWSUrl and Version
 * back onto the passed construct. Once both are set, it stores a line "address|url|version",
 * replacing any line for the same address, and stops. The two private callbacks decide which
 * certificates and redirect URLs are accepted.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using AutoMate.Plugins.Email.Constructs;
using AutoMate.Utilities.v10;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;

namespace AutoMate.Plugins.Email.Exchange
{
	public class Discover
	{
		public static void AutoDiscoverEWSUrl(ExchangeServerConstruct serverConstruct)
		{
			// This sets a process-wide ServicePointManager check, so later HTTPS calls elsewhere
			// in the process use it too.
			System.Net.ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;
			// GetNames lists names in order of the enum's underlying values, so the oldest schema
			// is tried first.
			string[] versionNames = System.Enum.GetNames(typeof(ExchangeVersion));
			for (int i = 0; i < versionNames.Length; i++)
			{
				string versionStr = versionNames[i];
				try
				{
					ExchangeVersion exchangeVersion = (ExchangeVersion)System.Enum.Parse(typeof(ExchangeVersion), versionStr);
					ExchangeService exchangeService = new ExchangeService(exchangeVersion);
					// A blank AuthenticationType, or any value other than "default" in any case,
					// uses explicit credentials; only "default" switches to default credentials.
					if (string.IsNullOrWhiteSpace(serverConstruct.AuthenticationType) || !serverConstruct.AuthenticationType.Equals("default", StringComparison.OrdinalIgnoreCase))
					{
						if (string.IsNullOrEmpty(serverConstruct.DomainName))
							exchangeService.Credentials = new WebCredentials(serverConstruct.UserName, serverConstruct.Password);
						else
							exchangeService.Credentials = new WebCredentials(serverConstruct.UserName, serverConstruct.Password, serverConstruct.DomainName);
					}
					else
						exchangeService.UseDefaultCredentials = true;
					if (serverConstruct.Impersonate)
						exchangeService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, serverConstruct.EmailAddress);
					exchangeService.AutodiscoverUrl(serverConstruct.EmailAddress, RedirectionUrlValidationCallback);
					if (exchangeService.Url != null)
					{
						serverConstruct.ExternalEWSUrl = exchangeService.Url.ToString();
						// Binding the root folder sends a real request that tests the credentials,
						// and ServerInfo is read after it; if it throws, the catch lets the next
						// version be tried.
						Folder.Bind(exchangeService, WellKnownFolderName.Root);
						if (exchangeService.ServerInfo != null)
						{
							// Example: 15 gives Exchange2013; 14.1 gives Exchange2010_SP1; 14.0
							// gives Exchange2010; another 14 minor, such as 14.3, gives
							// Exchange2010_SP2; any other major gives Exchange2007_SP1.
							if (exchangeService.ServerInfo.MajorVersion == 15)
							{
								serverConstruct.Version = ExchangeVersion.Exchange2013.ToString();
							}
							else if (exchangeService.ServerInfo.MajorVersion == 14)
							{
								if (exchangeService.ServerInfo.MinorVersion == 1)
									serverConstruct.Version = ExchangeVersion.Exchange2010_SP1.ToString();
								else if (exchangeService.ServerInfo.MinorVersion == 0)
									serverConstruct.Version = ExchangeVersion.Exchange2010.ToString();
								else
									serverConstruct.Version = ExchangeVersion.Exchange2010_SP2.ToString();
							}
							else
							{
								serverConstruct.Version = ExchangeVersion.Exchange2007_SP1.ToString();
							}
						}
					}
					if (!string.IsNullOrWhiteSpace(serverConstruct.Version) && !string.IsNullOrWhiteSpace(serverConstruct.ExternalEWSUrl))
					{
						StreamReader streamReader = null;
						StreamWriter streamWriter = null;
						try
						{
							string emailSettingFilePath = InfoManager.GetEmailSettingFilePath();
							string settings = string.Empty;
							if (File.Exists(emailSettingFilePath))
							{
								try
								{
									// The reader is closed in the finally before the file is
									// reopened for writing, since an open read stream would block
									// that second open.
									streamReader = new StreamReader(new FileStream(emailSettingFilePath, FileMode.Open, FileAccess.Read));
									settings = streamReader.ReadToEnd();
								}
								finally
								{
									if (streamReader != null)
									{
										streamReader.Close();
									}
								}
							}
							else
							{
								Directory.CreateDirectory(Path.GetDirectoryName(emailSettingFilePath));
							}
							string settingLine = string.Format("{0}|{1}|{2}", serverConstruct.EmailAddress, serverConstruct.ExternalEWSUrl, serverConstruct.Version);
							// Contains is a plain substring test, so an address found anywhere in
							// the file sends control to the rewrite path.
							if (!settings.Contains(serverConstruct.EmailAddress))
							{
								streamWriter = new StreamWriter(new FileStream(emailSettingFilePath, FileMode.Append, FileAccess.Write));
								streamWriter.WriteLine(settingLine);
							}
							else
							{
								streamWriter = new StreamWriter(new FileStream(emailSettingFilePath, FileMode.Create, FileAccess.Write));
								// Splitting on each newline character with empty entries removed
								// keeps CRLF endings from producing blank lines.
								string[] lines = settings.Split(System.Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
								bool replaced = false;
								for (int j = 0; j < lines.Length; j++)
								{
									string line = lines[j];
									if (line.StartsWith(serverConstruct.EmailAddress + "|"))
									{
										streamWriter.WriteLine(settingLine);
										replaced = true;
									}
									else
										streamWriter.WriteLine(line);
								}
								// Covers an address that appeared in the file but began no line:
								// the new line is appended at the end.
								if (!replaced)
									streamWriter.WriteLine(settingLine);
							}
						}
						finally
						{
							if (streamWriter != null)
								streamWriter.Close();
						}
						break;
					}
				}
				catch (Exception ex)
				{
					string message = string.Empty;
					if (!string.IsNullOrEmpty(ex.Message))
						message = ex.Message.ToLower();
					// This lowercased message means no Autodiscover service exists, so other
					// versions are not tried; any other exception is dropped and the loop
					// continues.
					if (message.Contains("the autodiscover service couldn't be located"))
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Accepts a certificate only when the TLS check reported no policy errors.
		/// </summary>
		private static bool CertificateValidationCallBack(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			return sslPolicyErrors == SslPolicyErrors.None;
		}

		/// <summary>
		/// Follows a redirect only to an absolute https address; an http URL or a relative path
		/// returns false.
		/// </summary>
		private static bool RedirectionUrlValidationCallback(string redirectionUrl)
		{
			Uri redirectionUri;
			if (!Uri.TryCreate(redirectionUrl, UriKind.Absolute, out redirectionUri))
				return false;
			return redirectionUri.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase);
		}
	}
}

/*
 * Reads, archives and deletes mail over IMAP through one Rebex session per instance, configured
 * from a ServerConstruct. Connect must run first: it sets up TLS, an optional proxy and login,
 * then selects the configured folder that every later call works in. The three retrieval methods
 * narrow the folder with a server-side search built from the filter, download each hit and recheck
 * attachment and date rules locally. When removal is requested they flag the matches as deleted,
 * and Purge then expunges them in one step. Single-message calls can locate their target by
 * Message-ID instead of by sequence number.
 */
using System;
using System.Collections.Generic;
using AutoMate.Plugins.Email.Core;
using AutoMate.Plugins.Email.Constructs;
using AutoMate.Plugins.Email.Datasets;
using AutoMate.Plugins.Email.Filters;
using AutoMate.Plugins.Email.Actions;
using AutoMate.Utilities.v10;
using Rebex.Net;
using Rebex.Mail;
using ProxyType = Rebex.Net.ProxyType;

namespace AutoMate.Plugins.Email.Imap
{
    public class ImapClient : IGetEmail
    {
        /// <summary>
        /// The single Rebex IMAP session every method uses; it is created unconnected in the
        /// constructor and does its work only after Connect succeeds.
        /// </summary>
        private Rebex.Net.Imap imap;
        private ServerConstruct serverConstruct;

        public ImapClient(ServerConstruct serverConstruct)
        {
            imap = new Rebex.Net.Imap();
            this.serverConstruct = serverConstruct;
        }
        
        public void Connect() 
        {       
            try 
            {
                // Security is parsed from its string form with None passed as the fallback; with
                // None, the TLS settings below get no certificate verifier and no
                // client-certificate handler.
                ImapSecurity imapSecurity = serverConstruct.Security.StringToEnum<ImapSecurity>(ImapSecurity.None);
                // Only TLS 1.2 and 1.3 with the library's secure cipher suite set are allowed for
                // any encrypted mode.
                TlsParameters tlsParams = new TlsParameters()
                {
                    Version = TlsVersion.TLS12 | TlsVersion.TLS13,
                    AllowedSuites = TlsCipherSuite.Secure
                };
            
                if (imapSecurity != ImapSecurity.None) {
                    tlsParams.CertificateVerifier = new Verifier(serverConstruct.IgnoreServerCertificate);
                    // A client certificate is offered only when a path is configured; otherwise a
                    // server's certificate request is answered with none.
                    if(!String.IsNullOrEmpty(serverConstruct.CertificatePath)) {
                        tlsParams.CertificateRequestHandler = new CustomRequestHandler(serverConstruct.CertificatePath, serverConstruct.CertificatePassphrase);
                    } else {
                        tlsParams.CertificateRequestHandler = CertificateRequestHandler.NoCertificate;
                    }
                }
                
                //proxy
                var serverProxy = serverConstruct.Proxy;
                // The proxy type goes through its string name with Socks4 as the fallback; a proxy
                // is installed only when the type is not None and a server name is given, else the
                // connection is made directly.
                ProxyType proxyType = serverProxy.Type.ToString().StringToEnum<ProxyType>(ProxyType.Socks4);
                if (proxyType != ProxyType.None) {
                    if (!String.IsNullOrEmpty(serverProxy.Server)) {
                        // Basic proxy authentication is used only when both user name and password
                        // are non-empty; either one alone yields an unauthenticated proxy.
                        if (!String.IsNullOrEmpty(serverProxy.Username) && !String.IsNullOrEmpty(serverProxy.Password)) {                        
                            imap.Proxy = new Proxy(proxyType, ProxyAuthentication.Basic, serverProxy.Server, serverProxy.Port, new System.Net.NetworkCredential(serverProxy.Username, serverProxy.Password));
                        } else {
                            imap.Proxy = new Proxy(proxyType, serverProxy.Server, serverProxy.Port);
                        }
                    }
                }
                
                imap.Connect(serverConstruct.Server, serverConstruct.Port, tlsParams, imapSecurity);
                // Login is skipped when no user name is configured, leaving the session
                // unauthenticated; Auto is passed as the fallback authentication method.
                if (! String.IsNullOrEmpty(serverConstruct.UserName)) {
                    ImapAuthentication authType = serverConstruct.AuthenticationType.StringToEnum<ImapAuthentication>(ImapAuthentication.Auto);
                    imap.Login(serverConstruct.UserName, serverConstruct.Password, authType);
                }
                // Selecting CurrentFolder here gives every later sequence number, search and purge
                // its scope.
                imap.SelectFolder(serverConstruct.CurrentFolder);
				
            } catch (Exception ex) {
                // A failed POP3 login is swallowed after disconnecting, so Connect returns
                // normally; every other error, a failed IMAP login too, disconnects and is rethrown.
                var pop3Exception = ex as Rebex.Net.Pop3Exception;
                if (pop3Exception != null && pop3Exception.Status == Pop3ExceptionStatus.ServerLoginFailed) {
                    imap.Disconnect();
                } else {
                    imap.Disconnect();
                    throw ex;
                }   
            }
        }
        
        /// <summary>
        /// Walks the search result from last to first, so the returned list runs in reverse of the
        /// server's order. Deleting only sets the deleted flag, which leaves sequence numbers
        /// unchanged during the loop; Purge after the loop expunges all flagged messages at once.
        /// </summary>
        public List<MessageDataset> GetAllHeaders(Boolean removeMail, MessageFilter msgFilter)
        {
            var messageDatasets = new List<MessageDataset>();
            var allEmails = MailSearch(msgFilter);
            for(int i = allEmails.Count - 1; i >= 0; i--)
            {
                int seqNum = allEmails[i].SequenceNumber;
                // The full message is downloaded for each hit, as the local match reads its
                // attachments and date.
                MailMessage msg = imap.GetMailMessage(seqNum);
                
                // With UseFilter off every listed message matches; with it on, the server search
                // has already applied the text, read-state and coarse date criteria, and this
                // recheck adds the attachment test and the strict date bounds.
                bool matched = !msgFilter.UseFilter || IsMailMessageMatch(msgFilter, msg);
                if (matched) {
                    messageDatasets.Add(Utilities.GetMessageDatasetConstruct(msg));
                }
                                            
                if (removeMail && matched) {
                    imap.DeleteMessage(seqNum);
                }                    
            }
            // Purge runs whenever removeMail is set, even when nothing matched, and is the step
            // that actually removes the flagged messages from the folder.
            if (removeMail) {
                imap.Purge();
            }
            return messageDatasets;
		}
        
        /// <summary>
        /// Same search, match and delete flow as GetAllHeaders, but each dataset is built with the
        /// attachment options passed to Utilities.
        /// </summary>
        public List<MessageDataset> GetAllMessages(MessageFilter msgFilter, Boolean removeMail, AttachmentOptionsConstruct attachFilter)
        {
            var messageDatasets = new List<MessageDataset>();
            var allEmails = MailSearch(msgFilter);
            for(int i = allEmails.Count - 1; i >= 0; i--)
            {
                ImapMessageInfo email = allEmails[i];
                MailMessage msg = imap.GetMailMessage(email.SequenceNumber);
                
                bool matched = !msgFilter.UseFilter || IsMailMessageMatch(msgFilter, msg);
                if (matched) {
                    messageDatasets.Add(Utilities.GetMessageDatasetConstruct(msg, attachFilter));
                }
                                            
                if (removeMail && matched) {
                    imap.DeleteMessage(email.SequenceNumber);
                }                    
            }
            if (removeMail) {
                imap.Purge();
            }
            return messageDatasets;
        }
        
        /// <summary>
        /// Same flow again, with each matched message handed to the archive builder together with
        /// the destination and save mode; the returned datasets come from that builder.
        /// </summary>
        public List<MessageDataset> ArchiveAllMessages(MessageFilter msgFilter, Boolean removeMail, String destination, SaveMode mode)
        {
            var messageDatasets = new List<MessageDataset>();
            var allEmails = MailSearch(msgFilter);
            for(int i = allEmails.Count - 1; i >= 0; i--)
            {
                ImapMessageInfo email = allEmails[i];
                MailMessage msg = imap.GetMailMessage(email.SequenceNumber);
                
                bool matched = !msgFilter.UseFilter || IsMailMessageMatch(msgFilter, msg);
                if (matched) {
                    messageDatasets.Add(Utilities.GetArchiveMessageDatasetConstruct(msg, destination, mode));
                }
                                            
                if (removeMail && matched) {
                    imap.DeleteMessage(email.SequenceNumber);
                }                    
            }
            if (removeMail) {
                imap.Purge();
            }
            return messageDatasets;
		}
        
        /// <summary>
        /// Returns null if the download for the resolved sequence number yields null, and then
        /// deletes nothing.
        /// </summary>
        public MessageDataset GetSingleMessages(int sequenceNumber, String messageID, Boolean removeMail, AttachmentOptionsConstruct attachFilter)
        {
            MessageDataset messageDataset = null;

            // A non-empty Message-ID overrides the passed sequence number: the folder's envelope
            // list is scanned from the end for a case-insensitive match, and the match nearest the
            // end wins. With no match the passed sequence number is used unchanged.
            if (!String.IsNullOrEmpty(messageID))
            {
                ImapMessageCollection messages = imap.GetMessageList(ImapListFields.Envelope | ImapListFields.Flags | ImapListFields.Size);
                for (int i = messages.Count - 1; i >= 0; i--)
                {
                    
                    ImapMessageInfo email = messages[i];
                    if (email.MessageId != null && email.MessageId.ToString().Equals(messageID, StringComparison.OrdinalIgnoreCase)) {
                        sequenceNumber = email.SequenceNumber;
                        break;
                    }
                }
            }

            MailMessage msg = imap.GetMailMessage(sequenceNumber);
            if (msg != null) {
                messageDataset = Utilities.GetMessageDatasetConstruct(msg, attachFilter);
                // Delete and purge happen at once for this one message, after its dataset has been
                // built.
                if (removeMail) {
                    imap.DeleteMessage(sequenceNumber);
                    imap.Purge();
                }
            }
            return messageDataset;
		}
		
        /// <summary>
        /// Does not use the server search: it lists the whole folder and, when filtering, downloads
        /// every message to test it with the Utilities matcher rather than IsMailMessageMatch.
        /// Without UseFilter the entire folder is flagged and then purged.
        /// </summary>
        public void DeleteAllMessages(MessageFilter msgFilter)
        {
            ImapMessageCollection messages = imap.GetMessageList(ImapListFields.Envelope);
            for (int i = messages.Count - 1; i >= 0; i--) 
            {
                ImapMessageInfo email = messages[i];
                
                if (msgFilter.UseFilter) {
                    MailMessage msg = imap.GetMailMessage(email.SequenceNumber);
                    bool messageMatched = Utilities.IsMailMessageMatchAllCriteria(msgFilter, msg);
                    if (messageMatched) {
                        imap.DeleteMessage(email.SequenceNumber);
                    }                                       
                } else {
                    imap.DeleteMessage(email.SequenceNumber);
                }
            }
            imap.Purge();
        }
        
        /// <summary>
        /// Resolves the target by Message-ID the same way GetSingleMessages does, then deletes and
        /// purges it immediately.
        /// </summary>
        public void DeleteSingleMessages(int sequenceNumber, String messageID)
        {
            if (!String.IsNullOrEmpty(messageID)) {
                ImapMessageCollection messages = imap.GetMessageList(ImapListFields.Envelope | ImapListFields.Flags | ImapListFields.Size);
                for (int i = messages.Count - 1; i >= 0; i--)
                {
                    ImapMessageInfo email = messages[i];
                    if ( email.MessageId != null && email.MessageId.ToString().Equals(messageID, StringComparison.OrdinalIgnoreCase)) {
                        sequenceNumber = email.SequenceNumber;
                        break;
                    }
                }
            }
            
            imap.DeleteMessage(sequenceNumber);
            imap.Purge();
        }
        
        /// <summary>
        /// The session field is assigned in the constructor, so the null check does not depend on
        /// Connect having run.
        /// </summary>
        public void Disconnect() {
            if (imap != null)
                imap.Disconnect();
        }
		
        /// <summary>
        /// Builds an AND of server-side criteria from the filter's non-empty fields; BCC,
        /// HasAttachment and QueryString are not part of the search. If filtering is off or no
        /// criterion applies, the whole folder's envelope list is returned.
        /// </summary>
        private ImapMessageCollection MailSearch(MessageFilter msgFilter)
        {
            if (msgFilter.UseFilter)
            {
                List<ImapSearchParameter> criteria = new List<ImapSearchParameter>();
                if (!String.IsNullOrEmpty(msgFilter.Subject)) 
                    criteria.Add( ImapSearchParameter.Subject(msgFilter.Subject));
                if (!String.IsNullOrEmpty(msgFilter.From))
                    criteria.Add( ImapSearchParameter.From(msgFilter.From));
                if (!String.IsNullOrEmpty(msgFilter.To))
                    criteria.Add( ImapSearchParameter.To(msgFilter.To));
                if (!String.IsNullOrEmpty(msgFilter.CC))
                    criteria.Add( ImapSearchParameter.CC(msgFilter.CC));
                if (!String.IsNullOrEmpty(msgFilter.Body))
                    criteria.Add( ImapSearchParameter.Body(msgFilter.Body));
                
                
                // The newer-than bound becomes an arrival window from NewerThanDate to one day
                // past now; for example, a bound of 1 March run on 10 March searches 1 March to 11
                // March.
                if (msgFilter.UseNewerThanDate) {
                    criteria.Add(ImapSearchParameter.Arrived(msgFilter.NewerThanDate, DateTime.Now.AddDays(1)));
                }
                
                if (msgFilter.UseOlderThanDate) {
                    // The older-than bound is a window reaching 40 years back to one day after
                    // OlderThanDate, so 10 March searches from 10 March forty years earlier to 11
                    // March; the extra day keeps the boundary date in the search, and the strict
                    // local check then trims it.
                    criteria.Add(ImapSearchParameter.Arrived(msgFilter.OlderThanDate.AddYears(-40), msgFilter.OlderThanDate.AddDays(1)));
                }
                
                // Only "yes" or "no", in any letter case, add a Seen-flag criterion; any other
                // value leaves read state unfiltered.
                if (!String.IsNullOrEmpty(msgFilter.HasBeenRead)) {
                    if (msgFilter.HasBeenRead.Equals("no", StringComparison.OrdinalIgnoreCase))
                        criteria.Add(ImapSearchParameter.HasFlagsNoneOf(ImapMessageFlags.Seen));
                    if (msgFilter.HasBeenRead.Equals("yes", StringComparison.OrdinalIgnoreCase))
                        criteria.Add(ImapSearchParameter.HasFlagsAllOf(ImapMessageFlags.Seen));   
                }
                
                if (criteria.Count > 0)
                    return imap.Search(ImapListFields.Envelope, ImapSearchParameter.And(criteria.ToArray()));
            }
            return imap.GetMessageList(ImapListFields.Envelope);
        }
        
        /// <summary>
        /// Applies the checks the server search does not make: attachments and exact date bounds.
        /// Each failing rule returns false at once; criMatch is never set to false, so passing
        /// every active rule, or having none active, returns true.
        /// </summary>
        public static Boolean IsMailMessageMatch(MessageFilter msgFilter, MailMessage mailMessage)
        {
            var criMatch = true;
            // HasAttachment must be non-null here, since Equals is called on it. Inline resources
            // count as attachments for both "yes" and "no"; any other value skips the attachment
            // test.
            if (msgFilter.HasAttachment.Equals("yes", StringComparison.OrdinalIgnoreCase)) {
                if (mailMessage.Attachments.Count > 0 || mailMessage.Resources.Count > 0) {
                    criMatch = true;
                } else {               
                    return false;
                }            
            }
            
            if (msgFilter.HasAttachment.Equals("no", StringComparison.OrdinalIgnoreCase)) {
                if (mailMessage.Attachments.Count == 0 && mailMessage.Resources.Count == 0) {
                    criMatch = true;
                } else {                 
                    return false;
                }
            }    
            
        	//--- MIN DATE
            if (msgFilter.UseNewerThanDate) {
                // Both date bounds are strict, so a message dated exactly on a bound is excluded;
                // a message without a date passes neither.
                if (mailMessage.Date != null && mailMessage.Date.LocalTime > msgFilter.NewerThanDate) {
                    criMatch = true;
                } else {                  
                    return false;
                }
            }
            
            //--- MAX DATE
            if (msgFilter.UseOlderThanDate) {
                if (mailMessage.Date != null && mailMessage.Date.LocalTime < msgFilter.OlderThanDate) {
                    criMatch = true;
                } else {                  
                    return false;
                }
            } 
           
            return criMatch;
        }
    }
}

/*
 * Reads, archives and deletes mail over POP3 through one Rebex session per instance, set up by
 * Connect with TLS, an optional proxy and login. POP3 has no server-side search, so the retrieval
 * methods list the mailbox, download each message and, when filtering, test it with the Utilities
 * matcher. Deleting only marks a message, and POP3 servers remove marked messages when the session
 * ends, so no purge step follows. Single-message calls can locate their target by Message-ID.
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

namespace AutoMate.Plugins.Email.Pop3
{
    public class Pop3Client : IGetEmail
    {
        /// <summary>
        /// The one Rebex POP3 session all methods share; it exists from construction but does its
        /// work only after Connect.
        /// </summary>
        private Rebex.Net.Pop3 pop3;
        private ServerConstruct serverConstruct;
        
        public Pop3Client(ServerConstruct serverConstruct)
        {
            pop3 = new Rebex.Net.Pop3();
            this.serverConstruct = serverConstruct;
        }
        
        public void Connect() 
        {
			try {
			    // Security parses from its string with None passed as the fallback; only encrypted
			    // modes get the certificate verifier and a client-certificate handler.
			    Pop3Security pop3Security = serverConstruct.Security.StringToEnum<Pop3Security>(Pop3Security.None);
                TlsParameters tlsParams = new TlsParameters()
                {
                    Version = TlsVersion.TLS12 | TlsVersion.TLS13,
                    AllowedSuites = TlsCipherSuite.Secure
                };
                
                if (pop3Security != Pop3Security.None)
                {
                    tlsParams.CertificateVerifier = new Verifier(serverConstruct.IgnoreServerCertificate);
                    if(!String.IsNullOrEmpty(serverConstruct.CertificatePath)) {
                        tlsParams.CertificateRequestHandler = new CustomRequestHandler(serverConstruct.CertificatePath, serverConstruct.CertificatePassphrase);
                    } else {
                        tlsParams.CertificateRequestHandler = CertificateRequestHandler.NoCertificate;
                    }                    
                }
                
                //proxy
                var serverProxy = serverConstruct.Proxy;
                // As in the IMAP client, Socks4 is the fallback type, and a proxy is used only for
                // a non-None type with a server name, with basic authentication when both user
                // name and password are set.
                ProxyType proxyType = serverProxy.Type.ToString().StringToEnum<ProxyType>(ProxyType.Socks4);
                if (proxyType != ProxyType.None) {
                    if (!String.IsNullOrEmpty(serverProxy.Server))
                    {
                        if (!String.IsNullOrEmpty(serverProxy.Username) && !String.IsNullOrEmpty(serverProxy.Password)) {
                            pop3.Proxy = new Proxy(proxyType, ProxyAuthentication.Basic, serverProxy.Server, serverProxy.Port, new System.Net.NetworkCredential(serverProxy.Username, serverProxy.Password));
                        } else {
                            pop3.Proxy = new Proxy(proxyType, serverProxy.Server, serverProxy.Port);
                        }
                    }
                }
                
                // Unlike IMAP there is no folder to select; after the optional login the whole
                // maildrop is in scope.
                pop3.Connect(serverConstruct.Server, serverConstruct.Port, tlsParams, pop3Security);
                if (!String.IsNullOrEmpty(serverConstruct.UserName)) {
                    Pop3Authentication authType = serverConstruct.AuthenticationType.StringToEnum<Pop3Authentication>(Pop3Authentication.Auto);
                    pop3.Login(serverConstruct.UserName, serverConstruct.Password, authType);
                }
            } catch (Exception ex) {
				// A failed login disconnects and is rethrown, as other errors are.
				var pop3Exception = ex as Rebex.Net.Pop3Exception;
                if (pop3Exception != null && pop3Exception.Status == Pop3ExceptionStatus.ServerLoginFailed) {
                    pop3.Disconnect();
                    throw ex;
                } else {
                    pop3.Disconnect();
                    throw ex;
                }   
			}
        }
        
        /// <summary>
        /// Lists only the basic message list, then downloads every message in full, filtered or
        /// not, going from last entry to first so results come back in reverse list order. Deleted
        /// messages stay marked until the session ends, so sequence numbers keep their meaning
        /// throughout the loop.
        /// </summary>
        public List<MessageDataset> GetAllHeaders(Boolean removeMail, MessageFilter msgFilter)
        {
            var messageDatasets = new List<MessageDataset>();
            var allEmails = pop3.GetMessageList(Pop3ListFields.FastList); 
            for(int i = allEmails.Count - 1; i >= 0; i--)
            {
                int seqNum = allEmails[i].SequenceNumber;
                MailMessage msg = pop3.GetMailMessage(seqNum);
                
                // Filtering here relies wholly on Utilities.IsMailMessageMatchAllCriteria, since
                // none of the filter reaches the server.
                bool matched = !msgFilter.UseFilter || Utilities.IsMailMessageMatchAllCriteria(msgFilter, msg);
                if (matched) {
                    messageDatasets.Add(Utilities.GetMessageDatasetConstruct(msg));
                }                
                
                if (removeMail && matched) pop3.Delete(seqNum);
            }
            
            return messageDatasets;
		}
        
        /// <summary>
        /// Same list, match and mark-for-deletion flow as GetAllHeaders, building full datasets
        /// under the attachment options.
        /// </summary>
        public List<MessageDataset> GetAllMessages(MessageFilter msgFilter, Boolean removeMail, AttachmentOptionsConstruct attachFilter)
        {
            var messageDatasets = new List<MessageDataset>();
            var allEmails = pop3.GetMessageList(Pop3ListFields.FastList); 
            for(int i = allEmails.Count - 1; i >= 0; i--)
            {
                var email = allEmails[i];    
                MailMessage msg = pop3.GetMailMessage(email.SequenceNumber);                             
                
                bool matched = !msgFilter.UseFilter || Utilities.IsMailMessageMatchAllCriteria(msgFilter, msg);
                if (matched) {
                    messageDatasets.Add(Utilities.GetMessageDatasetConstruct(msg, attachFilter));
                }
                
                if (removeMail && matched) pop3.Delete(email.SequenceNumber);
            }
            
            return messageDatasets;
		}
        
        /// <summary>
        /// Same flow, handing each match with the destination and save mode to the archive builder.
        /// </summary>
        public List<MessageDataset> ArchiveAllMessages(MessageFilter msgFilter, Boolean removeMail, String destination, Actions.SaveMode mode )
        {
            var messageDatasets = new List<MessageDataset>();
            var allEmails = pop3.GetMessageList(Pop3ListFields.FastList); 
            for(int i = allEmails.Count - 1; i >= 0; i--)
            {
                var email = allEmails[i];    
                MailMessage msg = pop3.GetMailMessage(email.SequenceNumber);                             
                
                bool matched = !msgFilter.UseFilter || Utilities.IsMailMessageMatchAllCriteria(msgFilter, msg);
                if (matched) {
                    messageDatasets.Add(Utilities.GetArchiveMessageDatasetConstruct(msg, destination, mode));
                }
                
                if (removeMail && matched) pop3.Delete(email.SequenceNumber);
            }
            
            return messageDatasets;
		}

        public MessageDataset GetSingleMessages(int sequenceNumber, String messageID, Boolean removeMail, AttachmentOptionsConstruct attachFilter)
        {
            MessageDataset messageDataset = null;
            
            // A non-empty Message-ID replaces the passed sequence number: envelope headers are
            // listed so Message-ID can be compared case-insensitively, and the match nearest the
            // end of the list wins. With no match the passed number stays.
            if (!String.IsNullOrEmpty(messageID))
            {
                Pop3MessageCollection messages = pop3.GetMessageList(Pop3ListFields.Envelope | Pop3ListFields.Size);
                for (int i = messages.Count - 1; i >= 0; i--)
                {                
                    var email = messages[i];
                    if (email.MessageId != null && email.MessageId.ToString().Equals(messageID, StringComparison.OrdinalIgnoreCase)) {
                        sequenceNumber = email.SequenceNumber;
                        break;
                    }
                }
            }
            
            MailMessage msg = pop3.GetMailMessage(sequenceNumber);
            if (msg != null) {
                messageDataset = Utilities.GetMessageDatasetConstruct(msg, attachFilter);
                // The message is only marked here; it leaves the mailbox when the session ends.
                if (removeMail) pop3.Delete(sequenceNumber);
            }           
            return messageDataset;
		}
		
        /// <summary>
        /// Without UseFilter every message is marked; with it, each message is downloaded and
        /// tested first. Nothing leaves the mailbox until the session closes.
        /// </summary>
        public void DeleteAllMessages(MessageFilter msgFilter)
        {
            Pop3MessageCollection messages = pop3.GetMessageList(Pop3ListFields.FastList);
            for (int i = messages.Count - 1; i >= 0; i--) 
            {
                var email = messages[i];
                if (msgFilter.UseFilter) {
                    MailMessage msg = pop3.GetMailMessage(email.SequenceNumber);
                    bool messageMatched = Utilities.IsMailMessageMatchAllCriteria(msgFilter, msg);
                    if (messageMatched) {
                        pop3.Delete(email.SequenceNumber);
                    }                    
                } else {
                    pop3.Delete(email.SequenceNumber);
                }
            }
        }
        
        /// <summary>
        /// Resolves the target as GetSingleMessages does and marks it; with no Message-ID match the
        /// passed sequence number is used.
        /// </summary>
        public void DeleteSingleMessages(int sequenceNumber, String messageID)
        {
            if (!String.IsNullOrEmpty(messageID)) {
                Pop3MessageCollection messages = pop3.GetMessageList(Pop3ListFields.Envelope | Pop3ListFields.Size);
                for (int i = messages.Count - 1; i >= 0; i--)
                {
                    var email = messages[i];
                    if (email.MessageId != null && email.MessageId.ToString().Equals(messageID, StringComparison.OrdinalIgnoreCase)) {
                        sequenceNumber = email.SequenceNumber;
                        break;
                    }
                }
            }
            pop3.Delete(sequenceNumber);
        }
        
        /// <summary>
        /// Ends the session; under POP3, marked deletions take effect only when the session is
        /// closed normally.
        /// </summary>
        public void Disconnect() {
            if(pop3 != null)
                pop3.Disconnect();
        }
    }
}

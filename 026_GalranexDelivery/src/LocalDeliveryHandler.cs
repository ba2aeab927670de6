/*
 * Delivers an incoming message to the mailboxes of local users, expanding distribution lists and
 * user forwards along the way. Each public DeliverLocally call walks a copy of the message's
 * recipients and sends each one either to DeliverToDistribList or to DeliverToLocalUser. Both may
 * spawn nested handlers for further local targets and append remote targets to the delivery queue.
 * DeliverToLocalUser applies the user's forward, text and attachment filters, spam routing, SMS
 * folder routing and autoresponder, and files the message on disk through PutToMailbox or
 * PutToJunkFolder. Failures and requested success notices are turned into DSN reports by
 * BounceMessage. Each handled recipient is removed from the shared RelayItem.Recipients list.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

using Galranex.MailServer.Data;
using Galranex.MailServer.Data.Records;
using Galranex.MailServer.Utils;
using Galranex.MailServer.Interfaces;
using Galranex.Internet;
using Galranex.MailServer;
using Galranex.AbstractServices;

using Galranex.Imap;

using Galranex.MailServer.DKIM;

namespace Galranex.Delivery
{
	/// <summary>
	/// Holds one delivery session's settings and loop-detection state. Nested handlers are built
	/// with the same id, settings and IMAP servers so their log lines and notifications match the
	/// parent's.
	/// </summary>
	public class LocalDeliveryHandler
	{
		/// <summary>
		/// Receives formatted log lines from AddToLog, and from nested handlers, which subscribe
		/// the same delegate.
		/// </summary>
		public LogDeliveryDelegate OnLogCommands { get; set; } = null;
		/// <summary>
		/// Appears only in the log prefix, so parent and nested handlers log under the same number.
		/// </summary>
		private readonly int id = 0;
		/// <summary>
		/// Set per recipient in DeliverToLocalUser just before PutToMailbox, which reads it to
		/// decide on SMS folder routing. It must be assigned before that call or the previous
		/// recipient's value would be used.
		/// </summary>
		private bool sms = false;

		private IServerSettings serverSettings = null;
		private IServerOptions serverOptions = null;
		/// <summary>
		/// Bounce templates and subjects, loaded once in the constructor and reused for every
		/// bounce and success notice this handler sends.
		/// </summary>
		private readonly BounceMessages bounceMessages = null;

		private readonly ImapServer imapServer = null;
		private readonly ImapServer secureImapServer = null;

		/// <summary>
		/// Keys of the form "domainGroup/listName", compared case-insensitively. The same set
		/// object is handed to nested handlers in DeliverToDistribList, so a list reached again
		/// anywhere in that chain is expanded only once.
		/// </summary>
		private HashSet<string> visitedLists = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		public LocalDeliveryHandler(int id, IServerSettings serverSettings, IServerOptions serverOptions, ImapServer imapServer, ImapServer secureImapServer)
		{
			this.id = id;
			this.serverSettings = serverSettings;
			this.serverOptions = serverOptions;

			this.imapServer = imapServer;
			this.secureImapServer = secureImapServer;

			// Templates are loaded eagerly, so a load failure surfaces when the handler is
			// constructed rather than in the middle of a delivery.
			bounceMessages = new BounceMessages(serverSettings);
			bounceMessages.Load();
		}

		/// <summary>
		/// Writes only when delivery logging is on and a subscriber is attached. For example, id 42
		/// yields "[LDLV 000042 &lt;time&gt;] msg", where the time uses the configured format.
		/// </summary>
		private void AddToLog(string msg)
		{
			if(serverOptions.LogDelivery)
			{
				string str = string.Format("[LDLV {0:d6} {1}] {2}", id, DateTime.Now.ToString(serverOptions.LogDateTimeFormat), msg);
				if(OnLogCommands != null) OnLogCommands(this, str);
			}
		}

		/// <summary>
		/// Builds a new list holding the same recipient objects, not copies. The delivery loops
		/// iterate this clone so the delivery methods can remove entries from item.Recipients
		/// without disturbing the loop.
		/// </summary>
		private DsnRecipientList CloneDsnRecipientList(DsnRecipientList recipients)
		{
			DsnRecipientList clone = new DsnRecipientList();
			foreach (DsnRecipient recipient in recipients)
			{
				clone.Add(recipient);
			}
			return clone;
		}

		/// <summary>
		/// Entry point for a per-domain batch. It wraps the batch in a fresh RelayItem with
		/// priority 3 and no prior attempts, resolves the domain's group once, then dispatches each
		/// recipient.
		/// </summary>
		public void DeliverLocally(DomainDeliveryItem ddItem, string mailFrom, string returnPath, string msgData, string subject, string peer, string authUser, bool isSpam, string boundIpAddress, string ret, string envId)
		{
			// A single group lookup serves every recipient, since a DomainDeliveryItem covers one
			// domain.
			string domainGroup = DomainsAndGroups.GetDomainGroupByDomainName(serverSettings.ConnectionString, ddItem.Domain);

			RelayItem item = new RelayItem(DateTime.Now, mailFrom, returnPath, ddItem.Domain, ddItem.Recipients.ToString(), msgData,
				subject, 3, 0, false, peer, authUser, "", isSpam, boundIpAddress, ret, envId);
			
			DsnRecipientList recipientsClone = CloneDsnRecipientList(item.Recipients);
			foreach(DsnRecipient recipient in recipientsClone)
			{
				// Distribution lists are checked first, so a list name takes precedence over a
				// user of the same name in the group.
				if(DistribLists.IsDistribList(serverSettings.ConnectionString, recipient.Address, domainGroup))
				{
					DeliverToDistribList(item, recipient, domainGroup, isSpam, boundIpAddress, ret, envId);
				}
				else
				{
					DeliverToLocalUser(item, recipient, domainGroup, isSpam, boundIpAddress, ret, envId);
				}
			}
		}

		/// <summary>
		/// Same dispatch as the other overload, for a caller that already has a RelayItem and the
		/// domain group. The invId argument is passed on as the envelope id.
		/// </summary>
		public void DeliverLocally(RelayItem item, string domainGroup, bool isSpam, string boundIpAddress, string ret, string invId)
		{
			DsnRecipientList recipientsClone = CloneDsnRecipientList(item.Recipients);
			foreach(DsnRecipient recipient in recipientsClone)
			{
				if(DistribLists.IsDistribList(serverSettings.ConnectionString, recipient.Address, domainGroup))
				{
					DeliverToDistribList(item, recipient, domainGroup, isSpam, boundIpAddress, ret, invId);
				}
				else
				{
					DeliverToLocalUser(item, recipient, domainGroup, isSpam, boundIpAddress, ret, invId);
				}
			}
		}

		/// <summary>
		/// Fills a bounce template's placeholders. With no single recipient, every recipient of the
		/// item is listed comma-separated. The remaining-attempts figure is DeliveryAttempts minus
		/// DeliveryWarningsAfter; for example, 10 and 3 give "7".
		/// </summary>
		private string PreProcessBounce(string template, DsnRecipient dsnRecipient, string moreInfo, RelayItem item)
		{
			StringBuilder strBounce = new StringBuilder(template);
			string recipients = "";
			if(dsnRecipient == null)
				recipients = item.Recipients.GetCommaSeparatedAddresses();
			else
				recipients = dsnRecipient.Address;
			strBounce.Replace("##recipients##", recipients);
			strBounce.Replace("##sender##", item.FromAddress);
			strBounce.Replace("##moreinfo##", moreInfo);
			strBounce.Replace("##attempts", item.Attempts.ToString());
			strBounce.Replace("##rem-attempts##", (serverOptions.DeliveryAttempts - serverOptions.DeliveryWarningsAfter).ToString());

			return strBounce.ToString();
		}

		/// <summary>
		/// Delivers to one local recipient. The steps are: resolve aliases, bounce if the user is
		/// unknown, drop dummy accounts, apply the forward, then the text and attachment filters,
		/// then file to the junk folder or inbox, and finally send any requested success DSN and
		/// the autoresponder. The recipient is removed from item.Recipients whenever it is fully
		/// handled.
		/// </summary>
		private void DeliverToLocalUser(RelayItem item, DsnRecipient dsnRecipient, string domainGroup, bool isSpam, string boundIpAddress, string ret, string envId)
		{
			string userName = StringUtils.PickUserName(dsnRecipient.Address);
			// Maps an alias to its principal account. An empty result keeps the name taken from
			// the address.
			string newUserName = Users.GetPrincipalUserName(serverSettings.ConnectionString, userName, domainGroup, false);
			if(!string.IsNullOrEmpty(newUserName)) 
			{
				userName = newUserName;
			}

			// Stays true unless a forward address is set and the user chose not to keep copies. In
			// that case local filing below is skipped.
			bool keepCopies = true;

			UserRecord userRecord = Users.GetUserRecord(serverSettings.ConnectionString, userName, domainGroup);
			if(userRecord == null)
			{
				AddToLog("Problems retrieving user record.  User does not exist.  Will bounce back");

				// Unknown users get a permanent 5.0.0 failure DSN carrying the looked-up name in
				// the moreinfo text.
				string bounceBody = bounceMessages.FindBodyByTheme(BounceMessageTheme.DoesNotExist);
				string moreInfo = String.Format("User {0} does not exist", userName);
				bounceBody = PreProcessBounce(bounceBody, dsnRecipient, moreInfo, item);
				BounceMessage(item, bounceBody, "5.0.0", "User does not exist", dsnRecipient, false, ret, envId);
			}
			else
			{
				if(!userRecord.DummyAccount)
				{
					string forwardAddress = userRecord.ForwardAddress;
					if(forwardAddress != "")
					{
						// A forward may list several addresses separated by commas or semicolons.
						// DeliveryList groups them into one item per domain.
						string[] addr = forwardAddress.Split(new char[] {',', ';'});
						DeliveryList list = new DeliveryList(addr);
						foreach(DomainDeliveryItem dItem in list.Items)
						{
							foreach(DsnRecipient rec in dItem.Recipients)
							{
								// Forwarded copies inherit the original recipient's NOTIFY and
								// ORCPT values so DSN behaviour carries over.
								rec.Notify = dsnRecipient.Notify;
								rec.Orcpt = dsnRecipient.Orcpt;
							}
							if(DomainsAndGroups.GetDomainGroupByDomainName(serverSettings.ConnectionString, dItem.Domain) != "")
							{
								AddToLog(String.Format("Forwarding to local domain {0}", dItem.ToString()));

								// Each local forward hop prepends one X-Forwarded-To header before
								// counting. A message arriving with 3 such headers gets a fourth
								// and is delivered. One arriving with 4 reaches 5 and is dropped,
								// so at most four nested local forwards occur.
								string newMsgData = AppendForwardedToHeader(dItem, item.Data);
								if(CountForwardedToHeaders(newMsgData) < 5)
								{
									// The nested handler gets its own visitedLists set. Forward
									// loops are bounded by the header count above rather than by
									// that set.
									LocalDeliveryHandler lh = new LocalDeliveryHandler(id, serverSettings, serverOptions, imapServer, secureImapServer);
									lh.OnLogCommands += OnLogCommands;
									lh.DeliverLocally(dItem, item.FromAddress, item.ReturnPath, newMsgData, "+Subject+TDB", item.IPAddress, item.AuthUser, isSpam, boundIpAddress, ret, envId);
								}
								else
								{
									AddToLog("Too many forwards, loop suspected, will be dropped");
								}
							}
							else
							{
								AddToLog(String.Format("Forwarding to remote users {0}", dItem.ToString()));

								// Remote forward targets go to the queue with the unmodified
								// message data, tagged "forward_ip", and with the mailbag domain
								// resolved for the target domain.
								int id = DeliveryQueue.Append(serverSettings.ConnectionString, serverSettings.ProgramPath, item.FromAddress, item.ReturnPath, 
																dItem.Domain, dItem.Recipients, item.Data, "SubjectTBD", 3,  "forward_ip", "", false,
																GetMailbagDomain(dItem.Domain), isSpam, boundIpAddress, ret, envId);
								if(id == -1)
								{
									AddToLog("There appears to be a problem forwarding");
								}
								else
								{
									AddToLog(String.Format("Appended to delivery queue with id {0}", id));
								}
							}
						}
						keepCopies = userRecord.KeepCopies;
						// When copies are not kept, the recipient is considered handled once
						// forwarding is done.
						if(!keepCopies) item.Recipients.Remove(dsnRecipient);
					}

					if(keepCopies)
					{
						// Text filters run before attachment filters. The first match ends
						// processing for this recipient.
						if(!userRecord.TextFiltersDisabled && userRecord.TextFilters != "")
						{
							AddToLog(String.Format("Processing text filters for user {0} domain group {1}", userName, domainGroup));
							if(InTextFilters(item.Data, userRecord.TextFilters, userRecord.TextFiltersCaseSensitive, userRecord.TextFiltersScanBodies))
							{
								if(userRecord.UseJunkFolder && userRecord.JunkFolderName != "")
								{
									// A match goes to the junk folder only when the user enabled
									// it and named one; otherwise the sender receives a failure
									// DSN. Only the junk-folder path removes the recipient here.
									PutToJunkFolder(userRecord, item);
									item.Recipients.Remove(dsnRecipient);
								}
								else
								{
									string bounceBody = bounceMessages.FindBodyByTheme(BounceMessageTheme.TextFilterMatch);
									bounceBody = PreProcessBounce(bounceBody, null, "", item);
									BounceMessage(item, bounceBody, "5.0.0", "Message rejected by text filter", dsnRecipient, false, ret, envId);
								}
								// Counted whether the message was filed as junk or bounced. The
								// return also skips the autoresponder.
								Galranex.MailServer.Data.StatsManager.IncrementTextFilters(serverSettings.ConnectionString);
								return;
							}
						}

						if(!userRecord.AttFiltersDisabled && userRecord.AttFilters != "")
						{
							AddToLog(String.Format("Processing attachment filters for user {0} domain group {1}", userName, domainGroup));
							// A match on any listed extension in any MIME leaf triggers the same
							// junk-or-bounce handling as the text filters.
							if(InAttFilters(item.Data, userRecord.AttFilters))
							{
								if(userRecord.UseJunkFolder && userRecord.JunkFolderName != "")
								{
									PutToJunkFolder(userRecord, item);
									item.Recipients.Remove(dsnRecipient);
								}
								else
								{
									string bounceBody = bounceMessages.FindBodyByTheme(BounceMessageTheme.AttachmentFilterMatch);
									bounceBody = PreProcessBounce(bounceBody, null, "", item);
									BounceMessage(item, bounceBody, "5.0.0", "Message rejected by attachment filter", dsnRecipient, false, ret, envId);
								}
								Galranex.MailServer.Data.StatsManager.IncrementAttFilters(serverSettings.ConnectionString);
								return;
							}
						}

						int userId = Users.GetUserRecNo(serverSettings.ConnectionString, userName, domainGroup);
						AddToLog(string.Format("Putting to the mailbox for {0}, RecNo={1}", dsnRecipient.Address, userId));

						// Messages flagged as spam always go to the junk folder here, whatever
						// UseJunkFolder says. They get no success DSN and no autoresponse.
						if(isSpam)
						{
							PutToJunkFolder(userRecord, item);

							AddToLog(String.Format("Spam message has been delivered to {0}", dsnRecipient.Address));
							Galranex.MailServer.Data.StatsManager.IncrementTotalLocalDelivery(serverSettings.ConnectionString);
						}
						else
						{
							// A recipient is an SMS target if it equals the configured SMS mailbox
							// exactly, ignoring case, or if it matches the SMS pattern.
							sms = string.Compare(dsnRecipient.Address, serverSettings.SmsMailbox, true) == 0 || MatchesSms(dsnRecipient.Address);
							PutToMailbox(userId, item);

							AddToLog(String.Format("Message has been successfully delivered to {0}", dsnRecipient.Address));
							Galranex.MailServer.Data.StatsManager.IncrementTotalLocalDelivery(serverSettings.ConnectionString);

							// Success DSNs are only sent when the recipient's NOTIFY value
							// contains SUCCESS. BounceMessage repeats this check.
							if(dsnRecipient.Notify.ToUpper().Contains("SUCCESS"))
							{
								AddToLog("User requested delivery success notificatin...");
								string bounceBody = bounceMessages.FindBodyByTheme(BounceMessageTheme.Success);
								bounceBody = PreProcessBounce(bounceBody, dsnRecipient, "", item);
								BounceMessage(item, bounceBody, "2.0.0", "Successfully delivered", dsnRecipient, true, ret, envId);
							}
						}
						
						item.Recipients.Remove(dsnRecipient);
								
						if(!isSpam && userRecord.AutoresponderEnabled)
						{
							SendAutoResponse(userRecord, item);
						}
					}
				}
				else
				{
					// Dummy accounts accept mail without storing it, but can still autorespond.
					AddToLog(String.Format("{0} is a \"dummy\" account.  Mail will be not delivered.", dsnRecipient.Address));
					item.Recipients.Remove(dsnRecipient);
					
					if(userRecord.AutoresponderEnabled) 
					{
						SendAutoResponse(userRecord, item);
					}
				}
			}
		}

		/// <summary>
		/// Inserts at position 0, so the new header becomes the first line of the message and any
		/// earlier X-Forwarded-To headers follow it.
		/// </summary>
		private string AppendForwardedToHeader(DomainDeliveryItem dditem, string msgData)
		{
			StringBuilder sb = new StringBuilder(msgData);
			sb.Insert(0, "X-Forwarded-To: " + dditem.ToString() + "\r\n");
			return sb.ToString();
		}

		/// <summary>
		/// Counts X-Forwarded-To lines in the header block only, meaning everything before the
		/// first blank line, or the whole text if there is none. The prefix match is
		/// case-sensitive.
		/// </summary>
		private int CountForwardedToHeaders(string msgData)
		{
			int idx = msgData.IndexOf("\r\n\r\n");
			string headers = idx > -1 ? msgData.Substring(0, idx) : msgData;
			string[] headerLines = headers.Split(new string[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries);
			int count = 0;
			foreach(string headerLine in headerLines)
			{
				if(headerLine.StartsWith("X-Forwarded-To:")) count++;
			}
			return count;
		}

		/// <summary>
		/// Parses the message with read-only headers to read the Subject value. Parse errors
		/// propagate to the caller.
		/// </summary>
		private string GetSubject(string msgData)
		{
			MimeMessage msg = new MimeMessage();
			msg.Content.ReadOnlyHeaders = true;
			msg.Read(new StringReader(msgData));
			return msg.Subject;
		}

		/// <summary>
		/// Sends at most one autoreply per sender within the user's configured window. Messages
		/// that already carry an X-Autoresponse marker are skipped so two autoresponders cannot
		/// answer each other.
		/// </summary>
		private void SendAutoResponse(UserRecord userRecord, RelayItem item)
		{
			// A plain substring test over the whole message, so the marker text in a body also
			// suppresses the reply.
			if(item.Data.Contains("X-Autoresponse"))
			{
				AddToLog("Original message appears to be an autoresponse itself. Skipping.");
				return;
			}
			
			MimeMessage original = MimeMessage.LoadHeaders(item.Data);
			string arTo = item.FromAddress;
			string arBoundIpAddress = item.BoundIpAddress;
			string returnAddress = userRecord.ReturnAddress;

			AddToLog("Attempting to send an autoresponse to " + arTo);
			if(string.IsNullOrEmpty(arTo))
			{
				AddToLog("There is no sender address.  Autoresponder cannot be sent");
				return;
			}

			// Without a configured return address, the reply comes from the user at the first
			// domain of the user's group, or at the group name if the group has no domains.
			if(returnAddress == "")
			{
				List<string> userDomains = DomainsAndGroups.GetDomainsByDomainGroup(serverSettings.ConnectionString, userRecord.DomainGroup);
				if(userDomains.Count == 0)
				{
					returnAddress = userRecord.UserName + "@" + userRecord.DomainGroup;
				}
				else
				{
					returnAddress = userRecord.UserName + "@" + userDomains[0];
				}
				AddToLog("Missing return address.  Assuming " + returnAddress);
			}

			int idUser = Users.GetUserRecNo(serverSettings.ConnectionString, userRecord.UserName, userRecord.DomainGroup);
			if(idUser > -1)
			{
				DateTime expires = AutoresponderCache.ExpiresDateTime(serverSettings.ConnectionString, idUser, arTo);

				// The cache holds, per user and sender, the time until which replies are
				// suppressed. A time in the past allows a reply.
				if(expires < DateTime.Now)
				{
					MimeMessage msg = new MimeMessage();
					msg.Subject = userRecord.AutoresponderSubject;
					msg.From.Email = returnAddress;
					msg.To.Add(new EmailAddress(arTo));
					msg.Date = DateTime.Now;

					string messageId = StringUtils.GenerateMessageId();
					msg.Headers.Add("Message-ID", messageId);
					msg.Headers.Add("X-Autoresponse", "Yes");
					string origMessageId = original.Headers.GetFieldValue("Message-ID");
					if(origMessageId != "")
					{
						msg.Headers.Add("In-Reply-To", origMessageId);
					}

					// Threads the reply by appending its own Message-ID to the original References
					// value, or by starting References with it.
					string references = original.Headers.GetFieldValue("References");
					if(references != "")
					{
						msg.Headers.Add("References", references += " " + messageId);
					}
					else
					{
						msg.Headers.Add("References", messageId);
					}

					// The body is sent as HTML only when the stored text begins with "<html",
					// ignoring case.
					if(userRecord.AutoresponderBody.ToLower().StartsWith("<html")) msg.Content.ContentType = "text/html";
					else msg.Content.ContentType = "text/plain";

					msg.Content.CharSet = userRecord.AutoresponderCharset;
					// Stored codes 0, 1, 2 and 4 select Base64, quoted-printable, 7bit and 8bit.
					// Any other value, including 3, sends the body unencoded.
					switch(userRecord.AutoresponderEncoding)
					{
						case 0:
							msg.Content.ItemEncoding = MimeEncoding.Base64; break;
						case 1:
							msg.Content.ItemEncoding = MimeEncoding.QuotedPrintable; break;
						case 2:
							msg.Content.ItemEncoding = MimeEncoding.SevenBit; break;
						case 4:
							msg.Content.ItemEncoding = MimeEncoding.EightBit; break;
						default:
							msg.Content.ItemEncoding = MimeEncoding.NotEncoded; break;
					}

					StringBuilder sb = new StringBuilder(userRecord.AutoresponderBody);
					DateTime created = item.Created;

					// Placeholders are filled from the relay item's creation time. The subject is
					// parsed out of the original only when its placeholder is present.
					if(userRecord.AutoresponderBody.Contains("##subject##")) sb.Replace("##subject##", GetSubject(item.Data));
					sb.Replace("##date##", created.ToString("D"));
					sb.Replace("##time##", created.ToString("t"));
					sb.Replace("##datetime##", created.ToString());

					msg.Content.Text = sb.ToString();

					DsnRecipientList recipients = new DsnRecipientList();
					// NOTIFY NEVER keeps the autoreply from producing DSNs of its own.
					DsnRecipient recipient = new DsnRecipient() { Address = arTo, Notify = "NEVER" };
					recipients.Add(recipient);
					string domain = StringUtils.PickDomain(msg.From.Email);
					
					DomainKeysRec domainKeysRec = DomainsAndGroups.GetDomainKeysRec(serverSettings.ConnectionString, domain);
					string msgData = msg.ToString();
					// The DKIM signature comes from the sending domain's key record. If signing
					// throws, the error is logged and the reply is still queued unsigned.
					if(domainKeysRec != null && domainKeysRec.Enabled)
					{
						try
						{
							msgData = Galranex.MailServer.DKIM.DKIMUtils.InsertDKIMSignature(msgData, domain, domainKeysRec, serverOptions, new AddToDKIMLogDelegate(AddToLog));
						}
						catch(Exception exc)
						{
							AddToLog("Error appending DKIM signature: " + exc.Message);
						}
					}
					
					int id = DeliveryQueue.Append(serverSettings.ConnectionString, serverSettings.ProgramPath, userRecord.ReturnAddress, "", 
						StringUtils.PickDomain(arTo), recipients, msgData, msg.Subject, 3, "autoresp_ip", "", false,
						GetMailbagDomain(StringUtils.PickDomain(arTo)), false, arBoundIpAddress, "", "");

					AddToLog(string.Format("Autoresponse from {0} to {1} has been placed in the queue with id {2}", userRecord.ReturnAddress, arTo, id));
							
					// Suppression is only recorded when the window is positive. For example, 24
					// blocks further replies to this sender for 24 hours, while 0 lets every
					// message get a reply.
					if(userRecord.AutoResponderHours > 0)
					{
						DateTime expiresInner = DateTime.Now.AddHours(userRecord.AutoResponderHours);
						AutoresponderCache.RegisterSend(serverSettings.ConnectionString, idUser, arTo, expiresInner);
						AddToLog(String.Format("Registered autoresponder send to \"{0}\", expires at {1}", arTo, expiresInner.ToString()));
					}
				}
				else
				{
					AddToLog(String.Format("Autoresponders to {0} will be not sent until {1}", arTo, expires.ToString()));
				}
			}
			else AddToLog("Error getting user record number when sending autoresponder");
		}

		/// <summary>
		/// Stores the message as a new uniquely named file in the user's INBOX, or in an
		/// SMS-derived folder. It then tells IMAP sessions viewing that folder the new message
		/// count.
		/// </summary>
		private void PutToMailbox(int userId, RelayItem item)
		{
			string fileName = StringUtils.GenerateUid();

			string folderName = "";
			string serviceFolderName = "";
			// The two out values build the path
			// UsersPath/<serviceFolderName>/<folderName>/<folder>/ through MakeUserFolderName.
			Users.GetUserFolderInfo(serverSettings.ConnectionString, userId, ref folderName, ref serviceFolderName);

			string folderToUse = "INBOX";
			
			if(sms)
			{
				AddToLog("Appears to be a SMS message...");
				folderToUse = GetFolderNameByID(item);
				AddToLog("Will be placed into the folder " + folderToUse);
			}

			string boxName = MakeUserFolderName(folderName, serviceFolderName, folderToUse);

			// A folder name taken from the subject is resolved against the user's root. Anything
			// that resolves outside it falls back to INBOX.
			if(sms && !IsInsideFolder(boxName, MakeUserFolderName(folderName, serviceFolderName, "")))
			{
				AddToLog("Folder " + folderToUse + " is outside the user mailbox. Will be placed into the folder INBOX");
				boxName = MakeUserFolderName(folderName, serviceFolderName, "INBOX");
			}

			if(!Directory.Exists(boxName))
			{
				Directory.CreateDirectory(boxName);
			}

			Mailboxes.PutToMailbox(serverSettings.ConnectionString, boxName, fileName, DateTime.Now, item.Data, false);
			if(serverOptions.EnableUserStatistics) UserStats.IncrementInStatistics(userId, item.Data.Length, serverSettings.ConnectionString);

			// Sessions are matched on the last path segment of their current folder, ignoring
			// case. Each match receives an untagged "* n EXISTS" update with the recounted message
			// total. The lock keeps the connection list stable during the walk, and errors are
			// only logged so the delivery itself still counts as done.
			if(imapServer != null && Connections.Imap.Count > 0)
			{
				lock(Connections.Imap.LockObject) 
				{
					try
					{

						string folderNameToBeTested = StringUtils.PickJustFolderName(boxName);
						foreach(AbstractProcessor connectionProcesser in Connections.Imap)
						{
							ImapProcessor imapProcesser = (ImapProcessor) connectionProcesser;
							string imapFolderName = StringUtils.PickJustFolderName(imapProcesser.CurrentPhysicalFolder);
							if(String.Compare(folderNameToBeTested, imapFolderName, true) == 0)
							{
								int msgCount = Mailboxes.GetMessageCount(serverSettings.ConnectionString, imapProcesser.CurrentPhysicalFolder);
								imapProcesser.NotifyChange(string.Format("* {0} EXISTS", msgCount));
							}
						}
					}
					catch (Exception exc)
					{
						AddToLog("Error notifying IMAP server: " + exc.Message);
					}
				}
			}
		}

		/// <summary>
		/// Resolves both paths to full form and requires the path to start with the base plus a
		/// separator. With base "/u/g/a/", "/u/g/a/2x/" passes, "/u/g/a/../b/" resolves to "/u/g/b"
		/// and fails, and the base itself fails. Path errors also yield false.
		/// </summary>
		private bool IsInsideFolder(string path, string baseFolder)
		{
			try
			{
				char[] separators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
				string fullBase = Path.GetFullPath(baseFolder).TrimEnd(separators) + Path.DirectorySeparatorChar;
				string fullPath = Path.GetFullPath(path).TrimEnd(separators);
				return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
			}
			catch(Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Compares the domains first, then the local parts, ignoring case. If the pattern's local
		/// part contains '{', only the text before it must match as a prefix. With pattern
		/// "sms{n}", "sms123" matches and "sm" fails the length check.
		/// </summary>
		private bool MatchesSms(string address)
		{
			string serverDomain = StringUtils.PickDomain(serverSettings.SmsPattern);
			string domain = StringUtils.PickDomain(address);

			if(string.Compare(serverDomain, domain, true) != 0)
			{
				return false;
			}

			string serverUserName = StringUtils.PickUserName(serverSettings.SmsPattern);
			string userName = StringUtils.PickUserName(address);

			int idx = serverUserName.IndexOf('{');
			if(idx > -1)
			{
				if(userName.Length < idx) return false;
				return string.Compare(serverUserName.Substring(0, idx), userName.Substring(0, idx), true) == 0;
			}
			else
			{
				return string.Compare(serverUserName, userName, true) == 0;
			}
		}

		/// <summary>
		/// Reads the text between "ID:" and the next '~' in the subject, trimmed, and uses it as
		/// the folder only when it starts with "2". For "Re: ID: 2abc ~ x" the folder is "2abc".
		/// Every other case, including parse errors, gives "Inbox".
		/// </summary>
		private string GetFolderNameByID(RelayItem item)
		{
			try
			{
				string subject = GetSubject(item.Data);
				int idx = subject.IndexOf("ID:");
				if(idx == -1)
				{
					return "Inbox";
				}
				string id = subject.Substring(idx + 3);
				int idx2 = id.IndexOf('~');
				if(idx2 == -1)
				{
					return "Inbox";
				}
				string folderName = id.Substring(0, idx2).Trim();
				if(string.IsNullOrEmpty(folderName))
				{
					return "Inbox";
				}
				if(folderName.StartsWith("2"))
				{
					return folderName;
				}
				return "Inbox";
			}
			catch(Exception exc)
			{
				AddToLog(string.Format("Error retrieving ID: {0}. Placing to Inbox", exc.Message));
				return "Inbox";
			}
		}

		/// <summary>
		/// Both parts are normalized so doubled or mixed separators from the joins collapse into
		/// one path.
		/// </summary>
		private string MakeUserFolderName(string userName, string domainGroup, string folderName)
		{
			return StringUtils.NormalizePath(MakeGroupFolderName(domainGroup) + userName + "/" + folderName + "/", false);
		}

		private string MakeGroupFolderName(string domainGroup)
		{
			return StringUtils.NormalizePath(this.serverSettings.UsersPath + "/" + domainGroup + "/", false);
		}

		/// <summary>
		/// Files the message into the user's spam folder, "Spam" if none is set, with the same
		/// statistics and IMAP notification as PutToMailbox. Unlike that method it logs and
		/// rethrows failures, so the caller's delivery for this recipient aborts.
		/// </summary>
		private void PutToJunkFolder(UserRecord userRecord, RelayItem item)
		{
			try
			{
				int id = Users.GetUserRecNo(serverSettings.ConnectionString, userRecord.UserName, userRecord.DomainGroup);
				string fileName = StringUtils.GenerateUid();

				string folderName = "";
				string serviceFolderName = "";
				Users.GetUserFolderInfo(serverSettings.ConnectionString, id, ref folderName, ref serviceFolderName);

				string folderToUse = userRecord.SpamFolder;
				if(string.IsNullOrEmpty(folderToUse))
				{
					folderToUse = "Spam";
				}

				string boxName = MakeUserFolderName(folderName, serviceFolderName, folderToUse);

				if(!Directory.Exists(boxName))
				{
					Directory.CreateDirectory(boxName);
				}

				Mailboxes.PutToMailbox(serverSettings.ConnectionString, boxName, fileName, DateTime.Now, item.Data, false);
				if(serverOptions.EnableUserStatistics)
				{
					UserStats.IncrementInStatistics(id, item.Data.Length, serverSettings.ConnectionString);
				}

				if(imapServer != null && Connections.Imap.Count > 0)
				{
					lock(Connections.Imap.LockObject) 
					{
						try
						{
							string folderNameToBeTested = StringUtils.PickJustFolderName(boxName);
							foreach(AbstractProcessor connectionProcesser in Connections.Imap)
							{
								ImapProcessor imapProcesser = (ImapProcessor) connectionProcesser;
								string imapFolderName = StringUtils.PickJustFolderName(imapProcesser.CurrentPhysicalFolder);
								if(String.Compare(folderNameToBeTested, imapFolderName, true) == 0)
								{
									int msgCount = Mailboxes.GetMessageCount(serverSettings.ConnectionString, imapProcesser.CurrentPhysicalFolder);
									imapProcesser.NotifyChange(string.Format("* {0} EXISTS", msgCount));
								}
							}
						}
						catch (Exception exc)
						{
							AddToLog("Error notifying IMAP server: " + exc.Message);
						}
					}
				}

				AddToLog("Message delivered to the JUNK folder");
			}
			catch(Exception exc)
			{
				AddToLog("Error putting to the junk folder " + exc.Message);
				throw;
			}

		}

		/// <summary>
		/// Filters are a comma-separated list of extensions, with blank entries skipped and a
		/// leading dot added when missing, so "exe,.zip" checks ".exe" and ".zip". A parse error
		/// logs and returns false, letting the message through.
		/// </summary>
		private bool InAttFilters(string msgData, string attFilters)
		{
			try
			{
				string[] filters = attFilters.Split(new char[] {','});
				MimeMessage msg = new MimeMessage();
				msg.Read(new StringReader(msgData));
				foreach(string filter in filters)
				{
					if(filter.Trim() != "")
					{
						string ext = filter;
						if(!ext.StartsWith(".")) ext = "." + ext;
						if(MessageContainsAttachment(msg.Content, ext))
						{
							AddToLog("Message contains an attachment with extension " + ext);
							return true;
						}
					}
				}
				return false;
			}
			catch (Exception exc)
			{
				AddToLog(string.Format("Error processing attachment filters: {0}", exc.Message));
				return false;
			}
		}

		/// <summary>
		/// Walks the MIME tree depth-first and compares each leaf's file-name extension to ext,
		/// ignoring case. For example, "Report.EXE" matches ".exe".
		/// </summary>
		private bool MessageContainsAttachment(MimeItem mimeItem, string ext)
		{
			if(mimeItem.IsMultipart)
			{
				foreach(MimeItem subItem in mimeItem.SubItems)
				{
					if(MessageContainsAttachment(subItem, ext))
					{
						return true;
					}
				}
				return false;
			}
			else
			{
				string fileName = mimeItem.FileName;
				return string.Compare(System.IO.Path.GetExtension(fileName), ext, true) == 0;
			}
		}

		/// <summary>
		/// Each CRLF-separated line is one filter. All filters are tried against the raw header
		/// block first, then against the decoded text parts when scanBodies is set. Matching uses
		/// current-culture comparison, case-insensitive unless requested otherwise. Errors log and
		/// return false.
		/// </summary>
		private bool InTextFilters(string msgData, string textFilters, bool caseSensitive, bool scanBodies)
		{
			try
			{
				string[] filters = textFilters.Split(new string[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries);
				if(filters.Length == 0)
				{
					return false;
				}
				string headers = StringUtils.GetHeaders(msgData);
				
				StringComparison options = StringComparison.CurrentCultureIgnoreCase;
				if(caseSensitive) options = StringComparison.CurrentCulture;

				foreach(string filter in filters)
				{
					if(headers.IndexOf(filter, options) > -1)
					{
						AddToLog("Filter match :" + filter);
						return true;
					}
				}

				if(scanBodies)
				{
					MimeMessage msg = new MimeMessage();
					msg.Read(new StringReader(msgData));
					foreach(string filter in filters)
					{
						if(MessageContainsText(msg.Content, filter, options)) return true;
					}
					return false;
				}
				else
				{
					return false;
				}
			}
			catch(Exception exc)
			{
				AddToLog(string.Format("Error when processing filters: {0}", exc.Message));
				return false;
			}
		}

		/// <summary>
		/// Recurses through multipart containers and searches only text leaves. Binary parts never
		/// match.
		/// </summary>
		private bool MessageContainsText(MimeItem mimeItem, string filter, StringComparison comparisonOptions)
		{
			if(mimeItem.IsMultipart)
			{
				foreach(MimeItem subItem in mimeItem.SubItems)
				{
					if(MessageContainsText(subItem, filter, comparisonOptions))
					{
						AddToLog("Message contains " + filter);
						return true;
					}
				}
				return false;
			}
			else if(mimeItem.IsText)
			{
				return mimeItem.Text.IndexOf(filter, comparisonOptions) > -1;
			}
			else return false;
		}
		
		/// <summary>
		/// Looks up the mailbag domain for an alias. The result is passed along with each queued
		/// item.
		/// </summary>
		private string GetMailbagDomain(string domainName)
		{
			return Mailbags.GetDomainByAlias(serverSettings.ConnectionString, domainName);
		}

		/// <summary>
		/// Sends a DSN back to the sender unless the recipient's NOTIFY says NEVER. Success notices
		/// are sent only when NOTIFY contains SUCCESS. The report goes to the return path, or to
		/// the From address when the return path is empty. Exceptions are logged and swallowed so a
		/// failed bounce never stops delivery.
		/// </summary>
		private void BounceMessage(RelayItem item, string msg, string smtpCode, string statusString, DsnRecipient recipient, bool isSuccess, string ret, string envId)
		{
			try
			{
				AddToLog("Bouncing to sender...");

				if(recipient.Notify.ToUpper().Contains("NEVER"))
				{
					AddToLog("Sender requested not to send back bounced messages.  Ignoring.");
					return;
				}

				if(isSuccess && !recipient.Notify.ToUpper().Contains("SUCCESS"))
				{
					AddToLog("Sender did not request delivery notifications in case of success");
					return;
				}

				string to = item.ReturnPath;
				if(string.IsNullOrEmpty(to)) to = item.FromAddress;

				if(to != "")
				{
					string boundIpAddress = item.BoundIpAddress;

					string bouncesFrom = serverOptions.BouncesFrom;

					// A domain group bound to the message's receiving IP can override the
					// server-wide bounce sender.
					DomainGroupRecord domainGroup = DomainsAndGroups.GetDomainGroupByBindAddress(serverSettings.ConnectionString, boundIpAddress);
					if(domainGroup != null && !string.IsNullOrEmpty(domainGroup.BouncesFrom)) bouncesFrom = domainGroup.BouncesFrom;

					if(bouncesFrom != "")
					{
						MimeMessage bounceMessage = new MimeMessage();
						StringBuilder sb = new StringBuilder();
						sb.Append(msg);
						sb.AppendLine();
						if(isSuccess)
						{
							bounceMessage.Subject = bounceMessages.SuccessSubject;
						}
						else
						{
							bounceMessage.Subject = bounceMessages.Subject;
						}

						bounceMessage.From.Email = bouncesFrom;
						bounceMessage.To.Add(new EmailAddress(to));

						// Builds a multipart/report with three parts: the readable template text,
						// a machine-readable delivery-status part for this one recipient, and the
						// original message.
						bounceMessage.Content.ContentType = "multipart/report";
						bounceMessage.Content.Headers.SetParameterValue("Content-Type", "report-type", "delivery-status");

						MimeItem firstPart = new MimeItem();
						firstPart.ContentType = "text/plain";
						firstPart.CharSet = bounceMessages.CharSet;
						// The stored encoding index is shifted by one to map onto MimeEncoding
						// values.
						firstPart.ItemEncoding = (MimeEncoding)(bounceMessages.Encoding + 1);
						firstPart.Text = sb.ToString();
						bounceMessage.Content.SubItems.Add(firstPart);

						MimeItem secondPart = new MimeItem();
						secondPart.ContentType = "message/delivery-status";
						DsnRecipientList recipients = new DsnRecipientList();
						recipients.Add(recipient);
						secondPart.Text = GenerateReportPart(isSuccess, smtpCode, statusString, recipients, envId);
						bounceMessage.Content.SubItems.Add(secondPart);

						MimeItem thirdPart = new MimeItem();
						thirdPart.ContentType = "message/rfc822";
						// The full original is included unless RET requested headers only or the
						// data is at least BounceOriginalSize MiB long. For example, 2 gives a
						// limit of 2,097,152 characters; at or over that, only the headers are
						// attached.
						if(!ret.ToUpper().Contains("HDRS") && (item.Data.Length < serverOptions.BounceOriginalSize * 1024 * 1024))
						{
							thirdPart.Text = item.Data + "\r\n";
						}
						else
						{
							thirdPart.Text = StringUtils.GetHeaders(item.Data) + "\r\n";
						}
						bounceMessage.Content.SubItems.Add(thirdPart);

						bounceMessage.Headers.Add("Message-Id", StringUtils.GenerateMessageId());
						bounceMessage.Headers.Add("Date", MimeUtils.DateTimeToRfc822DateTime(DateTime.Now));

						DsnRecipientList bounceRecipients = new DsnRecipientList();
						// The queued envelope has an empty sender and targets the From address
						// with NOTIFY NEVER, so this report cannot trigger another report.
						DsnRecipient bounceRecipient = new DsnRecipient() { Address = item.FromAddress, Notify = "NEVER" };
						bounceRecipients.Add(bounceRecipient);
						
						DeliveryQueue.Append(serverSettings.ConnectionString, serverSettings.ProgramPath, "", "",
							StringUtils.PickDomain(item.FromAddress), bounceRecipients, bounceMessage.ToString(), 
							bounceMessage.Subject, 3, "bounce_ip", "", true,
							GetMailbagDomain(StringUtils.PickDomain(item.FromAddress)), false, boundIpAddress,
							"", "");

						Galranex.MailServer.Data.StatsManager.IncrementTotalBounced(serverSettings.ConnectionString);
					}
					else AddToLog("Cannot retrieve bounce from address");
				}
				else AddToLog("Sender address is not known");
			}
			catch(Exception exc)
			{
				AddToLog("Error generating a bounced message: " + exc.Message);
			}
		}

		/// <summary>
		/// An address counts as local when its domain resolves to a non-empty domain group.
		/// </summary>
		private bool IsLocal(string recipient)
		{
			string domainGroup = DomainsAndGroups.GetDomainGroupByDomainName(serverSettings.ConnectionString, StringUtils.PickDomain(recipient));
			return domainGroup != "";
		}

		/// <summary>
		/// Writes the per-message fields, then one field block per recipient separated by blank
		/// lines. Original-Recipient appears only when an ORCPT was given, and Action is "relayed"
		/// on success and "failed" otherwise.
		/// </summary>
		private string GenerateReportPart(bool isSuccess, object smtpCode, string statusString, DsnRecipientList dsnRecipients, string envId)
		{
			StringBuilder sb = new StringBuilder();
			string localHost = serverOptions.LocalHost;
			sb.AppendLine("Reporting-MTA: dns; " + localHost);

			if(envId != "")
			{
				sb.AppendLine("Original-Envelopt-ID: " + envId);
			}
			sb.AppendLine();

			foreach(DsnRecipient dsnRecipient in dsnRecipients)
			{
				if(dsnRecipient.Orcpt != "") sb.AppendLine("Original-Recipient: rfc822;" + dsnRecipient.Orcpt);
				sb.AppendLine("Final-Recipient: rfc822;" + dsnRecipient.Address);
				if(isSuccess)
				{
					sb.AppendLine("Action: relayed");
				}
				else
				{
					sb.AppendLine("Action: failed");
				}
				sb.AppendLine("Status: " + smtpCode);
				sb.AppendLine("Diagnostic-Code: smtp; " + statusString);
				sb.AppendLine("Last-Attempt-Date: " + MimeUtils.DateTimeToRfc822DateTime(DateTime.Now));
				sb.AppendLine();
			}
			return sb.ToString();

		}

		/// <summary>
		/// When the group has a broadcast account, any address whose principal user equals it is
		/// replaced by every principal user of the group, each given the address's domain. For
		/// example, "all@d" with users a and b becomes "a@d" and "b@d". Other addresses pass
		/// through unchanged.
		/// </summary>
		private string[] SplitAddresses(List<string> toAddresses, string domainGroup)
		{
			string broadcastAccount = DomainsAndGroups.GetBroadcastUserName(serverSettings.ConnectionString, domainGroup);
			if(string.IsNullOrEmpty(broadcastAccount))
			{
				return toAddresses.ToArray();
			}
			else
			{
				List<string> newToAddresses = new List<string>();
				foreach(string toAddress in toAddresses)
				{
					string newToAddress = Users.GetPrincipalUserName(serverSettings.ConnectionString,  StringUtils.PickUserName(toAddress), domainGroup, true);
					if(string.Compare(newToAddress, broadcastAccount, true) == 0)
					{
						AddToLog("Broadcast account");
						List<string> allUsers = Users.GetPrincipalUsers(serverSettings.ConnectionString, domainGroup);
						foreach(string user in allUsers)
						{
							string domain = StringUtils.PickDomain(toAddress);
							string newUser = user;
							if(domain != "") newUser = user + "@" + domain;
							newToAddresses.Add(newUser);
						}
					}
					else
					{
						newToAddresses.Add(toAddress);
					}
				}
				return newToAddresses.ToArray();
			}
		}

		/// <summary>
		/// Expands a distribution list once per chain of handlers. Local members go to a nested
		/// handler that shares visitedLists, and remote members go straight to the queue. The list
		/// recipient is removed only after every member has been handled.
		/// </summary>
		private void DeliverToDistribList(RelayItem item, DsnRecipient dsnRecipient, string domainGroup, bool isSpam, string boundIpAddress, string ret, string envId)
		{
			AddToLog("Delivering to distribution list " + dsnRecipient.Address);

			string memberAccount = StringUtils.PickUserName(dsnRecipient.Address);
			// Add returns false for a key already present, so a list nested inside itself,
			// directly or through other lists, is skipped instead of recursing forever.
			if(!visitedLists.Add(domainGroup + "/" + memberAccount))
			{
				AddToLog("Distribution list already expanded, skipping " + dsnRecipient.Address);
				item.Recipients.Remove(dsnRecipient);
				return;
			}
			DistribListRecord listRec = DistribLists.GetDistribListRecord(serverSettings.ConnectionString, memberAccount, domainGroup);

			DeliveryList dlist = new DeliveryList(listRec.MemberEmails);
			foreach(DomainDeliveryItem dItem in dlist.Items)
			{
				if(DomainsAndGroups.GetDomainGroupByDomainName(serverSettings.ConnectionString, dItem.Domain) != "")
				{
					AddToLog(String.Format("Will deliver to local recipient {0}", dItem.ToString()));
					LocalDeliveryHandler lh = new LocalDeliveryHandler(this.id, serverSettings, serverOptions, imapServer, secureImapServer);
					lh.OnLogCommands += OnLogCommands;
					// Sharing the set, rather than copying it, is what lets lists expanded deeper
					// in the chain be seen by every other level.
					lh.visitedLists = visitedLists;
					lh.DeliverLocally(dItem, item.FromAddress, item.ReturnPath, item.Data, item.Subject, item.IPAddress, item.AuthUser, isSpam, boundIpAddress, ret, envId);
				}
				else
				{
					AddToLog(String.Format("Will deliver to remote recipient {0}", dItem.ToString()));
					int id = DeliveryQueue.Append(serverSettings.ConnectionString, serverSettings.ProgramPath,  item.FromAddress, item.ReturnPath, 
						dItem.Domain, dItem.Recipients, item.Data, item.Subject, item.Priority, item.IPAddress, "", false,
						GetMailbagDomain(dItem.Domain), isSpam, boundIpAddress, ret, envId);
					if(id == -1)
					{
						AddToLog("There appears to be a problem delivering to list");
						// A queue failure aborts the rest of the expansion. The list recipient is
						// then left in item.Recipients and the exception reaches the
						// DeliverLocally caller.
						throw new Exception("Error appending a distribution list item to the list");
					}
					else
					{
						AddToLog(String.Format("Appended to delivery queue with id {0}", id));
					}
				}
			}
			item.Recipients.Remove(dsnRecipient);
		}
	}
}

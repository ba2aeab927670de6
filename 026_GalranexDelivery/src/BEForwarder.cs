using Galranex.MailServer.Data;
using Galranex.MailServer.Utils;
using Galranex.MailServer.Interfaces;
using Galranex.Internet;
using System;
using System.Xml.Serialization;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace Galranex.Delivery
{
	/// <summary>
	/// Forwards messages according to back-end forwarding rules.
	/// </summary>
	public class BEForwarder
	{
		private int id			= 0;	   // delivery agent ID
		private string fileName = "";      // name of the forwaring data file
		private IServerOptions serverOptions = null;		// MailServer options
		private IServerSettings serverSettings = null;
		private BEForwardData forwardData	= null;	// forwarding file contents

		/// <summary>
		/// Default constructor
		/// </summary>
		public BEForwarder()
		{
		}

		#region Methods

		/// <summary>
		/// Creates a backend forwarder object that holds forwarding data.
		/// </summary>
		/// <param name="serverOptions">Reference to MailServer options.</param>
		/// <param name="serverSettings">ServerSettings object</param>
		/// <param name="id">Mailserver ID.</param>
		public BEForwarder(IServerOptions serverOptions, IServerSettings serverSettings, int id)
		{
			this.serverOptions = serverOptions;
			this.serverSettings = serverSettings;
			this.id = id;
			// ProgramPath is joined without a separator, so it must already end with one.
			fileName = serverSettings.ProgramPath + "be_forward.xml";
			LoadBEForwardData();
		}

		/// <summary>
		/// Loads forwarding data.
		/// </summary>
		private void LoadBEForwardData()
		{
			// The file is read only once, at construction. Later edits to it take effect only in a
			// new instance.
			if(File.Exists(fileName))
			{
				forwardData = new BEForwardData();
				forwardData.Load(fileName);
			}
			else
				forwardData = null;
		}

		#region Forwarding
		/// <summary>
		/// Processes forwarding for all recipients in rcptTo.
		/// </summary>
		/// <param name="mailFrom">Message sender</param>
		/// <param name="rcptTo">Message recipients</param>
		/// <param name="msgData">Message text</param>
		/// <param name="subject">Message subject</param>
		public void ProcessForward(string mailFrom, List<string> rcptTo, StringBuilder msgData, 
			string subject)
		{
			// Without the file there are no rules, so nothing is forwarded.
			if(forwardData == null)
			{
				WriteToLog("Forward data file " + fileName + " not found");
				return;
			}
			if(rcptTo.Count == 0)
			{
				WriteToLog("No recipients specified");
				return;
			}
			string rcpt = "";
			// With more than one recipient only the count is logged. The addresses themselves are
			// logged per recipient below.
			if(rcptTo.Count > 1)
				rcpt = string.Format("{0} recipient(s)", rcptTo.Count);
			else
				rcpt = rcptTo[0];
			WriteToLog(string.Format("Original mail was sent from {0} to {1}", mailFrom, rcpt));
			foreach (string str in rcptTo)
			{
				// Each recipient is matched against the rules on its own, and the same message
				// text is sent for all of them.
				DoBEForwarding(mailFrom, str, msgData, subject);			
			}
		}

		#region Logging
		/// <summary>
		/// Forms the name of the log file.
		/// </summary>
		/// <returns></returns>
		private string MakeLogFileName(System.DateTime dateTime)
		{
			// The file name is "bf" plus the date as yyMMdd and ".log".
			return serverSettings.LogPath + "/bf" + dateTime.ToString("yyMMdd") + ".log";
		}

		/// <summary>
		/// Adds a line to log text file.
		/// </summary>
		/// <param name="str">String to add.</param>
		private void WriteToLog(string str)
		{
			// The file is opened in append mode and closed for every line. Its name comes from
			// today's date, so logging moves to a new file each day.
			using (StreamWriter sw = new StreamWriter(MakeLogFileName(System.DateTime.Today), true))
			{
				// d6 pads the agent ID to six digits, e.g. 42 is written as 000042.
				sw.WriteLine(String.Format("[{0:d6} {1}] {2}", id, System.DateTime.Now.ToString(serverOptions.LogDateTimeFormat), str));
			}
		}
		#endregion

		/// <summary>
		/// Returns true if the domain is "local", that is, it 
		/// exists in the domain-to-domain group table.
		/// </summary>
		/// <param name="domainName">Domain to test.</param>
		/// <returns></returns>
		private bool DomainIsLocal(string domainName)
		{
			// An empty group name from the lookup means the domain is not local.
			return DomainsAndGroups.GetDomainGroupByDomainName(serverSettings.ConnectionString, domainName) != "";
		}

		/// <summary>
		/// Processes forwarding for a single e-mail address.
		/// </summary>
		/// <param name="sender">Message sender</param>
		/// <param name="recipient">Message recipient</param>
		/// <param name="msgData">Message text</param>
		/// <param name="subject">Message subject</param>
		private void DoBEForwarding(string sender, string recipient, StringBuilder msgData, string subject)
		{
			string snd = sender;
			string rcpt = recipient;

			WriteToLog(string.Format("Forwarding mail, sent from {0} to {1}", snd, rcpt));

			// A sender outside the local domain groups is replaced by the literal "remote", so
			// rules keyed on "remote" apply to any outside address.
			if(!DomainIsLocal(StringUtils.PickDomain(sender)))
			{
				snd = "remote";
				WriteToLog("Sender is \"remote\"");
			}
			if(!DomainIsLocal(StringUtils.PickDomain(recipient)))
			{
				rcpt = "remote";
				WriteToLog("Recipient is \"remote\"");
			}

			// get forwarding address(es) for the sender/recipient pair
			List<string> addresses = forwardData.GetForwardAddresses(snd, rcpt);
			if(addresses.Count == 0)
			{
				WriteToLog(string.Format("No forward addresses found for the pair {0}/{1}", snd, rcpt));
				return;
			}
			WriteToLog(string.Format("Will forward to {0} address(es)", addresses.Count));

			foreach(string address in addresses)
			{
				// this is the address where the message will be forwarded
				WriteToLog(string.Format("Will deliver to {0}", address));
				// do the forwarding itself
				DoForward(sender, address, msgData, subject);
			}		
		}

		/// <summary>
		/// Does the forwarding
		/// </summary>
		/// <param name="mailFrom">Message sender</param>
		/// <param name="fwd">Forwarding recipient</param>
		/// <param name="msgData">Message text</param>
		/// <param name="subject">Message subject</param>
		private void DoForward(string mailFrom, string fwd, StringBuilder msgData, string subject)
		{
			string recDomain = StringUtils.PickDomain(fwd);
			if(DomainIsLocal(recDomain))
			{
				WriteToLog("Delivering to local recipient " + fwd);
				// local recipient case:
				// get recipient's group
				string domainGroup = DomainsAndGroups.GetDomainGroupByDomainName(serverSettings.ConnectionString, recDomain);
				// The name is resolved to its principal user within the group, so an alias is
				// saved into the principal's Inbox.
				string recipient = Users.GetPrincipalUserName(serverSettings.ConnectionString, StringUtils.PickUserName(fwd), domainGroup, true);
				// compose the system path
				string savingPath = serverSettings.UsersPath + "/" + domainGroup + "/" + recipient + "/Inbox/";
				string fileUid = StringUtils.GenerateUid();
				Mailboxes.PutToMailbox(serverSettings.ConnectionString, savingPath, fileUid, 
					System.DateTime.Now, msgData.ToString(), false);
				WriteToLog(string.Format("Delivered to user {0} at domain group \"{1}\"", recipient, domainGroup));
			}
			else
			{
				WriteToLog("Delivering to remote recipient " + fwd);
				// remote recipient case:
				// append the message to the delivery queue
				DsnRecipientList rcptList = new DsnRecipientList();
				DsnRecipient rcpt = new DsnRecipient(fwd);
				rcptList.Add(rcpt);
				// Each forward address gets its own queue entry with a single recipient, and its
				// domain is passed separately.
				int mailID = DeliveryQueue.Append(serverSettings.ConnectionString, 
					serverSettings.ProgramPath, mailFrom, "", recDomain, rcptList, 
					msgData.ToString(), subject, 3, "", "", false, "", false, "", "", "");
				WriteToLog("Appended to queue with ID " + mailID);
			}
		}
		#endregion

		#endregion
	}
	#region class BEForwardData
	/// <summary>
	/// Class that hold forwarding data for Back-End forwarding 
	/// (this is email forwarding not by user's request).
	/// </summary>
	[Serializable]
	public class BEForwardData 
	{
		/// <summary>
		/// List of forwarding entries.
		/// </summary>
		private BEForwardEntryList fel = new BEForwardEntryList();

		/// <summary>
		/// Default constructor.
		/// </summary>
		public BEForwardData()
		{}

		#region Methods
		/// <summary>
		/// Returns forward addresses corresponding to the sender/recipient pair.
		/// </summary>
		public List<string> GetForwardAddresses(string sender, string recipient)
		{
			// Returns an empty list when no entry matches, never null.
			List<string> list = new List<string>();
			foreach (BEForwardEntry bef in fel)
			{
				// An entry whose Sender starts with "*" is compared against "*@" plus the sender's
				// domain, so an entry like "*@domain" matches every sender in that domain.
				string snd = sender;
				// wildcard entry matches the whole sender domain
				if(bef.Sender.StartsWith("*"))
					snd = "*@" + StringUtils.PickDomain(sender);

				string rcpt = recipient;
				// wildcard entry matches the whole recipient domain
				if(bef.Recipient.StartsWith("*"))
					rcpt  = "*@" + StringUtils.PickDomain(recipient);

				// Both comparisons ignore case. Every entry that matches adds all its addresses,
				// so overlapping rules can put the same address in the list more than once and
				// deliver it more than once.
				if(String.Compare(snd, bef.Sender, true) == 0 && String.Compare(rcpt, bef.Recipient, true) == 0)
					foreach(string str in bef.ForwardAddresses)
						list.Add(str);
			}
			return list;
		}

		/// <summary>
		/// Loads "be_forward.xml" file and deserializes its xml contents.
		/// </summary>
		/// <param name="fileName">Name of the file to load.</param>
		public void Load(string fileName)
		{
			// Clearing first leaves an empty rule list when the file is missing. When it exists,
			// deserialization replaces the list entirely.
			fel.Clear();
			if(File.Exists(fileName))
			{
				XmlSerializer ser = new XmlSerializer(typeof(BEForwardEntryList));
				using(StreamReader sr = new StreamReader(fileName))
				{
					fel = (BEForwardEntryList)ser.Deserialize(sr);
				}
			}
		}
		/// <summary>
		/// Saves the "be_forward.xml" file.
		/// </summary>
		/// <param name="fileName">File name.</param>
		public void Save(string fileName)
		{
			XmlSerializer ser = new XmlSerializer(typeof(BEForwardEntryList));
			using(StreamWriter sw = new StreamWriter(fileName))
			{
				ser.Serialize(sw, fel);
			}
		}
		#endregion
	}
	#endregion
	#region class BEForwardEntryList
	/// <summary>
	/// Strongly-typed BEForwardEntry list.
	/// </summary>
	[Serializable]
	public class BEForwardEntryList : List<BEForwardEntry>
	{}
	#endregion
	#region class BEForwardEntry
	/// <summary>
	/// Forwarding rule for a sender/recipient pair.
	/// </summary>
	[Serializable]
	public class BEForwardEntry
	{
		/// <summary>
		/// Sender of the message
		/// </summary>
		public string Sender { get; set; } = "";
		/// <summary>
		/// Recipient of the message
		/// </summary>
		public string Recipient { get; set; } = "";
		/// <summary>
		/// List of forwarding addresses for the sender/recipient pair above.
		/// </summary>
		public List<string> ForwardAddresses { get; set; } = new List<string>();
	}
	#endregion
}

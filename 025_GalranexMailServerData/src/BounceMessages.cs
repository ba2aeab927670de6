/*
 * Holds the editable bounce and delivery-notice texts, one per BounceMessageTheme, plus the shared
 * subjects, character set and encoding. The constructor fixes the XML path and fills in built-in
 * defaults. Load resets to those defaults and then overlays whatever elements the file has, and
 * Save writes the current values back in the same shape. Readers call FindBodyByTheme, which falls
 * back to the built-in text for blank bodies, and GetThemeNameByTheme for display names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Settings;
using Galranex.MailServer.Utils;

namespace Galranex.MailServer.Data
{
	/// <summary>
	/// The occasions a bounce (or delivery notification) text is written for.
	/// </summary>
	public enum BounceMessageTheme
	{
		/// <summary>
		/// Values run from 0 to 12 without gaps, because BounceMessageRecords is indexed by the
		/// numeric value.
		/// </summary>
		AddressRejected = 0,
		ConnectionFailed,
		DoesNotExist,
		RecipientDoesNotExist,
		MailboxIsFull,
		RelayPortFROM,
		TextFilterMatch,
		AttachmentFilterMatch,
		DnsError,
		DelayedDelivery,
		DeliveryFailed,
		Success,
		SuccessNotification
	}

	/// <summary>
	/// The text of one bounce theme.
	/// </summary>
	[Serializable]
	public class BounceMessageRecord
	{
		public BounceMessageTheme Theme { get; set; }

		public string Body { get; set; } = "";
	}

	/// <summary>
	/// The bounce texts, subjects and encoding; kept in BounceMessages.xml in the program folder.
	/// Macros: ##sender##, ##recipients##, ##host##, ##attempts##, ##rem-attempts##, ##moreinfo##.
	/// </summary>
	public class BounceMessages
	{
		/// <summary>
		/// Must equal the number of BounceMessageTheme members. SetDefaults creates exactly this
		/// many records, and Load ignores themes at or above this value.
		/// </summary>
		private const int ThemeCount = 13;

		private readonly string fileName;

		public string Subject { get; set; } = "Undeliverable mail";

		public string WarningSubject { get; set; } = "Warning: message delivery delayed";

		public string SuccessSubject { get; set; } = "Delivery notification: message delivered";

		public string HistoryFollows { get; set; } = "Delivery history follows:";

		public string CharSet { get; set; } = "us-ascii";

		/// <summary>Content transfer encoding of the text part (MimeEncoding - 1).</summary>
		public int Encoding { get; set; } = 0;

		/// <summary>One record a theme, indexed by (int)theme.</summary>
		public List<BounceMessageRecord> BounceMessageRecords { get; set; } = new List<BounceMessageRecord>();

		public BounceMessages(IServerSettings serverSettings)
		{
			// Nothing is read here; until Load runs, every property holds its built-in default.
			fileName = StringUtils.NormalizePath(serverSettings.ProgramPath + "/BounceMessages.xml", true);
			SetDefaults();
		}

		private void SetDefaults()
		{
			// Builds a fresh list rather than resetting bodies, so any records a caller added or
			// removed are replaced by exactly ThemeCount records in theme order.
			BounceMessageRecords = new List<BounceMessageRecord>();
			for (int i = 0; i < ThemeCount; i++)
				BounceMessageRecords.Add(new BounceMessageRecord { Theme = (BounceMessageTheme)i, Body = GetDefaultText((BounceMessageTheme)i) });
		}

		public void Load()
		{
			// Defaults come first, so any element missing from the file leaves its built-in value,
			// and a missing file leaves everything at the defaults.
			SetDefaults();
			if (!File.Exists(fileName))
				return;
			XmlDocument doc = new XmlDocument();
			doc.Load(fileName);
			XmlNode root = doc.DocumentElement;
			Subject = ReadNode(root, "Subject", Subject);
			WarningSubject = ReadNode(root, "WarningSubject", WarningSubject);
			SuccessSubject = ReadNode(root, "SuccessSubject", SuccessSubject);
			HistoryFollows = ReadNode(root, "HistoryFollows", HistoryFollows);
			CharSet = ReadNode(root, "CharSet", CharSet);
			// The element text has to parse as an integer, or Convert.ToInt32 throws and Load
			// stops with the messages below unread.
			Encoding = Convert.ToInt32(ReadNode(root, "Encoding", Encoding.ToString()));
			foreach (XmlNode node in root.SelectNodes("Messages/Message"))
			{
				BounceMessageTheme theme;
				XmlAttribute attr = node.Attributes["Theme"];
				// Records are matched by their Theme attribute, not by position. Enum.TryParse
				// takes the member name written by Save, and a Message without the attribute or
				// with an unknown name is skipped.
				if (attr != null && Enum.TryParse(attr.Value, out theme) && (int)theme < ThemeCount)
					BounceMessageRecords[(int)theme].Body = node.InnerText;
			}
		}

		public void Save()
		{
			XmlWriterSettings ws = new XmlWriterSettings { Indent = true };
			using (XmlWriter w = XmlWriter.Create(fileName, ws))
			{
				w.WriteStartElement("BounceMessages");
				w.WriteElementString("Subject", Subject);
				w.WriteElementString("WarningSubject", WarningSubject);
				w.WriteElementString("SuccessSubject", SuccessSubject);
				w.WriteElementString("HistoryFollows", HistoryFollows);
				w.WriteElementString("CharSet", CharSet);
				w.WriteElementString("Encoding", Encoding.ToString());
				w.WriteStartElement("Messages");
				foreach (BounceMessageRecord rec in BounceMessageRecords)
				{
					w.WriteStartElement("Message");
					w.WriteAttributeString("Theme", rec.Theme.ToString());
					// Body goes in as element text, so XmlWriter escapes characters such as < and
					// &, and Load's InnerText gives the original back.
					w.WriteString(rec.Body);
					w.WriteEndElement();
				}
				w.WriteEndElement();
				w.WriteEndElement();
			}
		}

		/// <summary>The text for a theme (the default text when it was left blank).</summary>
		public string FindBodyByTheme(BounceMessageTheme theme)
		{
			int i = (int)theme;
			// The bounds check covers a list shorter than ThemeCount after a caller replaced it;
			// an empty body also counts as unset.
			if (i >= 0 && i < BounceMessageRecords.Count && !string.IsNullOrEmpty(BounceMessageRecords[i].Body))
				return BounceMessageRecords[i].Body;
			return GetDefaultText(theme);
		}

		public string GetThemeNameByIndex(int index)
		{
			// No range check: an index outside 0..12 casts to an unnamed enum value and comes back
			// as its number through the default branch, e.g. 20 gives "20".
			return GetThemeNameByTheme((BounceMessageTheme)index);
		}

		public string GetThemeNameByTheme(BounceMessageTheme theme)
		{
			switch (theme)
			{
				case BounceMessageTheme.AddressRejected: return "Address Rejected";
				case BounceMessageTheme.ConnectionFailed: return "Fatal SMTP Error";
				case BounceMessageTheme.DoesNotExist: return "Account Does Not Exist";
				case BounceMessageTheme.RecipientDoesNotExist: return "Remote Recipient Does Not Exist";
				case BounceMessageTheme.MailboxIsFull: return "Mailbox is Full";
				case BounceMessageTheme.RelayPortFROM: return "Relay not Allowed";
				case BounceMessageTheme.TextFilterMatch: return "Rejected by Filter";
				case BounceMessageTheme.AttachmentFilterMatch: return "Rejected by Attachment Filter";
				case BounceMessageTheme.DnsError: return "DNS Error";
				case BounceMessageTheme.DelayedDelivery: return "Warning Message";
				case BounceMessageTheme.DeliveryFailed: return "Too Many Attempts";
				case BounceMessageTheme.Success: return "Local Delivery Notification";
				case BounceMessageTheme.SuccessNotification: return "Remote Delivery Notification";
				default: return theme.ToString();
			}
		}

		public static string GetDefaultText(BounceMessageTheme theme)
		{
			// Every text starts with head. All but the two success texts end with tail, so only
			// failure and warning notices carry the ##moreinfo## macro.
			const string head = "This is the mail server at this site.\r\n\r\n";
			const string tail = "\r\n\r\nAdditional information: ##moreinfo##\r\n";
			switch (theme)
			{
				case BounceMessageTheme.AddressRejected:
					return head + "Your message could not be delivered: the address of ##recipients## was rejected." + tail;
				case BounceMessageTheme.ConnectionFailed:
					return head + "Your message to ##recipients## could not be delivered, because a fatal error occurred while talking to the mail server ##host##." + tail;
				case BounceMessageTheme.DoesNotExist:
					return head + "Your message could not be delivered: the account ##recipients## does not exist here." + tail;
				case BounceMessageTheme.RecipientDoesNotExist:
					return head + "Your message was delivered, but the receiving server rejected the following recipients as unknown:\r\n##recipients##" + tail;
				case BounceMessageTheme.MailboxIsFull:
					return head + "Your message to ##recipients## could not be delivered, because the mailbox is full." + tail;
				case BounceMessageTheme.RelayPortFROM:
					return head + "Your message to ##recipients## could not be delivered, because relaying is not allowed." + tail;
				case BounceMessageTheme.TextFilterMatch:
					return head + "Your message to ##recipients## was rejected by a content filter." + tail;
				case BounceMessageTheme.AttachmentFilterMatch:
					return head + "Your message to ##recipients## was rejected, because it carries a forbidden attachment." + tail;
				case BounceMessageTheme.DnsError:
					return head + "Your message to ##recipients## could not be delivered, because of a permanent DNS error." + tail;
				case BounceMessageTheme.DelayedDelivery:
					// The two attempt-count texts are the only ones using ##attempts##; this one
					// also uses ##rem-attempts##.
					return head + "Your message to ##recipients## has not been delivered yet after ##attempts## attempts.\r\n" +
						"The server will keep trying ##rem-attempts## more times. You do not need to send it again." + tail;
				case BounceMessageTheme.DeliveryFailed:
					return head + "Your message to ##recipients## could not be delivered after ##attempts## attempts. The server has given up." + tail;
				case BounceMessageTheme.Success:
					return head + "Your message has been delivered to the mailbox of ##recipients##.\r\n";
				case BounceMessageTheme.SuccessNotification:
					return head + "Your message has been delivered to the mail server ##host## for:\r\n##recipients##\r\n";
				default:
					return head + "Your message to ##recipients## could not be delivered." + tail;
			}
		}

		private static string ReadNode(XmlNode root, string name, string defaultValue)
		{
			XmlNode node = root.SelectSingleNode(name);
			// A missing element yields the caller's default, while a present but empty element
			// yields an empty string, which replaces the default.
			return node == null ? defaultValue : node.InnerText;
		}
	}
}

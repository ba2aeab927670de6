/*
 * Appends a summary of each bounced relay item to a daily XML file in a _Bounces folder under a
 * given path. Under one static lock, AddToXml loads the day's list, appends an entry holding the
 * recipient addresses, and rewrites the whole file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Galranex.Delivery
{
	public class RejectedRelayItem
	{
		public DateTime Created { get; set; }
		public DateTime Bounced { get; set; }
		public string Subject { get; set; }
		public int Priority { get; set; }
		public int Attempts { get; set; }
		public string DeliveryDomain { get; set; }
		public string AuthUser { get; set; }
		public string FromAddress { get; set; }
		public List<string> RejectedRecipients { get; set; }

		/// <summary>
		/// Created and Bounced both take the time of construction, and RejectedRecipients starts as
		/// null rather than an empty list.
		/// </summary>
		public RejectedRelayItem()
		{
			Created = DateTime.Now;
			Bounced = DateTime.Now;
			Subject = "";
			Priority = 3;
			Attempts = 0;
			DeliveryDomain = "";
			AuthUser = "";
			FromAddress = "";
			RejectedRecipients = null;
		}
	}

	public class RejectedRelayItems : List<RejectedRelayItem>
	{
		/// <summary>
		/// Bounced is stamped with the current time rather than passed in, and the recipient list
		/// is stored as given, not copied.
		/// </summary>
		public void Add(DateTime created, string subject,
			 int priority, int attempts, string deliveryDomain, string authUser,
			 string fromAddress, List<string> rejectedRecipients)
		{
			RejectedRelayItem item = new RejectedRelayItem();
			item.Created = created;
			item.Bounced = DateTime.Now;
			item.Subject = subject;
			item.Priority = priority;
			item.Attempts = attempts;
			item.DeliveryDomain = deliveryDomain;
			item.AuthUser = authUser;
			item.FromAddress = fromAddress;
			item.RejectedRecipients = rejectedRecipients;
			Add(item);
		}

	}

	public static class ThinkPuddleXml
	{
		/// <summary>
		/// Guards the read-modify-write in AddToXml so that only one caller in this process touches
		/// the file at a time.
		/// </summary>
		static object obj = new object();
		public static void AddToXml(RelayItem item, string pgmPath)
		{
			lock (obj)
			{
				string fileName = MakeXmlFileName(pgmPath);
				RejectedRelayItems rejectedRelayItems = GetRejectedRelayItems(fileName);
				if (rejectedRelayItems == null) rejectedRelayItems = new RejectedRelayItems();

				List<string> rejectedRecipients = new List<string>();
				foreach (Internet.DsnRecipient recipient in item.Recipients) rejectedRecipients.Add(recipient.Address);

				rejectedRelayItems.Add(item.Created, item.Subject,
					 item.Priority, item.Attempts, item.DeliveryDomain,
					 item.AuthUser, item.FromAddress, rejectedRecipients);

				DumpRejectedRelayItems(fileName, rejectedRelayItems);
			}
		}

		private static RejectedRelayItems GetRejectedRelayItems(string fileName)
		{
			// Returns null when the file does not exist, and the caller then starts an empty list.
			RejectedRelayItems res = null;
			if (File.Exists(fileName))
			{
				XmlSerializer serializer = new XmlSerializer(typeof(RejectedRelayItems));

				using (StreamReader sr = new StreamReader(fileName))
				{
					res = (RejectedRelayItems)serializer.Deserialize(sr);
				}
			}
			return res;
		}

		private static void DumpRejectedRelayItems(string fileName, RejectedRelayItems rejectedRelayItems)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(RejectedRelayItems));

			// Passing false overwrites the file, so the full list must already have been loaded.
			using (StreamWriter sw = new StreamWriter(fileName, false))
			{
				serializer.Serialize(sw, rejectedRelayItems);
			}
		}

		private static string MakeXmlFileName(string pgmPath)
		{
			string myPath = Path.Combine(pgmPath, "_Bounces") + "/";
			if (!Directory.Exists(myPath)) Directory.CreateDirectory(myPath);
			// The name is built from a two-digit year, month and day read at call time, so each
			// calendar day gets its own file.
			return myPath + DateTime.Now.ToString("yyMMdd") + ".xml";
		}
	}
}

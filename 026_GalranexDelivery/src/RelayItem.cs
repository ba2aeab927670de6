/*
 * Holds one outgoing message together with its envelope and delivery state: sender, return path,
 * target domain, recipients, attempt count and the bounce and spam flags. Recipients are kept in a
 * single list that the item owns. The constructor fills that list from a comma-separated string,
 * and the property setter refills it entry by entry.
 */
using System;
using System.Xml.Serialization;
using Galranex.Internet;

namespace Galranex.Delivery
{
	public class RelayItem
	{
		public DsnRecipientList Recipients
		{
			get { return recipients; }
			// Clears and refills the existing list instead of replacing it, so a list taken
			// earlier from the getter stays valid and the argument passed in is not kept.
			set
			{
				recipients.Clear();
				foreach (DsnRecipient recipient in value) recipients.Add(recipient);
			}
		}

		private DsnRecipientList recipients = new DsnRecipientList();

		public string Data { get; set; } = "";

		public bool IsBounce { get; set; } = false;

		public string FromAddress { get; set; } = "";

		public string ReturnPath { get; set; } = "";

		public string Subject { get; set; } = "";

		public int Priority { get; set; } = 3;

		public int Attempts { get; set; } = 0;

		public string DeliveryDomain { get; set; } = "";

		public string IPAddress { get; set; } = "";

		public DateTime Created { get; set; } = DateTime.Now;

		public string AuthUser { get; set; } = "";

		/// <summary>
		/// These three have no initializer, so they stay null, false and null unless the
		/// constructor or a caller sets them.
		/// </summary>
		public string MailbagDomain { get; set; }

		public bool IsSpam { get; set; }

		public string BoundIpAddress { get; set; }

		public string Ret { get; set; } = "FULL";

		public string EnvId { get; set; } = "";

		public RelayItem(DateTime created, string fromAddress, string returnPath,
			 string deliveryDomain, string recipients, string data, string subject,
			 int priority, int attempts, bool isBounce, string ipAddress, string authUser,
			 string mailbagDomain, bool isSpam, string boundIpAddress, string ret, string envId)
		{
			Created = created;
			FromAddress = fromAddress;
			ReturnPath = returnPath;
			DeliveryDomain = deliveryDomain;
			Recipients.FromCommaString(recipients);
			Data = data;
			Subject = subject;
			Priority = priority;
			Attempts = attempts;
			IsBounce = isBounce;
			IPAddress = ipAddress;
			AuthUser = authUser;
			MailbagDomain = mailbagDomain;
			IsSpam = isSpam;
			BoundIpAddress = boundIpAddress;
			Ret = ret;
			EnvId = envId;
		}
	}
}

/*
 * Holds one Mailbags row as settable properties. Text columns start as "", and the delivery
 * settings start at port 25, 50 attempts and interval 60.
 */
using Galranex.MailServer.Interfaces;

namespace Galranex.MailServer.Data.Records
{
	// One row of the Mailbags table (read and written by Mailbags)
	public class MailbagRecord : IMailbagRecord
	{
		/// <summary>
		/// Stays -1 until InsertMailbag reads the table's value back; UpdateMailbag selects the row
		/// by it.
		/// </summary>
		public int RecNo { get; set; } = -1;
		public string DomainName { get; set; } = "";
		public string Aliases { get; set; } = "";
		public string ValidRecipients { get; set; } = "";
		public string RelayServer { get; set; } = "";
		public int RelayPort { get; set; } = 25;
		public bool Suspended { get; set; }
		public int NumberOfAttempts { get; set; } = 50;
		public int IntervalBetweenAttempts { get; set; } = 60;
		public int DeliveryIntervalIncrement { get; set; }
		public string MainServer { get; set; } = "";
		public bool CheckMainExchanger { get; set; }
		public int GlobalTextFilters { get; set; }
		public int GlobalAttachmentFilters { get; set; }
		public int ClamAntivirus { get; set; }
		public int Spf { get; set; }
		public int Greylisting { get; set; }
		public int ReversePtr { get; set; }
		public int Dnsbl { get; set; }
		public int AddressVerification { get; set; }
		public int GeoIp { get; set; }

		/// <summary>
		/// Copies only the five delivery settings kept in DefaultMailbag and overwrites whatever
		/// the record held, so call it before setting any record-specific values.
		/// </summary>
		public void AssignDefaults(DefaultMailbagRecord defaults)
		{
			RelayPort = defaults.RelayPort;
			Suspended = defaults.Suspended;
			NumberOfAttempts = defaults.NumberOfAttempts;
			IntervalBetweenAttempts = defaults.IntervalBetweenAttempts;
			DeliveryIntervalIncrement = defaults.DeliveryIntervalIncrement;
		}
	}
}

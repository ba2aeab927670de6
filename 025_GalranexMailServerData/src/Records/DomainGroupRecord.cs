/*
 * Holds one DomainGroups row as settable properties: text columns start as "" instead of null,
 * numbers as 0 and RecNo as -1.
 */
namespace Galranex.MailServer.Data.Records
{
	// One row of the DomainGroups table (read and written by DomainsAndGroups)
	public class DomainGroupRecord
	{
		public int RecNo { get; set; } = -1;
		public string Name { get; set; } = "";
		public string CatchAllAccount { get; set; } = "";
		public string BroadcastAccount { get; set; } = "";
		public int Quota { get; set; }
		public int MaxUsers { get; set; }
		public int MaxDistribLists { get; set; }
		public string LocalHost { get; set; } = "";
		public string BindIp { get; set; } = "";
		public string BouncesFrom { get; set; } = "";
		public string SmtpGreeting { get; set; } = "";
		/// <summary>
		/// The filter and check settings are ints, as in MailbagRecord and the Users columns of the
		/// same names.
		/// </summary>
		public int GlobalTextFilters { get; set; }
		public int GlobalAttachmentFilters { get; set; }
		public int ClamAntivirus { get; set; }
		public int Spf { get; set; }
		public int Greylisting { get; set; }
		public int ReversePtr { get; set; }
		public int Dnsbl { get; set; }
		public int AddressVerification { get; set; }
		public int GeoIp { get; set; }
		public string CertSerialNumber { get; set; } = "";
		public string CertData { get; set; } = "";
	}
}

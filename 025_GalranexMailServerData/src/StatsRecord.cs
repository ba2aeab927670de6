/*
 * A plain holder for mail-server statistics: one start timestamp plus a set of int counters, each
 * starting at zero. The class neither increments nor resets anything, so callers read and write
 * the properties directly.
 */
namespace Galranex.MailServer.Data
{
	public class StatsRecord
	{
		/// <summary>
		/// DateTime.Now is evaluated for each new instance, so every record carries the local time
		/// at which it was constructed, not a UTC time.
		/// </summary>
		public System.DateTime StartDateTime { get; set; } =
			System.DateTime.Now;

		/// <summary>
		/// The explicit zero initialisers match the int default, so removing them would not change
		/// behaviour.
		/// </summary>
		public int TotalSmtp { get; set; } = 0;
		
		public int TotalSecSmtp { get; set; } = 0;

		public int TotalPop3 { get; set; } = 0;

		public int TotalImap { get; set; } = 0;

		public int TotalIn { get; set; } = 0;

		public int TotalOut { get; set; } = 0;

		public int TotalLocalDelivery { get; set; } = 0;

		public int TotalBounced { get; set; } = 0;

		public int ConnectionErrors { get; set; } = 0;

		public int SyntaxErrors { get; set; } = 0;

		public int InvalidRecipients { get; set; } = 0;

		public int AuthErrors { get; set; } = 0;

		public int PopBeforeSmtp { get; set; } = 0;

		public int TrustedHosts { get; set; } = 0;

		public int TextFilters { get; set; } = 0;

		public int AttFilters { get; set; } = 0;

		public int Spf { get; set; } = 0;

		public int Greylisted { get; set; } = 0;

		public int GreylistedAndReturned { get; set; } = 0;

		public int ReversePtr { get; set; } = 0;

		public int Dnsbl { get; set; } = 0;

		public int AddressVerification { get; set; } = 0;

		public int AutoLockout { get; set; } = 0;

		public int GeoIp { get; set; } = 0;

		public int AntiVirus { get; set; } = 0;

		public int BannedHosts { get; set; } = 0;

		public int OtherErrors { get; set; } = 0;

		public int SpamAssassin { get; set; } = 0;

		public int WebSessions { get; set; } = 0;

		public int AbuseIPDB { get; set; } = 0;

		public int AbuseSubmissions { get; set; } = 0;
	}

}

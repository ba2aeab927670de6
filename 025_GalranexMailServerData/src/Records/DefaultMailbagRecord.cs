using Galranex.MailServer.Interfaces;

namespace Galranex.MailServer.Data.Records
{
	// The DefaultMailbag row (ProfileName='Default'): values a new mailbag starts with
	public class DefaultMailbagRecord : IDefaultMailbagRecord
	{
		public int RecNo { get; set; } = -1;
		public int RelayPort { get; set; } = 25;
		public bool Suspended { get; set; }
		public int NumberOfAttempts { get; set; } = 50;
		public int IntervalBetweenAttempts { get; set; } = 60;
		public int DeliveryIntervalIncrement { get; set; }
	}
}

/*
 * Holds one message entry's record number, UID, UIDL, size and deletion mark.
 */
namespace Galranex.MailServer.Data
{
	public class PopItem
	{
		public PopItem()
		{
		}

		public int RecNo { get; set; }

		public int Uid { get; set; }

		public string UIDL { get; set; }

		public int Size { get; set; }

		public bool Deleted { get; set; } = false;

	}
}

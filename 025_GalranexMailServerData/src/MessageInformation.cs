/*
 * Carries a message's record number, UID, UIDL, receive time, size, flags and header text. Unset
 * values stay at -1, empty text or DateTime.MinValue.
 */
using System;

namespace Galranex.MailServer.Data
{
	public class MessageInformation
	{
		public MessageInformation()
		{
		}

		public int RecNo { get; set; } = -1;
		public int Uid { get; set; } = -1;
		public string Uidl { get; set; } = "";
		public DateTime Received { get; set; } = DateTime.MinValue;
		/// <summary>
		/// Size is a long here, unlike the int used in the stored message record.
		/// </summary>
		public long Size { get; set; } = 0;
		public bool Seen { get; set; } = false;
		public bool Answered { get; set; } = false;
		public bool Flagged { get; set; } = false;
		public bool Deleted { get; set; } = false;
		public bool Draft { get; set; } = false;
		public bool Recent { get; set; } = false;
		public string Headers { get; set; } = "";
	}
}

/*
 * Holds one stored message: its record number, UIDL, receive time, size, status flags and raw
 * text. It is built either in one step through the full constructor, or empty with defaults and
 * then filled through its properties.
 */
using System;

namespace Galranex.MailServer.Data
{
	public class MailDataRec
	{
		public MailDataRec(int recNo, string uidl, DateTime received, int size, bool seen, bool answered, bool flagged, bool deleted, bool draft, bool recent, string data)
		{
			RecNo = recNo;
			Uidl = uidl;
			Received = received;
			Size = size;
			Seen = seen;
			Answered = answered;
			Flagged = flagged;
			Deleted = deleted;
			Draft = draft;
			Recent = recent;
			// The constructor writes the field directly, so Size keeps the passed value and is not
			// recomputed from the text.
			this.data = data;
		}

		public MailDataRec()
		{
		}

		private string data = "";
		/// <summary>
		/// Setting Data also recomputes Size as the character count. For example, a 1200-character
		/// string sets Size to 1200.
		/// </summary>
		public string Data
		{
			set
			{
				data = value;
				Size = data.Length;
			}
			get
			{
				return data;
			}
		}
		public int RecNo { get; set; } = -1;
		public string Uidl { get; set; } = "";
		public DateTime Received { get; set; } = DateTime.Now;
		public int Size { get; set; } = -1;
		public bool Seen { get; set; } = false;
		public bool Answered { get; set; } = false;
		public bool Flagged { get; set; } = false;
		public bool Deleted { get; set; } = false;
		public bool Draft { get; set; } = false;
		public bool Recent { get; set; } = false;
	}
}

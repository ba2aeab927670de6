using System;

namespace Galranex.MailServer.Data
{
	/// <summary>
	/// An address book entry of a user (the Contacts table; UserRecNo is its UserNo column).
	/// </summary>
	[Serializable]
	public class ContactRecord
	{
		public int RecNo { get; set; } = -1;

		public int UserRecNo { get; set; } = -1;

		public string Name { get; set; } = "";

		public string Shortcut { get; set; } = "";

		public string Email { get; set; } = "";
	}
}

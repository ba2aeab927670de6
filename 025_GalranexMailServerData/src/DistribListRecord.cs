/*
 * Holds one distribution list row and derives member addresses from its line-based Members text;
 * HasMember compares an address with those derived addresses, ignoring case.
 */
using System;
using System.Collections.Generic;
using Galranex.MailServer.Interfaces;

namespace Galranex.MailServer.Data
{
	/// <summary>
	/// A distribution list (the DistribLists table). Members holds one address a line ("Name &lt;email&gt;" or "email").
	/// </summary>
	[Serializable]
	public class DistribListRecord : IDistribListRecord
	{
		public int RecNo { get; set; } = -1;

		public string ListName { get; set; } = "";

		public string DomainGroup { get; set; } = "_Default";

		public bool TrustedOnly { get; set; } = false;

		public bool MembersOnly { get; set; } = false;

		public string Members { get; set; } = "";

		/// <summary>The e-mail addresses of the members.</summary>
		public string[] MemberEmails
		{
			get
			{
				List<string> emails = new List<string>();
				// Splitting on both CR and LF with empty entries removed accepts any line ending
				// and skips blank lines.
				foreach (string line in (Members ?? "").Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
				{
					string entry = line.Trim();
					int lt = entry.LastIndexOf('<');
					int gt = entry.LastIndexOf('>');
					if (lt >= 0 && gt > lt)
						entry = entry.Substring(lt + 1, gt - lt - 1).Trim();
					if (entry != "")
						emails.Add(entry);
				}
				return emails.ToArray();
			}
		}

		public bool HasMember(string address)
		{
			string email = (address ?? "").Trim().Trim('<', '>');
			foreach (string member in MemberEmails)
				if (string.Compare(member, email, true) == 0)
					return true;
			return false;
		}

		public override string ToString()
		{
			return String.Format("{0} at {1}", ListName, DomainGroup);
		}
	}
}

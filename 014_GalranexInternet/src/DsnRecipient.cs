/*
 * Holds one delivery-status recipient (address, original recipient, notify value) and converts it
 * to and from a pipe-separated string, where commas in the notify value travel as carets.
 */
using System;

namespace Galranex.Internet
{
	public class DsnRecipient
	{
		public string Address{ get; set; } = "";
		public string Orcpt{ get; set; } = "";
		private string notify = "";

		public string Notify
		{
			get
			{
				// Carets turn back into commas and the text is upper-cased, so "success^delay"
				// reads as "SUCCESS,DELAY".
				return notify.ToUpper().Replace('^', ',');
			}

			set
			{
				notify = value;
			}
		}

		public DsnRecipient(string address)
		{
			Address = address;
		}

		public DsnRecipient()
		{}

		public static DsnRecipient Parse(string str)
		{
			DsnRecipient res = new DsnRecipient();
			string[] parts = str.Split('|');
			// More than three parts match no case and leave every field empty.
			switch(parts.Length)
			{
				case 3:
					res.Address = parts[0].Trim();
					res.Orcpt = parts[1].Trim();
					res.Notify = parts[2].Trim();
					break;
				case 2:
					res.Address = parts[0].Trim();
					res.Orcpt = parts[1].Trim();
					break;
				case 1:
					res.Address = parts[0].Trim();
					break;
			}
			return res;
		}

		public override string ToString()
		{
			return String.Format("{0}|{1}|{2}", Address, Orcpt, notify.Replace(',', '^'));
		}
	}

}

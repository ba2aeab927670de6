/*
 * Orders email addresses by their Email text, ignoring case.
 */
using System;
using System.Collections;

namespace Galranex.Internet
{
	internal class EmailAddressComparer : System.Collections.Generic.IComparer<EmailAddress> 
	{
		public int Compare(EmailAddress addr1, EmailAddress addr2)
		{
			return String.Compare(addr1.Email, addr2.Email, true);
		}
	}
}

/*
 * Holds one user's access to a shared folder as list, read, write and delete flags plus a
 * subscription flag. It converts the four rights to and from a letter string; Subscribed is not
 * part of that string.
 */
using System;
using System.Text;
using Galranex.MailServer.Settings;

namespace Galranex.MailServer.Data
{
	public class RightsRecord
	{
		private int userRecNo = -1;
		private bool listRight = false;
		private bool readRight = false;
		private bool writeRight = false;
		private bool deleteRight = false;
		private bool subscribed = false;

		public RightsRecord(int userRecNo)
		{
			this.userRecNo = userRecNo;
		}

		public int UserRecNo
		{
			get
			{ return userRecNo; }
			set
			{ userRecNo = value; }
		}

		public bool ListRight
		{
			set
			{ listRight = value; }
			get
			{ return listRight; }
		}

		public bool ReadRight
		{
			set
			{ readRight = value; }
			get
			{ return readRight; }
		}

		public bool WriteRight
		{
			set
			{ writeRight = value; }
			get
			{ return writeRight; }
		}

		public bool DeleteRight
		{
			set
			{ deleteRight = value; }
			get
			{ return deleteRight; }
		}

		public bool Subscribed
		{
			set
			{ subscribed = value;}
			get
			{  return subscribed; }
		}

		/// <summary>
		/// Letters come out in the fixed order l, r, w, d. For example, read plus delete gives
		/// "rd", and no rights give an empty string.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			if (listRight)
			{
				sb.Append('l');
			}
			if (readRight)
			{
				sb.Append('r');
			}
			if (writeRight)
			{
				sb.Append('w');
			}
			if( deleteRight)
			{
				sb.Append( 'd');
			}

			return sb.ToString();
		}

		/// <summary>
		/// Letters may appear in any order or case, and other characters are ignored. For example,
		/// "DRx" sets read and delete.
		/// </summary>
		public static RightsRecord Parse(int userRecNo, string str)
		{
			RightsRecord rr = new RightsRecord(userRecNo);
			string temp = str.ToLower();
			if (temp.Contains("l"))
			{
				rr.ListRight = true;
			}
			if (temp.Contains("r"))
			{
				rr.ReadRight = true;
			}
			if (temp.Contains("w"))
			{
				rr.WriteRight = true;
			}
			if (temp.Contains("d"))
			{
				rr.DeleteRight = true;
			}

			return rr;
		}
	}
}

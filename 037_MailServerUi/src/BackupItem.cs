/*
 * Represents one backup as a date plus an optional version number, and converts between that pair
 * and a label of the form "dd MMM yyyy" or "dd MMM yyyy (n)". The string constructor parses the
 * label that ToString produces, so the two formats must stay in step. The label also names the
 * backup's folder under the root path.
 */
using System;
using Galranex.MailServer.Utils;

namespace MailServerUi
{
	public class BackupItem
	{
		private int	version = 0;
		private DateTime date = DateTime.Today;
		private string rootPath;

		public string RootPath
		{
			get 
			{
				return rootPath;
			}
			set 
			{
				rootPath = value;
			}
		}

		public int Version 
		{
			get
			{
				return version;
			}
			set
			{
				version = value;
			}
		}

		public DateTime Date 
		{
			get 
			{
				return date;
			}
			set 
			{
				date = value;
			}
		}

		public BackupItem(DateTime date, int version, string rootPath)
		{
			this.date = date;
			this.version = version;
			this.rootPath = rootPath;
		}

		public BackupItem(string str, string rootPath)
		{
			this.rootPath = rootPath;
			Parse(str);
		}

		public override string ToString()
		{
			// Version 0 means no suffix. Any other version is appended in brackets, so version 2
			// adds " (2)", which Parse strips off again.
			if (version == 0)
				return date.ToString("dd MMM yyyy");
			else
				return date.ToString("dd MMM yyyy") + " (" + version.ToString() + ")";
		}

		private void Parse(string str)
		{
			// An opening parenthesis marks a versioned label: the text before it is the date and
			// the bracketed rest is the version. ParseExact throws when the text does not match
			// the pattern.
			int pos = str.IndexOf('(');
			if (pos == -1)
			{
				version = 0;
				date = DateTime.ParseExact(str, "dd MMM yyyy", null); 
			}
			else
			{
				String strDate = str.Substring(0, pos).Trim();
				date = DateTime.ParseExact(strDate, "dd MMM yyyy", null); 
				String strVersion = str.Substring(pos).Trim();
				version = Convert.ToInt32(StringUtils.Unbracket(strVersion, "(", ")"));
			}
		}

		public string GetFullPath()
		{			
			// The folder is named by the label, so two backups on the same day are told apart only
			// by their version.
			return rootPath + @"\" + ToString() + @"\";
		}


		public static string GetFullPath(DateTime date, int version, string rootPath)
		{
			BackupItem item = new BackupItem(date, version, rootPath);
			return item.GetFullPath();
		}
	}
}

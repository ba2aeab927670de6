/*
 * Keeps the mail server's configuration as named values under one registry key in
 * HKEY_LOCAL_MACHINE, reading and writing them through two helpers that open the key for each call
 * and close it again. Most properties map one value name to a string, bool, int or date, and fall
 * back to a default when the value is absent. Several path and connection getters build a default
 * from other settings when the stored value is empty and write it back, so the first read makes it
 * permanent. ArchivePath, WebPath and DMARCPath build on UsersPath, which builds on ProgramPath,
 * and ConnectionString depends on DbType, SqlInstance and ProgramPath.
 */
using System;
using Microsoft.Win32;
using Galranex.MailServer.SettingsInterfaces;
using System.Globalization;
using Galranex.MailServer.Utils;
using System.Data.SqlClient;

namespace Galranex.MailServer.Settings
{	
	internal class RegistryServerSettings : IServerSettings
	{
		/// <summary>
		/// Path relative to HKEY_LOCAL_MACHINE under which every setting of this class is stored.
		/// </summary>
		private string root = @"Software\GalraNex\GalraNexMailServer.NET\Settings\";
		/// <summary>
		/// Used only by Started, always with en-US culture, so the stored text does not depend on
		/// the machine's regional settings.
		/// </summary>
		private const string dtMask = "dd-MM-yyyy HH:mm:ss";

		/// <summary>
		/// Opens the key read-only and returns the default when the key is missing; GetValue also
		/// returns the default when only the value name is missing, and ToString turns non-string
		/// registry values into text.
		/// </summary>
		private string GetRegistryValue(string key, string defaultValue)
		{
			RegistryKey rk = Registry.LocalMachine.OpenSubKey(root, false);
			
			if(rk == null)
				return defaultValue;

			try
			{
				return rk.GetValue(key, defaultValue).ToString();
			}
			finally
			{
				rk.Close();
			}
		}

		/// <summary>
		/// CreateSubKey opens the key for writing or creates the whole path first, so the first
		/// write of any setting creates the key.
		/// </summary>
		private void SetRegistryValue(string key, string value)
		{
			RegistryKey rk = Registry.LocalMachine.CreateSubKey(root);
			
			try
			{			
				rk.SetValue(key, value);
			}
			finally
			{
				rk.Close();
			}
		}
	
		public string ConnectionString
		{
			get
			{
				// The getter may write to the registry: a missing or incomplete stored string is
				// completed and persisted before it is returned.
				string connStr = GetRegistryValue("Connection String", "");

                // DbType is lower-cased, so "SQL" and "sql" both select SQL Server; any other
                // value takes the file-database branch below.
                if (DbType.ToLower().Equals("sql"))
                {
                    // Without an instance name nothing is returned, even when a connection string
                    // is already stored.
                    if (SqlInstance == "")
                        return "";

                    if (connStr == "")
                    {
                        string instanceName = SqlInstance;
                        const string mask = @"Data Source={0};Initial Catalog=MailServerData;Integrated Security=True;User Instance=False";

                        if (instanceName == "")
                            return "";

                        string srvName = "";

                        // The default instance name, in any letter case, maps to localhost.
                        if (string.Compare(instanceName, "MSSQLSERVER", true) == 0)
                            srvName = ("localhost");
                        else
                        {
                            // A named instance such as "MSSQL$SQLEXPRESS" has '$' at index 5 and
                            // becomes ".\SQLEXPRESS"; with no '$', or '$' first, srvName stays
                            // empty and Data Source is left blank.
                            int idx = instanceName.IndexOf('$');
                            if (idx > 0)
                                srvName = (@".\" + instanceName.Substring(idx + 1));
                        }

                        connStr = string.Format(mask, srvName);
                        // Persisted so later reads take the else branch and keep any edits made to
                        // the stored string.
                        SetRegistryValue("Connection String", connStr);
                    }
                    else
                    {
                        // The builder throws ArgumentException on a malformed stored string; when
                        // it parses and has no catalog, MailServerData is added and the rebuilt
                        // text is saved.
                        SqlConnectionStringBuilder scsb = new SqlConnectionStringBuilder(connStr);
                        if (string.IsNullOrEmpty(scsb.InitialCatalog))
                        {
                            scsb.InitialCatalog = "MailServerData";
                            connStr = scsb.ToString();

                            SetRegistryValue("Connection String", connStr);
                        }
                    }
                }
                else
                {
                    if (connStr == "")
                    {
                        // ProgramPath is joined without a separator, so "C:\Mail\" gives "Data
                        // Source=C:\Mail\MailServerData.s3db"; an empty ProgramPath stores the
                        // bare file name.
                        connStr = "Data Source=" + ProgramPath + @"MailServerData.s3db";
                        SetRegistryValue("Connection String", connStr);
                    }
                }

                return connStr;
            }
			set
			{
				// Stores the value as given; storing an empty string makes the next read rebuild
				// the default.
				SetRegistryValue("Connection String", value);
			}
		}

        public string SqlConnString
        {
            get
            {
                return GetRegistryValue("SqlConnString", "");
            }
            set
            {
                SetRegistryValue("SqlConnString", value);
            }
        }

        public string SQLiteConnString
        {
            get
            {
                return GetRegistryValue("SQLiteConnString", "");
            }
            set
            {
                SetRegistryValue("SQLiteConnString", value);
            }
        }

        public string ProgramPath
		{
			get
			{
				return GetRegistryValue("Program Path", "");
			}
			set
			{
				SetRegistryValue("Program Path", value);
			}
		}

		public string ParanoidConnectionString
		{
			get 
			{
				return GetRegistryValue("ParanoidConnectionString", "");
			}
			set
			{
				SetRegistryValue("ParanoidConnectionString", value);
			}
		}
		
		public string UsersPath
		{
			get
			{
				string str = GetRegistryValue("Users Path", "");
				
				// With no ProgramPath the empty result is returned and nothing is persisted, so a
				// later read can still derive the path once ProgramPath is set.
				if(str == "" && ProgramPath != "")
				{
					str = ProgramPath + @"_users\";
					SetRegistryValue("Users Path", str);
				}

				return str;
			}
			set
			{
				SetRegistryValue("Users Path", value);
			}
		}

		public string OutboxPath
		{
			get
			{
				string str = GetRegistryValue("Outbox Path", "");
				
				if(str == "" && ProgramPath != "")
				{
					str = ProgramPath + @"_outbox\";
					SetRegistryValue("Outbox Path", str);
				}

				return str;
			}
			set
			{
				SetRegistryValue("Outbox Path", value);
			}
		}

		public string LogPath
		{
			get
			{
				string str = GetRegistryValue("Log Path", "");
				
				if(str == "" && ProgramPath != "")
				{
					str = ProgramPath + @"_logs\";
					SetRegistryValue("Log Path", str);
				}

				return str;
			}
			set
			{
				SetRegistryValue("Log Path", value);
			}
		}

		public string SharedPath
		{
			get
			{
				string str = GetRegistryValue("Shared Path", "");
				if(str == "" && ProgramPath != "")
				{
					str = ProgramPath + @"_shared\";
					SetRegistryValue("Shared Path", str);
				}

				return str;
			}
			set
			{
				SetRegistryValue("Shared Path", value);
			}
		}

		public string ArchivePath
		{
			get
			{
				string str = GetRegistryValue("Archive Path", "");
				// Unlike the ProgramPath-based paths there is no guard here: an empty UsersPath
				// stores the relative "_archives\".
				if(str == "")
				{
					str = UsersPath + @"_archives\";
					SetRegistryValue("Archive Path", str);
				}

				return str;
			}
			set
			{
				SetRegistryValue("Archive Path", value);
			}
		}

		public string WebPath
		{
			get
			{
				string str = GetRegistryValue("Web Path", "");
				if(str == "")
				{
					// Also derived from UsersPath, so the web folder sits inside the users folder
					// unless set explicitly.
					str = UsersPath + @"Web\";
					SetRegistryValue("Web Path", str);
				}

				return str;
			}
			set
			{
				SetRegistryValue("Web Path", value);
			}
		}

		public string DMARCPath
		{
			get
			{
				string str = GetRegistryValue("DMARC Path", "");
				if (str == "")
				{
					str = UsersPath + @"DMARC\";
					SetRegistryValue("DMARC Path", str);
				}

				return str;
			}
			set
			{
				SetRegistryValue("DMARC Path", value);
			}
		}

		public string License
		{
			get
			{
				return GetRegistryValue("License", "");
			}
			set
			{
				SetRegistryValue("License", value);
			}
		}

		public string AwlLicense
		{
			get
			{
				return GetRegistryValue("AwlLicense", "");
			}
			set
			{
				SetRegistryValue("AwlLicense", value);
			}
		}
		
		public string SqlInstance
		{
			get
			{
				return GetRegistryValue("Sql Instance", "");
			}
			set
			{
				SetRegistryValue("Sql Instance", value);
			}
		}
		
		public string LastVersionUsed
		{
			get
			{
				return GetRegistryValue("LastVersionUsed", "");
			}
			set
			{
				SetRegistryValue("LastVersionUsed", value);
			}
		}
		
		public bool Paranoid
		{
			get
			{
				// Convert.ToBoolean accepts "True" or "False" in any case and throws
				// FormatException on other text; bool.ToString in the setter writes "True" or
				// "False".
				return Convert.ToBoolean(GetRegistryValue("Paranoid", "False"));
			}
			set
			{
				SetRegistryValue("Paranoid", value.ToString());
			}
		}

		public bool ShowImportContacts
		{
			get
			{
				return Convert.ToBoolean(GetRegistryValue("ShowImportContacts", "False"));
			}
			set
			{
				SetRegistryValue("ShowImportContacts", value.ToString());	
			}
		}

		public bool UseFileSystem
		{
			get
			{
				// Defaults to true, unlike most flags in this class.
				return Convert.ToBoolean(GetRegistryValue("UseFileSystem", "True"));
			}
			set
			{
				SetRegistryValue("UseFileSystem", value.ToString());	
			}
		}	
	
		public DateTime Started
		{
			get
			{
				string st = GetRegistryValue("Started", "");
				// MaxValue stands for "never started", both when the value is missing and when it
				// does not match dtMask.
				if(st == "")
					return DateTime.MaxValue;
					
				try
				{
					return DateTime.ParseExact(st, dtMask, new CultureInfo("en-us"));
				}
				catch
				{
					return DateTime.MaxValue;
				}
			}
			set
			{
				// Formatted with the same mask and culture the getter parses with, so values
				// round-trip to whole seconds.
				SetRegistryValue("Started", value.ToString(dtMask, new CultureInfo("en-us")));
			}
		}

		public DateTime Expires
		{
			get
			{
				// Read-only and derived from the stored license; with no license, MinValue is
				// returned.
				if(License != "")
				{
					return Security.GetExpires(License);
				}
				else
				{
					return DateTime.MinValue;
				}
			}
		}

		public bool DebugMode
		{
			get
			{
				return Convert.ToBoolean(GetRegistryValue("DebugMode", "False"));
			}
			set
			{
				SetRegistryValue("DebugMode", value.ToString());	
			}
		}

		public bool EightBitMime
		{
			get
			{
				return Convert.ToBoolean(GetRegistryValue("EightBitMime", "False"));
			}
			set
			{
				SetRegistryValue("EightBitMime", value.ToString());	
			}
		}

		public string SmsPattern
		{
			get
			{
				return GetRegistryValue("SmsPattern", "");
			}
			set
			{
				SetRegistryValue("SmsPattern", value);
			}
		}
		
		public string SmsMailbox
		{
			get
			{
				return GetRegistryValue("SmsMailbox", "");
			}
			set
			{
				SetRegistryValue("SmsMailbox", value);
			}
		}

		public string DbType
		{
			get
			{
				// The "sql" default sends ConnectionString down the SQL Server branch when DbType
				// was never stored.
				return GetRegistryValue("DbType", "sql");
			}
			set
			{
				SetRegistryValue("DbType", value);	
			}
		}			

		public string AccountEmail
		{
			get
			{
				return GetRegistryValue("AccountEmail", "");
			}
			set
			{
				SetRegistryValue("AccountEmail", value);	
			}
		}
		
		public bool UseLinger
		{
			get
			{
				return Convert.ToBoolean(GetRegistryValue("UseLinger", "true"));
			}
			set 
			{
				SetRegistryValue("UseLinger", System.Convert.ToString(value));
			}
		}

		public bool Async
		{
			get
			{
				return Convert.ToBoolean(GetRegistryValue("Async", "true"));
			}
			set 
			{
				SetRegistryValue("Async", System.Convert.ToString(value));
			}
		}

		public bool ConnLog
		{
			get
			{
				return Convert.ToBoolean(GetRegistryValue("ConnLog", "false"));
			}
			set 
			{
				SetRegistryValue("ConnLog", System.Convert.ToString(value));
			}
		}

		public int Backlog
		{
			get
			{
				// Convert.ToInt32 throws FormatException if the stored text is not a number.
				return Convert.ToInt32(GetRegistryValue("Backlog", "10"));
			}
			set 
			{
				SetRegistryValue("Backlog", System.Convert.ToString(value));
			}
		}	

		public int DummyDelivery
		{
			get 
			{
				return Convert.ToInt32(GetRegistryValue("DummyDelivery", "0"));
			}
			set
			{
				SetRegistryValue("DummyDelivery", value.ToString());
			}
		}

		public bool EnableOldSecurityFeatures
		{
			get
			{
				return Convert.ToBoolean(GetRegistryValue("EnableOldSecurityFeatures", "false"));
			}
			set 
			{
				SetRegistryValue("EnableOldSecurityFeatures", value.ToString());
			}
		}
		
		public bool UsePipes
		{
			get
			{
				return Convert.ToBoolean(GetRegistryValue("UsePipes", "false"));
			}
			set
			{
				SetRegistryValue("UsePipes", value.ToString());
			}
		}

		public bool NoBOM
		{
			get
			{
                return Convert.ToBoolean(GetRegistryValue("NoBOM", "true"));
			}
			set
			{
				SetRegistryValue("NoBOM", value.ToString());	
			}
		}
		
		public DateTime CheckForNewVersionDateTime
		{
			get
			{
				try
				{
					// Written and parsed with the current culture, so a culture change between
					// write and read can make parsing fail, which yields MinValue.
					string str = GetRegistryValue("CheckForNewVersionDateTime", DateTime.MinValue.ToString());
					return Convert.ToDateTime(str);
				}
				catch
				{
					return DateTime.MinValue;
				}
			}
			set
			{
				SetRegistryValue("CheckForNewVersionDateTime", value.ToString());	
			}
		}

        public string SqlDateTimeFormat
        {
            get
            {
                try
                {
                    // The setter below stores nothing, so this format can only change by editing
                    // the registry value directly.
                    string str = GetRegistryValue("SqlDateTimeFormat", "yyyy-MM-dd HH:mm:ss");
                    return str;
                }
                catch
                {
                    return "yyyy-MM-dd HH:mm:ss";
                }
            }
            set
            {
            }
        }

        public static bool DataExists()
		{
			// Checks the parent of the settings root, so it returns true even when the Settings
			// subkey itself is absent.
			RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\GalraNex\GalraNexMailServer.NET\");
			return rk!=null;
		}
		
		public void Wipe()
		{
			try
			{
				// Deletes the parent key with every subkey, settings included; any exception, such
				// as a missing key or denied access, is swallowed.
				Registry.LocalMachine.DeleteSubKeyTree(@"Software\GalraNex\GalraNexMailServer.NET\");
			}
			catch{}
		}
	}
}

/*
 * Brings an existing mail-server database up to the current schema, one idempotent step per
 * method, all over a caller-supplied SqlConnection that must already be open. Most steps follow
 * the same pattern: ask INFORMATION_SCHEMA.COLUMNS whether one marker column exists, and only if
 * it does not, run ALTER TABLE to add one or more columns, then UPDATE to backfill every existing
 * row. Because the check comes first, running any step again once it has succeeded changes
 * nothing. The remaining steps add clustered primary keys, widen MailboxData.Uidl to 32 characters
 * and correct one stored autoresponder subject.
 */
using System;
using System.Data.SqlClient;

namespace Galranex.MailServer.Db
{
	/// <summary>
	/// This class is used by the server to upgrade the database structure when upgrading.
	/// </summary>
	public partial class DbUtils
	{
		/// <summary>
		/// Adds ServerSettings.ImapSeparator as a single character. The UPDATE gives rows that
		/// already exist the value '.', because the new column is NULL in them after the ALTER.
		/// </summary>
		static void AddIMAPSeparator(SqlConnection conn)
		{
			// The count is 0 or 1 for the column name on this table name, and zero is the only
			// case that triggers the ALTER and UPDATE below.
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='ImapSeparator'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD ImapSeparator char(1)";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE ServerSettings SET ImapSeparator='.'";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds ServerSettings.SharedFolderPrefix as nchar(16) and fills existing rows with
		/// 'Shared'; nchar pads the value with trailing spaces up to 16 characters.
		/// </summary>
		static void AddSharedFolderPrefix(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='SharedFolderPrefix'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD SharedFolderPrefix nchar(16)";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE ServerSettings SET SharedFolderPrefix='Shared'";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds ServerSettings.MaxOutboxMessages and sets existing rows to 0 so that readers of the
		/// column get a number rather than NULL.
		/// </summary>
		static void AddMaxOutboxMessages(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='MaxOutboxMessages'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD MaxOutboxMessages int";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE ServerSettings SET MaxOutboxMessages=0";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds seven bit columns for ESMTP options. Whether UseSize exists is the only test, so it
		/// decides for all seven columns at once.
		/// </summary>
		static void AddEsmtp(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='UseSize'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD UseSize bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText="ALTER TABLE ServerSettings ADD UseDsn bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText="ALTER TABLE ServerSettings ADD UseAuth bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText="ALTER TABLE ServerSettings ADD UseChunking bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText="ALTER TABLE ServerSettings ADD UseVrfy bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText="ALTER TABLE ServerSettings ADD UseEtrn bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText="ALTER TABLE ServerSettings ADD UsePipelining bit";
				cmd.ExecuteNonQuery();

				// Backfill: five options start on (1) and UseVrfy and UsePipelining start off (0).
				cmd.CommandText="UPDATE ServerSettings SET UseSize=1,UseDsn=1,UseAuth=1,UseChunking=1,UseVrfy=0,UseEtrn=1,UsePipelining=0";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds Users.LastUsageCalculation and sets every existing user to ten days before the
		/// current local time of the process running the upgrade.
		/// </summary>
		static void AddLastUsageCalculation(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='LastUsageCalculation'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE Users ADD LastUsageCalculation datetime";
				cmd.ExecuteNonQuery();

				// The parameter is added only here, after the ALTER has already run, so the
				// earlier statements on this command carry no parameters.
				cmd.CommandText="UPDATE Users SET LastUsageCalculation=@LastUsageCalculation";
				cmd.Parameters.AddWithValue("@LastUsageCalculation",DateTime.Now.AddDays(-10));
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds DistribLists.MembersOnly and sets every existing list to 0.
		/// </summary>
		static void AddMembersOnly(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DistribLists' AND COLUMN_NAME='MembersOnly'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE DistribLists ADD MembersOnly bit";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE DistribLists SET MembersOnly=0";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds ServerSettings.ConnMonFreq and sets existing rows to 30.
		/// </summary>
		static void AddConnMonFreq(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='ConnMonFreq'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD ConnMonFreq int";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE ServerSettings SET ConnMonFreq=30";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds the Ret and EnvId columns to DeliveryQueue, using Ret as the marker for both. Both
		/// are fixed-length char columns, so the '' written below is stored padded with spaces to
		/// 30 and 100 characters.
		/// </summary>
		static void AddDsnStuff(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DeliveryQueue' AND COLUMN_NAME='Ret'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE DeliveryQueue ADD Ret char(30)";
				cmd.ExecuteNonQuery();
				cmd.CommandText="ALTER TABLE DeliveryQueue ADD EnvId char(100)";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE DeliveryQueue SET Ret='', EnvId=''";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds AutoWhiteListing and AutoWhiteListWaitTime to Users, with AutoWhiteListing as the
		/// marker for both; existing users get 0 and 2.
		/// </summary>
		static void AddAutoWhiteListing(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='AutoWhiteListing'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE Users Add AutoWhiteListing bit";
				cmd.ExecuteNonQuery();

				cmd.CommandText="ALTER TABLE Users ADD AutoWhiteListWaitTime int";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE Users SET AutoWhiteListing=0, AutoWhiteListWaitTime=2";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds ServerSettings.CheckDomainNames and sets existing rows to 1.
		/// </summary>
		static void AddCheckDomainNames(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='CheckDomainNames'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD CheckDomainNames bit";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE ServerSettings SET CheckDomainNames=1";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds ServerSettings.EnableBannedAddresses and sets existing rows to 0.
		/// </summary>
		static void AddEnableBannedAddresses(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='EnableBannedAddresses'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD EnableBannedAddresses bit";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE ServerSettings SET EnableBannedAddresses=0";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds three ClamAV settings to ServerSettings, using ClamAVEnabled as the marker for all
		/// three.
		/// </summary>
		static void AddAVFields(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='ClamAVEnabled'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD ClamAVEnabled bit";
				cmd.ExecuteNonQuery();
	
				cmd.CommandText="ALTER TABLE ServerSettings ADD ClamAVLimit int";
				cmd.ExecuteNonQuery();
	
				cmd.CommandText="ALTER TABLE ServerSettings ADD ClamAVPath nchar(255)";
				cmd.ExecuteNonQuery();
	
				// The C# literal "c:\\clamav-devel" reaches SQL as c:\clamav-devel with one
				// backslash; the scanner starts disabled with a limit of 15.
				cmd.CommandText="UPDATE ServerSettings SET ClamAVEnabled=0,ClamAVLimit=15,ClamAVPath='c:\\clamav-devel'";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds ServerSettings.BroadcastAccount as char(128) and stores '' in existing rows, which
		/// char pads to 128 spaces.
		/// </summary>
		static void AddBroadcastAccount(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='BroadcastAccount'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD BroadcastAccount char(128)";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE ServerSettings SET BroadcastAccount=''";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds ServerSettings.CheckRouting and sets existing rows to 0.
		/// </summary>
		static void AddCheckRouting(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='CheckRouting'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD CheckRouting bit";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE ServerSettings SET CheckRouting=0";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds ServerSettings.HourlyLogs and sets existing rows to 0.
		/// </summary>
		static void AddHourlyLogs(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='HourlyLogs'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD HourlyLogs bit";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE ServerSettings SET HourlyLogs=0";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds ServerSettings.NumberOfLogLines and sets existing rows to 0.
		/// </summary>
		static void AddNumberOfLogLines(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='NumberOfLogLines'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD NumberOfLogLines int";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE ServerSettings SET NumberOfLogLines=0";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds Mailbags.MainServer as char(128) and stores '' in existing rows.
		/// </summary>
		static void AddMainServer(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Mailbags' AND COLUMN_NAME='MainServer'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE Mailbags ADD MainServer char(128)";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE Mailbags SET MainServer=''";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds ServerSettings.WebTokenExpiry and sets existing rows to 30.
		/// </summary>
		static void AddWebTokenExpiry(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='WebTokenExpiry'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD WebTokenExpiry int";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE ServerSettings SET WebTokenExpiry=30";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds a server-wide MaxRcptTo to ServerSettings. The check names the table, so this step
		/// and the Users step below, which adds a column with the same name, do not affect each
		/// other.
		/// </summary>
		static void AddGlobalMaxRcptTo(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='MaxRcptTo'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD MaxRcptTo int";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE ServerSettings SET MaxRcptTo=0";
				cmd.ExecuteNonQuery();
			}
		}
    
		/// <summary>
		/// Adds per-user MaxRcptTo, ActualRcptTo and RcptToDate to Users, plus MaxRcptTo to
		/// DefaultUser. Users.MaxRcptTo is the only marker, so the DefaultUser column is added only
		/// in the same run that adds the Users columns.
		/// </summary>
		static void AddMaxRcptTo(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='MaxRcptTo'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE Users ADD MaxRcptTo int";
				cmd.ExecuteNonQuery();

				cmd.CommandText="ALTER TABLE Users ADD ActualRcptTo int";
				cmd.ExecuteNonQuery();	

				cmd.CommandText="ALTER TABLE Users ADD RcptToDate datetime";
				cmd.ExecuteNonQuery();	

				// RcptToDate is set from GETDATE(), which is the database server's clock and not
				// the upgrading process's clock; the limit and the counter both start at 0.
				cmd.CommandText="UPDATE Users SET MaxRcptTo=0,ActualRcptTo=0,RcptToDate=GETDATE()";
				cmd.ExecuteNonQuery();
	
				cmd.CommandText="ALTER TABLE DefaultUser ADD MaxRcptTo int";
				cmd.ExecuteNonQuery();	
				
				cmd.CommandText="UPDATE DefaultUser SET MaxRcptTo=0";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds ServerSettings.HashPasswords and sets existing rows to 1.
		/// </summary>
		static void AddHashPasswords(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='HashPasswords'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD HashPasswords bit";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE ServerSettings SET HashPasswords=1";
				cmd.ExecuteNonQuery();
			}
		}
    
		/// <summary>
		/// Adds a clustered primary key on RecNo to each listed table. The early return treats a
		/// key on AddressValidationCache, the first table in the list, as proof that the whole list
		/// has already been processed.
		/// </summary>
		static void SetPrimaryKeys(SqlConnection conn)
		{
			// check if the primary keys have been set
			if(TableHasPrimaryKey("AddressValidationCache",conn))return;

			// AddPrimaryKey checks each table again, so a table that already has a key is skipped
			// rather than raising a duplicate-constraint error.
			AddPrimaryKey("AddressValidationCache","RecNo",conn);
			AddPrimaryKey("AddressValidationSettings","RecNo",conn);
			AddPrimaryKey("AttFilters","RecNo",conn);
			AddPrimaryKey("AutoLockout","RecNo",conn);
			AddPrimaryKey("AutoresponderCache","RecNo",conn);
			AddPrimaryKey("Contacts","RecNo",conn);
			AddPrimaryKey("DefaultMailbag","RecNo",conn);
			AddPrimaryKey("DefaultUser","RecNo",conn);
			AddPrimaryKey("DeliveryQueue","RecNo",conn);
			AddPrimaryKey("DistribLists","RecNo",conn);
			AddPrimaryKey("Dnsbl","RecNo",conn);
			AddPrimaryKey("DnsCache","RecNo",conn);
			AddPrimaryKey("DomainGroups","RecNo",conn);
			AddPrimaryKey("Domains","RecNo",conn);
			AddPrimaryKey("Greylisting","RecNo",conn);
			AddPrimaryKey("GreylistingSettings","RecNo",conn);
			AddPrimaryKey("IpFilters","RecNo",conn);
			AddPrimaryKey("LockedOut","RecNo",conn);
			AddPrimaryKey("Mailbags","RecNo",conn);
			AddPrimaryKey("MailboxData","RecNo",conn);
			AddPrimaryKey("MailboxInfo","RecNo",conn);
			AddPrimaryKey("PopBeforeSmtp","RecNo",conn);
			AddPrimaryKey("RelayService","RecNo",conn);
			AddPrimaryKey("RemotingTokens","RecNo",conn);
			AddPrimaryKey("ServerSettings","RecNo",conn);
			AddPrimaryKey("SmartServer","RecNo",conn);
			AddPrimaryKey("Stats","RecNo",conn);
			AddPrimaryKey("TextFilters","RecNo",conn);
			AddPrimaryKey("UserStats","RecNo",conn);
			AddPrimaryKey("Users","RecNo",conn);
		}

		/// <summary>
		/// Builds and runs one ALTER TABLE that adds a clustered primary key. For "Users" and
		/// "RecNo" it runs ALTER TABLE [Users] ADD CONSTRAINT [PK_Users] PRIMARY KEY CLUSTERED
		/// ([RecNo]).
		/// </summary>
		static void AddPrimaryKey(string tableName,string columnName,SqlConnection conn)
		{
			// check if the primary key has been set
			if(TableHasPrimaryKey(tableName,conn))return;			

			// Each ] is doubled to ]] so that a name containing a bracket still stays inside its [
			// ] delimiters. SQL Server rejects the statement if the column allows NULLs or holds
			// duplicate values, and the resulting SqlException is not caught here.
			string sql=string.Format("ALTER TABLE [{0}] ADD CONSTRAINT [PK_{0}] PRIMARY KEY CLUSTERED ([{1}])",tableName.Replace("]","]]"),columnName.Replace("]","]]"));
			SqlCommand cmd=new SqlCommand(sql,conn);
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Counts the rows in INFORMATION_SCHEMA.KEY_COLUMN_USAGE for the table name. Any key
		/// constraint listed there, not only a primary key, makes the result true.
		/// </summary>
		static bool TableHasPrimaryKey(string tableName,SqlConnection conn)
		{
			string sql="SELECT Count(*) FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE WHERE TABLE_NAME=@TableName";
			SqlCommand cmd=new SqlCommand(sql,conn);
			// The table name is passed as a parameter here, whereas AddPrimaryKey must build its
			// DDL as text.
			cmd.Parameters.AddWithValue("@TableName",tableName);
			int existing=Convert.ToInt32(cmd.ExecuteScalar());
			return existing>0;
		}

		/// <summary>
		/// Widens MailboxData.Uidl to char(32) when it is shorter. For example, a char(20) column
		/// gives 20, which is below 32, so the ALTER runs and existing values are padded with
		/// spaces to 32. A column that already reports 32 or more is left as it is.
		/// </summary>
		static void UpdateUidlLength(SqlConnection conn)
		{
			// if the Uidl field is already 32 chars then exit
			if(GetUidlLen(conn)>=32)
				return;

			// The connection is assigned through the property instead of the constructor; the
			// command runs the same way.
			SqlCommand cmd=new SqlCommand();
			cmd.CommandText = "ALTER TABLE MailboxData ALTER COLUMN Uidl char(32)";
			cmd.Connection=conn;
			cmd.ExecuteNonQuery();		
		}

		/// <summary>
		/// Reads the column length from col_length, which reports bytes. For char that equals the
		/// number of characters, so char(32) gives 32; an nchar column would report twice its
		/// character count.
		/// </summary>
		static int GetUidlLen(SqlConnection conn)
		{
			string sql="SELECT col_length('MailboxData','Uidl')";
			SqlCommand cmd=new SqlCommand(sql,conn);
			object len=cmd.ExecuteScalar();
			int ret=Convert.ToInt32(len);
			return ret;
		}


		/// <summary>
		/// Adds ServerSettings.DeliveryQueuePeriod and sets existing rows to 3.
		/// </summary>
		static void AddDeliveryQueuePeriod(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='DeliveryQueuePeriod'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD DeliveryQueuePeriod int";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE ServerSettings SET DeliveryQueuePeriod=3";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds PwdMinLength and PwdRequiredChars to ServerSettings, with PwdMinLength as the
		/// marker for both. Each column is backfilled right after its own ALTER: 0 for the minimum
		/// length and '' for the required characters.
		/// </summary>
		static void AddPwdStrength(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='PwdMinLength'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD PwdMinLength int";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE ServerSettings SET PwdMinLength=0";
				cmd.ExecuteNonQuery();

				cmd.CommandText="ALTER TABLE ServerSettings ADD PwdRequiredChars nchar(32)";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE ServerSettings SET PwdRequiredChars=''";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds ServerSettings.PopLimit and sets existing rows to 0.
		/// </summary>
		static void AddPopLimit(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='PopLimit'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD PopLimit int";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE ServerSettings SET PopLimit=0";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds ServerSettings.ImapLimit and sets existing rows to 0.
		/// </summary>
		static void AddImapLimit(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='ImapLimit'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD ImapLimit int";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE ServerSettings SET ImapLimit=0";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds ServerSettings.SecSmtpLimit and sets existing rows to 0.
		/// </summary>
		static void AddSecSmtpLimit(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='SecSmtpLimit'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD SecSmtpLimit int";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE ServerSettings SET SecSmtpLimit=0";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds ServerSettings.SmtpLimit and sets existing rows to 0.
		/// </summary>
		static void AddSmtpLimit(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='SmtpLimit'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD SmtpLimit int";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE ServerSettings SET SmtpLimit=0";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds ServerSettings.BounceOriginalSize as an int and sets existing rows to 1.
		/// </summary>
		static void AddBounceOriginalSize(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='BounceOriginalSize'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD BounceOriginalSize int";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE ServerSettings SET BounceOriginalSize=1";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Runs with no column check. The WHERE clause matches only rows that still hold the old
		/// subject text, so later runs update nothing.
		/// </summary>
		static void FixAutomatedResponse(SqlConnection conn)
		{
			string sql="UPDATE DefaultUser SET AutoresponderSubject='Automated Response' WHERE AutoresponderSubject='Automaded Response'";
			SqlCommand cmd=new SqlCommand(sql,conn);
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Adds DefaultContentType to both Users and DefaultUser and sets both to 0. Only the Users
		/// column is checked, so both ALTERs run before either UPDATE.
		/// </summary>
		static void AddDefaultContentType(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='DefaultContentType'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE Users ADD DefaultContentType int";
				cmd.ExecuteNonQuery();	

				cmd.CommandText="ALTER TABLE DefaultUser ADD DefaultContentType int";
				cmd.ExecuteNonQuery();	

				cmd.CommandText="UPDATE Users SET DefaultContentType=0";
				cmd.ExecuteNonQuery();	

				cmd.CommandText="UPDATE DefaultUser SET DefaultContentType=0";
				cmd.ExecuteNonQuery();	
			}
		}

		/// <summary>
		/// Adds ServerSettings.RemotingPassword as nchar(32) and stores '' in existing rows.
		/// </summary>
		static void AddRemotingPassword(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='RemotingPassword'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD RemotingPassword nchar(32)";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE ServerSettings SET RemotingPassword=''";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds NoSmtp to Users and DefaultUser, using the Users column as the marker for both, and
		/// sets both to 0.
		/// </summary>
		static void AddNoSmtp(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='NoSmtp'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE Users ADD NoSmtp bit";
				cmd.ExecuteNonQuery();

				cmd.CommandText="ALTER TABLE DefaultUser ADD NoSmtp bit";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE Users SET NoSmtp=0";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE DefaultUser SET NoSmtp=0";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds SameAsLogin to Users and DefaultUser, using the Users column as the marker for
		/// both, and sets both to 0.
		/// </summary>
		static void AddSameAsLogin(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='SameAsLogin'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE Users ADD SameAsLogin bit";
				cmd.ExecuteNonQuery();

				cmd.CommandText="ALTER TABLE DefaultUser ADD SameAsLogin bit";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE Users SET SameAsLogin=0";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE DefaultUser SET SameAsLogin=0";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds InboxFolderName as nchar(64) to Users and DefaultUser and sets both to 'INBOX'. The
		/// stored value is padded with spaces to 64 characters, so code that compares it may need
		/// to trim it first.
		/// </summary>
		static void AddInboxFolderName(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='InboxFolderName'",conn);
			int count=Convert.ToInt32(cmd.ExecuteScalar());
			if(count==0)
			{
				cmd.CommandText="ALTER TABLE Users ADD InboxFolderName nchar(64)";
				cmd.ExecuteNonQuery();

				cmd.CommandText="ALTER TABLE DefaultUser ADD InboxFolderName nchar(64)";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE Users SET InboxFolderName='INBOX'";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE DefaultUser SET InboxFolderName='INBOX'";
				cmd.ExecuteNonQuery();
			}
		}
	}
}

/*
 * Reads and writes the mail server's domain groups, the domains assigned to them and each domain's
 * DKIM signing settings, kept in the DomainGroups, Domains and DKIM tables. Many operations come
 * in pairs: a synchronous method that takes theLock and an async method that takes no lock. Most
 * public entry points open their own connection from a connection string and pass it to private
 * helpers that each run one parameterised command. A domain name is resolved to its group in three
 * steps: an exact Domains lookup, then a group-name match, then a wildcard scan of every group's
 * domains. Deleting a group removes its users and distribution lists before the row and its folder
 * under the users root, and BindIp is stored as '' but shown as "Any Available".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Cryptography.X509Certificates;
using System.IO;

using Galranex.MailServer.DKIM;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Settings;
using Galranex.MailServer.Utils;
using Galranex.MailServer.Db;
using Galranex.MailServer.Data.Records;
using System.Threading.Tasks;

namespace Galranex.MailServer.Data
{
	public static class DomainsAndGroups
	{
		/// <summary>
		/// Serialises the synchronous methods so only one of them works on the database at a time.
		/// C# does not allow await inside a lock block, so the async methods run without it.
		/// Monitor locks are reentrant, which is why GetCachAllUserName and
		/// GetDomainGroupRecord(connString, name) can hold the lock while calling other locking
		/// methods on the same thread.
		/// </summary>
		private static readonly object theLock = new object();

		/// <summary>
		/// Created once, when the class is first used. Its ConnectionString is used by
		/// GetCertificateByBoundAddress and its UsersPath by the record-number overload of
		/// DeleteDomainGroupAsync. Every other method takes the connection string and the users
		/// root from its caller.
		/// </summary>
		private static readonly IServerSettings serverSettings = new XmlServerSettings( true );

		/// <summary>
		/// Second step of the domain-to-group lookup. It treats the domain name as a possible group
		/// name and upper-cases both sides, so "sales" finds a group stored as "Sales". A hit
		/// returns the name as stored, without the trim the Domains step applies. A miss falls
		/// through to the wildcard scan, which returns "" when nothing matches.
		/// </summary>
		private static string CheckIfDomainNameIsGroupName( string domainName, System.Data.Common.DbConnection conn )
		{
			lock( theLock )
			{
				string cmdString = "SELECT DomainGroup FROM DomainGroups WHERE UPPER(DomainGroup)=@DomainGroup";

				IDbCommand cmd = DbUtils.CreateCommand( cmdString, conn );
				DbUtils.AddParameter( cmd, "@DomainGroup", domainName.ToUpper() );

				object obj = cmd.ExecuteScalar();

				if( obj == null )
				{
					// ExecuteScalar gives null only when no row matched. A matching row whose name
					// column is NULL comes back as DBNull, whose ToString is "", so it does not
					// fall through to the wildcard scan.
					return GetDomainGroupNameWithWildcards( domainName, conn );
				}
				else
				{
					return obj.ToString();
				}
			}
		}

		/// <summary>
		/// Async counterpart of CheckIfDomainNameIsGroupName, taking no lock. The group-name query
		/// itself still runs synchronously through ExecuteScalar; only the wildcard fallback is
		/// awaited.
		/// </summary>
		private static async Task<string> CheckIfDomainNameIsGroupNameAsync(string domainName, System.Data.Common.DbConnection conn)
		{
			string cmdString = "SELECT DomainGroup FROM DomainGroups WHERE UPPER(DomainGroup)=@DomainGroup";

			using (System.Data.Common.DbCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = cmdString;
				DbUtils.AddParameter(cmd, "@DomainGroup", domainName.ToUpper());

				object obj = cmd.ExecuteScalar();

				return obj == null ? await GetDomainGroupNameWithWildcardsAsync(domainName, conn) : obj.ToString();
			}
		}

		/// <summary>
		/// Last resort of the lookup. It walks the groups in name order and, within each, its
		/// domains in name order, returning the first group holding an entry that
		/// StringUtils.WCDomainMatch accepts for domainName. The cost is one query for the group
		/// list plus one per group visited, so a miss reads every Domains row. GetDomainGroups
		/// closes its reader before returning, which lets each per-group query run on the same
		/// connection.
		/// </summary>
		private static string GetDomainGroupNameWithWildcards( string domainName, System.Data.Common.DbConnection conn )
		{
			List<string> domainGroupNames = GetDomainGroups( conn );

			foreach( string domainGroupName in domainGroupNames )
			{
				List<string> domains = GetDomainsByDomainGroup( conn, domainGroupName );

				foreach( string domain in domains )
				{
					if( StringUtils.WCDomainMatch( domainName, domain ) )
						return domainGroupName;
				}
			}

			// An empty string, not null, means no group was found; CleanUpDomainListAsync treats
			// "" as a domain to delete.
			return "";
		}

		/// <summary>
		/// Same scan and first-match rule as GetDomainGroupNameWithWildcards. The per-group domain
		/// queries are awaited, but the group list is still read synchronously.
		/// </summary>
		private static async Task<string> GetDomainGroupNameWithWildcardsAsync(string domainName, System.Data.Common.DbConnection conn)
		{
			// Retrieve the list of domain group names
			List<string> domainGroups = GetDomainGroups(conn);

			foreach (string domainGroup in domainGroups)
			{
				// Check each domain group asynchronously by awaiting the task
				List<string> domains = await GetDomainsByDomainGroupAsync(conn, domainGroup);

				foreach (string domain in domains)
				{
					// Check if there's a match between the domain name and wildcard
					if (StringUtils.WCDomainMatch(domainName, domain))
						return domainGroup;
				}
			}

			// Return empty if no matching domain is found
			return string.Empty;
		}


		/// <summary>
		/// Finds the TLS certificate of the first DomainGroups row bound to ipAddress, on a
		/// connection built from the server settings rather than from a caller's string. A stored
		/// serial number takes priority and is resolved through Certificates.GetCertificate.
		/// Otherwise, base64 CertData is decoded into a certificate. With neither value, or with no
		/// bound row, the result is null.
		/// </summary>
		public static X509Certificate2 GetCertificateByBoundAddress( string ipAddress ) 
		{
			using( var conn = DbUtils.CreateConnection( serverSettings.ConnectionString ) )
			{
				conn.Open();

				try
				{

					string cmdString = "SELECT CertSerialNumber,CertData FROM DomainGroups WHERE BindIp=@BindIp";

					using( System.Data.Common.DbCommand cmd = conn.CreateCommand() )
					{
						cmd.CommandText = cmdString;
						DbUtils.AddParameter( cmd, "@BindIp", ipAddress );

						System.Data.Common.DbDataReader dr = cmd.ExecuteReader();

						if( dr.Read() )
						{
							// Trimming matters here: a value made only of spaces counts as empty
							// below, so the method moves on to the next source.
							string certSerialNumber = dr[ "CertSerialNumber" ].ToString().Trim();
							string certData = dr[ "CertData" ].ToString().Trim();

							if( !string.IsNullOrEmpty( certSerialNumber ) ) 
							{
								return Certificates.GetCertificate( certSerialNumber ); 
							}
							else if( !string.IsNullOrEmpty( certData ) ) 
							{
								// Convert.FromBase64String throws FormatException on text that is
								// not valid base64. The exception leaves this method after the
								// finally block has closed the connection.
								return new X509Certificate2( Convert.FromBase64String( certData ) ); 
							}
							else 
							{
								return null; 
							}
						}
						else
						{
							return null;
						}
					}
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Group lookup on a connection the caller opened and owns. The first step is an exact
		/// match of DomainName in Domains, and the stored group is returned trimmed. With no row,
		/// the lookup moves on to the group-name and wildcard steps. Example: with Domains holding
		/// (mail.example.com, Sales), "mail.example.com" returns "Sales" directly. "Sales" itself
		/// misses Domains and is returned by the group-name step if that group exists.
		/// </summary>
		public static string GetDomainGroupByDomainName( System.Data.Common.DbConnection conn, string domainName )
		{
			string cmdString = "SELECT DomainGroup FROM Domains WHERE DomainName=@DomainName";

			IDbCommand cmd = DbUtils.CreateCommand( cmdString, conn );
			DbUtils.AddParameter( cmd, "@DomainName", domainName );

			object oDomainGroup = cmd.ExecuteScalar();

			if( oDomainGroup == null )
				return CheckIfDomainNameIsGroupName( domainName, conn ); // Check for wildcards and group name
			else
				return oDomainGroup.ToString().Trim();
		}

		// Asynchronous version of GetDomainGroupByDomainName
		public static async Task<string> GetDomainGroupByDomainNameAsync(System.Data.Common.DbConnection conn, string domainName)
		{
			string cmdString = "SELECT DomainGroup FROM Domains WHERE DomainName=@DomainName";

			using (System.Data.Common.DbCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = cmdString;
				DbUtils.AddParameter(cmd, "@DomainName", domainName);

				object oDomainGroup = await cmd.ExecuteScalarAsync();

				return oDomainGroup == null
					? await CheckIfDomainNameIsGroupNameAsync(domainName, conn) // Asynchronous check for wildcards and group name
					: oDomainGroup.ToString().Trim();
			}
		}

		/// <summary>
		/// Returns a group record only when exactly one DomainGroups row is bound to ipAddress.
		/// Zero or several bound rows give null, since the address alone cannot pick a group. The
		/// record is read through GetDomainGroupRecord(connString, recNo), which opens a second
		/// connection while this one is still open.
		/// </summary>
		public static DomainGroupRecord GetDomainGroupByBindAddress( string connString, string ipAddress )
		{
			lock( theLock )
			{
				System.Data.Common.DbConnection conn = DbUtils.CreateConnection( connString );	
				conn.Open();

				try
				{
					List<int> list = GetBoundDomainGroups( conn, ipAddress );
					
					// A count of 2 or more also lands on null. GetBoundDomainGroups returns an
					// empty list when SMTP is not bound to IPAddress.Any, and that case gives null
					// as well.
					if( list.Count == 1 )
						return GetDomainGroupRecord( connString, list[ 0 ] );

					return null;
				}
				finally
				{
					conn.Close();
				}

			}
		}

		/// <summary>
		/// Collects the RecNo of every group bound to ipAddress. Per-group bindings only count when
		/// the SMTP service's IP binding list contains IPAddress.Any. If SMTP listens on specific
		/// addresses, the list stays empty and GetDomainGroupByBindAddress returns null.
		/// </summary>
		private static List<int> GetBoundDomainGroups( System.Data.Common.DbConnection conn, string ipAddress )
		{
			List<int> recNos = new List<int>();

			List<System.Net.IPAddress> ipAddresses = IPBinding.GetIPBinding( conn, "SMTP" );
			if( !ipAddresses.Contains( System.Net.IPAddress.Any ) )
			{
				// If SMTP service is not listening on all IP addresses then don't return any bound domain groups
				return recNos;
			}

			string cmdString = "SELECT RecNo FROM DomainGroups WHERE BindIp=@BindIp";

			IDbCommand cmd = DbUtils.CreateCommand( cmdString, conn );
			DbUtils.AddParameter( cmd, "@BindIp", ipAddress );

			// The reader is closed in the finally block even when Convert.ToInt32 throws on a row,
			// so the caller's connection is not left with an open reader.
			IDataReader dr = cmd.ExecuteReader();

			try
			{
				while( dr.Read() )
				{
					int recNo = Convert.ToInt32( dr[ "RecNo" ] );
				
					recNos.Add( recNo );
				}

				return recNos;
			}
			finally
			{
				dr.Close();
			}
		}

		/// <summary>
		/// Clears BindIp on every row. Because '' reads back as "Any Available", afterwards every
		/// group reports no specific binding. A lookup by a non-empty address then finds no bound
		/// group.
		/// </summary>
		public static void ResetBoundDomainGroups( string connString )
		{
			lock( theLock )
			{
				IDbConnection conn = DbUtils.CreateConnection( connString );
				conn.Open();

				try
				{

					string cmdString = "UPDATE DomainGroups SET BindIp=''";

					IDbCommand cmd = DbUtils.CreateCommand( cmdString, conn );
        
					cmd.ExecuteNonQuery();
				}
				finally
				{
					conn.Close();
				}
			}
		}


		/// <summary>
		/// Connection-string entry point for the three-step lookup. Only the exact empty string is
		/// handled without touching the database: it maps to "_Default". Every other value,
		/// including a name that is not in Domains, goes through the queries.
		/// </summary>
		public static string GetDomainGroupByDomainName( string connString, string domainName )
		{
			if( domainName == "" )
				return "_Default";

			lock( theLock )
			{
				System.Data.Common.DbConnection conn = DbUtils.CreateConnection( connString );	
				conn.Open();

				try
				{
					return GetDomainGroupByDomainName( conn, domainName );
				}
				finally
				{
					conn.Close();
				}
			}
		}

		// Asynchronous version of GetDomainGroupByDomainName
		public static async Task<string> GetDomainGroupByDomainNameAsync(string connString, string domainName)
		{
			// As in the synchronous overload, only "" maps straight to "_Default". The connection
			// opened below is not guarded by theLock.
			if (domainName == "")
			{
				return "_Default";
			}

			using (System.Data.Common.DbConnection conn = DbUtils.CreateConnection(connString))
			{
				await conn.OpenAsync();

				try
				{
					return await GetDomainGroupByDomainNameAsync(conn, domainName);
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Group names in name order, trimmed. They are read in full before the reader is disposed,
		/// so the caller can reuse the connection for further commands.
		/// </summary>
		private static async Task<List<string>> GetDomainGroupsAsync(System.Data.Common.DbConnection conn)
		{
			List<string> domainGroups = new List<string>();

			string cmdString = "SELECT DomainGroup FROM DomainGroups ORDER BY DomainGroup";

			using (System.Data.Common.DbCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = cmdString;

				// Asynchronously execute the reader
				using (System.Data.Common.DbDataReader reader = await cmd.ExecuteReaderAsync())
				{
					while (await reader.ReadAsync())
					{
						string domainGroup = reader[ "DomainGroup" ].ToString().Trim();
						domainGroups.Add(domainGroup);
					}

					return domainGroups;
				}
			}
		}

		/// <summary>
		/// Builds the group view used by the web layer: RecNo and name from DomainGroups, then that
		/// group's domain names. It returns null, without querying Domains, when no row has that
		/// RecNo.
		/// </summary>
		public static async Task<WebDomainGroup> GetWebDomainGroupAsync(string connString, int recNo)
		{
			using( var conn = (System.Data.Common.DbConnection)DbUtils.CreateConnection(connString) ) {
				await conn.OpenAsync();
				try
				{
					WebDomainGroup webDomainGroup;

					using(System.Data.Common.DbCommand cmd = conn.CreateCommand()) 
					{
						cmd.CommandText = "SELECT RecNo,DomainGroup FROM DomainGroups WHERE RecNo=@RecNo";
						DbUtils.AddParameter( cmd, "@RecNo", recNo );

						using(System.Data.Common.DbDataReader dr = await cmd.ExecuteReaderAsync()) {
							if( await dr.ReadAsync() )
							{
								webDomainGroup = new WebDomainGroup();
								webDomainGroup.RecNo = Convert.ToInt32( dr[ "RecNo" ] );
								webDomainGroup.Name = dr[ "DomainGroup" ].ToString().Trim();
							} else {
								return null;
							}
						}

					}

					// Runs after the reader's using block has ended, so the connection has no open
					// reader when the second command executes. Moving this call inside that block
					// would need a provider that allows several active result sets on one
					// connection.
					webDomainGroup.Domains = await GetDomainsByDomainGroupAsync( conn, webDomainGroup.Name );

					return webDomainGroup;
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Returns every group in RecNo order, each with its domains. An empty table gives an empty
		/// list, not null.
		/// </summary>
		public static async Task<List<WebDomainGroup>> GetWebDomainGroupRecordsAsync(string connString) {
			List<WebDomainGroup> list = new List<WebDomainGroup>();

			using( var conn = (System.Data.Common.DbConnection)DbUtils.CreateConnection(connString) ) {
				await conn.OpenAsync();

				try
				{
					using(System.Data.Common.DbCommand cmd = conn.CreateCommand()) {
						cmd.CommandText = "SELECT RecNo,DomainGroup FROM DomainGroups ORDER BY RecNo";
						using(System.Data.Common.DbDataReader dr = await cmd.ExecuteReaderAsync()) {
							while( await dr.ReadAsync() )
							{
								WebDomainGroup webDomainGroup = new WebDomainGroup();
								webDomainGroup.RecNo = Convert.ToInt32( dr[ "RecNo" ] );
								webDomainGroup.Name = dr[ "DomainGroup" ].ToString().Trim();

								list.Add( webDomainGroup );
							}
						}
					}

					// All groups are read and the reader disposed before these per-group queries
					// start, for the same single-reader reason as in GetWebDomainGroupAsync. The
					// cost is one extra query per group.
					foreach( var domainGroup in list ) {
						domainGroup.Domains = await GetDomainsByDomainGroupAsync( conn, domainGroup.Name );
					}

					return list;
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Synchronous list of group names in name order, trimmed. The finally block closes the
		/// reader even when a read throws, leaving the connection usable for the caller's next
		/// command, as the wildcard scan relies on.
		/// </summary>
		private static List<string> GetDomainGroups( System.Data.Common.DbConnection conn )
		{
			List<string> list = new List<string>();

			string cmdString = "SELECT DomainGroup FROM DomainGroups ORDER BY DomainGroup";

			using( System.Data.Common.DbCommand cmd = conn.CreateCommand() )
			{
				cmd.CommandText = cmdString;
 
				System.Data.Common.DbDataReader dr = cmd.ExecuteReader();			

				try
				{
					while( dr.Read() )
					{
						string domainGroup = dr[ "DomainGroup" ].ToString().Trim();
						
						list.Add( domainGroup );
					}

					return list;
				}
				finally
				{
					dr.Close();
				}
			}
		}

		/// <summary>
		/// Locked wrapper that owns the connection for the whole read and closes it whether or not
		/// the read succeeds.
		/// </summary>
		public static List<string> GetDomainGroups( string connString )
		{
			lock( theLock )
			{
				System.Data.Common.DbConnection conn = DbUtils.CreateConnection( connString );	
				conn.Open();

				try
				{
					return GetDomainGroups( conn );
				}
				finally
				{
					conn.Close();
				}
			}
		}

		public static async Task<List<string>> GetDomainGroupsAsync(string connString)
		{
			using (var conn = (System.Data.Common.DbConnection)DbUtils.CreateConnection(connString))
			{
				await conn.OpenAsync();

				try
				{
					return await GetDomainGroupsAsync(conn);  // Await the task to get the result
				}
				finally
				{
					conn.Close();
				}
			}
		}


		/// <summary>
		/// Domain names assigned to domainGroup, sorted and trimmed. The match is an exact
		/// parameter comparison, so a group with no domains, or a name spelled differently from the
		/// stored value, yields an empty list.
		/// </summary>
		private static List<string> GetDomainsByDomainGroup( IDbConnection conn, string domainGroup )
		{
			List<string> list = new List<string>();

			string cmdString = "SELECT DomainName FROM Domains WHERE DomainGroup=@DomainGroup ORDER BY DomainName";

			IDbCommand cmd = DbUtils.CreateCommand( cmdString, conn );
			DbUtils.AddParameter( cmd, "@DomainGroup", domainGroup );

			IDataReader dr = cmd.ExecuteReader();

			try
			{		
				while( dr.Read() )
				{
					string domain = dr[ "DomainName" ].ToString().Trim();
					
					list.Add( domain );
				}

				return list;
			}
			finally
			{
				dr.Close();
			}
		}

		/// <summary>
		/// Opens its own connection for callers that hold only a connection string. Inside this
		/// class, the overload that takes a connection is the one reused.
		/// </summary>
		public static async Task<List<string>> GetDomainsByDomainGroupAsync(string connString, string domainGroup)
		{
			using (var conn = (System.Data.Common.DbConnection)DbUtils.CreateConnection(connString))
			{
				await conn.OpenAsync();

				try
				{	
					return await GetDomainsByDomainGroupAsync(conn,domainGroup);  // Await the task to get the result
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Async read of one group's domains. It is shared by the wildcard scan and both web views,
		/// which call it on a connection they already hold.
		/// </summary>
		private static async Task<List<string>> GetDomainsByDomainGroupAsync(System.Data.Common.DbConnection conn, string domainGroup)
		{
			List<string> domains = new List<string>();

			string cmdString = "SELECT DomainName FROM Domains WHERE DomainGroup=@DomainGroup ORDER BY DomainName";

			using (System.Data.Common.DbCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = cmdString;
				DbUtils.AddParameter(cmd, "@DomainGroup", domainGroup);

				// Asynchronously execute the query and retrieve the reader
				using (System.Data.Common.DbDataReader reader = await cmd.ExecuteReaderAsync())
				{
					while (await reader.ReadAsync())
					{
						string domain = reader[ "DomainName" ].ToString().Trim();
						domains.Add(domain);
					}

					return domains;  
				}
			}
		}
	

		/// <summary>
		/// Locked wrapper around the private helper; the connection is closed in the finally block.
		/// </summary>
		public static List<string> GetDomainsByDomainGroup( string connString, string domainGroup )
		{
			lock( theLock )
			{
				IDbConnection conn = DbUtils.CreateConnection( connString );
				conn.Open();

				try
				{
					return GetDomainsByDomainGroup( conn, domainGroup );
				}
				finally
				{
					conn.Close();
				}
				
			}
		}

		/// <summary>
		/// Creates a group row and its mail folder. Caller values fill the account, limit, host,
		/// bind and bounce columns. The greeting and certificate columns start as '', and
		/// EnableParanoid and every filter column start at 0. The row is inserted before the folder
		/// is made, so if folder creation throws, the row already exists.
		/// </summary>
		public static void InsertDomainGroup( string connString, string usersRoot, string domainGroup, string catchAllAccount, string broadcastAccount, int quota, int maxUsers, int maxDistribLists, string localHost, string bindIp, string bouncesFrom ) 
		{
			lock( theLock )
			{
				IDbConnection conn = DbUtils.CreateConnection( connString );
				conn.Open();

				try
				{
					// Create a new DomainGroups record
					{
						string cmdString = "INSERT INTO DomainGroups (DomainGroup,CatchAllAccount,BroadcastAccount,Quota,MaxUsers,MaxDistribLists,LocalHost,BindIp,BouncesFrom,SmtpGreeting,EnableParanoid,GlobalTextFilters,GlobalAttachmentFilters,ClamAntivirus,Spf,Greylisting,ReversePtr,Dnsbl,AddressVerification,GeoIp,CertSerialNumber,CertData) VALUES (@DomainGroup,@CatchAllAccount,@BroadcastAccount,@Quota,@MaxUsers,@MaxDistribLists,@LocalHost,@BindIp,@BouncesFrom,'',0,@GlobalTextFilters,@GlobalAttachmentFilters,@ClamAntivirus,@Spf,@Greylisting,@ReversePtr,@Dnsbl,@AddressVerification,@GeoIp,'','')";
				
						IDbCommand cmd = DbUtils.CreateCommand( cmdString, conn );
					
						DbUtils.AddParameter( cmd, "@DomainGroup", domainGroup );
						DbUtils.AddParameter( cmd, "@CatchAllAccount", catchAllAccount );
						DbUtils.AddParameter( cmd, "@BroadcastAccount", broadcastAccount );
						DbUtils.AddParameter( cmd, "@Quota", quota );
						DbUtils.AddParameter( cmd, "@MaxUsers", maxUsers );
						DbUtils.AddParameter( cmd, "@MaxDistribLists", maxDistribLists );
						DbUtils.AddParameter( cmd, "@LocalHost", localHost );
						// "Any Available", in any letter case, is the display value for no binding
						// and is stored as ''. That is the same form ResetBoundDomainGroups writes
						// and GetDomainGroupRecord turns back into "Any Available".
						if( String.Compare( bindIp, "Any Available", true ) == 0 )
							bindIp = "";
						DbUtils.AddParameter( cmd, "@BindIp", bindIp );
						DbUtils.AddParameter( cmd, "@BouncesFrom", bouncesFrom );
						DbUtils.AddParameter( cmd, "@GlobalTextFilters", 0 );
						DbUtils.AddParameter( cmd, "@GlobalAttachmentFilters", 0 );
						DbUtils.AddParameter( cmd, "@ClamAntivirus", 0 );
						DbUtils.AddParameter( cmd, "@Spf", 0 );
						DbUtils.AddParameter( cmd, "@Greylisting", 0 );
						DbUtils.AddParameter( cmd, "@ReversePtr", 0 );
						DbUtils.AddParameter( cmd, "@Dnsbl", 0 );
						DbUtils.AddParameter( cmd, "@AddressVerification", 0 );
						DbUtils.AddParameter( cmd, "@GeoIp", 0 );
					
						cmd.ExecuteNonQuery();
					}	

					// Create a user directory for the domain group
					{
						// The path is usersRoot/domainGroup/ with forward slashes.
						// RenameDomainGroupAsync and DeleteDomainGroupAsync build the same shape,
						// so all three must change together if the folder layout changes.
						string folderName = usersRoot + "/" + domainGroup + "/";
					
						// An existing folder is left in place rather than treated as an error.
						if( !Directory.Exists( folderName ) )
							IOUtils.CreateDirectory( folderName );
					}
					
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Async twin of InsertDomainGroup with the same column defaults, the same "Any Available"
		/// mapping and the same row-then-folder order; it takes no lock.
		/// </summary>
		public static async Task InsertDomainGroupAsync(string connString, string usersRoot, string domainGroup, string catchAllAccount, string broadcastAccount, int quota, int maxUsers, int maxDistribLists, string localHost, string bindIp, string bouncesFrom)
		{
			using (var conn = (System.Data.Common.DbConnection)DbUtils.CreateConnection(connString))
			{
				await conn.OpenAsync();

				try
				{
					// Create a new DomainGroups record
					{
						string cmdString = "INSERT INTO DomainGroups (DomainGroup,CatchAllAccount,BroadcastAccount,Quota,MaxUsers,MaxDistribLists,LocalHost,BindIp,BouncesFrom,SmtpGreeting,EnableParanoid,GlobalTextFilters,GlobalAttachmentFilters,ClamAntivirus,Spf,Greylisting,ReversePtr,Dnsbl,AddressVerification,GeoIp,CertSerialNumber,CertData) VALUES (@DomainGroup,@CatchAllAccount,@BroadcastAccount,@Quota,@MaxUsers,@MaxDistribLists,@LocalHost,@BindIp,@BouncesFrom,'',0,@GlobalTextFilters,@GlobalAttachmentFilters,@ClamAntivirus,@Spf,@Greylisting,@ReversePtr,@Dnsbl,@AddressVerification,@GeoIp,'','')";

						using (var cmd = conn.CreateCommand())
						{
							cmd.CommandText = cmdString;

							// Adding parameters
							DbUtils.AddParameter(cmd, "@DomainGroup", domainGroup);
							DbUtils.AddParameter(cmd, "@CatchAllAccount", catchAllAccount);
							DbUtils.AddParameter(cmd, "@BroadcastAccount", broadcastAccount);
							DbUtils.AddParameter(cmd, "@Quota", quota);
							DbUtils.AddParameter(cmd, "@MaxUsers", maxUsers);
							DbUtils.AddParameter(cmd, "@MaxDistribLists", maxDistribLists);
							DbUtils.AddParameter(cmd, "@LocalHost", localHost);

							if (string.Compare(bindIp, "Any Available", true) == 0)
								bindIp = "";

							DbUtils.AddParameter(cmd, "@BindIp", bindIp);
							DbUtils.AddParameter(cmd, "@BouncesFrom", bouncesFrom);
							DbUtils.AddParameter(cmd, "@GlobalTextFilters", 0);
							DbUtils.AddParameter(cmd, "@GlobalAttachmentFilters", 0);
							DbUtils.AddParameter(cmd, "@ClamAntivirus", 0);
							DbUtils.AddParameter(cmd, "@Spf", 0);
							DbUtils.AddParameter(cmd, "@Greylisting", 0);
							DbUtils.AddParameter(cmd, "@ReversePtr", 0);
							DbUtils.AddParameter(cmd, "@Dnsbl", 0);
							DbUtils.AddParameter(cmd, "@AddressVerification", 0);
							DbUtils.AddParameter(cmd, "@GeoIp", 0);

							await cmd.ExecuteNonQueryAsync();
						}
					}

					// Create a user directory for the domain group
					{
						string folderName = usersRoot + "/" + domainGroup + "/";

						if (!Directory.Exists(folderName))
						{
							IOUtils.CreateDirectory(folderName);
						}
					}
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Blocks the calling thread on the async check. A failure surfaces wrapped in an
		/// AggregateException rather than as the original exception.
		/// </summary>
		public static bool DomainGroupExists( string connString, string domainGroup )
		{
			return DomainGroupExistsAsync(connString, domainGroup).Result;
		}

		/// <summary>
		/// True when at least one row carries exactly this group name. The parameter comparison
		/// here does not upper-case, unlike the group-name step in CheckIfDomainNameIsGroupName.
		/// </summary>
		public static async Task<bool> DomainGroupExistsAsync(string connString, string domainGroup)
		{
			using (var conn = (System.Data.Common.DbConnection)DbUtils.CreateConnection(connString))
			{
				await conn.OpenAsync();

				try
				{
					string cmdString = "SELECT Count(*) FROM DomainGroups WHERE DomainGroup=@DomainGroup";
					using (System.Data.Common.DbCommand cmd = conn.CreateCommand())
					{
						cmd.CommandText = cmdString;
						DbUtils.AddParameter(cmd, "@DomainGroup", domainGroup);

						int count = Convert.ToInt32(await cmd.ExecuteScalarAsync());
						return count > 0;
					}
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Renames a group in three steps, in this order: the DomainGroups row, then the folder
		/// usersRoot/old/ to usersRoot/new/, then Users.DomainGroupRenamedAsync for the user side.
		/// Each step runs only if the one before did not throw. Nothing undoes an earlier step when
		/// a later one fails.
		/// </summary>
		public static async Task RenameDomainGroupAsync(string connString, string usersRoot, string oldDomainGroup, string newDomainGroup)
		{
			using (var conn = (System.Data.Common.DbConnection)DbUtils.CreateConnection(connString))
			{
				await conn.OpenAsync();

				try
				{

					// Update the DomainGroups record
					string cmdString = "UPDATE DomainGroups SET DomainGroup=@NewDomainGroup WHERE DomainGroup=@OldDomainGroup";
					using (System.Data.Common.DbCommand cmd = conn.CreateCommand())
					{
						cmd.CommandText = cmdString;
						DbUtils.AddParameter(cmd, "@NewDomainGroup", newDomainGroup);
						DbUtils.AddParameter(cmd, "@OldDomainGroup", oldDomainGroup);
						await cmd.ExecuteNonQueryAsync();
					}

					// Rename the user directory for the domain group
					string oldFolderName = usersRoot + "/" + oldDomainGroup + "/";
					string newFolderName = usersRoot + "/" + newDomainGroup + "/";
					IOUtils.RenameDirectory(oldFolderName, newFolderName);

					// Notify to users
					await Users.DomainGroupRenamedAsync(connString, oldDomainGroup, newDomainGroup);
				}
				finally
				{
					conn.Close();
				}
			}
		}


		/// <summary>
		/// Resolves the record number to a group name through GetDomainGroupRecordAsync. It then
		/// deletes by name under the UsersPath from the server settings.
		/// </summary>
		public static async Task DeleteDomainGroupAsync( string connString, int recNo )
		{
			DomainGroupRecord dgRec = await GetDomainGroupRecordAsync( connString, recNo );

			 await DeleteDomainGroupAsync( connString, serverSettings.UsersPath, dgRec.Name );
		}


		/// <summary>
		/// Synchronous entry that waits on the async delete. Its exceptions, including the two
		/// guard messages, arrive wrapped in an AggregateException.
		/// </summary>
		public static void DeleteDomainGroup( string connString, string usersRoot, string domainGroup ) 
		{
			DeleteDomainGroupAsync(connString,usersRoot,domainGroup).Wait();
		}

		/// <summary>
		/// Deletes a group by name, together with its users and lists. The existence check runs
		/// first, so a missing "_Default" reports "does not exist", while an existing "_Default" in
		/// any letter case is refused. Users are deleted one by one, then distribution lists, then
		/// the row and the folder. Domains rows pointing at the group are not removed here;
		/// CleanUpDomainListAsync later deletes domains whose group no longer exists.
		/// </summary>
		public static async Task DeleteDomainGroupAsync(string connString, string usersRoot, string domainGroup)
		{
			// Asynchronous check if domain group exists
			if (!(await DomainGroupExistsAsync(connString, domainGroup)))
			{
				throw new Exception("Domain group \"" + domainGroup + "\" does not exist");
			}
			else if (string.Compare("_Default", domainGroup, true) == 0)
			{
				throw new Exception("\"_Default\" domain group cannot be deleted");
			}
			else
			{
				// Retrieve the principal users asynchronously
				List<string> userNames = await Users.GetPrincipalUsersAsync(connString, domainGroup);

				// Each user is deleted with its own awaited call. A failure stops the loop,
				// leaving the remaining users, the lists and the group row in place.
				foreach (string userName in userNames)
				{
					await Users.DeleteUserAsync(connString, usersRoot, userName, domainGroup);
				}
			}

			// Retrieve distribution lists asynchronously
			List<string> listNames = await DistribLists.GetDistribListsForDomainGroupAsync(connString, domainGroup);

			// Lists are removed one at a time, each awaited, before the DomainGroups row is
			// deleted.
			foreach (string listName in listNames)
			{
				await DistribLists.DeleteDistribListAsync(connString, listName, domainGroup);
			}

			// Asynchronous database operation
			using (var conn = (System.Data.Common.DbConnection)DbUtils.CreateConnection(connString))
			{
				await conn.OpenAsync();

				try
				{
					string cmdString = "DELETE FROM DomainGroups WHERE DomainGroup=@DomainGroup";

					using (System.Data.Common.DbCommand cmd = conn.CreateCommand())
					{
						cmd.CommandText = cmdString;
						DbUtils.AddParameter(cmd, "@DomainGroup", domainGroup);
						await cmd.ExecuteNonQueryAsync();
					}

					// Remove the user directory for the domain group
					string folderName = usersRoot + "/" + domainGroup + "/";
					// The folder is passed to IOUtils.WipeDirectory only when it exists, so a
					// group whose folder was never created or is already gone still deletes
					// without error.
					if (Directory.Exists(folderName))
					{
						IOUtils.WipeDirectory(folderName);
					}
				}
				finally
				{
					conn.Close();
				}
			}
		}



		/// <summary>
		/// Adds a domain to a group. The DKIM columns in Domains are set to an empty key, disabled,
		/// "simple/simple" and "rsa-sha256", and then the matching DKIM row is inserted on the same
		/// connection. The group name is written as given; nothing here checks that the group
		/// exists.
		/// </summary>
		public static void InsertDomain( string connString, string domainName, string domainGroup ) 
		{
			lock( theLock )
			{
				IDbConnection conn = DbUtils.CreateConnection( connString );
				conn.Open();

				try
				{
					// Insert Domains record
					{
						string cmdString = "INSERT INTO Domains (DomainName, DomainGroup, PrivateKey, UseDomainKeys, Canonicalization, Selector, RsaSha) VALUES (@DomainName, @DomainGroup, '', 0, 'simple/simple', '', 'rsa-sha256')";

						IDbCommand cmd = DbUtils.CreateCommand( cmdString, conn );

						DbUtils.AddParameter( cmd, "@DomainName", domainName );
						DbUtils.AddParameter( cmd, "@DomainGroup", domainGroup );

						cmd.ExecuteNonQuery();
					}
				
					// Insert default DKIM record
					InsertDefaultDomainKeysRecord( conn, domainName );
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Async twin of InsertDomain with the same defaults. The Domains row and the DKIM row are
		/// written on one connection, in that order.
		/// </summary>
		public static async Task InsertDomainAsync(string connString, string domainName, string domainGroup)
		{
			using (var conn = (System.Data.Common.DbConnection)DbUtils.CreateConnection(connString))
			{
				await conn.OpenAsync();

				try
				{
					// Insert Domains record
					string cmdString = "INSERT INTO Domains (DomainName, DomainGroup, PrivateKey, UseDomainKeys, Canonicalization, Selector, RsaSha) VALUES (@DomainName, @DomainGroup, '', 0, 'simple/simple', '', 'rsa-sha256')";
					using (System.Data.Common.DbCommand cmd = conn.CreateCommand())
					{
						cmd.CommandText = cmdString;

						// Adding parameters
						DbUtils.AddParameter(cmd, "@DomainName", domainName);
						DbUtils.AddParameter(cmd, "@DomainGroup", domainGroup);

						await cmd.ExecuteNonQueryAsync();
					}

					// Insert default DKIM record
					await InsertDefaultDomainKeysRecordAsync(conn, domainName);
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Public so callers can create the DKIM row on a connection they already hold. The record
		/// carries the domain name plus whatever defaults DomainKeysRec sets.
		/// </summary>
		public static void InsertDefaultDomainKeysRecord( IDbConnection conn, string domainName ) 
		{	
			// Create a default record (where Enabled is false)
			DomainKeysRec dkRecord = new DomainKeysRec();
			dkRecord.DomainName = domainName;
			InsertDKIMRecord( conn, dkRecord );
		}

		public static async Task InsertDefaultDomainKeysRecordAsync(System.Data.Common.DbConnection conn, string domainName)
		{
			// Create and initialize a default DomainKeysRec (where Enabled is false)
			DomainKeysRec dkRec = new DomainKeysRec()
			{
				DomainName = domainName
			};

			await InsertDKIMRecordAsync(conn, dkRec);
		}


		/// <summary>
		/// Removes every DKIM row for the domain; finding no row is not an error.
		/// </summary>
		public static void DeleteDomainKeysRecord( IDbConnection conn, string domainName ) 
		{
			string cmdString = "DELETE FROM DKIM WHERE DomainName=@DomainName";

			using( IDbCommand cmd = DbUtils.CreateCommand( cmdString, conn ) )
			{
				DbUtils.AddParameter( cmd, "@DomainName", domainName );
				cmd.ExecuteNonQuery();
			}
		}

		public static async Task DeleteDomainKeysRecordAsync(System.Data.Common.DbConnection conn, string domainName)
		{
			string cmdString = "DELETE FROM DKIM WHERE DomainName=@DomainName";

			using (System.Data.Common.DbCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = cmdString;
				DbUtils.AddParameter(cmd, "@DomainName", domainName);
				await cmd.ExecuteNonQueryAsync();
			}
		}

		

		/// <summary>
		/// Empties the whole DKIM table. Only UpdateDomainKeyRecordList calls it, right before
		/// inserting the new rows.
		/// </summary>
		private static void ClearDKIMDatabase( IDbConnection conn ) 
		{
			string cmdString = "DELETE FROM DKIM";

			using( IDbCommand cmd = DbUtils.CreateCommand( cmdString, conn ) )
			{
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Writes one DKIM row from the record's fields on the caller's connection. The statement
		/// does no existence check; UpdateDomainKeysRecAsync is the method that chooses between
		/// insert and update.
		/// </summary>
		private static void InsertDKIMRecord( IDbConnection conn, DomainKeysRec dkRec ) 
		{
			string cmdString = "INSERT INTO DKIM (DomainName,PrivateKey,Enabled,Canonicalization,Selector,RsaSha) VALUES (@DomainName,@PrivateKey,@Enabled,@Canonicalization,@Selector,@RsaSha)";

			using( IDbCommand cmd = DbUtils.CreateCommand( cmdString, conn ) )
			{
				DbUtils.AddParameter( cmd, "@DomainName", dkRec.DomainName );
				DbUtils.AddParameter( cmd, "@PrivateKey", dkRec.PrivateKey );
				DbUtils.AddParameter( cmd, "@Enabled", dkRec.Enabled );
				DbUtils.AddParameter( cmd, "@Canonicalization", dkRec.Canonicalization );
				DbUtils.AddParameter( cmd, "@Selector", dkRec.Selector );
				DbUtils.AddParameter( cmd, "@RsaSha", dkRec.RsaSha );
						
				cmd.ExecuteNonQuery();
			}
		}
		private static async Task InsertDKIMRecordAsync(System.Data.Common.DbConnection conn, DomainKeysRec dkRec)
		{
			string cmdString = "INSERT INTO DKIM (DomainName,PrivateKey,Enabled,Canonicalization,Selector,RsaSha) VALUES (@DomainName,@PrivateKey,@Enabled,@Canonicalization,@Selector,@RsaSha)";

			using (System.Data.Common.DbCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = cmdString;
				DbUtils.AddParameter(cmd, "@DomainName", dkRec.DomainName);
				DbUtils.AddParameter(cmd, "@PrivateKey", dkRec.PrivateKey);
				DbUtils.AddParameter(cmd, "@Enabled", dkRec.Enabled);
				DbUtils.AddParameter(cmd, "@Canonicalization", dkRec.Canonicalization);
				DbUtils.AddParameter(cmd, "@Selector", dkRec.Selector);
				DbUtils.AddParameter(cmd, "@RsaSha", dkRec.RsaSha);

				await cmd.ExecuteNonQueryAsync();
			}
		}

		/// <summary>
		/// Replaces the DKIM table with dkList: all rows are deleted, then one row is inserted per
		/// list entry. No transaction wraps these steps, so an exception midway leaves only the
		/// entries inserted before it. An empty list leaves the table empty.
		/// </summary>
		public static void UpdateDomainKeyRecordList( string connString, List<DomainKeysRec> dkList ) 
		{
			lock( theLock )
			{
				IDbConnection conn = DbUtils.CreateConnection( connString );
				conn.Open();

				try
				{
					// Clear the DKIM table
					ClearDKIMDatabase( conn );
				
					// Insert a new record for each domain key record in the list
					foreach( DomainKeysRec dkRec in dkList ) 
					{
						InsertDKIMRecord( conn, dkRec );
					}
		
				}
				finally
				{
					conn.Close();
				}
			}
		}
		
		/// <summary>
		/// Reads every DKIM row, in domain order. Enabled goes through Convert.ToBoolean, so a
		/// numeric column gives false for 0 and true otherwise, while a NULL throws.
		/// </summary>
		public static List<DomainKeysRec> GetDomainKeysRecords( string connString ) 
		{
			lock( theLock )
			{
				IDbConnection conn = DbUtils.CreateConnection( connString );
				conn.Open();
				
				try
				{
					List<DomainKeysRec> list = new List<DomainKeysRec>();
					
					string cmdString = "SELECT DomainName,Enabled,PrivateKey,Canonicalization,Selector,RsaSha FROM DKIM ORDER BY DomainName";

					IDbCommand cmd = DbUtils.CreateCommand( cmdString, conn );
					
					IDataReader dr = cmd.ExecuteReader();							
	
					try
					{
						while( dr.Read() )
						{
							DomainKeysRec dkRec = new DomainKeysRec();

							dkRec.DomainName = dr[ "DomainName" ].ToString().Trim();
							dkRec.Enabled = Convert.ToBoolean( dr[ "Enabled" ] );
							dkRec.PrivateKey = dr[ "PrivateKey" ].ToString().Trim();
							dkRec.Canonicalization = dr[ "Canonicalization" ].ToString().Trim();
							dkRec.Selector = dr[ "Selector" ].ToString().Trim();
							dkRec.RsaSha = dr[ "RsaSha" ].ToString().Trim();

							list.Add( dkRec );
						}

						return list;
					}
					finally
					{
						dr.Close();
					}
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Updates each record on one shared connection, without theLock. Only existing rows
		/// change: a record whose domain has no DKIM row matches nothing and is passed over
		/// silently.
		/// </summary>
		public static void UpdateDomainKeyRecords( string connString, List<DomainKeysRec> theList ) 
		{
			IDbConnection conn = DbUtils.CreateConnection( connString );
			conn.Open();

			try
			{
				foreach( DomainKeysRec dkRec in theList )
					UpdateDomainKeysRec( conn, dkRec );
				
			}
			finally
			{
				conn.Close();
			}
		}

		/// <summary>
		/// Returns the DKIM settings for one domain, or null when it has none. DomainName is copied
		/// from the argument rather than read from the row.
		/// </summary>
		public static async Task<DomainKeysRec> GetDomainKeysRecAsync(string connString, string domainName)
		{
			using (var conn = (System.Data.Common.DbConnection)DbUtils.CreateConnection(connString))
			{
				await conn.OpenAsync();

				try
				{
					string cmdString = "SELECT Enabled,PrivateKey,Canonicalization,Selector,RsaSha FROM DKIM WHERE DomainName=@DomainName";

					using (System.Data.Common.DbCommand cmd = conn.CreateCommand())
					{
						cmd.CommandText = cmdString;
						DbUtils.AddParameter(cmd, "@DomainName", domainName);

						var dr = await cmd.ExecuteReaderAsync();
						try
						{
							if (await dr.ReadAsync())
							{
								return new DomainKeysRec()
								{
									DomainName = domainName,
									Enabled = Convert.ToBoolean(dr["Enabled"]),
									PrivateKey = dr["PrivateKey"].ToString().Trim(),
									Canonicalization = dr["Canonicalization"].ToString().Trim(),
									Selector = dr["Selector"].ToString().Trim(),
									RsaSha = dr["RsaSha"].ToString().Trim()
								};
							}
							return null;
						}
						finally
						{
							dr.Close();
						}
					}
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Locked synchronous twin of GetDomainKeysRecAsync, with the same null result for a domain
		/// without a DKIM row.
		/// </summary>
		public static DomainKeysRec GetDomainKeysRec( string connString, string domainName )
		{
			lock( theLock )
			{
				IDbConnection conn = DbUtils.CreateConnection( connString );
				conn.Open();

				try
				{
					string cmdString = "SELECT Enabled,PrivateKey,Canonicalization,Selector,RsaSha FROM DKIM WHERE DomainName=@DomainName";

					IDbCommand cmd = DbUtils.CreateCommand( cmdString, conn );
				
					DbUtils.AddParameter( cmd, "@DomainName", domainName );

					IDataReader dr = cmd.ExecuteReader();
					try
					{
						if( dr.Read() )
						{
							DomainKeysRec dkRec = new DomainKeysRec();
							
							dkRec.DomainName = domainName;
							dkRec.Enabled = Convert.ToBoolean( dr[ "Enabled" ] );
							dkRec.PrivateKey = dr[ "PrivateKey" ].ToString().Trim();
							dkRec.Canonicalization = dr[ "Canonicalization" ].ToString().Trim();
							dkRec.Selector = dr[ "Selector" ].ToString().Trim();
							dkRec.RsaSha = dr[ "RsaSha" ].ToString().Trim();

							return dkRec;
						}
						else
						{
							return null;
						}
					}
					finally
					{
						dr.Close();
					}										
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Locked wrapper that runs the connection-level UPDATE and closes the connection
		/// afterwards.
		/// </summary>
		public static void UpdateDomainKeysRec( string connString, DomainKeysRec domainKeysRec ) 
		{
			lock( theLock )
			{
				IDbConnection conn = DbUtils.CreateConnection( connString );
				conn.Open();

				try
				{
					UpdateDomainKeysRec( conn, domainKeysRec );
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// UPDATE keyed by DomainName. It changes zero rows when the domain has no DKIM row, and
		/// the affected-row count is not read, so that case is not reported.
		/// </summary>
		public static void UpdateDomainKeysRec( IDbConnection conn, DomainKeysRec domainKeysRec ) 
		{
			string cmdString = "UPDATE DKIM SET Enabled=@Enabled, PrivateKey=@PrivateKey, Canonicalization=@Canonicalization, Selector=@Selector, RsaSha=@RsaSha WHERE DomainName=@DomainName";
										
			IDbCommand cmd = DbUtils.CreateCommand( cmdString, conn );
					
			DbUtils.AddParameter( cmd, "@Enabled", domainKeysRec.Enabled );
			DbUtils.AddParameter( cmd, "@PrivateKey", domainKeysRec.PrivateKey );
			DbUtils.AddParameter( cmd, "@Canonicalization", domainKeysRec.Canonicalization );
			DbUtils.AddParameter( cmd, "@Selector", domainKeysRec.Selector );
			DbUtils.AddParameter( cmd, "@RsaSha", domainKeysRec.RsaSha );
			DbUtils.AddParameter( cmd, "@DomainName", domainKeysRec.DomainName );
					
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Insert-or-update for one DKIM record. A COUNT query decides between UPDATE and INSERT,
		/// so a domain that has no DKIM row yet still ends up with one. Both statements run on the
		/// same connection, but no lock or transaction joins the check and the write.
		/// </summary>
		public static async Task UpdateDomainKeysRecAsync(string connString, DomainKeysRec dkimRec)
		{
			using (System.Data.Common.DbConnection conn = DbUtils.CreateConnection(connString))
			{
				await conn.OpenAsync();

				try
				{
					// Check if the DomainKeysRec exists in the database
					bool exists;
					using (System.Data.Common.DbCommand cmd = conn.CreateCommand())
					{
						cmd.CommandText = "SELECT COUNT(*) FROM DKIM WHERE DomainName=@DomainName";
						DbUtils.AddParameter(cmd, "@DomainName", dkimRec.DomainName);

						object obj = await cmd.ExecuteScalarAsync();
						int count = Convert.ToInt32(obj);
						exists = count > 0;
					}

					if (exists)
					{
						string cmdString = "UPDATE DKIM SET Enabled=@Enabled, PrivateKey=@PrivateKey, Canonicalization=@Canonicalization, Selector=@Selector, RsaSha=@RsaSha WHERE DomainName=@DomainName";

						using (System.Data.Common.DbCommand cmd = conn.CreateCommand())
						{
							cmd.CommandText = cmdString;

							DbUtils.AddParameter(cmd, "@Enabled", dkimRec.Enabled);
							DbUtils.AddParameter(cmd, "@PrivateKey", dkimRec.PrivateKey);
							DbUtils.AddParameter(cmd, "@Canonicalization", dkimRec.Canonicalization);
							DbUtils.AddParameter(cmd, "@Selector", dkimRec.Selector);
							DbUtils.AddParameter(cmd, "@RsaSha", dkimRec.RsaSha);
							DbUtils.AddParameter(cmd, "@DomainName", dkimRec.DomainName);

							await cmd.ExecuteNonQueryAsync();
						}
					}
					else
					{
						// Insert the record if it does not exist
						string cmdString = "INSERT INTO DKIM (DomainName,PrivateKey,Enabled,Canonicalization,Selector,RsaSha) VALUES (@DomainName,@PrivateKey,@Enabled,@Canonicalization,@Selector,@RsaSha)";

						using (System.Data.Common.DbCommand cmd = conn.CreateCommand())
						{
							cmd.CommandText = cmdString;

							DbUtils.AddParameter(cmd, "@DomainName", dkimRec.DomainName);
							DbUtils.AddParameter(cmd, "@PrivateKey", dkimRec.PrivateKey);
							DbUtils.AddParameter(cmd, "@Enabled", dkimRec.Enabled);
							DbUtils.AddParameter(cmd, "@Canonicalization", dkimRec.Canonicalization);
							DbUtils.AddParameter(cmd, "@Selector", dkimRec.Selector);
							DbUtils.AddParameter(cmd, "@RsaSha", dkimRec.RsaSha);

							await cmd.ExecuteNonQueryAsync();
						}
					}
				}
				finally
				{
					conn.Close();
				}
			}
		}


		/// <summary>
		/// Deletes Domains rows that no longer belong to an existing group. Each domain goes
		/// through the full lookup; a result of "", or a group name missing from DomainGroups,
		/// leads to DeleteDomainAsync, which also drops the DKIM row. Example: after group "Sales"
		/// is deleted, a domain still stored with group "Sales" resolves to "Sales", the existence
		/// check fails, and the domain is removed.
		/// </summary>
		public static async Task CleanUpDomainListAsync(string connString)
		{
			// The domain list is read synchronously under theLock and fully collected before any
			// delete runs, so deletions do not disturb the iteration.
			var list = GetDomainList(connString);

			foreach (var domainName in list)
			{
				string domainGroup = await GetDomainGroupByDomainNameAsync(connString, domainName);

				if (domainGroup == "" || !await DomainGroupExistsAsync(connString, domainGroup))
					await DeleteDomainAsync(connString, domainName);
			}
		}


		/// <summary>
		/// Every domain name, sorted and trimmed, read under theLock. An empty table gives an empty
		/// list.
		/// </summary>
		public static List<string> GetDomainList( string connString ) 
		{
			lock( theLock )
			{
				List<string> domainList = new List<string>();

				IDbConnection conn = DbUtils.CreateConnection( connString );
				conn.Open();

				try
				{
					string cmdString = "SELECT DomainName FROM Domains ORDER BY DomainName";

					IDbCommand cmd = DbUtils.CreateCommand( cmdString, conn );
					
					IDataReader dr = cmd.ExecuteReader();							
	
					try
					{
						while( dr.Read() )
						{
							domainList.Add( dr[ "DomainName" ].ToString().Trim() );
						}
					}
					finally
					{
						dr.Close();
					}

					return domainList;
				}
				finally
				{
					conn.Close();
				}
			}
		}

		public static async Task<List<string>> GetDomainListAsync(string connString)
		{
			var domainList = new List<string>();

			using (var conn = (System.Data.Common.DbConnection)DbUtils.CreateConnection(connString))
			{
				await conn.OpenAsync();

				try
				{
					string cmdString = "SELECT DomainName FROM Domains ORDER BY DomainName";

					using (var cmd = conn.CreateCommand())
					{
						cmd.CommandText = cmdString;
						var dr = await cmd.ExecuteReaderAsync();

						try
						{
							while (await dr.ReadAsync())
							{
								domainList.Add(dr["DomainName"].ToString().Trim());
							}
						}
						finally
						{
							dr.Close();
						}
					}

					return domainList;
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Case-insensitive membership test done in memory. Every domain name is loaded and
		/// compared using the current culture's case rules, so the cost grows with the size of the
		/// Domains table.
		/// </summary>
		public static async Task<bool> DomainExistsAsync(string connString, string domain)
		{
			var domainList = await GetDomainListAsync(connString);

			foreach (var domainName in domainList)
			{
				if (string.Compare(domainName, domain, true) == 0)
				{
					return true;
				}
			}

			return false;
		}


		/// <summary>
		/// Reassigns a domain by name. The group name is written as given, and a domain that
		/// matches no row passes without error.
		/// </summary>
		public static async Task MoveDomainToDomainGroupAsync(string connString, string domainName, string domainGroup) 
		{
			using (var conn = (System.Data.Common.DbConnection)DbUtils.CreateConnection(connString))
			{
				await conn.OpenAsync();

				try
				{
					string cmdString = "UPDATE Domains SET DomainGroup=@DomainGroup WHERE DomainName=@DomainName";
					using (var cmd = conn.CreateCommand())
					{
						cmd.CommandText = cmdString;

						DbUtils.AddParameter(cmd, "@DomainGroup", domainGroup);
						DbUtils.AddParameter(cmd, "@DomainName", domainName);

						await cmd.ExecuteNonQueryAsync();
					}
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Renames the Domains row only. The DKIM row, keyed by the same domain name, is not
		/// touched by this method.
		/// </summary>
		public static async Task UpdateDomainAsync(string connString, string oldDomainName, string newDomainName)
		{
			using (var conn = (System.Data.Common.DbConnection)DbUtils.CreateConnection(connString))
			{
				await conn.OpenAsync();

				try
				{
					string cmdString = "UPDATE Domains SET DomainName=@NewDomainName WHERE DomainName=@OldDomainName";
					using (var cmd = conn.CreateCommand())
					{
						cmd.CommandText = cmdString;

						DbUtils.AddParameter(cmd, "@NewDomainName", newDomainName);
						DbUtils.AddParameter(cmd, "@OldDomainName", oldDomainName);

						await cmd.ExecuteNonQueryAsync();
					}
				}
				finally
				{
					conn.Close();
				}
			}
		}


		/// <summary>
		/// Deletes the Domains row, then the DKIM row, on one connection. The second delete runs
		/// only if the first did not throw.
		/// </summary>
		public static async Task DeleteDomainAsync(string connString, string domainName)
		{
			using (var conn = (System.Data.Common.DbConnection)DbUtils.CreateConnection(connString))
			{
				await conn.OpenAsync();

				try
				{
					// Delete the Domains record
					string cmdString = "DELETE FROM Domains WHERE DomainName=@DomainName";

					using (var cmd = conn.CreateCommand())
					{
						cmd.CommandText = cmdString;
						DbUtils.AddParameter(cmd, "@DomainName", domainName);

						await cmd.ExecuteNonQueryAsync();
						await DeleteDomainKeysRecordAsync(conn, domainName);
					}
				}
				finally
				{
					conn.Close();
				}
			}
		}


		/// <summary>
		/// Locked synchronous twin of DeleteDomainAsync, with the same Domains-then-DKIM order.
		/// </summary>
		public static void DeleteDomain( string connString, string domainName )
		{
			lock( theLock )
			{
				IDbConnection conn = DbUtils.CreateConnection( connString );
				conn.Open();

				try
				{
					// Delete the Domains record
					{
						string cmdString = "DELETE FROM Domains WHERE DomainName=@DomainName";

						IDbCommand cmd = DbUtils.CreateCommand( cmdString, conn );

						DbUtils.AddParameter( cmd, "@DomainName", domainName );

						cmd.ExecuteNonQuery();
					}
					
					DeleteDomainKeysRecord( conn, domainName );
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Maps one DomainGroups row to a DomainGroupRecord, or returns null for an unknown RecNo.
		/// Text columns are trimmed. Numeric columns go through Convert.ToInt32, which throws on
		/// NULL. RecNo is copied from the argument.
		/// </summary>
		private static async Task<DomainGroupRecord> GetDomainGroupRecordAsync(System.Data.Common.DbConnection conn, int recNo)
		{
			string cmdString = "SELECT DomainGroup,CatchAllAccount,BroadcastAccount,Quota,MaxUsers,MaxDistribLists,LocalHost,BindIp,BouncesFrom,SmtpGreeting,GlobalTextFilters,GlobalAttachmentFilters,ClamAntivirus,Spf,Greylisting,ReversePtr,Dnsbl,AddressVerification,GeoIp,CertSerialNumber,CertData FROM DomainGroups WHERE RecNo=@RecNo";
			using (var cmd = conn.CreateCommand())
			{
				cmd.CommandText = cmdString;
				DbUtils.AddParameter(cmd, "@RecNo", recNo);
				var dr = await cmd.ExecuteReaderAsync();
				try
				{
					if (await dr.ReadAsync())
					{
						DomainGroupRecord dgRecord = new DomainGroupRecord();

						dgRecord.RecNo = recNo;
						dgRecord.Name = dr["DomainGroup"].ToString().Trim();
						dgRecord.CatchAllAccount = dr["CatchAllAccount"].ToString().Trim();
						dgRecord.BroadcastAccount = dr["BroadcastAccount"].ToString().Trim();
						dgRecord.Quota = Convert.ToInt32(dr["Quota"]);
						dgRecord.MaxUsers = Convert.ToInt32(dr["MaxUsers"]);
						dgRecord.MaxDistribLists = Convert.ToInt32(dr["MaxDistribLists"]);
						dgRecord.LocalHost = dr["LocalHost"].ToString().Trim();

						// BindIp is adjusted for display: '' becomes "Any Available", and so does
						// an address that NetUtils.IpAddressBelongsToUs rejects. Because updates
						// store "Any Available" as '', reading a record and saving it unchanged
						// replaces such a stored address with ''.
						string bindIp = dr["BindIp"].ToString().Trim();
						if (string.IsNullOrEmpty(bindIp))
						{
							dgRecord.BindIp = "Any Available";
						}
						else
						{
							dgRecord.BindIp = bindIp;
							if (!NetUtils.IpAddressBelongsToUs(dgRecord.BindIp))
							{
								dgRecord.BindIp = "Any Available";
							}
						}

						dgRecord.BouncesFrom = dr["BouncesFrom"].ToString().Trim();
						dgRecord.SmtpGreeting = dr["SmtpGreeting"].ToString().Trim();
						dgRecord.GlobalTextFilters = Convert.ToInt32(dr["GlobalTextFilters"]);
						dgRecord.GlobalAttachmentFilters = Convert.ToInt32(dr["GlobalAttachmentFilters"]);
						dgRecord.ClamAntivirus = Convert.ToInt32(dr["ClamAntivirus"]);
						dgRecord.Spf = Convert.ToInt32(dr["Spf"]);
						dgRecord.Greylisting = Convert.ToInt32(dr["Greylisting"]);
						dgRecord.ReversePtr = Convert.ToInt32(dr["ReversePtr"]);
						dgRecord.Dnsbl = Convert.ToInt32(dr["Dnsbl"]);
						dgRecord.AddressVerification = Convert.ToInt32(dr["AddressVerification"]);
						dgRecord.GeoIp = Convert.ToInt32(dr["GeoIp"]);
						dgRecord.CertSerialNumber = dr["CertSerialNumber"].ToString().Trim();
						dgRecord.CertData = dr["CertData"].ToString().Trim();

						return dgRecord;
					}
					return null;
				}
				finally
				{
					dr.Close();
				}
			}
		}

		/// <summary>
		/// Synchronous twin of the async mapper, with the same BindIp handling. It is used by the
		/// locked wrappers and by GetDomainGroupByBindAddress.
		/// </summary>
		private static DomainGroupRecord GetDomainGroupRecord( IDbConnection conn, int recNo )
		{ 
			string cmdString = "SELECT DomainGroup,CatchAllAccount,BroadcastAccount,Quota,MaxUsers,MaxDistribLists,LocalHost,BindIp,BouncesFrom,SmtpGreeting,GlobalTextFilters,GlobalAttachmentFilters,ClamAntivirus,Spf,Greylisting,ReversePtr,Dnsbl,AddressVerification,GeoIp,CertSerialNumber,CertData FROM DomainGroups WHERE RecNo=@RecNo";

			IDbCommand cmd = DbUtils.CreateCommand( cmdString, conn );
					
			DbUtils.AddParameter( cmd, "@RecNo", recNo );
					
			IDataReader dr = cmd.ExecuteReader();
			try
			{
				if( dr.Read() )
				{
					DomainGroupRecord dgRecord = new DomainGroupRecord();

					dgRecord.RecNo = recNo;
					dgRecord.Name = dr[ "DomainGroup" ].ToString().Trim();
					dgRecord.CatchAllAccount = dr[ "CatchAllAccount" ].ToString().Trim();
					dgRecord.BroadcastAccount = dr[ "BroadcastAccount" ].ToString().Trim();
					dgRecord.Quota = Convert.ToInt32( dr[ "Quota" ] );
					dgRecord.MaxUsers = Convert.ToInt32( dr[ "MaxUsers" ] );
					dgRecord.MaxDistribLists = Convert.ToInt32( dr[ "MaxDistribLists" ] );
					dgRecord.LocalHost = dr[ "LocalHost" ].ToString().Trim();

					string bindIp = dr[ "BindIp" ].ToString().Trim();
					if( String.IsNullOrEmpty( bindIp ) )
					{
						dgRecord.BindIp = "Any Available";
					}
					else
					{
						dgRecord.BindIp = bindIp;

						// Validate the BindIp
						if( !NetUtils.IpAddressBelongsToUs( dgRecord.BindIp ) ) 
						{
							dgRecord.BindIp = "Any Available";
						}
					}

					dgRecord.BouncesFrom = dr[ "BouncesFrom" ].ToString().Trim();
					dgRecord.SmtpGreeting = dr[ "SmtpGreeting" ].ToString().Trim();
					dgRecord.GlobalTextFilters = Convert.ToInt32( dr[ "GlobalTextFilters" ] );
					dgRecord.GlobalAttachmentFilters = Convert.ToInt32( dr[ "GlobalAttachmentFilters" ] );
					dgRecord.ClamAntivirus = Convert.ToInt32( dr[ "ClamAntivirus" ] );
					dgRecord.Spf = Convert.ToInt32( dr[ "Spf" ] );
					dgRecord.Greylisting = Convert.ToInt32( dr[ "Greylisting" ] );
					dgRecord.ReversePtr = Convert.ToInt32( dr[ "ReversePtr" ] );
					dgRecord.Dnsbl = Convert.ToInt32( dr[ "Dnsbl" ] );
					dgRecord.AddressVerification = Convert.ToInt32( dr[ "AddressVerification" ] );
					dgRecord.GeoIp = Convert.ToInt32( dr[ "GeoIp" ] );
					dgRecord.CertSerialNumber = dr[ "CertSerialNumber" ].ToString().Trim();
					dgRecord.CertData = dr[ "CertData" ].ToString().Trim();

					return dgRecord;
				}
				else
				{
					return null;
				}
			}
			finally
			{
				dr.Close();
			}
		}

		/// <summary>
		/// Locked wrapper that opens and closes its own connection around the mapper.
		/// </summary>
		public static DomainGroupRecord GetDomainGroupRecord( string connString, int recNo )
		{
			lock( theLock )
			{
				IDbConnection conn = DbUtils.CreateConnection( connString );
				conn.Open();

				try
				{
					return GetDomainGroupRecord( conn, recNo );
				}
				finally
				{
					conn.Close();
				}
			}
		}

		public static async Task<DomainGroupRecord> GetDomainGroupRecordAsync(string connString, int recNo)
		{
			using (var conn = (System.Data.Common.DbConnection)DbUtils.CreateConnection(connString))
			{
				await conn.OpenAsync();

				try
				{
					return await GetDomainGroupRecordAsync(conn, recNo);
				}
				finally
				{
					conn.Close();
				}
			}
		}
		
		
		/// <summary>
		/// Looks up the group by name, then by record number, on one connection. An unknown name
		/// yields RecNo -1, and the second query then returns null unless some row has RecNo -1.
		/// The nested GetDomainGroupRecNo takes theLock again, which works because the lock is
		/// reentrant.
		/// </summary>
		public static DomainGroupRecord GetDomainGroupRecord( string connString, string name )
		{
			lock( theLock )
			{
				System.Data.Common.DbConnection conn = DbUtils.CreateConnection( connString );
				conn.Open();

				try
				{
					int recNo = GetDomainGroupRecNo( conn, name );
					return GetDomainGroupRecord( conn, recNo );
				}
				finally
				{
					conn.Close();
				}
			}
		}


		/// <summary>
		/// Writes every column of the record, selected by RecNo, including the group name. Renaming
		/// through this method changes only the row, not the folder or the users, unlike
		/// RenameDomainGroupAsync.
		/// </summary>
		public static void UpdateDomainGroupRecord( string connString, DomainGroupRecord dgRecord ) 
		{
			lock( theLock )
			{
				IDbConnection conn = DbUtils.CreateConnection( connString );
				conn.Open();

				try
				{
					// Update a DomainGroups record
					{
						string cmdString = "UPDATE DomainGroups SET DomainGroup=@Name,CatchAllAccount=@CatchAllAccount,BroadcastAccount=@BroadcastAccount,Quota=@Quota,MaxUsers=@MaxUsers,MaxDistribLists=@MaxDistribLists,LocalHost=@LocalHost,BindIp=@BindIp,BouncesFrom=@BouncesFrom,SmtpGreeting=@SmtpGreeting,GlobalTextFilters=@GlobalTextFilters,GlobalAttachmentFilters=@GlobalAttachmentFilters,ClamAntivirus=@ClamAntivirus,Spf=@Spf,Greylisting=@Greylisting,ReversePtr=@ReversePtr,Dnsbl=@Dnsbl,AddressVerification=@AddressVerification,GeoIp=@GeoIp,CertSerialNumber=@CertSerialNumber,CertData=@CertData  WHERE RecNo=@RecNo";
					
						IDbCommand cmd = DbUtils.CreateCommand( cmdString, conn );
				
						DbUtils.AddParameter( cmd, "@Name", dgRecord.Name );
						DbUtils.AddParameter( cmd, "@CatchAllAccount", dgRecord.CatchAllAccount );
						DbUtils.AddParameter( cmd, "@BroadcastAccount", dgRecord.BroadcastAccount );
						DbUtils.AddParameter( cmd, "@RecNo", dgRecord.RecNo );
						DbUtils.AddParameter( cmd, "@Quota", dgRecord.Quota );
						DbUtils.AddParameter( cmd, "@MaxUsers", dgRecord.MaxUsers );
						DbUtils.AddParameter( cmd, "@MaxDistribLists", dgRecord.MaxDistribLists );
						DbUtils.AddParameter( cmd, "@LocalHost", dgRecord.LocalHost );
						// The display value "Any Available" is turned back into '' before storing,
						// the reverse of the mapping in GetDomainGroupRecord.
						if( String.Compare( dgRecord.BindIp, "Any Available", true ) == 0 )
							DbUtils.AddParameter( cmd, "@BindIp", "" );
						else
							DbUtils.AddParameter( cmd, "@BindIp", dgRecord.BindIp );
						DbUtils.AddParameter( cmd, "@BouncesFrom", dgRecord.BouncesFrom );
						DbUtils.AddParameter( cmd, "@SmtpGreeting", dgRecord.SmtpGreeting );
						DbUtils.AddParameter( cmd, "@GlobalTextFilters", dgRecord.GlobalTextFilters );
						DbUtils.AddParameter( cmd, "@GlobalAttachmentFilters", dgRecord.GlobalAttachmentFilters );
						DbUtils.AddParameter( cmd, "@ClamAntivirus", dgRecord.ClamAntivirus );
						DbUtils.AddParameter( cmd, "@Spf", dgRecord.Spf );
						DbUtils.AddParameter( cmd, "@Greylisting", dgRecord.Greylisting );
						DbUtils.AddParameter( cmd, "@ReversePtr", dgRecord.ReversePtr );
						DbUtils.AddParameter( cmd, "@Dnsbl", dgRecord.Dnsbl );
						DbUtils.AddParameter( cmd, "@AddressVerification", dgRecord.AddressVerification );
						DbUtils.AddParameter( cmd, "@GeoIp", dgRecord.GeoIp );
						DbUtils.AddParameter( cmd, "@CertSerialNumber", dgRecord.CertSerialNumber );
						DbUtils.AddParameter( cmd, "@CertData", dgRecord.CertData );
								
						cmd.ExecuteNonQuery();
					}				
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Async twin of UpdateDomainGroupRecord, with the same column list and BindIp mapping; it
		/// takes no lock.
		/// </summary>
		public static async Task UpdateDomainGroupRecordAsync(string connString, DomainGroupRecord dgRecord)
		{
			using (var conn = (System.Data.Common.DbConnection)DbUtils.CreateConnection(connString))
			{
				await conn.OpenAsync();

				try
				{
					// Update a DomainGroups record
					string cmdString = "UPDATE DomainGroups SET DomainGroup=@Name,CatchAllAccount=@CatchAllAccount,BroadcastAccount=@BroadcastAccount,Quota=@Quota,MaxUsers=@MaxUsers,MaxDistribLists=@MaxDistribLists,LocalHost=@LocalHost,BindIp=@BindIp,BouncesFrom=@BouncesFrom,SmtpGreeting=@SmtpGreeting,GlobalTextFilters=@GlobalTextFilters,GlobalAttachmentFilters=@GlobalAttachmentFilters,ClamAntivirus=@ClamAntivirus,Spf=@Spf,Greylisting=@Greylisting,ReversePtr=@ReversePtr,Dnsbl=@Dnsbl,AddressVerification=@AddressVerification,GeoIp=@GeoIp,CertSerialNumber=@CertSerialNumber,CertData=@CertData  WHERE RecNo=@RecNo";

					using (var cmd = conn.CreateCommand())
					{
						cmd.CommandText = cmdString;

						// Adding parameters
						DbUtils.AddParameter(cmd, "@Name", dgRecord.Name);
						DbUtils.AddParameter(cmd, "@CatchAllAccount", dgRecord.CatchAllAccount);
						DbUtils.AddParameter(cmd, "@BroadcastAccount", dgRecord.BroadcastAccount);
						DbUtils.AddParameter(cmd, "@RecNo", dgRecord.RecNo);
						DbUtils.AddParameter(cmd, "@Quota", dgRecord.Quota);
						DbUtils.AddParameter(cmd, "@MaxUsers", dgRecord.MaxUsers);
						DbUtils.AddParameter(cmd, "@MaxDistribLists", dgRecord.MaxDistribLists);
						DbUtils.AddParameter(cmd, "@LocalHost", dgRecord.LocalHost);

						if (string.Compare(dgRecord.BindIp, "Any Available", true) == 0)
							DbUtils.AddParameter(cmd, "@BindIp", "");
						else
							DbUtils.AddParameter(cmd, "@BindIp", dgRecord.BindIp);

						DbUtils.AddParameter(cmd, "@BouncesFrom", dgRecord.BouncesFrom);
						DbUtils.AddParameter(cmd, "@SmtpGreeting", dgRecord.SmtpGreeting);
						DbUtils.AddParameter(cmd, "@GlobalTextFilters", dgRecord.GlobalTextFilters);
						DbUtils.AddParameter(cmd, "@GlobalAttachmentFilters", dgRecord.GlobalAttachmentFilters);
						DbUtils.AddParameter(cmd, "@ClamAntivirus", dgRecord.ClamAntivirus);
						DbUtils.AddParameter(cmd, "@Spf", dgRecord.Spf);
						DbUtils.AddParameter(cmd, "@Greylisting", dgRecord.Greylisting);
						DbUtils.AddParameter(cmd, "@ReversePtr", dgRecord.ReversePtr);
						DbUtils.AddParameter(cmd, "@Dnsbl", dgRecord.Dnsbl);
						DbUtils.AddParameter(cmd, "@AddressVerification", dgRecord.AddressVerification);
						DbUtils.AddParameter(cmd, "@GeoIp", dgRecord.GeoIp);
						DbUtils.AddParameter(cmd, "@CertSerialNumber", dgRecord.CertSerialNumber);
						DbUtils.AddParameter(cmd, "@CertData", dgRecord.CertData);

						await cmd.ExecuteNonQueryAsync();
					}
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Changes only the name of the group with dgRecord.RecNo. Domains rows, folders and all
		/// other columns are left as they are.
		/// </summary>
		public static async Task UpdateWebDomainGroupAsync(string connString, WebDomainGroup dgRecord)
		{
			using( var conn = (System.Data.Common.DbConnection)DbUtils.CreateConnection(connString) ) {
				await conn.OpenAsync();

				try
				{
					// Update a DomainGroups record
					string cmdString = "UPDATE DomainGroups SET DomainGroup=@Name WHERE RecNo=@RecNo";

					using(System.Data.Common.DbCommand cmd = conn.CreateCommand()) {
						cmd.CommandText = cmdString;
						DbUtils.AddParameter( cmd, "@Name", dgRecord.Name );
						DbUtils.AddParameter( cmd, "@RecNo", dgRecord.RecNo );

						await cmd.ExecuteNonQueryAsync();
					}

				}
				finally
				{
					conn.Close();
				}
			}
		}

		

		/// <summary>
		/// Locked wrapper; -1 is returned for a name that has no row.
		/// </summary>
		public static int GetDomainGroupRecNo( string connString, string name )
		{
			lock( theLock )
			{
				System.Data.Common.DbConnection conn = DbUtils.CreateConnection( connString );
				conn.Open();

				try
				{
					return GetDomainGroupRecNo( conn, name );
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Async wrapper that opens its own connection for the record-number lookup.
		/// </summary>
		public static async Task<int> GetDomainGroupRecNoAsync(string connString, string name)
		{
			using (var conn = (System.Data.Common.DbConnection)DbUtils.CreateConnection(connString))
			{
				await conn.OpenAsync();
				try
				{
					return await GetDomainGroupRecNoAsync(conn, name);
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Takes theLock even when the caller already holds it, as GetCachAllUserName does;
		/// reentrancy makes that second acquisition succeed.
		/// </summary>
		public static int GetDomainGroupRecNo( System.Data.Common.DbConnection conn, string name )
		{
			lock( theLock )
			{
				string cmdString = "SELECT RecNo FROM DomainGroups WHERE DomainGroup=@Name";

				IDbCommand cmd = DbUtils.CreateCommand( cmdString, conn );
					
				DbUtils.AddParameter( cmd, "@Name", name );
					
				object recNoObject = cmd.ExecuteScalar();
					
				// A null scalar (no row) and DBNull (a row with a NULL RecNo) both map to -1,
				// which callers test with recNo > -1.
				if( recNoObject != null && recNoObject != System.DBNull.Value )					
					return Convert.ToInt32( recNoObject );
				else
					return -1;
			}
		}

		/// <summary>
		/// Async twin with the same -1 convention, taking no lock.
		/// </summary>
		public static async Task<int> GetDomainGroupRecNoAsync(System.Data.Common.DbConnection conn, string name)
		{
			string cmdString = "SELECT RecNo FROM DomainGroups WHERE DomainGroup=@Name";

			using (var cmd = conn.CreateCommand())
			{
				cmd.CommandText = cmdString;

				DbUtils.AddParameter(cmd, "@Name", name);

				object recNoObject = await cmd.ExecuteScalarAsync();

				if (recNoObject != null && recNoObject != DBNull.Value)
					return Convert.ToInt32(recNoObject);
				else
					return -1;
			}
		}


		/// <summary>
		/// Returns the group's catch-all account only if that user still exists. A stale name, one
		/// for which Users.GetUserRecNo returns -1, is cleared in the stored record and null is
		/// returned, so the read repairs the record as a side effect. An unknown group or an empty
		/// setting also gives null.
		/// </summary>
		public static string GetCachAllUserName( string connString, string domainGroup )
		{
			lock( theLock )
			{
				int recNo = GetDomainGroupRecNo( connString, domainGroup );

				if( recNo > -1 )
				{
					DomainGroupRecord dgRecord = GetDomainGroupRecord( connString, recNo );

					if( !string.IsNullOrEmpty( dgRecord.CatchAllAccount ) )
					{
						int userRecNo = Users.GetUserRecNo( connString, dgRecord.CatchAllAccount, domainGroup );

						if( userRecNo != -1 )
						{
							return dgRecord.CatchAllAccount;
						}
						else
						{
							// Clearing the field and saving the whole record goes through
							// UpdateDomainGroupRecord, which also rewrites BindIp as the mapper
							// returned it.
							dgRecord.CatchAllAccount = "";
							UpdateDomainGroupRecord( connString, dgRecord );
							return null;
						}
					}
					else
					{
						return null;
					}					
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Async variant with the same repair rule. The user check and the write call the
		/// synchronous Users.GetUserRecNo and UpdateDomainGroupRecord; the latter takes theLock.
		/// </summary>
		public static async Task<string> GetCatchAllUserNameAsync(string connString, string domainGroup)
		{
			int recNo = await GetDomainGroupRecNoAsync(connString, domainGroup);

			if (recNo > -1)
			{
				DomainGroupRecord dgRecord = await GetDomainGroupRecordAsync(connString, recNo);

				if (!string.IsNullOrEmpty(dgRecord.CatchAllAccount))
				{
					int userRecNo = Users.GetUserRecNo(connString, dgRecord.CatchAllAccount, domainGroup);

					if (userRecNo != -1)
					{
						return dgRecord.CatchAllAccount;
					}
					else
					{
						dgRecord.CatchAllAccount = "";
						UpdateDomainGroupRecord(connString, dgRecord);
						return null;
					}
				}
				else
				{
					return null;
				}
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Unlike the catch-all lookup, the broadcast account is returned as stored, with no check
		/// that the user exists; an unknown group or an empty setting gives null.
		/// </summary>
		public static string GetBroadcastUserName( string connString, string domainGroup )
		{
			lock( theLock )
			{
				int recNo = GetDomainGroupRecNo( connString, domainGroup );

				if( recNo > -1 )
				{
					DomainGroupRecord dgRecord = GetDomainGroupRecord( connString, recNo );

					if( !string.IsNullOrEmpty( dgRecord.BroadcastAccount ) )
					{
						return dgRecord.BroadcastAccount;
					}
					else
					{
						return null;
					}
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Only the record read is awaited here; the record number comes from the synchronous,
		/// locking GetDomainGroupRecNo.
		/// </summary>
		public static async Task<string> GetBroadcastUserNameAsync(string connString, string domainGroup)
		{
			int recNo = GetDomainGroupRecNo(connString, domainGroup);

			if (recNo > -1)
			{
				DomainGroupRecord dgRecord = await GetDomainGroupRecordAsync(connString, recNo);

				if (!string.IsNullOrEmpty(dgRecord.BroadcastAccount))
				{
					return dgRecord.BroadcastAccount;
				}
			}

			return null;
		}

		/// <summary>
		/// Convert.ToInt32 turns a missing row (a null scalar) into 0, so an unknown group reports
		/// a quota of 0. A NULL Quota column throws instead.
		/// </summary>
		public static int GetQuotaForDomainGroup( string connString, string domainGroup )
		{
			lock( theLock )
			{
				IDbConnection conn = DbUtils.CreateConnection( connString );
				conn.Open();

				try
				{
					string cmdString = "SELECT Quota FROM DomainGroups WHERE DomainGroup=@DomainGroup";
				
					IDbCommand cmd = DbUtils.CreateCommand( cmdString, conn );

					DbUtils.AddParameter( cmd, "@DomainGroup", domainGroup );

					return Convert.ToInt32( cmd.ExecuteScalar() );
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Locked wrapper that supplies its own connection to the overload below.
		/// </summary>
		public static int GetMaxUsersForDomainGroup( string connString, string domainGroup ) 
		{
			lock( theLock )
			{
				IDbConnection conn = DbUtils.CreateConnection( connString );
				conn.Open();

				try
				{
					return GetMaxUsersForDomainGroup( conn, domainGroup );
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// A stored 0 is reported as Int16.MaxValue, 32767. Example: a stored 0, or an unknown
		/// group whose null scalar converts to 0, returns 32767; a stored 50 returns 50.
		/// </summary>
		public static int GetMaxUsersForDomainGroup( IDbConnection conn, string domainGroup ) 
		{			
			string cmdString = "SELECT MaxUsers FROM DomainGroups WHERE DomainGroup=@DomainGroup";

			IDbCommand cmd = DbUtils.CreateCommand( cmdString, conn );
					
			DbUtils.AddParameter( cmd, "@DomainGroup", domainGroup );
					
			int maxUsers = Convert.ToInt32( cmd.ExecuteScalar() );
			return maxUsers == 0 ? Int16.MaxValue : maxUsers;
		}

		/// <summary>
		/// Async twin with the same 0-to-32767 mapping, using short.MaxValue, which is the same
		/// value as Int16.MaxValue.
		/// </summary>
		public static async Task<int> GetMaxUsersForDomainGroupAsync(System.Data.Common.DbConnection conn, string domainGroup)
		{
			string cmdString = "SELECT MaxUsers FROM DomainGroups WHERE DomainGroup=@DomainGroup";

			using (System.Data.Common.DbCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = cmdString;

				DbUtils.AddParameter(cmd, "@DomainGroup", domainGroup);

				int maxUsers = Convert.ToInt32(await cmd.ExecuteScalarAsync());
				return maxUsers == 0 ? short.MaxValue : maxUsers;
			}
		}

		public static void GetDomainGroupUse( string connString, string domainGroup, ref int mbUsed, ref int usersUsed )
		{
			mbUsed = 0;
			usersUsed = 0;
		}

		/// <summary>
		/// Locked wrapper that supplies its own connection to the overload below.
		/// </summary>
		public static int GetMaxDistribListsForDomainGroup( string connString, string domainGroup )
		{
			lock( theLock )
			{
				IDbConnection conn = DbUtils.CreateConnection( connString );
				conn.Open();

				try
				{
					return GetMaxDistribListsForDomainGroup( conn, domainGroup );
				}
				finally
				{
					conn.Close();
				}
			}
		}
		

		/// <summary>
		/// Unlike MaxUsers, a stored 0 is returned unchanged here, and an unknown group also gives
		/// 0.
		/// </summary>
		public static int GetMaxDistribListsForDomainGroup( IDbConnection conn, string domainGroup )
		{
			string cmdString = "SELECT MaxDistribLists FROM DomainGroups WHERE DomainGroup=@DomainGroup";

			IDbCommand cmd = DbUtils.CreateCommand( cmdString, conn );
					
			DbUtils.AddParameter( cmd, "@DomainGroup", domainGroup );
					
			return Convert.ToInt32( cmd.ExecuteScalar() );
		}

		

	}
}

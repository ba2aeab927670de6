using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Net.Sockets;
using Galranex.Internet;
using Galranex.MailServer.Db;

namespace Galranex.MailServer.SmtpPlugins
{
	public class DnsblItem
	{
		/// <summary>
		/// -1 marks an entry that was not read from the database.
		/// </summary>
		private int recNo = -1;

		private string lookupDomain;
		private string answer;
		private bool useTxtRecords;
		private bool enabled;

		public int RecNo
		{
			get
			{
				return recNo;
			}
			set
			{
				recNo = value;
			}
		}

		public string LookupDomain
		{
			get
			{
				return lookupDomain;
			}
			set
			{
				lookupDomain = value;
			}
		}

		public string Answer
		{
			get
			{
				return answer;
			}
			set
			{
				answer = value;
			}
		}

		public bool UseTxtRecords
		{
			get
			{
				return useTxtRecords;
			}
			set
			{
				useTxtRecords = value;
			}
		}

		public bool Enabled
		{
			get
			{
				return enabled;
			}
			set
			{
				enabled = value;
			}
		}

		public DnsblItem(int recNo, string lookupDomain, string answer, bool useTxtRecords, bool enabled)
		{
			this.recNo = recNo;
			this.lookupDomain = lookupDomain;
			this.answer = answer;
			this.useTxtRecords = useTxtRecords;
			this.enabled = enabled;
		}

		public DnsblItem()
		{
		}

		#region Public Methods

		/// <summary>
		/// Check if the peer ip address is a match for this entry
		/// </summary>
		public bool IsMatch(string peer, string dnsServer, ref string theAnswer)
		{
			// Make the domain to check 
			string domainToCheck = MakeDomainToCheck(peer);
			
			// Check if the DNS server returns a valid answer for the domain
			bool isMatch = CheckDomain(domainToCheck);

			// if there is a match
			if (isMatch)
			{
				// if there is a DNS server and the record supports txt records
				if (!String.IsNullOrEmpty(dnsServer) && useTxtRecords)
				{
					// Try to use the TXT records to format the answer
					try
					{
						// The resolver may return the full queried name, e.g. "text.bl.example."
						// for lookupDomain "bl.example". Cutting the domain length plus 2 (the
						// leading and trailing dots) gives 16 - 10 - 2 = 4, which leaves "text".
						theAnswer = GetTxtRecord(dnsServer, domainToCheck);

						// The fact that we ask for a txt record may result in the answer
						// of this procedure having a domain name added to it ...
						// We want to strip off provided this is the case
						if (theAnswer.ToLower().EndsWith(lookupDomain.ToLower() + "."))
							theAnswer = theAnswer.Substring(0, theAnswer.Length - lookupDomain.Length - 2);
					} 
					catch
					{
						// Use the basic answer
						theAnswer = answer;
					}
				}
				else
					// Use the basic answer
					theAnswer = answer;

				// Replace any 127.0.0.2 answers with the stringified IP address
				theAnswer = theAnswer.Replace("127.0.0.2", peer);
			}

			// theAnswer is assigned only on a match, so on a miss the caller's value is left
			// unchanged.
			return isMatch;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Gets the TXT record for the supplied domain
		/// </summary>
		private string GetTxtRecord(string dnsServer, string domainToCheck)
		{
			// A system-wide named mutex lets only one TXT lookup run at a time, even across
			// processes. If it can't be taken within 500 ms, the basic answer is used instead of
			// waiting longer.
			System.Threading.Mutex resolverMutex = new System.Threading.Mutex(false, "DnsResolverMutex");
			try
			{
				if (resolverMutex.WaitOne(500, false))
				{
					try
					{
						// Create the resolver
						Resolver theResolver = new Resolver(dnsServer);

						// Get the answer
						try
						{
							System.Collections.Generic.List<TXTRecord> theResult = theResolver.TXTResolve(domainToCheck, 2000);
							// Only the first TXT record is used, and an empty result falls back to
							// the configured answer.
							if (theResult.Count > 0)
								return theResult[0].Record;
							else
								return answer;
						}
						catch
						{
							return answer;
						}
					}
					finally
					{
						// ReleaseMutex is only reached after a successful WaitOne, because
						// releasing a mutex this thread does not own throws.
						resolverMutex.ReleaseMutex();
					}
				}
				else
					return answer;
			}
			finally
			{
				resolverMutex.Close();
			}

		}

		/// <summary>
		/// Makes a reverse IPv4 domain to search for
		/// </summary>
		private string MakeIPv4Domain(string peer)
		{
			string[] octets = peer.Split('.');
			if (octets.Length != 4)
			{
				throw new Exception("Invalid IP address " + peer);
			}

			//build up a string reversing the order of the IPv4 address
			var DomainToCheck = new System.Text.StringBuilder();
			for (int tel = 3; tel >= 0; tel--)
			{
				DomainToCheck.Append(octets[tel]);
				DomainToCheck.Append(".");
			}

			// Append the lookup domain
			return DomainToCheck.ToString() + lookupDomain;
		}

		/// <summary>
		/// Makes a reverse IPv6 domain to search for
		/// </summary>
		private string MakeIPv6Domain(string peer)
		{
			var DomainToCheck = new System.Text.StringBuilder();

			// Expand IP, strip out colons
			string FullAddress = CIDRProcessor.ExpandIPv6Address(peer).Replace(":", "");

			// Get the string into an array of chars
			char[] theAddressChars = FullAddress.ToCharArray();

			// Add each character backwards to the domain name
			for (int i = theAddressChars.Length - 1; i >= 0; i--)
			{
				// Each hex digit of the expanded address becomes its own label, in reverse order.
				DomainToCheck.Append(theAddressChars[i].ToString() + ".");
			}

			// Now append the key domain name and return
			return DomainToCheck.ToString().Trim() + lookupDomain;
		}


		/// <summary>
		/// Makes the reversed domain to check from the peer IP address
		/// </summary>
		private string MakeDomainToCheck(string peer)
		{
			// An unparsable peer throws here and the exception leaves IsMatch.
			IPAddress theAddress = IPAddress.Parse(peer);
			if (theAddress.AddressFamily == AddressFamily.InterNetworkV6)
			{
				return MakeIPv6Domain(peer);
			}
			else
			{
				return MakeIPv4Domain(peer);
			}

		}


		/// <summary>
		/// Checks if the domain returns answers during a standard DNS lookup
		/// </summary>
		private bool CheckDomain(string domainToCheck)
		{
			// Any resolved address counts as listed, whatever its value. Any exception, including
			// an unknown host, counts as not listed.
			bool theCheck = false;
			try
			{
				// Try to get a host entry for the domain of interest
				System.Net.Dns.GetHostAddresses(domainToCheck);
				theCheck = true;
			}
			catch
			{
			}

			return theCheck;
		}

		#endregion

	}

	public class DnsblItemList : List<DnsblItem>
	{
		public void Save(string connString)
		{
			// The lock is static, so it is shared by every list. InsertRecord takes it again,
			// which is allowed because Monitor locks are reentrant.
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					string sql;
					// The whole table is rewritten. On SQL Server the identity is reseeded, while
					// other providers keep counting, and in-memory RecNo values are never written.
					if (conn is System.Data.SqlClient.SqlConnection)
						sql = "TRUNCATE TABLE Dnsbl; DBCC CHECKIDENT (Dnsbl, RESEED, 1)";
					else
						sql = "DELETE FROM Dnsbl";

					IDbCommand cmd = DbUtils.CreateCommand(sql, conn);
					cmd.ExecuteNonQuery();

					foreach (DnsblItem item in this)
						InsertRecord(item, conn);
				}
				finally
				{
					conn.Close();
				}
			}
		}

		private void InsertRecord(DnsblItem item, IDbConnection conn)
		{
			lock (theLock)
			{
				string sql = "INSERT INTO Dnsbl (LookupDomain,Answer,UseTxtRecords,Enabled) VALUES (@LookupDomain,@Answer,@UseTxtRecords,@Enabled)";

				IDbCommand cmd = DbUtils.CreateCommand(sql, conn);
				DbUtils.AddParameter(cmd, "@LookupDomain", item.LookupDomain);
				DbUtils.AddParameter(cmd, "@Answer", item.Answer);
				DbUtils.AddParameter(cmd, "@UseTxtRecords", item.UseTxtRecords);
				DbUtils.AddParameter(cmd, "@Enabled", item.Enabled);
				cmd.ExecuteNonQuery();
			}
		}

		public void Load(string connString)
		{
			lock (theLock)
			{
				// The list is cleared before reading, so a failed load leaves it empty or partly
				// filled.
				this.Clear();
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					string sql = "SELECT RecNo,LookupDomain,Answer,UseTxtRecords,Enabled FROM Dnsbl";

					IDbCommand cmd = DbUtils.CreateCommand(sql, conn);
					IDataReader reader = cmd.ExecuteReader();
					try
					{
						while (reader.Read())
						{
							DnsblItem entry = new DnsblItem();
							entry.RecNo = Convert.ToInt32(reader["RecNo"]);
							entry.LookupDomain = Convert.ToString(reader["LookupDomain"]).Trim();
							entry.Answer = Convert.ToString(reader["Answer"]).Trim();
							entry.UseTxtRecords = Convert.ToBoolean(reader["UseTxtRecords"]);
							entry.Enabled = Convert.ToBoolean(reader["Enabled"]);
							this.Add(entry);
						}
					}
					finally
					{
						reader.Close();
					}
				}
				finally
				{
					conn.Close();
				}
			}
		}

		public DnsblItemList(string connString)
		{
			this.Load(connString);
		}

		private static readonly object theLock = new object();
	}
}

/*
 * Loads one filter type's entries from the IpFilters table once, at construction, into a list that
 * IsMatch scans; later table changes are not seen by an existing instance. Entries that are not a
 * literal address with an optional "/length" are skipped rather than failing the load. The static
 * Insert and CleanUp methods write the table directly and leave any loaded list as it is.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using Galranex.Internet;
using Galranex.MailServer.Db;

namespace Galranex.MailServer.Data
{
	// One list of the IpFilters table ("allowedonly", "trusted" or "banned"): addresses and CIDR ranges,
	// read when constructed (the admin program says changes require a server restart).
	public class IpFilters : IDisposable
	{
		private List<CIDRRec> list;

		public IpFilters(string connString, string filterType)
		{
			list = Load(connString, filterType);
		}

		private static List<CIDRRec> Load(string connString, string filterType)
		{
			List<CIDRRec> recs = new List<CIDRRec>();
			using (IDbConnection conn = DbUtils.CreateConnection(connString))
			{
				conn.Open();
				IDbCommand cmd = DbUtils.CreateCommand("SELECT IPAddress FROM IpFilters WHERE FilterType=@FilterType", conn);
				DbUtils.AddParameter(cmd, "@FilterType", filterType);
				using (IDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						string entry = Convert.ToString(reader["IPAddress"]).Trim();
						CIDRRec rec;
						if (TryMakeRec(entry, out rec))
							recs.Add(rec);
					}
				}
			}
			return recs;
		}

		private static bool TryMakeRec(string entry, out CIDRRec rec)
		{
			rec = new CIDRRec();
			string addrStr = entry;
			int slashPos = entry.IndexOf('/');
			if (slashPos > -1)
				addrStr = entry.Substring(0, slashPos).Trim();
			IPAddress addr;
			if (!IpUtils.IpAddressOk(addrStr) || !IPAddress.TryParse(addrStr, out addr))
				return false;
			int maxLength = addr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork ? 32 : 128;
			int cidrLength = maxLength;
			// A non-number after the slash, or a length outside 0..32 for IPv4 or 0..128 for IPv6,
			// rejects the entry.
			if (slashPos > -1 && (!int.TryParse(entry.Substring(slashPos + 1).Trim(), out cidrLength) || cidrLength < 0 || cidrLength > maxLength))
				return false;
			uint ip = 0;
			if (maxLength == 32)
			{
				byte[] b = addr.GetAddressBytes();
				ip = ((uint)b[0] << 24) | ((uint)b[1] << 16) | ((uint)b[2] << 8) | b[3];
			}
			rec = new CIDRRec(addrStr + "/" + cidrLength, ip, cidrLength);
			return true;
		}

		/// <summary>
		/// Compares against each entry's "address/length" text and returns on the first hit; an
		/// empty list gives false.
		/// </summary>
		public bool IsMatch(string ipAddress)
		{
			foreach (CIDRRec rec in list)
			{
				if (CIDRProcessor.InRange(rec.cidrStr, ipAddress))
					return true;
			}
			return false;
		}

		public static void Insert(string connString, string ipAddress, string filterType)
		{
			using (IDbConnection conn = DbUtils.CreateConnection(connString))
			{
				conn.Open();
				IDbCommand cmd = DbUtils.CreateCommand("INSERT INTO IpFilters (IPAddress,FilterType) VALUES (@IPAddress,@FilterType)", conn);
				DbUtils.AddParameter(cmd, "@IPAddress", ipAddress.Trim());
				DbUtils.AddParameter(cmd, "@FilterType", filterType);
				cmd.ExecuteNonQuery();
			}
		}

		// Removes blank entries; returns how many
		public static int CleanUp(string connString)
		{
			using (IDbConnection conn = DbUtils.CreateConnection(connString))
			{
				conn.Open();
				IDbCommand cmd = DbUtils.CreateCommand("DELETE FROM IpFilters WHERE IPAddress IS NULL OR LTRIM(RTRIM(IPAddress))=''", conn);
				return cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Replaces the list with an empty one, so IsMatch returns false after disposal.
		/// </summary>
		public void Dispose()
		{
			list = new List<CIDRRec>();
		}
	}
}

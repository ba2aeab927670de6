using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using Galranex.Internet;
using Galranex.MailServer.Db;

namespace Galranex.MailServer.Data
{
	// One list of the IpFilters table ("allowedonly", "trusted" or "banned"): addresses and CIDR ranges.
	// The list is kept in memory and read again when it is over a minute old, so entries added meanwhile
	// (admin program, log viewer) take effect in the running service.
	public class IpFilters : IDisposable
	{
		private static readonly TimeSpan ReloadInterval = TimeSpan.FromMinutes(1);

		private readonly string connString;
		private readonly string filterType;
		private List<CIDRRec> list;
		private DateTime loaded;
		private bool disposed;

		public IpFilters(string connString, string filterType)
		{
			this.connString = connString;
			this.filterType = filterType;
			list = Load();
			loaded = DateTime.Now;
		}

		private List<CIDRRec> CurrentList()
		{
			if (!disposed && DateTime.Now - loaded > ReloadInterval)
			{
				loaded = DateTime.Now;
				try
				{
					list = Load();
				}
				catch
				{
					// keep the list read before; the next round tries again
				}
			}
			return list;
		}

		private List<CIDRRec> Load()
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

		public bool IsMatch(string ipAddress)
		{
			foreach (CIDRRec rec in CurrentList())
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

		public void Dispose()
		{
			disposed = true;
			list = new List<CIDRRec>();
		}
	}
}

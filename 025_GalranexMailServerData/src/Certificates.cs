/*
 * Stores the server certificate and the client certificates for delivery in the Certificates
 * table, and turns the server row into an X509Certificate2. A row names a certificate either by
 * serial number, resolved through Security.GetCertificate, or by base64 certificate data held in
 * the row itself. CatchUpServerCertificate moves an older option setting into the table once;
 * after that, GetServerCertificate reads only the table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Galranex.MailServer.Db;
using Galranex.MailServer.Settings;
using Galranex.MailServer.Utils;

namespace Galranex.MailServer.Data
{
	// A row of the Certificates table: a certificate named by its serial number (kept in a certificate store)
	// or its data (base64)
	public class CertRec
	{
		/// <summary>
		/// -1 marks a record not read from the table; GetRecords fills it from the RecNo column.
		/// </summary>
		public int RecNo { get; set; } = -1;
		public bool IsClient { get; set; }
		public string SerialNumber { get; set; } = "";
		public string CertData { get; set; } = "";
	}

	// The server certificate (IsClient=0) and the client certificates for delivery (IsClient=1)
	public static class Certificates
	{
		private static List<CertRec> GetRecords(string connString, bool isClient)
		{
			List<CertRec> recs = new List<CertRec>();
			using (IDbConnection conn = DbUtils.CreateConnection(connString))
			{
				conn.Open();
				// ORDER BY RecNo puts the lowest RecNo first, and GetServerCertificate uses the
				// first usable row.
				IDbCommand cmd = DbUtils.CreateCommand("SELECT RecNo,SerialNumber,CertData FROM Certificates WHERE IsClient=@IsClient ORDER BY RecNo", conn);
				DbUtils.AddParameter(cmd, "@IsClient", isClient);
				using (IDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						// Values are trimmed, so a column holding only spaces compares equal to ""
						// in GetServerCertificate.
						recs.Add(new CertRec
						{
							RecNo = Convert.ToInt32(reader["RecNo"]),
							IsClient = isClient,
							SerialNumber = Convert.ToString(reader["SerialNumber"]).Trim(),
							CertData = Convert.ToString(reader["CertData"]).Trim()
						});
					}
				}
			}
			return recs;
		}

		private static void Insert(string connString, CertRec rec)
		{
			using (IDbConnection conn = DbUtils.CreateConnection(connString))
			{
				conn.Open();
				IDbCommand cmd = DbUtils.CreateCommand("INSERT INTO Certificates (IsClient,SerialNumber,CertData) VALUES (@IsClient,@SerialNumber,@CertData)", conn);
				DbUtils.AddParameter(cmd, "@IsClient", rec.IsClient);
				DbUtils.AddParameter(cmd, "@SerialNumber", rec.SerialNumber);
				DbUtils.AddParameter(cmd, "@CertData", rec.CertData);
				cmd.ExecuteNonQuery();
			}
		}

		public static X509Certificate2 GetCertificate(string serialNumber)
		{
			return Security.GetCertificate(serialNumber);
		}

		// The server certificate, or null when none is set
		public static X509Certificate2 GetServerCertificate(string connString)
		{
			foreach (CertRec rec in GetRecords(connString, false))
			{
				// Within a row the serial number wins over stored data. A row with both fields
				// empty is skipped and the next row is tried.
				if (rec.SerialNumber != "")
					return GetCertificate(rec.SerialNumber);
				if (rec.CertData != "")
					return new X509Certificate2(Convert.FromBase64String(rec.CertData));
			}
			return null;
		}

		public static List<CertRec> GetClientCertificates(string connString)
		{
			return GetRecords(connString, true);
		}

		// Moves the server certificate of the older options (CertSerialNumber, or CertFileName/CertFilePassword)
		// into the Certificates table when the table has none yet
		public static void CatchUpServerCertificate(string connString, SqlServerOptions serverOptions)
		{
			// Any existing server row, even one with both fields empty, stops the migration.
			if (GetRecords(connString, false).Count > 0)
				return;
			if (!string.IsNullOrEmpty(serverOptions.CertSerialNumber))
			{
				Insert(connString, new CertRec { IsClient = false, SerialNumber = serverOptions.CertSerialNumber.Trim() });
			}
			else if (!string.IsNullOrEmpty(serverOptions.CertFileName) && File.Exists(serverOptions.CertFileName))
			{
				// Exportable lets Export include the private key in the PFX that is written to the
				// row; the export uses an empty password.
				X509Certificate2 cert = new X509Certificate2(serverOptions.CertFileName, serverOptions.CertFilePassword, X509KeyStorageFlags.Exportable);
				Insert(connString, new CertRec { IsClient = false, CertData = Convert.ToBase64String(cert.Export(X509ContentType.Pfx, "")) });
			}
		}
	}
}

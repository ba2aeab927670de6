/*
 * Caches MX and TXT lookup results in a database table called DnsCache, with one row per domain
 * and record type (0 for MX, 1 for TXT). Each row holds the whole record list packed into one
 * delimited string, plus an expiry time. Every public method opens its own connection from the
 * given connection string, holds the shared static lock while working, and closes the connection
 * in a finally block. The Add methods serialize the list, take the smallest TTL capped at 7200
 * seconds, then update the existing row or insert a new one. The Get methods read only rows not
 * yet expired and parse the string back. ResetDnsCache is the housekeeping pass that clears out
 * old rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using Galranex.Internet;
using Galranex.MailServer.Db;

namespace Galranex.MailServer.Data;

public static class DnsCache
{
    #region Methods

    /// <summary>
    /// Returns the number of expired rows deleted, or -1 when the whole table was emptied instead.
    /// For example, 5001 rows triggers the truncate and returns -1, while exactly 5000 rows only
    /// deletes expired ones.
    /// </summary>
    public static int ResetDnsCache(string connString)
    {
        lock (theLock)
        {
            var conn = DbUtils.CreateConnection(connString);
            conn.Open();
            try
            {
                if (GetCount(conn) > SoftCapacity)
                {
                    TruncateTable(conn);
                    return -1;
                }

                return DeleteExpired(conn);
            }
            finally
            {
                conn.Close();
            }
        }
    }

    /// <summary>
    /// Compares against local DateTime.Now, the same clock InsertRecord and UpdateRecord use to
    /// compute Expires, so both sides must stay on local time.
    /// </summary>
    private static int DeleteExpired(IDbConnection conn)
    {
        const string cmdText = "DELETE FROM DnsCache WHERE Expires<@CurrentDateTime";
        var cmd = DbUtils.CreateCommand(cmdText, conn);
        DbUtils.AddParameter(cmd, "@CurrentDateTime", DateTime.Now);

        return cmd.ExecuteNonQuery();
    }

    private static void TruncateTable(IDbConnection conn)
    {
        string cmdText;
        // SQL Server gets TRUNCATE; any other provider gets a plain DELETE that removes the same
        // rows.
        if (conn is SqlConnection)
        {
            cmdText = "TRUNCATE TABLE DnsCache";
        }
        else
        {
            cmdText = "DELETE FROM DnsCache";
        }

        var cmd = DbUtils.CreateCommand(cmdText, conn);
        cmd.ExecuteNonQuery();
    }

    private static int GetCount(IDbConnection conn)
    {
        const string cmdText = "SELECT Count(RecNo) FROM DnsCache";
        var cmd = DbUtils.CreateCommand(cmdText, conn);

        return Convert.ToInt32(cmd.ExecuteScalar());
    }

    #region MX records

    /// <summary>
    /// Returns null when no unexpired row exists, when the stored value is empty, or when it fails
    /// to parse, so callers cannot tell these cases apart.
    /// </summary>
    public static List<MXRecord> GetMXRecordsFromCache(string connString, string domainName)
    {
        lock (theLock)
        {
            var conn = DbUtils.CreateConnection(connString);
            conn.Open();
            try
            {
                const string cmdText = "SELECT RecordValue FROM DnsCache WHERE RecordType=0 AND DomainName=@DomainName AND Expires>@CurrentDateTime";
                var cmd = DbUtils.CreateCommand(cmdText, conn);
                DbUtils.AddParameter(cmd, "@DomainName", domainName);
                DbUtils.AddParameter(cmd, "@CurrentDateTime", DateTime.Now);

                object recordValue = cmd.ExecuteScalar();
                // DBNull covers a NULL column value, and null covers a query that returned no row
                // at all.
                if (recordValue == DBNull.Value || recordValue == null)
                {
                    return null;
                }

                return MakeMXRecordsFromString(Convert.ToString(recordValue).Trim());
            }
            finally
            {
                conn.Close();
            }
        }
    }

    /// <summary>
    /// Expects comma-separated entries of the form preference|exchanger|ttl. For example,
    /// "10|mx1|3600,20|mx2|300" yields two records. A missing field or a non-numeric number in any
    /// entry throws, and the catch turns the whole result into null.
    /// </summary>
    private static List<MXRecord> MakeMXRecordsFromString(string recordValue)
    {
        try
        {
            if (recordValue == string.Empty)
            {
                return null;
            }

            var retVal = new List<MXRecord>();
            string[] mxRecords = recordValue.Split(',');
            foreach (string t in mxRecords)
            {
                string[] values = t.Split('|');
                int preference = Convert.ToInt32(values[0]);
                string exchanger = values[1];
                int ttl = Convert.ToInt32(values[2]);
                retVal.Add(new MXRecord(preference, exchanger, ttl));
            }

            return retVal;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// A value longer than 4096 characters is silently not cached. A null or empty list stores an
    /// empty string with a 7200-second expiry, which the Get method later reports as null.
    /// </summary>
    public static void AddMXRecordsToCache(string connString, string domainName, List<MXRecord> mxList)
    {
        lock (theLock)
        {
            var conn = DbUtils.CreateConnection(connString);
            conn.Open();
            try
            {
                int ttl = GetMXTtl(mxList);
                string recordValue = MakeMXRecordValue(mxList);
                if (recordValue.Length > 4096)
                {
                    return;
                }

                // The lookup ignores expiry, so a stale row for the same domain and type is
                // overwritten rather than duplicated.
                int recNo = GetCacheRecordNo(conn, 0, domainName);
                if (recNo != -1)
                {
                    UpdateRecord(conn, recNo, recordValue, ttl);
                }
                else
                {
                    InsertRecord(conn, domainName, 0, recordValue, ttl);
                }
            }
            finally
            {
                conn.Close();
            }
        }
    }

    private static void InsertRecord(IDbConnection conn, string domainName, int recordType, string recordValue, int ttl)
    {
        const string cmdText = "INSERT INTO DnsCache (DomainName,RecordType,RecordValue,Expires) VALUES (@DomainName,@RecordType,@RecordValue,@Expires)";
        var cmd = DbUtils.CreateCommand(cmdText, conn);
        DbUtils.AddParameter(cmd, "@DomainName", domainName);
        DbUtils.AddParameter(cmd, "@RecordType", recordType);
        DbUtils.AddParameter(cmd, "@RecordValue", recordValue);
        // Expires is now plus ttl seconds. A TTL of 0 or less stores a row that is already expired
        // under the Get query's strict greater-than test.
        DbUtils.AddParameter(cmd, "@Expires", DateTime.Now.AddSeconds(ttl));
        cmd.ExecuteNonQuery();
    }

    private static void UpdateRecord(IDbConnection conn, int recNo, string recordValue, int ttl)
    {
        const string cmdText = "UPDATE DnsCache SET RecordValue=@RecordValue, Expires=@Expires WHERE RecNo=@RecNo";
        var cmd = DbUtils.CreateCommand(cmdText, conn);
        DbUtils.AddParameter(cmd, "@RecordValue", recordValue);
        DbUtils.AddParameter(cmd, "@Expires", DateTime.Now.AddSeconds(ttl));
        DbUtils.AddParameter(cmd, "@RecNo", recNo);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Returns the RecNo of the matching row, or -1 when there is none. ExecuteScalar takes the
    /// first row's value.
    /// </summary>
    private static int GetCacheRecordNo(IDbConnection conn, int recordType, string domainName)
    {
        const string cmdText = "SELECT RecNo FROM DnsCache WHERE RecordType=@RecordType AND DomainName=@DomainName";
        var cmd = DbUtils.CreateCommand(cmdText, conn);
        DbUtils.AddParameter(cmd, "@RecordType", recordType);
        DbUtils.AddParameter(cmd, "@DomainName", domainName);

        object recNo = cmd.ExecuteScalar();
        if (recNo == DBNull.Value || recNo == null)
        {
            return -1;
        }

        return Convert.ToInt32(recNo);
    }

    /// <summary>
    /// Builds the exact format MakeMXRecordsFromString parses, with no trailing comma after the
    /// last entry. An exchanger containing ',' or '|' would not parse back, and that read would
    /// return null.
    /// </summary>
    private static string MakeMXRecordValue(List<MXRecord> mxList)
    {
        string recordValue = "";

        if (mxList == null)
        {
            return recordValue;
        }

        for (int i = 0; i < mxList.Count; i++)
        {
            string r = mxList[i].Preference + "|" + mxList[i].Exchanger.Trim() + "|" + mxList[i].Ttl;

            if (i == mxList.Count - 1)
            {
                recordValue += r;
            }
            else
            {
                recordValue += r + ",";
            }
        }

        return recordValue;
    }

    /// <summary>
    /// Starts at 7200 and keeps the minimum, so the result never exceeds 7200. For example, TTLs of
    /// 3600 and 86400 give 3600, and an empty or null list gives 7200.
    /// </summary>
    private static int GetMXTtl(List<MXRecord> mxList)
    {
        int ttl = 7200;
        if (mxList == null)
        {
            return ttl;
        }

        for (int i = 0; i < mxList.Count; i++)
        {
            if (mxList[i].Ttl < ttl)
            {
                ttl = mxList[i].Ttl;
            }
        }

        return ttl;
    }

    #endregion

    #region TXT records

    public static List<TXTRecord> GetTXTRecordsFromCache(string connString, string domainName)
    {
        lock (theLock)
        {
            var conn = DbUtils.CreateConnection(connString);
            conn.Open();
            try
            {
                const string cmdText = "SELECT RecordValue FROM DnsCache WHERE RecordType=1 AND DomainName=@DomainName AND Expires>@CurrentDateTime";
                var cmd = DbUtils.CreateCommand(cmdText, conn);
                DbUtils.AddParameter(cmd, "@DomainName", domainName);
                DbUtils.AddParameter(cmd, "@CurrentDateTime", DateTime.Now);

                object recordValue = cmd.ExecuteScalar();
                if (recordValue == DBNull.Value || recordValue == null)
                {
                    return null;
                }

                return MakeTXTRecordsFromString(Convert.ToString(recordValue).Trim());
            }
            finally
            {
                conn.Close();
            }
        }
    }

    /// <summary>
    /// Expects comma-separated entries of the form text|ttl. Because the parser splits on ',' and
    /// '|', any text containing either character breaks the parse and yields null.
    /// </summary>
    private static List<TXTRecord> MakeTXTRecordsFromString(string recordValue)
    {
        try
        {
            if (recordValue == string.Empty)
            {
                return null;
            }

            var retVal = new List<TXTRecord>();
            string[] mxRecords = recordValue.Split(',');
            foreach (string t in mxRecords)
            {
                string[] values = t.Split('|');
                string rec = values[0];
                int ttl = Convert.ToInt32(values[1]);
                retVal.Add(new TXTRecord(rec, ttl));
            }

            return retVal;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Follows the same flow as AddMXRecordsToCache, using record type 1, the same 4096-character
    /// limit, and the same update-or-insert step.
    /// </summary>
    public static void AddTXTRecordsToCache(string connString, string domainName, List<TXTRecord> txtList)
    {
        lock (theLock)
        {
            var conn = DbUtils.CreateConnection(connString);
            conn.Open();
            try
            {
                int ttl = GetTXTTtl(txtList);
                string recordValue = MakeTXTRecordValue(txtList);
                if (recordValue.Length > 4096)
                {
                    return;
                }

                int recNo = GetCacheRecordNo(conn, 1, domainName);
                if (recNo != -1)
                {
                    UpdateRecord(conn, recNo, recordValue, ttl);
                }
                else
                {
                    InsertRecord(conn, domainName, 1, recordValue, ttl);
                }
            }
            finally
            {
                conn.Close();
            }
        }
    }

    private static string MakeTXTRecordValue(List<TXTRecord> txtList)
    {
        string recordValue = "";
        if (txtList == null)
        {
            return recordValue;
        }

        for (int i = 0; i < txtList.Count; i++)
        {
            // Record text is trimmed, so leading and trailing whitespace in TXT data is not
            // preserved through the cache.
            string r = txtList[i].Record.Trim() + "|" + txtList[i].Ttl;
            if (i == txtList.Count - 1)
            {
                recordValue += r;
            }
            else
            {
                recordValue += r + ",";
            }
        }

        return recordValue;
    }

    /// <summary>
    /// Applies the same 7200-second ceiling and minimum rule as GetMXTtl.
    /// </summary>
    private static int GetTXTTtl(List<TXTRecord> txtList)
    {
        int ttl = 7200;
        if (txtList == null)
        {
            return ttl;
        }

        for (int i = 0; i < txtList.Count; i++)
        {
            if (txtList[i].Ttl < ttl)
            {
                ttl = txtList[i].Ttl;
            }
        }

        return ttl;
    }

    #endregion

    #endregion

    #region Fields

    /// <summary>
    /// Row count above which ResetDnsCache empties the table instead of deleting only expired rows.
    /// </summary>
    private const int SoftCapacity = 5000;

    /// <summary>
    /// One lock shared by every public method, so reads, writes and resets from threads of this
    /// process run one at a time.
    /// </summary>
    private static readonly object theLock = new();

    #endregion
}

/*
 * Reads nothing and writes the form's anti-spam tables. IpFilters rows can only be deleted here,
 * while Dnsbl, AddressValidationCache and LockedOut rows can be deleted, inserted or updated.
 * Every method is static and uses a connection the caller supplies; each call creates and disposes
 * its own command and never opens or closes the connection, so calls share no state. Each Save
 * method sends a record whose RecNo is -1 to its Insert method and any other record to an UPDATE
 * keyed on RecNo. For each table, the INSERT and UPDATE paths use one shared parameter helper, so
 * both write the same columns.
 */
using System;
using System.Data;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Forms;
using Galranex.MailServer.Db;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Settings;
using Microsoft.Data.Sqlite;

namespace MailServerUi;

public partial class AntiSpamForm : System.Windows.Forms.Form
{
    /// <summary>
    /// The connection must already be open, because ExecuteNonQueryAsync on a closed ADO.NET
    /// connection throws.
    /// </summary>
    internal static async global::System.Threading.Tasks.Task DeleteIpFilterAsync(global::System.Data.Common.DbConnection aconn, int recNo)
    {
        // A RecNo of -1 marks a row that was never stored, so the method returns without touching
        // the database; every Delete method here uses the same guard.
        if (recNo <= -1)
            return;

        using (var cmd = aconn.CreateCommand())
        {
            cmd.CommandText = "DELETE FROM IpFilters WHERE RecNo=@RecNo";
            DbUtils.AddParameterWithValue(cmd, "@RecNo", DbType.Int32, recNo);
            // The affected-row count is ignored, so deleting a RecNo that no longer exists
            // completes without an error.
            await cmd.ExecuteNonQueryAsync();
        }
    }

    internal static async global::System.Threading.Tasks.Task DeleteDnsblAsync(global::System.Data.Common.DbConnection aconn, int recNo)
    {
        if (recNo <= -1)
            return;

        using (var cmd = aconn.CreateCommand())
        {
            cmd.CommandText = "DELETE FROM Dnsbl WHERE RecNo=@RecNo";
            DbUtils.AddParameterWithValue(cmd, "@RecNo", DbType.Int32, recNo);
            await cmd.ExecuteNonQueryAsync();
        }
    }

    /// <summary>
    /// RecNo is not written and the generated key is not read back, so record.RecNo still holds -1
    /// after the insert.
    /// </summary>
    internal static async global::System.Threading.Tasks.Task InsertDnsblAsync(global::System.Data.Common.DbConnection aconn, DnsblRecord record)
    {
        using (var cmd = aconn.CreateCommand())
        {
            cmd.CommandText = "INSERT INTO Dnsbl (LookupDomain,Answer,UseTxtRecords,Enabled) VALUES (@LookupDomain,@Answer,@UseTxtRecords,@Enabled)";
            AddDnsblParameters(cmd, record);
            await cmd.ExecuteNonQueryAsync();
        }
    }

    internal static async global::System.Threading.Tasks.Task SaveDnsblAsync(global::System.Data.Common.DbConnection aconn, DnsblRecord record)
    {
        // Only exactly -1 takes the insert path; any other value, including other negatives, goes
        // to the UPDATE below.
        if (record.RecNo == -1)
        {
            await InsertDnsblAsync(aconn, record);
            return;
        }

        using (var cmd = aconn.CreateCommand())
        {
            cmd.CommandText = "UPDATE Dnsbl SET LookupDomain=@LookupDomain,Answer=@Answer,UseTxtRecords=@UseTxtRecords,Enabled=@Enabled WHERE RecNo=@RecNo";
            AddDnsblParameters(cmd, record);
            // RecNo is bound here rather than in the shared helper because the INSERT statement
            // has no @RecNo placeholder.
            DbUtils.AddParameterWithValue(cmd, "@RecNo", DbType.Int32, record.RecNo);
            // If no row has this RecNo, the UPDATE changes nothing and no error is raised.
            await cmd.ExecuteNonQueryAsync();
        }
    }

    /// <summary>
    /// Adds the four column values used by both the Dnsbl INSERT and the UPDATE; the parameter
    /// names must match the placeholders in both SQL texts.
    /// </summary>
    private static void AddDnsblParameters(global::System.Data.Common.DbCommand cmd, DnsblRecord record)
    {
        DbUtils.AddParameterWithValue(cmd, "@LookupDomain", DbType.String, record.LookupDomain);
        DbUtils.AddParameterWithValue(cmd, "@Answer", DbType.String, record.Answer);
        DbUtils.AddParameterWithValue(cmd, "@UseTxtRecords", DbType.Boolean, record.UseTxtRecords);
        DbUtils.AddParameterWithValue(cmd, "@Enabled", DbType.Boolean, record.Enabled);
    }

    /// <summary>
    /// Maps a stored result code to display text. For example, 1 gives "Not valid", and the
    /// CacheRecord default of -1 falls to the default branch and gives "???".
    /// </summary>
    internal static string CacheResultText(int result)
    {
        switch (result)
        {
            case 0:
                return "Valid";
            case 1:
                return "Not valid";
            case 2:
                return "Unable to verify";
            default:
                return "???";
        }
    }

    internal static async global::System.Threading.Tasks.Task DeleteCacheRecordAsync(global::System.Data.Common.DbConnection aconn, int recNo)
    {
        if (recNo <= -1)
            return;

        using (var cmd = aconn.CreateCommand())
        {
            cmd.CommandText = "DELETE FROM AddressValidationCache WHERE RecNo=@RecNo";
            DbUtils.AddParameterWithValue(cmd, "@RecNo", DbType.Int32, recNo);
            await cmd.ExecuteNonQueryAsync();
        }
    }

    internal static async global::System.Threading.Tasks.Task InsertCacheRecordAsync(global::System.Data.Common.DbConnection aconn, CacheRecord record)
    {
        using (var cmd = aconn.CreateCommand())
        {
            cmd.CommandText = "INSERT INTO AddressValidationCache (Address,Expires,Result) VALUES (@Address,@Expires,@Result)";
            AddCacheParameters(cmd, record);
            await cmd.ExecuteNonQueryAsync();
        }
    }

    /// <summary>
    /// Uses the same routing as SaveDnsblAsync: a RecNo of exactly -1 inserts, and anything else
    /// updates by RecNo.
    /// </summary>
    internal static async global::System.Threading.Tasks.Task SaveCacheRecordAsync(global::System.Data.Common.DbConnection aconn, CacheRecord record)
    {
        if (record.RecNo == -1)
        {
            await InsertCacheRecordAsync(aconn, record);
            return;
        }

        using (var cmd = aconn.CreateCommand())
        {
            cmd.CommandText = "UPDATE AddressValidationCache SET Address=@Address,Expires=@Expires,Result=@Result WHERE RecNo=@RecNo";
            AddCacheParameters(cmd, record);
            DbUtils.AddParameterWithValue(cmd, "@RecNo", DbType.Int32, record.RecNo);
            await cmd.ExecuteNonQueryAsync();
        }
    }

    /// <summary>
    /// Expires is bound as DbType.DateTime; the CacheRecord default comes from DateTime.Now, so it
    /// is local time.
    /// </summary>
    private static void AddCacheParameters(global::System.Data.Common.DbCommand cmd, CacheRecord record)
    {
        DbUtils.AddParameterWithValue(cmd, "@Address", DbType.String, record.Address);
        DbUtils.AddParameterWithValue(cmd, "@Expires", DbType.DateTime, record.Expires);
        DbUtils.AddParameterWithValue(cmd, "@Result", DbType.Int32, record.Result);
    }

    internal static async global::System.Threading.Tasks.Task DeleteLockoutAsync(global::System.Data.Common.DbConnection aconn, int recNo)
    {
        if (recNo <= -1)
            return;

        using (var cmd = aconn.CreateCommand())
        {
            cmd.CommandText = "DELETE FROM LockedOut WHERE RecNo=@RecNo";
            DbUtils.AddParameterWithValue(cmd, "@RecNo", DbType.Int32, recNo);
            await cmd.ExecuteNonQueryAsync();
        }
    }

    /// <summary>
    /// As with the other inserts, record.RecNo is left at -1 after the insert.
    /// </summary>
    internal static async global::System.Threading.Tasks.Task InsertLockoutAsync(global::System.Data.Common.DbConnection aconn, LockoutRecord record)
    {
        using (var cmd = aconn.CreateCommand())
        {
            cmd.CommandText = "INSERT INTO LockedOut (IPAddress,Expires) VALUES (@IPAddress,@Expires)";
            AddLockoutParameters(cmd, record);
            await cmd.ExecuteNonQueryAsync();
        }
    }

    internal static async global::System.Threading.Tasks.Task SaveLockoutAsync(global::System.Data.Common.DbConnection aconn, LockoutRecord record)
    {
        if (record.RecNo == -1)
        {
            await InsertLockoutAsync(aconn, record);
            return;
        }

        using (var cmd = aconn.CreateCommand())
        {
            cmd.CommandText = "UPDATE LockedOut SET IPAddress=@IPAddress,Expires=@Expires WHERE RecNo=@RecNo";
            AddLockoutParameters(cmd, record);
            DbUtils.AddParameterWithValue(cmd, "@RecNo", DbType.Int32, record.RecNo);
            await cmd.ExecuteNonQueryAsync();
        }
    }

    /// <summary>
    /// Adds the address and expiry shared by the lockout INSERT and UPDATE statements.
    /// </summary>
    private static void AddLockoutParameters(global::System.Data.Common.DbCommand cmd, LockoutRecord record)
    {
        DbUtils.AddParameterWithValue(cmd, "@IPAddress", DbType.String, record.IPAddress);
        DbUtils.AddParameterWithValue(cmd, "@Expires", DbType.DateTime, record.Expires);
    }

    /// <summary>
    /// Uses the same mapping as CacheResultText: 0 gives Valid, 1 gives Not valid, 2 gives Unable
    /// to verify, and any other code gives "???".
    /// </summary>
    internal static string ValidationResultText(int result)
    {
        switch (result)
        {
            case 0:
                return "Valid";
            case 1:
                return "Not valid";
            case 2:
                return "Unable to verify";
            default:
                return "???";
        }
    }
}

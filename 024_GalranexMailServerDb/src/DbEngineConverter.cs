/*
 * Copies table contents between a SQL Server database and a SQLite database, in either direction,
 * one table at a time. Each copy reads the whole source table into an in-memory DataTable and
 * empties the destination table. It then runs one INSERT per row, built from literal values rather
 * than parameters, and reports progress after each row. The forSqLite field is set by each copy
 * method before any rows are formatted, and it changes how MakeDataStr writes unparseable dates,
 * so one instance should not run both directions at once. When ServerSettings is copied into
 * SQLite, it also gets the secure-protocol columns and fixed port values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Text;
using Microsoft.Data.Sqlite;

namespace Galranex.MailServer.Db {
  /// <summary>
  /// One instance holds both connection strings and opens a fresh connection for each read,
  /// truncate or copy.
  /// </summary>
  public class DbEngineConverter {
    private readonly string sqlConnString;
    private readonly string sqLiteConnString;
    private readonly string sqlDateTimeFormat;
    public ShowProgressCallback OnShowProgress { get; set; }

    /// <summary>
    /// True while copying into SQLite; MakeDataStr then writes unparseable dates as the
    /// DateTime.MinValue literal instead of NULL.
    /// </summary>
    private bool forSqLite = false;
    /// <summary>
    /// The format is used for every date literal in both directions; with the default,
    /// DateTime.MinValue becomes '0001-01-01 00:00:00'.
    /// </summary>
    public DbEngineConverter(string sqlConnString, string sqLiteConnString, string sqlDateTimeFormat = "yyyy-MM-dd HH:mm:ss") {
      this.sqlConnString = sqlConnString;
      this.sqLiteConnString = sqLiteConnString;
      this.sqlDateTimeFormat = sqlDateTimeFormat;
    }

    /// <summary>
    /// Returns all tables with exception to table named 'sqlite_sequence'
    /// </summary>
    public List<string> GetTableListFromSQLiteDb() {
      var lst = new List<string>();

      using(var conn = new SqliteConnection(sqLiteConnString)) {
        conn.Open();
        try {

          // sqlite_master also lists the internal sqlite_sequence table, which is filtered out
          // below; the result is sorted by name.
          var cmdTxt = "SELECT name FROM sqlite_master WHERE type='table' ORDER BY name";
          var cmd = new SqliteCommand(cmdTxt, conn);
          using(var r = cmd.ExecuteReader()) {
            while(r.Read()) {
              var str = Convert.ToString(r["name"]).Trim();
              if(!str.Equals("sqlite_sequence")) lst.Add(str);
            }
            return lst;
          }
        }
        finally {
          conn.Close();
        }
      }
    }

    /// <summary>
    /// Returns all base tables
    /// </summary>
    public List<string> GetTableListFromSQLDb() {
      var lst = new List<string>();


      using(var conn = new SqlConnection(sqlConnString)) {
        conn.Open();
        try {
          using(var cmd = conn.CreateCommand()) {
            // Views are excluded; there is no ORDER BY, so the order of the names is whatever the
            // server returns.
            cmd.CommandText = "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE='BASE TABLE'";
            var r = cmd.ExecuteReader();
            try {
              while(r.Read()) {
                lst.Add(Convert.ToString(r["TABLE_NAME"]).Trim());
              }
            }
            finally {
              r.Close();
            }
          }
          return lst;
        }
        finally {
          conn.Close();
        }
      }
    }

    /// <summary>
    /// The destination SQLite table must already exist and hold every source column name, because
    /// the column list comes from the source DataTable.
    /// </summary>
    public void SqlTableToSQLiteTable(string tableName) {
      forSqLite = true;
      using(var dt = GetDataFromSqlTable(tableName)) {
        using(var conn = new SqliteConnection(sqLiteConnString)) {
          conn.Open();
          try {
            // Existing rows are deleted first, so a rerun replaces the data instead of duplicating
            // it; no transaction is used, so a failure midway leaves a partly filled table.
            TruncateSQLiteTable(tableName, conn);

            string columns = MakeColumns(dt);

            int rowCount = dt.Rows.Count;
            for(int i = 0; i < rowCount; i++) {
              DataRow row = dt.Rows[i];
              InsertSQLiteRow(conn, dt, tableName, columns, row);
              // The index is zero-based, so for 10 rows the last call is (9, 10); an empty table
              // produces no callback.
              OnShowProgress?.Invoke(i, rowCount);
            }
          }
          finally {
            conn.Close();
          }
        }
      }
    }

    private DataTable GetDataFromSqlTable(string tableName) {
      var dt = new DataTable();

      string sqlTxt = "SELECT * FROM " + QuoteName(tableName);

      using(var conn = new SqlConnection(sqlConnString)) {
        conn.Open();
        try {
          var da = new SqlDataAdapter(sqlTxt, conn);
          da.Fill(dt);
          return dt;
        }
        finally {
          conn.Close();
        }
      }
    }

    /// <summary>
    /// Doubles embedded double quotes and wraps the result, so a"b becomes "a""b" and null becomes
    /// "".
    /// </summary>
    private static string QuoteName(string name) {
      return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
    }

    /// <summary>
    /// Column names are joined unquoted, for example Id and Name give "Id,Name"; Remove drops the
    /// leading comma, and with zero columns Remove throws ArgumentOutOfRangeException.
    /// </summary>
    private string MakeColumns(DataTable dataTable) {
      var sb = new StringBuilder();
      foreach(DataColumn column in dataTable.Columns) {
        sb.Append("," + column.ColumnName.Trim());
      }
      sb.Remove(0, 1);
      return sb.ToString();
    }
    /// <summary>
    /// Adds each missing secure column, then overwrites the secure settings on every ServerSettings
    /// row, whether or not the columns already existed.
    /// </summary>
    private void AdjustServerSettingsTable(SqliteConnection conn) {
      // Columns have changed in ServerSettings, so sql dumped into sqlite 
      // being imported needs to be adjusted for change
      if(!DbUtils.SQLiteTableContainsColumn(conn, "ServerSettings", "DisableSecureSmtp"))
        DbUtils.SQLiteAddColumnToTable(conn, "ServerSettings", "[DisableSecureSmtp] bit");
      if(!DbUtils.SQLiteTableContainsColumn(conn, "ServerSettings", "LogSecureSmtp"))
        DbUtils.SQLiteAddColumnToTable(conn, "ServerSettings", "[LogSecureSmtp] bit");
      if(!DbUtils.SQLiteTableContainsColumn(conn, "ServerSettings", "SecureSmtpPort"))
        DbUtils.SQLiteAddColumnToTable(conn, "ServerSettings", "[SecureSmtpPort] int");
      if(!DbUtils.SQLiteTableContainsColumn(conn, "ServerSettings", "DisableSecurePop"))
        DbUtils.SQLiteAddColumnToTable(conn, "ServerSettings", "[DisableSecurePop] bit");
      if(!DbUtils.SQLiteTableContainsColumn(conn, "ServerSettings", "LogSecurePop"))
        DbUtils.SQLiteAddColumnToTable(conn, "ServerSettings", "[LogSecurePop] bit");
      if(!DbUtils.SQLiteTableContainsColumn(conn, "ServerSettings", "SecurePopPort"))
        DbUtils.SQLiteAddColumnToTable(conn, "ServerSettings", "[SecurePopPort] int");
      if(!DbUtils.SQLiteTableContainsColumn(conn, "ServerSettings", "DisableSecureImap"))
        DbUtils.SQLiteAddColumnToTable(conn, "ServerSettings", "[DisableSecureImap] bit");
      if(!DbUtils.SQLiteTableContainsColumn(conn, "ServerSettings", "LogSecureImap"))
        DbUtils.SQLiteAddColumnToTable(conn, "ServerSettings", "[LogSecureImap] bit");
      if(!DbUtils.SQLiteTableContainsColumn(conn, "ServerSettings", "SecureImapPort"))
        DbUtils.SQLiteAddColumnToTable(conn, "ServerSettings", "[SecureImapPort] int");

      var sql = "UPDATE ServerSettings SET "
          + "DisableSecureSmtp=1,"
          + "LogSecureSmtp=0,"
          + "SecureSmtpPort=465,"
          + "DisableSecurePop=1,"
          + "LogSecurePop=0,"
          + "SecurePopPort=995,"
          + "DisableSecureImap=1,"
          + "LogSecureImap=0,"
          + "SecureImapPort=993";
      using(var cmd = conn.CreateCommand()) {
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
      }
    }

    private void InsertSQLiteRow(SqliteConnection conn, DataTable dataTable, string tableName, string columns, DataRow row) {
      // The case-insensitive compare runs this before each ServerSettings insert, so the added
      // columns exist by the time the row is written.
      if(string.Compare(tableName, "ServerSettings", true) == 0) {
        AdjustServerSettingsTable(conn);
      }

      string dataStr = MakeDataStr(row, dataTable.Columns);
      string cmdStr = "INSERT INTO " + QuoteName(tableName) + " (" + columns + ") VALUES (" + dataStr + ")";
      var sqliteCmd = new SqliteCommand(cmdStr, conn);
      try {
        // A failed insert is only logged, so that row is skipped and the copy goes on.
        sqliteCmd.ExecuteNonQuery();
      }
      catch(Exception err) {
        Debug.WriteLine("Possibly badly formatted email." + err.Message + "  Skipping.");
      }
      // When the source had no SecureSmtpPort, the UPDATE that ran before the insert did not see
      // the new row, so running it again gives that row the port defaults.
      if(string.Compare(tableName, "ServerSettings", true) == 0 && !dataTable.Columns.Contains("SecureSmtpPort")) {
        AdjustServerSettingsTable(conn);
      }
    }

    /// <summary>
    /// Produces the VALUES list in the same column order as MakeColumns.
    /// </summary>
    private string MakeDataStr(DataRow row, DataColumnCollection columns) {
      var sb = new StringBuilder();
      for(int index = 0; index < row.ItemArray.Length; index++) {
        object o = row.ItemArray[index];

        string str = "NULL";
        // DBNull turns into an empty string here, so a null date fails to parse and becomes
        // MinValue, and a null bool matches neither text and stays NULL.
        var s = o.ToString().Trim();
        if(columns[index].DataType == typeof(DateTime)) {
          var s1 = GetDateTime(s);
          if(!forSqLite && s1 == DateTime.MinValue) {
            str = "NULL";
          }
          else {
            str = "'" + s1.ToString(sqlDateTimeFormat) + "'";
          }
        }
        else if(columns[index].DataType == typeof(bool)) {
          // Any text other than exactly True or False keeps the NULL default.
          if(s == "True")
            str = "1";
          else if(s == "False")
            str = "0";
        }
        else if(columns[index].ColumnName == "ImapSeparator") {
          // This test comes before the DBNull check, so even a null ImapSeparator is written as
          // '.'.
          str = "'" + '.' + "'";  // "_" causes an issue on import so just make it a period for everyone
        }
        else if(Convert.IsDBNull(o)) {
          str = "NULL";
        }
        else {
          // Every other value, numbers included, becomes a quoted text literal; single quotes are
          // doubled, so O'Neil becomes 'O''Neil'.
          str = "'" + s.Replace("'", "''") + "'";
        }

        sb.Append("," + str);
      }

      sb.Remove(0, 1);
      return sb.ToString();
    }

    private DateTime GetDateTime(string objStr) {
      try {
        // DateTime.Parse uses the current culture, and any failure maps to MinValue, which the
        // caller checks for.
        var dt = DateTime.Parse(objStr);

        return dt;
      }
      catch {
        return DateTime.MinValue;
      }
    }

    private void TruncateSQLiteTable(string tableName, SqliteConnection conn) {
      // Uses DELETE because SQLite has no TRUNCATE statement.
      string cmdTxt = "DELETE FROM " + QuoteName(tableName);
      var cmd = new SqliteCommand(cmdTxt, conn);
      cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Sets port 995 on every ServerSettings row when the column exists and does nothing otherwise.
    /// </summary>
    public void FixSecurePopPort() {
      using(var conn = new SqliteConnection(sqLiteConnString)) {
        conn.Open();
        try {
          if(DbUtils.SQLiteTableContainsColumn(conn, "ServerSettings", "SecurePopPort")) {
            using(var cmd = conn.CreateCommand()) {
              cmd.CommandText = "UPDATE ServerSettings SET SecurePopPort=995";
              cmd.ExecuteNonQuery();
            }
          }
        }
        finally {
          conn.Close();
        }
      }
    }

    public void SQLiteTableToSqlTable(string tableName) {
      // Makes MakeDataStr write unparseable dates as NULL for SQL Server.
      forSqLite = false;

      using(var dt = GetDataFromSQLiteTable(tableName)) {
        using(var conn = new SqlConnection(sqlConnString)) {
          conn.Open();
          try {
            // The table is emptied even when InsertSqlRow later skips every row for it.
            TruncateSqlTable(tableName, conn);
            string columns = MakeColumns(dt);

            int rowCount = dt.Rows.Count;
            for(int i = 0; i < rowCount; i++) {
              DataRow row = dt.Rows[i];
              InsertSqlRow(conn, dt, tableName, columns, row);
              OnShowProgress?.Invoke(i, rowCount);
            }
          }
          finally {
            conn.Close();
          }
        }
      }
    }

    private void InsertSqlRow(SqlConnection conn, DataTable dataTable, string tableName, string columns, DataRow row) {
      string dataStr = MakeDataStr(row, dataTable.Columns);
      try {
        // Both comparisons are case-sensitive, so SpamAssassin and any table whose name contains
        // "Abuse" end up empty after the earlier truncate.
        if(tableName != "SpamAssassin" && !tableName.Contains("Abuse")) {
          string quotedName = QuoteName(tableName);
          // IDENTITY_INSERT is sent in the same batch as the insert, so the identity values copied
          // from SQLite are kept.
          string cmdStr = $"SET IDENTITY_INSERT {quotedName} ON; INSERT INTO {quotedName} (" + columns + ") VALUES (" + dataStr + ")";
          var sqliteCmd = new SqlCommand(cmdStr, conn);
          sqliteCmd.ExecuteNonQuery();
        }
      }
      catch(Exception ex) {
        Dump(ex, tableName, columns, dataStr);
        Debug.WriteLine("Possibly badly formatted email.  Skipping.");
        // Unlike the SQLite direction, the error is rethrown, so the first bad row stops the copy
        // and leaves a truncated, partly filled table.
        throw;
      }
    }

    private void Dump(Exception ex, string tableName, string columns, string dataStr) {
      var sb = new StringBuilder();
      // Details are appended only when that folder exists; otherwise nothing is written.
      if(Directory.Exists("c:\\temp\\")) {
        sb.AppendLine("msg=" + ex.Message);
        sb.AppendLine("Exception type: " + ex.GetType().ToString());
        sb.AppendLine("tableName=" + tableName);
        sb.AppendLine("columns=" + columns);
        sb.AppendLine("dataStr=" + dataStr);

        using(var sw = new StreamWriter("c:\\temp\\dump.txt", true)) {
          sw.WriteLine(sb.ToString());
        }
      }
    }

    private void TruncateSqlTable(string tableName, SqlConnection conn) {
      string cmdTxt = "TRUNCATE TABLE " + QuoteName(tableName);
      var cmd = new SqlCommand(cmdTxt, conn);
      cmd.ExecuteNonQuery();
    }

    private DataTable GetDataFromSQLiteTable(string tableName) {
      var dt = new DataTable();
      List<string> columns = new List<string>();

      using(var conn = new SqliteConnection(sqLiteConnString)) {
        conn.Open();
        try {
          using(var cmd = conn.CreateCommand()) {
            cmd.CommandText = "PRAGMA table_info('" + (tableName ?? string.Empty).Replace("'", "''") + "')";
            var r = cmd.ExecuteReader();
            try {
              while(r.Read()) {
                var columnName = r["name"].ToString();
                var typeName = r["type"].ToString();
                dt.Columns.Add(new DataColumn(columnName, GetType(typeName)));
                columns.Add(columnName);
              }
            }
            finally {
              r.Close();
            }
          }

          using(var cmd = conn.CreateCommand()) {
            var t = string.Join(",", columns);
            // Column names are joined unquoted, while the table name is quoted.
            cmd.CommandText = $"SELECT {t} FROM {QuoteName(tableName)}";
            var r = cmd.ExecuteReader();
            try {
              var objs = new List<object>();
              while(r.Read()) {
                objs.Clear();
                for(int i = 0; i < columns.Count; i++) {
                  objs.Add(r[columns[i]]);
                }
                // Rows.Add converts each value to its column's type from GetType; DBNull is
                // accepted for any column.
                dt.Rows.Add(objs.ToArray());
              }
            }
            finally {
              r.Close();
            }
          }
          return dt;
        }
        finally {
          conn.Close();
        }
      }
    }

    /// <summary>
    /// Substring tests run in order, so "bigint" maps to Int32, "datetime" maps to DateTime, "bit"
    /// maps to Boolean, and anything else, including an empty type, maps to string.
    /// </summary>
    internal static Type GetType(string typeName) {
      if(typeName.ToLower().Contains("int")) {
        return typeof(Int32);
      }
      else if(typeName.ToLower().Contains("bit")) {
        return typeof(Boolean);
      }
      else if(typeName.ToLower().Contains("date")) {
        return typeof(DateTime);
      }
      else {
        return typeof(string);
      }
    }
  }
}

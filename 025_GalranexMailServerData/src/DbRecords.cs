/*
 * Generic ADO.NET helpers that open a connection, build a command from name/value pairs, run it,
 * and copy between columns and public properties by reflection. Column names match property names
 * case-insensitively, with an optional map for columns whose property has another name. ToDb and
 * FromDb adjust values on the way in and out, so callers pass plain CLR values.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Reflection;
using Galranex.MailServer.Db;

namespace Galranex.MailServer.Data
{
	/// <summary>
	/// Moves record properties to and from table columns of the same name (SQL Server and SQLite alike).
	/// </summary>
	internal static class DbRecords
	{
		public static DbCommand Command(DbConnection conn, string sql, params object[] parms)
		{
			DbCommand cmd = conn.CreateCommand();
			cmd.CommandText = sql;
			// parms alternates name and value, e.g. ("@A", 1, "@B", "x"); a trailing name without
			// a value is ignored.
			for (int i = 0; i + 1 < parms.Length; i += 2)
				DbUtils.AddParameter(cmd, (string)parms[i], ToDb(parms[i + 1]));
			return cmd;
		}

		public static DbConnection Open(string connString)
		{
			DbConnection conn = DbUtils.CreateConnection(connString);
			conn.Open();
			return conn;
		}

		public static int Execute(string connString, string sql, params object[] parms)
		{
			using (DbConnection conn = Open(connString))
			using (DbCommand cmd = Command(conn, sql, parms))
				return cmd.ExecuteNonQuery();
		}

		public static object Scalar(string connString, string sql, params object[] parms)
		{
			using (DbConnection conn = Open(connString))
			using (DbCommand cmd = Command(conn, sql, parms))
			{
				object o = cmd.ExecuteScalar();
				// DBNull becomes null, so callers test a single value; an empty result from
				// ExecuteScalar also gives null.
				return o == DBNull.Value ? null : o;
			}
		}

		public static List<string> Strings(string connString, string sql, params object[] parms)
		{
			List<string> list = new List<string>();
			// NULL cells are skipped, so the list can be shorter than the number of rows.
			using (DbConnection conn = Open(connString))
			using (DbCommand cmd = Command(conn, sql, parms))
			using (DbDataReader r = cmd.ExecuteReader())
				while (r.Read())
					if (!r.IsDBNull(0)) list.Add(Convert.ToString(r.GetValue(0)).Trim());
			return list;
		}

		/// <summary>Reads all rows of a SELECT * into new records.</summary>
		public static List<T> Records<T>(string connString, Dictionary<string, string> map, string sql, params object[] parms) where T : new()
		{
			List<T> list = new List<T>();
			using (DbConnection conn = Open(connString))
			using (DbCommand cmd = Command(conn, sql, parms))
			using (DbDataReader r = cmd.ExecuteReader())
				while (r.Read())
				{
					T rec = new T();
					Fill(rec, r, map);
					list.Add(rec);
				}
			return list;
		}

		public static T Record<T>(string connString, Dictionary<string, string> map, string sql, params object[] parms) where T : class, new()
		{
			List<T> list = Records<T>(connString, map, sql, parms);
			// Reads every matching row and keeps the first; returns null when none match.
			return list.Count > 0 ? list[0] : null;
		}

		/// <summary>Sets each property named as a column (or as map[column]; a null map value skips the column).</summary>
		public static void Fill(object rec, DbDataReader r, Dictionary<string, string> map)
		{
			for (int i = 0; i < r.FieldCount; i++)
			{
				string name = r.GetName(i);
				if (map != null && map.ContainsKey(name))
					name = map[name];
				// A NULL cell leaves the property at the value the new record's initializer gave
				// it, e.g. a NULL Name keeps "".
				if (name == null || r.IsDBNull(i))
					continue;
				PropertyInfo p = rec.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				// Columns without a matching writable property are ignored, so SELECT * may return
				// extra columns.
				if (p != null && p.CanWrite)
					p.SetValue(rec, FromDb(r.GetValue(i), p.PropertyType), null);
			}
		}

		/// <summary>Adds @Column parameters with the values of the properties (map: column -> property).</summary>
		public static void AddParameters(DbCommand cmd, object rec, IEnumerable<string> columns, Dictionary<string, string> map)
		{
			foreach (string col in columns)
			{
				string name = map != null && map.ContainsKey(col) ? map[col] : col;
				PropertyInfo p = rec.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				// Parameter names come from column names, not property names, which matches the
				// @col placeholders built by InsertSql and UpdateSql.
				DbUtils.AddParameter(cmd, "@" + col, ToDb(p.GetValue(rec, null)));
			}
		}

		public static string InsertSql(string table, IEnumerable<string> columns)
		{
			// For example, ("T", {"A","B"}) gives "INSERT INTO T (A,B) VALUES (@A,@B)".
			return "INSERT INTO " + table + " (" + string.Join(",", columns) + ") VALUES (@" + string.Join(",@", columns) + ")";
		}

		public static string UpdateSql(string table, IEnumerable<string> columns, string where)
		{
			List<string> sets = new List<string>();
			foreach (string col in columns)
				sets.Add(col + "=@" + col);
			return "UPDATE " + table + " SET " + string.Join(",", sets) + " WHERE " + where;
		}

		public static object ToDb(object value)
		{
			// null is written as an empty string, not as NULL.
			if (value == null)
				return "";
			// 1753 is the lowest year SQL Server's datetime type holds, so earlier dates such as
			// DateTime.MinValue are stored as NULL instead.
			if (value is DateTime && ((DateTime)value).Year < 1753)
				return DBNull.Value;
			return value;
		}

		public static object FromDb(object value, Type type)
		{
			if (type == typeof(string))
				return Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
			if (type == typeof(bool))
			{
				string s = value as string;
				// Text booleans accept "1" or "true" in any case, with spaces trimmed; any other
				// text, e.g. "0" or "yes", is false.
				if (s != null)
					return s.Trim() == "1" || string.Compare(s.Trim(), "true", true) == 0;
				return Convert.ToBoolean(value);
			}
			if (type == typeof(DateTime))
				return value is DateTime ? (DateTime)value : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		public static int ToInt(object value, int defaultValue = -1)
		{
			// NULL or no value gives defaultValue, which is -1 unless a caller passes another
			// value.
			return value == null || value == DBNull.Value ? defaultValue : Convert.ToInt32(value);
		}
	}
}

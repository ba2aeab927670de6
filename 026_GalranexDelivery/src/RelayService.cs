/*
 * Loads the relay service settings from the row of profile "Default" into three properties. Load
 * opens its own connection and reads only the first row. When no row is found, the defaults
 * (false, false, empty) stay as they are.
 */
using System;
using System.Data;
using Galranex.MailServer.Db;

namespace Galranex.Delivery
{
    /// <summary>
    /// Relay service settings (table RelayService, profile "Default"): whether mail goes through the relay service always,
    /// or for the domains listed one a line.
    /// </summary>
    public class RelayService
    {
        public bool AlwaysRelayService { get; set; } = false;

        public bool HoverRelayService { get; set; } = false;

        public string RelayServiceDomains { get; set; } = "";

        public void Load(string connString)
        {
            using (IDbConnection conn = DbUtils.CreateConnection(connString))
            {
                conn.Open();
                using (IDbCommand cmd = DbUtils.CreateCommand("SELECT AlwaysRelayService, HoverRelayService, RelayServiceDomains FROM RelayService WHERE ProfileName=@ProfileName", conn))
                {
                    // The profile name goes in as a parameter instead of into the SQL text.
                    DbUtils.AddParameter(cmd, "@ProfileName", "Default");
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // A NULL column counts as false instead of being passed to
                            // Convert.ToBoolean.
                            AlwaysRelayService = !(reader["AlwaysRelayService"] is DBNull) && Convert.ToBoolean(reader["AlwaysRelayService"]);
                            HoverRelayService = !(reader["HoverRelayService"] is DBNull) && Convert.ToBoolean(reader["HoverRelayService"]);
                            // A NULL here becomes an empty string, because DBNull.ToString returns
                            // "".
                            RelayServiceDomains = reader["RelayServiceDomains"].ToString();
                        }
                    }
                }
            }
        }
    }
}

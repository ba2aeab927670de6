/*
 * Stores and loads, per protocol name, the local IP addresses a listener should bind to, using the
 * IPBinding table. Rows hold "0" for IPAddress.Any, "1" for IPAddress.IPv6Any, or an address's
 * text form. Reading turns any failure into a single IPAddress.Any. Writing replaces all rows for
 * the protocol, collapsing the list to the wildcard markers whenever one is present. Synchronous
 * overloads block on the async ones, and the connection-string overloads open and close their own
 * connection around the shared-connection versions.
 */
using Galranex.MailServer.Db;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Net;
using System.Threading.Tasks;

namespace Galranex.MailServer.Data
{
    public static class IPBinding
    {
        #region Public Functions

        /// <summary>
        /// The caller owns conn and must have opened it. A query error or an unparseable stored
        /// address discards everything read so far and returns a list containing only
        /// IPAddress.Any. A protocol with no rows returns an empty list rather than that fallback.
        /// </summary>
        public static async Task<List<IPAddress>> GetIPBindingAsync(DbConnection conn, string protocol)
        {
            List<IPAddress> ipAddresses = new List<IPAddress>();
            try
            {
                string cmdString = "SELECT IPAddress FROM IPBinding WHERE Protocol=@Protocol";
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = cmdString;
                    DbUtils.AddParameterWithValue(cmd, "@Protocol", DbType.String, protocol);
                    DbDataReader reader = await cmd.ExecuteReaderAsync();
                    try
                    {
                        while (await reader.ReadAsync())
                        {
                            string str = reader["IPAddress"].ToString().Trim();
                            if (str == "0" || str == "1")
                            {
                                if (str =="0")
                                {
                                    ipAddresses.Add(IPAddress.Any);
                                } else if (str =="1")
                                {
                                    ipAddresses.Add(IPAddress.IPv6Any);
                                }
                            }
                            else
                            {
                                ipAddresses.Add(IPAddress.Parse(str));
                            }
                        }
                        return ipAddresses;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
            catch
            {
                ipAddresses.Clear();
                ipAddresses.Add(IPAddress.Any);
                return ipAddresses;
            }
        }

        public static List<IPAddress> GetIPBinding(DbConnection conn, string protocol)
        {
            return GetIPBindingAsync(conn, protocol).Result;
        }

        public static async Task<List<IPAddress>> GetIPBindingAsync(string connString, string protocol)
        {
            DbConnection conn = DbUtils.CreateConnection(connString);
            await conn.OpenAsync();
            try
            {
                return await GetIPBindingAsync(conn, protocol);
            }
            finally
            {
                conn.Close();
            }
        }

        public static List<IPAddress> GetIPBinding(string connString, string protocol)
        {
            return GetIPBindingAsync(connString, protocol).Result;
        }

        private static async Task DeleteOldIPBindingAsync(DbConnection conn, string protocol)
        {
            string cmdString = "DELETE FROM IPBinding WHERE Protocol=@Protocol";
            using (DbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = cmdString;
                DbUtils.AddParameter(cmd, "@Protocol", protocol);
                await cmd.ExecuteNonQueryAsync();
            }
        }

        private static async Task InsertDataAsync(DbConnection conn, string protocol, string ipAddress)
        {
            string cmdString = "INSERT INTO IPBinding (Protocol,IPAddress) VALUES (@Protocol,@IPAddress)";
            using (DbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = cmdString;
                DbUtils.AddParameter(cmd, "@Protocol", protocol);
                DbUtils.AddParameter(cmd, "@IPAddress", ipAddress);
                await cmd.ExecuteNonQueryAsync();
            }
        }

        public static async Task UpdateIPBindingAsync(string connString, string protocol, List<IPAddress> ipAddresses)
        {
            List<string> dataToInsert = new List<string>();
            DbConnection conn = DbUtils.CreateConnection(connString);
            await conn.OpenAsync();
            try
            {
                await DeleteOldIPBindingAsync(conn, protocol);

                if (ipAddresses.Contains(IPAddress.Any) && ipAddresses.Contains(IPAddress.IPv6Any))
                {
                    dataToInsert.Add("0");
                    dataToInsert.Add("1");
                }
                else if (ipAddresses.Contains(IPAddress.Any))
                {
                    dataToInsert.Add("0");
                }
                else if (ipAddresses.Contains(IPAddress.IPv6Any))
                {
                    dataToInsert.Add("1");
                }
                else
                {
                    try
                    {
                        foreach (IPAddress ipAddress in ipAddresses)
                        {
                            dataToInsert.Add(ipAddress.ToString());
                        }
                    }
                    catch
                    {
                        // A failure while converting addresses to text falls back to binding all
                        // IPv4 interfaces.
                        dataToInsert.Clear();
                        dataToInsert.Add("0");
                    }
                }
                foreach (string ipAddress in dataToInsert)
                {
                    await InsertDataAsync(conn, protocol, ipAddress);
                }
            }
            finally
            {
                conn.Close();
            }
        }
        #endregion
    }
}

/*
 * Keeps login tokens in the LoginTokens database table: RegisterToken stores a token with a 30-day
 * expiry, GetUserRecNoByToken maps an unexpired token to a user record number and login name,
 * DeleteToken removes one token and CleanUp purges expired ones. Each call opens its own
 * connection from the given connection string and closes it in a finally block. One static lock
 * serializes all four methods across threads of this process. Times are taken from DateTime.Now,
 * so expiry is stored and compared in local time.
 */
using System;
using System.Data;

using Galranex.MailServer.Db;

namespace Galranex.MailServer.Data
{
    public static class LoginTokens
    {
        /// <summary>
        /// Shared by every method, so a lookup never runs at the same time as an insert or delete
        /// in this process; other processes are not covered.
        /// </summary>
        private static readonly object theLock = new object();

        /// <summary>
        /// Returns -1 when the token is unknown or expired; loginName is cleared first, so a miss
        /// leaves it empty.
        /// </summary>
        public static int GetUserRecNoByToken(string connString, string token, ref string loginName)
        {
            lock (theLock)
            {
                loginName = "";

                IDbConnection conn = DbUtils.CreateConnection(connString);
                conn.Open();
                try
                {
                    // The comparison is strict: a token whose Expires equals the current time is
                    // already treated as expired.
                    string sql = "SELECT UserRecNo,LoginName FROM LoginTokens WHERE Token=@LoginToken AND Expires>@Now";
                    IDbCommand cmd = DbUtils.CreateCommand(sql, conn);

                    DbUtils.AddParameter(cmd, "@LoginToken", token);
                    DbUtils.AddParameter(cmd, "@Now", DateTime.Now);

                    IDataReader dr = cmd.ExecuteReader();
                    try
                    {
                        if (dr.Read())
                        {
                            int userRecNo = Convert.ToInt32(dr["UserRecNo"]);
                            // Surrounding spaces are removed from the stored name before it is
                            // returned.
                            loginName = Convert.ToString(dr["LoginName"]).Trim();

                            return userRecNo;
                        }
                        else
                            return -1;
                    }
                    finally
                    {
                        // The reader is closed before the outer finally closes the connection.
                        dr.Close();
                    }
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        public static void RegisterToken(string connString, string token, string loginName, int userRecNo)
        {
            lock (theLock)
            {
                IDbConnection conn = DbUtils.CreateConnection(connString);
                conn.Open();
                try
                {
                    string sql = "INSERT INTO LoginTokens (Token,LoginName,Expires,UserRecNo) VALUES (@Token,@LoginName,@Expires,@UserRecNo)";
                    IDbCommand cmd = DbUtils.CreateCommand(sql, conn);

                    DbUtils.AddParameter(cmd, "@Token", token);
                    DbUtils.AddParameter(cmd, "@LoginName", loginName);
                    // A token registered at noon stays valid until noon thirty days later.
                    DbUtils.AddParameter(cmd, "@Expires", DateTime.Now.AddDays(30));
                    DbUtils.AddParameter(cmd, "@UserRecNo", userRecNo);

                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        public static void DeleteToken(string connString, string token)
        {
            lock (theLock)
            {
                IDbConnection conn = DbUtils.CreateConnection(connString);
                conn.Open();
                try
                {
                    string sql = "DELETE FROM LoginTokens WHERE Token=@LoginToken";
                    IDbCommand cmd = DbUtils.CreateCommand(sql, conn);

                    DbUtils.AddParameter(cmd, "@LoginToken", token);

                    // An unknown token simply deletes zero rows without raising an error.
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Returns the number of rows deleted.
        /// </summary>
        public static int CleanUp(string connString)
        {
            lock (theLock)
            {
                IDbConnection conn = DbUtils.CreateConnection(connString);
                conn.Open();
                try
                {
                    // A token with Expires exactly equal to now is rejected by lookup but kept
                    // here, and goes on the next run.
                    string sql = "DELETE FROM LoginTokens WHERE Expires<@Now";
                    IDbCommand cmd = DbUtils.CreateCommand(sql, conn);

                    DbUtils.AddParameter(cmd, "@Now", DateTime.Now);

                    return cmd.ExecuteNonQuery();
                }
                finally
                {
                    conn.Close();
                }
            }
        }
    }
}

/*
 * Reads and writes web administrator logins in the WebAdmins table through DbUtils. Each method
 * opens its own connection from the stored connection string and closes it in a finally block, so
 * a failing query still releases it. Reading returns only the lowest-numbered record, and saving
 * chooses between INSERT and UPDATE from RecNo.
 */
using System;
using System.Data;
using Galranex.MailServer.Db;

namespace Galranex.Web
{
    /// <summary>A web administrator login (the WebAdmins table).</summary>
    public class WebAdminRecord
    {
        /// <summary>
        /// -1 marks a record that is not yet stored; SaveWebAdminRec inserts such a record and
        /// updates any other.
        /// </summary>
        public int RecNo { get; set; } = -1;
        public string Login { get; set; } = "";
        public string Password { get; set; } = "";
        public bool CanAdminister { get; set; }
    }

    /// <summary>The web administrators (the WebAdmins table).</summary>
    public class WebAdministration
    {
        private readonly string connString;

        public WebAdministration(string connString)
        {
            this.connString = connString;
        }

        /// <summary>The first administrator record; null when there is none (then nobody can sign in as administrator)</summary>
        public WebAdminRecord GetFirstWebAdminRec()
        {
            IDbConnection conn = DbUtils.CreateConnection(connString);
            // Open comes before the try, so if it throws there is nothing to close and the
            // exception reaches the caller.
            conn.Open();
            try
            {
                // ORDER BY RecNo makes "first" the record with the lowest RecNo, and only that row
                // is read.
                IDbCommand cmd = DbUtils.CreateCommand("SELECT RecNo,Login,Password,CanAdminister FROM WebAdmins ORDER BY RecNo", conn);
                using (IDataReader dr = cmd.ExecuteReader())
                {
                    if (!dr.Read())
                        return null;
                    // Login and Password have surrounding spaces trimmed; a NULL CanAdminister
                    // reads as false and any non-zero value as true.
                    return new WebAdminRecord()
                    {
                        RecNo = Convert.ToInt32(dr["RecNo"]),
                        Login = Convert.ToString(dr["Login"]).Trim(),
                        Password = Convert.ToString(dr["Password"]).Trim(),
                        CanAdminister = dr["CanAdminister"] != DBNull.Value && Convert.ToInt32(dr["CanAdminister"]) != 0
                    };
                }
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>Saves the administrator: a new record when RecNo is -1, else the record RecNo</summary>
        public void SaveWebAdminRec(WebAdminRecord rec)
        {
            IDbConnection conn = DbUtils.CreateConnection(connString);
            conn.Open();
            try
            {
                // RecNo -1 selects the INSERT and leaves the database to assign the new RecNo; the
                // object's RecNo is not updated afterwards.
                IDbCommand cmd = DbUtils.CreateCommand(rec.RecNo == -1 ?
                    "INSERT INTO WebAdmins (Login,Password,CanAdminister) VALUES (@Login,@Password,@CanAdminister)" :
                    "UPDATE WebAdmins SET Login=@Login,Password=@Password,CanAdminister=@CanAdminister WHERE RecNo=@RecNo", conn);
                DbUtils.AddParameter(cmd, "@Login", rec.Login);
                DbUtils.AddParameter(cmd, "@Password", rec.Password);
                // The flag is stored as 1 or 0, which GetFirstWebAdminRec reads back by testing
                // for non-zero.
                DbUtils.AddParameter(cmd, "@CanAdminister", rec.CanAdminister ? 1 : 0);
                DbUtils.AddParameter(cmd, "@RecNo", rec.RecNo);
                cmd.ExecuteNonQuery();
            }
            finally
            {
                conn.Close();
            }
        }
    }
}

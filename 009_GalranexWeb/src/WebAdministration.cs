using System;
using System.Data;
using Galranex.MailServer.Db;

namespace Galranex.Web
{
    /// <summary>A web administrator login (the WebAdmins table).</summary>
    public class WebAdminRecord
    {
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
            conn.Open();
            try
            {
                IDbCommand cmd = DbUtils.CreateCommand("SELECT RecNo,Login,Password,CanAdminister FROM WebAdmins ORDER BY RecNo", conn);
                using (IDataReader dr = cmd.ExecuteReader())
                {
                    if (!dr.Read())
                        return null;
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
    }
}

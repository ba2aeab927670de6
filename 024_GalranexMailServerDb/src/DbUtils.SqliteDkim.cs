/*
 * Brings an SQLite database's DKIM signing settings forward in two steps. AddDKIMToMailbagsSQLite
 * adds the signing columns to Mailbags once and fills every existing row with defaults.
 * AdjustDKIMSQLite, which acts only while no DKIM table exists, creates that table, copies each
 * Mailbags row's settings into it and drops the moved columns from Mailbags. The copy reads those
 * columns, so Mailbags must hold them before the second step runs.
 */
using System.Security.Cryptography;
using System.Data.SqlClient;
using Microsoft.Data.Sqlite;

namespace Galranex.MailServer.Db
{
    public partial class DbUtils
    {
        static void AddDKIMToMailbagsSQLite(SqliteConnection conn)
        {
            // Only UseDomainKeys is checked because the five columns are added together, so its
            // presence stands for all of them.
            if (!SQLiteTableContainsColumn(conn, "Mailbags", "UseDomainKeys"))
            {
                SQLiteAddColumnToTable(conn, "Mailbags", "[UseDomainKeys] bit");
                SQLiteAddColumnToTable(conn, "Mailbags", "[PrivateKey] char[2048]");
                SQLiteAddColumnToTable(conn, "Mailbags", "[Canonicalization] char[16]");
                SQLiteAddColumnToTable(conn, "Mailbags", "[Selector] char[128]");
                SQLiteAddColumnToTable(conn, "Mailbags", "[RsaSha] nchar[24]");
                // Runs without a WHERE clause because the new columns start empty: signing off,
                // empty key and selector, simple/simple canonicalization and rsa-sha256.
                string str = "UPDATE Mailbags SET UseDomainKeys=0,PrivateKey='',Canonicalization='simple/simple',Selector='',RsaSha='rsa-sha256'";
                using (SqliteCommand cmd = new SqliteCommand(str,conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        static void AdjustDKIMSQLite(SqliteConnection conn)
        {
            if(!SQLiteTableExists(conn, "DKIM"))
            {
                // RecNo is assigned by SQLite autoincrement, and each row carries its own
                // DomainName.
                string str = "CREATE TABLE [DKIM] ([RecNo] INTEGER PRIMARY KEY AUTOINCREMENT,[DomainName] char[128],[PrivateKey] char[2048],[Enabled] bit,[Canonicalization] char[16],[Selector] char[128],[RsaSha] char[32])";
                using (SqliteCommand cmd = new SqliteCommand(str, conn))
                {
                   cmd.ExecuteNonQuery();
                }

                // Gives one DKIM row per Mailbags row, with UseDomainKeys becoming Enabled.
                str = "INSERT INTO DKIM (DomainName,PrivateKey,Enabled,Canonicalization,Selector,RsaSha) SELECT DomainName,PrivateKey,UseDomainKeys,Canonicalization,Selector,RsaSha FROM Mailbags";
                using (SqliteCommand cmd = new SqliteCommand(str, conn))
                {
                   cmd.ExecuteNonQuery();
                }

                // Four statements in one command text remove the copied columns, while
                // UseDomainKeys stays in Mailbags.
                str = "ALTER TABLE Mailbags DROP COLUMN Selector; ALTER TABLE Mailbags DROP COLUMN PrivateKey; ALTER TABLE Mailbags DROP COLUMN Canonicalization; ALTER TABLE Mailbags DROP COLUMN RsaSha";
                using (SqliteCommand cmd = new SqliteCommand(str, conn))
                {
                   cmd.ExecuteNonQuery();
                }
            }
        }
    }
}

/*
 * Restores mail server data from a backup folder given as the only argument, after checking that
 * the mail service is stopped and the user confirms. The database is restored first and the users
 * folder second. For SQL Server this runs a RESTORE through the master catalog; for any other
 * database type it copies a SQLite file over the configured data source. The users directory is
 * deleted and rebuilt recursively from the backup's _users subfolder. Any exception stops the
 * remaining steps, and its message is printed before waiting for ENTER.
 */
using System;
using Microsoft.Data.Sqlite;
using System.Data.SqlClient;
using System.IO;
using System.ServiceProcess;
using Galranex.MailServer.Settings;
using Galranex.MailServer.Interfaces;

namespace DataRestore
{
    class Program
    {

        static void Main(string[] args)
        {
            if (args.Length == 1)
            {
                try
                {
                    // The restore overwrites the database and files the running service would be
                    // using, so it aborts unless the service is stopped.
                    if(ServiceIsRunning()) throw new Exception("Please stop the GalraNex Mail Server Service before performing restore");
                    string folderName = args[0];
                    PerformRestore(folderName);
                }
                catch(Exception ex)
                {
                    Console.WriteLine("Error: " + ex.Message + ". Press ENTER to exit");
                    Console.ReadLine();
                }
            }
            else
                Console.WriteLine("Usage:\r\n  DataRestore backupFolderName");
        }

        static bool ServiceIsRunning()
        {
            var serviceController = new ServiceController("GalraNexMailServerNet");
            // Any status other than Running, such as paused or stopping, counts as not running.
            return serviceController.Status == ServiceControllerStatus.Running;
        }

        static void PerformRestore(string folderName)
        {
            IServerSettings serverSettings = new XmlServerSettings();

            Console.WriteLine("This will overwrite your existing settings, users and their emails");
            Console.Write("Are you sure you want to proceed [N/y]? ");
            string yesOrNo = Console.ReadLine();
            // The check ignores case, so "y" or "Yes" proceed; any other answer, including empty
            // input, returns without changing anything.
            if(yesOrNo.ToUpper() == "Y" || yesOrNo.ToUpper() == "YES")
            {
                Console.WriteLine("Restoring the database...");
                // If the database restore throws, the user folders are left as they were.
                RestoreDatabase(serverSettings, folderName);
                Console.WriteLine("Database restore was successful");
                Console.WriteLine("Restoring user folders...");
                CopyUsersFolder(serverSettings, folderName);
                Console.WriteLine("User folders restore was successful");
                Console.WriteLine("Data has been successfully restored.");
            }
        }

        static void CopyUsersFolder(IServerSettings serverSettings, string folderName)
        {
            string source = folderName + "/_users/";
            string dest = serverSettings.UsersPath;
            CopyDirectory(source, dest);
        }

        static void CopyDirectory(string srcDirectory, string destDirectory)
        {
            // The destination is deleted first so that files missing from the backup do not
            // survive. After a wipe the next check is always true, so the folder is recreated.
            if (Directory.Exists(destDirectory))
                WipeDirectory(destDirectory);
            if (!Directory.Exists(destDirectory))
                Directory.CreateDirectory(destDirectory);

            string[] files = Directory.GetFiles(srcDirectory);
            Console.WriteLine(string.Format("Copying {0} files from {1}", files.Length, srcDirectory));
            foreach (string file in files)
            {
                // Use static Path methods to extract only the file name from the path.
                string fileName = Path.GetFileName(file);
                string destFile = destDirectory + "/" + fileName;
                File.Copy(file, destFile, true);
            }

            // Each subdirectory is copied by a recursive call with trailing slashes added. Its
            // destination was already removed along with the parent, so the nested wipe finds
            // nothing.
            string[] subDirectories = Directory.GetDirectories(srcDirectory);
            foreach (string subDirectory in subDirectories)
            {
                string subDirectoryName = Path.GetFileName(subDirectory);
                string destSubDir = destDirectory + "/" + subDirectoryName + "/";
                CopyDirectory(subDirectory + "/", destSubDir);
            }
        }

        static void WipeDirectory(string directory)
        {
            DirectoryInfo di = new DirectoryInfo(directory);
            if (di.Exists)
                di.Delete(true);
        }

        static void RestoreDatabase(IServerSettings serverSettings, string folderName)
        {
            // Only the exact lowercase value "sql" selects SQL Server; every other value takes the
            // SQLite branch.
            if (serverSettings.DbType.Equals("sql"))
            {
                SqlConnection serverConnection = new SqlConnection(MakeConnectionString(serverSettings.ConnectionString));
                serverConnection.Open();
                try
                {
                    string source = folderName + "/MailServerData.bak";
                    string query = "RESTORE DATABASE MailServerData FROM DISK=@source";
                    var command = new SqlCommand(query, serverConnection);
                    command.Parameters.AddWithValue("@source", source);
                    // The timeout is 600 seconds because a large restore can outrun the usual
                    // 30-second command default.
                    command.CommandTimeout = 600;
                    command.ExecuteNonQuery();
                }
                finally
                {
                    serverConnection.Close();
                }
            }
            else
            {
                var conn_string = new SqliteConnectionStringBuilder(serverSettings.ConnectionString);
                string source = folderName + "/MailServerData.s3db";
                string dest = conn_string.DataSource;
                // The backup file replaces the database file named by the connection string's Data
                // Source, overwriting it if present.
                File.Copy(source, dest, true);
            }
        }

        static string MakeConnectionString(string connString)
        {
            string result = connString;

            var conn_string = new SqlConnectionStringBuilder(connString);
            // Switching the catalog to master lets RESTORE replace MailServerData, which cannot be
            // restored while the connection is using it. For example, "Server=s;Initial
            // Catalog=MailServerData" becomes "Server=s;Initial Catalog=master".
            conn_string.InitialCatalog = "master";
            result = conn_string.ToString();

            return result;
        }
    }
}

/*
 * Command-line tool that backs up a mail server's database and user files into a folder given as
 * the only argument. Main refuses to run while the mail server's Windows service is running and
 * reports any failure as one error line. PerformBackup reads the XML server settings, then backs
 * up the database before copying the users folder tree, so a database failure skips the folder
 * copy. SQL Server data is backed up with a BACKUP DATABASE command; any other database type is
 * treated as SQLite and its file is copied.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Galranex.MailServer.Settings;
using Galranex.MailServer.Interfaces;
using System.IO;
using System.ServiceProcess;
using Microsoft.Data.Sqlite;

namespace DataBackup
{
  class Program
  {
    static void Main(string[] args)
    {
      // Any argument count other than exactly one prints the usage text.
      if (args.Length == 1)
      {
        try
        {
          // If the service is not installed, reading Status throws, and that is reported through
          // the catch below like any backup error.
          if (ServiceIsRunning())
            throw new Exception("Please stop the GalraNex Mail Server Service before performing backup");
          
          string folderName = args[0];
          PerformBackup(folderName);
          
        }
        catch (Exception ex)
        {
          Console.WriteLine("Error: " + ex.Message);
        }
      }
      else
      {
        Console.WriteLine("Usage:\r\n  DataBackup backupFolderName");
      }
    }

    private static bool ServiceIsRunning()
    {
      ServiceController sc = new ServiceController("GalraNexMailServerNet");

      return sc.Status == ServiceControllerStatus.Running;
    }

    static void PerformBackup(string folderName)
    {
      IServerSettings serverSettings = new XmlServerSettings();

      Console.WriteLine("Starting database backup");
      BackupDatabase(serverSettings, folderName);
      Console.WriteLine("Database backup was successful");

      Console.WriteLine("Starting backup of user folders");
      CopyUsersFolder(serverSettings, folderName);
      Console.WriteLine("User folders backup was successful");

      Console.WriteLine("Backup successfully completed");
    }

    static void CopyUsersFolder(IServerSettings serverSettings, string folderName)
    {
      string usersFolder = serverSettings.UsersPath;
      // User files land in an _users subfolder, e.g. folder "D:\bk" gives "D:\bk/_users/".
      string destinationFolder = folderName + "/_users/";

      CopyDirectory(usersFolder, destinationFolder);
    }

    static void CopyDirectory(string srcDirectory, string destDirectory)
    {
      // Each destination level is created as the recursion descends, so only the top backup path
      // needs to be supplied.
      if (!Directory.Exists(destDirectory))
        Directory.CreateDirectory(destDirectory);

      string[] files = Directory.GetFiles(srcDirectory);

      Console.WriteLine(string.Format("Copying {0} files from {1}", files.Length, srcDirectory));

      foreach (string filePath in files)
      {
        string fileName = Path.GetFileName(filePath);
        string destPath = destDirectory + "/" + fileName;

        // Overwrite is allowed so rerunning into the same backup folder replaces earlier copies.
        File.Copy(filePath, destPath, true);
      }
      
      string[] subDirs = Directory.GetDirectories(srcDirectory);

      foreach (string subDir in subDirs)
      {
        string subDirName = Path.GetFileName(subDir);

        string destDir = destDirectory + "/" + subDirName + "/";
        
        CopyDirectory(subDir + "/", destDir);
      }
    }

    static void BackupDatabase(IServerSettings serverSettings, string folderName)
    {
      // Case-sensitive match on "sql"; any other value, including "SQL", takes the SQLite branch.
      if (serverSettings.DbType.Equals("sql"))
      {
        SqlConnection conn = new SqlConnection(MakeConnectionString(serverSettings.ConnectionString));
        conn.Open();

        try
        {
          // sql backup
          string backupDbFilePath = folderName + "/MailServerData.bak";

          // An old .bak is removed first because BACKUP DATABASE appends to an existing file by
          // default.
          if (File.Exists(backupDbFilePath))
            File.Delete(backupDbFilePath);

          string sql = "BACKUP DATABASE MailServerData TO DISK=@backupPath";
          SqlCommand comm = new SqlCommand(sql, conn);
          comm.Parameters.AddWithValue("@backupPath", backupDbFilePath);
          
          // Timeout is in seconds, giving the backup ten minutes instead of the 30-second default.
          comm.CommandTimeout = 600;
          comm.ExecuteNonQuery();
        }
        finally
        {
          conn.Close();
        }
      }
      else
      {
        // sqlite backup
        SqliteConnectionStringBuilder connBuilder = new SqliteConnectionStringBuilder(serverSettings.ConnectionString);
        // DataSource holds the SQLite file path, which is copied with overwrite.
        string dbFilePath = connBuilder.DataSource;
        string backupDbFilePath = folderName + "/MailServerData.s3db";

        File.Copy(dbFilePath, backupDbFilePath, true);
      }

    }

    static string MakeConnectionString(string connString)
    {
      // replace the initial catalog value
      SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connString);
      // The connection targets master, since the database to back up is named in the command
      // itself.
      builder.InitialCatalog = "master";

      return builder.ToString();
    }
  }
}

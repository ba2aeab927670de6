/*
 * Deletes messages older than a day count given on the command line, and removes "orphans", for
 * every principal user of every domain group. Main parses the count into the shared static days
 * and DoJob lists groups and users from the database. WipeMessages then walks each user's folders
 * on disk, and WipeSubFolder asks the database to wipe each folder and recurses into its
 * subfolders. Totals are summed back up through ref parameters.
 */
using Galranex.MailServer.Data;
using Galranex.MailServer.Db;
using Galranex.MailServer.Settings;
using Galranex.MailServer.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;

namespace WipeOldMessages
{
    class Program
	{
        static string usageStr = "Usage: WipeOldMessages NumOfDays\r\nExample:\r\nWipeOldMessages 365\r\n";
        static IServerSettings serverSettings = new XmlServerSettings();
        static int days = 0;

        static void Main(string[] args)
        {
            try
            {
                if (args.Length != 1) throw new ArgumentException(usageStr);
                // A non-numeric argument makes Convert.ToInt32 throw, so the error is reported by
                // the catch below and nothing is deleted.
                days = Convert.ToInt32(args[0]);
                DoJob();
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: " + ex.Message);
            }
            // Waits for Enter before exiting, even after an error.
            Console.ReadLine();
        }

        static void DoJob()
        {
            Console.WriteLine(string.Format("Deleting \"orphans\" and messages older than {0} days.", days));
            DbUtils.DbType = serverSettings.DbType;
            Console.WriteLine(string.Format("Database Type is {0}", DbUtils.DbType));
            int count = 0, orphans = 0;
            List<string> domainGroups = DomainsAndGroups.GetDomainGroups(serverSettings.ConnectionString);
			foreach (string dg in domainGroups)
			{
				List<string> users = Users.GetPrincipalUsers(serverSettings.ConnectionString, dg);
				foreach (string us in users)
				{
                    int c = 0, o = 0;
                    WipeMessages(us, dg, ref c, ref o);
                    count += c;
                    orphans += o;
				}
			}
            Console.WriteLine();
            Console.WriteLine(string.Format("Deleted {0} messages and removed {1} \"orphans\"", count, orphans));
        }

        static void WipeMessages(string userName, string domainGroup, ref int count, ref int orphans)
        {
            Console.WriteLine(string.Format("Deleting messages for user {0}, domain group {1}", userName, domainGroup));
            // Reset so that only this user's folders are summed into the caller's totals.
            count = 0; orphans = 0;
            // If this directory is missing, GetDirectories throws, and the exception ends the
            // whole run.
            string path = serverSettings.UsersPath + "/" + domainGroup + "/" + userName + "/";
            string[] folders = Directory.GetDirectories(path);
            foreach (string folder in folders)
            {
                int c = 0, o = 0;
                WipeSubFolder(folder, ref c, ref o);
                count += c;
                orphans += o;
            }
            Console.WriteLine(string.Format("Deleted {0} messages and removed {1} \"orphans\"", count, orphans));
        }

        static void WipeSubFolder(string folder, ref int count, ref int orphans)
        {
            // The cutoff is midnight at the start of today minus days, so for 365 it does not
            // depend on the time of day.
            count = Mailboxes.WipeOldMessages(serverSettings.ConnectionString, folder, DateTime.Today.AddDays(-days));
            // Blocks on the asynchronous delete before recursing.
            orphans = Mailboxes.DeleteOrphansAsync(serverSettings.ConnectionString, folder).Result;
            string[] folders = Directory.GetDirectories(folder);
            foreach (string f in folders)
            {
                int c = 0;
                int o = 0;
                WipeSubFolder(f, ref c, ref o);
                count += c;
                orphans += o;
            }           
        }
    }
}

/*
 * Windows helpers: one writes a warning to the event log under a given source, and one lists the
 * SQL Server instances named in the registry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Win32;

namespace Galranex.MailServer.Utils
{
    public static class ServiceUtils
    {
        public static void AddWarningToEventLog(string message, string source)
        {
            EventLog.WriteEntry(source, message, EventLogEntryType.Warning);
        }

        // Instances of SQL Server installed on this machine, as named in the registry
        public static List<string> GetSqlServerInstances()
        {
            List<string> instances = new List<string>();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server"))
            {
                // A missing key, or a value that is not a string array, gives an empty list
                // instead of null.
                string[] names = key == null ? null : key.GetValue("InstalledInstances") as string[];
                if (names != null)
                    instances.AddRange(names);
            }
            return instances;
        }
    }
}

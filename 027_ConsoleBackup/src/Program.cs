/*
 * Runs a backup when given exactly one argument, the target folder; otherwise prints usage with an
 * example file name built from the current time.
 */
using System;

namespace ConsoleBackup
{
	class Program
	{
		static void Main(string[] args)
		{
			if (args.Length == 1)
			{
				BackupHandler.ProcessBackup(args[0]);
			}
			else
			{
				Console.WriteLine("Usage:");
				Console.WriteLine("ConsoleBackup.exe <BackupPath>");
				Console.WriteLine();
				Console.WriteLine("Example:");
				Console.WriteLine("ConsoleBackup.exe C:\\MyBackups\\");
				Console.WriteLine();
				Console.WriteLine(String.Format("Will create backup C:\\MyBackups\\MSBackup-{0:yyyy-MM-dd-HH-mm-ss}.zip", DateTime.Now));
			}
		}
	}
}

using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;

namespace MailServerUi
{
    /// <summary>Zip helpers of the main window's backup and restore.</summary>
    public static class Archiver
    {
        /// <summary>
        /// Writes fileName + ".zip" holding the listed files under their names; a name is taken from directory,
        /// or else from the folder of fileName. Reports progress to the worker and stops when it is cancelled.
        /// </summary>
        public static void ZipFile(string fileName, List<string> files, string directory, BackgroundWorker worker)
        {
            string zipName = fileName + ".zip";
            if (File.Exists(zipName)) File.Delete(zipName);
            using (ZipArchive zip = System.IO.Compression.ZipFile.Open(zipName, ZipArchiveMode.Create))
            {
                for (int i = 0; i < files.Count; i++)
                {
                    if (worker != null && worker.CancellationPending) return;
                    string source = Path.Combine(directory, files[i]);
                    if (!File.Exists(source)) source = Path.Combine(Path.GetDirectoryName(fileName), files[i]);
                    zip.CreateEntryFromFile(source, files[i].Replace('\\', '/'));
                    if (worker != null && worker.WorkerReportsProgress) worker.ReportProgress(100 * (i + 1) / files.Count);
                }
            }
        }

        /// <summary>Number of files (not folders) in a zip file.</summary>
        public static int CountFiles(string zipFile)
        {
            using (ZipArchive zip = System.IO.Compression.ZipFile.OpenRead(zipFile))
            {
                int count = 0;
                foreach (ZipArchiveEntry entry in zip.Entries)
                    if (entry.Name != "") count++;
                return count;
            }
        }
    }
}

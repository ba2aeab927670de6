/*
 * Finds every log file named ms*.log under the configured log folder and its subfolders, and
 * removes those dated before the cutoff. Each file is dated from the stamp in its name or, failing
 * that, from its last write time. Removal is either a plain delete or a move to the recycle bin.
 * On Windows the move goes through the shell; elsewhere it goes to the freedesktop.org trash
 * folders. The first file that throws ends the run with that exception.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using Galranex.MailServer.Settings;

namespace MailServerUi
{
    /// <summary>
    /// Deletes, or moves to the recycle bin, the log files (ms yyMMdd[HH] .log, also in the per-protocol folders of separate logs)
    /// older than a number of days. ProgressCallback gets the number of files done so far.
    /// </summary>
    public class DeleteLogsManager
    {
        private readonly string logPath;

        public Action<int> ProgressCallback { get; set; } = null;

        public DeleteLogsManager(string connectionString)
        {
            logPath = new XmlServerSettings(false).LogPath;
        }

        public void Run(int ageDays, bool useRecycleBin)
        {
            if (!Directory.Exists(logPath)) return;
            // The cutoff is midnight N days ago. With ageDays 30, a file stamped 30 days ago (at
            // any hour) is kept, and one stamped 31 days ago is removed.
            DateTime cutoff = DateTime.Today.AddDays(-ageDays);
            int done = 0;
            foreach (string file in Directory.GetFiles(logPath, "ms*.log", SearchOption.AllDirectories))
            {
                if (GetLogDate(file) >= cutoff) continue;
                if (useRecycleBin) Recycle(file); else File.Delete(file);
                done++;
                // Receives the running count of files removed, not a total; the total is never
                // counted in advance.
                ProgressCallback?.Invoke(done);
            }
        }

        private static DateTime GetLogDate(string file)
        {
            // Drops the two-character prefix, which the ms*.log search guarantees is there. Eight
            // characters are parsed with the hour, any other length as a date only. A stamp that
            // does not parse falls back to the file's last write time.
            string stamp = Path.GetFileNameWithoutExtension(file).Substring(2);
            DateTime date;
            if (DateTime.TryParseExact(stamp, stamp.Length == 8 ? "yyMMddHH" : "yyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date;
            return File.GetLastWriteTime(file);
        }

        private static void Recycle(string file)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // pFrom is a path list that must end in a double null, hence the extra characters.
                // FOF_ALLOWUNDO sends the file to the recycle bin, and the other flags suppress
                // dialogs.
                var op = new SHFILEOPSTRUCT { wFunc = FO_DELETE, pFrom = Path.GetFullPath(file) + "\0\0", fFlags = FOF_ALLOWUNDO | FOF_NOCONFIRMATION | FOF_SILENT | FOF_NOERRORUI };
                int rc = SHFileOperation(ref op);
                if (rc != 0) throw new IOException("Cannot move " + file + " to the recycle bin (" + rc + ")");
                return;
            }
            // freedesktop.org trash: $XDG_DATA_HOME/Trash/files and a .trashinfo in Trash/info
            string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            if (string.IsNullOrEmpty(dataHome))
                dataHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".local", "share");
            string files = Path.Combine(dataHome, "Trash", "files"), info = Path.Combine(dataHome, "Trash", "info");
            Directory.CreateDirectory(files);
            Directory.CreateDirectory(info);
            string name = Path.GetFileName(file);
            // If the name is already taken in the trash, it becomes base.1.ext, base.2.ext and so
            // on, checking both the file and its .trashinfo.
            for (int i = 1; File.Exists(Path.Combine(files, name)) || File.Exists(Path.Combine(info, name + ".trashinfo")); i++)
                name = Path.GetFileNameWithoutExtension(file) + "." + i + Path.GetExtension(file);
            // The .trashinfo is written before the move. It holds the original full path escaped
            // as a URI and the local deletion time.
            File.WriteAllText(Path.Combine(info, name + ".trashinfo"), "[Trash Info]\nPath=" + Uri.EscapeUriString(Path.GetFullPath(file)) +
                "\nDeletionDate=" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) + "\n");
            File.Move(file, Path.Combine(files, name));
        }

        private const int FO_DELETE = 3;
        private const ushort FOF_SILENT = 0x4, FOF_NOCONFIRMATION = 0x10, FOF_ALLOWUNDO = 0x40, FOF_NOERRORUI = 0x400;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public int wFunc;
            public string pFrom;
            public string pTo;
            public ushort fFlags;
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);
    }
}

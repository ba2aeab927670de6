using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;

namespace Galranex.MailServer.ClamAntiVirus
{
    public class ClamAV
    {
        #region Private Methods

        /// <summary>
        ///     Writes the data to a file with a random name in the windows temp directory.
        /// </summary>
        /// <returns>Full path to a file in the Windows Temp directory.</returns>
        private static string GetTempFile(string data)
        {
            //Check if the temp folder variable exists
            string tmpDir = Environment.GetEnvironmentVariable("temp");
            // Falls back when "temp" is unset or names a missing folder.
            if (string.IsNullOrEmpty(tmpDir) || !Directory.Exists(tmpDir))
            {
                tmpDir = Path.GetTempPath();
                Directory.CreateDirectory(tmpDir);
            }

            var fileName = Guid.NewGuid().ToString("n") + ".eml";
            var filePath = Path.Combine(tmpDir, fileName);
            using (var sw = new StreamWriter(filePath))
            {
                sw.WriteLine(data);
            }

            return filePath;
        }

        public static bool ServiceIsRunning()
        {
            var client = new TcpClient();
            try
            {
                client.Connect("localhost",3310);
                client.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static void TryDeleteFile(string tempFileName)
        {
            try
            {
                File.Delete(tempFileName);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }

        #endregion

        /// <summary>
        ///     Check a particular email and its attachment for viruses.  Clam must
        ///     be installed on the current host.  If Clam is not installed function will always
        ///     return false.
        /// </summary>
        /// <param name="data">The email to evaluate for viruses.</param>
        /// <param name="clamPath">The folder that holds the Clam executables.</param>
        /// <returns>True if virus found.  False if no virus found or if error.</returns>
        public static bool ContainsVirus(string data, string clamPath)
        {
            try
            {
                string clamEXE;
                // Whenever a local listener accepts on port 3310, the daemon client is used;
                // otherwise the standalone scanner runs.
                if (ServiceIsRunning())
                    clamEXE = Path.Combine(clamPath, "clamdscan.exe");
                else
                    clamEXE = Path.Combine(clamPath, "clamscan.exe");

                string tempFileName = GetTempFile(data);
                // The temp file is removed whether the scan returns or throws.
                try
                {
                    //Scan the file for viruses.
                    var p = new Process();
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.FileName = clamEXE;
                    // Quoting keeps a temp path with spaces as one argument.
                    p.StartInfo.Arguments = "\"" + tempFileName + "\"";
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.Start();
                    // Standard output is read to the end before waiting, so the scanner cannot
                    // stall on a full redirected pipe while this waits for it to exit.
                    string output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    // The verdict rests only on this summary text; any other output, including an
                    // error message, yields false.
                    return (output.Contains("Infected files: 1"));
                }
                finally
                {
                    //Delete the temporary email file.
                    TryDeleteFile(tempFileName);
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing executable, reports no virus.
                Debug.WriteLine(ex.Message);
                return false;
            }
        }
    }
}

/*
 * Holds the settings for one remote forward: recipient, sender, target server address and port, a
 * folder name and a list of UIDL strings. Each is a plain get/set pair with no checks.
 */
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;

namespace MailServerUi
{
    internal class RemoteForwardRecord
    {
        private string recipient = "";
        public string Recipient { get => recipient; set => recipient = value; }
        private string from = "";
        public string From { get => from; set => from = value; }
        private string serverAddress = "";
        public string ServerAddress { get => serverAddress; set => serverAddress = value; }
        /// <summary>
        /// The port is 25 until a caller sets another value, and the setter accepts any int.
        /// </summary>
        private int serverPort = 25;
        public int ServerPort { get => serverPort; set => serverPort = value; }
        private string folderName = "";
        public string FolderName { get => folderName; set => folderName = value; }
        /// <summary>
        /// Starts as an empty list so callers can add to it at once; the setter replaces the whole
        /// list.
        /// </summary>
        private List<string> uidls = new List<string>();
        public List<string> Uidls { get => uidls; set => uidls = value; }
    }
}

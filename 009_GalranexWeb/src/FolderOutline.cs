using System.Collections.Generic;
using System.IO;

namespace Galranex.Web
{
    /// <summary>
    /// The mail folders under a user's root, as paths relative to it ('\' between levels, names as stored);
    /// the INBOX folder is listed as "Inbox".
    /// </summary>
    public class FolderOutline : List<string>
    {
        public FolderOutline(string userRoot)
        {
            if (Directory.Exists(userRoot))
                AddFolders(userRoot, "");
        }

        private void AddFolders(string folder, string prefix)
        {
            foreach (string dir in Directory.GetDirectories(folder))
            {
                string name = Path.GetFileName(dir);
                if (prefix == "" && string.Compare(name, "INBOX", true) == 0)
                    name = "Inbox";
                Add(prefix + name);
                AddFolders(dir, prefix + name + "\\");
            }
        }
    }
}

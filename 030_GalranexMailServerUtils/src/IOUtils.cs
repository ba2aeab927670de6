/*
 * Helpers that create, delete, rename and recursively copy directories.
 */
using System;
using System.IO;

namespace Galranex.MailServer.Utils
{
    public static class IOUtils
    {
        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        // Removes the directory with everything in it; nothing to do when it is not there
        public static void WipeDirectory(string path)
        {
            if (!Directory.Exists(path))
                return;
            foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                File.SetAttributes(file, FileAttributes.Normal);
            Directory.Delete(path, true);
        }

        public static void RenameDirectory(string oldPath, string newPath)
        {
            // Trailing slashes are trimmed, so a path given as "mail\" and one given as "mail"
            // both name the folder itself.
            string src = oldPath.TrimEnd('/', '\\');
            string dst = newPath.TrimEnd('/', '\\');
            // A missing source is not an error; nothing is moved.
            if (Directory.Exists(src))
                Directory.Move(src, dst);
        }

        public static void CopyDirectory(string srcPath, string dstPath)
        {
            // Existing files in the target are overwritten; each subfolder is copied by recursion,
            // building the same tree under dstPath.
            Directory.CreateDirectory(dstPath);
            foreach (string file in Directory.GetFiles(srcPath))
                File.Copy(file, Path.Combine(dstPath, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(srcPath))
                CopyDirectory(dir, Path.Combine(dstPath, Path.GetFileName(dir)));
        }
    }
}

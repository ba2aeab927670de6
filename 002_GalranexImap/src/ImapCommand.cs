/*
 * Splits a raw IMAP command line into a tag, a command word and an argument string. "A1 LOGIN user
 * pass" gives Tag "A1", Command "LOGIN", and Arguments built from "user pass".
 */
using System;

namespace Galranex.Imap
{
    internal class ImapCommand
    {
        public ImapCommand(string cmdString)
        {
            CmdString = cmdString;
        }

        public string Tag { get; set; }
        public string Command { get; set; }
        public string Arguments { get; set; }
        public string CmdString
        {
            // Rebuilds only the tag and command, so the arguments are not included.
            get => Tag + " " + Command;
            set
            {
                int s = value.IndexOf(' ');
                if (s > 0)
                {
                    Tag = value.Substring(0, s).Trim();
                    string line = value.Substring(s).Trim();
                    // The first space is replaced, so "A2 AUTHENTICATE PLAIN" gives Command
                    // "AUTHENTICATE_PLAIN" with empty Arguments.
                    if (line.ToLower().StartsWith("authenticate "))
                    {
                        int k = line.IndexOf(' ');
                        if (k > 0)
                        {
                            line = line.Substring(0, k) + "_" + line.Substring(k + 1);
                        }
                    }
                    int p = line.IndexOf(' ');
                    if (p > -1)
                    {
                        Command = line.Substring(0, p).Trim();
                        Arguments = MailServer.Utils.StringUtils.Unbracket(line.Substring(p).Trim());
                    }
                    else
                    {
                        Command = line;
                        Arguments = "";
                    }
                }
                else
                {
                    // A line with no space, or one whose first space is at index 0, becomes the
                    // tag alone, and Arguments is left unchanged.
                    Tag = value;
                    Command = "";
                }
            }
        }
    }
}

/*
 * Splits a command line into a first-token Command and space-separated Arguments, and CmdString's
 * getter joins them back with single spaces. Before splitting, the setter turns the multi-word
 * verbs MAIL FROM:, RCPT TO:, AUTH LOGIN, AUTH PLAIN and AUTH CRAM-MD5 into single lowercase
 * underscore-joined tokens.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Galranex.AbstractServices
{
    public class ServerCommand
    {
        public string Command { get; set; } = "";

        private List<string> arguments = new List<string>();
        public List<string> Arguments
        {
            get
            {
                return arguments;
            }
            set
            {
                // Copies into the existing list, so references already taken to Arguments see the
                // new values.
                arguments.Clear();
                foreach (string arg in value)
                    arguments.Add(arg);
            }
        }

        public string CmdString
        {
            get
            {
                StringBuilder sb = new StringBuilder(Command);
                foreach (string arg in arguments)
                    sb.Append(" " + arg);
                return sb.ToString();
            }

            set
            {
                // A fixed culture keeps the lowercase prefix checks independent of the machine's
                // culture.
                CultureInfo ci = new CultureInfo("en-US");
                string cmd = value;
                arguments.Clear();
                Command = "";

                bool mail_rcpt = false;
                if (cmd.ToLower(ci).IndexOf("mail from:") == 0)
                {
                    // Replacing the 9-character verb keeps the colon. For example, "MAIL
                    // FROM:<a@b>" becomes "mail_from:<a@b>", and the steps below then give Command
                    // "mail_from:" and argument "<a@b>".
                    cmd = "mail_from" + cmd.Substring(9);
                    mail_rcpt = true;
                }

                if (cmd.ToLower(ci).IndexOf("rcpt to:") == 0)
                {
                    cmd = "rcpt_to" + cmd.Substring(7);
                    mail_rcpt = true;
                }

                if (cmd.ToLower(ci).IndexOf("auth login") == 0)
                {
                    // A bare "AUTH LOGIN" becomes "auth_login". With a tail, "AUTH LOGIN abc"
                    // becomes "auth_login abc", so the tail ends up as an argument.
                    if (cmd.Trim().Length == 10)
                    {
                        cmd = "auth_login";
                    }
                    else
                    {
                        cmd = "auth_login" + cmd.Substring(10);
                    }
                }

                if (cmd.ToLower(ci).IndexOf("auth plain") == 0)
                {
                    if (cmd.Trim().Length == 10)
                    {
                        cmd = "auth_plain";
                    }
                    else
                    {
                        cmd = "auth_plain" + cmd.Substring(10);
                    }
                }

                if (cmd.ToLower(ci).IndexOf("auth cram-md5") == 0)
                {
                    // Any text after the verb is discarded, so this command gets no arguments.
                    cmd = "auth_cram-md5";
                }

                if (mail_rcpt == true)
                {
                    int ind = cmd.IndexOf(':');
                    // Ensures a space after the first colon so the address splits off as its own
                    // argument; a colon at the end of the line is left alone.
                    if (ind > -1 && cmd.Length > ind + 1 && cmd[ind + 1] != ' ')
                        cmd = cmd.Insert(ind + 1, " ");
                }

                // Collapsing runs of spaces stops Split from producing empty tokens between words.
                while (cmd.IndexOf("  ") > -1)
                {
                    cmd = cmd.Replace("  ", " ");
                }

                string[] tokens = cmd.Split(' ');
                if (tokens.Length > 0)
                {
                    Command = tokens[0];
                    for (int i = 1; i < tokens.Length; i++)
                        arguments.Add(tokens[i]);
                }
            }
        }

        public ServerCommand(string cmd)
        {
            // Trimming keeps leading or trailing whitespace and line endings out of the tokens.
            CmdString = cmd.Trim();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Text;
using Galranex.MailServer.Utils;
using Galranex.Internet;

namespace Galranex.Imap
{
    /// <summary>
    /// Has no fields; each method works only from its arguments and the StringUtils, MimeUtils and
    /// SequenceParser helpers it calls.
    /// </summary>
    public static class ImapUtils
    {
        /// <summary>
        /// Takes the first token as the mailbox name and every later token as a status item,
        /// turning each '(' in the first item token and each ')' in the last into spaces that Trim
        /// then removes. Example: tokens INBOX, (MESSAGES, UNSEEN) give mailboxName INBOX and items
        /// MESSAGES and UNSEEN. With a single item such as (UIDNEXT), that token is both first and
        /// last and loses both parentheses. Fewer than two tokens, meaning no item list at all,
        /// throws.
        /// </summary>
        public static void ParseStatusCommandArgument(string argument, ref string mailboxName, ref List<string> statusDataItems)
        {
            List<string> parts = StringUtils.SplitString(argument);
            if (parts.Count < 2)
            {
                throw new Exception("Invalid arguments");
            }
            mailboxName = parts[0];
            for (int n = 1; n < parts.Count; n++)
            {
                string str = parts[n];
                if (n == 1)
                {
                    str = str.Replace('(', ' ');
                }
                if (n == parts.Count - 1)
                {
                    str = str.Replace(')', ' ');
                }
                statusDataItems.Add(str.Trim());
            }
        }

        /// <summary>
        /// Hands the argument back unchanged as the sequence; no validation happens here.
        /// </summary>
        public static void ParseExpungeCommandArgument(string argument, ref string sequence)
        {
            sequence = argument;
        }

        /// <summary>
        /// Splits on single spaces and drops the empty strings that runs of spaces produce, so the
        /// tokens are sequence, operation name, then flags. Example: 1:3 +FLAGS (\Seen \Deleted)
        /// gives sequence 1:3, cmd +FLAGS and flags \seen and \deleted. Flags are lowercased, while
        /// cmd keeps the case the client sent.
        /// </summary>
        public static void ParseFlagsCommandArgument(string argument, ref string sequence, ref string cmd, ref List<string> flags)
        {
            List<string> parts = new List<string>();
            string[] tokens = argument.Split(new char[] { ' ' });
            foreach (string tok in tokens)
            {
                if (tok != "")
                {
                    parts.Add(tok);
                }
            }
            if (parts.Count < 2)
            {
                throw new Exception("Invalid arguments");
            }
            sequence = parts[0].Trim();
            cmd = parts[1].Trim();
            // The operation must be one of the six FLAGS forms, compared case-insensitively; any
            // other name throws before a single flag is read.
            if (string.Compare(cmd, "FLAGS", true) != 0 && string.Compare(cmd, "FLAGS.SILENT", true) != 0 && string.Compare(cmd, "+FLAGS", true) != 0 && string.Compare(cmd, "+FLAGS.SILENT", true) != 0 && string.Compare(cmd, "-FLAGS", true) != 0 && string.Compare(cmd, "-FLAGS.SILENT", true) != 0)
            {
                throw new Exception("Invalid FLAGS command");
            }
            // Only the first flag token may lose a leading '(' and only the last may lose a
            // trailing ')'; a single flag like (\Seen) is both first and last, so both are
            // removed. A flag list written without parentheses is accepted unchanged.
            for (int n = 2; n < parts.Count; n++)
            {
                string str = parts[n].ToLower().Trim();
                if (n == 2 && str.StartsWith("("))
                {
                    str = str.Substring(1);
                }
                if (n == parts.Count - 1 && str.EndsWith(")"))
                {
                    str = str.Substring(0, str.Length - 1);
                }
                flags.Add(str.Trim());
            }
        }

        /// <summary>
        /// Reads the mailbox name, then the optional pieces in a fixed order: a parenthesized flag
        /// list, a quoted internal date, and a {n} literal size. Each piece is recognized only by
        /// its first character and removed once consumed, so every check looks at index 0. Example:
        /// INBOX (\Seen) {310} gives mailbox INBOX, flags \seen and literalSize 310, and
        /// internalDate keeps the caller's value because no quoted token appears.
        /// </summary>
        public static void ParseAppendCommandArgument(string argument, ref string mailboxName, ref List<string> flags, ref DateTime internalDate, ref int literalSize)
        {
            List<string> parts = StringUtils.SplitStringBracketOrQuote(argument);
            if (parts.Count < 2)
            {
                throw new Exception("Invalid arguments");
            }
            mailboxName = StringUtils.Unquote(parts[0]);
            parts.RemoveAt(0);
            if (parts[0][0] == '(')
            {
                string flagsString = StringUtils.Unbracket(parts[0]);
                string[] flagTokens = flagsString.Split(new char[] { ' ' });
                foreach (string t in flagTokens)
                {
                    if (t != "")
                        flags.Add(t.ToLower().Trim());
                }
                parts.RemoveAt(0);
            }
            // A date that MimeUtils cannot parse does not fail the command: any exception from the
            // conversion is swallowed and the local current time is used instead.
            if (parts[0][0] == '"')
            {
                string internalDateString = StringUtils.Unquote(parts[0]);
                try
                {
                    internalDate = MimeUtils.ImapDateTimeToDateTime(internalDateString);
                }
                catch
                {
                    internalDate = DateTime.Now;
                }
                parts.RemoveAt(0);
            }
            // A non-numeric size inside the braces becomes -1 through ToIntDef, so callers must
            // test for -1 rather than expect an exception. Without a brace token, literalSize
            // keeps whatever value the caller passed in.
            if (parts[0][0] == '{')
            {
                string literalSizeString = StringUtils.Unbracket(parts[0], "{", "}");
                literalSize = StringUtils.ToIntDef(literalSizeString, -1);
            }
        }

        /// <summary>
        /// Turns the SEARCH arguments into a flat list of normalized keys, consuming tokens from
        /// the front until none remain. Key names are matched in lowercase. Keys with a text or
        /// date argument emit the name plus the argument passed through StringUtils.Quote, while
        /// charset, keyword, unkeyword, uid and the header field name go out unquoted. Example:
        /// tokens 1:5 UNSEEN LARGER 100 give sequence 1:5, unseen and larger 100. A key that needs
        /// an argument but ends the input throws an exception naming that key.
        /// </summary>
        public static List<string> ParseSearchCommandArgument(string argument, int maxPossible)
        {
            List<string> searchKeys = new List<string>();
            List<string> tokens = StringUtils.SplitString(argument);
            while (tokens.Count > 0)
            {
                string tok = tokens[0].ToLower();
                switch (tok)
                {
                    case "charset":
                        tokens.RemoveAt(0);
                        if (tokens.Count == 0)
                            throw new Exception("Invalid parameters at CHARSET");
                        string charset = tokens[0];
                        searchKeys.Add("charset " + charset);
                        tokens.RemoveAt(0);
                        break;
                    case "all":
                        tokens.RemoveAt(0);
                        searchKeys.Add("all");
                        break;
                    case "answered":
                        tokens.RemoveAt(0);
                        searchKeys.Add("answered");
                        break;
                    case "bcc":
                        tokens.RemoveAt(0);
                        if (tokens.Count == 0)
                            throw new Exception("Invalid parameters at BCC");
                        string bcc = tokens[0];
                        searchKeys.Add("bcc " + StringUtils.Quote(bcc));
                        tokens.RemoveAt(0);
                        break;
                    case "before":
                        tokens.RemoveAt(0);
                        if (tokens.Count == 0)
                            throw new Exception("Invalid parameters at BEFORE");
                        string before = tokens[0];
                        searchKeys.Add("before " + StringUtils.Quote(before));
                        tokens.RemoveAt(0);
                        break;
                    case "body":
                        tokens.RemoveAt(0);
                        if (tokens.Count == 0)
                            throw new Exception("Invalid parameters at BODY");
                        string body = tokens[0];
                        searchKeys.Add("body " + StringUtils.Quote(body));
                        tokens.RemoveAt(0);
                        break;
                    case "cc":
                        tokens.RemoveAt(0);
                        if (tokens.Count == 0)
                            throw new Exception("Invalid parameters at CC");
                        string cc = tokens[0];
                        searchKeys.Add("cc " + StringUtils.Quote(cc));
                        tokens.RemoveAt(0);
                        break;
                    case "deleted":
                        tokens.RemoveAt(0);
                        searchKeys.Add("deleted");
                        break;
                    case "draft":
                        tokens.RemoveAt(0);
                        searchKeys.Add("draft");
                        break;
                    case "flagged":
                        tokens.RemoveAt(0);
                        searchKeys.Add("flagged");
                        break;
                    case "from":
                        tokens.RemoveAt(0);
                        if (tokens.Count == 0)
                            throw new Exception("Invalid parameters at FROM");
                        string from = tokens[0];
                        searchKeys.Add("from " + StringUtils.Quote(from));
                        tokens.RemoveAt(0);
                        break;
                    case "sxfrom":
                        tokens.RemoveAt(0);
                        if (tokens.Count == 0)
                            throw new Exception("Invalid parameters at SXFROM");
                        string sxFrom = tokens[0];
                        searchKeys.Add("sxfrom " + StringUtils.Quote(sxFrom));
                        tokens.RemoveAt(0);
                        break;
                    // HEADER takes a field name and, when another token follows, always treats
                    // that token as the value, even if it reads like a search key. The value is
                    // quoted and the name is not. At the end of the input the key is emitted with
                    // only the field name.
                    case "header":
                        tokens.RemoveAt(0);
                        if (tokens.Count == 0)
                            throw new Exception("Invalid parameters at HEADER");
                        string header = "";
                        string key = tokens[0];
                        header = "header " + key;
                        tokens.RemoveAt(0);
                        if (tokens.Count > 0)
                        {
                            string value = tokens[0];
                            header += " " + StringUtils.Quote(value);
                            tokens.RemoveAt(0);
                        }
                        searchKeys.Add(header);
                        break;
                    case "keyword":
                        tokens.RemoveAt(0);
                        if (tokens.Count == 0)
                            throw new Exception("Invalid parameters at KEYWORD");
                        string keyword = tokens[0];
                        searchKeys.Add("keyword " + keyword);
                        tokens.RemoveAt(0);
                        break;
                    // The size must parse as an integer. Since ToIntDef returns -1 on failure, a
                    // literal -1 argument is rejected as well. The emitted key is rebuilt from the
                    // parsed number.
                    case "larger":
                        tokens.RemoveAt(0);
                        if (tokens.Count == 0)
                            throw new Exception("Invalid parameters at LARGER");
                        int larger = StringUtils.ToIntDef(tokens[0], -1);
                        if (larger == -1)
                            throw new Exception("Invalid parameter at LARGER");
                        searchKeys.Add("larger " + larger.ToString());
                        tokens.RemoveAt(0);
                        break;
                    // NEW is expanded into two separate keys, recent followed by unseen, so no key
                    // named new ever reaches the list.
                    case "new":
                        tokens.RemoveAt(0);
                        searchKeys.Add("recent");
                        searchKeys.Add("unseen");
                        break;
                    // NOT is emitted as its own entry with no operand; the key it negates is
                    // simply the next entry the loop adds, so the list must be read in order.
                    case "not":
                        tokens.RemoveAt(0);
                        searchKeys.Add("not");
                        break;
                    case "old":
                        tokens.RemoveAt(0);
                        searchKeys.Add("old");
                        break;
                    case "on":
                        tokens.RemoveAt(0);
                        if (tokens.Count == 0)
                            throw new Exception("Invalid parameters at ON");
                        string on_ = tokens[0];
                        searchKeys.Add("on " + StringUtils.Quote(on_));
                        tokens.RemoveAt(0);
                        break;
                    case "recent":
                        tokens.RemoveAt(0);
                        searchKeys.Add("recent");
                        break;
                    case "seen":
                        tokens.RemoveAt(0);
                        searchKeys.Add("seen");
                        break;
                    case "sentbefore":
                        tokens.RemoveAt(0);
                        if (tokens.Count == 0)
                            throw new Exception("Invalid parameters at SENTBEFORE");
                        string sentBefore = tokens[0];
                        searchKeys.Add("sentbefore " + StringUtils.Quote(sentBefore));
                        tokens.RemoveAt(0);
                        break;
                    case "senton":
                        tokens.RemoveAt(0);
                        if (tokens.Count == 0)
                            throw new Exception("Invalid parameters at SENTON");
                        string sentOn = tokens[0];
                        searchKeys.Add("senton " + StringUtils.Quote(sentOn));
                        tokens.RemoveAt(0);
                        break;
                    case "sentsince":
                        tokens.RemoveAt(0);
                        if (tokens.Count == 0)
                            throw new Exception("Invalid parameters at SENTSINCE");
                        string sentSince = tokens[0];
                        searchKeys.Add("sentsince " + StringUtils.Quote(sentSince));
                        tokens.RemoveAt(0);
                        break;
                    case "since":
                        tokens.RemoveAt(0);
                        if (tokens.Count == 0)
                            throw new Exception("Invalid parameters at SINCE");
                        string since = tokens[0];
                        searchKeys.Add("since " + StringUtils.Quote(since));
                        tokens.RemoveAt(0);
                        break;
                    case "savedbefore":
                        tokens.RemoveAt(0);
                        if (tokens.Count == 0)
                            throw new Exception("Invalid parameters at SAVEDBEFORE");
                        string savedBefore = tokens[0];
                        searchKeys.Add("savedbefore " + StringUtils.Quote(savedBefore));
                        tokens.RemoveAt(0);
                        break;
                    case "savedon":
                        tokens.RemoveAt(0);
                        if (tokens.Count == 0)
                            throw new Exception("Invalid parameters at SAVEDON");
                        string savedOn = tokens[0];
                        searchKeys.Add("savedon " + StringUtils.Quote(savedOn));
                        tokens.RemoveAt(0);
                        break;
                    case "savedsince":
                        tokens.RemoveAt(0);
                        if (tokens.Count == 0)
                            throw new Exception("Invalid parameters at SAVEDSINCE");
                        string savedSince = tokens[0];
                        searchKeys.Add("savedsince " + StringUtils.Quote(savedSince));
                        tokens.RemoveAt(0);
                        break;
                    case "savedatesupported":
                        tokens.RemoveAt(0);
                        searchKeys.Add("savedatesupported");
                        break;
                    case "smaller":
                        tokens.RemoveAt(0);
                        if (tokens.Count == 0)
                            throw new Exception("Invalid parameters at SMALLER");
                        int smaller = StringUtils.ToIntDef(tokens[0], -1);
                        if (smaller == -1)
                        {
                            throw new Exception("Invalid parameter at SMALLER");
                        }
                        searchKeys.Add("smaller " + smaller.ToString());
                        tokens.RemoveAt(0);
                        break;
                    case "subject":
                        tokens.RemoveAt(0);
                        if (tokens.Count == 0)
                            throw new Exception("Invalid parameters at SUBJECT");
                        string subject = tokens[0];
                        searchKeys.Add("subject " + StringUtils.Quote(subject));
                        tokens.RemoveAt(0);
                        break;
                    case "sxsubject":
                        tokens.RemoveAt(0);
                        if (tokens.Count == 0)
                            throw new Exception("Invalid parameters at SXSUBJECT");
                        string sxSubject = tokens[0];
                        searchKeys.Add("sxsubject " + StringUtils.Quote(sxSubject));
                        tokens.RemoveAt(0);
                        break;
                    case "text":
                        tokens.RemoveAt(0);
                        if (tokens.Count == 0)
                            throw new Exception("Invalid parameters at TEXT");
                        string text = tokens[0];
                        searchKeys.Add("text " + StringUtils.Quote(text));
                        tokens.RemoveAt(0);
                        break;
                    case "to":
                        tokens.RemoveAt(0);
                        if (tokens.Count == 0)
                            throw new Exception("Invalid parameters at TO");
                        string to = tokens[0];
                        searchKeys.Add("to " + StringUtils.Quote(to));
                        tokens.RemoveAt(0);
                        break;
                    case "uid":
                        tokens.RemoveAt(0);
                        if (tokens.Count == 0)
                            throw new Exception("Invalid parameters at UID");
                        string uid = tokens[0];
                        searchKeys.Add("uid " + uid);
                        tokens.RemoveAt(0);
                        break;
                    // These flag keys are emitted exactly as matched, already lowercased, because
                    // the switch value is the key itself.
                    case "unanswered":
                    case "undeleted":
                    case "undraft":
                    case "unflagged":
                    case "unseen":
                        tokens.RemoveAt(0);
                        searchKeys.Add(tok);
                        break;
                    case "unkeyword":
                        tokens.RemoveAt(0);
                        if (tokens.Count == 0)
                            throw new Exception("Invalid parameters at UNKEYWORD");
                        string unkeyword = tokens[0];
                        searchKeys.Add("unkeyword " + unkeyword);
                        tokens.RemoveAt(0);
                        break;
                    // Any other token is tried as a message sequence set and checked by
                    // SequenceParser against maxPossible; only the text sequence plus the
                    // lowercased token is emitted. If the parser throws for any reason, the token
                    // is reported as an undefined search key.
                    default:
                        try
                        {
                            List<long> rets = SequenceParser.GetNumbersFromSequence(
                                tokens[0], maxPossible);
                            tokens.RemoveAt(0);
                            searchKeys.Add("sequence " + tok);
                        }
                        catch
                        {
                            throw new Exception(string.Format("Search key \"{0}\" is not defined", tokens[0]));
                        }
                        break;
                }
            }
            return searchKeys;
        }

        /// <summary>
        /// Requires exactly two tokens from StringUtils.SplitString, the old name and then the new
        /// name. One token or three tokens throw. Both names are trimmed.
        /// </summary>
        public static void ParseRenameCommand(string argument, ref string oldMailboxName, ref string newMailboxName)
        {
            List<string> parts = StringUtils.SplitString(argument);
            if (parts.Count != 2)
            {
                throw new Exception("Invalid arguments");
            }
            oldMailboxName = parts[0].Trim();
            newMailboxName = parts[1].Trim();
        }

        /// <summary>
        /// Requires exactly two tokens, the message sequence and then the destination mailbox. Any
        /// other count throws.
        /// </summary>
        public static void ParseCopyCommand(string argument, ref string sequence, ref string destMailboxName)
        {
            List<string> parts = StringUtils.SplitString(argument);
            if (parts.Count != 2)
            {
                throw new Exception("Invalid arguments");
            }
            sequence = parts[0].Trim();
            destMailboxName = parts[1].Trim();
        }

        /// <summary>
        /// Splits one FETCH body item, such as BODY[1.2.HEADER.FIELDS (FROM TO)]&lt;0.100&gt;, into
        /// its parts. The text between the first '[' and the first ']' is the section, and whatever
        /// follows ']' is an optional &lt;start.length&gt; range. Leading dotted integers become
        /// partNumbers, the rest up to '(' becomes sectionCmd, and the words inside the parentheses
        /// become parameters. For the example: partialStart 0, partialLength 100, partNumbers 1 and
        /// 2, sectionCmd HEADER.FIELDS, parameters FROM and TO.
        /// </summary>
        public static void ParseBodyCommand(string command,
            ref string sectionCmd, ref List<int> partNumbers, ref List<string> parameters,
            ref int partialStart, ref int partialLength)
        {
            int i = command.IndexOf('[');
            int j = command.IndexOf(']');
            if (i == -1 || j == -1 || j < i)
            {
                throw new Exception("Unbalanced square brackets");
            }
            // Both lists are cleared here. The partial range outputs are different: they are
            // written only when a range is present and otherwise keep the caller's values.
            partNumbers.Clear();
            parameters.Clear();
            string part = command.Substring(i + 1, j - i - 1).Trim();
            string partial = command.Substring(j + 1);
            // The range text loses its angle brackets and is split on '.', so <5> sets only
            // partialStart. Any conversion failure, such as a non-numeric start, is rethrown as a
            // single Invalid <partial> parameter error.
            if (partial != "")
            {
                partial = StringUtils.Unbracket(partial, "<", ">");
                string[] tokens = partial.Split(new char[] { '.' });
                try
                {
                    partialStart = Convert.ToInt32(tokens[0].Trim());
                    if (tokens.Length > 1)
                    {
                        partialLength = Convert.ToInt32(tokens[1].Trim());
                    }
                }
                catch
                {
                    throw new Exception("Invalid <partial> parameter");
                }
            }
            // Collects integers from the front of the section and stops at the first piece
            // ToIntDef cannot parse. So 1.2.HEADER yields 1 and 2, and TEXT yields none.
            string[] subParts = part.Split('.');
            for (i = 0; i < subParts.Length; i++)
            {
                j = StringUtils.ToIntDef(subParts[i], -1);
                if (j != -1)
                {
                    partNumbers.Add(j);
                }
                else
                {
                    break;
                }
            }
            // Removes one dot-separated prefix per collected number so that only the section name
            // remains. Example: 1.2.HEADER drops 1. and then 2., leaving HEADER. For a bare 1.2,
            // the second pass finds no dot, so part becomes empty and sectionCmd ends up empty.
            if (partNumbers.Count > 0)
            {
                for (i = 0; i < partNumbers.Count; i++)
                {
                    j = part.IndexOf('.');
                    if (j > -1)
                    {
                        part = part.Substring(j + 1);
                    }
                    else
                    {
                        part = "";
                        break;
                    }
                }
            }
            // With no parentheses, the whole remainder is the section name. A lone '(' or ')', or
            // a ')' before '(', throws. With a list, the name is the text ending one character
            // before '(' (the separating space), trimmed.
            i = part.IndexOf('(');
            j = part.IndexOf(')');
            if (i == -1 && j == -1)
            {
                sectionCmd = part.Trim();
            }
            else if (i == -1 || j == -1 || j < i)
            {
                throw new Exception("Unbalanced brackets");
            }
            else
            {
                sectionCmd = part.Substring(0, i - 1).Trim();
                string str = part.Substring(i + 1, j - i - 1);
                string[] tokens = str.Split(new char[] { ' ' });
                foreach (string token in tokens)
                {
                    if (token != "")
                    {
                        parameters.Add(token);
                    }
                }
                // When a parameter list is present and the only part number is 1, the numbers are
                // cleared, so 1.HEADER.FIELDS (FROM) comes back the same as HEADER.FIELDS (FROM).
                if (partNumbers.Count == 1 && partNumbers[0] == 1)
                {
                    partNumbers.Clear();
                }
            }
        }

        /// <summary>
        /// Cuts the FETCH argument at the first space, or at the first '(' when there is no space,
        /// so both 1:4 (FLAGS UID) and 1:4(FLAGS) give sequence 1:4. The rest is trimmed,
        /// uppercased and passed through StringUtils.Unbracket to form messageDataNames. An
        /// argument with neither a space nor '(' throws.
        /// </summary>
        public static void SplitFetchCommandArguments(string argument, ref string sequence, ref string messageDataNames)
        {
            int i = argument.IndexOf(' ');
            if (i == -1)
            {
                i = argument.IndexOf('(');
            }
            if (i == -1)
            {
                throw new Exception("Invalid arguments");
            }
            sequence = argument.Substring(0, i).Trim();
            messageDataNames = StringUtils.Unbracket(argument.Substring(i).Trim().ToUpper());
        }

        /// <summary>
        /// Expands the ALL, FAST and FULL macros, splits the names into items, optionally adds UID,
        /// and reorders the list so that every body item comes after all the other items. A macro
        /// is replaced only when it makes up the whole string, so ALL UID is tokenized as two plain
        /// items.
        /// </summary>
        public static List<string> FillMessageDataItems(string messageDataNames, bool isUid)
        {
            List<string> messageDataItems = new List<string>();
            messageDataNames = messageDataNames.Trim();
            if (string.Compare(messageDataNames, "ALL", true) == 0)
            {
                messageDataNames = "FLAGS INTERNALDATE RFC822.SIZE ENVELOPE";
            }
            if (string.Compare(messageDataNames, "FAST", true) == 0)
            {
                messageDataNames = "FLAGS INTERNALDATE RFC822.SIZE";
            }
            if (string.Compare(messageDataNames, "FULL", true) == 0)
            {
                messageDataNames = "FLAGS INTERNALDATE RFC822.SIZE ENVELOPE BODY";
            }
            // Splits on spaces only at bracket depth zero, so a section spec keeps its inner
            // spaces. A closing bracket that returns the depth to zero ends the item at once,
            // unless the next character is '<', which keeps a trailing partial range attached.
            // Example: FLAGS BODY[HEADER.FIELDS (DATE)]<0.50> UID gives three items: FLAGS, the
            // whole BODY item with its range, and UID.
            int i = 0;
            int bracket_count = 0;
            string str = "";
            while (i < messageDataNames.Length)
            {
                char c = messageDataNames[i];
                if (c == '(' || c == '[')
                {
                    bracket_count++;
                    str += c;
                }
                else if (c == ')' || c == ']')
                {
                    bracket_count--;
                    if (bracket_count == 0)
                    {
                        str += c;
                        if (i == messageDataNames.Length - 1)
                        {
                            messageDataItems.Add(str);
                        }
                        else if (messageDataNames[i + 1] != '<')
                        {
                            if (str != "")
                            {
                                messageDataItems.Add(str);
                            }
                            str = "";
                        }
                    }
                    else
                    {
                        str += c;
                    }
                }
                else if (c == ' ' || i == messageDataNames.Length - 1)
                {
                    if (bracket_count == 0)
                    {
                        if (c != ' ')
                        {
                            str += c;
                        }
                        if (str != "")
                        {
                            messageDataItems.Add(str);
                        }
                        str = "";
                    }
                    else
                    {
                        str += c;
                    }
                }
                else
                {
                    str += c;
                }
                i++;
            }
            // A bracket count that does not return to zero, from an unclosed '(' or '[' or from an
            // extra closer, throws after the whole string has been scanned.
            if (bracket_count != 0)
            {
                throw new Exception("Unbalanced brackets");
            }
            // For UID FETCH, UID is appended unless an identical UID entry is already present. The
            // Contains check is case-sensitive.
            if (isUid && !messageDataItems.Contains("UID"))
            {
                messageDataItems.Add("UID");
            }
            // The indexes of body items are found first, and those entries are moved to the end in
            // their original order; the other items keep their order ahead of them. Example:
            // BODY[] FLAGS UID becomes FLAGS, UID, BODY[]. With no body items, the trimmed list is
            // returned as it is.
            List<int> bodyItemIndexes = new List<int>();
            for (int j = 0; j < messageDataItems.Count; j++)
            {
                string item = messageDataItems[j];
                messageDataItems[j] = item.Trim();
                item = item.ToLower();
                if (IsBodyItem(item))
                {
                    bodyItemIndexes.Add(j);
                }
            }
            if (bodyItemIndexes.Count == 0)
            {
                return messageDataItems;
            }
            List<string> newMessageDataItems = new List<string>();
            for (int j = 0; j < messageDataItems.Count; j++)
            {
                if (!bodyItemIndexes.Contains(j))
                {
                    newMessageDataItems.Add(messageDataItems[j]);
                }
            }
            for (int j = 0; j < bodyItemIndexes.Count; j++)
            {
                int idx = bodyItemIndexes[j];
                newMessageDataItems.Add(messageDataItems[idx]);
            }
            return newMessageDataItems;
        }

        /// <summary>
        /// Anything starting with body counts as a body item except exactly bodystructure, so body,
        /// body[...] and body.peek[...] all match. So do rfc822, rfc822.header and rfc822.text, but
        /// rfc822.size does not.
        /// </summary>
        private static bool IsBodyItem(string str)
        {
            str = str.ToLower();
            return (str.StartsWith("body") && str != "bodystructure" || str.StartsWith("body[") || str == "rfc822"
                || str == "rfc822.header" || str == "rfc822.text");
        }

        /// <summary>
        /// Empty text becomes the atom NIL. Anything else is wrapped in double quotes and
        /// uppercased as a whole, so text becomes "TEXT".
        /// </summary>
        private static string FormatForBodyStructure(string str)
        {
            if (str == "")
            {
                return "NIL";
            }
            else
            {
                return string.Format("\"{0}\"", str).ToUpper();
            }
        }

        /// <summary>
        /// Splits a type/subtype string on '/' and returns portion 1 or 2 formatted for the body
        /// structure; for text/plain, portion 1 gives "TEXT" and portion 2 gives "PLAIN". A value
        /// with no slash or more than one slash, or a portion other than 1 or 2, yields NIL.
        /// </summary>
        private static string GetPortion(string str, int portion)
        {
            if (portion != 1 && portion != 2)
            {
                return "NIL";
            }
            string[] tokens = str.Split(new char[] { '/' });
            if (tokens.Length != 2)
            {
                return "NIL";
            }
            else
            {
                return FormatForBodyStructure(tokens[portion - 1]);
            }
        }

        /// <summary>
        /// Maps the four listed transfer encodings to their quoted uppercase names for the encoding
        /// field of the body structure.
        /// </summary>
        private static string GetEncodingString(MimeEncoding encoding)
        {
            switch (encoding)
            {
                case MimeEncoding.Base64:
                    return FormatForBodyStructure("BASE64");
                case MimeEncoding._8bit:
                    return FormatForBodyStructure("8BIT");
                case MimeEncoding.QuotedPrintable:
                    return FormatForBodyStructure("QUOTED-PRINTABLE");
                case MimeEncoding._7bit:
                    return FormatForBodyStructure("7BIT");
                default:
                    return FormatForBodyStructure("NIL");
            }
        }

        /// <summary>
        /// Counts carriage returns only, so a\r\nb\r\n gives 2, and text with bare line feeds gives
        /// 0.
        /// </summary>
        private static int CountLines(string text)
        {
            int lines = 0;
            foreach (char c in text)
            {
                if (c == '\r')
                {
                    lines++;
                }
            }
            return lines;
        }

        /// <summary>
        /// Returns a disposition only for items that have a file name; without one the result is
        /// NIL whatever the disposition. None and Attachment both report ATTACHMENT, Inline reports
        /// INLINE, and any other value yields NIL. The file name goes through MakeFileNameString
        /// before it is placed in quotes.
        /// </summary>
        private static string MakeContentDisposition(MimeItem mimeItem)
        {
            if (mimeItem.FileName == "")
            {
                return "NIL";
            }
            string fileName = MakeFileNameString(mimeItem.FileName);
            switch (mimeItem.ContentDisposition)
            {
                case Disposition.None:
                case Disposition.Attachment:
                    return string.Format("(\"ATTACHMENT\" (\"FILENAME\" \"{0}\"))", fileName);
                case Disposition.Inline:
                    return string.Format("(\"INLINE\" (\"FILENAME\" \"{0}\"))", fileName);
            }
            return "NIL";
        }

        /// <summary>
        /// Leaves plain names alone. A name containing characters above 127, a quote, backslash or
        /// parenthesis (as HasHighCharacters reports), or a CR, LF or NUL becomes a UTF-8 base64
        /// encoded-word. The encoded result contains only base64 characters between =?UTF-8?B? and
        /// ?=, so it can sit inside the surrounding quotes.
        /// </summary>
        private static string MakeFileNameString(string fileName)
        {
            if (HasHighCharacters(fileName) || fileName.IndexOfAny(new char[] { '\r', '\n', '\0' }) > -1)
            {
                return "=?UTF-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes(fileName)) + "?=";
            }
            return fileName;
        }

        /// <summary>
        /// Builds the BODYSTRUCTURE text for an item and, through recursion, for its whole
        /// sub-tree. A multipart item emits one parenthesized group per sub-item with no separator
        /// between them, then its subtype, and, with addExtra, a BOUNDARY parameter. A single part
        /// emits type, subtype, a CHARSET list or NIL, content id, NIL, encoding and size, where
        /// size is the character length of ContentText. Example, a text part with charset utf-8 and
        /// no content id: "TEXT" "PLAIN" ("CHARSET" "UTF-8") NIL NIL "7BIT" 120 3.
        /// </summary>
        public static string MakeImapBodyStructure(MimeItem mimeItem, bool addExtra)
        {
            StringBuilder sb = new StringBuilder();
            if (mimeItem.IsMultipart)
            {
                foreach (MimeItem mi in mimeItem.SubItems)
                {
                    sb.Append(string.Format("({0})", MakeImapBodyStructure(mi, addExtra)));
                }
                sb.Append(" " + GetPortion(mimeItem.ContentType, 2));
                if (addExtra)
                {
                    sb.Append(" (\"BOUNDARY\" \"" + mimeItem.Boundary + "\")");
                }
            }
            else if (mimeItem.IsText)
            {
                string charSet = "";
                if (mimeItem.CharSet != "")
                {
                    charSet = string.Format("(\"CHARSET\" \"{0}\")",
                        mimeItem.CharSet.ToUpper());
                }
                else
                {
                    charSet = "NIL";
                }
                sb.Append(GetPortion(mimeItem.ContentType, 1) + " " +
                    GetPortion(mimeItem.ContentType, 2) + " " + charSet);
                sb.Append(" " + FormatForBodyStructure(mimeItem.ContentId));
                sb.Append(" NIL");
                sb.Append(" " + GetEncodingString(mimeItem.ItemEncoding));
                sb.Append(" " + mimeItem.ContentText.Length.ToString());
                sb.Append(" " + mimeItem.ContentLines.Count.ToString());
            }
            else
            {
                string charSet = "NIL";
                sb.Append(GetPortion(mimeItem.ContentType, 1) + " " +
                    GetPortion(mimeItem.ContentType, 2) + " " + charSet);
                sb.Append(" " + FormatForBodyStructure(mimeItem.ContentId));
                sb.Append(" NIL");
                sb.Append(" " + GetEncodingString(mimeItem.ItemEncoding));
                string str = mimeItem.ContentText;
                sb.Append(" " + str.Length.ToString());
            }
            // With addExtra, every item, multipart or single, gets four more fields: NIL, the
            // disposition from MakeContentDisposition, and two more NILs.
            if (addExtra)
            {
                sb.Append(" NIL");
                sb.Append(" " + MakeContentDisposition(mimeItem));
                sb.Append(" NIL");
                sb.Append(" NIL");
            }
            // Trim removes the leading space that is left when a multipart item has no sub-items.
            return sb.ToString().Trim();
        }

        /// <summary>
        /// Returns true for any double quote, backslash or parenthesis and for any character above
        /// code 127. Callers use the result to decide when a value cannot be placed as it is inside
        /// a quoted string or list. Example: a(b) and an accented name both return true, while
        /// plain ASCII letters, digits and spaces return false.
        /// </summary>
        private static bool HasHighCharacters(string str)
        {
            char[] specialChars = "\"\\()".ToCharArray();
            if (str.IndexOfAny(specialChars) > -1)
            {
                return true;
            }
            bool hasHighChars = false;
            foreach (char c in str)
            {
                int i = c;
                hasHighChars = (i > 127);
                if (hasHighChars)
                {
                    break;
                }
            }
            return hasHighChars;
        }

        /// <summary>
        /// An unknown or unsupported charset name falls back to ASCII instead of throwing; the
        /// ASCII encoding turns characters above 127 into '?'.
        /// </summary>
        private static Encoding GetEncoding(string charset)
        {
            try
            {
                return Encoding.GetEncoding(charset);
            }
            catch
            {
                return Encoding.ASCII;
            }
        }

        /// <summary>
        /// Returns the text unchanged unless HasHighCharacters flags it. Flagged text becomes a
        /// base64 encoded-word labelled with the charset string as passed in, with its bytes taken
        /// from GetEncoding(charset).
        /// </summary>
        private static string MakeImapString(string str, string charset)
        {
            if (HasHighCharacters(str))
            {
                return "=?" + charset + "?B?" + Convert.ToBase64String(GetEncoding(charset).GetBytes(str)) + "?=";
            }
            else
            {
                return str;
            }
        }

        /// <summary>
        /// Null or empty becomes NIL; anything else is trimmed and wrapped in double quotes.
        /// </summary>
        private static string MakeEnvelopeString(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return "NIL";
            }
            else
            {
                return string.Format("\"{0}\"", str.Trim());
            }
        }

        /// <summary>
        /// Searches the MIME tree depth first and returns the first non-empty charset, checking
        /// sub-items in order; a multipart item's own CharSet is not consulted. Returns null when
        /// no leaf has a charset, and MakeEnvelope then uses its default.
        /// </summary>
        private static string GetCharset(MimeItem item)
        {
            if (item.IsMultipart)
            {
                foreach (MimeItem i in item.SubItems)
                {
                    string charset = GetCharset(i);
                    if (!string.IsNullOrEmpty(charset))
                    {
                        return charset;
                    }
                }
                return null;
            }
            else
            {
                if (!string.IsNullOrEmpty(item.CharSet))
                {
                    return item.CharSet;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Builds an address as (name NIL mailbox host). An address without '@' gets a fixed domain
        /// appended so the helpers can split it, and when that same text comes back as the domain
        /// the host field is left empty. A local part that HasHighCharacters flags becomes ???, and
        /// backslashes become underscores. An address failing IsValidEmail is replaced by
        /// ????@????, which changes the host but not the local part already computed. Any exception
        /// yields a fixed ??? form.
        /// </summary>
        private static string MakeAddressStructure(EmailAddress emailAddress, string charset)
        {
            try
            {
                string addr = emailAddress.Email;
                if (addr.IndexOf('@') == -1)
                {
                    addr += "@abcdcdaaccc_ss.com";
                }
                string displayName = MakeImapString(emailAddress.Name, charset);
                string localPart = StringUtils.PickUserName(addr);
                if (HasHighCharacters(localPart))
                {
                    localPart = "???";
                }
                localPart = localPart.Replace('\\', '_');
                if (!IsValidEmail(addr))
                {
                    addr = "????@????";
                }
                string domain = StringUtils.PickDomain(addr);
                if (domain == "abcdcdaaccc_ss.com")
                {
                    domain = "";
                }
                return string.Format("(\"{0}\" NIL \"{1}\" \"{2}\")", displayName,
                    localPart, domain);
            }
            catch
            {
                return "\"???\" NIL \"???\" \"???\"";
            }
        }

        /// <summary>
        /// Builds the ENVELOPE list in a fixed order: date, subject, from, sender, reply-to, to,
        /// cc, bcc, in-reply-to, message-id. Subject and display names are encoded with the first
        /// charset found in the content tree, or with defaultCharset when none is found. The
        /// assembled text goes through StringUtils.NormalizeText before it is returned.
        /// </summary>
        public static string MakeEnvelope(MimeMessage message,
            DateTime internalDate, string defaultCharset)
        {
            string charset = GetCharset(message.Content);
            if (string.IsNullOrEmpty(charset))
            {
                charset = defaultCharset;
            }
            StringBuilder sb = new StringBuilder();
            // The Date header is cut to six tokens and validated; an invalid value is replaced by
            // internalDate formatted as an RFC 822 date.
            string strDate = AdjustDateHeader(message.Headers.GetFieldValue("date"), internalDate);
            sb.Append(MakeEnvelopeString(strDate));
            string subject = message.Headers.GetFieldValue("Subject");
            // Only a null Subject becomes NIL; an empty value is still quoted.
            if (subject != null)
            {
                sb.Append(" " + StringUtils.Quote(MakeImapString(subject, charset)));
            }
            else
            {
                sb.Append(" NIL");
            }
            string fromAddrStruct = MakeAddressStructure(message.From, charset);
            sb.Append(" (" + fromAddrStruct + ")");
            // An empty Sender or Reply-To header reuses the From structure already built, so those
            // fields repeat From rather than being NIL.
            string sender = message.Headers.GetFieldValue("Sender");
            if (sender == "")
            {
                sb.Append(" (" + fromAddrStruct + ")");
            }
            else
            {
                sb.Append(" (" + MakeAddressStructure(new EmailAddress(sender), charset) + ")");
            }
            string replyTo = message.Headers.GetFieldValue("Reply-To");
            if (replyTo == "")
            {
                sb.Append(" (" + fromAddrStruct + ")");
            }
            else
            {
                sb.Append(" (" + MakeAddressStructure(new EmailAddress(replyTo), charset) + ")");
            }
            // To, CC and BCC each become NIL when empty. Otherwise each becomes a parenthesized
            // list of address structures separated by single spaces.
            if (message.To.Count == 0)
            {
                sb.Append(" NIL");
            }
            else
            {
                sb.Append(" (");
                for (int n = 0; n < message.To.Count; n++)
                {
                    if (n == 0)
                    {
                        sb.Append(MakeAddressStructure(message.To[n], charset));
                    }
                    else
                    {
                        sb.Append(" " + MakeAddressStructure(message.To[n], charset));
                    }
                }
                sb.Append(")");
            }
            if (message.CC.Count == 0)
            {
                sb.Append(" NIL");
            }
            else
            {
                sb.Append(" (");
                for (int n = 0; n < message.CC.Count; n++)
                {
                    if (n == 0)
                        sb.Append(MakeAddressStructure(message.CC[n], charset));
                    else
                        sb.Append(" " + MakeAddressStructure(message.CC[n], charset));
                }
                sb.Append(")");
            }
            if (message.BCC.Count == 0)
                sb.Append(" NIL");
            else
            {
                sb.Append(" (");
                for (int n = 0; n < message.BCC.Count; n++)
                {
                    if (n == 0)
                    {
                        sb.Append(MakeAddressStructure(message.BCC[n], charset));
                    }
                    else
                    {
                        sb.Append(" " + MakeAddressStructure(message.BCC[n], charset));
                    }
                }
                sb.Append(")");
            }
            // In-Reply-To and Message-Id become NIL when empty or when they contain a character
            // HasHighCharacters flags, such as a quote or parenthesis. Otherwise they are quoted
            // as found.
            string inReplayTo = message.Headers.GetFieldValue("In-Reply-To");
            if (inReplayTo == "" || HasHighCharacters(inReplayTo))
            {
                sb.Append(" NIL");
            }
            else
            {
                sb.Append(" " + StringUtils.Quote(inReplayTo));
            }
            string messageId = message.Headers.GetFieldValue("Message-Id");
            if (messageId == "" || HasHighCharacters(messageId))
            {
                sb.Append(" NIL");
            }
            else
            {
                sb.Append(" " + StringUtils.Quote(messageId));
            }
            return StringUtils.NormalizeText(sb.ToString());
        }

        private static bool IsValidEmail(string strIn)
        {
            if (HasHighCharacters(strIn))
            {
                return false;
            }
            return System.Text.RegularExpressions.Regex.IsMatch(strIn,
                   @"^([\w-\.]+)@((\[[0-9]{1,3}" +
                   @"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,6}|[0-9]{1,3})(\]?)$");
        }

        /// <summary>
        /// Keeps at most the first six space-separated tokens, dropping anything from the seventh
        /// token on, such as a trailing comment after a full date that starts with a weekday. That
        /// text is returned if MimeUtils accepts it as an RFC 822 date; otherwise internalDate is
        /// formatted instead. A header with six tokens or fewer is checked exactly as given, extra
        /// spaces included.
        /// </summary>
        private static string AdjustDateHeader(string dateString, DateTime internalDate)
        {
            string str = dateString;
            string[] parts = dateString.Split(new string[] { " " },
                StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 6)
            {
                str = string.Join(" ", parts, 0, 6);
            }
            if (MimeUtils.IsValidRfc822DateTime(str))
            {
                return str;
            }
            else
            {
                return MimeUtils.DateTimeToRfc822DateTime(internalDate);
            }
        }
    }
}

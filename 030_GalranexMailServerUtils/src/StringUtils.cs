/*
 * Static text helpers for a mail server, each independent and keeping no shared state. They split
 * command arguments on spaces while keeping quoted or parenthesised groups together, and split
 * addresses into user and domain parts. They also normalise slash-separated folder paths, read
 * header lines from raw message text, and build random IDs and message IDs. Further helpers match
 * domains against "*" label wildcards and compute four-character Soundex codes. Several methods
 * reuse one another: GetFolderAbove chains NormalizePath, RemoveTrailingBackSlash and
 * AppendTrailingSlash, and the split methods call Unquote on each word.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;

namespace Galranex.MailServer.Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// Walks the InnerException chain and joins every message with " - ", outermost first. For
        /// example, an outer "A" wrapping "B" gives "A - B". Reassigning ex only moves the local
        /// reference, so the caller's exception is unaffected.
        /// </summary>
        public static string GetExtendedExceptionMessage(Exception ex)
        {
            StringBuilder st = new StringBuilder(ex.Message);

            while (ex.InnerException != null)
            {
                st.Append(" - " + ex.InnerException.Message);
                ex = ex.InnerException;
            }

            return st.ToString();
        }

        static bool IsQuoted(string str)
        {
            return str.StartsWith("\"") && str.EndsWith("\"");
        }

        /// <summary>
        /// Any parse failure falls back to defaultValue. A null string does not throw, because
        /// Convert.ToInt32(null) returns 0, so it yields 0 rather than the default.
        /// </summary>
        public static int ToIntDef(string str, int defaultValue)
        {
            try
            {
                return Convert.ToInt32(str);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// The length check keeps a lone quote character from being stripped to an empty string.
        /// Only double quotes count.
        /// </summary>
        public static string Unquote(string str)
        {
            if (str.Length > 1 && str.StartsWith("\"") && str.EndsWith("\""))
                return str.Substring(1, str.Length - 2);
            else
                return str;
        }

        /// <summary>
        /// Trimming happens only when quotes are added. An already quoted value is returned
        /// untouched, inner spaces included.
        /// </summary>
        public static string Quote(string str)
        {
            if (!IsQuoted(str))
                return string.Format("\"{0}\"", str.Trim());
            else
                return str;
        }

        public static string Unbracket(string str)
        {
            if (str.Length > 1 && str.StartsWith("(") && str.EndsWith(")"))
            {
                return str.Substring(1, str.Length - 2);
            }
            else
            {
                return str;
            }
        }

        public static string Unbracket(string str, string left, string right)
        {
            if (str.StartsWith(left) && str.EndsWith(right))
            {
                return str.Substring(1, str.Length - 2);
            }
            else
            {
                return str;
            }
        }

        /// <summary>
        /// Splits on spaces except inside double quotes, then strips one pair of surrounding quotes
        /// from each word. For example, a "b c" d gives [a, b c, d]. A null input gives an empty
        /// list.
        /// </summary>
        public static List<string> SplitString(string str)
        {
            List<string> result = new List<string>();

            if (str != null)
            {
                string sTemp = "";
                // Spaces inside quotes are swapped for this marker character so that Split(' ')
                // leaves them alone. They are turned back into spaces per word below.
                char blank = Convert.ToChar(255);
                bool quoting = false;

                for (int i = 0; i < str.Length; i++)
                {
                    // The toggle runs before the space test, so the quote characters themselves
                    // are copied into sTemp. Unquote removes them later only when a word is wholly
                    // quoted.
                    if (str[i] == '"')
                    {
                        quoting = !quoting;
                    }

                    if (quoting && str[i] == ' ')
                    {
                        sTemp = sTemp + blank.ToString();
                    }
                    else
                    {
                        sTemp = sTemp + str[i].ToString();
                    }
                }

                string[] words = sTemp.Split(' ');

                foreach (string word in words)
                    if (word.Trim() != "")
                        result.Add(Unquote(word.Trim().Replace(blank, ' ')));
            }

            return result;
        }

        /// <summary>
        /// Same approach as SplitString, but groups are delimited by parentheses and are not
        /// nested: the first ')' ends grouping. For example, (a b) c gives [(a b), c]. The
        /// parentheses stay in the word, since Unquote strips only double quotes.
        /// </summary>
        public static List<string> SplitStringBracket(string str)
        {
            List<string> result = new List<string>();

            if (str != null)
            {
                string sTemp = "";
                char blank = Convert.ToChar(255);
                bool quoting = false;

                for (int i = 0; i < str.Length; i++)
                {
                    if (str[i] == '(')
                        quoting = true;
                    else if (str[i] == ')')
                        quoting = false;

                    if (quoting && str[i] == ' ')
                        sTemp = sTemp + blank.ToString();
                    else
                        sTemp = sTemp + str[i].ToString();
                }

                string[] words = sTemp.Split(' ');

                foreach (string word in words)
                    if (word.Trim() != "")
                        result.Add(Unquote(word.Trim().Replace(blank, ' ')));
            }

            return result;
        }

        /// <summary>
        /// Combines both grouping rules, so a space is kept if it lies inside quotes or inside
        /// parentheses. Unlike the other two split methods, it does not call Unquote, so quote
        /// characters remain in the returned words.
        /// </summary>
        public static List<string> SplitStringBracketOrQuote(string str)
        {
            List<string> result = new List<string>();

            if (str != null)
            {
                string sTemp = "";
                char blank = Convert.ToChar(255);
                bool quoting = false;
                bool quoting2 = false;

                for (int i = 0; i < str.Length; i++)
                {
                    if (str[i] == '"')
                        quoting2 = !quoting2;

                    if (str[i] == '(')
                        quoting = true;

                    if (str[i] == ')')
                        quoting = false;

                    if ((quoting || quoting2) && str[i] == ' ')
                        sTemp = sTemp + blank.ToString();
                    else
                        sTemp = sTemp + str[i].ToString();
                }

                string[] words = sTemp.Split(' ');

                foreach (string word in words)
                    if (word.Trim() != "")
                        result.Add(word.Trim().Replace(blank, ' '));
            }

            return result;
        }

        /// <summary>
        /// Drops blank entries and trims each one, so "a, ,b" gives [a, b]. Unlike the space
        /// splitters, it has no null check.
        /// </summary>
        public static List<string> SplitCommaString(string str)
        {
            List<string> result = new List<string>();

            string[] words = str.Split(',');
            foreach (string word in words)
                if (word.Trim() != "")
                    result.Add(word.Trim());

            return result;
        }

        /// <summary>
        /// The first of '@', '%', '#' or '$' separates user from domain. For example,
        /// user%example.org gives example.org, and a@b@c gives b@c. With no separator the result is
        /// empty.
        /// </summary>
        public static string PickDomain(string address)
        {
            char[] separators = { '@', '%', '#', '$' };
            int i = address.IndexOfAny(separators);

            if (i > -1)
                return address.Substring(i + 1);
            else
                return "";
        }

        /// <summary>
        /// Uses the same separator rule as PickDomain. With no separator, the whole address counts
        /// as the user name.
        /// </summary>
        public static string PickUserName(string address)
        {
            char[] separators = { '@', '%', '#', '$' };
            int i = address.IndexOfAny(separators);

            if (i > -1)
                return address.Substring(0, i);
            else
                return address;
        }

        /// <summary>
        /// Only space characters are removed; tabs and other whitespace remain.
        /// </summary>
        public static string RemoveTrailingBlanks(string str)
        {
            while (str.EndsWith(" ") && str.Length > 0)
                str = str.Remove(str.Length - 1, 1);

            return str;
        }

        public static string GenerateUid()
        {
            Guid g = Guid.NewGuid();
            // The "N" format gives 32 hex digits with no hyphens.
            return g.ToString("N");
        }

        /// <summary>
        /// Random seeded with a fixed value, so the same seed and flag always give the same 16
        /// characters. With numeric set, rnd.Next(10) picks only from the first ten entries, '0' to
        /// '9'.
        /// </summary>
        public static string GenerateUid(int seed, bool numeric = false)
        {
            char[] chars = { // 0123456789 ABCDEF
                            '0', '1', '2','3','4','5','6','7','8','9', 'A', 'B', 'C', 'D', 'E', 'F'};

            Random rnd = new Random(seed);
            StringBuilder sb = new StringBuilder();
            int t = numeric ? 10 : 16;

            for (int i = 0; i < 16; i++)
            {
                sb.Append(chars[rnd.Next(t)]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// The result is the lowercased 32-digit GUID, then a 14-digit timestamp (day, month, year,
        /// 12-hour hour, minutes, seconds), then @ and the host, all inside angle brackets.
        /// </summary>
        public static string GenerateMessageId(string localHost)
        {
            StringBuilder result = new StringBuilder();
            result.Append(StringUtils.GenerateUid().ToLower());
            result.Append(DateTime.Now.ToString("ddMMyyyyhhmmss"));
            result.Append("@" + localHost);
            return "<" + result.ToString() + ">";
        }

        public static string GenerateMessageId()
        {
            return GenerateMessageId(Dns.GetHostName());
        }

        /// <summary>
        /// Applies the same split as PickUserName and PickDomain in a single scan, returning both
        /// parts through the ref parameters.
        /// </summary>
        public static void SplitAddress(string address, ref string userName, ref string domain)
        {
            char[] separators = { '@', '%', '#', '$' };
            int i = address.IndexOfAny(separators);

            if (i > -1)
            {
                userName = address.Substring(0, i);
                domain = address.Substring(i + 1);
            }
            else
            {
                userName = address;
                domain = "";
            }
        }

        /// <summary>
        /// Converts backslashes to slashes and collapses runs of slashes, repeating until none
        /// remain. Unless fileName is set, it ensures a trailing slash. For example, a\\b//c gives
        /// a/b/c/.
        /// </summary>
        public static string NormalizePath(string folderName, bool fileName = false)
        {
            string result = folderName.Replace(@"\", @"/");

            while (result.Contains(@"//"))
                result = result.Replace(@"//", @"/");

            if (!fileName && !result.EndsWith(@"/"))
                result += @"/";

            return result;
        }

        /// <summary>
        /// Same slash cleanup as NormalizePath, but it never adds a trailing slash.
        /// </summary>
        public static string ReplaceBlackSlashes(string str)
        {
            str = str.Replace('\\', '/');

            while (str.Contains(@"//"))
                str = str.Replace(@"//", @"/");

            return str;
        }

        /// <summary>
        /// Returns the lowercased, trimmed path segments that follow the first "_users" segment,
        /// each followed by a slash. For example, /Data/_users/Bob/Inbox gives bob/inbox/.
        /// </summary>
        public static string PickJustFolderName(string folderName)
        {
            List<string> aTemp = new List<string>();
            string[] words = folderName.Split('/');

            foreach (string word in words)
            {
                string sTemp = word.ToLower().Trim();
                if (sTemp != "")
                {
                    aTemp.Add(sTemp);
                }
            }


            // If "_users" is absent, IndexOf returns -1, so the loop starts at 0 and every segment
            // is returned.
            int pos = aTemp.IndexOf("_users");

            StringBuilder result = new StringBuilder();

            for (int j = pos + 1; j < aTemp.Count; j++)
            {
                result.Append(aTemp[j] + @"/");
            }

            return result.ToString();
        }

        /// <summary>
        /// Copies lines up to the first empty line, the blank line that separates headers from
        /// body. AppendLine rewrites each line ending as Environment.NewLine.
        /// </summary>
        public static string GetHeaders(string data)
        {
            using (StringReader sr = new StringReader(data))
            {
                StringBuilder sb = new StringBuilder();
                bool finish = false;

                while (sr.Peek() != -1 && !finish)
                {
                    string line = sr.ReadLine();

                    finish = (line == "");

                    if (!finish)
                        sb.AppendLine(line);
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Passes the string to MimeUtils unchanged; IMAPDecode is the reverse call.
        /// </summary>
        public static string IMAPEncode(string str)
        {
            return Galranex.Internet.MimeUtils.UTF8ToMUTF(str);
        }

        public static string IMAPDecode(string str)
        {
            return Galranex.Internet.MimeUtils.MUTF7ToUTF8(str);
        }

        /// <summary>
        /// Compares dot-separated labels position by position, ignoring case, and a "*" label in
        /// the pattern accepts any label. For example, mail.example.com against *.example.com is
        /// true. A domain with more labels than the pattern is rejected outright.
        /// </summary>
        public static bool WCDomainMatch(string domainName, string wcDomainName)
        {
            char[] dotSeparator = { '.' };
            var dn = domainName.Split(dotSeparator);
            var wcdn = wcDomainName.Split(dotSeparator);

            if (dn.Length > wcdn.Length)
                return false;

            // At this point dn can only be shorter than the pattern. It is padded at the front so
            // that both arrays align from the rightmost label.
            if (dn.Length != wcdn.Length)
                dn = AdjustLength(dn, wcdn.Length);

            var len = dn.Length;

            for (int i = 0; i < len; i++)
            {
                string a = dn[i];
                string b = wcdn[i];

                if (b == "*")
                    b = a;

                if (string.Compare(a, b, true) != 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Inserts a fixed placeholder label at the front to lengthen the array, or removes leading
        /// labels to shorten it. The removal branch is never reached from WCDomainMatch, which
        /// rejects longer domains first.
        /// </summary>
        static string[] AdjustLength(string[] dnArray, int len)
        {
            var dnl = new List<string>(dnArray);

            if (dnArray.Length < len)
            {
                var ct = (len - dnArray.Length);
                for (int i = 0; i < ct; i++)
                    dnl.Insert(0, "abc");

                return dnl.ToArray();
            }
            else if (dnArray.Length > len)
            {
                var ct = (dnArray.Length - len);
                for (int i = 0; i < ct; i++)
                    dnl.RemoveAt(0);

                return dnl.ToArray();
            }
            else
                return dnArray;
        }

        /// <summary>
        /// Concatenates the Soundex code of each space-separated word without separators. For
        /// example, "Robert Rupert" gives R163R163.
        /// </summary>
        public static string GetSoundexForSentence(string data)
        {
            var sentenceArray = data.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            StringBuilder sb = new StringBuilder();

            foreach (var sound in sentenceArray)
                sb.Append(GetSoundex(sound));

            return sb.ToString().Trim();
        }

        /// <summary>
        /// Only ASCII letters are kept after lowercasing, so input with no letters gives an empty
        /// string. The first letter is kept as is, and later letters map to digits 1 to 6; vowels
        /// and h, w, y map to nothing.
        /// </summary>
        public static string GetSoundex(string aData)
        {
            if (string.IsNullOrEmpty(aData))
                return "";

            string aSource = aData.ToLower();
            StringBuilder sb = new StringBuilder();

            foreach (char c in aSource)
            {
                if (c >= 'a' && c <= 'z')
                {
                    sb.Append(c);
                }
            }

            string aAlphaOnly = sb.ToString();

            if (aAlphaOnly == "")
            {
                return "";
            }


            StringBuilder result = new StringBuilder();
            string sCurcode = "";
            string sPrevcode = "";
            string s = "";

            result.Append(aAlphaOnly.Substring(0, 1));

            for (int i = 1; i < aAlphaOnly.Length; i++)
            {
                s = aAlphaOnly.Substring(i, 1).ToLower();
                sCurcode = "";

                if ("bfpv".IndexOf(s) > -1)
                    sCurcode = "1";
                else if ("cgjkqsxz".IndexOf(s) > -1)
                    sCurcode = "2";
                else if ("dt".IndexOf(s) > -1)
                    sCurcode = "3";
                else if (s == "l")
                    sCurcode = "4";
                else if ("mn".IndexOf(s) > -1)
                    sCurcode = "5";
                else if (s == "r")
                    sCurcode = "6";

                // A digit is added only when it differs from the last recorded one. Vowels do not
                // update sPrevcode, so equal codes separated by a vowel still collapse. Tracing
                // "robert": r is kept, then b gives 1, r gives 6 and t gives 3, which yields R163.
                if (sCurcode != sPrevcode)
                    result.Append(sCurcode);

                if (result.Length == 4)
                {
                    break;
                }

                if (sCurcode != "")
                    sPrevcode = sCurcode;
            }

            // Short codes are padded with zeros, so "lee" gives L000.
            if (result.Length < 4)
                result.Append(new string('0', 4 - result.Length));

            return result.ToString().ToUpper();
        }

        public static string AppendTrailingSlash(string str)
        {
            if (!str.EndsWith("/"))  
            {
                return str + "/";
            }
            else
            {
                return str;
            }
        }

        /// <summary>
        /// Removes every trailing slash, so "/" becomes an empty string.
        /// </summary>
        public static string RemoveTrailingBackSlash(string str)
        {
            while (str.EndsWith("/"))
            {
                str = str.Substring(0, str.Length - 1);
            }

            return str;
        }

        /// <summary>
        /// Turns lone \n into \r\n without doubling existing \r\n. Existing pairs are first swapped
        /// for a marker token and restored afterwards. For example, a\nb\r\nc gives a\r\nb\r\nc. A
        /// lone \r is left as it is.
        /// </summary>
        public static string NormalizeText(string str)
        {
            string result = str.Replace("\r\n", "**88**");
            result = result.Replace("\n", "\r\n");
            result = result.Replace("**88**", "\r\n");
            return result;
        }

        /// <summary>
        /// Normalises the path, strips trailing slashes and cuts at the last slash. For example,
        /// a/b/c gives a/b/. A path with no parent, such as a or /a where the slash is at index 0,
        /// gives an empty string.
        /// </summary>
        public static string GetFolderAbove(string str)
        {
            str = RemoveTrailingBackSlash(NormalizePath(str));

            int i = str.LastIndexOf('/');

            if (i > 0)
            {
                return AppendTrailingSlash(str.Substring(0, i));
            }
            else
            {
                return "";
            }
        }

        public static string PickFromDomain(string msgText)
        {
            string line = "";
            using (StringReader sr = new StringReader(msgText))
            {
                while (true)
                {
                    string s = sr.ReadLine();
                    if (!string.IsNullOrEmpty(s))
                    {
                        if (s.ToLower().StartsWith("from:"))
                        {
                            line = s;
                            break;
                        }
                    }
                    else
                        break;
                }
            }

            if (line == "")
                return "";

            int pos = line.IndexOf('<');
            // A From header with no angle brackets gives an empty string, even if it contains a
            // bare address.
            if (pos == -1)
                return "";

            line = line.Substring(pos + 1).Replace(">", "");
            pos = line.IndexOf('@');
            if (pos == -1)
                return "";

            return line.Substring(pos + 1).Trim();
        }

    }
}

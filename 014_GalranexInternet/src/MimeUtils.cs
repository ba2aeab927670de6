/*
 * Supplies static helpers for mail handling: stripping HTML to text, quoting, converting between
 * DateTime values and RFC 822 or IMAP date strings, wrapping plain text, turning addresses and
 * URLs into anchors, RFC 2047 encoded-word encoding and decoding, and converting modified UTF-7
 * mailbox names. The date parsers share one pipeline. preProcess pads the day, the last
 * space-separated token is split off as the zone, TryToConvert tries fixed patterns and returns
 * DateTime.MinValue on failure, and GetOffset turns the zone into hours and minutes to add. Q
 * encoding of encoded words goes through QuotedPrintable.ToQPString, while decoding parses Q and B
 * words here. Charset detection reads the text through MimeMessage.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace Galranex.Internet
{
    public static class MimeUtils
    {

        /// <summary>
        /// Converts a string with Html markup to text
        /// </summary>
        /// <param name="str">Html markup string</param>
        /// <returns>The converted string</returns>
        public static string DeHtml(string str)
        {
            // Strips tags before entities are decoded, so a '<' produced later by decoding &lt; is
            // kept as text.
            while (str.Contains("<"))
            {
                int open_pos = str.IndexOf('<');
                // Searches for '>' only from the '<' onward; the result is -1 when none follows.
                int close_pos = str.IndexOf('>', open_pos);
                if (close_pos > open_pos)
                {
                    string tmp = str.Substring(open_pos, (close_pos - open_pos) + 1);
                    // Replace removes every copy of this exact tag text at once, not just the one
                    // found.
                    str = str.Replace(tmp, "");
                }
                else
                {
                    // A '<' with no '>' after it is dropped on its own, so each pass shortens the
                    // string and the loop terminates.
                    str = str.Remove(open_pos, 1);
                }
            }
            // Removes quoted-printable soft breaks ("=" before CRLF) first, then every remaining
            // CRLF, so lines are joined with nothing between them.
            str = str.Replace("=\r\n", "").Replace("\r\n", "");


            // Repeats because one pass turns four spaces into two; the loop ends when no double
            // space is left.
            while (str.Contains("  "))
                str = str.Replace("  ", " ");

            // &amp; is decoded after &gt; and &lt;, so "&amp;lt;" becomes "&lt;" rather than "<".
            str = str.Replace("&nbsp;", " ").Replace("&gt;", ">").Replace("&lt;", "<").Replace("&amp;", "&").Replace("&quot;", "\"").Replace("&zwnj;", "");
            str = str.Replace("&trade;", "").Replace("&reg;", "");
            // Decodes numeric references &#32 through &#254, with or without a trailing ';'.
            for (int i = 32; i < 255; ++i)
            {
                string s_tmp = "&#" + i.ToString();
                // The lookahead stops "&#65" from matching inside "&#650"; at i = 65, "&#65;"
                // becomes "A".
                str = System.Text.RegularExpressions.Regex.Replace(str, s_tmp + "(?![0-9]);?", ((char)i).ToString());

            }
            return str;
        }

        /// <summary>
        /// Adds quotes to a string (if not already done)
        /// </summary>
        /// <param name="str">The string to quote</param>
        /// <returns>The quoted string</returns>
        public static string QuoteString(string str)
        {
            
            // A null input returns null, and an empty string is returned unchanged by the size
            // check below.
            if (str == null) return null;

            string sRet = str;
            int size = sRet.Length;
            if (size > 0)
            {
                
                // Only the first character is checked, so text opening with a quote is returned as
                // is. Otherwise the text is trimmed before it is wrapped, e.g. " ab " becomes
                // "\"ab\"".
                if (sRet[0] != '\"')
                
                    sRet = "\"" + sRet.Trim() + "\"";
            }
            return sRet;
        }

        /// <summary>
        /// Removes quotes from a string;
        /// </summary>
        /// <param name="str">The string to unquote</param>
        /// <returns>The unquoted string</returns>
        public static string UnquoteString(string str)
        {
            if (str.Length > 0)
            {
                // Strips quotes only when both ends are quotes: "\"ab\"" becomes "ab", while
                // "\"ab" is returned unchanged.
                if (str[0] == '\"' && str[str.Length - 1] == '\"')
                    return str.Substring(1, str.Length - 2);
                else
                    return str;
            }
			else return str;
        }

        /// <summary>
        /// converts DateTime to rfc822 date time with time zone offset
        /// </summary>
        /// <param name="dateTime">Data Time with offset</param>
        /// <returns>The converted DateTime</returns>
        public static string DateTimeToRfc822DateTime(DateTime dateTime)
        {
            // The en-US culture fixes English day and month names whatever the thread culture is.
            string res = dateTime.ToString("ddd, dd MMM yyyy HH:mm:ss", new System.Globalization.CultureInfo("en-US"));
            // "zzz" gives the offset as "+03:00"; removing the colon yields the RFC 822 form
            // "+0300".
            string tz = dateTime.ToString("zzz", new System.Globalization.CultureInfo("en-US"));
            tz = tz.Replace(":", "");

            return res + " " + tz;
        }

        // converts DateTime to GMT
        public static string DateTimeToRfc822DateTimeGMT(DateTime dateTime)
        {
            // The "r" pattern writes "ddd, dd MMM yyyy HH:mm:ss GMT" from the value as given,
            // without converting it, so the caller has to pass a UTC time.
            return dateTime.ToString("r", new System.Globalization.CultureInfo("en-US"));
        }

        /// <summary>
        /// Maps a zone token to the hours and minutes that, added to the parsed wall-clock time,
        /// give UTC. For example, "-0500" yields +5 hours, and "+0130" yields -1 hour and -30
        /// minutes. Any exception, such as from an empty token or non-digit characters, leaves both
        /// values at 0.
        /// </summary>
        private static void GetOffset(string tz, ref int hours, ref int mins)
        {
            try
            {
                string s_tz = tz;
                bool positive = false;
                // Only the named zones listed here are rewritten to numeric form. Any other name,
                // such as "UT", falls through to the length check and is treated as offset zero.
                if (s_tz == "GMT")
                {
                    s_tz = "0000";
                }
                else if (s_tz == "EST")
                {
                    s_tz = "-0500";
                }
                else if (s_tz == "CST")
                {
                    s_tz = "-0600";
                }
                else if (s_tz == "MST")
                {
                    s_tz = "-0700";
                }
                else if (s_tz == "PST")
                {
                    s_tz = "-0800";
                }
                else if (s_tz == "EDT")
                {
                    s_tz = "-0400";
                }
                else if (s_tz == "CDT")
                {
                    s_tz = "-0500";
                }
                else if (s_tz == "MDT")
                {
                    s_tz = "-0600";
                }
                else if (s_tz == "PDT")
                {
                    s_tz = "-0700";
                }

                // A leading '-' keeps the parsed values positive, and every other case is negated
                // below; this is what turns the zone into a to-UTC correction.
                positive = s_tz[0] == '-';

                if (s_tz[0] == '-' || s_tz[0] == '+')
                    s_tz = s_tz.Substring(1);

                // After the sign is removed, anything that is not exactly four characters counts
                // as offset zero.
                if (s_tz.Length != 4) // invalid time zone...
                {
                    s_tz = "0000";
                }

                // The first two digits are hours and the last two are minutes; Convert.ToInt32
                // throws on non-digits, and the catch then resets both to zero.
                hours = Convert.ToInt32(s_tz.Substring(0, 2));
                mins = Convert.ToInt32(s_tz.Substring(2));

                if (!positive)
                {
                    hours = -hours;
                    mins = -mins;
                }

            }
            catch
            {
                hours = 0;
                mins = 0;
            }

        }

        /// <summary>
        /// Converts an String to DateTime (locale specific)
        /// </summary>
        /// <param name="str">The string to be converted</param>
        /// <returns>The converted DateTime</returns>
        public static DateTime TryToConvert(string str)
        {
            // Every attempt below uses this en-US culture, so month and day names are parsed in
            // English.
            System.IFormatProvider enVariant = new System.Globalization.CultureInfo("en-US");

            try
            {
                // Patterns are tried from the full form with weekday and four-digit year down to a
                // form without a weekday; the input must already have its zone removed.
                DateTime newDate = DateTime.ParseExact(str, "ddd, dd MMM yyyy HH:mm:ss", enVariant);
                return newDate;
            }
            catch (FormatException)
            {
                try
                {
                    DateTime newDate = DateTime.ParseExact(str, "ddd, DD MMM yyyy HH:mm:ss", enVariant);
                    return newDate;
                }
                catch (FormatException)
                {
                    try
                    {
                        // Two-digit year form, e.g. "Mon, 01 Mar 04 10:00:00".
                        DateTime newDate = DateTime.ParseExact(str, "ddd, dd MMM yy HH:mm:ss", enVariant);
                        return newDate;
                    }
                    catch (FormatException)
                    {
                        try
                        {
                            // Form without a weekday, e.g. "01 Mar 2004 10:00:00".
                            DateTime newDate = DateTime.ParseExact(str, "dd MMM yyyy HH:mm:ss", enVariant);
                            return newDate;
                        }
                        catch
                        {
                            // DateTime.MinValue is the failure value that the callers in this
                            // class test for.
                            return DateTime.MinValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives a single-digit day a leading zero. "Mon, 1 Mar 2004 10:00:00 +0000" has "1" as its
        /// second token, so a '0' is inserted after the first space, giving "Mon, 01 Mar 2004
        /// 10:00:00 +0000".
        /// </summary>
        public static string preProcess(string str)
        {
            try
            {
                string s = str.Trim();
                // Only one pass is made, so a run of three or more spaces still leaves a double
                // space.
                s = s.Replace("  ", " ");
                string[] sp = s.Split(' ');
                // When the string has no space, sp[1] throws, and the catch returns the input
                // untrimmed.
                if (sp[1].Length == 1)
                {
                    int p = s.IndexOf(' ');
                    s = s.Insert(p + 1, "0");
                    return s;
                }
                else return s;
            }
            catch
            {
                return str;
            }
        }

        /// <summary>
        /// Turns an IMAP date-time into the RFC 822 shape that the parser accepts: "3-Mar-2004
        /// 22:01:32 +0300" becomes "03 Mar 2004 22:01:32 +0300".
        /// </summary>
        public static string ImapDateTimeToRfc822DateTime(string ss)
        {
            ss = ss.Trim();
            // A '-' in the second position means a one-digit day, which is padded to fit the "dd"
            // pattern.
            if (ss[1] == '-') ss = "0" + ss;
            int p = ss.LastIndexOf(' ');
            // The zone is cut off before dashes become spaces, so a negative zone such as "-0500"
            // keeps its sign.
            string tz = ss.Substring(p + 1);
            ss = ss.Substring(0, p);
            ss = ss.Replace('-', ' ');
            ss = ss + " " + tz;

            return ss;
        }

        /// <summary>
        /// Parses an RFC 822 date and returns it shifted to UTC; "Mon, 01 Mar 2004 10:00:00 -0500"
        /// gives 15:00 on that day.
        /// </summary>
        public static DateTime Rfc822DateTimeToDateTime(string dateStr)
        {
            string s_Date = preProcess(dateStr);

            // The last space separates the zone token from the date and time.
            int p = s_Date.LastIndexOf(' ');
            string tz = s_Date.Substring(p + 1);

            s_Date = s_Date.Substring(0, p);       //removes the time zone part
            DateTime d = MimeUtils.TryToConvert(s_Date);
            if (d == DateTime.MinValue)
            {
                // An unparseable date is replaced by the current local time, and the zone
                // correction below is still applied to it.
                d = DateTime.Now;
            }

            int hours = 0;
            int mins = 0;
            GetOffset(tz, ref hours, ref mins);

            // GetOffset returns the correction with its sign already set, so it is added rather
            // than subtracted.
            d = d.AddHours(hours);
            d = d.AddMinutes(mins);

            return d;
        }

        public static bool IsValidRfc822DateTime(string dateStr)
        {
            // The whole string is passed on, so it has to match one of TryToConvert's patterns,
            // none of which includes a zone.
            DateTime d = MimeUtils.TryToConvert(dateStr);
            return (d != DateTime.MinValue);
        }

        public static DateTime ImapSearchDateToDateTime(string dateStr)
        {
            // Expects the IMAP search form, such as "3-Mar-2004" or "03-Mar-2004"; ParseExact
            // throws FormatException on anything else.
            return DateTime.ParseExact(dateStr, "d-MMM-yyyy", new System.Globalization.CultureInfo("en-Us"));
        }

        /// <summary>
        /// Follows the same steps as the one-argument overload. When noTimeZoneAdjustment is true,
        /// the zone token is cut off but ignored, so the wall-clock time written in the string is
        /// returned.
        /// </summary>
        public static DateTime Rfc822DateTimeToDateTime(string dateStr, bool noTimeZoneAdjustment)
        {
            string s_Date = preProcess(dateStr);

            int p = s_Date.LastIndexOf(' ');
            string tz = s_Date.Substring(p + 1);

            s_Date = s_Date.Substring(0, p);       //removes the time zone part
            DateTime d = MimeUtils.TryToConvert(s_Date);
            if (d == DateTime.MinValue)
            {
                d = DateTime.Now;
            }

            if (!noTimeZoneAdjustment)
            {

                int hours = 0;
                int mins = 0;
                GetOffset(tz, ref hours, ref mins);
                d = d.AddHours(hours);
                d = d.AddMinutes(mins);
            }

            return d;
        }

        public static DateTime ImapDateTimeToDateTime(string dateStr)
        {
            // Returns the time as written in the IMAP date, with no shift to UTC.
            return Rfc822DateTimeToDateTime(ImapDateTimeToRfc822DateTime(dateStr), true);
        }

        public static string DateTimeToImapDateTime(DateTime dateTime)
        {
            //13-Mar-2004 22:01:32 +0300
            string res = dateTime.ToString("dd-MMM-yyyy HH:mm:ss", new System.Globalization.CultureInfo("en-US"));
            // The zone comes from the local offset at the moment of the call, not from dateTime.
            System.TimeSpan ts = System.TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
            // TimeSpan text such as "03:00:00" or "-05:00:00" loses its colons and then its
            // seconds digits, giving "0300" or "-0500".
            string tz = ts.ToString();
            tz = tz.Replace(":", "");
            tz = tz.Substring(0, tz.Length - 2);

            // Negative spans already carry '-', so a '+' is added only to zero or positive ones.
            return res + " " + (ts < TimeSpan.Zero ? "" : "+") + tz;
        }

        /// <summary>
        /// Converts an rfc822 DateTimeGMT to a DateTime
        /// </summary>
        /// <param name="dateStr">DateTimeGMT string</param>
        /// <returns>The converted DateTime</returns>
        public static DateTime Rfc822DateTimeToDateTimeGMT(string dateStr)
        {
            // preProcess pads a one-digit day, so "Mon, 1 Mar 2004 10:00:00 GMT" fits the "r"
            // pattern; any other shape throws FormatException.
            return DateTime.ParseExact(preProcess(dateStr), "r", new System.Globalization.CultureInfo("en-US"));
        }


        /// <summary>
        /// Converts a DateTime from utc to local time
        /// </summary>
        /// <param name="dateTime">DateTime to be converted</param>
        /// <param name="timeZone">eg "+12:00"</param>
        /// <returns>The converted DateTime</returns>
        public static DateTime ToUserLocalTime(DateTime dateTime, string timeZone)
        {
            // Requires "+HH:MM" or "-HH:MM"; the character between hours and minutes is not
            // checked.
            if (timeZone.Length != 6)
            {
                throw new System.ArgumentException("timeZone has to be in +HH:MM or -HH:MM format", "timeZone");
            }
            char sign = timeZone[0];
            if ((sign != '+') && (sign != '-'))
            {
                throw new System.ArgumentException("timeZone has to be in +HH:MM or -HH:MM format", "timeZone");
            }
            // Hours come from positions 1–2 and minutes from positions 4–5; non-digits make
            // Convert.ToInt32 throw.
            int hours = Convert.ToInt32(timeZone.Substring(1, 2));
            int mins = Convert.ToInt32(timeZone.Substring(4, 2));

            // Both parts take the sign: "+05:30" adds 5 hours 30 minutes, and "-03:00" subtracts 3
            // hours.
            if (sign == '+')
            {
                dateTime = dateTime.AddHours(hours);
                dateTime = dateTime.AddMinutes(mins);
            }
            else
            {
                dateTime = dateTime.AddHours(-hours);
                dateTime = dateTime.AddMinutes(-mins);
            }


            return dateTime;
        }

        /// <summary>
        /// Converts a String to a byte array. 
        /// Is to be used with data streams only
        /// </summary>
        /// <param name="s">The string to convert</param>
        /// <returns>The byte array</returns>
        public static byte[] ToBytesArray(string s)
        {
            // Writes one byte per char, keeping only the char's low 8 bits: chars 0–255 map
            // straight to bytes, and higher ones lose their upper byte.
            byte[] arr = new byte[s.Length];
            for (int i = 0; i < s.Length; i++) arr[i] = (byte)s[i];

            return arr;
        }

        public static byte[] UTFToBytes(string s)
        {
            return System.Text.Encoding.UTF8.GetBytes(s);
        }


        /// <summary>
        /// Joins CRLF-separated lines into one line per paragraph so they can be rewrapped.
        /// Non-empty lines get a leading space, and an empty line leaves a marker. A marker
        /// followed by text becomes a blank-line break, and the rest are dropped. For example,
        /// "a\r\nb\r\n\r\nc" becomes "a b\r\n\r\nc\r\n".
        /// </summary>
        private static string PrepareText(string s)
        {
            string[] l = s.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            StringBuilder sb = new StringBuilder();

            foreach (string ss in l)
            {
                if (ss == "")
                {
                    sb.Append("&&**&&");
                }
                else
                {
                    sb.Append(" " + ss);
                }
            }

            // A trailing CRLF is always added after trimming.
            return sb.ToString().Replace("&&**&& ", "\r\n\r\n").Replace("&&**&&", "").Trim() + "\r\n";
        }

        /// <summary>
        /// Wrapps a text from a specific position 
        /// </summary>
        /// <param name="s">The string to wrapp</param>
        /// <param name="pos">Wrapping limit position</param>
        /// <param name="joinLines">If true removes existing \r\n to produce text wrapping on the given limit</param>
        /// <returns>The wrapped text</returns> 
        public static string WrapText(string s, int pos, bool joinLines)
        {
            // Lines are collected in list and joined with CRLF at the end.
            string work;
            if (joinLines)
            {
                // With joinLines, single line breaks are removed first, so only paragraph breaks
                // survive.
                work = PrepareText(s);
            }
            else
            {
                work = s;
            }
            string tmp;
            System.Collections.ArrayList list = new System.Collections.ArrayList();
            bool b;
            do
            {
                // b ends the loop: once the rest is shorter than pos, it becomes the final line.
                b = work.Length < pos;
                if (!b)
                {
                    int p2 = work.IndexOf("\r\n");
                    // A CRLF at or before pos ends the line there, and the CRLF itself is
                    // consumed.
                    if ((p2 != -1) && (!(p2 > pos)))
                    {
                        tmp = work.Substring(0, p2);
                        list.Add(tmp.Trim());
                        work = work.Substring(p2 + 2);
                    }
                    else
                    {
                        // Otherwise the line breaks after the last space within the first pos
                        // characters, and that space stays at the end of the untrimmed line. For
                        // example, "hello world foo" with pos 8 gives "hello ", then "world ",
                        // then "foo".
                        tmp = work.Substring(0, pos);
                        p2 = tmp.LastIndexOf(" ");
                        // With no space in range, a word of pos or more characters is kept whole
                        // and ends at the next space or CRLF, whichever comes first.
                        if (p2 == -1)
                        {
                            int p1 = work.IndexOf(" ");
                            int p3 = work.IndexOf("\r\n");

                            if (p1 != -1 && (p3 == -1 || p1 < p3))
                            {
                                tmp = work.Substring(0, p1);
                                list.Add(tmp.Trim());
                                work = work.Substring(p1 + 1);
                            }
                            else if (p3 != -1)
                            {
                                tmp = work.Substring(0, p3);
                                list.Add(tmp.Trim());
                                work = work.Substring(p3 + 2);
                            }
                            else
                            {
                                // When no space or CRLF follows, the whole rest becomes one line
                                // and work becomes empty. The next pass then adds that empty
                                // string as the last item, so the result ends with a CRLF.
                                tmp = work;
                                list.Add(tmp.Trim());
                                work = "";
                            }
                        }
                        else
                        {
                            list.Add(work.Substring(0, p2 + 1));
                            work = work.Substring(p2 + 1);
                        }
                    }


                }
                else list.Add(work);

            } while (!b);

            string ret = "";
            // Items are joined with CRLF between them and none after the last one.
            for (int i = 0; i < list.Count; i++)
            {
                if (null != (string)list[i])
                {
                    if (i < list.Count - 1)
                    {
                        ret += (string)list[i] + "\r\n";
                    }
                    else
                    {
                        ret += (string)list[i];
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// This method formats a messagebody text and pick email addreses out of it 
        /// and returns msg with anchor tags so they become href links
        /// </summary>
        /// <param name="msgBody">The message body to format</param>
        /// <returns>The formatted string</returns>
        public static string AddHyperLinks(string msgBody)
        {
            // Text that already holds an anchor tag is returned unchanged.
            if (msgBody.ToLower().IndexOf("<a ") == -1)
            {
                List<string> list = new List<string>();
                bool no_more = false;
                while (!no_more)
                {
                    if (msgBody.IndexOf('@') > -1)
                    {
                        int i_tmp1 = msgBody.IndexOf('@');
                        string s_tmp = PickStringAroundPosition(i_tmp1, msgBody);
                        list.Add(s_tmp);
                        // Replace swaps every copy of the token, so a repeated address gets one
                        // placeholder and one list entry.
                        msgBody = msgBody.Replace(s_tmp, string.Format("___{0:d3}___", (list.Count - 1)));
                    }
                    else if (msgBody.ToLower().IndexOf("http://") > -1)
                    {
                        int i_tmp1 = msgBody.ToLower().IndexOf("http://");
                        string s_tmp = PickStringAroundPosition(i_tmp1, msgBody);
                        list.Add(s_tmp);
                        msgBody = msgBody.Replace(s_tmp, string.Format("___{0:d3}___", (list.Count - 1)));
                    }
                    else if (msgBody.ToLower().IndexOf("www") > -1)
                    {
                        int i_tmp1 = msgBody.ToLower().IndexOf("www");
                        string s_tmp = PickStringAroundPosition(i_tmp1, msgBody);
                        list.Add(s_tmp);
                        msgBody = msgBody.Replace(s_tmp, string.Format("___{0:d3}___", (list.Count - 1)));
                    }
                    else no_more = true;
                }

                if (list.Count > 0)
                {
                    // The second pass turns each placeholder back into link text; the visible text
                    // and the link target are HTML-encoded.
                    for (int i = 0; i < list.Count; i++)
                    {
                        string loc = string.Format("___{0:d3}___", i);
                        int pos = msgBody.IndexOf(loc);
                        if (pos > -1)
                        {
                            string cur = (string)list[i];
                            string html = System.Net.WebUtility.HtmlEncode(cur);
                            if (cur.Contains("@"))
                                msgBody = msgBody.Replace(loc, string.Format("<a href=\"mailto:{0}\">{0}</a>", html));
                            else if (cur.ToLower().StartsWith("www"))
                                msgBody = msgBody.Replace(loc, string.Format("<a href=\"http://{0}\" target=\"_blank\">{0}</a>", html));
                            else if (cur.ToLower().StartsWith("http://") || cur.ToLower().StartsWith("https://"))
                                msgBody = msgBody.Replace(loc, string.Format("<a href=\"{0}\" target=\"_blank\">{0}</a>", html));
                            else
                                msgBody = msgBody.Replace(loc, cur);

                        }
                    }

                }
            }
            return msgBody;
        }

        /// <summary>
        /// Returns the whitespace-delimited token around index i. It starts at the last space or
        /// CRLF at or before i and ends before the next space or CRLF at or after i.
        /// </summary>
        private static string PickStringAroundPosition(int i, string msgBody)
        {
            // The search includes i itself; -1 means the start of the text.
            int p1 = msgBody.LastIndexOf(' ', i);
            if (p1 == -1) p1 = 0;

            int p2 = msgBody.LastIndexOf("\r\n", i);
            if (p2 == -1) p2 = 0;

            // The later of the two delimiters is the one closest to i. The start lands on the
            // delimiter itself, which the Trim below removes.
            int p = Math.Max(p1, p2);

            int p3 = msgBody.IndexOf(' ', i);
            if (p3 == -1) p3 = msgBody.Length;

            int p4 = msgBody.IndexOf("\r\n", i);
            if (p4 == -1) p4 = msgBody.Length;

            int p_ = Math.Min(p3, p4);

            string res = msgBody.Substring(p, p_ - p).Trim();
            while (res.EndsWith("."))
            {
                res = res.Remove(res.Length - 1);
            }
            return res;

        }

        /// <summary>
        /// Unknown or invalid charset names fall back to UTF-8 instead of throwing.
        /// </summary>
        private static Encoding GetAnEncoding(string charSet)
        {
            try
            {
                return Encoding.GetEncoding(charSet);
            }
            catch
            {
                return Encoding.UTF8;
            }
        }

        /// <summary>
        /// Determines whether the string contains high chars or not
        /// </summary>
        /// <param name="str">String to check</param>
        /// <returns>If string has any high codes or not</returns>
        private static bool ContainsHighChars(string str)
        {
            string chars = str;
            foreach (char ch in chars)
            {
                //is a high char
                int bt = ch;
                // The threshold is above 'z' (122), so '{', '|', '}', '~' and DEL count as high,
                // as does everything above 127.
                if (bt > 122)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether the string contains chars above 255 or not
        /// </summary>
        /// <param name="str">String to check</param>
        /// <returns>If string has any unicode codes or not</returns>
        private static bool ContainsUnicodeChars(string str)
        {
            string chars = str;
            foreach (char ch in chars)
            {
                //is a unicode char
                int bt = ch;
                if (bt > 255)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Encodes a string inline using the specified method
        /// </summary>
        /// <param name="s">The string to encode</param>
        /// <param name="charSet">Character set of the string</param>
        /// <param name="mimeEncoding">Quoted printable or Base64</param>
        /// <returns>Returns the encoded string</returns>
        public static string InlineEncode(string s, string charSet, MimeEncoding mimeEncoding)
        {
            // Strings with no char above 122 are returned unencoded.
            if (ContainsHighChars(s))
            {
                Encoding encoding;
                // Any char above 255 overrides both arguments, forcing UTF-8 bytes, the "UTF-8"
                // label and Base64.
                if (ContainsUnicodeChars(s))
                {
                    encoding = Encoding.UTF8;
                    charSet = "UTF-8";
                    mimeEncoding = MimeEncoding.Base64;
                }
                else encoding = GetAnEncoding(charSet);

                byte[] bytes = encoding.GetBytes(s);
                if (mimeEncoding == MimeEncoding.QuotedPrintable)
                {
                    string quoted = QuotedPrintable.ToQPString(bytes);
                    // In the Q form, spaces are written as '_', which DecodeString turns back into
                    // spaces.
                    quoted = quoted.Replace(' ', '_');
                    // The result has the encoded-word shape "=?charset?Q?text?=".
                    return string.Format("=?{0}?Q?{1}?=", charSet, quoted);
                }
                else //Base64
                {
                    string b64 = Convert.ToBase64String(bytes);
                    // The Base64 form is "=?charset?B?data?=" over the raw bytes.
                    return string.Format("=?{0}?B?{1}?=", charSet, b64);
                }
            }
            else
                return s;
        }

        /// <summary>
        /// Encodes a string inline using Base64 and common UTF8 encoding
        /// </summary>
        /// <param name="str">The string to encode</param>
        /// <returns>The encoded string</returns>
        public static string InlineEncode(string str)
        {
            // Decoding UTF-8 bytes as ASCII replaces every byte above 127 with '?', so the round
            // trip matches only when str is pure ASCII.
            byte[] unicode_string = System.Text.Encoding.UTF8.GetBytes(str);
            string gentle_string = System.Text.Encoding.ASCII.GetString(unicode_string);
            if (str == gentle_string)
            {
                return str;
            }
            else
            {
                // Non-ASCII text goes to the general overload, which yields "=?UTF-8?B?...?=".
                return InlineEncode(str, "UTF-8", MimeEncoding.Base64);
            }
        }

        /// <summary>
        /// Decodes one encoded word without its "=?" and "?=" wrappers, in the form
        /// "charset?Q?text" or "charset?B?data". Any other number of '?'-separated parts returns
        /// the input unchanged.
        /// </summary>
        private static string DecodeString(string str)
        {
            string[] part = str.Split('?');
            if (part.Length != 3) return str;

            // Unknown charset names throw here; InlineDecode catches the exception and returns its
            // input.
            Encoding encoding = Encoding.GetEncoding(part[0]);
            if (part[1].ToUpper() == "Q")
            {
                bool starts = part[2].StartsWith("=");
                // In Q text, each '=' starts an escape. Every piece after the first begins with
                // two hex digits, followed by literal chars. The first piece is literal unless the
                // text opens with '='. For example, "a=E9b" gives the bytes 'a', 0xE9, 'b'.
                string[] chars = part[2].Split('=');
                if (chars.Length > 1)
                {
                    List<byte> bytes = new List<byte>();

                    for (int i = 0; i < chars.Length; i++)
                    {
                        string chr = chars[i];
                        if (chr != "")
                        {
                            if (i == 0 && starts == false)
                            {
                                foreach (char ch in chr)
                                {
                                    // Literal chars are taken as one byte each.
                                    bytes.Add((byte)ch);
                                }
                            }
                            else
                            {
                                if (chr.Length > 2)
                                {
                                    byte b = byte.Parse(chr.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                                    bytes.Add(b);
                                    string rest = chr.Substring(2);
                                    foreach (char ch in rest)
                                    {
                                        bytes.Add((byte)ch);
                                    }
                                }
                                else
                                {
                                    byte b = byte.Parse(chr, System.Globalization.NumberStyles.HexNumber);
                                    bytes.Add(b);
                                }
                            }

                        }
                    }
                    // Underscores are turned into spaces after the bytes are decoded.
                    return encoding.GetString(bytes.ToArray()).Replace('_', ' ');
                }
                else return part[2].Replace('_', ' ');
            }
            else if (part[1].ToUpper() == "B")
            {
                // FromBase64String throws on malformed data, which InlineDecode catches.
                byte[] bytes = Convert.FromBase64String(part[2]);
                return encoding.GetString(bytes);
            }
            else return str;
        }

        private static string DecodeQBStrings(string str)
        {
            // CRLFs become spaces, and a trailing space is added; InlineDecode trims the result
            // afterwards.
            str = str.Replace("\r\n", " ") + " ";

            // Each pass decodes the first encoded word and replaces every identical copy of it,
            // until no "=?" is left.
            while (str.Contains("=?"))
            {
                int i_tmp1 = str.IndexOf("=?");
                // A Q payload that starts with '=' puts "?=" right after "?Q?", where it would be
                // taken as the end marker. Masking "?Q?=" as "XXXX" during the search prevents
                // that. The mask has the same length, so the indexes stay valid once it is
                // restored. A lowercase "?q?=" comes back as "?Q?=", which DecodeString accepts.
                str = str.Replace("?Q?=", "XXXX");
                str = str.Replace("?q?=", "XXXX");

                // The end marker is searched relative to the start, so i_tmp2 is an offset from
                // i_tmp1. If no marker is found, it is -1 and Substring throws, which ends in
                // InlineDecode's catch.
                int i_tmp2 = str.Substring(i_tmp1).IndexOf("?=");
                str = str.Replace("XXXX", "?Q?=");
                // s_tmp1 is the inner text between "=?" and "?="; s_tmp2 is the whole word,
                // including both markers.
                string s_tmp1 = str.Substring(i_tmp1 + 2, i_tmp2 - 2);
                string s_tmp2 = str.Substring(i_tmp1, i_tmp2 + 2);

                string s_tmp3 = DecodeString(s_tmp1);

                str = str.Replace(s_tmp2, s_tmp3); //B or Q
            }

            return str;
        }

        /// <summary>
        /// Decodes an inline encodeded string using the specified method
        /// </summary>
        /// <param name="str">The string to decode</param>
        /// <returns>Returns the decoded string</returns>
        public static string InlineDecode(string str)
        {
            try
            {
                // Any exception while decoding returns the original input.
                return DecodeQBStrings(str).Trim();
            }
            catch
            {
                return str;
            }
        }

        public static bool IsUnicode(string data)
        {
            // Lower-casing makes the test case-insensitive, but only the four listed spacing and
            // quoting forms are recognized.
            string s = data.ToLower();

            return (s.Contains("charset=utf-8") || s.Contains("charset = utf-8") ||
                s.Contains("charset=\"utf-8\"") || s.Contains("charset = \"utf-8\""));
            
        }

        /// <summary>
        /// Tries to get the character set of a message
        /// </summary>        
        /// <param name="data">A string with the message to check.</param>
        /// <returns>Returns the character set.</returns>
        public static string TryToGetCharset(string data)
        {
            try
            {
                // Parses the whole text as a message through MimeMessage; any exception during
                // reading or charset lookup yields "".
                MimeMessage msg = new MimeMessage();
                StringReader sr = new StringReader(data);
                msg.Read(sr);                
                return msg.GetMessageCharset();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Gets a encoding
        /// </summary>
        /// <param name="data">A string with the message to properly convert.</param>
        /// <returns>The character set.</returns>
        public static Encoding TryToGetEncoding(string data)
        {
            // UTF-8 is the default; it is kept when no charset is found, when the charset is
            // already UTF-8, or when the name is unknown.
            Encoding enc = Encoding.UTF8;

            string charSet = TryToGetCharset(data);            
            if (charSet != "" && string.Compare(charSet, "utf-8", true) != 0)            
            {                
                try
                {
                    enc = Encoding.GetEncoding(charSet);                        
                }
                catch
                {
                  //Do not sweat it, utf8 is most likely.
                }
            }


            return enc;
        }

        /// <summary>
        /// Converts modified UTF-7, as used in IMAP mailbox names, to a .NET string. The text is
        /// first rewritten as standard UTF-7 and then decoded.
        /// </summary>
        public static string MUTF7ToUTF8(string str)
        {
            string s = ToStandardUTF7(str);
            // The rewritten text is plain ASCII, so its UTF-8 bytes equal its ASCII bytes.
            byte[] ba = Encoding.UTF8.GetBytes(s);
            //From encodings of utf-7....
            string res = Encoding.UTF7.GetString(ba);            

            return res;
        }


        /// <summary>
        /// Rewrites modified UTF-7 as standard UTF-7. A literal '+' becomes "+-", "&amp;-" becomes
        /// '&amp;', and "&amp;...-" becomes "+...-" with ',' turned into '/'.
        /// </summary>
        private static string ToStandardUTF7(string str)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] == '+') sb.Append("+-");
                else if (str[i] != '&') sb.Append(str[i]);
                else
                {
                    // A run without a closing '-' extends to the end of the string.
                    int end = str.IndexOf('-', i);
                    if (end == -1) end = str.Length;
                    sb.Append(end == i + 1 ? "&" : "+" + str.Substring(i + 1, end - i - 1).Replace(',', '/') + "-");
                    // Setting i to the '-' lets the loop increment step past it.
                    i = end;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Encodes a string as modified UTF-7. Printable ASCII 0x20–0x7E stays as is, except that
        /// '&amp;' is written as "&amp;-". Each run of other chars becomes '&amp;', then unpadded
        /// Base64 of its UTF-16 big-endian bytes with '/' as ',', then '-'. For example, "é"
        /// becomes "&amp;AOk-".
        /// </summary>
        public static string UTF8ToMUTF(string str)
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder run = new StringBuilder();
            // Iterating one step past the end lets the final run be flushed.
            for (int i = 0; i <= str.Length; i++)
            {
                bool direct = i == str.Length || (str[i] >= 0x20 && str[i] <= 0x7e);
                if (direct && run.Length > 0)
                {
                    sb.Append("&" + Convert.ToBase64String(Encoding.BigEndianUnicode.GetBytes(run.ToString())).TrimEnd('=').Replace('/', ',') + "-");
                    run.Length = 0;
                }
                if (i == str.Length) break;
                if (!direct) run.Append(str[i]);
                else sb.Append(str[i] == '&' ? "&-" : str[i].ToString());
            }
            return sb.ToString();
        }
    }
}

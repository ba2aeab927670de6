/*
 * Encodes and decodes quoted-printable text. The encoders escape '=' and values 128–255 as "=XX",
 * then wrap lines with "=" soft breaks; MimeUtils.InlineEncode uses the byte-array encoder for Q
 * encoded words. The decoders drop soft breaks and turn escapes back into bytes, or into chars in
 * the 128–255 range.
 */
using System;
using System.Text;
using System.Collections;
using System.Net.Sockets;
using System.Net.Mail;

namespace Galranex.Internet
{
    public class QuotedPrintable
    {
        /// <summary>
        /// Splits on CRLF and cuts each line longer than pos, ending every cut piece with the soft
        /// break "=\r\n". Every line, the last one included, gets a CRLF.
        /// </summary>
        private static string WrapText(string s, int pos)
        {
            StringBuilder sb = new StringBuilder();
            string[] sp = s.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            foreach (string ss in sp)
            {
                string s_tmp = ss;
                while (s_tmp.Length > pos)
                {
                    int cut = pos;
                    // Moves the cut back so a three-char escape such as "=E9" is never split; with
                    // pos 70 and '=' at index 68, the cut falls at 68.
                    if (s_tmp[pos - 1] == '=') cut = pos - 1;
                    else if (s_tmp[pos - 2] == '=') cut = pos - 2;
                    sb.Append(s_tmp.Substring(0, cut) + "=\r\n");
                    s_tmp = s_tmp.Substring(cut);
                }

                sb.Append(s_tmp + "\r\n");
            }

            return sb.ToString();
        }

        public static string ToQPString(string s)
        {
            // '=' is escaped first, so the '=' signs added by the loop below are not escaped
            // again.
            string res = s.Replace("=", "=3D");

            // 128-255
            for (int i = 128; i < 256; i++)
            {
                string str = new string((char)i, 1);
                // Only chars 128–255 are escaped, and each yields two hex digits; chars above 255
                // pass through unchanged.
                res = res.Replace(str, '=' + i.ToString("X"));
            }
            return WrapText(res, 70);
        }

        public static string ToQPString(byte[] buf)
        {
            string s = "";
            foreach (byte b in buf)
            {
                // 61 is '='. Both escaped cases are 16 or more, so "{0:X}" always gives two hex
                // digits, e.g. "=3D".
                if ((b > 127) || (b == 61))
                    s += string.Format("={0:X}", b);
                else
                    s += ((char)b).ToString();
            }

            return WrapText(s, 80);
        }


        public static string FromQPString(byte[] buf, string CharSet)
        {
            ArrayList l = new ArrayList();
            int i = 0;

            while (i < buf.Length)
            {
                byte b = buf[i];
                // An '=' within the last two bytes has no room for two hex digits and is copied
                // literally.
                if (b == 61 && i + 2 < buf.Length) //=
                {
                    string h = "";
                    i++;	 //HH
                    h += ((char)buf[i]).ToString();
                    i++;
                    h += ((char)buf[i]).ToString();
                    // "=" followed by CRLF is a soft line break and produces no byte.
                    if (h != "\r\n")
                    {
                        try
                        {
                            byte b1 = byte.Parse(h, System.Globalization.NumberStyles.HexNumber);
                            l.Add(b1);
                        }
                        catch (FormatException)
                        {
                            //According to RFC, we should substitute invalid characters with a
                            // space character('0x20'). hmm. but for now we'll just discard them.
                        }
                    }
                    i++;
                }
                else
                {
                    l.Add(b);
                    i++;
                }
            }

            // The Byte type lets ArrayList.ToArray build a byte[] from the boxed bytes.
            Type t = Type.GetType("System.Byte");
            if (t == null)
            {
                return "";
            }
            else
            {
                byte[] b = (byte[])l.ToArray(t);
                // GetEncoding throws for an unknown charset name.
                Encoding e = Encoding.GetEncoding(CharSet);
                string s = e.GetString(b);
                return s;
            }
        }

        /// <summary>
        /// Decodes a quoted printable string
        /// </summary>
        /// <param name="s">The string to decode</param>
        /// <returns>The decoded string</returns>
        public static string FromQPString(string s)
        {
            // first remove all soft line breaks
            // =CRLF
            string res = s.Replace("=\r\n", "");

            // Replace all escaped ISO-8859-1 (Latin-1) chars first
            // See RFC 1521 page 36-37

            // 128-255
            for (int i = 128; i < 256; i++)
            {
                // Both upper- and lower-case escapes for 128–255 become the char with that code,
                // so the result holds Latin-1 code points rather than charset-decoded text.
                string str_up = "=" + i.ToString("X");
                string str_lo = "=" + i.ToString("x");
                string str = new string((char)i, 1);
                res = res.Replace(str_lo, str);
                res = res.Replace(str_up, str);
            }

            // then unescape equalSign itself
            res = res.Replace("=3D", "=");
            // "=3D" is decoded after the high escapes, so "=3DE9" ends as the literal text "=E9".
            // Of the escapes below 128, only these few are decoded; others stay as written.
            res = res.Replace("=3d", "=");
            res = res.Replace("=2E", ".");
            res = res.Replace("=2e", ".");
            res = res.Replace("=20", " ");
            res = res.Replace("=3F", "?");
            res = res.Replace("=3f", "?");
            return res;
        }

    }

}

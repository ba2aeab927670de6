/*
 * Holds one header as a name plus its raw text after the colon. From that text it derives the main
 * value before the first semicolon and a table of name=value parameters.
 */
using System;
using System.Collections.Specialized;

namespace Galranex.Web
{
    public class HeaderItem
    {
        public string Name { get; set; } = null;
        public string Data { get; set; } = "";

        public string HeaderValue
        {
            get
            {
                var index = Data.IndexOf(';');
                // A semicolon at position 0 is not taken as a separator. "text/html;
                // charset=utf-8" gives "text/html".
                if (index > 0)
                    return Data.Substring(0, index);
                else
                    return Data;
            }
        }

        public NameValueCollection Attributes
        {
            get
            {
                NameValueCollection res = new();
                var index = Data.IndexOf(';');
                if (index > 0 || Name == "Cookie")
                {
                    string cookies = Name == "Cookie" ? Data : Data.Substring(index + 1);
                    var cookieData = cookies.Split(';');
                    foreach (var data in cookieData)
                    {
                        // Splitting stops at the first '=' and quotes are trimmed, so b="x=y"
                        // yields b=x=y. Parts without '=' are dropped. Cookie headers have no
                        // leading value, so all of Data is parsed this way.
                        var temp = data.Split(new[] { '=' }, 2);
                        if (temp.Length == 2)
                        {
                            res[temp[0].Trim()] = temp[1].Trim(' ', '"');
                        }
                    }
                }
                return res;
            }
        }
    }
}

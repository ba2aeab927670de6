using System.IO;

namespace Galranex.Internet
{
    public partial class MimeItem
    {
        /// <summary>
        /// Returns the body of a multipart item: its sub items, each after its boundary line, and the closing boundary.
        /// </summary>
        public string GetMultipartContent()
        {
            // CRLF line ends, as MIME boundary lines need, on every platform.
            using (var sw = new StringWriter { NewLine = "\r\n" })
            {
                string b = MimeUtils.UnquoteString(GetBoundary());
                foreach (MimeItem item in SubItems)
                {
                    sw.WriteLine("--" + b);
                    item.Write(sw);
                }
                // The leading CRLF ends the last part before the closing delimiter, which carries
                // the trailing "--".
                sw.WriteLine("\r\n--" + b + "--");
                return sw.ToString();
            }
        }
    }
}

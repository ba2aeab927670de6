/*
 * Splits a raw multipart/form-data body into FormDataItem parts by searching the bytes for "--"
 * followed by the boundary. Each stretch between two delimiters is parsed into headers and content
 * and appended to AllValues in body order. The scan stops at the closing delimiter, or when no
 * further delimiter follows. Malformed parts are dropped silently, and the indexer looks parts up
 * by field name without regard to case.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Galranex.Web
{
    /// <summary>
    /// A multipart/form-data body split into its parts. A field name not sent reads as an empty field.
    /// </summary>
    public class FormData
    {
        public List<FormDataItem> AllValues { get; set; } = new List<FormDataItem>();

        public FormData(byte[] data, string boundary)
        {
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            // Bytes before the first delimiter are never read; a body with no delimiter leaves
            // AllValues empty.
            int pos = IndexOf(data, delimiter, 0);
            while (pos >= 0)
            {
                int start = pos + delimiter.Length;
                // A delimiter followed by "--" is the closing one, e.g. "--xyz--" for boundary
                // "xyz", and it ends parsing even if more bytes follow.
                if (start + 1 < data.Length && data[start] == '-' && data[start + 1] == '-')
                    break; // closing delimiter
                // A part is taken only when another delimiter follows it, so a body cut off before
                // its next delimiter loses its last part.
                int next = IndexOf(data, delimiter, start);
                if (next < 0)
                    break;
                ParsePart(data, start, next);
                pos = next;
            }
        }

        /// <summary>The first part with this name</summary>
        public FormDataItem this[string name]
        {
            get
            {
                foreach (FormDataItem item in AllValues)
                {
                    if (string.Compare(item.Name, name, true) == 0)
                        return item;
                }
                // An unknown name returns a new empty item rather than null, so callers can read
                // Content or ContentAsString without a null check; that item is not added to
                // AllValues.
                return new FormDataItem() { Name = name };
            }
        }

        public void Clear()
        {
            AllValues.Clear();
        }

        // A part runs from after the delimiter line to the CRLF before the next delimiter: headers, an empty line, the content
        private void ParsePart(byte[] data, int start, int end)
        {
            byte[] crlf2 = { 13, 10, 13, 10 };
            int headersEnd = IndexOf(data, crlf2, start);
            // If no blank line comes before the next delimiter, the part has no header block of
            // its own and is skipped.
            if (headersEnd < 0 || headersEnd > end)
                return;
            var item = new FormDataItem();
            // start points at the CRLF that ends the delimiter line, so the header text begins
            // with an empty line, which RemoveEmptyEntries discards.
            string headers = Encoding.UTF8.GetString(data, start, headersEnd - start);
            foreach (string line in headers.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon <= 0)
                    continue;
                string name = line.Substring(0, colon).Trim();
                string value = line.Substring(colon + 1).Trim();
                if (string.Compare(name, "Content-Type", true) == 0)
                    item.ContentType = value;
                else if (string.Compare(name, "Content-Disposition", true) == 0)
                {
                    // The attributes of the Content-Disposition value supply the field name and
                    // the file name; a null attribute becomes an empty string.
                    var attributes = new HeaderItem() { Name = name, Data = value }.Attributes;
                    item.Name = attributes["name"] ?? "";
                    item.FileName = attributes["filename"] ?? "";
                }
            }
            int contentStart = headersEnd + 4;
            int contentEnd = end;
            // The CRLF just before the next delimiter belongs to the delimiter, not to the
            // content: for "...\r\n\r\nabc\r\n--xyz" the content is the three bytes "abc".
            if (contentEnd - 2 >= contentStart && data[contentEnd - 2] == 13 && data[contentEnd - 1] == 10)
                contentEnd -= 2;
            item.Content = new byte[Math.Max(0, contentEnd - contentStart)];
            Array.Copy(data, contentStart, item.Content, 0, item.Content.Length);
            AllValues.Add(item);
        }

        private static int IndexOf(byte[] data, byte[] pattern, int start)
        {
            // A plain byte search: each start position is compared byte by byte, and the first
            // match at or after start is returned, or -1.
            for (int i = start; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }
    }
}

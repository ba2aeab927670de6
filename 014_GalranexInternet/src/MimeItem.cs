/*
 * Models one MIME part as headers plus transfer-encoded text, a binary stream, or child items when
 * Content-Type is multipart. Read parses headers first. It then either scans to the declared
 * boundary and reads children recursively, each stopping at the next delimiter, or collects body
 * lines as text or as bytes in a MemoryStream, reporting through ref flags where it stopped. Write
 * mirrors this with headers, a blank line, then boundary-wrapped children, encoded text or the
 * stream. Setting Text clears the stream, and setting ContentStream clears the text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Galranex.Internet
{
    [Serializable]
    public partial class MimeItem
    {
        // Holds the MIME headers.
        private MimeHeaders headers = new MimeHeaders();

        // Holds the MIME content of e-mail header in plain text form.
        private string text = "";

        // Holds the stream that represents the actual content of the message.
        private Stream contentStream;

        // Hold the value of the boundary detected in the Content-Type of the declared type.
        private string boundary = "";


        // Indicates if we need to check for any empty lines after headers.
        private bool readOnlyHeaders = false;

        // Holds the default character set encoding to use (if not specified otherwise).
        private string defaultCharSet = Encoding.Default.BodyName;

        /// <summary>
        /// The sub-item collection exists from construction, so Read, Write, Clear and GetSubPart
        /// can use it without a null check.
        /// </summary>
        public MimeItem()
        {
            SubItems = new MimeItems(this);
        }

        /// <summary>
        /// Gets or sets the collection of the headers of the message.
        /// </summary>
        public MimeHeaders Headers
        {
            get => headers;
            // Copies each header's name, value and parameters into the existing collection instead
            // of replacing it, so the field keeps its own instance.
            set
            {
                headers.Clear();
                foreach (MimeHeader item in value)
                    headers.Add(item.FieldName, item.FieldValue, item.Parameters);
            }
        }

        /// <summary>
        /// Gets or sets the plain text of this message item.
        /// </summary>
        public string Text
        {
            get => GetContentAsText();
            // The encoding is chosen from the current Content-Transfer-Encoding at set time, so
            // set ItemEncoding before Text; a multipart item throws NotSupportedException here.
            // Clearing the stream afterwards makes Write emit this text.
            set
            {
                SetContentAsText(value);
                contentStream = null;
            }
        }

        public string UTF8Text => GetTextAsUTF8();

        /// <summary>
        /// Raw body lines as Read saw them, cleared at the start of each Read; boundary lines and
        /// lone "." lines are left out, and for binary parts these are still the encoded lines, not
        /// the decoded bytes.
        /// </summary>
        public List<string> ContentLines { get; } = new List<string>();

        public string ContentText
        {
            get
            {
                var result = new StringBuilder();
                foreach (var s in ContentLines)
                    result.AppendLine(s);
                return result.ToString();
            }
        }

        /// <summary>
        /// Gets or sets the stream of this message item. It will destroy any text that is stored in this item.
        /// </summary>
        public Stream ContentStream
        {
            get => contentStream;
            set
            {
                // Write prefers text whenever it is non-empty, so clearing it is what makes the
                // new stream the content that gets written.
                contentStream = value;
                text = "";
            }
        }

        /// <summary>
        /// The collection of subitems for the multipart messages.
        /// </summary>
        public MimeItems SubItems;

        public string Boundary => GetBoundary();

        public bool ReadOnlyHeaders
        {
            get => readOnlyHeaders;
            set => readOnlyHeaders = value;
        }

        public string ContentType
        {
            get
            {
                // An empty header value reads as "text/plain", so an item without Content-Type
                // counts as text in IsText and in Read.
                string result = headers.GetFieldValue("Content-Type");
                if (result == "") result = "text/plain";
                return result;
            }
            set
            {
                headers.SetFieldValue("Content-Type", value);
                // The test is case-sensitive, so only a value containing lowercase "multipart"
                // gets a new boundary parameter; any other value just clears the cached boundary
                // field.
                if (value.IndexOf("multipart") > -1)
                {
                    boundary = MakeBoundary();
                    headers.SetParameterValue("Content-Type", "boundary", boundary);
                }

                else boundary = "";
            }
        }

        public string DefaultCharSet
        {
            get => defaultCharSet;
            set => defaultCharSet = value;
        }

        public string CharSet
        {
            get
            {
                // Tries the parameter as "charset" and then as "CharSet", then falls back to
                // DefaultCharSet; a name that Encoding.GetEncoding rejects, such as "x-unknown",
                // yields "us-ascii" instead of throwing.
                string result = headers.GetParameterValue("Content-Type", "charset");
                if (result == "")
                    result = headers.GetParameterValue("Content-Type", "CharSet");
                if (result == "") result = defaultCharSet;
                try
                {
                    Encoding.GetEncoding(result);
                }

                catch
                {
                    result = "us-ascii";
                }
                return result;
            }
            set
            {
                headers.SetParameterValue("Content-Type", "charset", value);
            }
        }

        public MimeEncoding ItemEncoding
        {
            get
            {
                // The lowercased value is compared, so "Base64" maps to Base64; an empty or
                // unrecognized value maps to None.
                string result = headers.GetFieldValue("Content-Transfer-Encoding").ToLower();
                if (result == "7bit") return MimeEncoding.SevenBit;
                if (result == "8bit") return MimeEncoding.EightBit;
                if (result == "base64") return MimeEncoding.Base64;
                if (result == "quoted-printable") return MimeEncoding.QuotedPrintable;
                return MimeEncoding.None;
            }
            set
            {
                string val = "";
                switch (value)
                {
                    case MimeEncoding.SevenBit:
                        val = "7bit";
                        break;
                    case MimeEncoding.EightBit:
                        val = "8bit";
                        break;
                    case MimeEncoding.Base64:
                        val = "base64";
                        break;
                    case MimeEncoding.QuotedPrintable:
                        val = "quoted-printable";
                        break;
                    default:
                        val = "";
                        break;
                }
                // Assigning None leaves any existing Content-Transfer-Encoding header in place
                // rather than removing it.
                if (val != "") headers.SetFieldValue("Content-Transfer-Encoding", val);
            }
        }

        /// <summary>
        /// Case-insensitive substring test, so "Multipart/Mixed" and "multipart/alternative" both
        /// count as multipart.
        /// </summary>
        public bool IsMultipart => ContentType.ToLower().IndexOf("multipart") > -1;

        public string FileName
        {
            get
            {
                var fileName = "";
                // Content-Type's name parameter wins; Content-Disposition's filename is used only
                // when name is empty.
                fileName = headers.GetParameterValue("Content-Type", "name");
                if (fileName == "" && headers.HeaderExist("Content-Disposition"))
                    fileName = headers.GetParameterValue("Content-Disposition", "filename");
                return fileName;
            }
            set
            {
                headers.SetParameterValue("Content-Type", "name", value);
                // Content-Disposition gets the filename only if that header already exists, so set
                // ContentDisposition before FileName to have both updated.
                if (headers.HeaderExist("Content-Disposition"))
                    headers.SetParameterValue("Content-Disposition", "filename", value);
            }
        }

        public Disposition ContentDisposition
        {
            get
            {
                string result = headers.GetFieldValue("Content-Disposition");
                // The whole field value must equal "inline" or "attachment", ignoring case; any
                // other value reads as None.
                if (String.Compare(result, "inline", true) == 0) return Disposition.Inline;
                if (String.Compare(result, "attachment", true) == 0) return Disposition.Attachment;
                return Disposition.None;
            }
            set
            {
                if (value == Disposition.Inline)
                {
                    headers.SetFieldValue("Content-Disposition", "inline");
                }
                else if (value == Disposition.Attachment)
                    headers.SetFieldValue("Content-Disposition", "attachment");
                else
                {
                    // Assigning None removes the Content-Disposition header, and its filename
                    // parameter goes with it.
                    int index = headers.IndexOf("Content-Disposition");
                    if (index > -1) headers.Remove(index);
                }
            }
        }

        public string ContentId
        {
            get => headers.GetFieldValue("Content-ID");
            set { headers.SetFieldValue("Content-ID", value); }
        }

        /// <summary>
        /// Because ContentType falls back to "text/plain", an item with no Content-Type header is
        /// treated as text.
        /// </summary>
        public bool IsText => ContentType.ToLower().IndexOf("text") > -1 || ContentType == "";

        public bool IsTextPlain => ContentType.ToLower().IndexOf("text/plain") > -1 || ContentType == "";

        public bool IsTextHtml => ContentType.ToLower().IndexOf("text/html") > -1 || ContentType == "";

        /// <summary>
        /// Returns the value of the boundary parameter for the current message item.
        /// </summary>
        /// <returns></returns>
        public string GetBoundary()
        {
            // Returned as stored, possibly quoted; Write and Read unquote it before writing or
            // matching delimiter lines.
            var result = headers.GetParameterValue("content-type", "boundary");
            return result;
        }

        private string Base64DecodeText(string s)
        {
            string result = "";
            using (var sr = new StringReader(s))
            {
                string str = "";
                string temp;
                do
                {
                    temp = sr.ReadLine();
                    if (temp != null)
                    {
                        // Lines are joined without breaks before decoding, and the decoded bytes
                        // are interpreted in CharSet; malformed base64 makes
                        // Convert.FromBase64String throw FormatException.
                        str += temp;
                    }
                } while (temp != null);
                Encoding enc = Encoding.GetEncoding(CharSet);
                result = enc.GetString(Convert.FromBase64String(str));
            }

            return result;
        }

        private string Base64EncodeText(string s)
        {
            Encoding enc = Encoding.GetEncoding(CharSet);
            var bytes = enc.GetBytes(s);
            // Produces one unbroken base64 string; WriteText decodes it and re-wraps the bytes
            // into 76-character lines on output.
            return Convert.ToBase64String(bytes);
        }

        private string GetContentAsText()
        {
            if (!IsMultipart)
            {
                // Stored quoted-printable text is turned back into bytes with CharSet before
                // FromQPString decodes it; 7bit, 8bit and no encoding return the stored text
                // unchanged.
                if (ItemEncoding == MimeEncoding.QuotedPrintable)
                {
                    Encoding enc = Encoding.GetEncoding(CharSet);
                    return QuotedPrintable.FromQPString(enc.GetBytes(text), CharSet);
                }
                if (ItemEncoding == MimeEncoding.EightBit)
                {
                    return text;
                }
                if (ItemEncoding == MimeEncoding.Base64)
                {
                    return Base64DecodeText(text);
                }
                return text;
            }
            // For multipart items the text field is ignored and GetMultipartContent supplies the
            // result.
            return GetMultipartContent();
        }

        private void SetContentAsText(string value)
        {
            if (IsMultipart)
            {
                throw new NotSupportedException();
            }
            if (ItemEncoding == MimeEncoding.Base64)
            {
                text = Base64EncodeText(value);
            }
            else if (ItemEncoding == MimeEncoding.QuotedPrintable)
            {
                text = QuotedPrintable.ToQPString(value);
            }
            else
            {
                text = value;
            }
        }

        private string GetTextAsUTF8()
        {
            string result = GetContentAsText();

            return result;
        }


        private string MakeBoundary()
        {
            // Format "N" gives 32 hex digits without hyphens, a fresh value on each call.
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Writes the content of the MIME item to the specified TextWriter.
        /// </summary>
        /// <param name="sw">TextWriter to save MIME item to.</param>
        public void Write(TextWriter sw)
        {
            // Sets CRLF on the caller's writer and leaves it set, so WriteLine here and in nested
            // items' Write calls ends lines with CRLF.
            sw.NewLine = "\r\n";
            // Writing the headers of MIME item.
            headers.Write(sw);
            // Adding an empty line after headers.

            sw.WriteLine();

            // If the current MIME item is a multipart message with sub items.
            if (IsMultipart)
            {
                // Refreshes the cached boundary from the header so the delimiters match it even
                // after edits or parsing. Each child is preceded by "--boundary", and the close is
                // a blank line followed by "--boundary--".
                boundary = MimeUtils.UnquoteString(GetBoundary());
                foreach (MimeItem item in SubItems)
                {
                    sw.WriteLine("--" + boundary);
                    item.Write(sw);
                }

                // Adding the ending boundary;
                sw.WriteLine("\r\n--" + boundary + "--");

            }
            else
            {
                // It is not multipart message.
                if (text != "")
                {
                    // Non-empty text takes precedence over the stream; an item with neither writes
                    // only its headers and the blank line.
                    WriteText(sw);
                }
                else if (contentStream != null)
                {
                    // Writing the stream.
                    WriteStream(sw);
                }
            }
        }


        // Writes the text of the item, encoded using the item encoding.
        private void WriteText(TextWriter sw)
        {
            var enc = Encoding.GetEncoding(CharSet);
            // Text is decoded first and then re-encoded to bytes with CharSet, so the stored
            // encoded form is never written directly.
            var bytes = enc.GetBytes(Text);

            if (ItemEncoding == MimeEncoding.Base64)
            {
                var i = 0;
                do
                {
                    // 57 bytes encode to exactly 76 base64 characters, so 130 bytes give lines for
                    // 57, 57 and 16 bytes. Zero bytes still write one empty line because the loop
                    // body runs once.
                    int length = 57;
                    if (i + length > bytes.Length)
                        length = bytes.Length - i;
                    sw.WriteLine(Convert.ToBase64String(bytes, i, length));
                    i += 57;
                } while (i < bytes.Length);
            }
            else if (ItemEncoding == MimeEncoding.QuotedPrintable)
            {
                sw.WriteLine(QuotedPrintable.ToQPString(bytes));
            }
            else
            {
                // Normalizes line endings in two passes, CRLF to LF and then LF to CRLF, so
                // "a\r\nb\nc" becomes "a\r\nb\r\nc" without doubling any CR.
                sw.WriteLine(Text.Replace("\r\n", "\n").Replace("\n", "\r\n"));
            }
        }

        // Writes the binary stream of the item, encoded using base64 encoding.
        private void WriteBase64Stream(TextWriter sw)
        {
            // Rewinds so the whole stream is written regardless of earlier reads. Only 57 of the
            // 70 buffer bytes are used per line, and the final zero-length read still writes an
            // empty line.
            contentStream.Seek(0, SeekOrigin.Begin);
            byte[] buffer = new byte[70];
            int len;
            do
            {
                len = contentStream.Read(buffer, 0, 57);
                var s = Convert.ToBase64String(buffer, 0, len);
                sw.WriteLine(s);
            } while (len != 0);
        }

        // Writes the quoted printable encoded stream.
        private void WriteQuotedPrintableStream(TextWriter sw)
        {
            if (contentStream != null)
            {
                contentStream?.Seek(0, SeekOrigin.Begin);
                // Reads the stream as UTF-8 with byte-order-mark detection and leaves it open so
                // the item keeps its stream; each line is encoded separately and ends with the
                // writer's CRLF.
                using (TextReader tr = new StreamReader(contentStream, Encoding.UTF8, true, 1024, true))
                {
                    string line;

                    while ((line = tr.ReadLine()) != null)
                    {
                        sw.WriteLine(QuotedPrintable.ToQPString(line));
                    }
                }
            }
        }

        private void WriteStream(TextWriter sw)
        {
            // Every encoding other than quoted-printable, including 7bit, 8bit and none, is
            // written as base64 regardless of the header.
            if (ItemEncoding == MimeEncoding.QuotedPrintable) WriteQuotedPrintableStream(sw);
            else
                WriteBase64Stream(sw);
        }


        /// <summary>
        /// Reads the source information from the specified TextReader and parses it as MIME item.
        /// </summary>
        /// <param name="sr">The TextReader the source read from.</param>
        public void Read(TextReader sr)
        {
            bool lastPart = false;
            bool eos = false;

            // An empty endBoundary means a text body runs to end of input, and a binary body runs
            // to end of input or a lone "."; the resulting flags are discarded.
            Read(sr, "", ref lastPart, ref eos);
        }

        /// <summary>
        /// Reads the source information from the specified TextReader and parses it as MIME item using
        /// the specified end boundary for multipart sub items.
        /// </summary>
        /// <param name="sr">The TextReader to read the data from.</param>
        /// <param name="endBoundary">Current item end boundary for multipart subitems.</param>
        /// <param name="lastPart">Indicates the end of document or multipart.</param>
        /// <param name="eos">Indicates the end of current item.</param>
        public void Read(TextReader sr, string endBoundary, ref bool lastPart, ref bool eos)
        {
            ContentLines.Clear();
            // Headers come first because every branch below depends on ContentType and
            // ItemEncoding taken from them; with ReadOnlyHeaders the method stops here and leaves
            // the body unread.
            headers.Read(sr);

            if (readOnlyHeaders) return;

            string line;

            // If the current item is multipart.
            if (IsMultipart)
            {
                bool last = false;
                string boundary = MimeUtils.UnquoteString(GetBoundary());
                do
                {
                    // Skips preamble lines until one contains the boundary as a substring;
                    // reaching end of input first throws.
                    line = sr.ReadLine();
                } while (line != null && line.IndexOf(boundary) == -1);

                if (line == null)
                {
                    throw new Exception("Can not find declared boundary");
                }

                do
                {
                    var item = new MimeItem();

                    // Each child uses the boundary as its end marker and consumes the line that
                    // stops it, so the next child starts right after. The loop ends once a child
                    // reports lastPart, and children with no headers and no lines are dropped.
                    item.Read(sr, boundary, ref last, ref eos);
                    if (item.Headers.Count != 0 || item.ContentLines.Count != 0)
                    {
                        SubItems.Add(item);
                    }
                } while (!last);
            }
            else if (IsText)
            {
                var sb = new StringBuilder();
                bool end = false;
                do
                {
                    line = sr.ReadLine();
                    if (line != null)
                    {
                        // Any line that merely contains the boundary ends the body. A lone "." is
                        // skipped but, unlike in the binary branch, does not end text reading.
                        if (endBoundary != "") end = line.IndexOf(endBoundary) > -1;
                        if (!end && line != ".")
                        {
                            sb.Append(line + "\r\n");
                            ContentLines.Add(line);
                        }
                    }
                    end = end || line == null;
                } while (!end);

                // Appends rather than replaces, so reading into an item that already holds text
                // keeps the old text in front; lines are rejoined with CRLF.
                text += sb.ToString();
                // String.Compare with a null line returns nonzero without throwing, so end of
                // input is caught by the second test.
                lastPart = String.Compare(line, "--" + endBoundary + "--") == 0 || line == null;
            }

            else
            {
                // If item is a binary.
                var end = false;
                // A new MemoryStream replaces any earlier stream. Base64 lines are decoded one at
                // a time, so each line must hold complete 4-character groups. Other encodings
                // store each line's ASCII bytes with the breaks dropped, so lines "ab" and "cd"
                // become the four bytes "abcd".
                contentStream = new MemoryStream();
                do
                {
                    line = sr.ReadLine();
                    if (line != null)
                    {

                        if (endBoundary != "") end = line.IndexOf(endBoundary) > -1;
                        if (!end && line != ".")
                        {
                            if (ItemEncoding == MimeEncoding.Base64)
                            {
                                byte[] barr = Convert.FromBase64String(line);
                                contentStream.Write(barr, 0, barr.Length);
                            }
                            else
                            {
                                byte[] barr = Encoding.ASCII.GetBytes(line);
                                contentStream.Write(barr, 0, barr.Length);
                            }
                            ContentLines.Add(line);
                        }
                    }

                    end = (end || line == null) || (line == ".");
                } while (!end);

                if (line == null)
                    lastPart = true;
                else
                    // A single "." is a valid end too.
                    lastPart = String.Compare(line, "--" + endBoundary + "--") == 0 || line == ".";
                contentStream.Position = 0;
            }

            // Computed from the last line this call itself read; for a multipart item that is the
            // first delimiter, so the value set by the children is overwritten.
            eos = line == "." || line == null;
        }

        public void SaveContentStream(string fileName)
        {
            // Text types go through Text, so the file gets decoded content written in
            // StreamWriter's default UTF-8; the match on "text/" is case-sensitive.
            if (ContentType.Contains("text/"))
            {
                using (var sw = new StreamWriter(fileName))
                {
                    sw.Write(Text);
                }
            }
            else
            {
                var buffer = new byte[4096];
                // Without a stream no file is created. Otherwise the stream is copied from
                // position zero in 4096-byte chunks, and FileMode.Create overwrites any existing
                // file.
                if (contentStream == null)
                {
                    return;
                }

                contentStream?.Seek(0, SeekOrigin.Begin);
                int num;
                using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                {
                    do
                    {
                        num = contentStream.Read(buffer, 0, 4096);
                        if (num > 0) fs.Write(buffer, 0, num);
                    } while (num > 0);
                }
            }
        }

        public void Clear()
        {
            // Headers are cleared first so ContentType reverts to "text/plain"; a multipart item
            // would otherwise make the Text assignment throw NotSupportedException. Assigning Text
            // also drops the stream.
            Headers.Clear();
            SubItems.Clear();
            Text = "";
        }

        public MimeItem GetSubPart(string contentType)
        {
            // Depth-first search that returns the first matching leaf; a multipart item never
            // matches itself, and null means no match.
            if (IsMultipart)
            {
                for (int i = 0; i < SubItems.Count; i++)
                {
                    var result = SubItems[i].GetSubPart(contentType);
                    if (result != null)
                    {
                        return result;
                    }
                }

                return null;
            }

            // The whole Content-Type value is compared ignoring case, so "text/plain" matches
            // "TEXT/PLAIN" and also an item with no Content-Type header.
            if (String.Compare(ContentType, contentType, true) == 0)
            {
                return this;
            }
            return null;
        }
    }
}

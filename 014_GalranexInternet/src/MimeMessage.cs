/*
 * Wraps one MimeItem tree and keeps the From, To, Cc and Bcc lists beside its headers, syncing
 * them only at two points. Read parses Content and then fills the address lists from the header
 * fields. Write does the reverse: unless SkipWriteAddresses is set, it pushes From, To and Cc back
 * into Headers (Bcc is never written back), adds MIME-Version when needed, and then writes
 * Content. Between those calls, edits to Headers and edits to the lists do not see each other.
 * SaveAsHtml walks the same tree to render a body page and store the other parts as files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Galranex.Internet
{
    /// <summary>
    /// An e-mail message: its top MIME item (headers and body) with the address, subject and date fields.
    /// The message headers are the headers of the top item.
    /// </summary>
    public class MimeMessage
    {
        public MimeMessage()
        {
        }

        /// <summary>
        /// Reads the message from a file in the given encoding.
        /// </summary>
        public MimeMessage(string fileName, Encoding encoding)
        {
            using (var sr = new StreamReader(fileName, encoding))
                Read(sr);
        }

        public MimeItem Content { get; } = new MimeItem();

        public MimeHeaders Headers => Content.Headers;

        public EmailAddress From { get; private set; } = new EmailAddress();

        public EmailAddresses To { get; } = new EmailAddresses();

        public EmailAddresses CC { get; } = new EmailAddresses();

        public EmailAddresses BCC { get; } = new EmailAddresses();

        /// <summary>
        /// When set, Write leaves the address header fields as they are in Headers.
        /// </summary>
        public bool SkipWriteAddresses { get; set; }

        public string Subject
        {
            get => Headers.GetFieldValue("Subject");
            set => SetHeader("Subject", value);
        }

        public DateTime Date
        {
            get
            {
                string s = Headers.GetFieldValue("Date");
                // A missing Date field and an unparsable one both give DateTime.MinValue, so
                // callers cannot tell them apart.
                if (s == "") return DateTime.MinValue;
                try
                {
                    return MimeUtils.Rfc822DateTimeToDateTime(s, true);
                }
                catch
                {
                    return DateTime.MinValue;
                }
            }
            set => SetHeader("Date", MimeUtils.DateTimeToRfc822DateTime(value));
        }

        public static MimeMessage LoadHeaders(string data)
        {
            var msg = new MimeMessage();
            // This is set before Read so that it is already in effect while the headers are
            // parsed.
            msg.Content.ReadOnlyHeaders = true;
            msg.Read(new StringReader(data));
            return msg;
        }

        public void Read(TextReader sr)
        {
            Content.Read(sr);
            // From is replaced with a new object on each Read, so a reference taken from an
            // earlier read keeps the old address.
            From = new EmailAddress(Headers.GetFieldValue("From"));
            ReadAddresses(To, "To");
            ReadAddresses(CC, "Cc");
            ReadAddresses(BCC, "Bcc");
        }

        private void ReadAddresses(EmailAddresses list, string fieldName)
        {
            // Clearing first lets Read run again without duplicating addresses, and the loop
            // parses every header with a matching name (case-insensitive), so two To fields end up
            // merged in one list.
            list.Clear();
            foreach (MimeHeader h in Headers)
            {
                if (String.Compare(h.FieldName, fieldName, true) == 0)
                    list.Parse(h.FieldValue);
            }
        }

        // Sets a header; a new one goes before the Content-* headers of the top item.
        private void SetHeader(string fieldName, string fieldValue)
        {
            if (Headers.HeaderExist(fieldName))
            {
                Headers.SetFieldValue(fieldName, fieldValue);
                return;
            }
            // The new header goes before the first Content-* or MIME-Version header, or at the end
            // if there is none; with [From, MIME-Version, Content-Type], Subject lands at index 1.
            int index = Headers.FindIndex(h => h.FieldName.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)
                || String.Compare(h.FieldName, "MIME-Version", true) == 0);
            Headers.Insert(index > -1 ? index : Headers.Count, new MimeHeader(fieldName, fieldValue));
        }

        private void SetAddresses(string fieldName, EmailAddresses list)
        {
            if (list.Count > 0) SetHeader(fieldName, list.ToString());
            else
            {
                // With an empty list, the header that IndexOf finds is removed, so writing an
                // emptied To list drops the field.
                int index = Headers.IndexOf(fieldName);
                if (index > -1) Headers.Remove(index);
            }
        }

        public void Write(TextWriter sw)
        {
            if (!SkipWriteAddresses)
            {
                // An empty From address leaves any existing From header untouched rather than
                // clearing it.
                if (From.Email != "") SetHeader("From", From.ToString());
                SetAddresses("To", To);
                SetAddresses("Cc", CC);
            }
            // MIME-Version is added only when a Content-Type exists, and it is placed before the
            // first Content-* header.
            if (!Headers.HeaderExist("MIME-Version") && Headers.HeaderExist("Content-Type"))
            {
                int index = Headers.FindIndex(h => h.FieldName.StartsWith("Content-", StringComparison.OrdinalIgnoreCase));
                Headers.Insert(index > -1 ? index : Headers.Count, new MimeHeader("MIME-Version", "1.0"));
            }
            Content.Write(sw);
        }

        public override string ToString()
        {
            using (var sw = new StringWriter())
            {
                // Formatting calls Write, so ToString also changes Headers as a side effect.
                Write(sw);
                return sw.ToString();
            }
        }

        /// <summary>
        /// The character set of the first text part that names one, or "".
        /// </summary>
        public string GetMessageCharset()
        {
            return FindCharset(Content);
        }

        private static string FindCharset(MimeItem item)
        {
            // The search is depth-first and the first non-empty charset wins; a non-text leaf
            // gives "" even when it has a charset parameter.
            if (item.IsMultipart)
            {
                foreach (MimeItem sub in item.SubItems)
                {
                    string s = FindCharset(sub);
                    if (s != "") return s;
                }
                return "";
            }
            string result = item.Headers.GetParameterValue("Content-Type", "charset");
            return item.IsText ? result : "";
        }

        /// <summary>
        /// The text of the first text/plain part, or "" when there is none.
        /// </summary>
        public string GetTextPlainPart()
        {
            MimeItem item = Content.GetSubPart("text/plain");
            return item == null ? "" : item.Text;
        }

        /// <summary>
        /// Saves the message body as an HTML page and its attachments into a folder beside it (named as the page
        /// without extension). Each saved attachment is added to the list as "folder|fileName".
        /// </summary>
        public void SaveAsHtml(string fileName, ref List<string> attachments)
        {
            string folderName = Path.GetFileNameWithoutExtension(fileName);
            string folder = Path.Combine(Path.GetDirectoryName(fileName), folderName);
            var cids = new Dictionary<string, string>();
            MimeItem html = null, plain = null;
            // SaveParts fills html, plain and cids through the ref and reference parameters; it
            // must finish before the body is built.
            SaveParts(Content, folder, folderName, attachments, cids, ref html, ref plain);

            string body;
            if (html != null)
            {
                body = html.Text;
                // Each inline reference is pointed at its saved file, e.g. "cid:logo1" becomes
                // "msg/logo.png".
                foreach (var cid in cids)
                    body = body.Replace("cid:" + cid.Key, cid.Value);
            }
            else
            {
                string text = plain != null ? plain.Text : "";
                // The text is HTML-encoded before AddHyperLinks runs, so the links it adds are not
                // escaped again.
                body = "<html><head><meta charset=\"utf-8\"></head><body><pre style=\"white-space: pre-wrap\">" +
                    MimeUtils.AddHyperLinks(WebUtility.HtmlEncode(text)) + "</pre></body></html>";
            }
            File.WriteAllText(fileName, body, Encoding.UTF8);
        }

        private static void SaveParts(MimeItem item, string folder, string folderName, List<string> attachments,
            Dictionary<string, string> cids, ref MimeItem html, ref MimeItem plain)
        {
            if (item.IsMultipart)
            {
                foreach (MimeItem sub in item.SubItems)
                    SaveParts(sub, folder, folderName, attachments, cids, ref html, ref plain);
                return;
            }
            string name = MimeUtils.InlineDecode(item.FileName);
            // An unnamed part that is not an attachment is taken as the body if it is the first
            // html or plain part. Otherwise it is skipped unless it has a Content-ID that the HTML
            // may reference.
            if (name == "" && item.ContentDisposition != Disposition.Attachment)
            {
                if (item.IsTextHtml && html == null) { html = item; return; }
                if (item.IsTextPlain && plain == null) { plain = item; return; }
                if (item.ContentId == "") return;
            }
            // The name is built from the current list size, e.g. with three entries already
            // present it becomes "part3." plus the content type's extension.
            if (name == "") name = "part" + attachments.Count + "." + MimeInfo.GetExtensionForContentType(item.ContentType);
            // Backslashes become slashes so that Path.GetFileName drops any directory part on
            // every platform.
            name = Path.GetFileName(name.Replace('\\', '/'));
            foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            string baseName = Path.GetFileNameWithoutExtension(name), ext = Path.GetExtension(name);
            // Clashes are checked case-insensitively against all entries, including ones already
            // in the caller's list, e.g. "a.txt" then becomes "a(1).txt", then "a(2).txt".
            for (int n = 1; attachments.Exists(a => string.Compare(a, folderName + "|" + name, true) == 0); n++) name = baseName + "(" + n + ")" + ext;
            Directory.CreateDirectory(folder);
            item.SaveContentStream(Path.Combine(folder, name));
            attachments.Add(folderName + "|" + name);
            if (item.ContentId != "")
                cids[item.ContentId.Trim('<', '>')] = folderName + "/" + WebUtility.UrlEncode(name).Replace("+", "%20");
        }
    }
}

/*
 * Keeps a MIME item's header fields in order and gives name-based access to them; every lookup
 * matches names without case and acts on the first field with that name. Read builds MimeHeader
 * objects from folded header text, and Write emits each header's text form on its own line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Galranex.Internet
{
    /// <summary>
    /// The ordered list of header fields of a MIME item; names are compared without case.
    /// </summary>
    [Serializable]
    public class MimeHeaders : List<MimeHeader>
    {
        public void Add(string fieldName, string fieldValue)
        {
            Add(new MimeHeader(fieldName, fieldValue));
        }

        /// <summary>
        /// Copies each parameter into the new header, so later changes to the passed dictionary do
        /// not affect it.
        /// </summary>
        public void Add(string fieldName, string fieldValue, MimeHeaderParams parameters)
        {
            var header = new MimeHeader(fieldName, fieldValue);
            foreach (string s in parameters.Keys)
                header.Parameters.Add(s, parameters[s]);
            Add(header);
        }

        public int IndexOf(string fieldName)
        {
            // Index of the first match, -1 when there is none.
            return FindIndex(h => String.Compare(h.FieldName, fieldName, true) == 0);
        }

        public void Remove(int index)
        {
            RemoveAt(index);
        }

        public bool HeaderExist(string fieldName)
        {
            return IndexOf(fieldName) > -1;
        }

        /// <summary>
        /// Returns the value of the first header with the given name, or "" when there is none.
        /// </summary>
        public string GetFieldValue(string fieldName)
        {
            int index = IndexOf(fieldName);
            return index > -1 ? this[index].FieldValue : "";
        }

        public void SetFieldValue(string fieldName, string fieldValue)
        {
            int index = IndexOf(fieldName);
            // Only the first of duplicate fields changes; a missing field is appended at the end.
            if (index > -1) this[index].FieldValue = fieldValue;
            else Add(fieldName, fieldValue);
        }

        public string GetParameterValue(string fieldName, string paramName)
        {
            int index = IndexOf(fieldName);
            if (index == -1) return "";
            string result;
            // A missing header and a missing parameter both give "", the same as an empty value.
            return this[index].Parameters.TryGetValue(paramName, out result) ? result : "";
        }

        public void SetParameterValue(string fieldName, string paramName, string paramValue)
        {
            int index = IndexOf(fieldName);
            if (index == -1)
            {
                // Creates an empty-valued field so the parameter has a header to live on.
                Add(fieldName, "");
                index = Count - 1;
            }
            this[index].Parameters[paramName] = paramValue;
        }

        /// <summary>
        /// Reads header lines up to the first empty line (or the end of the data), unfolding continued lines.
        /// </summary>
        public void Read(TextReader sr)
        {
            var field = new StringBuilder();
            string line;
            // The empty line ending the header block is consumed, leaving the reader at the body.
            while ((line = sr.ReadLine()) != null && line != "")
            {
                // A line starting with a space or tab continues the current field and is appended
                // with its leading whitespace, e.g. "Subject: a" then " b" gives "Subject: a b".
                if ((line[0] == ' ' || line[0] == '\t') && field.Length > 0)
                {
                    field.Append(line);
                    continue;
                }
                // On the first line the builder is still empty, and AddParsed ignores it.
                AddParsed(field.ToString());
                field.Clear();
                field.Append(line);
            }
            AddParsed(field.ToString());
        }

        private void AddParsed(string str)
        {
            // Text with no colon, or a colon at position 0, has no field name and is dropped.
            if (str.Trim() == "" || str.IndexOf(':') < 1) return;
            var header = new MimeHeader();
            header.Parse(str);
            Add(header);
        }

        public void Write(TextWriter sw)
        {
            foreach (MimeHeader header in this)
                sw.WriteLine(header.ToString());
        }
    }
}

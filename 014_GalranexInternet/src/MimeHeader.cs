using System;
using System.Collections;

namespace Galranex.Internet
{
    /// <summary>
    /// Represents one header field in MIME item. 
    /// </summary>
    [Serializable]
    public class MimeHeader
    {
        // Holds the additional parameters of header field.
        private readonly MimeHeaderParams parameters = new MimeHeaderParams();

        // Holds the name of the header.
        private string fieldName = "";

        // Holds the value of the header field.
        private string fieldValue = "";

        /// <summary>
        /// Default constructor.
        /// </summary>
        public MimeHeader()
        {
        }

        /// <summary>
        /// Setting FieldName clears the parameters, so a new header always starts with none.
        /// </summary>
        public MimeHeader(string fieldName, string fieldValue)
        {
            FieldName = fieldName;
            FieldValue = fieldValue;
        }

        /// <summary>
        /// Gets or sets the collection of additional parameters.
        /// </summary>
        public MimeHeaderParams Parameters
        {
            get { return parameters; }
            // Copies the entries into the existing collection, so references to Parameters stay
            // valid after assignment.
            set
            {
                parameters.Clear();
                foreach (string s in value.Keys)
                {
                    parameters.Add(s, value[s]);
                }
            }

        }

        /// <summary>
        /// Gets or sets the name of the header field.
        /// </summary>
        public string FieldName
        {
            get { return fieldName; }
            set
            {
                // Parameters belong to one field, so renaming the header drops them.
                parameters.Clear();
                fieldName = value;
            }
        }

        /// <summary>
        /// Gets or sets the value of the header field.
        /// </summary>
        public string FieldValue
        {
            get { return fieldValue; }
            set { fieldValue = value; }
        }

        /// <summary>
        /// Converts the instance of the MimeHeader to the string.
        /// </summary>
        /// <returns>The string representation of the header field.</returns>
        public override string ToString()
        {
            string result = "";
            result = String.Format("{0}: {1}", fieldName, fieldValue);
            // Each parameter goes on its own folded line, e.g. "Content-Type: text/plain;\r\n
            // charset=..." with four spaces of indent.
            if (parameters.Count > 0)
            {
                var list = new ArrayList();
                foreach (string s in parameters.Keys)
                {
                    // A parameter whose value is delivery-status, in any case, is written without
                    // quoting.
                    if (String.Compare(parameters[s], "delivery-status", true) == 0)
                        list.Add(String.Format("{0}={1}", s, parameters[s]));
                    else list.Add(String.Format("{0}={1}", s, MimeUtils.QuoteString(parameters[s])));
                }
                for (int i = 0; i < list.Count; i++)
                {
                    result += ";\r\n    " + list[i];
                }
            }
            return result;
        }

        /// <summary>
        /// Parses the header of a single MIME item.
        /// </summary>
        /// <param name="str">Text representation of the MIME item header.</param>
        public void Parse(string str)
        {
            fieldName = "";
            fieldValue = "";
            parameters.Clear();
            // Without this, a trailing ';' would leave an empty token with no '=', which would
            // reset the value to the whole text.
            if (str[str.Length - 1] == ';') str = str.Substring(0, str.Length - 1);
            int index = str.IndexOf(':');
            // A missing colon, or one at position 0, leaves both name and value empty.
            if (index > 0)
            {
                fieldName = str.Substring(0, index);
                str = str.Substring(index + 1);
                // The whole value, parameters included, is kept so it can be restored if the
                // parameter list cannot be parsed.
                string val = str.Trim();
                int i = str.IndexOf(';');
                if (i > -1)
                {
                    try
                    {
                        fieldValue = str.Substring(0, i);
                        str = str.Substring(i + 1).Trim();
                        string[] tokens = str.Split(new char[] { ';' });
                        for (int j = 0; j < tokens.Length; j++)
                        {
                            string temp = tokens[j].Trim();
                            int index1 = temp.IndexOf('=');
                            // A token without '=' makes the list unparseable, so the parameters
                            // are dropped and the full text becomes the value.
                            if (index1 == -1)
                            {
                                parameters.Clear();
                                // If for some reason the header is specified in wrong fornmat, then 
                                // the whole string is assumed as a field value.
                                fieldValue = val;
                            }

                            else
                            {
                                string paramName = temp.Substring(0, index1).Trim();

                                string paramValue = temp.Substring(index1 + 1).Trim();
                                parameters.Add(paramName, MimeUtils.UnquoteString(paramValue));
                            }
                        }
                    }

                    catch
                    {
                        // Any failure while parsing parameters falls back to the whole trimmed
                        // text as the value.
                        parameters.Clear();
                        fieldValue = val;
                    }
                }

                else fieldValue = str.Trim();
            }
            fieldName = fieldName.Trim();
            fieldValue = fieldValue.Trim();
        }
    }


    
}

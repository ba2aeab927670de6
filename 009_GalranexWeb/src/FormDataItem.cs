using System.Text;

namespace Galranex.Web
{
    /// <summary>One part of a multipart/form-data body: a form field or an uploaded file.</summary>
    public class FormDataItem
    {
        public string Name { get; set; } = "";
        public string FileName { get; set; } = "";
        public string ContentType { get; set; } = "text/plain";
        public byte[] Content { get; set; } = new byte[0];

        public string ContentAsString
        {
            get { return Encoding.UTF8.GetString(Content); }
        }
    }
}

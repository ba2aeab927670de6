/*
 * Carries the fields for a reply or new-message form as JSON: recipients, subject and body. All of
 * them default to empty strings.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace Galranex.Web
{
    [DataContract]
    public class JSONMessageReply : JSONReply
    {
        [DataMember(Name = "to")]
        public string To { get; set; } = "";

        [DataMember(Name = "cc")]
        public string CC { get; set; } = "";

        [DataMember(Name = "bcc")]
        public string BCC { get; set; } = "";

        [DataMember(Name = "subject")]
        public string Subject { get; set; } = "";

        [DataMember(Name = "body")]
        public string Body { get; set; } = "";
    }
}

/*
 * Carries the autoresponder settings as JSON under lower-case member names. The settings are off
 * by default, with empty texts and 24 hours.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Web;

namespace Galranex.Web
{
    [DataContract]
    public class JSONAutoresponderSettings : JSONReply
    {

        [DataMember(Name = "enabled")]
        public bool Enabled { get; set; } = false;

        [DataMember(Name = "subject")]
        public string Subject { get; set; } = "";

        [DataMember(Name = "body")]
        public string Body { get; set; } = "";

        [DataMember(Name = "hours")]
        public int Hours { get; set; } = 24;
    }
}

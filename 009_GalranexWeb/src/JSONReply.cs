/*
 * Common JSON reply shape: the DataMember names fix the lower-case keys status, data and moreinfo,
 * and each value starts as an empty string rather than null.
 */
using System.Runtime.Serialization;

namespace Galranex.Web
{
    [DataContract]
    public class JSONReply
    {
        [DataMember(Name = "status")]
        public string Status { get; set; } = "";

        [DataMember(Name = "data")]
        public string Data { get; set; } = "";

        [DataMember(Name = "moreinfo")]
        public string MoreInfo { get; set; } = "";
    }
}

/*
 * JSON reply for page details: the status, data and moreinfo keys inherited from JSONReply plus
 * version, username, errormessage and infomessage, each an empty string until set.
 */
using System.Runtime.Serialization;

namespace Galranex.Web
{
    [DataContract]
    public class JSONPageInfo : JSONReply
    {
        [DataMember(Name = "version")]
        public string Version { get; set; } = "";

        [DataMember(Name = "username")]
        public string UserName { get; set; } = "";

        [DataMember(Name = "errormessage")]
        public string ErrorMessage { get; set; } = "";

        [DataMember(Name = "infomessage")]
        public string InfoMessage { get; set; } = "";
    }
}

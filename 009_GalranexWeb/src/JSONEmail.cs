/*
 * Carries the data for displaying one message as JSON under lower-case member names. Position
 * holds the index and the total, separated by a slash.
 */
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace Galranex.Web
{
    [DataContract]
    public class JSONEmail : JSONReply
    {
        [DataMember(Name = "from")]
        public string From { get; set; } = "";

        [DataMember(Name = "to")]
        public string To { get; set; } = "";

        [DataMember(Name = "cc")]
        public string CC { get; set; } = "";

        [DataMember(Name = "subject")]
        public string Subject { get; set; } = "";

        [DataMember(Name = "received")]
        public string Received { get; set; } = "";

        [DataMember(Name = "attachments")]
        public string Attachments { get; set; } = "";

        /// <summary>
        /// The frame source is sent as a string. What it points to is set by whatever fills this
        /// reply.
        /// </summary>
        [DataMember(Name = "framesource")]
        public string FrameSource { get; set; } = "";

        [DataMember(Name = "deletedstatus")]
        public bool DeletedStatus { get; set; } = false;

        // e.g., 2/19
        [DataMember(Name = "position")]
        public string Position { get; set; } = "1/1";

        /// <summary>
        /// This flag and ArchiveFolder are sent beside the message and describe the folder, not the
        /// message itself.
        /// </summary>
        [DataMember(Name = "deleteditemsfolder")]
        public bool DeletedItemsFolder { get; set; } = false;

        [DataMember(Name = "archivefolder")]
        public bool ArchiveFolder { get; set; } = false;

    }
}

/*
 * JSON reply carrying a user's webmail settings on top of the base reply keys. It holds the
 * display name, the address, the names of the sent, deleted and archive folders, the page size (25
 * unless set) and a list of folder names serialized as a JSON array.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Galranex.Web
{
    [DataContract]
    public class JSONUserSettings : JSONReply
    {
        [DataMember(Name = "name")]
        public string Name { get; set; } = "";

        [DataMember(Name = "email")]
        public string Email { get; set; } = "";

        [DataMember(Name = "sentitems")]
        public string SentItemsFolder { get; set; } = "";

        [DataMember(Name = "deleteditems")]
        public string DeletedItemsFolder { get; set; } = "";

        [DataMember(Name = "archiveitems")]
        public string ArchiveFolder { get; set; } = "";

        [DataMember(Name = "pagesize")]
        public int PageSize { get; set; } = 25;

        [DataMember(Name = "folderlist")]
        public List<string> FolderList { get; set; } = new List<string>();
    }
}

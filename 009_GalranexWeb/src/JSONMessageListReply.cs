/*
 * Carries one page of the message list as JSON: the total count, the current folder, the count
 * marked deleted, pagination text and the folder names.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace Galranex.Web
{
    [DataContract]
    public class JSONMessageListReply : JSONReply
    {
        [DataMember(Name = "totalmessages")]
        public int TotalMessages { get; set; } = 0;

        [DataMember(Name = "currentfolder")]
        public string CurrentFolder { get; set; } = "Inbox";

        [DataMember(Name = "numdeleted")]
        public int NumDeleted { get; set; } = 0;

        /// <summary>
        /// Pagination is one preformatted string, and this class does not build it.
        /// </summary>
        [DataMember(Name = "pagination")]
        public string Pagination { get; set; } = "";

        [DataMember(Name = "folderlist")]
        public List<string> FolderList { get; set; } = new List<string>();

        [DataMember(Name = "deleteditemsfolder")]
        public bool DeletedItemsFolder { get; set; } = false;

        [DataMember(Name = "archivefolder")]
        public bool ArchiveFolder { get; set; } = false;
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using Galranex.MailServer.Data;
using Galranex.MailServer.Utils;

namespace Galranex.Web
{
    /// <summary>
    /// One signed-in webmail (or web administration) user: the user record, the folder being shown and the message list.
    /// </summary>
    public class Session
    {
        private string currentFolder = "INBOX";

        public string SessionId { get; set; } = "";
        public string UserName { get; set; } = "";
        public UserRecord UserRecord { get; set; }
        public DateTime Expires { get; set; } = DateTime.Now;
        public bool IsAdmin { get; set; }

        /// <summary>Root of the user's mailbox folders (UsersPath/DomainGroup/UserName/)</summary>
        public string UserRoot { get; set; } = "";

        /// <summary>The session's own folder under WebPath/auth/sessions/ (message pages and attachments)</summary>
        public string WebFolder { get; set; } = "";

        public List<EmailItem> EmailItems { get; set; } = new List<EmailItem>();

        /// <summary>Folder relative to UserRoot, with '\' between levels; INBOX when none is given</summary>
        public string CurrentFolder
        {
            get { return currentFolder; }
            set { currentFolder = string.IsNullOrEmpty(value) ? "INBOX" : value; }
        }

        public string CurrentPathOnServer
        {
            get { return StringUtils.NormalizePath(Path.Combine(UserRoot, CurrentFolder), false); }
        }

        public int CurrentPage { get; set; }
        public int Index { get; set; } = -1;

        public EmailItem CurrentEmailItem
        {
            get { return Index >= 0 && Index < EmailItems.Count ? EmailItems[Index] : null; }
        }

        public string ErrorMessage { get; set; } = "";
        public string StatusMessage { get; set; } = "";
        public bool KeepMessageContent { get; set; }
        public bool ReplyAll { get; set; }
        public int CurrentMonth { get; set; } = DateTime.Today.Month;
        public int CurrentYear { get; set; } = DateTime.Today.Year;
    }
}

/*
 * Pairs a domain group name with a destination folder path; both are set by the constructor and
 * can be changed through unchecked properties.
 */
namespace MailServerUi
{
    class ExportInfoRec
    {
        string domainGroup;
        string destFolder;

        /// <summary>
        /// Arguments go group first, then folder.
        /// </summary>
        public ExportInfoRec(string domainGroup, string destFolder)
        {
            this.domainGroup = domainGroup;
            this.destFolder = destFolder;
        }

        public string DomainGroup
        {
            get { return domainGroup; }
            set { domainGroup = value; }
        }

        public string DestFolder
        {
            get { return destFolder; }
            set { destFolder = value; }
        }
    }
}

/*
 * Pairs a domain group name with a source folder path, stored as given and exposed through
 * unchecked properties.
 */
namespace MailServerUi
{
    class ImportInfoRec
    {
        string sourceFolder;
        string domainGroup;

        /// <summary>
        /// Takes the group before the folder, the reverse of the field order.
        /// </summary>
        public ImportInfoRec(string domainGroup, string sourceFolder)
        {
            this.domainGroup = domainGroup;
            this.sourceFolder = sourceFolder;
        }

        public string SourceFolder
        {
            get { return sourceFolder; }
            set { sourceFolder = value; }
        }

        public string DomainGroup
        {
            get { return domainGroup; }
            set { domainGroup = value; }
        }
    }
}

/*
 * Bundles a user's message filter options, read with IRemoteAccess.GetFilterSettings and written
 * back with UpdateFilterSettings. Text filters and attachment filters each have their own disabled
 * flag and filter string. Text filters add switches for case sensitivity and body scanning, and a
 * separate pair of properties chooses a junk folder.
 */
namespace Galranex.MailServer.RemotingInterface {
    [System.Serializable]
    public class FilterSettings {
        private int recNo;
        /// <summary>
        /// Backs UseJunkFolder and starts false. junkFolderName starts null.
        /// </summary>
        private bool userJunkFolder;
        private string junkFolderName;

        public int RecNo
        {
            get { return recNo; }
            set { recNo = value; }
        }
        public bool TextFiltersDisabled {
            get { return textFiltersDisabled; }
            set { textFiltersDisabled = value; }
        }
        public string TextFilters {
            get { return textFilters; }
            set { textFilters = value; }
        }
        public bool TextFiltersCaseSensitive {
            get { return textFiltersCaseSensitive; }
            set { textFiltersCaseSensitive = value; }
        }
        public bool TextFiltersScanBodies {
            get { return textFiltersScanBodies; }
            set { textFiltersScanBodies = value; }
        }
        public bool AttFiltersDisabled {
            get { return attFiltersDisabled; }
            set { attFiltersDisabled = value; }
        }
        public string AttFilters {
            get { return attFilters; }
            set { attFilters = value; }
        }
        public bool UseJunkFolder {
            get { return userJunkFolder; }
            set { userJunkFolder = value; }
        }
        public string JunkFolderName {
            get { return junkFolderName; }
            set { junkFolderName = value; }
        }
        #region implementation
        /// <summary>
        /// Both filter groups start disabled with empty filter strings. Text matching starts
        /// case-insensitive, with body scanning off.
        /// </summary>
        private bool textFiltersDisabled = true;
        private string textFilters = "";
        private bool textFiltersCaseSensitive = false;
        private bool textFiltersScanBodies = false;
        private bool attFiltersDisabled = true;
        private string attFilters = "";

        #endregion
    }
}

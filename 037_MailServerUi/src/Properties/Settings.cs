// Settings of MailServerUI (generated style): the window size, the last backup file, the last log search, the reminder
// flags and the log colouring are user settings; the version-check and validation web services' addresses are application settings.
namespace MailServerUi.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGenerated()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// One shared instance wrapped by ApplicationSettingsBase.Synchronized, so access through
        /// Default is synchronized across threads.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        /// <summary>
        /// Every caller goes through this one instance; changed user values persist only when Save
        /// is called, as NoLicenseMatchForm does.
        /// </summary>
        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// User-scoped values are stored per user and can be written; when nothing is stored, the
        /// default string converts to a Size of 900 by 600.
        /// </summary>
        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("900, 600")]
        public global::System.Drawing.Size WindowSize
        {
            // Each value is looked up by a string key equal to the property name and cast to the
            // property's type.
            get { return ((global::System.Drawing.Size)(this["WindowSize"])); }
            set { this["WindowSize"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("")]
        public string BackupFileName
        {
            get { return ((string)(this["BackupFileName"])); }
            set { this["BackupFileName"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("")]
        public string LastSearch
        {
            get { return ((string)(this["LastSearch"])); }
            set { this["LastSearch"] = value; }
        }

        /// <summary>
        /// Both reminder flags start as false and are meant to be set once the user asks not to see
        /// the reminder again.
        /// </summary>
        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool NoRunReminder
        {
            get { return ((bool)(this["NoRunReminder"])); }
            set { this["NoRunReminder"] = value; }
        }

        /// <summary>
        /// Set to true by NoLicenseMatchForm when its checkbox is ticked.
        /// </summary>
        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool NoMatchReminder
        {
            get { return ((bool)(this["NoMatchReminder"])); }
            set { this["NoMatchReminder"] = value; }
        }

        /// <summary>
        /// Starts as true for every user until it is changed and saved.
        /// </summary>
        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("True")]
        public bool CheckForUpgrades
        {
            get { return ((bool)(this["CheckForUpgrades"])); }
            set { this["CheckForUpgrades"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("True")]
        public bool UseLogColorCoding
        {
            get { return ((bool)(this["UseLogColorCoding"])); }
            set { this["UseLogColorCoding"] = value; }
        }

        /// <summary>
        /// Application-scoped settings have only a getter; the value comes from the application's
        /// configuration, with the default address used when none is set there.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting()]
        [global::System.Configuration.SpecialSetting(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValue("http://localhost:8093/VersionCheck/VersionCheckService.asmx")]
        public string MailServerUi_NewVersionCheck_VersionCheckService
        {
            get { return ((string)(this["MailServerUi_NewVersionCheck_VersionCheckService"])); }
        }

        /// <summary>
        /// Marked as a web service address like the one above, and equally read-only at run time.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting()]
        [global::System.Configuration.SpecialSetting(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValue("http://localhost:8093/ValidationServer/Validation.asmx")]
        public string MailServerUi_com_galranex_www_Validation
        {
            get { return ((string)(this["MailServerUi_com_galranex_www_Validation"])); }
        }
    }
}

// Application settings of the mail service (generated style): the validation web service's address, read from
// <applicationSettings> in Galranex.Service.Mail.exe.config (App.config).
namespace Galranex.Service.Mail.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGenerated()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// One synchronized wrapper, created when the class is first used, gives every caller the
        /// same settings object with locked access to its values.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Application scope makes this value read-only at run time; when the config file gives no
        /// value, the default below is used.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting()]
        [global::System.Configuration.SpecialSetting(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValue("http://localhost:8093/ValidationServer/Validation.asmx")]
        public string Galranex_Service_Mail_com_galranex_www_Validation
        {
            // The indexer key must equal the property name, because the settings base class finds
            // its properties by name.
            get { return ((string)(this["Galranex_Service_Mail_com_galranex_www_Validation"])); }
        }
    }
}

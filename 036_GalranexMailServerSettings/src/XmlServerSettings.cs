/*
 * Holds the mail server's configuration in memory and persists it as one ServerSettings XML
 * document under the common application data folder. Load copies each child element's text into
 * its field only when the element is present, so missing elements keep the field initializers.
 * Save omits most values that are still at their defaults, so the two round-trip. With autoSave
 * on, every setter, and a few getters that fill in or correct a value, rewrite the entire file.
 * ConnectionString uses a static field, so all instances share its value.
 */
using System;
using System.Data.SqlClient;
using System.Xml;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Utils;

namespace Galranex.MailServer.Settings
{
    public class XmlServerSettings : IServerSettings
    {
        /// <summary>
        /// Set by the constructors. When true, each setter calls Save, which writes to
        /// SettingsFileName.
        /// </summary>
        private readonly bool autoSave;

        /// <summary>
        /// Recomputed on each access. The literal passed in ends with '/', and the default paths
        /// and SettingsFileName below append names directly to the result.
        /// </summary>
        public static string AppDataDir =>
            StringUtils.NormalizePath(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/GalraNex/MailServer.Net/",
                false);

        /// <summary>
        /// A static field, evaluated once when the type initializes. Save always writes here,
        /// including for instances loaded from another file by the file-name constructor.
        /// </summary>
        public static string SettingsFileName = AppDataDir + "Settings.xml";
        /// <summary>
        /// Static, so Load or the setter on any instance changes the value that every instance
        /// returns.
        /// </summary>
        private static string connectionString = "";

        public string ConnectionString
        {
            get { return connectionString; }
            set
            {
                // Every setter in the class has this shape: store the value, then, when autoSave
                // is on, rewrite the whole file. Setting N properties in a row writes the file N
                // times.
                connectionString = value;
                if (autoSave) Save();
            }
        }

        /// <summary>
        /// An empty value means not set. The getter then derives a value from SqlInstance, or
        /// returns empty.
        /// </summary>
        private string sqlConnString = "";
        public string SqlConnString
        {
            get
            {
                // A derived string is cached in sqlConnString and, with autoSave, saved. Later
                // changes to SqlInstance are not reflected until SqlConnString is set back to
                // empty.
                if (sqlConnString == "")
                {
                    // Autocompute the SQL Connection String
                    if (sqlInstance == "Remote" || sqlInstance == "" || sqlInstance == "N/A") return "";

                    const string connectionStringTemplate =
                        "Data Source={0};Initial Catalog=MailServerData;Integrated Security=True;User Instance=False";
                    var instance = "";
                    // The default instance name, in any case, maps to localhost. For example,
                    // "mssqlserver" gives "Data Source=localhost;Initial
                    // Catalog=MailServerData;…".
                    if (String.Compare(sqlInstance, "MSSQLSERVER", StringComparison.OrdinalIgnoreCase) == 0)
                        instance = "localhost";
                    else
                    {
                        // A named instance such as "MSSQL$SQLEXPRESS" has '$' at index 5, which
                        // gives ".\SQLEXPRESS". With no '$', or '$' at index 0, instance stays
                        // empty and the template receives an empty Data Source.
                        var index = sqlInstance.IndexOf('$');
                        if (index > 0) instance = ".\\" + sqlInstance.Substring(index + 1);
                    }

                    sqlConnString = string.Format(connectionStringTemplate, instance);

                    if (autoSave) Save();
                }
                else
                {
                    // This substring test is case-insensitive and matches "mailserverdata"
                    // anywhere in the string, for example inside a server name. In that case the
                    // builder below is skipped.
                    if (!sqlConnString.ToLower().Contains("mailserverdata"))
                        // Autocorrect SQL connection string
                    {
                        // SqlConnectionStringBuilder throws ArgumentException on a malformed
                        // string, and that exception leaves the getter.
                        var sqlConnStringCheck = new SqlConnectionStringBuilder(sqlConnString);
                        // A catalog that is already set to another name is kept; only a missing
                        // one is filled in. For example, "Data Source=.\X;Integrated
                        // Security=True" gains Initial Catalog=MailServerData.
                        if (String.IsNullOrEmpty(sqlConnStringCheck.InitialCatalog))
                        {
                            sqlConnStringCheck.InitialCatalog = "MailServerData";
                            // The builder re-serializes the whole string, so keyword spelling and
                            // order can differ from the stored text.
                            sqlConnString = sqlConnStringCheck.ToString();
                            if (autoSave)
                                Save();
                        }
                    }
                }

                return sqlConnString;
            }
            set
            {
                sqlConnString = value;
                if (autoSave) Save();
            }
        }

        private string sQLiteConnString = "";
        public string SQLiteConnString
        {
            get
            {
                if (sQLiteConnString == "")
                {
                    // The default database file sits directly in AppDataDir. Unlike the path
                    // defaults, it is saved at once when autoSave is on.
                    sQLiteConnString = "Data Source=" + AppDataDir + "MailServerData.db";
                    if (autoSave) Save();
                }

                return sQLiteConnString;
            }
            set
            {
                sQLiteConnString = value;
                if (autoSave) Save();
            }
        }

        private string usersPath = "";
        public string UsersPath
        {
            get
            {
                // The default is cached in the field but not saved here. It reaches the file at
                // the next Save, and after that changes to AppDataDir no longer affect it.
                if (usersPath == "")
                    usersPath = AppDataDir + "_users/";
                return usersPath;
            }
            set
            {
                usersPath = value;
                if (autoSave) Save();
            }
        }

        private string outboxPath = "";
        public string OutboxPath
        {
            get
            {
                // Same caching as UsersPath. This getter does not create the folder.
                if (outboxPath == "")
                    outboxPath = AppDataDir + "_outbox/";
                return outboxPath;
            }
            set
            {
                outboxPath = value;
                if (autoSave) Save();
            }
        }

        private string programPath = "";
        public string ProgramPath
        {
            get
            {
                // A non-empty path gets a '/' appended when it doesn't end with one: "C:\Mail"
                // becomes "C:\Mail/". Only '/' counts as an ending, so "C:\Mail\" also gets '/'
                // appended. With autoSave on, this read saves the file. An empty path stays empty.
                if (programPath != "" && !programPath.EndsWith("/"))
                {
                    programPath = programPath + @"/";
                    if (autoSave) Save();
                }

                return programPath;
            }
            set
            {
                programPath = value;
                if (autoSave) Save();
            }
        }

        private string logPath = "";
        public string LogPath
        {
            get
            {
                // Same caching as UsersPath, and not saved here.
                if (logPath == "")
                    logPath = AppDataDir + "_logs/";
                // The folder is created on any read where it is missing. A read can therefore
                // throw the usual CreateDirectory exceptions for an invalid or inaccessible path.
                if (!System.IO.Directory.Exists(logPath))
                    System.IO.Directory.CreateDirectory(logPath);
                return logPath;
            }
            set
            {
                logPath = value;
                if (autoSave) Save();
            }
        }

        private string sharedPath = "";
        public string SharedPath
        {
            get
            {
                // Same default-then-create pattern as LogPath.
                if (sharedPath == "")
                    sharedPath = AppDataDir + "_shared/";
                if (!System.IO.Directory.Exists(sharedPath))
                    System.IO.Directory.CreateDirectory(sharedPath);
                return sharedPath;
            }
            set
            {
                sharedPath = value;
                if (autoSave) Save();
            }
        }

        private string archivePath = "";
        public string ArchivePath
        {
            get
            {
                // Same default-then-create pattern as LogPath.
                if (archivePath == "")
                    archivePath = AppDataDir + "_archives/";
                if (!System.IO.Directory.Exists(archivePath))
                    System.IO.Directory.CreateDirectory(archivePath);
                return archivePath;
            }
            set
            {
                archivePath = value;
                if (autoSave) Save();
            }
        }

        private string webPath = "";
        public string WebPath
        {
            get
            {
                // Unlike the log, shared, archive and DMARC getters, this one does not create its
                // folder.
                if (webPath == "")
                    webPath = AppDataDir + "_web/";
                return webPath;
            }
            set
            {
                webPath = value;
                if (autoSave) Save();
            }
        }

        private string dmarcPath = "";
        public string DMARCPath
        {
            get
            {
                // Same default-then-create pattern as LogPath.
                if (dmarcPath == "")
                    dmarcPath = AppDataDir + "_DMARC/";
                if (!System.IO.Directory.Exists(dmarcPath))
                    System.IO.Directory.CreateDirectory(dmarcPath);
                return dmarcPath;
            }
            set
            {
                dmarcPath = value;
                if (autoSave) Save();
            }
        }

        private string license = "";
        public string License
        {
            get { return license; }
            set
            {
                license = value;
                if (autoSave) Save();
            }
        }

        private string awlLicense = "";
        public string AwlLicense
        {
            get { return awlLicense; }
            set
            {
                awlLicense = value;
                if (autoSave) Save();
            }
        }

        private string sqlInstance = "";
        public string SqlInstance
        {
            get { return sqlInstance; }
            set
            {
                sqlInstance = value;
                if (autoSave) Save();
            }
        }

        private string lastVersionUsed = "";
        public string LastVersionUsed
        {
            get { return lastVersionUsed; }
            set
            {
                lastVersionUsed = value;
                if (autoSave) Save();
            }
        }

        private bool paranoid = false;
        public bool Paranoid
        {
            get { return paranoid; }
            set
            {
                paranoid = value;
                if (autoSave) Save();
            }
        }

        private string paranoidConnectionString = "";
        public string ParanoidConnectionString
        {
            get { return paranoidConnectionString; }
            set
            {
                paranoidConnectionString = value;
                if (autoSave) Save();
            }
        }

        private bool showImportContacts = false;
        public bool ShowImportContacts
        {
            get { return showImportContacts; }
            set
            {
                showImportContacts = value;
                if (autoSave) Save();
            }
        }

        private bool debugMode = false;
        public bool DebugMode
        {
            get { return debugMode; }
            set
            {
                debugMode = value;
                if (autoSave) Save();
            }
        }

        private bool eightBitMime = true;
        public bool EightBitMime
        {
            get { return eightBitMime; }
            set
            {
                eightBitMime = value;
                if (autoSave) Save();
            }
        }

        private string smsPattern = "";
        public string SmsPattern
        {
            get { return smsPattern; }
            set
            {
                smsPattern = value;
                if (autoSave) Save();
            }
        }

        private string smsMailbox = "";
        public string SmsMailbox
        {
            get { return smsMailbox; }
            set
            {
                smsMailbox = value;
                if (autoSave) Save();
            }
        }

        /// <summary>
        /// This default is non-empty, so Save writes DbType even when it is unchanged.
        /// </summary>
        private string dbType = "sqlite";
        public string DbType
        {
            get { return dbType; }
            set
            {
                dbType = value;
                if (autoSave) Save();
            }
        }

        /// <summary>
        /// The default is DateTime.MaxValue formatted with the current culture. Save compares
        /// against the same call to decide whether to omit Started, so both results depend on the
        /// culture at the time of each call.
        /// </summary>
        private string started = DateTime.MaxValue.ToString();
        public string Started
        {
            get { return started; }
            set
            {
                started = value;
                if (autoSave) Save();
            }
        }

        private bool useFileSystem = true;
        public bool UseFileSystem
        {
            get { return useFileSystem; }
            set
            {
                useFileSystem = value;
                if (autoSave) Save();
            }
        }

        private string accountEmail = "";
        public string AccountEmail
        {
            get { return accountEmail; }
            set
            {
                accountEmail = value;
                if (autoSave) Save();
            }
        }

        private bool useLinger = false;
        public bool UseLinger
        {
            get { return useLinger; }
            set
            {
                useLinger = value;
                if (autoSave) Save();
            }
        }

        private bool async = true;
        public bool Async
        {
            get { return async; }
            set
            {
                async = value;
                if (autoSave) Save();
            }
        }

        private bool connLog = false;
        public bool ConnLog
        {
            get { return connLog; }
            set
            {
                connLog = value;
                if (autoSave) Save();
            }
        }

        /// <summary>
        /// Backlog, like the seven settings written after UseLinger in Save, is written on every
        /// save, even at its default of 10.
        /// </summary>
        private int backlog = 10;
        public int Backlog
        {
            get { return backlog; }
            set
            {
                backlog = value;
                if (autoSave) Save();
            }
        }

        private int dummyDelivery = 0;
        public int DummyDelivery
        {
            get { return dummyDelivery; }
            set
            {
                dummyDelivery = value;
                if (autoSave) Save();
            }
        }

        private bool enableOldSecurityFeatures = false;
        public bool EnableOldSecurityFeatures
        {
            get { return enableOldSecurityFeatures; }
            set
            {
                enableOldSecurityFeatures = value;
                if (autoSave) Save();
            }
        }

        private bool usePipes = false;
        public bool UsePipes
        {
            get { return usePipes; }
            set
            {
                usePipes = value;
                if (autoSave) Save();
            }
        }

        private bool noBOM = true;
        public bool NoBOM
        {
            get { return noBOM; }
            set
            {
                noBOM = value;
                if (autoSave) Save();
            }
        }

        private string sqlDateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        public string SqlDateTimeFormat
        {
            get { return sqlDateTimeFormat; }
            set
            {
                sqlDateTimeFormat = value;
                if (autoSave) Save();
            }
        }

        /// <summary>
        /// MinValue means no value has been set, and Save then leaves the element out of the file.
        /// </summary>
        private DateTime checkForNewVersionDateTime = DateTime.MinValue;
        public DateTime CheckForNewVersionDateTime
        {
            get { return checkForNewVersionDateTime; }
            set
            {
                checkForNewVersionDateTime = value;
                if (autoSave) Save();
            }
        }

        /// <summary>
        /// Fields are assigned directly, not through the setters, so loading never triggers Save. A
        /// missing file or missing root element leaves every field unchanged. Convert.ToBoolean and
        /// Convert.ToInt32 throw FormatException on unexpected text, which ends the load with the
        /// earlier fields already assigned.
        /// </summary>
        private void Load(string fileName)
        {
            if (System.IO.File.Exists(fileName))
            {
                var doc = new XmlDocument();
                // With a null XmlResolver, loading does not fetch external DTDs or entities.
                doc.XmlResolver = null;
                doc.Load(fileName);
                // Only the ServerSettings root is matched. Its version attribute is not read.
                var settingsNode = doc.SelectSingleNode("ServerSettings");
                if (settingsNode != null)
                {
                    var node = settingsNode.SelectSingleNode("ConnectionString");
                    if (node != null)
                    {
                        connectionString = node.InnerText;
                    }

                    node = settingsNode.SelectSingleNode("SqlConnString");
                    if (node != null)
                    {
                        sqlConnString = node.InnerText;
                    }

                    node = settingsNode.SelectSingleNode("SQLiteConnString");
                    if (node != null)
                    {
                        sQLiteConnString = node.InnerText;
                    }

                    node = settingsNode.SelectSingleNode("UsersPath");
                    if (node != null) usersPath = node.InnerText;

                    node = settingsNode.SelectSingleNode("OutboxPath");
                    if (node != null) outboxPath = node.InnerText;

                    node = settingsNode.SelectSingleNode("ProgramPath");
                    if (node != null) programPath = node.InnerText;
                    
                    node = settingsNode.SelectSingleNode("LogPath");
                    if (node != null) logPath = node.InnerText;

                    node = settingsNode.SelectSingleNode("SharedPath");
                    if (node != null) sharedPath = node.InnerText;

                    node = settingsNode.SelectSingleNode("ArchivePath");
                    if (node != null) archivePath = node.InnerText;

                    node = settingsNode.SelectSingleNode("WebPath");
                    if (node != null) webPath = node.InnerText;

                    node = settingsNode.SelectSingleNode("DMARCPath");
                    if (node != null) dmarcPath = node.InnerText;

                    node = settingsNode.SelectSingleNode("License");
                    if (node != null) license = node.InnerText;

                    node = settingsNode.SelectSingleNode("AwlLicense");
                    if (node != null) awlLicense = node.InnerText;

                    node = settingsNode.SelectSingleNode("SqlInstance");
                    if (node != null) sqlInstance = node.InnerText;

                    node = settingsNode.SelectSingleNode("LastVersionUsed");
                    if (node != null) lastVersionUsed = node.InnerText;

                    node = settingsNode.SelectSingleNode("Paranoid");
                    if (node != null) paranoid = Convert.ToBoolean(node.InnerText);

                    node = settingsNode.SelectSingleNode("ParanoidConnectionString");
                    if (node != null) paranoidConnectionString = node.InnerText;

                    node = settingsNode.SelectSingleNode("ShowImportContacts");
                    if (node != null) showImportContacts = Convert.ToBoolean(node.InnerText);

                    node = settingsNode.SelectSingleNode("DebugMode");
                    if (node != null) debugMode = Convert.ToBoolean(node.InnerText);

                    node = settingsNode.SelectSingleNode("EightBitMime");
                    if (node != null) eightBitMime = Convert.ToBoolean(node.InnerText);

                    node = settingsNode.SelectSingleNode("SmsPattern");
                    if (node != null) smsPattern = node.InnerText;

                    node = settingsNode.SelectSingleNode("SmsMailbox");
                    if (node != null) smsMailbox = node.InnerText;

                    node = settingsNode.SelectSingleNode("DbType");
                    if (node != null) dbType = node.InnerText;

                    node = settingsNode.SelectSingleNode("SqlDateTimeFormat");
                    if (node != null) sqlDateTimeFormat = node.InnerText;

                    node = settingsNode.SelectSingleNode("Started");
                    if (node != null) started = node.InnerText;

                    node = settingsNode.SelectSingleNode("UseFileSystem");
                    if (node != null) useFileSystem = Convert.ToBoolean(node.InnerText);

                    node = settingsNode.SelectSingleNode("AccountEmail");
                    if (node != null) accountEmail = node.InnerText;

                    node = settingsNode.SelectSingleNode("UseLinger");
                    if (node != null) useLinger = Convert.ToBoolean(node.InnerText);

                    node = settingsNode.SelectSingleNode("Async");
                    if (node != null) async = Convert.ToBoolean(node.InnerText);

                    node = settingsNode.SelectSingleNode("ConnLog");
                    if (node != null) connLog = Convert.ToBoolean(node.InnerText);

                    node = settingsNode.SelectSingleNode("Backlog");
                    // Convert.ToInt32 accepts an optionally signed decimal integer that fits in 32
                    // bits. Anything else throws FormatException or OverflowException.
                    if (node != null) backlog = Convert.ToInt32(node.InnerText);

                    node = settingsNode.SelectSingleNode("DummyDelivery");
                    if (node != null) dummyDelivery = Convert.ToInt32(node.InnerText);

                    node = settingsNode.SelectSingleNode("EnableOldSecurityFeatures");
                    if (node != null) enableOldSecurityFeatures = Convert.ToBoolean(node.InnerText);

                    node = settingsNode.SelectSingleNode("UsePipes");
                    if (node != null) usePipes = Convert.ToBoolean(node.InnerText);

                    node = settingsNode.SelectSingleNode("NoBOM");
                    if (node != null) noBOM = Convert.ToBoolean(node.InnerText);

                    node = settingsNode.SelectSingleNode("CheckForNewVersionDateTime");
                    // RoundtripKind restores the DateTimeKind that Save wrote: a trailing Z reads
                    // back as Utc, an offset as Local, and no suffix as Unspecified.
                    if (node != null) checkForNewVersionDateTime = XmlConvert.ToDateTime(node.InnerText, XmlDateTimeSerializationMode.RoundtripKind);
                }
            }
        }
        /// <summary>
        /// Reads the shared SettingsFileName. The bool constructor calls this.
        /// </summary>
        public void Load()
        {
            Load(SettingsFileName);
        }

        /// <summary>
        /// Creates the settings folder if needed, then overwrites the file with the current
        /// in-memory state.
        /// </summary>
        public void Save()
        {
            var settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "    ";
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(SettingsFileName));
            using (var writer = XmlWriter.Create(SettingsFileName, settings))
            {
                writer.WriteStartElement("ServerSettings");
                writer.WriteAttributeString("version", "1.0");

                // Empty strings are skipped. Load then leaves those fields at their empty
                // initializers, which the lazy getters read as "use the default".
                if (connectionString != "")
                    writer.WriteElementString("ConnectionString", connectionString);
                if (sqlConnString != "")
                    writer.WriteElementString("SqlConnString", sqlConnString);
                if (sQLiteConnString != "")
                    writer.WriteElementString("SQLiteConnString", sQLiteConnString);
                if (usersPath != "")
                    writer.WriteElementString("UsersPath", usersPath);
                if (outboxPath != "")
                    writer.WriteElementString("OutboxPath", outboxPath);
                if (programPath != "")
                    writer.WriteElementString("ProgramPath", programPath);
                if (logPath != "")
                    writer.WriteElementString("LogPath", logPath);
                if (sharedPath != "")
                    writer.WriteElementString("SharedPath", sharedPath);
                if (archivePath != "")
                    writer.WriteElementString("ArchivePath", archivePath);
                if (webPath != "")
                    writer.WriteElementString("WebPath", webPath);
                if (dmarcPath != "")
                    writer.WriteElementString("DMARCPath", dmarcPath);
                if (license != "")
                    writer.WriteElementString("License", license);
                if (awlLicense != "")
                    writer.WriteElementString("AwlLicense", awlLicense);
                if (sqlInstance != "")
                    writer.WriteElementString("SqlInstance", sqlInstance);
                if (lastVersionUsed != "")
                    writer.WriteElementString("LastVersionUsed", lastVersionUsed);
                // The flags below are written only when they differ from their initializers;
                // EightBitMime and UseFileSystem are written only when false. Reloading the file
                // therefore gives the same values.
                if (paranoid)
                    writer.WriteElementString("Paranoid", paranoid.ToString());
                if (paranoidConnectionString != "")
                    writer.WriteElementString("ParanoidConnectionString", paranoidConnectionString);
                if (showImportContacts)
                    writer.WriteElementString("ShowImportContacts", showImportContacts.ToString());
                if (debugMode)
                    writer.WriteElementString("DebugMode", debugMode.ToString());
                if (!eightBitMime)
                    writer.WriteElementString("EightBitMime", eightBitMime.ToString());
                if (!String.IsNullOrEmpty(smsPattern))
                    writer.WriteElementString("SmsPattern", smsPattern);
                if (!String.IsNullOrEmpty(smsMailbox))
                    writer.WriteElementString("SmsMailbox", smsMailbox);
                if (!String.IsNullOrEmpty(dbType))
                    writer.WriteElementString("DbType", dbType);
                if (!String.IsNullOrEmpty(sqlDateTimeFormat))
                    writer.WriteElementString("SqlDateTimeFormat", sqlDateTimeFormat);
                // Compares against the culture-formatted default, so Started is written only after
                // it has been set to something else.
                if (started != DateTime.MaxValue.ToString())
                    writer.WriteElementString("Started", started);
                if (!useFileSystem)
                    writer.WriteElementString("UseFileSystem", "False");
                if (!String.IsNullOrEmpty(accountEmail))
                    writer.WriteElementString("AccountEmail", accountEmail);

                // These eight values are written every time, whatever they are.
                writer.WriteElementString("UseLinger", useLinger.ToString());
                writer.WriteElementString("Async", async.ToString());
                writer.WriteElementString("ConnLog", connLog.ToString());
                writer.WriteElementString("Backlog", backlog.ToString());
                writer.WriteElementString("DummyDelivery", dummyDelivery.ToString());
                writer.WriteElementString("EnableOldSecurityFeatures", enableOldSecurityFeatures.ToString());
                writer.WriteElementString("UsePipes", usePipes.ToString());
                writer.WriteElementString("NoBOM", noBOM.ToString());
                // XmlConvert with RoundtripKind writes the DateTimeKind marker that Load reads
                // back.
                if (checkForNewVersionDateTime != DateTime.MinValue)
                    writer.WriteElementString("CheckForNewVersionDateTime", XmlConvert.ToString(checkForNewVersionDateTime, XmlDateTimeSerializationMode.RoundtripKind));

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Deletes only the file. Fields in memory keep their values, so a later setter or Save
        /// with autoSave on writes the file again. Any exception from the check or the delete is
        /// swallowed.
        /// </summary>
        public void Wipe()
        {
            try
            {
                if (System.IO.File.Exists(SettingsFileName))
                    System.IO.File.Delete(SettingsFileName);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// autoSave is true while Load runs, but Load assigns fields directly, so nothing is saved
        /// during loading. The caller's choice takes effect afterwards.
        /// </summary>
        public XmlServerSettings(bool autoSave = true)
        {
            this.autoSave = true;
            Load();
            this.autoSave = autoSave;
        }

        /// <summary>
        /// Reads settings from the given file. autoSave is true here, so every setter writes to
        /// SettingsFileName, not to fileName.
        /// </summary>
        public XmlServerSettings(string fileName)
        {
            autoSave = true;
            Load(fileName);
        }
    }
}

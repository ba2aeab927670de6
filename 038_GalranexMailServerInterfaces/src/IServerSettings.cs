/*
 * Declares the contract for installation-level settings: storage paths, database connection
 * strings and type, licence and version data, and low-level switches such as Async and UsePipes.
 * Apart from the three methods, every member is a read-write property.
 */
namespace Galranex.MailServer.Interfaces
{
    using System;

    public  interface IServerSettings
    {
        string ConnectionString { get; set; }
        string UsersPath { get; set; }
        string ProgramPath { get; set; }
        string LogPath { get; set; }
        string License { get; set; }
        string SqlInstance { get; set; }
        string LastVersionUsed { get; set; }
        /// <summary>
        /// Typed as DateTime, which is why the System namespace is imported.
        /// </summary>
        DateTime CheckForNewVersionDateTime { get; set; }
        bool Paranoid { get; set; }
        string ParanoidConnectionString { get; set; }
        bool ShowImportContacts { get; set; }
        bool DebugMode { get; set; }
        bool EightBitMime { get; set; }

        string Started { get; set; }
        string SqlConnString { get; set; }
        string SQLiteConnString { get; set; }
        string OutboxPath { get; set; }
        string SharedPath { get; set; }
        string ArchivePath { get; set; }
        string WebPath { get; set; }
        string DMARCPath { get; set; }
        string SmsPattern { get; set; }
        string SmsMailbox { get; set; }
        string DbType { get; set; }
        bool UseFileSystem { get; set; }
        string AccountEmail { get; set; }
        bool UseLinger { get; set; }
        bool Async { get; set; }
        bool ConnLog { get; set; }
        int Backlog { get; set; }
        int DummyDelivery { get; set; }
        bool EnableOldSecurityFeatures { get; set; }
        bool UsePipes { get; set; }
        bool NoBOM { get; set; }
        string SqlDateTimeFormat { get; set; }


        
        /// <summary>
        /// Load, Save and Wipe take no arguments, so the storage location is decided by the
        /// implementing class, not by the caller.
        /// </summary>
        void Load();
        void Save();
        void Wipe();
    }


    
}

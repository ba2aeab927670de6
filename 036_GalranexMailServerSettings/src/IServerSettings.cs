namespace Galranex.MailServer.Settings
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
        DateTime CheckForNewVersionDateTime { get; set; }
        bool Paranoid { get; set; }
        string ParanoidConnectionString { get; set; }
        bool ShowImportContacts { get; set; }
        bool DebugMode { get; set; }
        bool EightBitMime { get; set; }

        DateTime Started { get; set; }
        DateTime Expires { get; }


        
        void Wipe();
    }


    
}

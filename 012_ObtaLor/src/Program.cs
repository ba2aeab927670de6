using System;
using System.ServiceProcess;

namespace ObtaLor
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Blocks until the service stops and needs the Service Control Manager to start it.
            ServiceBase.Run(new GalraNexMailService());
        }
    }
}

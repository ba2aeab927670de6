using System.ServiceProcess;

namespace Galranex.Service.Web
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] { new GalraNexWebService() };
            // Blocks until the service stops; it expects the Service Control Manager as host.
            ServiceBase.Run(ServicesToRun);
        }
    }
}

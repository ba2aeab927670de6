/*
 * Carries the mail and web service states side by side: each has a controller status, an error
 * text starting empty and a running flag starting false.
 */
namespace MailServerUi
{
    using System.ServiceProcess;

    using Galranex.MailServer.Utils;

    public class ServiceStatus
    {
        public ServiceControllerStatus MailStatus { get; set; }

        public ServiceControllerStatus WebStatus { get; set; }

        public string MailError { get; set; } = string.Empty;

        public string WebError { get; set; } = string.Empty;

        public bool MailRunning { get; set; } = false;

        public bool WebRunning { get; set; } = false;
    }
}

/*
 * Defines the callback shape for passing a maintenance log message along with its sender.
 */
namespace Galranex.MailServer.Maintenance;

public delegate void MaintenanceLogDelegate(object sender, string msg);

/*
 * Lists the rebuild operations a maintenance run can request, by scope, with None meaning no
 * operation.
 */
namespace Galranex.MailServer.Maintenance;

public enum MaintOperation
{
    /// <summary>
    /// Zero value, so an unset field of this type reads as None.
    /// </summary>
    None = 0,
    RebuildServer = 1,
    RebuildDomainGroup = 2,
    RebuildUser = 3,
}

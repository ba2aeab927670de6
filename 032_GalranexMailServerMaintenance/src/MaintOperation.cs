namespace Galranex.MailServer.Maintenance;

public enum MaintOperation
{
    None = 0,
    Server = 1,
    DomainGroup = 2,
    User = 3,
}

/*
 * Pairs a maintenance operation with a user name and domain group.
 */
namespace Galranex.MailServer.Maintenance
{
    public class MaintInfoRec
    {
        public MaintOperation	Operation = MaintOperation.None;
        public string			UserName = "";
        public string			DomainGroup = "";
    }
}

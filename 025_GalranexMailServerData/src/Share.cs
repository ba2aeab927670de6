namespace Galranex.MailServer.Data
{
	/// <summary>
	/// Name under which the management UI imports this part (037 MailServerMainForm.DomainsAndUsers.cs: using Share = Galranex.MailServer.Data.Share).
	/// </summary>
	public static class Share
	{
	}
}

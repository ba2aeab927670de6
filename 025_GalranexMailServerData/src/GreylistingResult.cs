namespace Galranex.MailServer.Data
{
	/// <summary>
	/// Outcome of a greylisting check (Greylisting.GetResult). The SMTP module names the same outcomes
	/// FirstTimeAccepted (delay the sender: 451) and TooManyViolations (delay not met more than 20 times: 550).
	/// </summary>
	public enum GreylistingResult
	{
		LetThrough = 0,
		Greylist = 1,
		FirstTimeAccepted = Greylist,
		Reject = 2,
		TooManyViolations = Reject
	}
}

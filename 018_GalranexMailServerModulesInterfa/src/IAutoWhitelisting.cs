/*
 * Declares the contract of an auto-whitelisting module, which InterfaceConstructors creates by
 * reflection from a separately loaded assembly and casts to this interface.
 */
namespace Galranex.MailServer.ModulesInterfaces
{
	public interface IAutoWhitelisting
	{

		
		void SendConfirmationRequest(string from,string to, string fileName, string uidl, string headers);

		string PutToWhiteListMailbox(int userId, string data);

		int CountMessagesInQueue(int recNo);

		bool IsWhitelistConfirmation(string data);

		IConfirmationReply EditConfirmationReply(IConfirmationReply confirmationReply);

		void EditHtmlTemplates();

		void ProcessValidationCode();
		
		bool IsLicensed();
	}
}

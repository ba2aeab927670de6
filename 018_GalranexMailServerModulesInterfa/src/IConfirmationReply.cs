/*
 * Describes a confirmation reply message whose fields are loaded from and saved to a file.
 */
namespace Galranex.MailServer.ModulesInterfaces
{
	public interface IConfirmationReply
	{
		string Subject{get;set;}
		string Body{get;set;}
		string Charset{get;set;}
		int Encoding{get;set;}
		void Load(string fileName);
		void Save(string fileName);
	}
}

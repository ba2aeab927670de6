/*
 * Declares a flag, a header-name string and CreateXmlFile, with no loading method.
 */
namespace Galranex.MailServer.Interfaces
{
    public interface ITpOptions
    {
        bool Use { get; set; }
        string PriorityHeader { get; set; }
        void CreateXmlFile();
    }
}

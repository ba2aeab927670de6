/*
 * Declares a Disabled flag and two strings, with no methods.
 */
namespace Galranex.MailServer.Interfaces
{
    public interface IAttFilters
    {
        bool Disabled { get; set; }
        string Data { get; set; }
        string AttRemovedText { get; set; }
    }
}

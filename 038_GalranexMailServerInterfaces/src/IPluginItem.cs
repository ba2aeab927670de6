/*
 * Declares a record naming an assembly and a type by string, with a description and two flags.
 */
namespace Galranex.MailServer.Interfaces
{
    public interface IPluginItem
    {
        string AssemblyName { get; set; }
        string TypeName { get; set; }
        string Description { get; set; }
        bool Disabled { get; set; }
        bool DoNotCallIfTrusted { get; set; }
    }
}

/*
 * Declares a logging hook: a settable delegate through which a plugin reports text messages.
 */
namespace Galranex.Plugins
{
    public delegate void OnLogDelegate(object sender, string msg);
    public interface ILogPlugin
    {
        OnLogDelegate OnLog { get; set; }
    }
}

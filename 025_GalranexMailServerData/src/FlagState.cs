/*
 * Three-way flag value: switch on, switch off, or leave unchanged.
 */
namespace Galranex.MailServer.Data
{
    public enum FlagState
    {
        /// <summary>
        /// Being zero, On is the default for uninitialized FlagState values.
        /// </summary>
        On = 0,
        Off = 1,
        NoChange = 2
    }
}

/*
 * Holds one plugin registration: the assembly and type names to load, a description, and two
 * flags, disabled and do-not-call-if-trusted. PluginList builds these from its XML file and writes
 * them back out.
 */
using Galranex.MailServer.Interfaces;

namespace Galranex.Plugins
{
	public class PluginItem : IPluginItem
	{
        #region Private Fields

        private bool _disabled = false;
        private bool _doNotCallIfTrusted = false;
        #endregion

        #region Public Properties

        public string AssemblyName { get; set; }

        public string TypeName { get; set; }

        public string Description { get; set; }

        public override string ToString()
        {
            // Description is left out of this text, and the booleans print as True or False.
            return string.Format("assemblyName={0} typeName={1} disabled={2} donotcalliftrusted={3}", AssemblyName, TypeName, Disabled, DoNotCallIfTrusted);
        }

        public bool Disabled
        {
            get { return _disabled; }
            set { _disabled = value; }
        }

        public bool DoNotCallIfTrusted
        {
            get { return _doNotCallIfTrusted; }
            set { _doNotCallIfTrusted = value; }
        }
        #endregion

        #region Constructor

        public PluginItem(string assemblyName, string typeName, string description, bool disabled, bool doNotCallIfTrusted)
        {
            AssemblyName = assemblyName;
            TypeName = typeName;
            Description= description;
            Disabled = disabled;
            DoNotCallIfTrusted = doNotCallIfTrusted;
        }

        /// <summary>
        /// Leaves the string properties null and both flags false until they are set.
        /// </summary>
        public PluginItem()
        {
        }
        #endregion
    }
}

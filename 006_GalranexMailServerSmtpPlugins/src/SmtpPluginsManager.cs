/*
 * Reads a plugin list file and creates an object for each enabled SMTP plugin, returning them in
 * list order. Skipped or failing entries are reported only through the log callback and are never
 * thrown. A plugin assembly is first looked for as a .dll next to the list file, then loaded by
 * name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Galranex.Plugins;

namespace Galranex.MailServer.SmtpPlugins
{
	/// <summary>
	/// Loads the SMTP plugins listed in Plugins.xml (PluginList) and creates their ISmtpPlugin objects.
	/// </summary>
	public static class SmtpPluginsManager
	{
		public static List<ISmtpPlugin> GetPlugins(string fileName, bool trustedConnection, Action<string> log)
		{
			List<ISmtpPlugin> result = new List<ISmtpPlugin>();
			PluginList plugins = new PluginList();
			plugins.Load(fileName);
			foreach (PluginItem plugin in plugins)
			{
				if (plugin.Disabled)
				{
					log("Plugin " + plugin.ToString() + " is disabled.");
					continue;
				}
				// A trusted connection drops plugins flagged DoNotCallIfTrusted; for an untrusted
				// connection the flag has no effect.
				if (trustedConnection && plugin.DoNotCallIfTrusted)
				{
					log("Plugin " + plugin.ToString() + " is not called for trusted connections.");
					continue;
				}
				try
				{
					Assembly a;
					string path = Path.Combine(Path.GetDirectoryName(fileName), plugin.AssemblyName + ".dll");
					if (File.Exists(path))
						a = Assembly.LoadFrom(path);
					else
						a = Assembly.Load(plugin.AssemblyName);
					// Passing true makes GetType throw when the type is missing, so the entry ends
					// up in the catch and is logged instead of adding null.
					Type type = a.GetType(plugin.TypeName, true);
					// The cast throws if the type does not implement ISmtpPlugin; that entry is
					// logged and left out of the result.
					result.Add((ISmtpPlugin)Activator.CreateInstance(type));
					log(String.Format("Plugin {0} loaded", plugin.AssemblyName));
				}
				catch (Exception ex)
				{
					log("Error loading plugin " + plugin.ToString() + ": " + ex.Message);
				}
			}
			return result;
		}
	}
}

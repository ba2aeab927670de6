/*
 * Finds an optional auto-whitelisting assembly by its DLL file and loads it. It then creates the
 * manager and confirmation-reply types by reflection and casts them to the module interfaces.
 * Callers get null when the file, assembly or type is missing.
 */
using System;
using System.Reflection;
using System.IO;

namespace Galranex.MailServer.ModulesInterfaces
{
	public class InterfaceConstructors
	{
		private static string whitelistsAssembly="Galranex.MailServer.AutoWhitelisting";
		private static string autoWhitelistingType="Galranex.MailServer.AutoWhitelisting.WhiteListingManager";
		private static string confirmationReplyType="Galranex.MailServer.AutoWhitelisting.XmlConfirmationReply";
	
		public static Assembly GetAutoWhitelistingAssembly()
		{
			try
			{
				Assembly assembly=null;

				// File.Exists resolves the relative name against the current working directory,
				// but Assembly.Load probes by assembly name, so loading happens only when the file
				// is also found there.
				if (File.Exists(whitelistsAssembly + ".dll"))
				{
					assembly=Assembly.Load(whitelistsAssembly);
				}

				return assembly;
			}
			catch
			{
				return null;
			}
		}
		
		public static bool AutoWhitelistingInstalled()
		{
			return GetAutoWhitelistingAssembly()!=null;
		}
		
		public static IAutoWhitelisting GetAutoWhitelisting()
		{
			try
			{
				Assembly assembly = GetAutoWhitelistingAssembly();
			
				if (assembly==null)
					return null;

				Type type = assembly.GetType(autoWhitelistingType);
			
				if (type==null)
					return null;
			
				return (IAutoWhitelisting)Activator.CreateInstance(type);
			}
			catch
			{
				return null;
			}
		}
		
		public static IConfirmationReply GetConfirmationReply()
		{
			Assembly assembly = GetAutoWhitelistingAssembly();
			
			if (assembly==null)
				return null;
			
			Type type = assembly.GetType(confirmationReplyType);
			
			if (type==null)
				return null;
			
			// Unlike GetAutoWhitelisting, this method has no try block, so exceptions from
			// CreateInstance or the cast reach the caller.
			return (IConfirmationReply)Activator.CreateInstance(type);
		}
		
		
	}
}

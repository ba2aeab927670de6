/*
 * Syntax checks for IP addresses, domain names and email addresses, made on the text alone without
 * any lookup.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;

namespace Galranex.MailServer.Data
{
	public static class IpUtils
	{
		/// <summary>
		/// The whole name is 1–253 characters with at least two dot-separated labels. Each label is
		/// 1–63 letters, digits or hyphens and neither starts nor ends with a hyphen.
		/// </summary>
		private static readonly Regex domainRegex = new Regex(
			@"^(?=.{1,253}$)([A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?\.)+[A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?$");

		// A literal IPv4 address in dotted-quad form, or an IPv6 address
		public static bool IpAddressOk(string ipAddress)
		{
			if (string.IsNullOrEmpty(ipAddress))
				return false;
			IPAddress addr;
			if (ipAddress.Contains(":"))
				return IPAddress.TryParse(ipAddress, out addr);
			string[] parts = ipAddress.Split('.');
			if (parts.Length != 4)
				return false;
			foreach (string part in parts)
			{
				int n;
				if (part.Length == 0 || part.Length > 3 || !int.TryParse(part, System.Globalization.NumberStyles.None, null, out n) || n > 255)
					return false;
			}
			return true;
		}

		public static bool DomainNameValid(string domainName)
		{
			return !string.IsNullOrEmpty(domainName) && domainRegex.IsMatch(domainName);
		}

		public static bool EmailIsValid(string email)
		{
			if (string.IsNullOrEmpty(email))
				return false;
			// Splits at the last '@': a position below 1 means an empty local part, and the last
			// position means an empty domain.
			int at = email.LastIndexOf('@');
			if (at < 1 || at == email.Length - 1)
				return false;
			string local = email.Substring(0, at);
			foreach (char c in local)
			{
				if (char.IsWhiteSpace(c) || char.IsControl(c) || "<>()[],;:\\\"".IndexOf(c) >= 0)
					return false;
			}
			return !local.StartsWith(".") && !local.EndsWith(".") && !local.Contains("..") && DomainNameValid(email.Substring(at + 1));
		}
	}
}

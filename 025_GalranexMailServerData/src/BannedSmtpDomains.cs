/*
 * Keeps a list of SMTP domains that is loaded from and saved to an XML file, and reports whether
 * an address's domain is in it; Load and Matches share one static lock.
 */
namespace Galranex.MailServer.Data {
	#region

	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Xml;
	using System.Xml.Serialization;
	using Galranex.MailServer.Utils;

	#endregion

	[Serializable]
	public class BannedSmtpDomains : List<SmtpDomain> {
		#region Public Methods

		public static BannedSmtpDomains Load(string fileName) {
			lock (lockObj) {
				using (XmlReader r = XmlReader.Create(fileName)) {
					var s = new XmlSerializer(typeof(BannedSmtpDomains));
					return (BannedSmtpDomains)s.Deserialize(r);
				}
			}
		}

		public void Save(string fileName) {
			// FileMode.Create truncates any existing file before the list is written.
			using (var fs = new FileStream(fileName, FileMode.Create)) {
				var s = new XmlSerializer(typeof(BannedSmtpDomains));
				s.Serialize(fs, this);
			}
		}

		public bool Matches(string address) {
			lock (lockObj) {
				string domain = StringUtils.PickDomain(address);
				// If no domain can be taken from the address, the method returns false without
				// scanning.
				if (!string.IsNullOrEmpty(domain)) {
					foreach (SmtpDomain item in this) {
						// The comparison ignores case, so "Example.COM" matches a stored
						// "example.com".
						if (string.Compare(item.DomainName, domain, true) == 0) {
							return true;
						}
					}
				}
				return false;
			}
		}

		#endregion

		#region Variables

		static readonly object lockObj = new object();

		#endregion
	}
}

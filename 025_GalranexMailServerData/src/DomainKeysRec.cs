/*
 * Holds one domain's mail signing settings as mutable properties; key and selector start empty,
 * algorithm and canonicalization start with fixed values.
 */
namespace Galranex.MailServer.Data
{
	public class DomainKeysRec
	{
		/// <summary>
		/// Unlike the other strings, this has no initializer, so it stays null until set.
		/// </summary>
		public string DomainName
		{
			get;
			set;
        }
		public bool Enabled
		{
			get;
			set;
        }
		public string PrivateKey
		{
			get;
			set;
        } = "";
		public string Canonicalization
		{
			get;
			set;
        } = "simple/simple";
		public string Selector
		{
			get;
			set;
        } = "";
		public string RsaSha
        {
            get;
            set;
        } = "rsa-sha1";
	}
}

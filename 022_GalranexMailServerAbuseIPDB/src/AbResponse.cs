/*
 * Data contracts for the error list that a JSON reply may carry; each error joins its status and
 * detail into one message that starts, for status 429, with Error 429:.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Galranex.MailServer.AbuseIPDB
{
	[DataContract()]
	public class AbResponse
	{
		[DataMember(Name = "errors", EmitDefaultValue = false, IsRequired = false)]
		public List<Error> Errors { get; set; } = new List<Error>();
	}

	[DataContract()]
	public class Error
	{
		[DataMember(Name = "detail")]
		public string Detail { get; set; }

		[DataMember(Name = "status")]
		public int Status { get; set; }

		public string ErrorString
		{
			get
			{
				return string.Format("Error {0}:  {1}", Status, Detail);
			}
		}
	}
}

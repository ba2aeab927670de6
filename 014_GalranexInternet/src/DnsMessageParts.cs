/*
 * Plain holders for the fields of a DNS message header, question and answer record, plus a TXT
 * value with its time to live. The file also gives an ordering for MX records by preference and an
 * exception type for DNS errors.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace Galranex.Internet
{
	public class QueryHeader
	{
		public short ID = 0;
		public short Spec = 0;
		public short QDCount = 0;
		public short AnCount = 0;
		public short NsCount = 0;
		public short ArCount = 0;
		
		public QueryHeader()
		{
		}
	}

	public class QuestRec
	{
		public string Domain = "";
		public short QType = 0;
		public short QClass = 0;
		
		public QuestRec()
		{
		}
	}

	public class AnswerRec
	{
		public string Name = "";
		public short QType = 0;
		public short QClass = 0;
		public int TTL = 0;
		public short RDLen = 0;

		public AnswerRec()
		{
		}
	}

	public class TXTRecord
	{
		private string record;
		private int ttl;

		public string Record
		{
			get{return record;}
			set{record = value;}
		}

		public int Ttl
		{
			get{return ttl;}
			set{ttl = value;}
		}

		public TXTRecord(string record, int ttl)
		{
			this.record = record;
			this.ttl = ttl;
		}
	}

	public class MXComparer : System.Collections.Generic.IComparer<MXRecord>
	{
		public int Compare(MXRecord mx1, MXRecord mx2)
		{
			// A null on either side counts as equal instead of throwing.
			if (mx1 == null || mx2 == null) return 0;
			// Subtraction sorts ascending: preference 10 against 20 yields -10, so the lower
			// preference comes first.
			return mx1.Preference - mx2.Preference;
		}
	}
	public class DnsException : System.ApplicationException 
	{
		public DnsException(string message)
			:base(message)
		{}
	}
}

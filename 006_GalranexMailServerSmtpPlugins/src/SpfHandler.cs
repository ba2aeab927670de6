using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using Galranex.Internet;
using Galranex.MailServer.Data;

namespace Galranex.MailServer.SmtpPlugins
{
	/// <summary>
	/// Delegate definition for logging
	/// </summary>
	public delegate void AddToLogDelegate ( string msg );

	/// <summary>
	/// This class processes all the checks for the
	/// SPF implementation.
	/// 
	/// The spec for this class was found at http://www.ietf.org/internet-drafts/draft-ietf-marid-protocol-04.txt
	/// </summary>
	public class SpfHandler
	{
		#region Class level declarations

		#region Local variables

		/// <summary>
		/// Contains the loop back count
		/// </summary>
		int loopBackCount = 0;

		/// <summary>
		/// Contains the DNS server
		/// </summary>
		string dnsServer = "";

		/// <summary>
		/// Contains the DNS server timeout
		/// </summary>
		int dnsTimeout = 1000;

		/// <summary>
		/// Contains the last error
		/// </summary>
		string lastError = "";

		/// <summary>
		/// Contains the last exception stack
		/// </summary>
		string lastExceptionStack = "";

		/// <summary>
		/// Contains the IP Address to be tested
		/// </summary>
		string ipAddress = "";

		/// <summary>
		/// Contains the domain to be tested
		/// </summary>
		string domain = "";

		/// <summary>
		/// Contains the sender to be tested
		/// </summary>
		string sender = "";

		/// <summary>
		/// Indicates whether to use caching or not
		/// </summary>
		bool cacheDnsData = true;

		/// <summary>
		/// Contains the connection string needed to cache data
		/// </summary>
		string connString = "";

		/// <summary>
		/// Contains the Add to Log delegate
		/// </summary>
		AddToLogDelegate onAddToLog = null;

		#endregion

		#region Properties

		/// <summary>
		/// This property sets and retrieves the AddToLog delegate.
		/// Use this property to indicate a method to call that will
		/// accept calls to log important events
		/// </summary>
		public AddToLogDelegate OnAddToLog
		{
			get
			{
				return onAddToLog;
			}
			set 
			{
				onAddToLog = value;
			}
		}

		/// <summary>
		/// This is an internal method for writing to a log
		/// </summary>
		/// <param name="msg">Contains the messae to log</param>
		void AddToLog ( string msg )
		{
			// Logging is optional, and with no delegate set these calls do nothing.
			if ( onAddToLog != null ) onAddToLog(msg);
		}

		/// <summary>
		/// This method returns the textual representation
		/// of an SPF Result.
		/// </summary>
		/// <param name="spfResult">SPF Result</param>
		/// <returns>Textual representation</returns>
		public static string ResultString ( SpfResult spfResult )
		{
			switch ( spfResult )
			{
				case SpfResult.Neutral:
					return "neutral";
				case SpfResult.Pass:
					return "pass";
				case SpfResult.Fail:
					return "fail";
				case SpfResult.SoftFail:
					return "softfail";
				case SpfResult.None:
					return "none";
				case SpfResult.TempError:
					return "temperror";
				case SpfResult.PermError:
					return "permerror";
				default:
					return "unknown";
			}
		}

		/// <summary>
		/// This property returns the last error that occurred
		/// </summary>
		public string LastError
		{
			get
			{
				return lastError;
			}
		}

		/// <summary>
		/// This property returns the last exception stack
		/// </summary>
		public string LastExceptionStack
		{
			get
			{
				return lastExceptionStack;
			}
		}

		#endregion

		#region Constructor

		/// <summary>
		/// This is the constructor for this object
		/// </summary>
		/// <param name="dnsServer">Contains the DNS server to use for this</param>
		public SpfHandler ( string dnsServer , string connString , bool cacheDnsData , int dnsTimeout , int loopBackCount )
		{
			this.dnsServer = dnsServer;
			this.connString = connString;
			this.cacheDnsData = cacheDnsData;
			// Zero means "use the 1000 ms default". Other values, negative ones included, are
			// passed to the resolver unchanged.
			if ( dnsTimeout == 0 )
				this.dnsTimeout = 1000;
			else
				this.dnsTimeout = dnsTimeout;
			// This is the depth reached by the handler that created this one. A top-level caller
			// passes its starting count.
			this.loopBackCount = loopBackCount;
		}

		#endregion

		#endregion

		#region DNS Record Retrieval

		/// <summary>
		/// This method takes care of retrieving the TXT records from cache or DNS
		/// </summary>
		/// <param name="domain">Contains the domain to check</param>
		/// <returns>List of TXT records for the domain</returns>
		List<TXTRecord> GetTxtRecordsWithCache ( string domain )
		{
			List<TXTRecord> records;

			if ( cacheDnsData )
			{
				// Check to see if this already exists in cache
				records = DnsCache.GetTXTRecordsFromCache(connString,domain);

				if ( records == null )
				{
					AddToLog(string.Format("TXT Records for {0} are not in cache",domain));
					// Not found, therefore perform regular lookup
					records = GetTxtRecords(domain);
					AddToLog("Registering TXT records with cache");
					// Register the result with cache
					DnsCache.AddTXTRecordsToCache(connString,domain,records);
					return records;
				}//endif
				else
				{
					AddToLog(string.Format("Retrieving TXT records for domain {0} from cache",domain));
					return records;
				}//endif
			}//endif

			// If we are not caching
			return GetTxtRecords(domain);
		}

		/// <summary>
		/// This is an internal method that returns the TXT records for 
		/// the specified domain from the authoritative DNS source
		/// </summary>
		/// <param name="domain">Contains the domain to check</param>
		/// <returns>List of TXT records for the domain</returns>
		List<TXTRecord> GetTxtRecords ( string domain )
		{
			AddToLog(string.Format("Retrieving TXT records for {0} using DNS server {1}",domain,dnsServer));

			Resolver resolver = new Resolver(dnsServer);

			Mutex m = new Mutex(false,"DnsResolverMutex");

			try
			{
				// Ensure that no more another thread or another process is performing a DNS lookup
				if ( m.WaitOne(500,false) )
				{
					try
					{
						List<TXTRecord> recList = resolver.TXTResolve(domain,dnsTimeout);
						return recList;
					}
					finally
					{
						// ReleaseMutex is only reached after WaitOne succeeded, because releasing
						// a mutex the thread does not own throws.
						m.ReleaseMutex();
					}
				}//endif
				else
				{
					AddToLog("Timeout...");
					return null;
				}//endif
			}
			finally
			{
				m.Close();
			}
		}

		#endregion

		#region Main SPF Check engine

		/// <summary>
		/// This method performs an SPF check
		/// </summary>
		/// <param name="ipAddress">The originator's IP Address</param>
		/// <param name="domain">The domain to check SPF on</param>
		/// <param name="sender">The sender of the email</param>
		/// <returns>Result or query</returns>
		public SpfResult CheckSpf ( string ipAddress , string domain , string sender )
		{
			// These fields feed the mechanism checks and macro expansion, and each call overwrites
			// them. Two checks running at once on one instance would mix their values.
			this.ipAddress = ipAddress;
			this.domain = domain;
			this.sender = sender;

			try
			{
				// Retrieve TXT Record
				List<TXTRecord> txtList = GetTxtRecordsWithCache(domain);

				// Find the SPF record
				string txtRecord = PickSpfRecord(txtList);

				// No SPF
				if ( txtRecord == "" )
					return SpfResult.None;

				// Modify for the trailing domain.
				if ( txtRecord.ToLower().EndsWith(domain.ToLower() + ".") )
					txtRecord = txtRecord.Substring(0,txtRecord.Length-domain.Length-2);

				// SPF Exists
				// Now process
				return ProcessTxtRecord(txtRecord);
			}
			catch ( Exception ex )
			{
				lastError = ex.Message;
				lastExceptionStack = ex.StackTrace;
				return SpfResult.PermError;
			}
		}

		/// <summary>
		/// This method takes care of processing the SPF TXT record
		/// </summary>
		/// <param name="txtRecord">Contains the SPF string</param>
		/// <returns>SPF result</returns>
		SpfResult ProcessTxtRecord ( string txtRecord )
		{
			List<string> mechanisms = new List<string>();
			List<string> modifiers = new List<string>();

			SplitTxtRecord(txtRecord,ref mechanisms,ref modifiers);

			bool match = false;
			int frameCount = 0;
			SpfResult result = SpfResult.None;

			// Mechanisms are evaluated left to right and the first match decides. The result left
			// by a non-matching mechanism is discarded, because the redirect result replaces it.
			while ( frameCount < mechanisms.Count && ! match )
			{
				ProcessMechanism(mechanisms[frameCount],ref result,ref match);
				frameCount ++;
			}//loop

			// If this isn't a match, process the rule
			if ( ! match )
				result = ProcessRedirect(modifiers);

			// If the result is fail, process the explanation
			if ( result == SpfResult.Fail )
				lastError = GetExplanation(modifiers);

			return result;
		}

		/// <summary>
		/// This method processes the explanation if supplied, and tries to download
		/// whatever text it contains
		/// </summary>
		/// <param name="modifiers">Contains the modifiers recieved</param>
		/// <returns>Explanation or empty string</returns>
		string GetExplanation ( List<string> modifiers )
		{
			string explanation = "";

			for ( int t = 0 ; t < modifiers.Count ; t ++ )
			{
				// Look for the explanation
				if ( modifiers[t].ToLower().StartsWith("exp") )
				{
					explanation = modifiers[t];
					break;
				}//endif
			}//endif

			if ( explanation == "" ) return "";

			// Everything after the first '=' is the domain spec. Only the first TXT record
			// returned is used, and any lookup failure gives an empty explanation.
			int eqIndex = explanation.IndexOf("=");

			if ( eqIndex == -1 ) return "";

			string explDomain = MacroExpand(explanation.Substring(eqIndex+1));

			if ( explDomain == "" ) return "";

			try
			{
				Resolver res = new Resolver(dnsServer);
				List<TXTRecord> txtRecs = res.TXTResolve(explDomain);
				if ( txtRecs != null && txtRecs.Count > 0 )
					return txtRecs[0].Record;
				else
					return "";
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// This method processed the REDIRECT parameter of the modifiers and
		/// returns its result
		/// </summary>
		/// <param name="modifiers">Modifiers</param>
		/// <returns>SPF Result</returns>
		SpfResult ProcessRedirect ( List<string> modifiers )
		{
			string redirect = "";

			// Find the redirect modifier
			for ( int t = 0 ; t < modifiers.Count && redirect == "" ; t ++ )
			{
				if ( modifiers[t].ToLower().StartsWith("redirect") )
					redirect = modifiers[t];
			}//loop
			
			// If we didn't find a REDIRECT macro, this is finished
			if ( redirect == "" ) 
				return SpfResult.Neutral;

			int eqIndex = redirect.IndexOf("=");

			if ( eqIndex == -1 )
				return SpfResult.Neutral;

			// MacroExpand runs outside the try, so an unbalanced macro here reaches CheckSpf and
			// the overall result becomes PermError.
			string destDomain = MacroExpand(redirect.Substring(eqIndex+1));

			// Redirect to domain is empty
			if ( destDomain == "" )
				return SpfResult.Neutral;
			
			// Redirect to 
			try
			{
				loopBackCount++;

				// This throw is caught just below, so a redirect chain that is too deep ends as
				// Neutral rather than PermError.
				if ( loopBackCount == 10 )
					throw new Exception("Loopback error when processing \"REDIRECT\"");

				SpfHandler spfh = new SpfHandler(dnsServer,connString,cacheDnsData,dnsTimeout,loopBackCount);
				return spfh.CheckSpf(ipAddress,destDomain,sender);

			}
			catch
			{
				return SpfResult.Neutral;
			}
		}

		/// <summary>
		/// This method processes a mechanism record
		/// </summary>
		/// <param name="instruction">Contains the instruction</param>
		/// <param name="result">Contains the result</param>
		/// <param name="match">Contains the match status</param>
		void ProcessMechanism ( string instruction , ref SpfResult result , ref bool match )
		{
			// Neutral is the default when nothing sets a result. For a non-matching mechanism, the
			// caller discards it.
			result = SpfResult.Neutral;

			// Determine the prefix and command
			char prefix;
			string command;

			if ( instruction.StartsWith("+") ||
				instruction.StartsWith("-") ||
				instruction.StartsWith("?") ||
				instruction.StartsWith("~") )
			{
				prefix = instruction[0];
				// The command is lower-cased before the target is macro-expanded, so upper-case
				// macro letters never reach ProcessMacro from a mechanism.
				command = instruction.Substring(1).ToLower();
			}
			// No prefix, assume PASS
			else
			{
				prefix = '+';
				command = instruction.ToLower();
			}

			// Get the cidr mask length (32 for ip4)
			int cidrLength = 32;
			int indexOfSlash = command.IndexOf('/');
			if ( indexOfSlash > -1 )
			{
				cidrLength = Convert.ToInt32(command.Substring(indexOfSlash+1));
				command = command.Substring(0,indexOfSlash);
			}

			// Check the target
			string targetName = "";
			int indexOfColon = command.IndexOf(':');
			if ( indexOfColon > -1 )
			{
				targetName = MacroExpand ( command.Substring(indexOfColon+1));
			}

			// Process include
			if ( command.Length >= 7 && command.Substring(0,7) == "include" )
			{
				// The count is handed to each nested handler, so depth is limited along one
				// include/redirect chain. When it reaches 10, include yields PermError and stops
				// evaluation.
				loopBackCount++;

				if ( loopBackCount == 10 )
				{
					result = SpfResult.PermError;
					match = true;
				}//endif
				else
				{
					SpfHandler spfh = new SpfHandler ( dnsServer , connString , cacheDnsData , dnsTimeout , loopBackCount );
					// Only Pass or PermError from the included domain ends evaluation. Pass is
					// then mapped through this mechanism's own prefix, so "-include:x" turns a
					// Pass into Fail. Any other result keeps the loop going.
					result = spfh.CheckSpf(ipAddress,targetName,sender);
					// Match if "pass" result
					if ( result == SpfResult.Pass || result == SpfResult.PermError )
					{
						match = true;
					}//endif
					if ( result == SpfResult.Pass ) result = MakeResult(prefix);
				}//endif
			}
			else
			{
				// "all" must be tested before the "a" branch, because StartsWith("a") would also
				// catch it. The same goes for "mx", which is tested before "a".
				if ( command == "all" )
				{
					match = true;
				}//endif

				// Process PTR
				else if ( command.StartsWith("ptr") )
				{
					match = CheckPtr(targetName);
				}//endif

				// Process MX
				else if ( command.StartsWith("mx") )
				{
					match = CheckMx(targetName,cidrLength);
				}//endif

				// Process A
				else if ( command.StartsWith("a") )
				{
					match = CheckA(targetName,cidrLength);
				}//endif

				// Process ip4
				else if ( command.StartsWith("ip4") )
				{
					match = CheckIp4(targetName,cidrLength);
				}//endif

				// Process ip6
				else if ( command.StartsWith("ip6") )
				{
					match = CheckIp6(targetName,cidrLength);
				}//endif

				// Process exists
				else if ( command.StartsWith("exists") )
				{
					match = CheckExists(targetName);
				}//endif

				// Unknown
				else
					throw new Exception("Unknown mechanism");

				// If there is a match, return the result
				// corresponding to the prefix
				if ( match )
					result = MakeResult(prefix);
			}
		}

		/// <summary>
		/// This method interprets the prefix into an actual result
		/// </summary>
		/// <param name="prefix">Prefix character</param>
		/// <returns>SPF Result</returns>
		SpfResult MakeResult ( char prefix )
		{
			switch ( prefix )
			{
				case '-':
					return SpfResult.Fail;
				case '+':
					return SpfResult.Pass;
				case '?':
					return SpfResult.Neutral;
				case '~':
					return SpfResult.SoftFail;
			}//endif

			// This is reached only for a prefix outside the four SPF qualifiers.
			return SpfResult.None;
		}

		/// <summary>
		/// This method checks whether the target exists or not
		/// </summary>
		/// <param name="targetName">Contains the target</param>
		/// <returns>Result of "exists" query</returns>
		bool CheckExists ( string targetName )
		{
			if ( targetName == "" ) targetName = domain;

			try
			{
				// This uses the system resolver, not dnsServer. Any failure, including an
				// unresolvable name, counts as "does not exist".
				IPHostEntry hostEntry = Dns.GetHostEntry(targetName);
				if ( hostEntry == null ) return false;
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// This method checks to see whether the current
		/// IP Address is within range for an IP6 record
		/// </summary>
		/// <param name="targetName">Target name</param>
		/// <param name="cidrLength">CIDR length</param>
		/// <returns>Result of &quot;ip6&quot; test</returns>
		bool CheckIp6 ( string targetName , int cidrLength )
		{
		      return false;	
		}

		/// <summary>
		/// This method checks to see whether the current IP Address
		/// is within range for an IP4 record
		/// </summary>
		/// <param name="targetName">Target name</param>
		/// <param name="cidrLength">CIDR length</param>
		/// <returns>Result of &quot;ip4&quot; test</returns>
		bool CheckIp4 ( string targetName , int cidrLength )
		{
			string testRecord = targetName + "/" + cidrLength.ToString();

			return CIDRProcessor.InRange(testRecord,ipAddress);
		}

		/// <summary>
		/// This method checks to see if the current IP Address
		/// is within range for an A record
		/// </summary>
		/// <param name="targetName">Target name</param>
		/// <param name="cidrLength">CIDR length</param>
		/// <returns>Result of &quot;A&quot; test</returns>
		bool CheckA ( string targetName , int cidrLength )
		{
			if ( string.Compare(targetName,"lan",true) == 0 )
			{
				if ( targetName.StartsWith("192.168") )
					return true;
				else
					return false;
			}
			else
			{
				if ( targetName == "" ) targetName = domain;

				IPHostEntry hostEntry;
				try
				{
					// Only SocketException is treated as no match. Other exceptions from the
					// lookup reach CheckSpf and become PermError.
					hostEntry = Dns.GetHostEntry(targetName);
				}
				catch ( System.Net.Sockets.SocketException )
				{
					return false;
				}

				foreach ( IPAddress ip in hostEntry.AddressList )
				{
					string ipToCheck = ip.ToString() + "/" + cidrLength.ToString();
					if ( CIDRProcessor.InRange(ipToCheck,this.ipAddress)) return true; 
				}
			}
			return false;
		}

		/// <summary>
		/// This method checks to see if the current IP Address
		/// is within range for an MX record
		/// </summary>
		/// <param name="targetName">Target name</param>
		/// <param name="cidrLength">CIDR Length</param>
		/// <returns>Result of &quot;MX&quot; test</returns>
		bool CheckMx ( string targetName , int cidrLength )
		{
			if ( targetName == "" ) targetName = domain;

			Resolver resolver = new Resolver ( dnsServer );
			List<MXRecord> mxList = resolver.MXResolve(targetName);

			if ( mxList != null )
			{
				// If the list is empty, add it as a host
				if ( mxList.Count == 0 )
					mxList.Add(new MXRecord(10,targetName,1234));
                
				foreach ( MXRecord mx in mxList )
				{
					IPHostEntry hostEntry;
					try
					{
						hostEntry = Dns.GetHostEntry(mx.Exchanger);
					}
					catch ( System.Net.Sockets.SocketException )
					{
						// Hosts that fail to resolve are skipped, so one bad exchanger does not
						// hide a match on a later one.
						continue;
					}
					foreach ( IPAddress iPAddress in hostEntry.AddressList )
					{
						// IPv6 addresses are always tested as /128, because the given CIDR length
						// applies to ip4 only.
						string testRecord = iPAddress.ToString() + "/" + ( iPAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? 128 : cidrLength ).ToString();

						if ( CIDRProcessor.InRange(testRecord,ipAddress) )
							return true;
					}//loop
				}//loop
				return false;
			}//endif
			else
				return false;
		}

		/// <summary>
		/// This method checks to see if the current IP address
		/// resolves to the target's compulsory domain name
		/// </summary>
		/// <param name="targetName">Target name</param>
		/// <returns>Result of &quot;PTR&quot; test</returns>
		bool CheckPtr ( string targetName )
		{
			if ( targetName == "" ) targetName = domain;

			// In PTR context, see if the resolved IP matches the target name 
			// or target name is a compulsory domain name suffix
			IPHostEntry hostEntry;
			try
			{
				hostEntry = Dns.GetHostEntry(ipAddress);
			}
			catch ( System.Net.Sockets.SocketException )
			{
				return false;
			}

			string resolvedDomain = hostEntry.HostName;

			// Leading characters are dropped until the host name is no longer than the target. A
			// match then needs equal length or a '.' just before the suffix. "mail.example.com"
			// matches "example.com", but "badexample.com" does not.
			while ( resolvedDomain.Length > targetName.Length )
			{
				resolvedDomain = resolvedDomain.Substring(1);
			}

			return string.Compare(resolvedDomain,targetName,true) == 0 &&
				( hostEntry.HostName.Length == targetName.Length ||
				  hostEntry.HostName[hostEntry.HostName.Length - targetName.Length - 1] == '.' );
		}

		#endregion

		#region Macro Expansion Engine

		/// <summary>
		/// Thif method takes care of expanding macros
		/// </summary>
		/// <param name="domainSpec">Contains the domain spec string</param>
		/// <returns>String with macro expansions processed</returns>
		string MacroExpand ( string domainSpec )
		{
			string macroToProcess = domainSpec;

			// replace %% with %
			macroToProcess = macroToProcess.Replace("%%","%");
			macroToProcess = macroToProcess.Replace("%_"," ");
			macroToProcess = macroToProcess.Replace("%-","%20");

			bool lOfMacro = false;
			string processedMacro = "";

			do
			{
				int indexOfStart = macroToProcess.IndexOf("%{");
				if ( indexOfStart > -1 )
				{
					processedMacro += macroToProcess.Substring(0,indexOfStart);
					macroToProcess = macroToProcess.Substring(indexOfStart);
					
					int indexOfEnd = macroToProcess.IndexOf("}");

					// A "%{" with no closing brace throws, and CheckSpf or the redirect handling
					// decides what result that gives.
					if ( indexOfEnd == -1 ) throw new Exception("Unbalanced brackets");

					string replaceToken = macroToProcess.Substring(0,indexOfEnd+1);
					macroToProcess = macroToProcess.Substring(indexOfEnd+1);

					processedMacro += ProcessMacro(replaceToken);

				}//endif
				else
					lOfMacro = true;
			} while ( ! lOfMacro );

			processedMacro += macroToProcess;
			return processedMacro;
		}

		/// <summary>
		/// This method takes care of processing the expanded useful quantities
		/// </summary>
		/// <param name="macro">Contains the macro to process</param>
		/// <returns>Processed macro</returns>
		string ProcessMacro ( string macro )
		{
			string replacement = "";

			// The macro is expected as "%{...}", so this strips the two leading and one trailing
			// character; "%{d2}" gives innards "d2". Anything shorter than three characters throws
			// here.
			string innards = macro.Substring(2,macro.Length-3);
			
			if ( innards.Length > 0 )
			{
				string expandedQuantity = "";
			
				switch ( innards[0] )
				{
					case 's':
						expandedQuantity = sender;
						break;
					case 'S':
						expandedQuantity = UrlEscape(sender);
						break;
					case 'l':
						expandedQuantity = PickLocalPart(sender);
						break;
					case 'L':
						expandedQuantity = UrlEscape(PickLocalPart(sender));
						break;
					case 'o':
						expandedQuantity = PickDomain(sender);
						break;
					case 'O':
						expandedQuantity = UrlEscape(PickDomain(sender));
						break;
					case 'd':
						expandedQuantity = domain;
						break;
					case 'D':
						expandedQuantity = UrlEscape(domain);
						break;
					case 'i':
					case 'c':
						expandedQuantity = ipAddress;
						break;
					case 'I':
					case 'C':
						expandedQuantity = UrlEscape(ipAddress);
						break;
					case 'v':
					case 'V':
						expandedQuantity = "in-addr";
						break;
					case 'r':
					case 't':
					case 'R':
					case 'T':
						expandedQuantity = "unknown";
						break;
					case 'p':
					case 'P':
					case 'h':
					case 'H':
						expandedQuantity = "deprecated";
						break;
					default:
						expandedQuantity = "unknown";
						break;
				}//endswitch

				// Process Digits
				int parsePos = 2;
				int digit = 0;
				char delim = '.';
				bool bRreversed = false;
					
				// parsePos is 1-based and starts at 2 to skip the macro letter. After a run of
				// digits it is stepped back once so the shared increment below lands on the next
				// unread character. For "d2r", the loop reads 2 as the label count and r as
				// reversal.
				while ( parsePos <= innards.Length )
				{
					// Process digits
					string digitSpec = "";
					while ( parsePos <= innards.Length && char.IsDigit(innards[parsePos-1]) )
					{
						digitSpec = digitSpec + innards[parsePos-1];
						parsePos++;
					}
					if ( digitSpec != "" )
					{
						parsePos --;
						digit = Convert.ToInt32(digitSpec);
					}
					else
					{
						if ( innards[parsePos-1] == 'r' )
						{
							bRreversed = true;
						}
						else if ( InSpecialChars(innards[parsePos-1]) ) 
						{
							delim = innards[parsePos-1];
						}
					}
					parsePos ++;
				}//endwhile

				// If non-default delimiter is specified
				// Replace all occurence of the delimiter with the 
				// proper delimiters
				// normally it should be '.'
				if ( delim != '.' ) expandedQuantity = expandedQuantity.Replace(delim,'.');

				if ( bRreversed ) expandedQuantity = Reverse(expandedQuantity);

				if ( digit > 0 ) expandedQuantity = Truncate(expandedQuantity,digit);

				replacement = expandedQuantity;
			}//endif

			return replacement;
		}

		/// <summary>
		/// This method truncates the specified string
		/// based on the number of digits from the right side
		/// </summary>
		/// <param name="str">Contains the digit to truncate</param>
		/// <param name="digit">Contains the number of digits to keep</param>
		/// <returns>Truncated string</returns>
		string Truncate ( string str , int digit )
		{
			string[] components = str.Split('.');

			string sReturn = "";

			// The count is capped at the number of labels, so "%{d9}" on "a.example.com" returns
			// all three labels.
			if ( digit > components.Length ) digit = components.Length;

			for ( int z = components.Length - digit ; z < components.Length ; z++ )
			{
				sReturn += components[z];
	
				if ( z != components.Length - 1 ) sReturn += ".";
			}//loop

			return sReturn;
		}

		/// <summary>
		/// This method reverses the string separated by .
		/// </summary>
		/// <param name="str">Input string</param>
		/// <returns>Reversed string</returns>
		string Reverse ( string str )
		{
			string[] components = str.Split('.');

			string sReturn = "";

			for ( int z = components.Length - 1 ; z >= 0 ; z-- )
			{
				sReturn += components[z];
	
				if ( z != 0 ) sReturn += ".";
			}//loop

			return sReturn;
		}

		/// <summary>
		/// This method checks whether the specified character is
		/// in the predefined list of special characters
		/// </summary>
		/// <param name="ch">Contains the character to check</param>
		/// <returns>Whether it is in the list of special characters or not</returns>
		bool InSpecialChars ( char ch )
		{
			switch ( ch )
			{
				case '.':
				case '-':
				case '+':
				case ',':
				case '/':
				case '_':
				case '=':
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// This method picks the domain from the email
		/// </summary>
		/// <param name="address">Contains the sender address</param>
		/// <returns>Contains the domain</returns>
		string PickDomain ( string address )
		{
			int indexOfAt = address.IndexOf('@');
			// With no '@' the sender domain expands to an empty string.
			if ( indexOfAt > -1 )
				return address.Substring(indexOfAt+1);
			else
				return "";
		}

		/// <summary>
		/// This method extracts the local part from the email address
		/// </summary>
		/// <param name="address">Contains the email address</param>
		/// <returns>Returns the local part</returns>
		string PickLocalPart ( string address )
		{
			string ret = "";

			int indexOfAt = address.IndexOf('@');
			if ( indexOfAt > -1 )
				ret = address.Substring(0,indexOfAt);
			else 
				ret = address;

			// An empty local part, as in "@example.com", expands to "postmaster".
			if ( ret == "" ) return "postmaster";
			return ret;
		}

		/// <summary>
		/// Escapes the string for URLs
		/// </summary>
		/// <param name="str">Input string</param>
		/// <returns>String escaped for URLs</returns>
		/// <remarks>
		/// This method does nothing currently.
		/// </remarks>
		string UrlEscape(string str)
		{
			return str;
		}

		#endregion

		#region Helper methods

		/// <summary>
		/// This method splits the text record into its respective types
		/// </summary>
		/// <param name="txtRecord">Contains the txt record</param>
		/// <param name="mechanisms">Contains the mechanism list</param>
		/// <param name="modifiers">Contains the modifiers (redirect, explanation)</param>
		void SplitTxtRecord ( string txtRecord , ref List<string> mechanisms , ref List<string> modifiers )
		{
			mechanisms.Clear();
			modifiers.Clear();
			foreach ( string components in txtRecord.Split(' ') )
			{
				if ( components.Trim() != "" )
				{
					// Any token containing '=' counts as a modifier. Tokens that are empty because
					// of repeated spaces are skipped.
					if ( components.IndexOf('=') > -1 )
						modifiers.Add(components.Trim());
					else
						mechanisms.Add(components.Trim());
				}
			}//loop
		}

		/// <summary>
		/// This method finds the SPF record in the list of TXT records
		/// </summary>
		/// <param name="txtList">Contains the received list of records</param>
		/// <returns>Contains the SPF record if any</returns>
		string PickSpfRecord ( List<TXTRecord> txtList )
		{
			if ( txtList != null )
			{
				StringBuilder spfRecord = new StringBuilder();
			
				foreach ( TXTRecord txtRecord in txtList )
				{
					string record = txtRecord.Record;

					// The prefix needs its trailing space, so a record that is exactly "v=spf1" is
					// ignored. Substring(6) keeps that space, which keeps the mechanisms of
					// several records apart once they are joined. "v=spf1 a -all" contributes " a
					// -all".
					if ( record.ToLower().StartsWith("v=spf1 ") )
						spfRecord.Append(record.Substring(6));
				}//loop

				// CRLF is replaced first so it becomes a single space instead of two. Trim then
				// removes the leading space left by Substring(6).
				spfRecord.Replace("\r\n"," ");
				spfRecord.Replace('\r',' ');
				spfRecord.Replace('\n',' ');

				return spfRecord.ToString().Trim();
			}//endif
			else
				return "";
		}

		/// <summary>
		/// This method takes care of constructing the textual description of
		/// the SPF result, given the enum value
		/// </summary>
		/// <param name="spfResult">Contains the result</param>
		/// <returns>Textual description</returns>
		public string GetResultString ( SpfResult spfResult )
		{
			switch ( spfResult )
			{
				case SpfResult.Neutral:
					return "(?) Published data is explicitly inconclusive";
				case SpfResult.Pass:
					return "(+) The IP address <ip> is in the permitted set";
				case SpfResult.Fail:
					return "(-) The IP address <ip> is in the not permitted set";
				case SpfResult.SoftFail:
					return "(~) The IP address <ip> may be in the not permitted set";
				case SpfResult.None:
					return "No published data";
				case SpfResult.TempError:
					return "Transient error during DNS lookup or other processing";
				case SpfResult.PermError:
					return "Unrecoverable error during processing, such as an error in the record format";
				default:
					return "Unknown SPF result";
			}
		}

		#endregion
	}

	/// <summary>
	/// Contains the possible result values
	/// </summary>
	public enum SpfResult : int
	{

		/// <summary>
		/// Default status indicating explicitly inconclusive results
		/// </summary>
		Neutral = 0,

		/// <summary>
		/// Pass (match to permitted set)
		/// </summary>
		Pass = 1,

		/// <summary>
		/// Fail (no match to permitted set)
		/// </summary>
		Fail = 2,

		/// <summary>
		/// Soft fail (weak match to permitted set, or possible match in 
		/// not permitted set)
		/// </summary>
		SoftFail = 3,

		/// <summary>
		/// No defined status (equivalent to Neutral)
		/// </summary>
		None = 4,

		/// <summary>
		/// Transient error occured
		/// </summary>
		TempError = 5,

		/// <summary>
		/// Unrecoverable error occured
		/// </summary>
		PermError = 6
	}
}

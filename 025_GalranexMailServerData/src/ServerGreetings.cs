/*
 * Reads and writes the per-protocol greeting texts in the Greetings table and fills their <host>,
 * <version> and <utc> placeholders when a greeting is used. An instance gets its connection string
 * only through CreateServerGreetingsAsync. That method then loads the SMTP, IMAP, POP3 and WEB
 * texts into the properties, and UpdateAsync writes them back. The static helpers open their own
 * connections, so callers can build greetings without an instance. The version comes from the
 * running assembly.
 */
using System;
using System.Data.Common;
using System.Reflection;


using Galranex.MailServer.Db;
using Galranex.MailServer.Interfaces;
using System.Threading.Tasks;

namespace Galranex.MailServer.Data
{
	public class ServerGreetings : IServerGreetings
	{
		public ServerGreetings()
		{
		}

		#region --- private ---


		private string connString;

		private static async Task<string> GetGreetingTextAsync(DbConnection conn, string protocol)
		{
			string cmdString = @"SELECT GreetingText FROM Greetings WHERE Protocol=@Protocol";

			using (DbCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = cmdString;
				DbUtils.AddParameter(cmd, "@Protocol", protocol);
				var result = await cmd.ExecuteScalarAsync();

				// The cast yields null when no row exists or the column is NULL, so a loaded
				// property can become null instead of keeping its default.
				return result as string;
			}
		}
		private static async Task<string> GetHeaderParameter(string connString)
		{
			DbConnection conn = DbUtils.CreateConnection(connString);
			await conn.OpenAsync();

			try
			{
				using (var cmd = conn.CreateCommand())
				{
					cmd.CommandText = "SELECT GreetingText FROM Greetings WHERE Protocol='Header'";
					var result = await cmd.ExecuteScalarAsync();

					if (result == null || result == DBNull.Value)
					{
						return DefaultHeaderParameter;
					}

					// A stored header text is trimmed; missing text falls back to the default
					// template.
					return result.ToString().Trim();
				}
			}
			finally
			{
				conn.Close();
			}
		}
		#endregion

		/// <summary>
		/// connString is set only by CreateServerGreetingsAsync, so call this on instances made
		/// there.
		/// </summary>
		public async Task LoadAsync()
		{
			DbConnection conn = DbUtils.CreateConnection(connString);
			await conn.OpenAsync();

			try
			{
				SmtpGreeting = await GetGreetingTextAsync(conn, "SMTP");

				ImapGreeting = await GetGreetingTextAsync(conn, "IMAP");

				Pop3Greeting = await GetGreetingTextAsync(conn, "POP3");

				UserAgent = await GetGreetingTextAsync(conn, "WEB");

			}
			finally
			{
				conn.Close();
			}
		}

		private async Task SetGreetingTextAsync(DbConnection conn, string protocol, string greetingText)
		{
			// Updates only an existing row for the protocol; no row is inserted when none matches.
			string cmdString = @"UPDATE Greetings SET GreetingText=@GreetingText WHERE Protocol=@Protocol";

			using (DbCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = cmdString;
				DbUtils.AddParameter(cmd, "@GreetingText", greetingText);
				DbUtils.AddParameter(cmd, "@Protocol", protocol);
				await cmd.ExecuteNonQueryAsync();
			}

		}

		public async Task UpdateAsync()
		{
			DbConnection conn = DbUtils.CreateConnection(connString);
			await conn.OpenAsync();
			try
			{
				await SetGreetingTextAsync(conn, "SMTP", SmtpGreeting);
				await SetGreetingTextAsync(conn, "IMAP", ImapGreeting);
				await SetGreetingTextAsync(conn, "POP3", Pop3Greeting);
				await SetGreetingTextAsync(conn, "WEB", UserAgent);
			}
			finally
			{
				conn.Close();
			}
		}

		private static string GetVersionNumber()
		{
			Assembly asm = Assembly.GetExecutingAssembly();
			AssemblyName asmName = asm.GetName();

			return asmName.Version.ToString();
		}

		public static string GetGreeting(string connString, string protocol, string localHost)
		{
			DbConnection conn = DbUtils.CreateConnection(connString);
			conn.Open();
			try
			{
				// Blocks on the async query through Result. Missing text becomes empty, which
				// makes the whole greeting empty.
				string greetings = GetGreetingTextAsync(conn, protocol).Result ?? string.Empty;

				string version = GetVersionNumber();

				string result = greetings.Replace("<host>", localHost).Replace("<version>", "v." + version);

				return result.Replace("<utc>", DateTime.UtcNow.ToString("R"));
			}
			finally
			{
				conn.Close();
			}
		}

		/// <summary>
		/// Fills placeholders the same way as GetGreeting, but on text the caller already holds,
		/// with no database access.
		/// </summary>
		public static string FillSMTPGreeting(string greeting, string localHost)
		{
			string version = GetVersionNumber();
			return greeting
				.Replace("<host>", localHost)
				.Replace("<version>", "v." + version)
				.Replace("<utc>", DateTime.UtcNow.ToString("R"));
		}

		public static async Task<string> GenerateHeaderParameter(string connString)
		{
			string version = GetVersionNumber();
			string headerParameter = await GetHeaderParameter(connString);
			return headerParameter.Replace("<version>", "v." + version.Replace(".", ""));
		}

		public static string DefaultSmtpGreeting = "<host> GalraNex Mail Server SMTP Module <version> at <utc>";
		public static string DefaultImapGreeting = "GalraNex Mail Server IMAP Module <version> at <utc>";
		public static string DefaultPop3Greeting = "GalraNex Mail Server POP3 Module <version> at <utc>";
		public static string DefaultUserAgent = "GalraNex Mail Server <version>";
		private static string DefaultHeaderParameter { get; set; } = "agms <version>";

		/// <summary>
		/// These defaults hold until LoadAsync replaces them.
		/// </summary>
		public string SmtpGreeting { get; set; } = DefaultSmtpGreeting;

		public string ImapGreeting { get; set; } = DefaultImapGreeting;

		public string Pop3Greeting { get; set; } = DefaultPop3Greeting;

		public string UserAgent { get; set; } = DefaultUserAgent;

		public static async Task<ServerGreetings> CreateServerGreetingsAsync(string connString)
		{
			var serverGreetings = new ServerGreetings();
			serverGreetings.connString = connString;
			await serverGreetings.LoadAsync();
			return serverGreetings;
		}
	}
}

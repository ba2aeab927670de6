/*
 * Stores spamd connection settings in the 'Default' row of the SpamAssassin table and uses them to
 * pass a message to spamd over TCP with the SPAMC protocol. LoadAsync fills the properties from
 * that row, and UpdateAsync writes them back, creating the row first if it is absent; Load and
 * Update block on those tasks. IsSpam sends the message, replaces it with the processed copy spamd
 * returns, and reads the verdict and score from its X-Spam-Status header. SubstituteSubject can
 * then mark the subject with that score, and CheckServerAsync pings a server and reports through
 * the static CheckStatus.
 */
using Galranex.MailServer.Db;
using Galranex.MailServer.Utils;
using System;
using System.Data.Common;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Galranex.MailServer.Data
{
	public class SpamAssassin
	{
		/// <summary>
		/// Shared by every instance and call. CheckServerAsync clears it and then sets a message
		/// describing the last check.
		/// </summary>
		public static string CheckStatus;
		private readonly string connString = "";
		public bool Enabled { get; set; } = false;
		public string Server { get; set; } = "localhost";
		public int Port { get; set; } = 873;
		public int RejectSpamAction { get; set; } = 0;
		public bool DeliverProcessed { get; set; }

		public int MaxSize { get; set; }

		public SpamAssassin(string connString)
		{
			this.connString = connString;
		}

		public static async Task<SpamAssassin> CreateAsync(string connString)
		{
			SpamAssassin spamAssassin = new SpamAssassin(connString);
			await spamAssassin.LoadAsync();
			return spamAssassin;
		}

		/// <summary>
		/// Builds an instance for direct IsSpam calls against the given server and port. No
		/// connection string is set, so this instance is not meant for loading or saving.
		/// </summary>
		public SpamAssassin(string server, int port)
		{
			this.Server = server;
			this.Port = port;
		}

		public void Load()
		{
			LoadAsync().Wait();
		}

		public async Task LoadAsync()
		{
			var conn = DbUtils.CreateConnection(connString);
			await conn.OpenAsync();
			try
			{
				string cmdString = "SELECT Enabled,Server,Port,RejectSpamAction,DeliverProcessed,MaxSize FROM SpamAssassin WHERE ProfileName='Default'";
				using (global::System.Data.Common.DbCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = cmdString;
					global::System.Data.Common.DbDataReader reader = await cmd.ExecuteReaderAsync();
					try
					{
						if (await reader.ReadAsync())
						{
							this.Enabled = Convert.ToBoolean(reader["Enabled"]);
							this.Server = Convert.ToString(reader["Server"]).Trim();
							this.Port = Convert.ToInt32(reader["Port"]);
							this.RejectSpamAction = Convert.ToInt32(reader["RejectSpamAction"]);
							this.DeliverProcessed = Convert.ToBoolean(reader["DeliverProcessed"]);
							this.MaxSize = Convert.ToInt32(reader["MaxSize"]);
						}
					}
					finally
					{
						reader.Close();
					}
				}
			}
			finally
			{
				conn.Close();
			}
		}
		private bool DefaultRecordIsMissing(System.Data.IDbConnection conn)
		{
			var cmdString = "SELECT Count(RecNo) FROM SpamAssassin WHERE ProfileName='Default'";
			using (var cmd = Galranex.MailServer.Db.DbUtils.CreateCommand(cmdString, conn))
			{
				var result = cmd.ExecuteScalar();
				return Convert.ToInt32(result) == 0;
			}
		}

		private void InsertDefaultRecord(System.Data.IDbConnection conn)
		{
			var cmdString = "INSERT INTO SpamAssassin (ProfileName,Enabled,Server,Port,RejectSpamAction,DeliverProcessed,MaxSize) VALUES ('Default',0,'127.0.0.1',783,2,1,1000)";
			using (var cmd = Galranex.MailServer.Db.DbUtils.CreateCommand(cmdString, conn))
			{
				cmd.ExecuteNonQuery();
			}
		}

		public void Update()
		{
			UpdateAsync().Wait();
		}

		public async Task UpdateAsync()
		{
			var conn = DbUtils.CreateConnection(connString);
			await conn.OpenAsync();
			try
			{
				// Check if record exists, insert if missing
				if (DefaultRecordIsMissing(conn))
				{
					// Seeding the row first means the UPDATE below always has a row to change, and
					// the seeded values are overwritten by it at once.
					InsertDefaultRecord(conn);
				}

				string cmdString = "UPDATE SpamAssassin SET Enabled=@Enabled,Server=@Server,Port=@Port,RejectSpamAction=@RejectSpamAction,DeliverProcessed=@DeliverProcessed,MaxSize=@MaxSize WHERE ProfileName='Default'";
				using (DbCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = cmdString;
					DbUtils.AddParameter(cmd, "@Enabled", this.Enabled);
					DbUtils.AddParameter(cmd, "@Server", this.Server);
					DbUtils.AddParameter(cmd, "@Port", this.Port);
					DbUtils.AddParameter(cmd, "@RejectSpamAction", this.RejectSpamAction);
					DbUtils.AddParameter(cmd, "@DeliverProcessed", this.DeliverProcessed);
					DbUtils.AddParameter(cmd, "@MaxSize", this.MaxSize);
					await cmd.ExecuteNonQueryAsync();
				}
			}
			finally
			{
				conn.Close();
			}
		}

		/// <summary>
		/// Inserts the marker after the colon of the first line anywhere in the text that starts
		/// with 'subject:' in any case. For 'Subject: Hi' with score '7.1' the result is 'Subject:
		/// ****SPAM**** (7.1)  Hi'. Every split piece is rejoined with CRLF, so input that already
		/// ends in CRLF comes back with one more.
		/// </summary>
		public string SubstituteSubject(string data, string score)
		{
			string[] lines = data.Split(new string[1] { "\r\n" }, StringSplitOptions.None);
			StringBuilder stringBuilder = new StringBuilder();
			bool subjectReplaced = false;
			foreach (string line in lines)
			{
				if (!subjectReplaced && line.ToLower().StartsWith("subject:"))
				{
					int index = line.IndexOf(':');
					string newSubject = line.Insert(index + 1, " ****SPAM**** (" + score + ") ");
					stringBuilder.Append(newSubject).Append("\r\n");
					subjectReplaced = true;
				}
				else
					stringBuilder.Append(line).Append("\r\n");
			}
			return stringBuilder.ToString();
		}

		private void DumpString(Stream stream, string str)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(str + "\r\n");
			stream.Write(bytes, 0, bytes.Length);
		}

		public bool IsSpam(ref string data, ref string score)
		{
			data = StringUtils.NormalizeText(data);
			// MaxSize counts kilobytes and is compared against characters, not bytes. MaxSize 1000
			// skips messages longer than 1,024,000 characters, and a value of 0 or less turns the
			// limit off.
			if (this.MaxSize > 0 && data.Length > this.MaxSize * 1024)
			{
				score = string.Format("skipped because > {0}k", this.MaxSize);
				return false;
			}
			bool isSpam = false;
			score = "?";
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			socket.Connect(this.Server, this.Port);
			try
			{
				Encoding utF8 = Encoding.UTF8;
				byte[] bytes = utF8.GetBytes(data);
				Stream stream = new NetworkStream(socket);
				using (StreamWriter sw = new StreamWriter(stream, Encoding.UTF8))
				{
					using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
					{
						sw.Write("PROCESS SPAMC/1.2\r\n");
						// Content-length must be the UTF-8 byte count rather than the character
						// count, because the body is sent as those bytes. The header is flushed
						// first so it reaches the stream ahead of the raw body.
						sw.Write(string.Format("Content-length: {0}", bytes.Length) + "\r\n\r\n");
						sw.Flush();
						stream.Write(bytes, 0, bytes.Length);
						string line = sr.ReadLine();
						// The first reply line must contain EX_OK. Any other line, or a closed
						// connection, is raised as an exception, and the socket is still closed in
						// the finally block.
						if (line == null || !line.Contains("EX_OK"))
						{
							throw new Exception("Error talking to SpamAssassin: " + line);
						}

						StringBuilder sb;
						// Skips the reply headers up to the blank line that ends them, or up to
						// the end of the stream.
						do
						{
							line = sr.ReadLine();
						} while (!string.IsNullOrEmpty(line));

						sb = new StringBuilder();
						// Everything after that blank line is the processed message. Reading stops
						// only when spamd closes the connection.
						while (true)
						{
							string bodyLine = sr.ReadLine();
							if (bodyLine != null)
								sb.AppendLine(bodyLine);
							else
								break;
						}

						// The caller's data is replaced here, so after the call it holds spamd's
						// normalized, processed copy rather than the text passed in.
						data = StringUtils.NormalizeText(sb.ToString());
					}
				}
			}
			finally
			{
				socket.Close();
			}
			int startIndex = data.ToUpper().IndexOf("X-SPAM-STATUS");
			if (startIndex > -1)
			{
				int endIndex = data.IndexOf("\r\n", startIndex);
				if (endIndex > startIndex)
				{
					// For 'X-Spam-Status: Yes, score=7.1 required=5.0' the parts are
					// 'X-Spam-Status:', 'Yes,' and 'score=7.1', so score receives 'score=7.1'.
					// Without that header the result stays false and score stays '?'.
					string[] parts = data.Substring(startIndex, endIndex - startIndex).Split(new char[1] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					if (parts.Length > 2)
					{
						isSpam = parts[1].ToUpper().Contains("YES");
						score = parts[2];
					}
				}
			}
			return isSpam;
		}

		public static async Task<bool> CheckServerAsync(string server, int port)
		{
			try
			{
				SpamAssassin.CheckStatus = "";
				System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient(server, port);
				try
				{
					System.Net.Sockets.NetworkStream networkStream = client.GetStream();
					try
					{
						using (System.IO.StreamReader reader = new System.IO.StreamReader(networkStream))
						{
							using (System.IO.StreamWriter writer = new System.IO.StreamWriter(networkStream))
							{
								await writer.WriteAsync("PING SPAMC/1.5\r\n\r\n");
								await writer.FlushAsync();

								// Any reply line counts as success, and its text is kept in
								// CheckStatus. Only a SocketException is caught, so other errors
								// reach the caller.
								string text = await reader.ReadLineAsync();
								if (text == null)
								{
									SpamAssassin.CheckStatus = "Connection was made, but the serer did not respond properly on PING command.";
									return false;
								}
								else
								{
									SpamAssassin.CheckStatus = "Reply from the server on PING command:\r\n" + text;
									return true;
								}
							}
						}
					}
					finally
					{
						networkStream.Close();
					}
				}
				finally
				{
					client.Close();
				}
			}
			catch (System.Net.Sockets.SocketException ex)
			{
				SpamAssassin.CheckStatus = ex.Message;
				return false;
			}
		}
	}
}

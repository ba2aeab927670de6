/*
 * Checks on demand whether an outbound TCP connection to port 25 of the entered host works and
 * whether the far end speaks SMTP. The click handler validates the host, disables Test, and
 * appends either the transcript built by TestAsync or a failure note. TestAsync connects, reads
 * the greeting with ReadReplyAsync, sends QUIT and reads the answer. The connect and the first
 * line of each reply are each bounded by Timeout.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace MailServerUi
{
	// Tests whether this machine can connect out to port 25 (SMTP) of a host the user gives
	public class TestPort25Form : Form
	{
		/// <summary>
		/// Milliseconds, so 15 seconds. It is used both for the connect wait and for each reply
		/// wait, and divided by 1000 in the error texts.
		/// </summary>
		private const int Timeout = 15000;
		private TextBox hostTextBox;
		private TextBox resultTextBox;
		private Button testButton;
		private Button closeButton;

		public TestPort25Form()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			hostTextBox = new TextBox { Location = new Point(80, 12), Size = new Size(247, 20) };
			testButton = new Button { Text = "Test", Location = new Point(333, 10), Size = new Size(75, 23) };
			resultTextBox = new TextBox { Location = new Point(12, 42), Size = new Size(396, 150), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
			closeButton = new Button { Text = "Close", Location = new Point(333, 200), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			testButton.Click += testButton_Click;
			Controls.AddRange(new Control[] { new Label { Text = "Mail server:", Location = new Point(10, 15), AutoSize = true }, hostTextBox, testButton, resultTextBox, closeButton });
			Text = "Test Outgoing Port 25";
			ClientSize = new Size(420, 235);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			AcceptButton = testButton;
			CancelButton = closeButton;
		}

		private async void testButton_Click(object sender, EventArgs e)
		{
			string host = hostTextBox.Text.Trim();
			// CheckHostName returns Unknown for text that is neither a valid DNS name nor an IP
			// address, for example one containing spaces.
			if (host == "" || Uri.CheckHostName(host) == UriHostNameType.Unknown)
			{
				MessageBox.Show("Please enter the host name or IP address of a mail server", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				hostTextBox.Focus();
				return;
			}
			testButton.Enabled = false;
			resultTextBox.Text = "Connecting to " + host + ":25..." + Environment.NewLine;
			try
			{
				resultTextBox.AppendText(await TestAsync(host));
			}
			catch (Exception ex)
			{
				// Timeouts and closed connections from TestAsync also end up here, so they get the
				// same blocked-port explanation.
				resultTextBox.AppendText("Failed: " + (ex.InnerException ?? ex).Message + Environment.NewLine
					+ "Outgoing connections to port 25 seem to be blocked (firewall or Internet provider), or the host does not accept mail.");
			}
			finally
			{
				testButton.Enabled = true;
			}
		}

		// Connects, reads the greeting, says QUIT; returns the conversation
		private static async Task<string> TestAsync(string host)
		{
			using (TcpClient client = new TcpClient())
			{
				Task connect = client.ConnectAsync(host, 25);
				// If the delay finishes first, the TimeoutException is thrown without waiting any
				// longer for the connect task.
				if (await Task.WhenAny(connect, Task.Delay(Timeout)) != connect)
					throw new TimeoutException("No connection within " + Timeout / 1000 + " seconds");
				// Awaiting the finished task rethrows a connect error, such as a refused
				// connection.
				await connect;
				StringBuilder sb = new StringBuilder("Connected to " + client.Client.RemoteEndPoint + Environment.NewLine);
				NetworkStream stream = client.GetStream();
				stream.ReadTimeout = Timeout;
				StreamReader reader = new StreamReader(stream, Encoding.ASCII);
				string greeting = await ReadReplyAsync(reader);
				sb.Append("S: " + greeting + Environment.NewLine);
				byte[] quit = Encoding.ASCII.GetBytes("QUIT\r\n");
				await stream.WriteAsync(quit, 0, quit.Length);
				sb.Append("C: QUIT" + Environment.NewLine);
				sb.Append("S: " + await ReadReplyAsync(reader) + Environment.NewLine);
				// Only the greeting decides the result; the reply to QUIT is recorded but not
				// checked.
				sb.Append(greeting.StartsWith("220") ? "Success: outgoing port 25 is open." : "Connected, but the server did not greet with 220.");
				return sb.ToString();
			}
		}

		private static async Task<string> ReadReplyAsync(StreamReader reader)
		{
			Task<string> read = reader.ReadLineAsync();
			if (await Task.WhenAny(read, Task.Delay(Timeout)) != read)
				throw new TimeoutException("No reply within " + Timeout / 1000 + " seconds");
			string line = await read;
			if (line == null) throw new IOException("The server closed the connection");
			string reply = line;
			// A hyphen in the fourth character marks an SMTP multiline reply, such as "250-first"
			// followed by "250 last". Continuation lines are read without the Timeout race, and a
			// closed connection simply ends the reply.
			while (line.Length > 3 && line[3] == '-')
			{
				line = await reader.ReadLineAsync();
				if (line == null) break;
				reply += Environment.NewLine + "S: " + line;
			}
			return reply;
		}
	}
}

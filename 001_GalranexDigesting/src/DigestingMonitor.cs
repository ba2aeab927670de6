/*
 * Runs a daily digest job in the background. Start launches a thread that owns a timer, and each
 * timer tick reloads the settings file to decide whether today's digest is due. When it is due, a
 * BackgroundWorker walks every user in every domain group. For each user with a pending
 * Digest.xml, it builds a text message from the stored records, stores it in the user's INBOX,
 * deletes the file and, if a BCC address is set, queues a copy there. Stop signals the thread's
 * event so it disposes the timer.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.ComponentModel;
using Galranex.MailServer.Interfaces;
using Galranex.Internet;
using Galranex.Trends;
using System.IO;

namespace Galranex.Digesting
{
	public delegate void OnAddToLogCallback(string msg);
	public class DigestingMonitor
	{
		/// <summary>
		/// Private members
		/// </summary>
		private OnAddToLogCallback onAddToLog = null;
		private IServerSettings serverSettings;

		/// <summary>
		/// Set when a worker starts and cleared when it completes; ticks that arrive in between do
		/// nothing.
		/// </summary>
		private bool running = false;
		private Timer timer = null;
		private Thread thread = null;
		private AutoResetEvent doneEvent = null;

		/// <summary>
		/// Public members
		/// </summary>
		public OnAddToLogCallback OnAddToLog
		{
			get { return onAddToLog;}
			set { onAddToLog = value;}
		}

		/// <summary>
		/// ctor
		/// </summary>
		public DigestingMonitor(IServerSettings serverSettings)
		{
			this.serverSettings = serverSettings;
		}

		private void WriteToLog(string msg)
		{
			if (onAddToLog != null)
				onAddToLog(msg);
		}

		/// <summary>
		/// Appends a timestamped line to a fixed file, separate from the OnAddToLog callback.
		/// </summary>
		private void AddToDebugLog(string str)
		{
			using (StreamWriter sw = new StreamWriter("c:\\msdebug.txt", true))
			{
				sw.WriteLine(DateTime.Now.ToString() + " - " + str);
			}
		}

		private void TimerProc(Object state)
		{
			if (!running)
			{
				string settingsFileName = Path.Combine(serverSettings.ProgramPath, "DigestSettings.xml");
				DigestingSettings settings = DigestingSettings.Load(settingsFileName);
				
				if (settings.Enabled)
				{
					// Only the date part is compared, so at most one run starts per calendar day.
					if (settings.LastSent.Date != DateTime.Today)
					{
						// Compares minutes since midnight. A DeliveryTime of 08:30 gives 510, so a
						// tick at 08:29 (509) waits, and the first tick at or after 08:30 starts
						// the run.
						if ((settings.DeliveryTime.Hour * 60 + settings.DeliveryTime.Minute) <= (DateTime.Now.Hour * 60 + DateTime.Now.Minute))
						{
							// The day is marked as sent before the worker runs, so a failed or
							// partial run is not retried until the next day.
							settings.LastSent = DateTime.Today;
							settings.Save(settingsFileName);
							
							BackgroundWorker worker = new BackgroundWorker();
							worker.DoWork += new DoWorkEventHandler(worker_DoWork);
							worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
							running = true;
							worker.RunWorkerAsync(settings);
						}
					}
				}
			}
		}

		void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			running = false;
			// Errors seen here come from outside the per-user loop, such as reading the domain
			// groups; per-user failures are logged inside DoWork.
			if (e.Error != null)
				WriteToLog("Error sending digest: " + e.Error.Message);
			else
				WriteToLog("Sending of digest ended");
		}

		void worker_DoWork(object sender, DoWorkEventArgs e)
		{
			DigestingSettings settings = (DigestingSettings)e.Argument;
			WriteToLog("Sending of digest started");
			foreach (string domainGroup in Galranex.MailServer.Data.DomainsAndGroups.GetDomainGroups(serverSettings.ConnectionString))
			{
				foreach (string userName in Galranex.MailServer.Data.Users.GetUserNamesForDomainGroup(serverSettings.ConnectionString, domainGroup))
				{
					try
					{
						// Users with no pending record file are skipped, and the try keeps one
						// user's failure from stopping the rest.
						if (File.Exists(GetDigestFileName(userName, domainGroup)))
							SendDigest(userName, domainGroup, settings.BccEmail);
					}
					catch (Exception ex)
					{
						WriteToLog(string.Format("Error sending digest to user {0} at domain group {1}: {2}", userName, domainGroup, ex.Message));
					}
				}
			}
		}

		// The records of a user's digest: Digest.xml in the user's mailbox root.
		private string GetDigestFileName(string userName, string domainGroup)
		{
			return Galranex.MailServer.Utils.StringUtils.NormalizePath(serverSettings.UsersPath + "/" + domainGroup + "/" + userName + "/", false) + "Digest.xml";
		}

		private void SendDigest(string userName, string domainGroup, string bccEmail)
		{
			string digestFileName = GetDigestFileName(userName, domainGroup);
			string data = GenerateDigest(digestFileName, userName, domainGroup);
			string inbox = Galranex.MailServer.Utils.StringUtils.NormalizePath(serverSettings.UsersPath + "/" + domainGroup + "/" + userName + "/INBOX/", false);
			Directory.CreateDirectory(inbox);
			Galranex.MailServer.Data.Mailboxes.PutToMailbox(serverSettings.ConnectionString, inbox, Galranex.MailServer.Utils.StringUtils.GenerateUid(), DateTime.Now, data, false);
			// The file is deleted only after the message is stored, so if storing throws, the
			// records stay for the next day's run.
			File.Delete(digestFileName);
			WriteToLog(string.Format("Digest has been delivered to user {0} at domain group {1}", userName, domainGroup));
			if (!string.IsNullOrEmpty(bccEmail))
				DeliverToBCC(data, bccEmail);
		}

		/// <summary>
		/// Catches its own errors, so a failed copy is logged but does not count as a failed
		/// delivery for the user.
		/// </summary>
		private void DeliverToBCC(string data, string bccEmail)
		{
			try
			{
				DsnRecipientList recipients = new DsnRecipientList();
				recipients.Add(new DsnRecipient(bccEmail) { Notify = "NEVER" });
				string domain = Galranex.MailServer.Utils.StringUtils.PickDomain(bccEmail);
				int id = Galranex.Delivery.DeliveryQueue.Append(serverSettings.ConnectionString, serverSettings.ProgramPath, "", "", domain, recipients, data,
					"Daily Digest", 3, "digest_ip", "", false, Galranex.MailServer.Data.Mailbags.GetDomainByAlias(serverSettings.ConnectionString, domain), false, "", "", "");
				WriteToLog(string.Format("Digest copy for {0} has been appended to the delivery queue with id {1}", bccEmail, id));
			}
			catch (Exception ex)
			{
				WriteToLog("Error delivering mail to digest recipient: " + ex.Message);
			}
		}

		private string GenerateDigest(string digestFileName, string userName, string domainGroup)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("Subject: Daily Digest for " + userName + " at " + domainGroup);
			sb.AppendLine("Date: " + MimeUtils.DateTimeToRfc822DateTime(DateTime.Now));
			// The header lines end at the blank line below; everything after it is the body.
			sb.AppendLine("From: \"Digesting Monitor\" <>");
			sb.AppendLine("");
			sb.AppendLine("This is your daily digest for user " + userName + " at domain group " + domainGroup + ".");
			sb.AppendLine("");

			DigestRecordList records = DigestRecordList.Load(digestFileName);
			// Load returns an empty list when the file is missing, which also ends up here.
			if (records.Count == 0)
	{
				sb.AppendLine("There was no activity...");
				sb.AppendLine();
			}
			else
			{
				foreach (DigestRecord record in records)
				{
					sb.AppendLine("Time: " + record.ArrivalDateTime.ToString());
					sb.AppendLine("From: " + record.FromName + " " + record.FromEmail);
					sb.AppendLine("Subject: " + record.Subject);
					sb.AppendLine("Trends: " + record.Trends);
					sb.AppendLine();
				}
			}
		
			return sb.ToString();
		}
		private void ThreadProc(object state)
		{
			AutoResetEvent evt = (AutoResetEvent)state;
			// The values are milliseconds: the first check comes one second after start, then one
			// every 20 seconds.
			int dueTime = 1000;
			int period = 20000;

			timer = new Timer(new TimerCallback(TimerProc), evt, dueTime, period);

			try
			{
				// Blocks this thread until Stop signals; the finally disposes the timer however
				// the wait ends.
				evt.WaitOne(-1, false);
			}
			finally
			{
				timer.Dispose();
				timer = null;
			}
		}

		#region Public methods
		
		public void Start()
		{
			AddToDebugLog("Starting digesting monitor");
			doneEvent = new AutoResetEvent(false);
			thread = new Thread(new ParameterizedThreadStart(ThreadProc));
			thread.Start(doneEvent);
			string settingsFileName = Path.Combine(serverSettings.ProgramPath, "DigestSettings.xml");
			DigestingSettings settings = DigestingSettings.Load(settingsFileName);
			WriteToLog("Digesting monitor started: " + settings.ToString());
			AddToDebugLog("End Starting digesting monitor. " + settings.ToString());
		}

		/// <summary>
		/// Start must have run first, since doneEvent and thread are created there. Join waits for
		/// ThreadProc to dispose the timer, but a worker that is already running is not waited for.
		/// </summary>
		public void Stop()
		{
			doneEvent.Set();
			thread.Join();
			thread = null;
		}
		#endregion
	}
}

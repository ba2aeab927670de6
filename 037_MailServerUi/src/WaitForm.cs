/*
 * A progress window for a BackgroundWorker given at construction, with its owner set so it stays
 * over that form. Status and Progress touch controls directly and must be set on the UI thread.
 * SetStatus may be called from any thread and posts itself to the UI thread. CurrentEta
 * extrapolates from the time since construction, and Cancel requests cancellation once if the
 * worker allows it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MailServerUi
{
	/// <summary>Modeless progress window over its owner while a BackgroundWorker runs; Cancel asks the worker to stop.</summary>
	public class WaitForm : Form
	{
		private readonly BackgroundWorker worker;
		/// <summary>
		/// Taken when the form is constructed, so the ETA counts from then rather than from when
		/// the worker started.
		/// </summary>
		private readonly DateTime started = DateTime.Now;
		private int progress = 0;
		private Label statusLabel;
		private ProgressBar progressBar;
		public Button cancelButton;
		private IContainer components = null;

		public WaitForm(BackgroundWorker worker, Form owner)
		{
			this.worker = worker;
			InitializeComponent();
			Owner = owner;
		}

		public string Status
		{
			get { return statusLabel.Text; }
			set { statusLabel.Text = value; }
		}

		public void SetStatus(string status)
		{
			if (InvokeRequired)
				BeginInvoke(new Action<string>(SetStatus), status);
			else
				Status = status;
		}

		public int Progress
		{
			get { return progress; }
			set
			{
				// Clamped to 0..100 because ProgressBar.Value throws outside its default range;
				// for example, 120 becomes 100.
				progress = Math.Max(0, Math.Min(100, value));
				progressBar.Value = progress;
			}
		}

		/// <summary>Estimated time left from the time so far and the progress (percent).</summary>
		public string CurrentEta
		{
			get
			{
				if (progress <= 0) return "ETA: unknown";
				TimeSpan elapsed = DateTime.Now - started;
				// Remaining time scales the elapsed time by the remaining share: 60 seconds at 25%
				// gives 60 * 75 / 25 = 180 seconds left.
				TimeSpan left = TimeSpan.FromSeconds(elapsed.TotalSeconds * (100 - progress) / progress);
				// Rebuilding the TimeSpan from whole hours, minutes and seconds drops the
				// fractions of a second from the text.
				return "ETA: " + new TimeSpan(left.Hours + left.Days * 24, left.Minutes, left.Seconds).ToString();
			}
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			// Without WorkerSupportsCancellation the button does nothing. After one press it is
			// disabled, and the worker's own code must check CancellationPending to actually stop.
			if (worker != null && worker.WorkerSupportsCancellation)
			{
				worker.CancelAsync();
				cancelButton.Enabled = false;
				Status = "Cancelling...";
			}
		}

		private void InitializeComponent()
		{
			this.statusLabel = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.statusLabel.AutoEllipsis = true;
			this.statusLabel.Location = new System.Drawing.Point(12, 12);
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.Size = new System.Drawing.Size(356, 20);
			this.statusLabel.Text = "Please wait...";
			this.progressBar.Location = new System.Drawing.Point(12, 38);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(356, 20);
			this.cancelButton.Location = new System.Drawing.Point(293, 68);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(380, 102);
			this.ControlBox = false;
			this.Controls.Add(this.statusLabel);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "WaitForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Please Wait";
			this.ResumeLayout(false);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}

/*
 * Holds the main form's helper state and routines: the settings object, the current domain group,
 * a recycled-message count, the connections chart, wait-form progress, small file readers and a
 * check that the server is stopped. DrawBlankGraph builds one line series per service name, each
 * filled with zeros. UpdateServicesGraph can be called from any thread: off the UI thread it
 * queues a copy of itself through BeginInvoke, and on the UI thread it rebuilds the series if
 * needed and replots them. Both skip all chart work on Mono. The delegate types at the end give
 * signatures for marshalled UI updates.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Settings;

namespace MailServerUi
{
    public partial class MailServerMainForm : Form
    {
        /// <summary>Indexes of listViewsImageList.</summary>
        enum Images { User = 0, Mailbag = 1, DistribList = 2, Alias = 3 }

        /// <summary>
        /// Worked out once, when the type is first used, from the executable's folder, so the help
        /// file must sit beside the program.
        /// </summary>
        public static string HelpFileName = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "MailServer.chm");

        private readonly IServerSettings serverSettings = new XmlServerSettings(true);
        private string currentDomainGroup = "_Default";
        private int recycledMessages = 0;

        /// <summary>
        /// The order matters: UpdateServicesGraph fills Series[s] from its arguments in this same
        /// order, and the series count is compared with this array's length.
        /// </summary>
        private static readonly string[] graphSeries = { "SMTP", "Secondary SMTP", "POP3", "IMAP", "Web", "Delivery" };
        // Mono's System.Windows.Forms.DataVisualization is an empty shell (its collections throw NotImplementedException): no graph there.
        private static readonly bool chartAvailable = Type.GetType("Mono.Runtime") == null;

        /// <summary>
        /// Returns only the first line, or "" for an empty file, because ReadLine gives null at the
        /// end of the stream.
        /// </summary>
        private string GetLineFromFile(string fileName)
        {
            using (var reader = new StreamReader(fileName))
            {
                return reader.ReadLine() ?? "";
            }
        }

        /// <summary>Copies the folder src with its files and subfolders into dst.</summary>
        private void CopyDirectory(string src, string dst) => Galranex.MailServer.Utils.IOUtils.CopyDirectory(src, dst);

        /// <summary>
        /// The chart area and legend are added only when missing, so repeated calls reuse them. The
        /// series are always cleared and rebuilt, each with GraphProcessor.Total points at X 0 to
        /// Total-1 and Y 0.
        /// </summary>
        private void DrawBlankGraph(Chart chart)
        {
            if (!chartAvailable) return;
            if (chart.ChartAreas.Count == 0) chart.ChartAreas.Add(new ChartArea("Connections"));
            if (chart.Legends.Count == 0) chart.Legends.Add(new Legend("Services"));
            chart.Series.Clear();
            foreach (string name in graphSeries)
            {
                var series = new Series(name) { ChartType = SeriesChartType.Line, ChartArea = chart.ChartAreas[0].Name, Legend = chart.Legends[0].Name };
                for (int i = 0; i < GraphProcessor.Total; i++)
                    series.Points.AddXY(i, 0);
                chart.Series.Add(series);
            }
        }

        /// <summary>Draws the last GraphProcessor.Total samples of each service's active connections (newest on the right).</summary>
        private void UpdateServicesGraph(int[] smtpConnections, int[] secSmtpConnections, int[] pop3Connections, int[] imapConnections, int[] webConnections, int[] deliveryConnections)
        {
            // Control.BeginInvoke needs a window handle, so a chart without one is skipped rather
            // than letting the queued call throw.
            if (!chartAvailable || closing || !allowGraphDrawing || !connectionsChart.IsHandleCreated) return;
            if (connectionsChart.InvokeRequired)
            {
                // The arrays are cloned so the queued call plots a snapshot even if the caller's
                // arrays change before the UI thread runs it. The re-entered call sees
                // InvokeRequired false. A null argument throws here.
                connectionsChart.BeginInvoke(new GraphProcessor.UpdateServicesGraphDelegate(UpdateServicesGraph),
                    (int[])smtpConnections.Clone(), (int[])secSmtpConnections.Clone(), (int[])pop3Connections.Clone(),
                    (int[])imapConnections.Clone(), (int[])webConnections.Clone(), (int[])deliveryConnections.Clone());
                return;
            }
            // Makes Series[s] valid below, for example on a first call before DrawBlankGraph has
            // run.
            if (connectionsChart.Series.Count != graphSeries.Length) DrawBlankGraph(connectionsChart);
            int[][] all = { smtpConnections, secSmtpConnections, pop3Connections, imapConnections, webConnections, deliveryConnections };
            for (int s = 0; s < all.Length; s++)
            {
                var points = connectionsChart.Series[s].Points;
                // Batches the clear and the re-adds into one redraw per series.
                points.SuspendUpdates();
                points.Clear();
                for (int i = 0; i < all[s].Length; i++)
                    points.AddXY(i, all[s][all[s].Length - 1 - i]);
                points.ResumeUpdates();
            }
        }

        /// <summary>Progress of a table pass in a worker thread, shown on dbcWaitForm.</summary>
        private void ShowTableProgress(int current, int total)
        {
            // A local copy, so a change to dbcWaitForm between the check and the BeginInvoke
            // cannot swap the form.
            var form = dbcWaitForm;
            if (form == null || total <= 0 || !form.IsHandleCreated) return;
            // 100L makes the product a long, so a large current cannot overflow. The total <= 0
            // guard above prevents division by zero. Example: current 3, total 8 gives 300/8 = 37.
            int progress = (int)(100L * current / total);
            // The form may be disposed by the time the queued delegate runs on its thread, hence
            // the check inside.
            form.BeginInvoke(new MethodInvoker(() => { if (!form.IsDisposed) form.Progress = progress; }));
        }

        /// <summary>True when both services are stopped; otherwise asks the user to stop them first.</summary>
        private bool EnsureStopped()
        {
            if (ServerIsRunning())
            {
                MessageBox.Show("Please stop the server before performing this operation", "Server is Running", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Callers treat false as a reason to abandon the operation; the message box has
                // already told the user why.
                return false;
            }
            return true;
        }

        private string GetDataFromFile(string fileName)
        {
            return File.ReadAllText(fileName);
        }

        private DateTime GetCreationDateTime(string fileName)
        {
            // File.GetCreationTime returns a fixed default time for a missing file instead of
            // throwing.
            return File.GetCreationTime(fileName);
        }
    }

    public delegate void SetLogTextDelegate(object sender, string msg);
    public delegate void UpdateLogDelegate(object sender, string msg);
    public delegate void UpdateOutboxCountLabelDelegate();
    public delegate void UpdateLabelSyncDelegate(Label label, string msg);
    public delegate void PanelUpdateDelegate(bool suspend);
    public delegate void UpdatePanelColorDelegate(Panel panel, int count);
    public delegate void UpdateACLabelDelegate(Label label, string str);
    public delegate void FillOutboxListViewDelegate(DataView view);
}

/*
 * Runs a single-instance named-pipe server on a background worker, taking one client at a time and
 * passing each client's decoded text to OnUpdateLog. Start creates the worker and token source
 * that Cancel later uses, so Cancel expects Start to have run first. Stopping needs both signals
 * in Cancel: the pending flag ends the loop between clients, and the token ends a wait for a
 * client.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace MailServerUi
{
    public class PipeLogListener
    {
        private BackgroundWorker worker;
        private CancellationTokenSource cancellation;

        public UpdateLogDelegate OnUpdateLog { get; set; } = null;

        public void Start()
        {
            cancellation = new CancellationTokenSource();
            CancellationToken token = cancellation.Token;
            worker = new BackgroundWorker
            {
                WorkerSupportsCancellation = true
            };
            worker.DoWork += new DoWorkEventHandler((sender, e) => {
                NamedPipeServerStream pipeServer = new NamedPipeServerStream("GalraNexMailServer", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                try
                {
                    BackgroundWorker backgroundWorker = (BackgroundWorker)sender;
                    while (!backgroundWorker.CancellationPending)
                    {
                        // Waiting with the token lets Cancel interrupt a blocked wait; that
                        // throws, ending the loop through the outer finally.
                        pipeServer.WaitForConnectionAsync(token).Wait(token);
                        try
                        {
                            Byte[] bytes = new Byte[512];
                            // Only one read per connection, so at most 512 bytes of each message
                            // reach the callback; zero bytes gives an empty string.
                            int nreceived = pipeServer.Read(bytes, 0, 512);
                            String result = Encoding.UTF8.GetString(bytes, 0, nreceived);
                            // Runs on the worker thread, so handlers that touch UI controls must
                            // marshal back themselves.
                            OnUpdateLog?.Invoke(this, result);
                        }
                        catch (Exception exc)
                        {
                            Debug.WriteLine("PipeListener - " + exc.Message);
                        }
                        finally
                        {
                            // Frees the one allowed pipe instance so the next wait can accept a
                            // new client, even after a failed read.
                            pipeServer.Disconnect();
                        }
                    }
                }
                finally
                {
                    pipeServer.Close();
                }
            });
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((sender, e) => {
                // DoWork never sets e.Cancel, so this branch is not reached; a stop through the
                // token arrives as e.Error.
                if (e.Cancelled)
                {
                    Debug.WriteLine("PipeListener - cancelled");
                }
                else if (e.Error != null)
                {
                    Debug.WriteLine("PipeListener - " + e.Error.Message);
                }
                else
                {
                    Debug.WriteLine("PipeListener - terminated");
                }
            });
            worker.RunWorkerAsync();
        }

        public void Cancel()
        {
            worker.CancelAsync();
            cancellation?.Cancel();
        }
    }
}

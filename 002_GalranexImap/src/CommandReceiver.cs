/*
 * Reads IMAP command lines from the stream in a loop and sets the shared commandEvent each time
 * one is ready, so the waiting caller can read ReceivedCommand and LiteralData. A line ending in a
 * {n} literal marker gets a continuation reply, and then n bytes are read as literal data. Cancel
 * wakes the loop through its own async event and stops further signalling.
 */
using Galranex.AbstractServices;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Galranex.Imap
{
    internal class CommandReceiver
    {
        private readonly StreamReader reader = null;
        private readonly StreamWriter writer = null;
        private readonly AutoResetEvent commandEvent = null;
        private readonly AsyncAutoResetEvent cancelEvent = null;
        /// <summary>
        /// Set by Cancel so that a read finishing at the same moment as the cancel is not reported
        /// as a command.
        /// </summary>
        private bool canceled = false;

        public string ReceivedCommand { get; private set; } = "";
        public string LiteralData { get; private set; } = "";

        public CommandReceiver(StreamReader reader, StreamWriter writer, AutoResetEvent commandEvent)
        {
            this.reader = reader;
            this.writer = writer;
            this.commandEvent = commandEvent;
            cancelEvent = new AsyncAutoResetEvent();
        }

        private async Task GetDataAsync()
        {
            ReceivedCommand = await reader.ReadLineAsync();
            await ProcessLiteralAsync(ReceivedCommand);
        }

        public void Cancel()
        {
            cancelEvent.Set();
            canceled = true;
        }

        private async Task WaitForStringAsync()
        {
            // Slot 0 holds the current line read and slot 1 the cancel wait; the cancel wait is
            // created once and reused across loop iterations.
            var tasks = new Task[2];
            while (true)
            {
                try
                {
                    tasks[0] = GetDataAsync();
                    if (tasks[1] == null)
                    {
                        tasks[1] = cancelEvent.WaitAsync();
                    }

                    var task = await Task.WhenAny(tasks);
                    // The command event is set only when the line read wins the race and no cancel
                    // has been requested; otherwise the loop ends.
                    if (task == tasks[0] && !canceled)
                    {
                        commandEvent.Set();
                    }
                    else
                    {
                        break;
                    }

                }
                catch
                {
                    // A failed read or a bad literal count lands here; the error text is handed to
                    // the consumer as if it were a command, and the loop keeps reading.
                    ReceivedCommand = "ERROR: Unable to read network string";
                    commandEvent.Set();
                }
            }
        }

        public void WaitForString()
        {
            // Blocks the calling thread until Cancel ends the loop.
            WaitForStringAsync().Wait();
        }

        private async Task ProcessLiteralAsync(string receivedCommand)
        {
            LiteralData = "";
            var parts = MailServer.Utils.StringUtils.SplitString(receivedCommand);
            if (parts.Count > 0)
            {
                int last = parts.Count - 1;
                string literalStr = parts[last];
                if (literalStr.StartsWith("{") && literalStr.EndsWith("}"))
                {
                    // For a last token of "{42}", count is 42; a token that does not parse yields
                    // -1 and throws, which WaitForStringAsync turns into an error command.
                    int count = MailServer.Utils.StringUtils.ToIntDef(MailServer.Utils.StringUtils.Unbracket(literalStr, "{", "}"), -1);
                    if (count == -1)
                    {
                        throw new Exception("Error parsing literal");
                    }

                    // The continuation line must be sent before reading, since the client waits
                    // for it before sending the literal bytes.
                    await writer.WriteLineAsync("+ Go ahead ...");
                    LiteralData = await ReceiveCountCharsAsync(count);
                    // Consumes the rest of the line that follows the literal bytes.
                    reader.ReadLine();
                }
            }
        }

        private async Task<string> ReceiveCountCharsAsync(int count)
        {
            int bufSize = 16384;
            byte[] buffer = new byte[bufSize];
            int bytesRead = 0;
            bool done = false;
            int total = 0;
            var sb = new StringBuilder();
            // One stateful decoder is kept across reads, so a multi-byte UTF-8 character split
            // between two chunks still decodes correctly.
            var decoder = Encoding.UTF8.GetDecoder();

            while (!done)
            {
                // Reads at most bufSize bytes per pass; for count 20000 the first read asks for
                // 16384 bytes and the second for 3616.
                int bytesToRead = count - total;
                if (bytesToRead > bufSize)
                {
                    bytesToRead = bufSize;
                }
                bytesRead = await reader.BaseStream.ReadAsync(buffer, 0, bytesToRead);
                // At end of stream the loop stops early and returns whatever was decoded so far.
                if (bytesRead == 0)
                {
                    break;
                }
                char[] chars = new char[decoder.GetCharCount(buffer, 0, bytesRead)];
                int charCount = decoder.GetChars(buffer, 0, bytesRead, chars, 0);
                sb.Append(chars, 0, charCount);
                total += bytesRead;
                done = total >= count;
            }

            string receivedString = MailServer.Utils.StringUtils.NormalizeText(sb.ToString());
            return receivedString;
        }
    }
}

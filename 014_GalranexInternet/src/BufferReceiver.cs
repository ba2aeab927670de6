/*
 * Blocks on one ReadBlock into the caller's buffer, then sets the shared AutoResetEvent so a
 * thread waiting on it wakes and reads CharsReceived; the event is set whether the read succeeds
 * or throws.
 */
using System.IO;
using System.Threading;


namespace Galranex.Internet
{
		public class BufferReceiver
		{
				private TextReader reader = null;
				private char[] receivedBuffer = null;
				private AutoResetEvent receivedEvent = null;
				private int charsReceived = 0;

				public char[] ReceivedBuffer
				{
						get
						{
								return receivedBuffer;
						}
				}
				public int CharsReceived
				{
						get
						{
								return charsReceived;
						}
				}


				public BufferReceiver(TextReader reader, char[] receivedBuffer, AutoResetEvent receivedEvent)
				{
						this.reader = reader;
						this.receivedBuffer = receivedBuffer;
						this.receivedEvent = receivedEvent;
				}

				public void WaitForBuffer()
				{
						try
						{
								charsReceived = reader.ReadBlock(receivedBuffer, 0, receivedBuffer.Length);
								receivedEvent.Set();
						}
						catch
						{
								// A value of -1 flags a read that threw, apart from 0, which
								// ReadBlock returns at end of input.
								charsReceived = -1;
								receivedEvent.Set();
						}
				}
		}
}

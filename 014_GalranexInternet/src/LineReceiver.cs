/*
 * Reads one line from a TextReader and then sets the shared AutoResetEvent, even when the read
 * throws, so a waiting thread wakes and can read ReceivedLine.
 */
using System.IO;
using System.Threading;


namespace Galranex.Internet
{
		public class LineReceiver
		{
				private TextReader reader = null;
				private string receivedLine = "";
				private AutoResetEvent receivedEvent = null;

				public string ReceivedLine
				{
						get
						{
								return receivedLine;
						}
				}

				public LineReceiver(TextReader reader, AutoResetEvent receivedEvent)	
				{
						this.reader = reader;
						this.receivedEvent = receivedEvent;
				}		
		
				public void WaitForLine()
				{
						try
						{
								// ReadLine returns null at end of input, so ReceivedLine can be
								// null.
								receivedLine = reader.ReadLine();
								receivedEvent.Set();
						}
						catch
						{
								receivedLine = "@#ERROR#@";
								receivedEvent.Set();
						}
				}
		}
}

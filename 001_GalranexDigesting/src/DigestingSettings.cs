/*
 * Holds the digest schedule (on/off switch, BCC address, delivery time of day and the day last
 * sent) and reads and writes it as XML. The monitor reloads it on every timer tick and saves it
 * when a run starts.
 */
using System;
using System.Xml.Serialization;
using System.IO;

namespace Galranex.Digesting
{
	[Serializable()]
	public class DigestingSettings
	{
		/// <summary>
		/// Static, so all Load and Save calls in the process take turns on the file.
		/// </summary>
		private static object lockObj = new object();
		bool enabled = false;
		string bccEmail = "";
		DateTime deliveryTime = DateTime.Today;
		/// <summary>
		/// Defaults to yesterday, so a fresh settings object counts as not yet sent today.
		/// </summary>
		DateTime lastSent = DateTime.Today.AddDays(-1);

		public bool Enabled
		{
			get	{ return enabled;}
			set	{ enabled = value;}
		}
		public string BccEmail
		{
			get	{ return bccEmail;}
			set	{ bccEmail = value;}
		}
		public DateTime DeliveryTime
		{
			get	{ return deliveryTime;}
			set	
			{
				deliveryTime = value;
				// Changing the delivery time clears the sent mark, so a new time can trigger a run
				// on the same day.
				lastSent = DateTime.Today.AddDays(-1);
			}
		}
		public DateTime LastSent
		{
			get	{ return lastSent;}
			set	{ lastSent = value;}
		}

		public override string ToString()
		{
			return String.Format("Enabled: {0}, BCCEmail: {1} DeliveryTime: {2} LastSent: {3}", enabled, bccEmail, deliveryTime, lastSent);
		}
		public static DigestingSettings Load(string fileName)
		{
			lock (lockObj)
			{
				// A missing file yields the defaults, which are disabled.
				if (File.Exists(fileName))
				{
					XmlSerializer serializer = new XmlSerializer(typeof(DigestingSettings));
					using (StreamReader rd = new StreamReader(fileName))
					{
						DigestingSettings setting = (DigestingSettings)serializer.Deserialize(rd);
						return setting;
					}
				}
				else
					return new DigestingSettings();
			}
		}
		public void Save(string fileName)
		{
			lock (lockObj)
			{
				XmlSerializer serializer = new XmlSerializer(typeof(DigestingSettings));
				using (StreamWriter rd = new StreamWriter(fileName))
				{
					serializer.Serialize(rd, this);
				}
			}
		}		
	}
}

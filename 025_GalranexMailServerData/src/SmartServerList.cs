using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace Galranex.MailServer.Data
{
	/// <summary>
	/// One relay entry. Weight is its relative share when GetRandomSmartServerRecord picks one.
	/// </summary>
	public class SmartServerRecord
	{
		public override string ToString()
		{
			return string.Format("{0}:{1}", this.Host, this.Port);
		}

		public string Host { get; set; } = "";
		public int Port { get; set; } = 25;
		public string UserName { get; set; } = "";
		public string Password { get; set; } = "";
		public int Weight { get; set; } = 1;

		public SmartServerRecord()
		{
		}

		public SmartServerRecord(
		  string host,
		  int port,
		  string userName,
		  string password,
		  int weight)
		{
			this.Host = host;
			this.Port = port;
			this.UserName = userName;
			this.Password = password;
			this.Weight = weight;
		}
	}

	public class SmartServerRecordList : List<SmartServerRecord>
	{
		/// <summary>
		/// Weighted random pick. With weights 1 and 3 the total is 4; Next(4) gives 0 for the first
		/// record and 1 to 3 for the second, so the second is picked 75% of the time. Zero-weight
		/// records are never picked. An empty list gives Next(0), which returns 0, so the method
		/// returns null. A negative total makes Next throw.
		/// </summary>
		public SmartServerRecord GetRandomSmartServerRecord()
		{
			int totalWeight = 0;
			foreach (SmartServerRecord smartServerRecord in this)
				totalWeight += smartServerRecord.Weight;
			int randomValue = new Random().Next(totalWeight);
			Debug.WriteLine(randomValue.ToString());
			int cumulativeWeight = 0;
			foreach (SmartServerRecord smartServerRecord in this)
			{
				cumulativeWeight += smartServerRecord.Weight;
				if (randomValue < cumulativeWeight)
					return smartServerRecord;
			}
			return null;
		}

		public void Load(string fileName)
		{
			// The list is cleared first, so a missing file or a missing root element leaves it
			// empty.
			this.Clear();
			if (!File.Exists(fileName))
				return;
			XmlDocument xmlDocument = new XmlDocument();
			// Without a resolver, no external DTDs or entities are fetched while loading.
			xmlDocument.XmlResolver = null;
			xmlDocument.Load(fileName);
			XmlNode rootNode = xmlDocument.SelectSingleNode("SmartServerList");
			if (rootNode == null)
				return;
			// Every child of the root is read as a server, whatever its element name. Missing
			// elements keep their defaults. A non-numeric Port or Weight throws FormatException
			// and leaves the records added so far in the list.
			foreach (XmlNode serverNode in rootNode.ChildNodes)
			{
				SmartServerRecord record = new SmartServerRecord();
				XmlNode hostNode = serverNode.SelectSingleNode("Host");
				if (hostNode != null)
					record.Host = hostNode.InnerText;
				XmlNode portNode = serverNode.SelectSingleNode("Port");
				if (portNode != null)
					record.Port = Convert.ToInt32(portNode.InnerText);
				XmlNode userNameNode = serverNode.SelectSingleNode("UserName");
				if (userNameNode != null)
					record.UserName = userNameNode.InnerText;
				XmlNode passwordNode = serverNode.SelectSingleNode("Password");
				if (passwordNode != null)
					record.Password = passwordNode.InnerText;
				XmlNode weightNode = serverNode.SelectSingleNode("Weight");
				if (weightNode != null)
					record.Weight = Convert.ToInt32(weightNode.InnerText);
				this.Add(record);
			}
		}

		/// <summary>
		/// Writes the same layout that Load reads. Passwords are written exactly as held in each
		/// record.
		/// </summary>
		public void Save(string fileName)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.IndentChars = "    ";
			// An existing file is overwritten.
			using (XmlWriter xmlWriter = XmlWriter.Create(fileName, settings))
			{
				xmlWriter.WriteStartElement("SmartServerList");
				foreach (SmartServerRecord smartServerRecord in this)
				{
					xmlWriter.WriteStartElement("SmartServer");
					xmlWriter.WriteElementString("Host", smartServerRecord.Host);
					xmlWriter.WriteElementString("Port", smartServerRecord.Port.ToString());
					xmlWriter.WriteElementString("UserName", smartServerRecord.UserName);
					xmlWriter.WriteElementString("Password", smartServerRecord.Password);
					xmlWriter.WriteElementString("Weight", smartServerRecord.Weight.ToString());
					xmlWriter.WriteEndElement();
				}
				xmlWriter.WriteEndElement();
			}
		}
	}
}

/*
 * A list of digest records kept as one XML file. Load gives an empty list when the file is
 * missing, so callers need no existence check, and Save overwrites the whole file.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace Galranex.Digesting
{
	[Serializable()]
	public class DigestRecordList : List<DigestRecord>
	{
		public static DigestRecordList Load(string fileName)
		{
			if (File.Exists(fileName))
			{
				XmlSerializer serializer = new XmlSerializer(typeof(DigestRecordList));
				using (StreamReader rd = new StreamReader(fileName))
				{
					DigestRecordList setting = (DigestRecordList)serializer.Deserialize(rd);
					return setting;
				}
			}
			else
				return new DigestRecordList();
		}
		public void Save(string fileName)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(DigestRecordList));
			using (StreamWriter rd = new StreamWriter(fileName))
			{
				serializer.Serialize(rd, this);
			}
		}

	}
}

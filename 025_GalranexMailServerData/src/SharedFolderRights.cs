/*
 * Keeps the rights records for one shared folder as a list that is loaded from and saved to an
 * AccessRights.xml file inside that folder. Callers change records with AddRightsRecord or
 * UpdateRights and then call Save; lookups go by user record number through GetIndex. The static
 * helpers walk a folder tree recursively. They either remove one user from every folder's file or
 * drop records whose users no longer exist in the database, saving each file they change. A file
 * in which no user holds any right is deleted on save instead of written.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;

using Galranex.MailServer.Settings;

namespace Galranex.MailServer.Data
{
	public class SharedFolderRights : List<RightsRecord>
	{
		private readonly string folderName;

		public SharedFolderRights(string folderName)
		{
			this.folderName = folderName;
		}

		/// <summary>
		/// Subscribed does not count, so a record holding only that flag counts as having no
		/// rights.
		/// </summary>
		public int CountUsersWithAnyRights()
		{
			int count = 0;
			foreach (RightsRecord rr in this)
			{
				if
				(
					rr.ListRight ||
					rr.ReadRight ||
					rr.WriteRight ||
					rr.DeleteRight
				)
				{ count++; }
			}

			return count;
		}

		public void Load()
		{
			// Clears first, so a missing file or missing root element leaves the list empty
			// instead of keeping old records.
			Clear();

			string fileName = Path.Combine(folderName, "AccessRights.xml");

			if (File.Exists(fileName))
			{
				XmlDocument doc = new XmlDocument();
				// A null resolver stops the loader from fetching external resources such as DTDs.
				doc.XmlResolver = null;
				doc.Load(fileName);

				var node = doc.SelectSingleNode("AccessRights");
				if (node == null)
				{
					return;
				}
				foreach (XmlNode n in node.ChildNodes)
				{
					int userRecNo = -1;
					XmlNode n2 = n.SelectSingleNode("UserRecNo");
					if (n2 != null)
					{ userRecNo = System.Convert.ToInt32(n2.InnerText); }

					// Entries without a UserRecNo element are skipped, and a missing flag element
					// leaves that flag false.
					if (userRecNo != -1)
					{
						RightsRecord rrec = new RightsRecord(userRecNo);

						n2 = n.SelectSingleNode("ListRight");
						if (n2 != null)
						{ rrec.ListRight = System.Convert.ToBoolean(n2.InnerText); }

						n2 = n.SelectSingleNode("ReadRight");
						if (n2 != null)
						{ rrec.ReadRight = System.Convert.ToBoolean(n2.InnerText); }

						n2 = n.SelectSingleNode("WriteRight");
						if (n2 != null)
						{ rrec.WriteRight = System.Convert.ToBoolean(n2.InnerText); }

						n2 = n.SelectSingleNode("DeleteRight");
						if (n2 != null)
						{ rrec.DeleteRight = System.Convert.ToBoolean(n2.InnerText); }

						n2 = n.SelectSingleNode("Subscribed");
						if (n2 != null)
						{ rrec.Subscribed = System.Convert.ToBoolean(n2.InnerText); }

						Add(rrec);
					}
				}
			}
		}

		public void Save()
		{
			string fileName = Path.Combine(folderName, "AccessRights.xml");

			// When no user holds a right, an existing file is deleted and nothing is written. If
			// no file exists, the current records are still written out.
			if (CountUsersWithAnyRights() == 0)
			{
				if (File.Exists(fileName))
				{
					File.Delete(fileName);
					return;
				}
			}

			XmlWriterSettings ws = new XmlWriterSettings();
			ws.Indent = true;
			ws.IndentChars = "    ";
			using (XmlWriter writer = XmlWriter.Create(fileName, ws))
			{
				writer.WriteStartElement("AccessRights");

				foreach (RightsRecord rr in this)
				{
					writer.WriteStartElement("RightRecord");

					// Booleans are written as True or False, which Load reads back through
					// Convert.ToBoolean.
					writer.WriteElementString("UserRecNo", rr.UserRecNo.ToString());
					writer.WriteElementString("ListRight", rr.ListRight.ToString());
					writer.WriteElementString("ReadRight", rr.ReadRight.ToString());
					writer.WriteElementString("WriteRight", rr.WriteRight.ToString());
					writer.WriteElementString("DeleteRight", rr.DeleteRight.ToString());
					writer.WriteElementString("Subscribed", rr.Subscribed.ToString());

					writer.WriteEndElement();
				}

				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// An unknown user gets a fresh record with no rights, and that record is not added to the
		/// list.
		/// </summary>
		public RightsRecord GetRightsRecord(int userRecNo)
		{
			foreach (RightsRecord rr in this)
			{
				if (userRecNo == rr.UserRecNo)
				{ return rr; }
			}

			return new RightsRecord(userRecNo);
		}

		public void RemoveUser(int userRecNo)
		{
			// Reloads from disk first, which discards unsaved changes in memory. The file is
			// rewritten only when the user was found.
			Load();
			int index = GetIndex(userRecNo);
			if (index > -1)
			{
				RemoveAt(index);
				Save();
			}
		}

		/// <summary>
		/// Subfolders are handled before the folder itself, and each folder gets its own instance
		/// that reads its own file.
		/// </summary>
		private static void RemoveUserFromSharedFolder(string folderName, int userRecNo)
		{
			string[] folders = Directory.GetDirectories(folderName);

			foreach (string f in folders)
			{
				RemoveUserFromSharedFolder(f, userRecNo);
			}

			SharedFolderRights sfr = new SharedFolderRights(folderName);

			sfr.RemoveUser(userRecNo);
		}

		public static void RemoveUserFromSharedFolders(int userRecNo)
		{
			// Starts from the children of the configured shared root, so the root's own rights
			// file is not touched.
			XmlServerSettings settings = new XmlServerSettings(true);

			string[] folders = Directory.GetDirectories(settings.SharedPath);
			foreach (string f in folders)
			{
				RemoveUserFromSharedFolder(f, userRecNo);
			}
		}

		private static void CleanUpSharedFolder(string connString, string folderName, List<int> removedUsers )
		{
			SharedFolderRights sfr = new SharedFolderRights(folderName);
			sfr.Load();    

			List<int> recordsToBeRemoved = new List<int>();

			// Positions are collected in ascending order and then removed from the end, so earlier
			// indices stay valid. For example, positions 1 and 3 are removed as 3, then 1.
			for (int recNo = 0; recNo < sfr.Count; recNo++)
			{
				RightsRecord rr = sfr[recNo];
				if (!Users.UserExists(connString, rr.UserRecNo))
				{
					recordsToBeRemoved.Add(recNo);
				}
			}


			bool changed = false;
			for (int deleteRecStart = recordsToBeRemoved.Count - 1; deleteRecStart >= 0; deleteRecStart--)
			{
				int rightsIndex = recordsToBeRemoved[deleteRecStart];
				int removedUserRecNo = sfr[rightsIndex].UserRecNo;
				sfr.RemoveAt(rightsIndex);
				// The shared list counts each removed user once across the whole tree, even when
				// that user appears in many folders.
				if( removedUsers.IndexOf(removedUserRecNo) == -1 )
				{
					removedUsers.Add(removedUserRecNo);
				}

				changed = true;
			}

			// The file is rewritten only when something was removed.
			if (changed)
			{
				sfr.Save();
			}

			// now process the child folders
			string[] subFolders = Directory.GetDirectories(folderName);
			foreach (string subFolder in subFolders)
			{
				CleanUpSharedFolder(connString, subFolder, removedUsers);
			}
		}

		/// <summary>
		/// Returns the number of distinct user record numbers dropped, not the number of records
		/// removed.
		/// </summary>
		public static int CleanUpSharedFolderRights(string folderName)
		{
			List<int> removedUsers = new List<int>();
			XmlServerSettings serverSettings = new XmlServerSettings(true);

			CleanUpSharedFolder(serverSettings.ConnectionString, folderName, removedUsers);

			return removedUsers.Count;
		}

		public int GetIndex(int userRecNo)
		{
			for (int i = 0; i < Count; i++)
			{
				RightsRecord rr = base[i];
				if (userRecNo == rr.UserRecNo)
				{ return i; }
			}

			return -1;
		}

		public void AddRightsRecord(int userRecNo, bool listRight, bool readRight, bool writeRight, bool deleteRight)
		{
			// An existing record gets its four rights overwritten in place, and its Subscribed
			// flag is kept.
			int i = GetIndex(userRecNo);
			if (i != -1)
			{
				RightsRecord rr = base[i];
				rr.ListRight = listRight;
				rr.ReadRight = readRight;
				rr.WriteRight = writeRight;
				rr.DeleteRight = deleteRight;
			}
			else
			{
				RightsRecord rr = new RightsRecord(userRecNo);
				rr.ListRight = listRight;
				rr.ReadRight = readRight;
				rr.WriteRight = writeRight;
				rr.DeleteRight = deleteRight;

				Add(rr);
			}
		}

		public void UpdateRights(RightsRecord rightsRecord)
		{
			int index = GetIndex(rightsRecord.UserRecNo);
			if (index == -1)
			{
				Add(rightsRecord);
			}
			else
			{
				// Replaces the whole record object, Subscribed included.
				base[index] = rightsRecord;
			}
		}

		public static void CopyRights(string sourceFolder, string destFolder)
		{
			string fileSource = Path.Combine(sourceFolder, "AccessRights.xml");
			string fileDest = Path.Combine(destFolder, "AccessRights.xml");

			// Overwrites the destination's rights file; when the source has none, the
			// destination's file is left as it is.
			if (File.Exists(fileSource))
			{
				File.Copy(fileSource, fileDest, true);
			}
		}
	}
}

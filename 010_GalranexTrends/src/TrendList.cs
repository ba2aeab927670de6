using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace Galranex.Trends
{
  /// <summary>
  /// Represents a list of trends.
  /// </summary>
  public class TrendList : List<TrendRecord>
  {
    /// <summary>
    /// May stay null; Eligible then applies only the built-in word list.
    /// </summary>
    List<string> exclusions = null;

    /// <summary>
    /// Excluded words.
    /// </summary>
    public List<string> Exclusions
    {
      get { return exclusions; }
      set { exclusions = value; }
    }

    /// <summary>
    /// Determines the index of a word contained in the list.
    /// </summary>
    /// <param name="word">Word</param>
    /// <returns>Index</returns>
    int IndexOfWord(string word)
    {
      for (int t = 0; t < this.Count; t++)
      {
        // Matching ignores case, so "Data" and "data" share one record, which keeps the casing
        // first registered.
        if (word.ToLower() == this[t].Data.ToLower())
          return t;
      }

      return -1;
    }

    /// <summary>
    /// Registers a word in the list.
    /// </summary>
    /// <param name="word">Word</param>
    public void RegisterWord(string word)
    {
      // Trimming first lets eligibility, lookup and storage all see the same text.
      word = word.Trim();
      if (Utils.Eligible(word, exclusions))
      {
        int index = IndexOfWord(word);

        if (index == -1)
          this.Add(new TrendRecord(word));
        else
          this[index].Weight = this[index].Weight + 1;
      }
    }

    /// <summary>
    /// Unregisters a word in the list.
    /// </summary>
    /// <param name="word">Word</param>
    public void UnregisterWord(string word)
    {
      word = word.Trim();

      int index = IndexOfWord(word);

      if (index > -1)
      {
        int weight = this[index].Weight;

        // Only a weight of exactly 1 removes the record; any other weight is lowered by one.
        if (weight == 1)
          this.RemoveAt(index);
        else
          this[index].Weight = this[index].Weight - 1;
      }
    }

    /// <summary>
    /// Sorts the trend list.
    /// </summary>
    public void SortList()
    {
      // Highest weight first. List.Sort is not stable, so records of equal weight may change
      // order.
      this.Sort(new TrendsComparer());
    }

    /// <summary>
    /// Saves the trend list to an XML file.
    /// </summary>
    /// <param name="fileName">Filename.</param>
    public void SaveToFile(string fileName)
    {
      XmlWriterSettings settings = new XmlWriterSettings();
      settings.Indent = true;
      settings.IndentChars = "    ";

      using (XmlWriter writer = XmlWriter.Create(fileName, settings))
      {
        writer.WriteStartElement("TrendList");

        foreach (TrendRecord trend in this)
        {
          writer.WriteStartElement("Item");
          writer.WriteElementString("Data", trend.Data);
          writer.WriteElementString("Weight", trend.Weight.ToString());
          writer.WriteEndElement();
        }

        writer.WriteEndElement();
      }
    }

    /// <summary>
    /// Loads a trend list from an XML file.
    /// </summary>
    /// <param name="fileName">Filename.</param>
    public void LoadFromFile(string fileName)
    {
      // Cleared before the existence check, so a missing file leaves the list empty.
      this.Clear();

      if (!File.Exists(fileName))
        return;

      string data;
      int weight;

      XmlDocument doc = new XmlDocument();
      // Stops the document from fetching external resources such as a DTD.
      doc.XmlResolver = null;
      doc.Load(fileName);
      XmlNode root;
      XmlNode node;
      root = doc.SelectSingleNode("TrendList");

      if (root != null)
      {
        foreach (XmlNode item in root.ChildNodes)
        {
          data = "";
          weight = 0;

          node = item.SelectSingleNode("Data");

          if (node != null)
            data = node.InnerText;

          node = item.SelectSingleNode("Weight");
          if (node != null)
            weight = System.Convert.ToInt32(node.InnerText);

          // Items without Data are skipped; loaded entries bypass Eligible and duplicates are not
          // merged.
          if (data != "")
          {
            TrendRecord tr = new TrendRecord(data, weight);
            this.Add(tr);
          }
        }
      }
    }
  }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Galranex.Trends
{
  /// <summary>
  /// Contains various utilities.
  /// </summary>
  public class Utils
  {
    /// <summary>
    /// Strips down HTML.
    /// </summary>
    /// <param name="data">Data</param>
    /// <returns>String</returns>
    public static string StripDownHtml(string data)
    {
      // Tags go first so the gaps they leave are collapsed too: "a <b>x</b> , y" becomes "a x y".
      return RemoveExtraWhiteSpaces(RemoveTags(data));
    }

    /// <summary>
    /// Removes HTML tags.
    /// </summary>
    /// <param name="data">Data</param>
    /// <returns>String</returns>
    public static string RemoveTags(string data)
    {
      bool tag = false;
      StringBuilder result = new StringBuilder();

      foreach (char c in data)
      {
        // Nesting is not tracked; text after an unmatched '<' is dropped, and '<' and '>' never
        // reach the output.
        if (c == '<')
          tag = true;
        else if (c == '>')
          tag = false;
        else if (!tag)
          result.Append(c);
      }

      return result.ToString();
    }

    /// <summary>
    /// Removes multiple, consecutive white spaces.
    /// </summary>
    /// <param name="data">Data</param>
    /// <returns>String</returns>
    public static string RemoveExtraWhiteSpaces(string data)
    {
      // Punctuation counts as a separator, so "one, two." becomes "one two " with the trailing
      // space kept.
      string whitespaces = " \r\n\t,:;.";
      bool space = false;
      StringBuilder result = new StringBuilder();

      foreach (char c in data)
      {
        if (whitespaces.Contains(c.ToString()))
        {
          if (space == false)
          {
            result.Append(" ");
            space = true;
          }
        }
        else
        {
          result.Append(c);
          if (space == true)
            space = false;
        }
      }

      return result.ToString();
    }

    /// <summary>
    /// Truncates a trend list.
    /// </summary>
    /// <param name="trendList">Trend list.</param>
    /// <param name="count">Number of items to keep.</param>
    /// <returns>Trend list.</returns>
    static TrendList TruncateTrendList(TrendList trendList, int count)
    {
      TrendList result = new TrendList();
      foreach (TrendRecord tr in trendList)
      {
        // Input must already be sorted by descending weight: copying stops at count or at the
        // first weight-1 record, so singletons are never kept.
        if (result.Count >= count || tr.Weight == 1)
        {
          break;
        }
        result.Add(tr);
      }

      return result;
    }

    /// <summary>
    /// Set of words to be excluded for identifying trends.
    /// </summary>
    static string[] wordsToExclude = new string[] 
    { 
      "the",
      "and",
      "end",
      "else",
      "about",
      "our",
      "this",
      "for",
      "you",
      "thank",
      "your",
      "are",
      "have",
      "has",
      "not",
      "was",
      "will",
      "some",
      "with",
      "but",
      "also",
      "too",
      "would",
      "however",
      "can",
      "more",
      "they"
    };

    /// <summary>
    /// Indicates if a word is contained within the words to exclude.
    /// </summary>
    /// <param name="word">Word</param>
    /// <returns>It returns true if the word is found; false otherwise</returns>
    static bool InWordsToExclude(string word)
    {
      foreach (string s in wordsToExclude)
      {
        // Case-insensitive, so the lowercase entries match any casing.
        if (String.Compare(word, s, true) == 0)
          return true;
      }

      return false;
    }

    /// <summary>
    /// Threshold used to remove words that meet a certain criteria.
    /// </summary>
    public static int Threshold = 1;

    /// <summary>
    /// Indicates if a word is eligible to be stored for trend analysis.
    /// </summary>
    /// <param name="word">Word</param>
    /// <param name="exclusions">Exclusions</param>
    /// <returns>Boolean result</returns>
    public static bool Eligible(string word, List<string> exclusions)
    {
      // Character checks run on the original text; '&' rejects only at the start.
      if (word.Contains("_"))
        return false;
      else if (word.Contains("//"))
        return false;
      else if (word.Contains("\""))
        return false;
      else if (word.Contains("\\"))
        return false;
      else if (word.StartsWith("&"))
        return false;
      else if (word.Contains("="))
        return false;
      else if (word.Contains("#"))
        return false;
      else
      {
        // List.Contains is case-sensitive, so caller exclusions match only when written in
        // lowercase.
        word = word.ToLower();

        if (InWordsToExclude(word))
          return false;
        else if (exclusions != null && exclusions.Contains(word))
          return false;
        else
          return true;
      }
    }

    /// <summary>
    /// Removes ineligible words from a list.
    /// </summary>
    /// <param name="words">List of words</param>
    /// <param name="exclusions">Exclusions</param>
    /// <returns>List with eligible words</returns>
    static List<string> RemoveIneligible(List<string> words, List<string> exclusions)
    {
      List<string> result = new List<string>();

      foreach (string s in words)
      {
        if (Eligible(s, exclusions))
          result.Add(s);
      }

      return result;
    }

    /// <summary>
    /// Returns a string composed by X's with a specified length.
    /// </summary>
    /// <param name="len">Length</param>
    /// <returns>String</returns>
    static string FillChar(int len)
    {
      StringBuilder sb = new StringBuilder();

      for (int t = 0; t < len; t++)
        sb.Append('X');

      return sb.ToString();
    }

    /// <summary>
    /// Gets a list of trends.
    /// </summary>
    /// <param name="data">Data</param>
    /// <param name="numWords">Number of words to consider</param>
    /// <param name="count">Items to keep</param>
    /// <param name="exclusions">Exclusions</param>
    /// <returns>Trend list</returns>
    public static TrendList GetMultipletTrendList(
      string data, 
      int numWords, 
      int count, 
      List<string> exclusions)
    {
      // Splits only on spaces, so other separators must already be spaces, as StripDownHtml leaves
      // them. Ineligible words are dropped before phrases are formed, so their neighbours become
      // adjacent.
      List<string> a =
        RemoveIneligible(
          new List<string>(data.Split(new char[] { ' ' },
          StringSplitOptions.RemoveEmptyEntries)),
        exclusions);

      TrendList result = new TrendList();
      result.Exclusions = exclusions;

      StringBuilder res = new StringBuilder();

      foreach (string s in a)
      {
        res.Append(s + " ");
      }

      int k;
      string t;
      for (k = 0; k < a.Count - numWords; k++)
      {
        t = "";

        for (int w = 0; w < numWords; w++)
          t = t + " " + a[k + w];

        t = t.Trim().ToLower();

        // Single words of up to three characters are skipped; phrases of two or more words are
        // always kept.
        if (!(numWords == 1 && t.Length <= 3))
        {
          StringBuilder p = new StringBuilder(res.ToString().ToLower());

          int index = p.ToString().IndexOf(t);
          while (index > -1)
          {
            result.RegisterWord(t);
            // Replace masks every occurrence at once, so the loop registers t at most once per
            // window; a phrase's weight is the number of windows that yield it.
            p.Replace(t, FillChar(t.Length));
            index = p.ToString().IndexOf(t);
          }
        }
      }

      // Sorting must precede truncation, which keeps a prefix.
      result.SortList();

      // Any negative count returns the whole list, weight-1 records included.
      if (count > -1)
        return TruncateTrendList(result, count);
      else
        return result;
    }

    /// <summary>
    /// Consolidates trends, removing redundancy and popping out relevant discrete trends.
    /// </summary>
    /// <param name="data">Data</param>
    /// <param name="count">Items to keep</param>
    /// <param name="exclusions">Exclusions</param>
    /// <returns>Trend list</returns>
    public static TrendList ConsolidateTrends(
      string data, 
      int count, 
      List<string> exclusions)
    {
      TrendList singleTrends = GetMultipletTrendList(data, 1, -1, exclusions);
      TrendList doubleTrends = GetMultipletTrendList(data, 2, -1, exclusions);
      TrendList tripleTrends = GetMultipletTrendList(data, 3, -1, exclusions);


      foreach (TrendRecord tr in doubleTrends)
      {
        // Only phrases seen more than Threshold times absorb their words.
        if (tr.Weight > Utils.Threshold)
        {
          string[] terms = tr.Data.Split(new char[] { ' ' });
          if (terms.Length == 2)
          {
            foreach (string k in terms)
            {
              // Each repeated pair lowers each of its words by one, not by the pair's weight:
              // "data mining" of weight 3 takes "data" from 5 to 4.
              singleTrends.UnregisterWord(k);
            }
          }
        }
      }

      foreach (TrendRecord tr in tripleTrends)
      {
        if (tr.Weight > Utils.Threshold)
        {
          string[] terms = tr.Data.Split(new char[] { ' ' });
          if (terms.Length == 3)
          {
            foreach (string k in terms)
            {
              singleTrends.UnregisterWord(k);
            }
          }
        }
      }

      // Pairs are reduced in a separate pass over tripleTrends, since changing doubleTrends inside
      // its own foreach would throw; the pass above has already used unreduced pair weights.
      foreach (TrendRecord tr in tripleTrends)
      {
        if (tr.Weight > Utils.Threshold)
        {
          string[] terms = tr.Data.Split(new char[] { ' ' });

          if (terms.Length == 3)
          {
            string comp = terms[0] + " " + terms[1];
            doubleTrends.UnregisterWord(comp);
            comp = terms[1] + " " + terms[2];
            doubleTrends.UnregisterWord(comp);
          }
        }
      }

      TrendList result = new TrendList();
      result.AddRange(singleTrends);
      result.AddRange(doubleTrends);
      result.AddRange(tripleTrends);

      // The concatenated lists are unordered, so they are resorted before truncating.
      result.SortList();

      if (count > -1)
        return TruncateTrendList(result, count);
      else
        return result;
    }
  }
}

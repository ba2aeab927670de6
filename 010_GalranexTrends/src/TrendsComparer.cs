using System;
using System.Collections.Generic;

namespace Galranex.Trends
{
  /// <summary>
  /// Class for sorting TrendRecord.
  /// </summary>
  public class TrendsComparer : IComparer<TrendRecord>
  {
    /// <summary>
    /// Compares two TrendRecord.
    /// </summary>
    /// <param name="tr1">First object.</param>
    /// <param name="tr2">Second object.</param>
    /// <returns>Comparison result.</returns>
    public int Compare(TrendRecord tr1, TrendRecord tr2)
    {
      // Higher weight sorts first; equal weights return 0, leaving their relative order to the
      // sort.
      if (tr1.Weight < tr2.Weight)
        return 1;
      else if (tr1.Weight > tr2.Weight)
        return -1;
      else
        return 0;
    }
  }
}

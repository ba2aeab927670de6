namespace Galranex.Trends
{
  /// <summary>
  /// Represents a trend.
  /// </summary>
  public class TrendRecord
  {
    string data;

    /// <summary>
    /// Data of the trend.
    /// </summary>
    public string Data
    {
      get { return data; }
      set { data = value; }
    }

    int weight;

    /// <summary>
    /// Weight of the trend.
    /// </summary>
    public int Weight
    {
      get { return weight; }
      set { weight = value; }
    }

    /// <summary>
    /// Constructor specifying the weight.
    /// </summary>
    /// <param name="data">Data.</param>
    /// <param name="weight">Weight.</param>
    public TrendRecord(string data, int weight)
    {
      // The weight is stored as given; LoadFromFile may pass 0.
      this.data = data;
      this.weight = weight;
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="data">Data.</param>
    public TrendRecord(string data)
    {
      this.data = data;
      // A new record counts one occurrence; RegisterWord relies on this when it adds a word.
      this.weight = 1;
    }
  }
}

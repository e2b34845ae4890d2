/*
 * Holds one dated price and volume record, parsed from a semicolon-separated text line.
 */
using System;
using System.Globalization;

namespace OptL
{
  public class LevelVolumes
  {
    public DateTime Date;
    public decimal Price;
    public int Volume;
    /// <summary>
    /// Uses only the first three fields, so "2020-01-02;101.5;300" parses with '.' as decimal point
    /// regardless of machine culture; fewer fields throw, extra fields are ignored.
    /// </summary>
    public static LevelVolumes Parse(string line)
    {
      var c = CultureInfo.InvariantCulture;
      string[] d = line.Split(';');
      return new LevelVolumes
      {
        Date  = DateTime.Parse(d[0], c),
        Price = decimal.Parse(d[1], c),
        Volume = int.Parse(d[2], c)
      };
    }
  }
}

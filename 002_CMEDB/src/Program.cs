using System;
using System.IO;

namespace CMEDB
{
    /// <summary>
    /// Writes one bulletin section PDF as CSV: CMEDB &lt;section.pdf&gt; [&lt;output mask&gt;].
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Contract months as the bulletin writes them.
        /// </summary>
        public static readonly string[] DBMonth = { "JAN", "FEB", "MAR", "APR", "MAY", "JUN", "JUL", "AUG", "SEP", "OCT", "NOV", "DEC" };

        /// <summary>
        /// The first day of the contract month, for example "JUN", "14" gives 2014-06-01.
        /// </summary>
        public static DateTime ParseContractDate(string month, string yy)
        {
            DateTime date;
            if (!TryParseContractDate(month, yy, out date))
                throw new FormatException("Unknown contract date " + month + yy);
            return date;
        }

        public static bool TryParseContractDate(string month, string yy, out DateTime date)
        {
            int m = Array.IndexOf(DBMonth, month);
            int y;
            date = DateTime.MinValue;
            if (m == -1 || yy.Length != 2 || !int.TryParse(yy, out y))
                return false;
            date = new DateTime(2000 + y, m + 1, 1);
            return true;
        }

        /// <summary>
        /// Without a mask the CSV goes to standard output. With one it is written, once the parse
        /// is done, to the file that the mask names, e.g. Section{0:00}_{1:yyyyMMdd}_{2}.csv.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: CMEDB <section.pdf> [<output mask>]");
                return 1;
            }
            TextWriter output = args.Length > 1 ? new StringWriter() : Console.Out;
            CSVListener listener = new CSVListener(output, args[0]);
            try
            {
                new CMEDBParser().Parse(args[0], listener);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 2;
            }
            output.Flush();
            if (args.Length > 1)
                File.WriteAllText(listener.FillMask(args[1]), output.ToString());
            return 0;
        }
    }
}

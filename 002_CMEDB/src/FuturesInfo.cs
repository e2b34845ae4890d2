using System;
using System.Collections.Generic;
using System.Text;

namespace CMEDB
{
    /// <summary>
    /// One futures row of a bulletin section. Prices are kept as the bulletin prints them;
    /// volumes and open interest are numbers, so CSVListener can sum them.
    /// </summary>
    public class FuturesInfo
    {
        const string csvString = "\"{0}\"";

        /// <summary>
        /// The column of SplitFut's list that holds each value, in the order of ToString from the
        /// open range on; -1 where the layout has no such column.
        /// </summary>
        static readonly int[] currencyColumns = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13 };
        static readonly int[] goldFutColumns = { 1, 2, 3, 4, 5, 6, -1, -1, 9, 11, 12, 7, 8 };

        public string Name { get; set; }
        public DateTime ContractDate { get; set; }
        public string OpenRangeStart { get; set; }
        public string OpenRangeEnd { get; set; }
        public string High { get; set; }
        public string Low { get; set; }
        public string ClosingRangeStart { get; set; }
        public string ClosingRangeEnd { get; set; }
        public string SettPrice { get; set; }
        public string PtChge { get; set; }
        public string Reciprocal { get; set; }
        public int RthVolume { get; set; }
        public int GlobexVolume { get; set; }
        public int OpenInterest { get; set; }
        public int OpenInterestChange { get; set; }
        public string ContractHigh { get; set; }
        public string ContractLow { get; set; }

        /// <summary>
        /// Reads a row such as "JUN14 1.6810/1.6815 ... 1200 34000 +120", split on the format's
        /// futures ruler. GOLDFUT has its own layout, with no RTH volume and no reciprocal.
        /// </summary>
        public static FuturesInfo Parse(string comod, string line, DBPDFFormatInfo formatInfo)
        {
            List<string> parts = formatInfo.SplitFut(line, comod);
            int[] columns = formatInfo is GOLDFUT_DBPDFFormatInfo ? goldFutColumns : currencyColumns;
            Func<int, string> col = i => (columns[i] >= 0 && columns[i] < parts.Count) ? parts[columns[i]].Trim() : "";

            FuturesInfo fi = new FuturesInfo();
            fi.Name = comod;
            fi.ContractDate = Program.ParseContractDate(parts[0].Substring(0, 3), parts[0].Substring(3, 2));
            string[] range = col(0).Split('/');
            fi.OpenRangeStart = range[0];
            fi.OpenRangeEnd = range.Length > 1 ? range[1] : "";
            fi.High = col(1);
            fi.Low = col(2);
            range = col(3).Split('/');
            fi.ClosingRangeStart = range[0];
            fi.ClosingRangeEnd = range.Length > 1 ? range[1] : "";
            fi.SettPrice = col(4);
            fi.PtChge = col(5);
            fi.Reciprocal = col(6);
            fi.RthVolume = ParseInt(col(7));
            fi.GlobexVolume = ParseInt(col(8));
            fi.OpenInterest = ParseInt(col(9));
            fi.OpenInterestChange = ParseInt(col(10));
            fi.ContractHigh = col(11);
            fi.ContractLow = col(12);
            return fi;
        }

        /// <summary>
        /// An empty column is 0; a change such as "+ 120" or "- 15" loses its inner space.
        /// </summary>
        static int ParseInt(string text)
        {
            return text.Length == 0 ? 0 : int.Parse(text.Replace(" ", ""));
        }

        /// <summary>
        /// One row in the order of CSVListener.WriteFutHeader: name, month and year quoted, an
        /// empty strike column, then the fifteen values.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sbr = new StringBuilder();
            sbr.Append(string.Format(csvString + ";", Name));
            sbr.Append(string.Format(csvString + ";", ContractDate.Month));
            sbr.Append(string.Format(csvString + ";", ContractDate.Year));
            sbr.Append(";");
            foreach (object value in new object[] { OpenRangeStart, OpenRangeEnd, High, Low, ClosingRangeStart, ClosingRangeEnd,
                SettPrice, PtChge, Reciprocal, RthVolume, GlobexVolume, OpenInterest, OpenInterestChange, ContractHigh, ContractLow })
                sbr.Append(value + ";");
            return sbr.ToString();
        }
    }
}

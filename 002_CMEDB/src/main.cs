/*
 * Turns one line of text into a Strike. Strike.Parse picks a layout method from the runtime type
 * of the DBPDFFormatInfo. That method splits the line with formatInfo.SplitStrike and assigns each
 * token, by its position, to a text property of a fresh StrikeParser. The private Parse then
 * converts those texts into the numeric fields of a Strike, and the caller sets Name and
 * ContractDate afterwards. Strike itself only holds values, writes them as semicolon-separated
 * text or as XML attributes, and rebuilds an instance from those attributes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Xml;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Linq;

namespace CMEDB
{
    public class StrikeParser
    {
        /// <summary>
        /// Invariant culture makes '.' the decimal separator on any machine; most conversions in
        /// Parse pass it.
        /// </summary>
        private static CultureInfo ic = CultureInfo.InvariantCulture;

        /// <summary>
        /// Matches a whole text that is exactly four dashes, exactly "CAB", or contains at least
        /// two dots (e.g. "1.2.3"). High or Low texts that match become 0 instead of being parsed.
        /// </summary>
        private static Regex highOrLowIsZero = new Regex(@"^(-{4,4}|CAB|.*\..*\..*)$", RegexOptions.Compiled);

        private string nameText;

        public string NameText
        {
            get { return nameText; }
            set { nameText = value; }
        }

        private string stkValText;

        public string StrikeValueText
        {
            get { return stkValText; }
            set { stkValText = value; }
        }

        private string openRange;

        public string OpenRangeText
        {
            get { return openRange; }
            set { openRange = value; }
        }

        private string highText;

        public string HighText
        {
            get { return highText; }
            set { highText = value; }
        }

        private string lowText;

        public string LowText
        {
            get { return lowText; }
            set { lowText = value; }
        }

        private string closingRangeText;

        public string ClosingRangeText
        {
            get { return closingRangeText; }
            set { closingRangeText = value; }
        }

        private string settPriceText;

        public string SettPriceText
        {
            get { return settPriceText; }
            set { settPriceText = value; }
        }

        private string ptChgeText;

        public string PtChgeText
        {
            get { return ptChgeText; }
            set { ptChgeText = value; }
        }

        private string deltaText;

        public string DeltaText
        {
            get { return deltaText; }
            set { deltaText = value; }
        }

        private string exercises;

        public string ExercisesText
        {
            get { return exercises; }
            set { exercises = value; }
        }

        private string volumeTradesClearedText;

        public string VolumeTradesClearedText
        {
            get { return volumeTradesClearedText; }
            set { volumeTradesClearedText = value; }
        }

        private string pntOrRthVolumeText;

        public string PntOrRthVolumeText
        {
            get { return pntOrRthVolumeText; }
            set { pntOrRthVolumeText = value; }
        }

        private string openInterestText;

        public string OpenInterestText
        {
            get { return openInterestText; }
            set { openInterestText = value; }
        }

        private string openInterestChangeText;

        public string OpenInterestChangeText
        {
            get { return openInterestChangeText; }
            set { openInterestChangeText = value; }
        }

        private string contractHightText;

        public string ContractHightText
        {
            get { return contractHightText; }
            set { contractHightText = value; }
        }

        private string contractLowText;

        public string ContractLowText
        {
            get { return contractLowText; }
            set { contractLowText = value; }
        }

        /// <summary>
        /// Every text property except PntOrRthVolumeText must be set before this runs. A null or
        /// unparsable text makes the matching conversion throw, and nothing here catches it, so one
        /// bad field fails the whole line. Placeholder texts map to fixed numbers, which differ
        /// from field to field (0, 0.01 or 0.001).
        /// </summary>
        private Strike Parse()
        {
            Strike strt = new Strike();

            // No culture is passed here, so the current culture's integer format applies.
            strt.StrikeValue = int.Parse(StrikeValueText);

            string[] parts;

            // Exactly four dashes sets both ends of the opening range to 0.
            if (OpenRangeText == "----")
            {
                strt.OpenRangeStart = 0;
                strt.OpenRangeEnd = 0;
            }
            else
            {
                parts = OpenRangeText.Split(new[] { '@' }, StringSplitOptions.RemoveEmptyEntries);

                strt.OpenRangeStart = decimal.Parse(parts[0].TrimEnd('$'), ic);
                strt.OpenRangeEnd =  (parts.Length > 1) ?
                    decimal.Parse(parts[1].TrimEnd(new[] { 'A', 'B', '$' }), ic) : 0;
            }

            // A leading '#' and trailing 'A'/'B' are removed before parsing, so "#12.5A" gives
            // 12.5.
            strt.High =  (!highOrLowIsZero.IsMatch(HighText)) ?
                decimal.Parse(HighText.TrimStart('#').TrimEnd(new[] { 'A', 'B' }), ic) : 0;

            // Same as High, except the leading marker removed is '*'.
            strt.Low = (!highOrLowIsZero.IsMatch(LowText)) ?
                decimal.Parse(LowText.TrimStart('*').TrimEnd(new[] { 'A', 'B' }), ic) : 0;

            // Four dashes gives a start of 0.01 rather than 0. "CAB" gives 0/0 and also sets
            // SettPriceCab, even when the settle text itself is not "CAB".
            if (ClosingRangeText == "----")
            {
                strt.ClosingRangeStart = 0.01m;
                strt.ClosingRangeEnd = 0;
            }
            else if (ClosingRangeText == "CAB")
            {
                strt.ClosingRangeStart = 0;
                strt.ClosingRangeEnd = 0;
                strt.SettPriceCab = true;
            }
            else
            {
                parts = ClosingRangeText.Split(new[] { '@' }, StringSplitOptions.RemoveEmptyEntries);

                strt.ClosingRangeStart = decimal.Parse(parts[0].TrimEnd(new[] { 'N', 'A', 'B' }), ic);
                strt.ClosingRangeEnd = (parts.Length > 1) ?
                    decimal.Parse(parts[1].TrimEnd(new[] { 'N', 'A', 'B' }), ic) : 0;

            }

            // StartsWith also catches "-----". In the numeric case the trailing 'P', '+' or '-'
            // marker is removed, so "12.5+" and "12.5-" both give 12.5. The sign stays in
            // SettPriceText and is read again for PtChge.
            if (SettPriceText == "CAB")
            {
                strt.SettPrice = 0.01m;
                strt.SettPriceCab = true;
            }
            else if (SettPriceText.StartsWith("----"))
            {
                strt.SettPrice = 0;
            }
            else
                strt.SettPrice = decimal.Parse(SettPriceText.TrimEnd(new[] { 'P', '+', '-' }), ic);

            // "----", any text containing "NEW", and "UNCH" all give a change of 0.
            if (PtChgeText == "----")
                strt.PtChge = 0;
            else if (PtChgeText.Contains("NEW"))
                strt.PtChge = 0;
            else if (PtChgeText == "UNCH")
                strt.PtChge = 0;
            else
            {
                // The change is negated when the settle text is exactly five dashes, or ends in
                // '-' without starting with four dashes. Example: settle "12.5-" with change "0.3"
                // gives -0.3, and settle "12.5+" gives 0.3.
                bool neg = (SettPriceText == "-----" || (!SettPriceText.StartsWith("----") && SettPriceText.EndsWith("-")));

                strt.PtChge = decimal.Parse((neg ? "-" : "") + PtChgeText.Trim(), ic);
            }

            // A missing delta becomes 0.001, not 0.
            strt.Delta = (DeltaText == "----") ? 0.001m : decimal.Parse(DeltaText, ic);

            // NumberStyles.Integer accepts surrounding whitespace and a leading sign, but no
            // thousands separators.
            strt.Exercises = (ExercisesText == "----") ? 0 : int.Parse(ExercisesText , NumberStyles.Integer, ic);

            strt.VolumeTradesCleared = (VolumeTradesClearedText == "----") ? 0 : int.Parse(VolumeTradesClearedText, NumberStyles.Integer, ic);

            // This is the only text checked for null, since ParseCurrency never assigns it. For
            // that layout PntVolume is always 0.
            strt.PntVolume = (PntOrRthVolumeText == null || PntOrRthVolumeText == "----") ? 0 : int.Parse(PntOrRthVolumeText, NumberStyles.Integer, ic);                        

            // The trailing '+' or '-' is trimmed off the open interest, and the current culture is
            // used. The marker stays in OpenInterestText and sets the sign of the change below.
            strt.OpenInterest = (OpenInterestText == "----") ? 0 : int.Parse(OpenInterestText.TrimEnd(new[] { '+', '-' }));

            // A trailing '-' on the open interest text negates the change: "1200-" with "15" gives
            // -15. Since "----" also ends in '-', a numeric change next to a "----" open interest
            // is negated too.
            if (OpenInterestChangeText == "UNCH" || OpenInterestChangeText == "----")
                strt.OpenInterestChange = 0;
            else 
            if (OpenInterestText.EndsWith("-"))
                strt.OpenInterestChange = int.Parse("-" + OpenInterestChangeText);
            else
            strt.OpenInterestChange = int.Parse(OpenInterestChangeText);

            // Trailing markers are removed before parsing: 'B' and '$' for the high, and 'A', 'B'
            // and '$' for the low. "----" gives 0.
            strt.ContractHight = (ContractHightText == "----") ? 0 : decimal.Parse(ContractHightText.TrimEnd(new[] { 'B', '$' }), ic);
            strt.ContractLow = (ContractLowText == "----") ? 0 : decimal.Parse(ContractLowText.TrimEnd(new[] { 'A', 'B', '$' }), ic);

            return strt;
        }

        /// <summary>
        /// Layout with tokens 0–13 in field order and no separate PNT/RTH volume column. A
        /// fifteenth token throws a plain Exception. Fewer tokens leave later properties null,
        /// which makes Parse throw.
        /// </summary>
        public static Strike ParseCurrency(string comod, DateTime contractDate, string line, DBPDFFormatInfo formatInfo)
        {
            StrikeParser strp = new StrikeParser();

            List<string> splt = formatInfo.SplitStrike(line);

            for (int j = 0; j < splt.Count; j++)
            {
                string part = splt[j];

                switch (j)
                {
                    case 0: strp.StrikeValueText = part; break;
                    case 1: strp.OpenRangeText = part; break;
                    case 2: strp.HighText = part; break;
                    case 3: strp.LowText = part; break;
                    case 4: strp.ClosingRangeText = part; break;
                    case 5: strp.SettPriceText = part; break;
                    case 6: strp.PtChgeText = part; break;
                    case 7: strp.DeltaText = part; break;
                    case 8: strp.ExercisesText = part; break;
                    case 9: strp.VolumeTradesClearedText = part; break;
                    case 10: strp.OpenInterestText = part; break;
                    case 11: strp.OpenInterestChangeText = part; break;
                    case 12: strp.ContractHightText = part; break;
                    case 13: strp.ContractLowText = part; break;
                    default: throw new Exception();
                }
            }

            // Parse does not set Name or ContractDate, so they are filled in here from the
            // arguments.
            Strike strt = strp.Parse();
            strt.Name = comod;
            strt.ContractDate = contractDate;

            return strt;
        }

        /// <summary>
        /// Same as ParseCurrency, except token 9 is the PNT/RTH volume. That shifts every later
        /// field by one, so up to fifteen tokens are accepted.
        /// </summary>
        public static Strike ParseEuroDollarCall(string comod, DateTime contractDate, string line, DBPDFFormatInfo formatInfo)
        {
            StrikeParser strp = new StrikeParser();

            List<string> splt = formatInfo.SplitStrike(line);

            for (int j = 0; j < splt.Count; j++)
            {
                string part = splt[j];

                switch (j)
                {
                    case 0: strp.StrikeValueText = part; break;
                    case 1: strp.OpenRangeText = part; break;
                    case 2: strp.HighText = part; break;
                    case 3: strp.LowText = part; break;
                    case 4: strp.ClosingRangeText = part; break;
                    case 5: strp.SettPriceText = part; break;
                    case 6: strp.PtChgeText = part; break;
                    case 7: strp.DeltaText = part; break;
                    case 8: strp.ExercisesText = part; break;
                    case 9: strp.PntOrRthVolumeText = part; break;
                    case 10: strp.VolumeTradesClearedText = part; break;
                    case 11: strp.OpenInterestText = part; break;
                    case 12: strp.OpenInterestChangeText = part; break;
                    case 13: strp.ContractHightText = part; break;
                    case 14: strp.ContractLowText = part; break;
                    default: throw new Exception();
                }
            }

            Strike strt = strp.Parse();
            strt.Name = comod;
            strt.ContractDate = contractDate;

            return strt;
        }


        /// <summary>
        /// Commodity layout. Tokens 1, 3, 5 and 11 are read but ignored, and up to sixteen tokens
        /// are accepted.
        /// </summary>
        public static Strike ParseCommodity(string comod, DateTime contractDate, string line, DBPDFFormatInfo formatInfo)
        {
            StrikeParser strp = new StrikeParser();

            List<string> splt = formatInfo.SplitStrike(line);

            // No token maps to contract high or low in this layout. Presetting them to "----"
            // makes Parse produce 0 instead of failing on null.
            strp.ContractHightText = "----";
            strp.ContractLowText = "----";
            
            for (int j = 0; j < splt.Count;j++)
            {
                string part = splt[j];
                switch (j)
                {
                    case 0: strp.StrikeValueText = part; break;                    
                    case 1: break;
                    case 2: strp.OpenRangeText = part; break;
                    case 3: break;

                    // Token 4 holds high and low split at the first '/': "12.5/11.0" gives High
                    // "12.5" and Low "11.0". Without a slash both become "----", which the regex
                    // turns into 0.
                    case 4:
                        int sep = part.IndexOf('/');
                        if (sep >= 0)
                        {
                            strp.HighText = part.Substring(0, sep);
                            strp.LowText = part.Substring(sep + 1);
                        }
                        else
                        {
                            strp.HighText = "----";
                            strp.LowText = "----";
                        }

                        break;

                    case 5: break;
                    case 6: strp.ClosingRangeText = part; break;
                    case 7: strp.SettPriceText = part; break;
                    case 8: strp.PtChgeText = part; break;
                    case 9: strp.DeltaText = part; break;
                    case 10: strp.ExercisesText = part; break;
                    case 11: break;
                    case 12: strp.VolumeTradesClearedText = part; break;
                    case 13: strp.PntOrRthVolumeText = part; break;
                    case 14: strp.OpenInterestText = part; break;
                    case 15: strp.OpenInterestChangeText = part; break;
                    default: throw new Exception();
                }
            }

            Strike strt = strp.Parse();
            strt.Name = comod;
            strt.ContractDate = contractDate;

            return strt;
        }

    }

    /// <summary>
    /// Value holder for one parsed line. It has no validation and no behaviour beyond the two
    /// output formats and the XML reader.
    /// </summary>
    public class Strike
    {
        /// <summary>
        /// Composite format that wraps a value in double quotes for the text output.
        /// </summary>
        const string csvString = "\"{0}\"";

        private string name;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private DateTime contractDate;

        public DateTime ContractDate
        {
            get { return contractDate; }
            set { contractDate = value; }
        }

        private int strikeValue;

        public int StrikeValue
        {
            get { return strikeValue; }
            set { strikeValue = value; }
        }

        private decimal openRangeStart;

        public decimal OpenRangeStart
        {
            get { return openRangeStart; }
            set { openRangeStart = value; }
        }

        private decimal openRangeEnd;

        public decimal OpenRangeEnd
        {
            get { return openRangeEnd; }
            set { openRangeEnd = value; }
        }

        private decimal high;

        public decimal High
        {
            get { return high; }
            set { high = value; }
        }

        private decimal low;

        public decimal Low
        {
            get { return low; }
            set { low = value; }
        }

        private decimal closingRangeStart;

        public decimal ClosingRangeStart
        {
            get { return closingRangeStart; }
            set { closingRangeStart = value; }
        }

        private decimal closingRangeEnd;

        public decimal ClosingRangeEnd
        {
            get { return closingRangeEnd; }
            set { closingRangeEnd = value; }
        }

        private decimal settPrice;

        public decimal SettPrice
        {
            get { return settPrice; }
            set { settPrice = value; }
        }

        private bool cab;

        public bool SettPriceCab
        {
            get { return cab; }
            set { cab = value; }
        }


        private decimal ptChge;

        public decimal PtChge
        {
            get { return ptChge; }
            set { ptChge = value; }
        }

        private decimal delta;

        public decimal Delta
        {
            get { return delta; }
            set { delta = value; }
        }

        private int exercises;

        public int Exercises
        {
            get { return exercises; }
            set { exercises = value; }
        }

        private int volumeTradesCleared;

        public int VolumeTradesCleared
        {
            get { return volumeTradesCleared; }
            set { volumeTradesCleared = value; }
        }

        private int pntVolume;

        public int PntVolume
        {
            get { return pntVolume; }
            set { pntVolume = value; }
        }

        private int openInterest;

        public int OpenInterest
        {
            get { return openInterest; }
            set { openInterest = value; }
        }

        private int openInterestChange;

        public int OpenInterestChange
        {
            get { return openInterestChange; }
            set { openInterestChange = value; }
        }

        private decimal contractHight;

        public decimal ContractHight
        {
            get { return contractHight; }
            set { contractHight = value; }
        }

        private decimal contractLow;

        public decimal ContractLow
        {
            get { return contractLow; }
            set { contractLow = value; }
        }



        /// <summary>
        /// Writes a semicolon-separated record, with a semicolon after the last field too. Name,
        /// month and year are quoted, and numbers are formatted with the current culture. SettPrice
        /// is replaced by the literal CAB when SettPriceCab is set. PntVolume is not part of this
        /// record.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sbr = new StringBuilder();


            sbr.Append(string.Format(csvString + ";", Name));
            sbr.Append(string.Format(csvString + ";", ContractDate.Month));
            sbr.Append(string.Format(csvString + ";", ContractDate.Year));
            sbr.Append(StrikeValue + ";");
            sbr.Append(OpenRangeStart + ";");
            sbr.Append(OpenRangeEnd + ";");
            sbr.Append(High + ";");
            sbr.Append(Low + ";");
    
            sbr.Append(ClosingRangeStart + ";");
            sbr.Append(ClosingRangeEnd + ";");
            if (SettPriceCab)
                sbr.Append("CAB;");
            else
                sbr.Append(SettPrice + ";");
            sbr.Append(PtChge + ";");
            sbr.Append(Delta + ";");
            sbr.Append(Exercises + ";");
            sbr.Append(VolumeTradesCleared + ";");
            sbr.Append(OpenInterest + ";");
            sbr.Append(OpenInterestChange + ";");

            sbr.Append(ContractHight + ";");
            sbr.Append(ContractLow + ";");

            return sbr.ToString();
        }

        /// <summary>
        /// Writes one Strike element with nine attributes, formatted by XmlConvert so they do not
        /// depend on culture. The ranges, High, Low, PtChge, Exercises and the CAB flag are not
        /// written, so ReadXML leaves them at their defaults.
        /// </summary>
        public void WriteXML(XmlWriter xw)
        {
            xw.WriteStartElement("Strike");

            xw.WriteAttributeString("ContractHight",    XmlConvert.ToString(ContractHight));
            xw.WriteAttributeString("ContractLow",      XmlConvert.ToString(ContractLow));
            xw.WriteAttributeString("StrikeValue",      XmlConvert.ToString(StrikeValue));
            xw.WriteAttributeString("SettPrice",        XmlConvert.ToString(SettPrice));
            xw.WriteAttributeString("Delta",            XmlConvert.ToString(Delta));
            xw.WriteAttributeString("VolumeTradesCleared", XmlConvert.ToString(VolumeTradesCleared));
            xw.WriteAttributeString("PntVolume",           XmlConvert.ToString(PntVolume));

            xw.WriteAttributeString("OpenInterest", XmlConvert.ToString(OpenInterest));
            xw.WriteAttributeString("OpenInterestChange", XmlConvert.ToString(OpenInterestChange));

            xw.WriteEndElement();
        }

        /// <summary>
        /// Reads the attributes of the reader's current element without moving the reader, so the
        /// caller must position it on a Strike element. Name and date come from the caller because
        /// WriteXML does not store them. A missing attribute makes its conversion throw.
        /// </summary>
        public static Strike ReadXML(XmlReader xr, string name, DateTime contractDate)
        {
            return new Strike()
            {
                Name = name,
                ContractDate = contractDate,
                ContractHight = XmlConvert.ToDecimal(xr.GetAttribute("ContractHight")),
                ContractLow = XmlConvert.ToDecimal(xr.GetAttribute("ContractLow")),
                StrikeValue = XmlConvert.ToInt32(xr.GetAttribute("StrikeValue")),
                SettPrice = XmlConvert.ToDecimal(xr.GetAttribute("SettPrice")),
                Delta = XmlConvert.ToDecimal(xr.GetAttribute("Delta")),
                VolumeTradesCleared = XmlConvert.ToInt32(xr.GetAttribute("VolumeTradesCleared")),
                PntVolume = XmlConvert.ToInt32(xr.GetAttribute("PntVolume")),
                OpenInterest = XmlConvert.ToInt32(xr.GetAttribute("OpenInterest")),
                OpenInterestChange = XmlConvert.ToInt32(xr.GetAttribute("OpenInterestChange"))
            };
        }

        /// <summary>
        /// The type tests also match subclasses. Gold and energy formats use the commodity layout,
        /// Euro Dollar call formats use their own, and any other format falls back to the currency
        /// layout.
        /// </summary>
        internal static Strike Parse(string comod, DateTime contractDate, string line, DBPDFFormatInfo formatInfo)
        {
            if (formatInfo is GOLD_DBPDFFormatInfo || formatInfo is ENERGY_DBPDFFormatInfo)
                return StrikeParser.ParseCommodity(comod, contractDate, line, formatInfo);
            else
                if (formatInfo is EuroDollarCall_DBPDFFormatInfo)
                return StrikeParser.ParseEuroDollarCall(comod, contractDate, line, formatInfo);
            else
                return StrikeParser.ParseCurrency(comod, contractDate, line, formatInfo);
        }
    }
    }

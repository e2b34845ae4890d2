/*
 * Describes the fixed-width text layout of bulletin option and futures sections, so that lines
 * pulled from them can be recognised and cut into columns. A subclass supplies a section code,
 * marker tests, a page-header parser and template strings marked with '|'. The base turns each
 * template into character offsets once, on first use, and cuts lines at those offsets. Callers use
 * the public TryParsePageHeader to spot page headers, the IsStart tests to find where blocks
 * begin, and SplitStrike or SplitFut to break data rows into cells. Only the call section here
 * adds futures layouts.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace CMEDB
{
    public abstract class DBPDFFormatInfo
    {
        #region property
        /// <summary>
        /// Exchange SectionCode [1-99]
        /// </summary>
        public abstract int SectionCode { get; }
        public abstract bool IsStartOptMarker(string line);
        /// <summary>
        /// return true && headerInfo is not null, if the line is PageHeader
        /// return false && headerInfo is null, else
        /// </summary>
        protected abstract bool TryParsePageHeader(string line, out PdfPageHeadingInfo headerInfo);

        /// <summary>
        /// Wraps the subclass parser and sets IsFinal from lastLine, which is read only when line
        /// really is a header; a header whose lastLine holds neither word throws.
        /// </summary>
        public bool TryParsePageHeader(string line, string lastLine, out PdfPageHeadingInfo headerInfo)
        {
            PdfPageHeadingInfo pdfInfo;
            bool result = this.TryParsePageHeader(line, out pdfInfo);

            if (result == false)
            {
                headerInfo = null;
                return false;
            }

            // PRELIMINARY is tested first, so a lastLine containing both words counts as not
            // final.
            if (lastLine.Contains("PRELIMINARY"))
                pdfInfo.IsFinal = false;
            else if (lastLine.Contains("FINAL"))
                pdfInfo.IsFinal = true;
            else
                throw new Exception();

            headerInfo = pdfInfo;
            return result;

        }

        public abstract float CharSpacing { get; }
        protected abstract string PositionOptMarkers { get; }
        /// <summary>
        /// Null by default; a section must override this before its futures rows can be split.
        /// </summary>
        protected virtual string PositionFutMarkers { get { return null; } }
        #endregion

        public abstract string Name { get; }

        public virtual bool IsStartFutMarker(string line)
        {
            return false;
        }

        /// <summary>
        /// Defaults to 1 unless a section overrides it.
        /// </summary>
        public virtual int Version
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Offset caches, each filled on first read of its property and then reused.
        /// </summary>
        int[] splitPositionsOpt;
        int[] splitPositionsFut;
        int[] splitPositionsFut2;

        public int[] SplitPositionsOpt
        {
            get
            {
                //lazy
                if (splitPositionsOpt == null)
                    splitPositionsOpt = CalcPositions(PositionOptMarkers);

                return splitPositionsOpt;
            }
        }

        int[] SplitPositionsFut
        {
            get
            {
                //lazy
                if (splitPositionsFut == null)
                    splitPositionsFut = CalcPositions(PositionFutMarkers);

                return splitPositionsFut;
            }
        }
        /// <summary>
        /// Filled only when this is the call section, whose second futures template differs; for
        /// any other section it stays null.
        /// </summary>
        int[] SplitPositionsFut2
        {
            get
            {
                //lazy
                if (splitPositionsFut2 == null)
                    if (this is BRITPNDCALL_DBPDFFormatInfo)
                        splitPositionsFut2 = CalcPositions((this as BRITPNDCALL_DBPDFFormatInfo).PositionFutMarkers2);

                return splitPositionsFut2;
            }
        }


        /// <summary>
        /// Records the index of every '|' in the template, e.g. "  |  |" gives [2, 5].
        /// </summary>
        int[] CalcPositions(string markers)
        {
            List<int> list = new List<int>();
            for (int i = 0; i < markers.Length; i++)
                if (markers[i] == '|')
                    list.Add(i);
            return list.ToArray();
        }



        public override string ToString()
        {
            return this.Name;
        }

        public List<string> SplitFut(string line, string comod)
        {
            // Only the exact name "EC/BP CROSS RT", spaces included, takes the second layout;
            // every other name uses the first.
            var parts = SplitLine(line, comod != "EC/BP CROSS RT"? SplitPositionsFut : SplitPositionsFut2);
            return parts;
        }

        /// <summary>
        /// True when the first three and next two characters are accepted by
        /// Program.TryParseContractDate and the line holds both '(' and ')'; lines under five
        /// characters are rejected before any substring is taken.
        /// </summary>
        public bool isFuturesLine(string tr)
        {
            if (tr.Length < 5)
                return false;

            var m = tr.Substring(0, 3);
            var y = tr.Substring(3, 2);
            DateTime date;
            var r = Program.TryParseContractDate(m, y, out date);

            return r && tr.Contains("(") && tr.Contains(")");
        }

        public List<string> SplitStrike(string line)
        {
            var parts = SplitLine(line, SplitPositionsOpt);
            return parts;
        }

        /// <summary>
        /// Cells start at each offset, so text before the first '|' is dropped and the last cell
        /// runs to the end of the line; with offsets [2, 5], "abcdefgh" gives "cde" and "fgh".
        /// </summary>
        static List<string> SplitLine(string line, int[] splitPositions)
        {
            List<string> parts = new List<string>();
            for (int i = 0; i < splitPositions.Length; i++)
            {
                int beginIndex = splitPositions[i];
                int len = ((i == splitPositions.Length - 1) ? line.Length : splitPositions[i + 1]) - beginIndex;

                // A line that ends before a cell does: with offsets [2, 5, 9], "abcdef" gives
                // "cde", then "f" added untrimmed, and the loop stops, so fewer cells than offsets
                // come back.
                if (beginIndex + len > line.Length)
                {
                    if (beginIndex < line.Length)
                        parts.Add(line.Substring(beginIndex));
                    break;
                }

                string part = line.Substring(beginIndex, len).Trim();
                parts.Add(part);
            }
            return parts;
        }

        /// <summary>
        /// Reads four characters at the first option offset and needs a positive integer there;
        /// "1250" passes, "   0" fails. The line must reach that offset plus four or Substring
        /// throws.
        /// </summary>
        public bool IsStrike(string line)
        {
            string maybeStrike = line.Substring(SplitPositionsOpt[0], 4);
            int cont;
            return int.TryParse(maybeStrike, out cont) && cont > 0;
        }


        public virtual bool HasFuturesSettPrice { get { return true; } }
        public virtual string FormatOptionComodName(string comod)
        {
            // Collapses each run of two or more spaces to one, e.g. "BRIT  PND   PUT" becomes
            // "BRIT PND PUT".
            comod = Regex.Replace(comod, @" {2,}", " ");
            return comod;
        }

        /// <summary>
        /// True on or after a fixed cutoff date in the bulletin header.
        /// </summary>
        protected bool formatChange2015_07_07(PdfPageHeadingInfo headerInfo)
        {
            return headerInfo.bulletinDate >= new DateTime(2015, 7, 7);
        }

        /// <summary>
        /// Like the check above, with an earlier cutoff, and also true for one single earlier day.
        /// </summary>
        protected bool formatChange2014_11_07(PdfPageHeadingInfo headerInfo)
        {
            return headerInfo.bulletinDate >= new DateTime(2014, 11, 7)
                || headerInfo.bulletinDate == new DateTime(2014, 11, 4);
        }

        /// <summary>
        /// Null unless a section overrides it.
        /// </summary>
        public virtual string FuturesNameOverride { get { return null; } }
    }




    #region sections

    /// <summary>
    /// Layout of section 28, pound put options; it has no futures template.
    /// </summary>
    class BRITPNDPUT_DBPDFFormatInfo : DBPDFFormatInfo
    {
        public override int SectionCode
        {
            get
            {
                return 28;
            }
        }
        #region Parsing stuff
        /// <summary>
        /// Spaces are removed first, so the block start matches however the name is spaced, either
        /// as the plain name or as the pattern of code lines.
        /// </summary>
        public override bool IsStartOptMarker(string line)
        {
            string s = line.Replace(" ", "");
            bool b = s == "BRITPNDPUT";
            if (b)
                return b;

            b = Regex.IsMatch(s, @"^WKBP-[0-9][A-Z]-P$");
            return b;
        }

        /// <summary>
        /// The "PG" and "PUTOPTIONS" tests run on the space-free copy, but the split below works on
        /// the original line so the pieces keep their spacing.
        /// </summary>
        protected override bool TryParsePageHeader(string line, out PdfPageHeadingInfo headerInfo)
        {
            //initial
            string s = line.Replace(" ", "");
            if (!s.StartsWith("PG") || !s.Contains("PUTOPTIONS"))
            {
                headerInfo = null;
                return false;
            }

            //brake
            string[] parts = line.Split(new string[] { "PG", "BULLETIN#", "@", "OPTIONS" }, StringSplitOptions.None);
            if (parts.Length != 6 || parts[1] != parts[5])
                throw new Exception("Unknown section format.");

            headerInfo = new PdfPageHeadingInfo(int.Parse(parts[1]), parts[2], parts[3], DateTime.Parse(parts[4]));
            // headerInfo stays set even when the section code differs, so the result is false but
            // not null; the public wrapper then hands back null.
            return headerInfo.bulletinSectionCode == this.SectionCode;
        }
        #endregion

        public override float CharSpacing
        {
            get
            {
                return 3.602997f;
            }
        }

        protected override string PositionOptMarkers
        {
            get
            {
                // The first cell starts at index 5, which is also where IsStrike reads its four
                // characters.
                return "     |         |                       |           |           |                  |         |      |         |       |       |           |      |            |";
            }
        }

        public override string Name
        {
            get
            {
                return "Section28_British_Pound_Put_Options.pdf";
            }
        }
    }

    class BRITPNDCALL_DBPDFFormatInfo : DBPDFFormatInfo
    {
        public override int SectionCode
        {
            get
            {
                return 27;
            }
        }

        #region Parsing stuff
        /// <summary>
        /// Same test as the put section, matched against the call name and a "-C" suffix.
        /// </summary>
        public override bool IsStartOptMarker(string line)
        {
            string s = line.Replace(" ", "");
            bool b = s == "BRITPNDCALL";
            if (b)
                return b;

            b = Regex.IsMatch(s, @"^WKBP-[0-9][A-Z]-C$");
            return b;
        }

        /// <summary>
        /// Mirrors the put parser; only the "CALLOPTIONS" test differs, and the section code must
        /// equal 27.
        /// </summary>
        protected override bool TryParsePageHeader(string line, out PdfPageHeadingInfo headerInfo)
        {
            //initial
            string s = line.Replace(" ", "");
            if (!s.StartsWith("PG") || !s.Contains("CALLOPTIONS"))
            {
                headerInfo = null;
                return false;
            }

            //brake
            string[] parts = line.Split(new string[] { "PG", "BULLETIN#", "@", "OPTIONS" }, StringSplitOptions.None);
            if (parts.Length != 6 || parts[1] != parts[5])
                throw new Exception("Unknown section format.");

            headerInfo = new PdfPageHeadingInfo(int.Parse(parts[1]), parts[2], parts[3], DateTime.Parse(parts[4]));
            return headerInfo.bulletinSectionCode == this.SectionCode;
        }
        #endregion

        public override float CharSpacing
        {
            get
            {
                return 3.602997f;
            }
        }

        protected override string PositionOptMarkers
        {
            get
            {
                return "     |         |                       |           |           |                  |         |      |         |       |       |           |      |            |";
            }
        }
        public override string Name
        {
            get
            {
                return "Section27_British_Pound_Call_Options.pdf";
            }
        }

        #region futures
        /// <summary>
        /// Either name, spaces removed, starts a futures block; the second name selects
        /// PositionFutMarkers2 when passed to SplitFut.
        /// </summary>
        public override bool IsStartFutMarker(string line)
        {
            var s = line.Replace(" ", "");
            return s == "BRITPNDFUT" || s == "EC/BPCROSSRT";
        }

        protected override string PositionFutMarkers
        {
            get
            {
                return "    |        |                    |           |          |                    |           |          |       |       |       |        |        |         |";
            }
        }

        /// <summary>
        /// Public so the base class can reach it through its cast in SplitPositionsFut2; from the
        /// seventh '|' on, its offsets differ from the first futures template.
        /// </summary>
        public virtual string PositionFutMarkers2
        {
            get
            {
                return "    |        |                    |           |          |                    |          |           |       |       |        |       |         |       |";
            }
        }
        #endregion
    }
    #endregion
}

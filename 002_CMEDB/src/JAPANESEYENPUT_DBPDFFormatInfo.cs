/*
 * Reads section 34 of the bulletin PDF, the Japanese yen put options. A heading must name Japanese
 * yen put options, parse into six parts, and carry section code 34. Option blocks open on the
 * "JAPANYENPUT" title or a weekly put series. The column template places row fields. Futures
 * markers come from DBPDFFormatInfo, since this type does not override them.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace CMEDB
{
    class JAPANESEYENPUT_DBPDFFormatInfo : DBPDFFormatInfo
    {
        public override int SectionCode => 34;

        public override bool IsStartOptMarker(string line)
        {
            var l = line.Replace(" ", "");

            // The comparison is exact and case-sensitive once spaces are removed.
            var res = l == "JAPANYENPUT";

            if (res) return res;

            //WKJY-01A-P       Weekly Japanese Yen Put P
            res = Regex.IsMatch(l, "^WKJY-[0-9]{1,2}[A-Z]-P");
            return res;
        }

        protected override bool TryParsePageHeader(string line, out PdfPageHeadingInfo headerInfo)
        {
            var lineSansSpaces = line.Replace(" ", "");
            if (!(lineSansSpaces.StartsWith("PG") && lineSansSpaces.Contains("JAPANESEYENPUTOPTIONS")))
            {
                headerInfo = null;
                return false;
            }
            else
            {
                // The raw line is split, so "BULLETIN#" must be unspaced. Part 1 and part 5 must
                // be identical, or an exception is thrown instead of returning false.
                var parts = line.Split(new string[] { "PG", "BULLETIN#", "@", "OPTIONS" }, StringSplitOptions.None);
                if (parts.Length != 6 || parts[1] != parts[5])
                    throw new Exception("Unknown section format.");

                headerInfo = new PdfPageHeadingInfo(Int32.Parse(parts[1]),
                                                    parts[2],
                                                    parts[3],
                                                    DateTime.Parse(parts[4]));


                //// because options and futures sections can be split we cannot check for the option section only here.
                return headerInfo.bulletinSectionCode == SectionCode;
            }
        }

        public override float CharSpacing => 3.602997f;

        /// <summary>
        /// Each '|' sits under a heading in the comment above and marks where that column is read.
        /// </summary>
        protected override string PositionOptMarkers =>
             //   call put  Yr/Mo/Day              strike        sett        vol              oInt       pchg   date      close high    low       eod      pchg
             "     |         |                       |           |           |                  |         |      |         |       |       |           |      |            |";

        public override string Name => "Section34_Japanese_Yen_Put_Options.pdf";

    }
}

/*
 * Reads section 47 of the bulletin PDF, the E-mini S&P 500 call options. Page headings are matched
 * on the call-options title and accepted only when their parsed section code is 47. Option blocks
 * open on one exact title line, and the column template places each field of a row. Futures
 * markers are handled by DBPDFFormatInfo.
 */
using System;
using System.Linq;

namespace CMEDB
{
    class EMINISnPCALL_DBPDFFormatInfo : DBPDFFormatInfo
    {
        public override int SectionCode => 47;

        public override bool IsStartOptMarker(string line)
        {
            var l = line.Replace(" ", "");

            // Only the exact space-free title "EMINIS&PCALL" opens a block. There is no
            // weekly-series pattern here, and the match is case-sensitive.
            return l == "EMINIS&PCALL";
        }

        public override bool IsStartFutMarker(string line)
        {
            // Only forwards to the base method, so it behaves as if it were not overridden.
            return base.IsStartFutMarker(line);
        }

        protected override bool TryParsePageHeader(string line, out PdfPageHeadingInfo headerInfo)
        {
            var lineSansSpaces = line.Replace(" ", "");
            if (!(lineSansSpaces.StartsWith("PG") && lineSansSpaces.Contains("E-MINIS&P500CALLOPTIONS")))
            {
                headerInfo = null;
                return false;
            }
            else
            {
                // "BULLETIN#" must appear unspaced in the raw line for the six-part check to pass.
                // Part 1 must equal part 5 exactly, otherwise the method throws.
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

        protected override string PositionOptMarkers =>
             //   call put  Yr/Mo/Day              strike        sett        vol              oInt       pchg   date      close high    low       eod      pchg
             "     |         |                       |           |           |                  |          |      |        |       |       |           |      |           |";

        public override float CharSpacing => 3.602997f;

        public override string Name => "Section47_E_Mini_S_And_P_500_Call_Options.pdf";
    }
}

/*
 * Reads section 48 of the bulletin PDF, the E-mini S&P 500 put options. It matches that section's
 * page heading, parses the page, bulletin and date fields, and accepts the page only when the
 * section code is 48. Option blocks open on the "EMINIS&PPUT" title. The column template places
 * each field of a row.
 */
using System;
using System.Linq;

namespace CMEDB
{
    class EMINISnPPUT_DBPDFFormatInfo : DBPDFFormatInfo
    {
        public override int SectionCode => 48;

        public override bool IsStartOptMarker(string line)
        {
            var l = line.Replace(" ", "");

            // The check is exact and case-sensitive once spaces are removed. Any extra text on the
            // title line keeps it from opening a block.
            return l == "EMINIS&PPUT";
        }
        protected override bool TryParsePageHeader(string line, out PdfPageHeadingInfo headerInfo)
        {
            var lineSansSpaces = line.Replace(" ", "");
            if (!(lineSansSpaces.StartsWith("PG") && lineSansSpaces.Contains("E-MINIS&P500PUTOPTIONS")))
            {
                headerInfo = null;
                return false;
            }
            else
            {
                // The raw line is split, so separator spacing matters. There must be six parts,
                // and the first and last page fields must match. Otherwise an exception is thrown.
                var parts = line.Split(new string[] { "PG", "BULLETIN#", "@", "OPTIONS" }, StringSplitOptions.None);
                if (parts.Length != 6 || parts[1] != parts[5])
                    throw new Exception("Unknown section format.");

                // A page that parses but carries another section code is not an error: the method
                // returns false.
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

        public override string Name => "Section48_E_Mini_S_And_P_500_Put_Options.pdf";
    }
}

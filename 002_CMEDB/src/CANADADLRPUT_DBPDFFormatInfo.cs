/*
 * Reads section 30 of the bulletin PDF, the Canadian dollar put options. A page heading counts
 * only if it names Canadian dollar put options and its parsed section code is 30. Option blocks
 * open on the "CANADADLRPUT" title or on a weekly put series. The column template places each
 * field of a row. This type does not override IsStartFutMarker or PositionFutMarkers, so the
 * DBPDFFormatInfo versions of those apply here.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace CMEDB
{
    class CANADADLRPUT_DBPDFFormatInfo : DBPDFFormatInfo
    {
        public override int SectionCode => 30;

        public override bool IsStartOptMarker(string line)
        {
            var l = line.Replace(" ", "");

            // Spaces are removed first, so spacing in the title line does not matter, but case
            // does.
            var res = l == "CANADADLRPUT";

            if (res) return res;

            //WKCD-01A-P       Weekly Canadian Dollar Put P
            res = Regex.IsMatch(l, "^WKCD-[0-9]{1,2}[A-Z]-P");
            // The regex ends in "-P", so weekly call series such as WKCD-01A-C do not open a block
            // here.
            return res;
        }

        protected override bool TryParsePageHeader(string line, out PdfPageHeadingInfo headerInfo)
        {
            var lineSansSpaces = line.Replace(" ", "");
            if (!(lineSansSpaces.StartsWith("PG") && lineSansSpaces.Contains("CANADIANDOLLARPUTOPTIONS")))
            {
                headerInfo = null;
                return false;
            }
            else
            {
                // The split uses the raw line, so "BULLETIN#" must appear with no space inside it.
                // There must be exactly six parts, and the text after the last separator must
                // match the page text after the first "PG" character for character. Otherwise an
                // exception is thrown rather than false being returned.
                var parts = line.Split(new string[] { "PG", "BULLETIN#", "@", "OPTIONS" }, StringSplitOptions.None);
                if (parts.Length != 6 || parts[1] != parts[5])
                    throw new Exception("Unknown section format.");

                // Int32.Parse and DateTime.Parse throw on text they cannot read, so a malformed
                // heading stops the parse.
                headerInfo = new PdfPageHeadingInfo(Int32.Parse(parts[1]),
                                                    parts[2],
                                                    parts[3],
                                                    DateTime.Parse(parts[4]));


                //// because options and futures sections can be split we cannot check for the option section only here.
                return headerInfo.bulletinSectionCode == SectionCode;
            }
        }

        public override float CharSpacing => 3.602997f;

        protected override string PositionOptMarkers =>
             //   call put  Yr/Mo/Day              strike        sett        vol              oInt       pchg   date      close high    low       eod      pchg
             "     |         |                       |           |           |                  |         |      |         |       |       |           |      |            |";
        public override string Name => "Section30_Canadian_Dollar_Put_Options.pdf";

    }
}

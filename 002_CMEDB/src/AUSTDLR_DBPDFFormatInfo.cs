/*
 * Reads section 38 of the bulletin PDF, where Australian and New Zealand dollar options and their
 * futures share one section. Page headings are matched, split into page, bulletin and date fields,
 * and kept only when their section code is 38. Option and futures blocks are found by their title
 * lines, and fixed column templates give where each field of a row sits. Every member is an
 * override of DBPDFFormatInfo.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace CMEDB
{
    class AUSTDLR_DBPDFFormatInfo : DBPDFFormatInfo
    {
        public override int SectionCode => 38;

        public override bool IsStartOptMarker(string line)
        {
            // Spaces are stripped before every comparison, so "AUST DLR CALL" still matches, but
            // the match stays case-sensitive.
            var l = line.Replace(" ", "");

            var res = l == "AUSTDLRCALL" || l == "AUSTDLRPUT";

            if (res) return res;

            //WKAD-01A-C      Weekly Australian Dollar Option C
            res = Regex.IsMatch(l, "^WKAD-[0-9]{1,2}[A-Z]-[CP]");
            // The weekly pattern is anchored only at the start, so the series text after the C or
            // P suffix is ignored, and both calls and puts open a block.
            return res;
        }

        protected override bool TryParsePageHeader(string line, out PdfPageHeadingInfo headerInfo)
        {
            var lineSansSpaces = line.Replace(" ", "");
            if (!(lineSansSpaces.StartsWith("PG") && lineSansSpaces.Contains("AUSTRALIANDOLLARANDNEWZEALANDDOLLAROPTIONS")))
            {
                headerInfo = null;
                return false;
            }
            else
            {
                // The split runs on the raw line, so "BULLETIN#" must have no inner space or the
                // part count fails. Five separators give six parts: part 1 is parsed as an int,
                // parts 2 and 3 are kept as text, part 4 goes to DateTime.Parse, which follows the
                // current culture, and part 5 must equal part 1 exactly, spaces included.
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

        public override float CharSpacing => 3.902893f;

        /// <summary>
        /// Each '|' lines up under a heading in the comment above, so moving one moves that
        /// column's boundary.
        /// </summary>
        protected override string PositionOptMarkers =>
             //   call put  Yr/Mo/Day              strike        sett        vol              oInt       pchg   date      close high    low       eod      pchg
             "    |        |                      |          |          |              |            |     |        |      |      |           |     |          |";

        public override bool IsStartFutMarker(string line)
        {
            var l = line.Replace(" ", "");

            var res = l == "AUSTDLRFUT";
            return res;
        }

        protected override string PositionFutMarkers =>
               // p01    p04                 p05         p06        p08                  pxx         p09         p10  
               //WKEC-01A-C      Weekly Cme$Euro Fx C    $         51500       1.32000TS($6dec16)   19.36 -4.63+0.05      1        17-Dec-2015     19.22 19.27 15.72 eod      -5.16
              "    |      |                  |           |          |                    |        |         |      |       |       |       |       |          |";

        public override string Name => "Section38_Australian_Dollar_New_Zealand_Dollar_Options.pdf";

    }
}

using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace CMEDB
{
    /// <summary>
    /// Section 39, Euro FX and CME$ Index options, holding both option blocks and a futures block
    /// on the same pages.
    /// </summary>
    class EUROFX_DBPDFFormatInfo : DBPDFFormatInfo
    {
        public override int SectionCode => 39;

        public override bool IsStartOptMarker(string line)
        {
            var l = line.Replace(" ", "");

            var res = l == "EUROFXCALL" || l == "EUROFXPUT";

            if (res) return res;


            // Weekly series also start a block, for example "WKEC-1A-C" or "WKEC-01A-C" once spaces
            // are gone; the suffix C or P allows calls and puts, and the series name may follow.
            res = Regex.IsMatch(l, "^WKEC-[0-9]{1,2}[A-Z]-[CP]");
            return res;
        }

        protected override bool TryParsePageHeader(string line, out PdfPageHeadingInfo headerInfo)
        {
            var lineSansSpaces = line.Replace(" ", "");
            if (!(lineSansSpaces.StartsWith("PG") && lineSansSpaces.Contains("EUROFX&CME$INDEXOPTIONS")))
            {
                headerInfo = null;
                return false;
            }
            else
            {
                // The heading must yield six parts with matching section numbers at index 1 and 5,
                // otherwise an exception is thrown.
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

        public override string Name => "Section39_Euro_FX_And_Cme$Index_Options.pdf";

        /// <summary>
        /// The futures block starts only on the exact text EUROFXFUT after spaces are removed.
        /// </summary>
        public override bool IsStartFutMarker(string line)
        {
            var l = line.Replace(" ", "");

            var res = l == "EUROFXFUT";
            return res;
        }

        /// <summary>
        /// Each bar marks a column boundary in the futures rows; moving one shifts every field that
        /// follows it.
        /// </summary>
        protected override string PositionFutMarkers =>
               // p01    p04                 p05         p06        p08                  pxx         p09         p10  
               //WKEC-01A-C      Weekly Cme$Euro Fx C    $         51500       1.32000TS($6dec16)   19.36 -4.63+0.05      1        17-Dec-2015     19.22 19.27 15.72 eod      -5.16
              "    |        |                   |           |          |                    |           |           |       |       |       |        |        |         |";
    }
}

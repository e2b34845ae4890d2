using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace CMEDB
{
    /// <summary>
    /// Section 29 holds Canadian dollar calls only; puts are in section 30, so the weekly pattern
    /// accepts only the C suffix.
    /// </summary>
    class CANADADLRCALL_DBPDFFormatInfo : DBPDFFormatInfo
    {
        public override int SectionCode => 29;

        public override bool IsStartOptMarker(string line)
        {
            var l = line.Replace(" ", "");

            var res = l == "CANADADLRCALL";

            if (res) return res;

            //WKCD-01A-C       Weekly Canadian Dollar Call C
            res = Regex.IsMatch(l, "^WKCD-[0-9]{1,2}[A-Z]-C");
            return res;
        }

        protected override bool TryParsePageHeader(string line, out PdfPageHeadingInfo headerInfo)
        {
            var lineSansSpaces = line.Replace(" ", "");
            if (!(lineSansSpaces.StartsWith("PG") && lineSansSpaces.Contains("CANADIANDOLLARCALLOPTIONS")))
            {
                headerInfo = null;
                return false;
            }
            else
            {
                // Six parts are required, with the section number in parts[1] repeated in
                // parts[5]; a different count throws.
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

        protected override string PositionOptMarkers =>
             //   call put  Yr/Mo/Day              strike        sett        vol              oInt       pchg   date      close high    low       eod      pchg
             "     |         |                       |           |           |                  |         |      |         |       |       |           |      |            |";

        /// <summary>
        /// The futures block in this section starts on the text CANADADLRFUT.
        /// </summary>
        public override bool IsStartFutMarker(string line)
        {
            var l = line.Replace(" ", "");

            return l == "CANADADLRFUT";
        }

        /// <summary>
        /// Futures column boundaries for this section; each bar starts a new field.
        /// </summary>
        protected override string PositionFutMarkers =>
               // p01    p04                 p05         p06        p08                  pxx         p09         p10  
               //WKEC-01A-C      Weekly Cme$Euro Fx C    $         51500       1.32000TS($6dec16)   19.36 -4.63+0.05      1        17-Dec-2015     19.22 19.27 15.72 eod      -5.16
              "    |        |                    |           |          |                    |           |          |       |       |       |        |        |         |";


        public override string Name => "Section29_Canadian_Dollar_Call_Options.pdf";

    }
}

using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace CMEDB
{
    /// <summary>
    /// Section 33, Japanese yen calls; the marker text is JAPANYEN even though the heading reads
    /// JAPANESEYEN.
    /// </summary>
    class JAPANESEYENCALL_DBPDFFormatInfo : DBPDFFormatInfo
    {
        public override int SectionCode => 33;

        public override bool IsStartOptMarker(string line)
        {
            var l = line.Replace(" ", "");

            var res = l == "JAPANYENCALL";

            if (res) return res;

            //WKJY-01A-C       Weekly Japanese Yen Call C
            res = Regex.IsMatch(l, "^WKJY-[0-9]{1,2}[A-Z]-C");
            return res;
        }

        protected override bool TryParsePageHeader(string line, out PdfPageHeadingInfo headerInfo)
        {
            var lineSansSpaces = line.Replace(" ", "");
            if (!(lineSansSpaces.StartsWith("PG") && lineSansSpaces.Contains("JAPANESEYENCALLOPTIONS")))
            {
                headerInfo = null;
                return false;
            }
            else
            {
                // Throws on a heading that does not split into six parts with matching section
                // numbers.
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
        /// The yen futures block starts on JAPANYENFUT after spaces are removed.
        /// </summary>
        public override bool IsStartFutMarker(string line)
        {
            var l = line.Replace(" ", "");

            return l == "JAPANYENFUT";
        }

        protected override string PositionFutMarkers =>
               // p01    p04                 p05         p06        p08                  pxx         p09         p10  
               //WKEC-01A-C      Weekly Cme$Euro Fx C    $         51500       1.32000TS($6dec16)   19.36 -4.63+0.05      1        17-Dec-2015     19.22 19.27 15.72 eod      -5.16
              "    |        |                   |           |           |                    |           |          |       |       |       |         |        |         |";

        public override string Name => "Section33_Japanese_Yen_Call_Options.pdf";
    }
}

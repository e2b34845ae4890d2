/*
 * Reads section 64 of the bulletin PDF, the metals options. Page headings containing
 * "METALSOPTIONPRODUCTS" are parsed and kept only for section code 64. Option blocks open on a
 * fixed list of put and call titles. "COMEX" is removed both when matching titles and when
 * formatting commodity names, so the two stay consistent. No futures settlement price is reported
 * for this section.
 */
using System;
using System.Linq;

namespace CMEDB
{
    class GOLD_DBPDFFormatInfo : DBPDFFormatInfo
    {
        public override int SectionCode => 64;

        public override bool IsStartOptMarker(string line)
        {
            // Removing "COMEX" as well as spaces means the list holds names without that prefix.
            // For example, "OG CALL COMEX GOLD OPTIONS" becomes "OGCALLGOLDOPTIONS".
            var l = line.Replace(" ", "").Replace("COMEX", "");
            return l == "OGPUTGOLDOPTIONS"
                || l == "OGCALLGOLDOPTIONS"
                || l == "SOPUTSILVEROPTIONS"
                || l == "SOCALLSILVEROPTIONS"
                || l == "POPUTPLATINUMOPTIONS"
                || l == "POCALLPLATINUMOPTIONS"
                || l == "HROPUTU.S.STEELAPO"
                || l == "HROCALLU.S.STEELAPO"
                || l == "PAOPUTNYMEXPALLADIUMOPTIONS"
                || l == "PAOCALLNYMEXPALLADIUMOPTIONS"
                || l == "ICTPUTIRONORE62%FECFRCHINAAPO"
                || l == "ICTCALLIRONORE62%FECFRCHINAAPO"
                || l == "HXPUTCOPPEROPTIONS"
                || l == "HXCALLCOPPEROPTIONS"
            ;
        }

        protected override bool TryParsePageHeader(string line, out PdfPageHeadingInfo headerInfo)
        {
            var lineSansSpaces = line.Replace(" ", "");
            if (!(lineSansSpaces.StartsWith("PG") && lineSansSpaces.Contains("METALSOPTIONPRODUCTS")))
            {
                headerInfo = null;
                return false;
            }
            else
            {
                // The split uses "OPTIONPRODUCTS", the wording of this heading. Splitting on
                // "OPTIONS" would not break there, since that text does not occur in it, and the
                // part count would fail.
                var parts = line.Split(new string[] { "PG", "BULLETIN#", "@", "OPTIONPRODUCTS" }, StringSplitOptions.None);
                if (parts.Length != 6 || parts[1] != parts[5])
                    throw new Exception("Unknown section format.");

                // A page whose parsed code is not 64 returns false. Unreadable numbers or dates
                // throw instead.
                headerInfo = new PdfPageHeadingInfo(Int32.Parse(parts[1]),
                                                    parts[2],
                                                    parts[3],
                                                    DateTime.Parse(parts[4]));


                //// because options and futures sections can be split we cannot check for the option section only here.
                return headerInfo.bulletinSectionCode == SectionCode;
            }
        }

        public override bool HasFuturesSettPrice => false;
        public override float CharSpacing => 3.594069f;

        /// <summary>
        /// This template starts with the date, then strike and call/put. Several '|' marks sit
        /// between them, so moving one shifts every field after it.
        /// </summary>
        protected override string PositionOptMarkers => //   Yr/Mo/Day      strike      call put    sett        vol         oInt    pchg      date          close high    low       eod      pchg
                                                        "     |    |     |         |         |                 |                   |                  |        |       |     |        |       |        |       |       |";

        public override string FormatOptionComodName(string comod)
        {
            // "COMEX" is removed before the base formatting runs, so names match the titles
            // accepted by IsStartOptMarker.
            return base.FormatOptionComodName(comod.Replace("COMEX", ""));
        }

        public override string Name => "Section64_Metals_Option_Products.pdf";
    }
}

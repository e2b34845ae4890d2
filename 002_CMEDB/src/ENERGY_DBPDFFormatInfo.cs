/*
 * Reads section 63 of the bulletin PDF, the energy options. Page headings containing
 * "ENERGYOPTIONS" are parsed into heading info and kept only for section code 63. Option blocks
 * open on a fixed list of crude oil, heating oil and natural gas titles. This section reports no
 * futures settlement price. Its column template starts with the date rather than call or put.
 */
using System;
using System.Linq;

namespace CMEDB
{
    class ENERGY_DBPDFFormatInfo : DBPDFFormatInfo
    {
        public override int SectionCode => 63;

        public override bool IsStartOptMarker(string line)
        {
            // "COMEX" is removed along with spaces, so a title carrying that prefix matches the
            // same list entries as one without it.
            var l = line.Replace(" ", "").Replace("COMEX", "");
            return l == "LOCALLNYMEXCRUDEOILOPTIONS(PHY)"
                || l == "LOCALLNYMEXCRUDEOILOPTIONS(PHY)"
                || l == "LOPUTNYMEXCRUDEOILOPTIONS(PHY)"
                || l == "OHCALLNYMEXHEATINGOIL(PHY)OPTIONS"
                || l == "OHPUTNYMEXHEATINGOIL(PHY)OPTIONS"
                || l == "ONCALLNYMEXNATURALGASOPTIONS(PHY)"
                || l == "ONPUTNYMEXNATURALGASOPTIONS(PHY)"
            ;
        }

        protected override bool TryParsePageHeader(string line, out PdfPageHeadingInfo headerInfo)
        {
            var lineSansSpaces = line.Replace(" ", "");
            if (!(lineSansSpaces.StartsWith("PG") && lineSansSpaces.Contains("ENERGYOPTIONS")))
            {
                headerInfo = null;
                return false;
            }
            else
            {
                // Six parts are required from the raw-line split, with the first and last page
                // fields equal. A heading that breaks this throws rather than returning false.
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

        /// <summary>
        /// Set to false for this section.
        /// </summary>
        public override bool HasFuturesSettPrice => false;
        public override float CharSpacing => 3.594069f;

        /// <summary>
        /// The '|' marks follow the order Yr/Mo/Day, strike, call/put shown in the comment. Reusing
        /// a template from a currency section would misplace every field.
        /// </summary>
        protected override string PositionOptMarkers => //   Yr/Mo/Day      strike      call put    sett        vol         oInt    pchg      date          close high    low       eod      pchg
                                                        "     |    |     |         |        |                 |               |                  |          |       |       |        |       |        |       |        |";

        public override string Name => "Section63_Energy_Options_Products.pdf";

    }
}

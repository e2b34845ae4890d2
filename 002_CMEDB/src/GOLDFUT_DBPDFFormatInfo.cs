/*
 * Reads section 62 of the bulletin PDF, the metal futures. It holds no options: IsStartOptMarker
 * always returns false, and the option template is empty. Page headings are matched on
 * "METALFUTURESPRODUCTS" and split on "FUTURESPRODUCTS" instead of "OPTIONS". Only the gold and
 * silver futures titles open a block.
 */
using System;
using System.Linq;

namespace CMEDB
{
    class GOLDFUT_DBPDFFormatInfo : DBPDFFormatInfo
    {
        public override int SectionCode => 62;

        public override bool IsStartOptMarker(string line)
        {
            // Always false, so no line in this section is treated as the start of an option block.
            return false;
        }
        protected override string PositionOptMarkers => "";

        protected override bool TryParsePageHeader(string line, out PdfPageHeadingInfo headerInfo)
        {
            var lineSansSpaces = line.Replace(" ", "");
            if (!(lineSansSpaces.StartsWith("PG") && lineSansSpaces.Contains("METALFUTURESPRODUCTS")))
            {
                headerInfo = null;
                return false;
            }
            else
            {
                // The fourth separator is "FUTURESPRODUCTS" to match this heading, and it must
                // appear unspaced in the raw line. Six parts are required, with part 1 equal to
                // part 5, or the method throws.
                var parts = line.Split(new string[] { "PG", "BULLETIN#", "@", "FUTURESPRODUCTS" }, StringSplitOptions.None);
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

        public override string Name => "Section62_Metals_Futures_Products.pdf";

        public override bool IsStartFutMarker(string line)
        {
            var l = line.Replace(" ", "");

            // Exact, case-sensitive matches on the space-free title. Any other metal futures title
            // does not open a block.
            var res = l == "GCFUTCOMEXGOLDFUTURES" ||
                l == "SIFUTCOMEXSILVERFUTURES"
                ;
            return res;
        }

        /// <summary>
        /// Each '|' marks a column boundary in a futures row.
        /// </summary>
        protected override string PositionFutMarkers => "    |     |       |             |                  |                 |                    |        |       |        |         |      |          |";
    }
}

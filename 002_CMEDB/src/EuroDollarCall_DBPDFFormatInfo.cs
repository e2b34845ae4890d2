using System;
using System.Linq;

namespace CMEDB
{
    /// <summary>
    /// Section 52, Eurodollar calls; its strikes carry a pre/RTH volume column before the volume,
    /// fifteen columns in all (StrikeParser.ParseEuroDollarCall).
    /// </summary>
    class EuroDollarCall_DBPDFFormatInfo : DBPDFFormatInfo
    {
        public override int SectionCode => 52;

        public override bool IsStartOptMarker(string line)
        {
            var l = line.Replace(" ", "");

            return l == "EURODOLLARCALL";
        }

        protected override bool TryParsePageHeader(string line, out PdfPageHeadingInfo headerInfo)
        {
            var lineSansSpaces = line.Replace(" ", "");
            if (!(lineSansSpaces.StartsWith("PG") && lineSansSpaces.Contains("EURODOLLARCALLOPTIONS")))
            {
                headerInfo = null;
                return false;
            }
            else
            {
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
             //   strike   open range         high        low         closing range      sett      pchg   delta    exer    pnt/rth vol   oInt       pchg   high         low
             "     |         |                       |           |           |                  |         |      |         |       |       |       |           |      |            |";

        public override string Name => "Section52_Eurodollar_Call_Options.pdf";
    }
}

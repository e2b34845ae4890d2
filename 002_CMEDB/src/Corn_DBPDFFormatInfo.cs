using System;
using System.Linq;

namespace CMEDB
{
    /// <summary>
    /// Section 56, corn options; the strikes are read in the currency layout.
    /// </summary>
    class Corn_DBPDFFormatInfo : DBPDFFormatInfo
    {
        public override int SectionCode => 56;

        public override bool IsStartOptMarker(string line)
        {
            var l = line.Replace(" ", "");

            return l == "CORNCALL"
                || l == "CORNPUT";
        }

        protected override bool TryParsePageHeader(string line, out PdfPageHeadingInfo headerInfo)
        {
            var lineSansSpaces = line.Replace(" ", "");
            if (!(lineSansSpaces.StartsWith("PG") && lineSansSpaces.Contains("CORNOPTIONS")))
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
             //   call put  Yr/Mo/Day              strike        sett        vol              oInt       pchg   date      close high    low       eod      pchg
             "     |         |                       |           |           |                  |         |      |         |       |       |           |      |            |";

        public override string Name => "Section56_Corn_Options.pdf";
    }
}

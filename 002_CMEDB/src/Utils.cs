using System;

namespace CMEDB
{
    public static class Utils
    {
        /// <summary>
        /// Fills a file name mask: {0} is the section code, {1} the bulletin date and {2} the
        /// bulletin number, e.g. Section{0:00}_{1:yyyyMMdd}_{2}.csv.
        /// </summary>
        public static string FillMask(string mask, int sectionCode, DateTime bulletinDate, int bulletinNumber)
        {
            return string.Format(mask, sectionCode, bulletinDate, bulletinNumber);
        }
    }
}

/*
 * Holds the fields read from one bulletin page header; two headers are equal only when section
 * code, number, name, date and IsFinal all match.
 */
using System;

namespace CMEDB
{
    /// <summary>
    /// One page header of a bulletin section. Headers are equal by value, so every page can be
    /// checked against page 1.
    /// </summary>
    public class PdfPageHeadingInfo
    {
        public int bulletinSectionCode;
        public int bulletinNumber;
        public string bulletinName;
        public DateTime bulletinDate;

        public bool IsFinal { get; set; }

        public PdfPageHeadingInfo(int bulletinSectionCode, string bulletinNumber, string bulletinName, DateTime bulletinDate)
        {
            this.bulletinSectionCode = bulletinSectionCode;
            // The number arrives as header text, and int.Parse throws FormatException unless it is
            // a plain integer.
            this.bulletinNumber = int.Parse(bulletinNumber);
            this.bulletinName = bulletinName;
            this.bulletinDate = bulletinDate;
        }

        public override bool Equals(object obj)
        {
            var other = obj as PdfPageHeadingInfo;
            return other != null
                && bulletinSectionCode == other.bulletinSectionCode
                && bulletinNumber == other.bulletinNumber
                && bulletinName == other.bulletinName
                && bulletinDate == other.bulletinDate
                && IsFinal == other.IsFinal;
        }

        public override int GetHashCode()
        {
            // Hashes only section, number and date, which equal headers always share, so it agrees
            // with Equals even though Equals also checks name and IsFinal.
            return bulletinSectionCode ^ bulletinNumber ^ bulletinDate.GetHashCode();
        }
    }
}

/*
 * Writes parser callbacks as semicolon-separated lines to a TextWriter, starting with the source
 * path in brackets. ProcessSectionInfo stores the bulletin date, number and section code, which
 * feed the optional line prefix and FillMask. Futures rows and strike rows each get a quoted
 * header before the first row of their kind, and every row's volume and open interest figures are
 * added to running sums. ProcessFutTotal and ProcessTotal print the reported totals, add a
 * computed line when the sums disagree unless NoTotal is set, and then reset the sums for the next
 * group. ProcessStop writes a closing line and flushes the writer.
 */
using System;
using System.IO;

namespace CMEDB {
    public class CSVListener : ICMEDBParserListener {
        /// <summary>
        /// Header cells use this pattern plus a semicolon, so a label HIGH is written as "HIGH";
        /// and an empty label as a pair of quotes.
        /// </summary>
        const string csvString = "\"{0}\"";
        protected TextWriter output;

        /// <summary>
        /// Running sums of the futures rows since the last ProcessFutTotal, which compares them
        /// with the reported totals and then sets them back to zero.
        /// </summary>
        protected int fut_oi_ch;
        protected int fut_oi;
        protected int fut_globex_vol;
        protected int fut_rth_vol;
        /// <summary>
        /// Running sums of the strike rows since the last ProcessTotal, checked and reset there in
        /// the same way.
        /// </summary>
        protected int opt_total_vol;
        protected int opt_total_oi;
        protected int opt_total_oi_ch;

        /// <summary>
        /// Set by ProcessSectionInfo; FillMask needs that call first, because Int32.Parse throws on
        /// the section code while it is still null.
        /// </summary>
        private int bulletinNumber;
        private DateTime bulletinDate;
        private string sectionCode;

        /// <summary>
        /// NoTotal suppresses the computed-total lines, PrefixLinesWithDateAndNumber puts date and
        /// bulletin number in front of data lines, and ZeroCab changes the text CAB in strike rows
        /// to 0.
        /// </summary>
        private bool _NoTotal;
        private bool _PrefixLinesWithDateAndNumber;
        private bool _ZeroCab;

        public bool NoTotal {
            get { return _NoTotal; }
            set { _NoTotal = value; }
        }

        public bool PrefixLinesWithDateAndNumber {
            get { return _PrefixLinesWithDateAndNumber; }
            set { _PrefixLinesWithDateAndNumber = value; }
        }

        public bool ZeroCab {
            get { return _ZeroCab; }
            set { _ZeroCab = value; }
        }


        /// <summary>
        /// True until the first strike row has been written, so that its header comes out once,
        /// just before that row.
        /// </summary>
        protected bool isFirstStrike = true;
        private bool isFirstFut = true;

        public CSVListener(TextWriter output, String sourcePath) {
            this.output = output;
            // The bracketed source path is always the first line written, before any section or
            // row.
            output.WriteLine("[" + sourcePath + "]");

            PrefixLinesWithDateAndNumber = false;
            NoTotal = false;
        }

        /// <summary>
        /// When prefixing is on, each line starts with the bulletin date in the current culture's
        /// short date format and the bulletin number, both followed by a semicolon, for example a
        /// date and then 123;. It is also written before each header, so the headers shift by the
        /// same two fields as the rows.
        /// </summary>
        protected void WriteLinePrefix() {
            if (PrefixLinesWithDateAndNumber) {
                output.Write(bulletinDate.ToShortDateString());
                output.Write(";");
                output.Write(bulletinNumber);
                output.Write(";");
            }
        }

        public virtual void ProcessFutTotal(int rth_vol, int globex_vol, int oi, int oi_ch) {
            WriteLinePrefix();
            // The reported figures are written first, with empty fields between the label and the
            // four numbers.
            output.WriteLine("FUTURES TOTAL;;;;;;;;;;;;;" + rth_vol + ";" + globex_vol + ";" + oi + ";" + oi_ch);
            if (!NoTotal) {
                // The computed line appears only when at least one of the four sums differs from
                // the reported value; if the rows add up to an RTH volume of 480 against a
                // reported 500, both lines are written.
                if (fut_rth_vol != rth_vol || fut_globex_vol != globex_vol || fut_oi != oi || fut_oi_ch != oi_ch) {
                    WriteLinePrefix();
                    output.WriteLine("COMPUTED FUTURES TOTAL;;;;;;;;;;;;;" + fut_rth_vol + ";" + fut_globex_vol + ";" + fut_oi + ";" + fut_oi_ch);
                }
            }
            // The sums are reset whether or not the computed line was written, so each total is
            // compared only with the rows that came after the previous total.
            fut_rth_vol = 0;
            fut_globex_vol = 0;
            fut_oi = 0;
            fut_oi_ch = 0;
        }
        public virtual void ProcessFut(FuturesInfo fut) {
            // The header is written once, before the first futures row, with the same line prefix
            // as the rows.
            if (isFirstFut) {
                WriteLinePrefix();
                WriteFutHeader();
                isFirstFut = false;
            }
            WriteLinePrefix();
            output.WriteLine(fut.ToString());
            // These sums keep growing until ProcessFutTotal reads and resets them.
            fut_rth_vol += fut.RthVolume;
            fut_globex_vol += fut.GlobexVolume;
            fut_oi += fut.OpenInterest;
            fut_oi_ch += fut.OpenInterestChange;

        }
        protected void WriteFutHeader() {
            // Nineteen quoted cells, each followed by a semicolon, so the header line ends with a
            // trailing separator.
            output.Write(String.Format(csvString + ";", ""));
            output.Write(String.Format(csvString + ";", ""));
            output.Write(String.Format(csvString + ";", ""));
            output.Write(String.Format(csvString + ";", ""));
            output.Write(String.Format(csvString + ";", "OPEN RANGE (start)"));
            output.Write(String.Format(csvString + ";", "OPEN RANGE (end)"));
            output.Write(String.Format(csvString + ";", "HIGH"));
            output.Write(String.Format(csvString + ";", "LOW"));
            output.Write(String.Format(csvString + ";", "CLOSING RANGE (start)"));
            output.Write(String.Format(csvString + ";", "CLOSING RANGE (end)"));
            output.Write(String.Format(csvString + ";", "SETT.PRICE"));
            output.Write(String.Format(csvString + ";", "PT. CHGE"));
            output.Write(String.Format(csvString + ";", "RECIPROCAL"));
            output.Write(String.Format(csvString + ";", "RTH VOLUME"));
            output.Write(String.Format(csvString + ";", "GLOBEX VOLUME"));
            output.Write(String.Format(csvString + ";", "OPEN INTEREST"));
            output.Write(String.Format(csvString + ";", "OPEN INTEREST CHANGE"));
            output.Write(String.Format(csvString + ";", "CONTRACT HIGH"));
            output.Write(String.Format(csvString + ";", "CONTRACT LOW"));
            output.WriteLine();
        }
        public virtual void ProcessStrike(Strike strike) {
            if (isFirstStrike) {
                WriteLinePrefix();
                WriteStrikeHeader();
                isFirstStrike = false;
            }
            WriteLinePrefix();
            // The replacement applies to every occurrence of CAB anywhere in the formatted row,
            // not only to one field.
            if (ZeroCab)
                output.WriteLine(strike.ToString().Replace("CAB", "0"));
            else
                output.WriteLine(strike.ToString());
            // These strike sums are what ProcessTotal checks against the reported totals.
            opt_total_oi += strike.OpenInterest;
            opt_total_oi_ch += strike.OpenInterestChange;
            opt_total_vol += strike.VolumeTradesCleared;
        }

        protected void WriteStrikeHeader() {
            // Like the futures header, nineteen quoted cells, here with three empty ones before
            // STRIKE.
            output.Write(String.Format(csvString + ";", ""));
            output.Write(String.Format(csvString + ";", ""));
            output.Write(String.Format(csvString + ";", ""));

            output.Write(String.Format(csvString + ";", "STRIKE"));
            output.Write(String.Format(csvString + ";", "OPEN RANGE (start)"));
            output.Write(String.Format(csvString + ";", "OPEN RANGE (end)"));
            output.Write(String.Format(csvString + ";", "HIGH"));
            output.Write(String.Format(csvString + ";", "LOW"));
            output.Write(String.Format(csvString + ";", "CLOSING RANGE (start)"));
            output.Write(String.Format(csvString + ";", "CLOSING RANGE (end)"));
            output.Write(String.Format(csvString + ";", "SETT.PRICE"));
            output.Write(String.Format(csvString + ";", "PT.CHGE."));
            output.Write(String.Format(csvString + ";", "DELTA"));
            output.Write(String.Format(csvString + ";", "EXERCISES"));
            output.Write(String.Format(csvString + ";", "VOLUME TRADES CLEARED"));
            output.Write(String.Format(csvString + ";", "OPEN INTEREST"));
            output.Write(String.Format(csvString + ";", "OPEN INTEREST CHANGE"));
            output.Write(String.Format(csvString + ";", "CONTRACT HIGH"));
            output.Write(String.Format(csvString + ";", "CONTRACT LOW"));
            output.WriteLine();
        }

        #region ICMEDBParserListener Members


        public void ProcessSectionInfo(int bulletinSectionCode, string bulletinName, int bulletinNumber, DateTime bulletinDate, bool isFinal) {
            this.bulletinDate = bulletinDate;
            this.bulletinNumber = bulletinNumber;
            // Stored as two digits, so 7 becomes "07"; FillMask parses it back to an int.
            sectionCode = bulletinSectionCode.ToString("00");
            // The section line is written without the date and number prefix, even when prefixing
            // is on.
            output.WriteLine("Section;" + bulletinSectionCode+";Name;"+bulletinName+";N;"+bulletinNumber+";Date;"+bulletinDate.ToShortDateString());
        }

        #endregion

        #region IParserListener Members

        public void Error(Exception ex, string line) {
            // The message and the raw input line go on one line, also without the prefix.
            output.WriteLine("PARSE ERROR;" + ex.Message + ";" + line);
        }

        #endregion
       

        #region IParserListener Members

        public void ProcessTotal(int total_vol, int total_oi, int total_oi_ch,string contractName,DateTime contractDate,decimal futuresSettPrice) {
            WriteLinePrefix();
            output.WriteLine("FuturesSettPrice;" + futuresSettPrice);
            WriteLinePrefix();
            // The reported option totals come after their own run of empty fields and end with
            // three empty trailing fields.
            output.WriteLine("DB TOTAL;;;;;;;;;;;;;;" + total_vol + ";" + total_oi + ";" + total_oi_ch+";;;");
            if (!NoTotal) {
                if (opt_total_vol != total_vol || opt_total_oi != total_oi || opt_total_oi_ch != total_oi_ch) {
                    WriteLinePrefix();
                    output.WriteLine("COMPUTED TOTAL;;;;;;;;;;;;;;" + opt_total_vol + ";" + opt_total_oi + ";" + opt_total_oi_ch+";;;");
                }
            }
            // Reset after the check so the next group of strikes starts from zero.
            opt_total_oi = 0;
            opt_total_oi_ch = 0;
            opt_total_vol = 0;
        }

        #endregion

        #region IParserListener Members


        public void ProcessStop(string line) {
            // Surrounding whitespace of the stop line is trimmed, and the flush pushes everything
            // buffered so far to the writer's target.
            output.WriteLine("STOPPED ON "+line.Trim());
            output.Flush();
        }

        #endregion

        public string FillMask(string fileOut) {
            // Passes the stored section code, date and number to Utils.FillMask, so it depends on
            // ProcessSectionInfo having run.
            return Utils.FillMask(fileOut, Int32.Parse(sectionCode), bulletinDate, bulletinNumber);
        }
    }
}

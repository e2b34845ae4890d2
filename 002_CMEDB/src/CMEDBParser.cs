/*
 * Reads a bulletin PDF with iTextSharp and reports its option strikes, option totals, futures
 * lines and futures totals to a listener. ParseInternal extracts each page's text, picks the
 * layout from the page 1 heading with DetectSectionType, and has Refine keep only data lines
 * across pages. It then reports the section heading and hands the collected lines to the line
 * parser Parse(List). The chosen format, the page 1 heading and the two start-marker flags are
 * instance fields, reset at the start of each parse and shared by every later step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.parser;
using System.IO;
using System.Text.RegularExpressions;

namespace CMEDB
{
    public class CMEDBParser
    {
        /// <summary>
        /// May be null; every callback below is guarded, so parsing still runs without a listener.
        /// </summary>
        private ICMEDBParserListener parserListener;
        /// <summary>
        /// Set from the page 1 heading and consulted by every later step: extraction layout, stop
        /// lines, markers, strike and total parsing.
        /// </summary>
        private DBPDFFormatInfo DBPDFFormatInfo;
        /// <summary>
        /// Heading parsed from page 1; the heading of every later page must equal it, or Refine
        /// throws.
        /// </summary>
        private PdfPageHeadingInfo headerInfo;
        /// <summary>
        /// Set once the options or futures start marker has been seen, so later pages skip the
        /// marker search and copy data straight away.
        /// </summary>
        private bool dataMarkerFoundOpt;
        private bool dataMarkerFoundFut;

        #region Supported formats
        
        /// <summary>
        /// Filled once by the static constructor with one instance of each DBPDFFormatInfo subclass
        /// in this assembly. A subclass without a public parameterless constructor makes
        /// GetConstructor return null, and the type initializer then fails.
        /// </summary>
        public static List<DBPDFFormatInfo> supportedFormats = new List<DBPDFFormatInfo>();
        static CMEDBParser()
        {
            foreach (Type t in Assembly.GetExecutingAssembly().GetTypes() )
            {
                if (t.IsSubclassOf(typeof(DBPDFFormatInfo)))
                {
                    supportedFormats.Add((DBPDFFormatInfo)(t.GetConstructor(Type.EmptyTypes).Invoke(null)));
                }
            }
            // Sorted by Version descending, so versions 1, 3, 2 become 3, 2, 1 and
            // DetectSectionType tries the newest layout first.
            supportedFormats.Sort(new Comparison<DBPDFFormatInfo>((f1, f2) =>
                -f1.Version.CompareTo(f2.Version)));
        }

        #endregion

        #region Main parsing code

        /// <summary>
        /// The stream overload leaves the reader open and passes an empty source name.
        /// </summary>
        public void Parse(Stream source, ICMEDBParserListener parserListener)
        {
            PdfReader reader = new PdfReader(source);
            ParseInternal(reader, "", parserListener);
        }

        /// <summary>
        /// The path overload closes the reader even when parsing throws.
        /// </summary>
        public void Parse(string srcPath, ICMEDBParserListener parserListener)
        {
            PdfReader reader = new PdfReader(srcPath);
            try
            {
                ParseInternal(reader, srcPath, parserListener);
            }
            finally
            {
                reader.Close();
            }
        }

        /// <summary>
        /// Counts strike lines whose parse threw during the latest run; such lines are reported
        /// through Error and skipped.
        /// </summary>
        public int LineParseErrorCount { get; private set; }

        /// <summary>Main parsing code, common part for files and streams</summary>
        private void ParseInternal(PdfReader reader, string sourceName, ICMEDBParserListener parserListener)
        {
            LineParseErrorCount = 0;
            this.parserListener = parserListener;
            List<string> refinedLines = new List<string>();
            dataMarkerFoundOpt = false;
            dataMarkerFoundFut = false;
            DBPDFFormatInfo = null;
            for (int pageN = 1; pageN <= reader.NumberOfPages; pageN++)
            {
                CMEDB_ExtractionStrategy strategy = new CMEDB_ExtractionStrategy();
                // The filter array is empty, so every rendered text chunk reaches the strategy.
                IRenderListener renderListener = new FilteredTextRenderListener(strategy, new RenderFilter[]{});
                PdfContentStreamProcessor processor = new PdfContentStreamProcessor(renderListener);
                PdfDictionary dict = reader.GetPageN(pageN);
                PdfDictionary resource = dict.GetAsDict(PdfName.RESOURCES);
                processor.ProcessContent(ContentByteUtils.GetContentBytesForPage(reader, pageN), resource);

                if (DBPDFFormatInfo == null)
                {
                    // The format comes from the page 1 heading, and DetectSectionType throws when
                    // nothing matches, so a null format on a later page cannot normally occur.
                    if (pageN != 1) throw new Exception();
                    string str = strategy.GetResultantText();
                    DBPDFFormatInfo = DetectSectionType(str);
                }
                string page_str = strategy.GetFormattedText(DBPDFFormatInfo);

                // False means a stop line was met; the remaining pages are not read.
                if (!Refine(page_str, refinedLines, pageN))
                {
                    break;
                }
            }
            // The section heading is reported before any strike or futures callback, because
            // Parse(refinedLines) runs only afterwards.
            if (parserListener != null) parserListener.ProcessSectionInfo(
                headerInfo.bulletinSectionCode, 
                headerInfo.bulletinName,
                headerInfo.bulletinNumber,
                headerInfo.bulletinDate,
                headerInfo.IsFinal
            );
            Parse(refinedLines);
        }

        /// <summary>
        /// Removes spaces from each line, and treats one containing both PG and BULLETIN as a
        /// heading. The format then tries it, along with the last non-heading line before it. The
        /// first supported format whose TryParsePageHeader succeeds wins and fills headerInfo. The
        /// method throws if no heading in the text matches.
        /// </summary>
        private DBPDFFormatInfo DetectSectionType(string src)
        {
            string line;
            StringReader reader2 = new StringReader(src);

            bool finished = false;
            string prev = "";
            // finished is never set here; the loop ends by returning a match or by running out of
            // lines.
            while (!finished && (line = reader2.ReadLine()) != null)
            {
                string l = line.Replace(" ", "");
                if (l.Contains("PG") && l.Contains("BULLETIN"))
                {
                    foreach (DBPDFFormatInfo f in supportedFormats)
                    {
                        if (f.TryParsePageHeader(l, prev, out headerInfo))
                        {
                            DBPDFFormatInfo = f;
                            return f;
                        }
                    }
                }
                else
                {
                    prev = l;
                }
            }
            throw new Exception("Section is not supported");
        }

        /// <summary>
        /// Only the gold and energy layouts have a stop line; for the other formats the data runs
        /// until the last page.
        /// </summary>
        private bool IsStopLine(string tr)
        {
            if ((DBPDFFormatInfo is GOLD_DBPDFFormatInfo || DBPDFFormatInfo is ENERGY_DBPDFFormatInfo)
                && tr.Replace(" ", "").StartsWith("OPTIONSEOO'SANDBLOCKS"))
                return true;
            return false;
        }

        /// <summary>
        /// Works in three phases on one page. It finds the heading and checks it against page 1,
        /// then looks for a start marker if none was seen on earlier pages. Finally it copies data
        /// lines until a footer line. It returns false on a stop line and true when the page is
        /// done. A page without a heading is skipped on pages 1 and 2 but throws from page 3 on. A
        /// page that ends before a footer throws.
        /// </summary>
        private bool Refine(string src, List<string> res, int pageN)
        {
            string line = null;
            StringReader reader2 = new StringReader(src);

            bool finished = false;
            string prev = null;
            while (!finished && (line = reader2.ReadLine()) != null)
            {
                string l = line.Replace(" ", "");
                if (IsStopLine(l))
                    return false;
                if (l.Contains("PG") && l.Contains("BULLETIN"))
                {
                    PdfPageHeadingInfo headingInfo;
                    if (DBPDFFormatInfo.TryParsePageHeader(l, prev, out headingInfo))
                    {
                        // A heading that differs from page 1, for example from another bulletin,
                        // aborts the whole parse.
                        if (!headerInfo.Equals(headingInfo))
                            throw new Exception();
                        finished = true;
                    }
                }
                else
                {
                    prev = l;
                }
            }
            if (!finished)
            {
                if (pageN < 3)
                    return true;
                throw new Exception();
            }
            // Energy pages search for the options marker again on every page, so the marker line
            // is repeated in the output; Parse's option branch accepts a repeated marker when the
            // name is unchanged.
            if (DBPDFFormatInfo is ENERGY_DBPDFFormatInfo)
                dataMarkerFoundOpt = false;

            finished = false;
            if (!dataMarkerFoundOpt && !dataMarkerFoundFut)
            {
                while (!finished && (line = reader2.ReadLine()) != null)
                {
                    string l = line.Replace(" ", "");
                    if (IsStopLine(l))
                        return false;
                    // Marker tests get the original line with spaces, unlike the stop and heading
                    // tests.
                    if (DBPDFFormatInfo.IsStartOptMarker(line))
                    {
                        dataMarkerFoundOpt = true;
                        finished = true;
                    }
                    else if (DBPDFFormatInfo.IsStartFutMarker(line))
                    {
                        dataMarkerFoundFut = true;
                        finished = true;
                    }
                }
                // A page with no marker adds nothing, and the next page searches again.
                if (!dataMarkerFoundOpt && !dataMarkerFoundFut)
                    return true;
                // The marker line itself is kept so that Parse sees where the section starts.
                res.Add(line);
            }

            finished = false;
            while (!finished && (line = reader2.ReadLine()) != null)
            {
                string l = line.Replace(" ", "");
                if (IsStopLine(l))
                    return false;
                // The empty branches drop column heading lines of the gold, gold futures and
                // soybean layouts.
                if (this.DBPDFFormatInfo is GOLD_DBPDFFormatInfo 
                    && (l.StartsWith("GLOBEX") || l.StartsWith("OPEN") || l.StartsWith("CISES") || l.StartsWith("VOLUME")))
                {
                }
                else if (this.DBPDFFormatInfo is GOLDFUT_DBPDFFormatInfo 
                    && (l.StartsWith("SETT.PRICE") || l.StartsWith("OPEN") || l.StartsWith("&PT.CHGE") || l.StartsWith("GLOBEXOUTCRY")))
                {
                }
                else if (this.DBPDFFormatInfo is Soybean_DBPDFFormatInfo 
                    && (l.StartsWith("SOYBEANCRUSH,WHEATANDCSOWHEATOPTIONS")
                        || l.StartsWith("SOYBEANPUTS")
                        || l == "VOLUME"
                        || l.StartsWith("SETT.PRICE")
                        || l.StartsWith("STRIKEOPENRANGE")
                        || l.StartsWith("PT.CHGE.")))
                {
                }
                else if (l.StartsWith("THEINFORMATIONCONTAINED")
                    || l.StartsWith("VOLUMEANDOPENINTEREST\"RECORDS\"SHOWNFORCBOTPRODUCTS"))
                {
                    return true;
                }
                else
                {
                    res.Add(line);
                }
            }
            throw new Exception();
        }

        /// <summary>
        /// Matches TOTAL with any whitespace between the letters, case-insensitive, so "T O T A L"
        /// counts too.
        /// </summary>
        Regex containsTotal = new Regex(@"T\s*O\s*T\s*A\s*L", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Walks the lines as a state machine. An option marker sets comod and waits for a contract
        /// line such as "MAR25", which starts option mode. A futures marker starts futures mode
        /// until a TOTAL line. Outside these modes, lines that are not markers are ignored. Any
        /// unexpected line in option mode throws and aborts the parse.
        /// </summary>
        private bool Parse(List<string> lines)
        {
            DateTime? processedDate = null;
            string currentContractCode = "";
            string comod = "";
            decimal settlementPrice = 0; //of future contract!
            bool opt_parsing = false;
            bool fut_parsing = false;
            bool ev_parsing = false;
            bool waitOptCodeLine = false;
            int lineC = 0;
            foreach (string line in lines)
            {
                lineC++;
                string tr = line.Trim();
                // In option mode a TOTAL line closes the contract and waits for the next contract
                // code of the same commodity.
                if (opt_parsing)
                {
                    if (DBPDFFormatInfo.IsStrike(line))
                    {
                        Strike s = null;
                        Exception err = null;
                        try
                        {
                            // processedDate is always set before option mode is entered, so Value
                            // does not throw here.
                            s = Strike.Parse(comod, processedDate.Value, line, DBPDFFormatInfo);
                        }
                        catch (Exception e)
                        {
                            LineParseErrorCount++;
                            err = e;
                        }
                        if (err == null)
                        {
                            if (parserListener != null) parserListener.ProcessStrike(s);
                        }
                        else
                        {
                            if (parserListener != null) parserListener.Error(err, line);
                        }
                    }
                    else if (containsTotal.IsMatch(tr))
                    {
                        int pdf_total_vol, pdf_total_oi, pdf_total_oi_ch;
                        ParsePdfTotal(tr, out pdf_total_vol, out pdf_total_oi, out pdf_total_oi_ch);
                        if (parserListener != null)
                            {
                                parserListener.ProcessTotal(pdf_total_vol, pdf_total_oi, pdf_total_oi_ch,
                                    comod, processedDate.Value, settlementPrice);
                        }
                        opt_parsing = false;
                        waitOptCodeLine = true;
                    }
                    else
                    {
                        // A repeated marker, for example after an energy page break, must name the
                        // same commodity; the line after it is then checked against the current
                        // contract.
                        if (DBPDFFormatInfo.IsStartOptMarker(line))
                        {
                            string newComod = DBPDFFormatInfo.FormatOptionComodName(line.Trim());
                            if (comod != newComod) throw new Exception();
                            ev_parsing = true;
                        }
                        else if (tr == currentContractCode)
                            continue;
                        else if (ev_parsing)
                        {
                            // Unless the line holds both FUTURES and SETT., its first five
                            // characters must be the current contract code; a different month, or
                            // a line shorter than five characters, throws.
                            if (!tr.Contains("FUTURES") || !tr.Contains("SETT."))
                            {
                                string f_month = tr.Substring(0, 3);
                                string f_year = tr.Substring(3, 2);
                                DateTime contractMonth = Program.ParseContractDate(f_month, f_year);
                                if (processedDate != contractMonth)
                                    throw new Exception();
                            }
                            ev_parsing = false;
                        }
                        else
                            throw new Exception();
                    }
                }
                else if (fut_parsing)
                {
                    // In futures mode lines that are neither totals nor futures lines are skipped;
                    // a TOTAL line ends the block.
                    if (containsTotal.IsMatch(tr))
                    {
                        ParseFutTotal(line, comod);
                        fut_parsing = false;
                        waitOptCodeLine = false;
                    }
                    else if (DBPDFFormatInfo.isFuturesLine(tr))
                    {
                        FuturesInfo fi = FuturesInfo.Parse(comod, line, DBPDFFormatInfo);
                        if (parserListener != null) parserListener.ProcessFut(fi);
                    }
                    else
                        continue;
                }
                else if (DBPDFFormatInfo.IsStartOptMarker(line))
                {
                    comod = DBPDFFormatInfo.FormatOptionComodName(line.Trim());
                    waitOptCodeLine = true;
                }
                else if (DBPDFFormatInfo.IsStartFutMarker(line))
                {
                    // A format-supplied name replaces the marker text when it is not null.
                    comod = DBPDFFormatInfo.FuturesNameOverride ?? line.Trim();
                    fut_parsing = true;
                }
                else if (waitOptCodeLine)
                {
                    // The first three characters are the month and the next two the year, for
                    // example "MAR25". A shorter line is padded with spaces, so it is no contract
                    // code.
                    waitOptCodeLine = false;
                    string f_month = tr.PadRight(5).Substring(0, 3);
                    string f_year = tr.PadRight(5).Substring(3, 2);
                    // Needs a known month abbreviation followed by two digits, such as "MAR" and
                    // "25".
                    if ((Array.IndexOf(Program.DBMonth, f_month) != -1)
                            && (Char.IsDigit(f_year[0]) && Char.IsDigit(f_year[1])))
                    {
                        processedDate = Program.ParseContractDate(f_month, f_year);
                        currentContractCode = f_month + f_year;
                        int idx = tr.IndexOf("SETT.");
                        if(DBPDFFormatInfo.HasFuturesSettPrice && idx != -1)
                        {
                            // For a line ending in "SETT. 1234.5 +2.0" the split gives "SETT.",
                            // "1234.5", "2.0", so element 1, 1234.5, is the settlement price.
                            settlementPrice = decimal.Parse(tr.Substring(idx).Split(new string[] { " ", "+", "-", ")" }, StringSplitOptions.RemoveEmptyEntries)[1], 
                                System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else
                            settlementPrice = 0;
                        opt_parsing = true;
                    }
                    else
                    {
                        // A line that is not a contract code leaves the parser idle until the next
                        // marker and is passed to ProcessStop.
                        if (parserListener != null) parserListener.ProcessStop(line);
                    }
                }
                else
                    continue;
            }
            return true;
        }

        /// <summary>
        /// Splits on spaces; token 0 is the TOTAL word. Gold, energy and Eurodollar totals report
        /// zeros. With five tokens, "TOTAL 120 4500 + 30" gives volume 120, open interest 4500 and
        /// change +30. With four tokens, "TOTAL 120 4500- 30" gives 4500 and -30. Three tokens give
        /// a zero change, and any other count throws.
        /// </summary>
        private void ParsePdfTotal(string line, out int pdf_total_vol, out int pdf_total_oi, out int pdf_total_oi_ch)
        {
            string[] str = line.Trim().Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            if (DBPDFFormatInfo is GOLD_DBPDFFormatInfo)
            {
                pdf_total_vol = 0; pdf_total_oi = 0; pdf_total_oi_ch = 0;
            }
            else if (DBPDFFormatInfo is ENERGY_DBPDFFormatInfo)
            {
                pdf_total_vol = 0; pdf_total_oi = 0; pdf_total_oi_ch = 0;
            }
            else if (DBPDFFormatInfo is EuroDollarCall_DBPDFFormatInfo || DBPDFFormatInfo is EuroDollarPut_DBPDFFormatInfo)
            {
                pdf_total_vol = 0; pdf_total_oi = 0; pdf_total_oi_ch = 0;
            }
            else if (str.Length == 5)
            {
                pdf_total_vol = int.Parse(str[1]);
                pdf_total_oi = int.Parse(str[2]);
                pdf_total_oi_ch = int.Parse(str[3] + str[4]);
            }
            else if (str.Length == 3)
            {
                pdf_total_vol = int.Parse(str[1]);
                pdf_total_oi = int.Parse(str[2]);
                pdf_total_oi_ch = 0;
            }
            else if (str.Length == 4)
            {
                pdf_total_vol = int.Parse(str[1]);
                pdf_total_oi = int.Parse(str[2].TrimEnd('+', '-'));
                pdf_total_oi_ch = int.Parse((str[2].EndsWith("-") ? "-" : "") + str[3]);
            }
            else
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Reads fixed positions from the format's SplitFut fields. Gold futures report a zero
        /// volume and read fields 9, 11 and the optional 12. Other formats read 8, 9, 10 and the
        /// optional 11. Spaces are removed from the last field before it is parsed. A bad number
        /// throws and is not caught, unlike a strike error. The else belongs to the inner if, so
        /// nothing runs without a listener.
        /// </summary>
        private void ParseFutTotal(string line, string comod)
        {
            List<string> str = DBPDFFormatInfo.SplitFut(line, comod);
            if (parserListener != null) if (DBPDFFormatInfo is GOLDFUT_DBPDFFormatInfo)
                {
                    parserListener.ProcessFutTotal(0, int.Parse(str[9]), int.Parse(str[11]), (str.Count <= 12) ? 0 : int.Parse(str[12].Replace(" ", "")));
                }
                else
                {
                    parserListener.ProcessFutTotal(int.Parse(str[8]), int.Parse(str[9]), int.Parse(str[10]), (str.Count <= 11) ? 0 : int.Parse(str[11].Replace(" ", "")));
                }
        }

        #endregion
    }
}

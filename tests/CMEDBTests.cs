/*
 * Checks the CMEDB bulletin parser end to end: each test draws bulletin pages as a PDF with the
 * Bulletins helpers, writes it into its own temporary folder, then runs CMEDBParser.Parse with a
 * CSVListener or Program.Main and compares the CSV lines. The cases cover several section layouts,
 * totals, stop lines and the errors reported for bad input.
 */
using System;
using System.IO;
using System.Linq;
using CMEDB;
using Xunit;
using static Tests.Bulletins;

namespace Tests
{
    public class CMEDBTests : IDisposable
    {
        /// <summary>
        /// Header date of every generated page; Main's file name pattern turns it into 20140515 in
        /// Section27_20140515_91.csv.
        /// </summary>
        const string Date = "Thu, May 15, 2014";
        /// <summary>
        /// Column starts of the futures rows of sections 27 and 62, given to Row so that value i
        /// begins at ruler column positions[i].
        /// </summary>
        static readonly int[] BritFut = { 4, 13, 34, 46, 57, 78, 90, 101, 109, 117, 125, 134, 143, 153 };
        static readonly int[] GoldFut = { 4, 10, 18, 32, 51, 69, 90, 99, 107, 116, 126, 133, 144 };

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh folder, which
        /// Dispose deletes with all its files.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Header(27, "BRITISH POUND CALL OPTIONS") gives "PG27 BULLETIN # 91@ BRITISH POUND CALL
        /// OPTIONS Thu, May 15, 2014 PG27"; 91 is expected back in the output name and the N field.
        /// </summary>
        static string Header(int section, string name, int number = 91)
        {
            return "PG" + section + " BULLETIN # " + number + "@ " + name + " " + Date + " PG" + section;
        }

        /// <summary>Parses a section into a CSVListener and gives the CSV lines.</summary>
        string[] Csv(CMEDBParser parser, float charSpacing, params string[][] pages)
        {
            var path = Write(dir, "section.pdf", Pdf(charSpacing, pages));
            var output = new StringWriter();
            parser.Parse(path, new CSVListener(output, path));
            return output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
        }

        [Fact]
        public void MainWritesTwoPageSectionToMaskedFile()
        {
            var opt = OptColumns(27);
            var header = Header(27, "BRITISH POUND CALL OPTIONS");
            // Ranges such as 1.6810/1.6815 are expected as two fields, "+ 1200" loses its space,
            // and in the 1660 option row 40- followed by 3 is expected as 40;-3.
            var page1 = Page(header,
                "BRIT PND FUT",
                Row(BritFut, "JUN14", "1.6810/1.6815", "1.6850", "1.6800", "1.6830/1.6835", "1.6832", "+.0020", "(.5941)", "120", "3400", "150000", "+ 1200", "1.7200", "1.5500"),
                Row(BritFut, "SEP14", "----", "1.6840", "1.6790", "1.6820", "1.6822", "+.0018", "(.5945)", "10", "600", "25000", "- 100", "1.7100", "1.5600"),
                Row(BritFut, "TOTAL", "", "", "", "", "", "", "", "130", "4000", "175000", "+ 1100"),
                "BRIT PND CALL",
                "JUN14   FUTURES SETT. 1.6832 +.0020",
                Row(opt, "1650", "1.25", "1.40", "1.20", "1.32", "1.32", ".05", ".52", "----", "10", "100", "5", "2.10", "0.80"),
                Row(opt, "1660", "----", "----", "----", "CAB", "CAB", "----", "----", "----", "----", "40-", "3", "----", "----"));
            // The second page repeats only the product and month lines, yet its 1670 row stays
            // under BRIT PND CALL JUN14; the computed total adds all rows: volume 10+0+20=30, open
            // interest 100+40+60=200, change 5-3+2=4.
            var page2 = Page(header,
                "BRIT PND CALL",
                "JUN14   FUTURES SETT. 1.6832 +.0020",
                Row(opt, "1670", "----", "----", "----", "0.50", "0.50", "UNCH", ".20", "----", "20", "60", "2", "----", "----"),
                "TOTAL    35    200  +  4",
                "EUROPEAN STYLE OPTIONS");
            // Courier's advance is 0.6 em, so at font size 3.602997/0.6 each letter is 3.602997
            // wide and fills one ruler column.
            var pdf = Write(dir, "Section27.pdf", Pdf(3.602997f, page1, page2));

            // The output pattern is filled with section code, header date and bulletin number,
            // giving Section27_20140515_91.csv.
            Assert.Equal(0, Program.Main(new[] { pdf, Path.Combine(dir, "Section{0:00}_{1:yyyyMMdd}_{2}.csv") }));

            var csv = File.ReadAllLines(Path.Combine(dir, "Section27_20140515_91.csv"));
            Assert.Equal("[" + pdf + "]", csv[0]);
            Assert.StartsWith("Section;27;Name;BRITISHPOUNDCALL;N;91;Date;", csv[1]);
            // Skip(3) steps over the bracketed path, the section line and the line after it; JUN14
            // comes out as "6" and "2014".
            Assert.Equal(new[] {
                "\"BRIT PND FUT\";\"6\";\"2014\";;1.6810;1.6815;1.6850;1.6800;1.6830;1.6835;1.6832;+.0020;(.5941);120;3400;150000;1200;1.7200;1.5500;",
                "\"BRIT PND FUT\";\"9\";\"2014\";;----;;1.6840;1.6790;1.6820;;1.6822;+.0018;(.5945);10;600;25000;-100;1.7100;1.5600;",
                "FUTURES TOTAL;;;;;;;;;;;;;130;4000;175000;1100" }, csv.Skip(3).Take(3));
            // From the eighth line on, dashes become 0 and .05 becomes 0.05; the closing line
            // names the stop text.
            Assert.Equal(new[] {
                "\"BRIT PND CALL\";\"6\";\"2014\";1650;1.25;0;1.40;1.20;1.32;0;1.32;0.05;0.52;0;10;100;5;2.10;0.80;",
                "\"BRIT PND CALL\";\"6\";\"2014\";1660;0;0;0;0;0;0;CAB;0;0.001;0;0;40;-3;0;0;",
                "\"BRIT PND CALL\";\"6\";\"2014\";1670;0;0;0;0;0.50;0;0.50;0;0.20;0;20;60;2;0;0;",
                "FuturesSettPrice;1.6832",
                "DB TOTAL;;;;;;;;;;;;;;35;200;4;;;",
                "COMPUTED TOTAL;;;;;;;;;;;;;;30;200;4;;;",
                "STOPPED ON EUROPEAN STYLE OPTIONS" }, csv.Skip(7));
        }

        [Fact]
        public void CommodityLayoutSplitsHighLowAndStopsAtEnergyStopLine()
        {
            var gold = OptColumns(64);
            var csv = Csv(new CMEDBParser(), 3.594069f, Page(Header(64, "METALS OPTION PRODUCTS").Replace("OPTIONS", "OPTION PRODUCTS"),
                "OG CALL COMEX GOLD OPTIONS",
                "JUN14",
                Row(gold, "1300", "x", "12.5", "", "13.0/12.0", "", "12.8", "12.8", ".3", ".45", "----", "", "7", "2", "55", "4"),
                "TOTAL     7 55 4"));
            // COMEX is expected to drop out of the product name and 13.0/12.0 to split into high
            // and low.
            Assert.Contains("\"OG CALL GOLD OPTIONS\";\"6\";\"2014\";1300;12.5;0;13.0;12.0;12.8;0;12.8;0.3;0.45;0;7;55;4;0;0;", csv);
            Assert.Contains("DB TOTAL;;;;;;;;;;;;;;0;0;0;;;", csv);

            var energy = OptColumns(63);
            // Each energy page holds one row, then the OPTIONS EOO'S AND BLOCKS line before its
            // TOTAL.
            var energyPage = new Func<string, string[]>(strike => Page(Header(63, "ENERGY OPTIONS"),
                "LO CALL NYMEX CRUDE OIL OPTIONS (PHY)",
                "JUL14",
                Row(energy, strike, "", "1.10", "", "1.20/1.00", "", "1.15", "1.15", ".05", ".40", "----", "", "3", "0", "30", "1"),
                "OPTIONS EOO'S AND BLOCKS",
                "TOTAL     3 30 1"));
            csv = Csv(new CMEDBParser(), 3.594069f, energyPage("9000"), energyPage("9100"));
            // Only the 9000 row of page one is written and no DB TOTAL, so parsing ends at that
            // line and does not resume on the page with 9100.
            Assert.Single(csv, l => l.StartsWith("\"LO CALL NYMEX CRUDE OIL OPTIONS (PHY)\";\"7\";\"2014\";9000;"));
            Assert.DoesNotContain(csv, l => l.Contains("9100") || l.StartsWith("DB TOTAL"));
        }

        [Fact]
        public void EuroDollarCallReadsPreRthVolumeColumn()
        {
            // This row has fifteen values, one more than a section 27 row: the 9 before 25 fills
            // the pre-RTH volume column and is expected to be left out, keeping 25;300;15.
            var csv = Csv(new CMEDBParser(), 3.602997f, Page(Header(52, "EURODOLLAR CALL OPTIONS"),
                "EURODOLLAR CALL",
                "JUN14 FUTURES SETT. 99.7750",
                Row(OptColumns(52), "9975", "----", "----", "----", "0.50", "0.50", "UNCH", ".48", "----", "9", "25", "300", "15", "----", "----"),
                "TOTAL     25 300 + 15"));
            Assert.Contains("\"EURODOLLAR CALL\";\"6\";\"2014\";9975;0;0;0;0;0.50;0;0.50;0;0.48;0;25;300;15;0;0;", csv);
            Assert.Contains("DB TOTAL;;;;;;;;;;;;;;0;0;0;;;", csv);
        }

        [Fact]
        public void WeeklySeriesStartOptionBlocks()
        {
            var csv = Csv(new CMEDBParser(), 3.602997f, Page(Header(29, "CANADIAN DOLLAR CALL OPTIONS"),
                "WKCD-01A-C       Weekly Canadian Dollar Call C",
                "JUN14",
                Row(OptColumns(29), "9100", "----", "----", "----", "0.50", "0.50", "UNCH", ".48", "----", "9", "25", "UNCH", "----", "----"),
                "TOTAL     9 25 0"));
            Assert.Contains("\"WKCD-01A-C Weekly Canadian Dollar Call C\";\"6\";\"2014\";9100;0;0;0;0;0.50;0;0.50;0;0.48;0;9;25;0;0;0;", csv);

            // Each string starts with a two-digit section code, and the text from index 3 must be
            // a start marker for that section's format, for example section 30 with WKCD-01A-P.
            foreach (var weekly in new[] { "38 WKAD-01A-P      Weekly Australian Dollar Option P", "30 WKCD-01A-P       Weekly Canadian Dollar Put P",
                "33 WKJY-01A-C       Weekly Japanese Yen Call C", "34 WKJY-01A-P       Weekly Japanese Yen Put P", "39 WKEC-01A-C      Weekly Cme$Euro Fx C" })
                Assert.True(CMEDBParser.supportedFormats.Single(f => f.SectionCode == int.Parse(weekly.Substring(0, 2))).IsStartOptMarker(weekly.Substring(3)), weekly);
        }

        [Fact]
        public void GoldFuturesTotalHasNoRthVolume()
        {
            var csv = Csv(new CMEDBParser(), 3.902893f, Page(Header(62, "METAL FUTURES PRODUCTS").Replace("OPTIONS", "FUTURES PRODUCTS"),
                "GC FUT COMEX GOLD FUTURES",
                "SETT.PRICE",
                Row(GoldFut, "JUN14", "1290.0", "1301.5", "1288.0", "1299.0", "1298.7", "+8.7", "1400.0", "1180.0", "5000", "(0)", "90000", "+ 300"),
                Row(GoldFut, "TOTAL", "", "", "", "", "", "", "", "", "5000", "", "90000", "+ 300")));
            // With the TOTAL row empty in the parenthesised column, FUTURES TOTAL is expected to
            // carry 0 there before 5000, and no COMPUTED line follows.
            Assert.Contains("\"GC FUT COMEX GOLD FUTURES\";\"6\";\"2014\";;1290.0;;1301.5;1288.0;1299.0;;1298.7;+8.7;;0;5000;90000;300;1400.0;1180.0;", csv);
            Assert.Contains("FUTURES TOTAL;;;;;;;;;;;;;0;5000;90000;300", csv);
            Assert.DoesNotContain(csv, l => l.StartsWith("COMPUTED"));
        }

        [Fact]
        public void BadPagesAndLinesAreReported()
        {
            var opt = OptColumns(28);
            // The 1650 row carries ABC in the open interest column, which should give one parse
            // error; the 1660 row has dashes for volume and open interest.
            Func<int, string[]> page = number => Page(Header(28, "BRITISH POUND PUT OPTIONS", number),
                "BRIT PND PUT",
                "JUN14 FUTURES SETT. 1.6832",
                Row(opt, "1650", "----", "----", "----", "1.32", "1.32", ".05", "-.48", "----", "10", "ABC", "5", "----", "----"),
                Row(opt, "1660", "----", "----", "----", "1.00", "1.00", ".05", "-.40", "----", "----", "----", "----", "----", "----"),
                "TOTAL     10 0 0",
                "N/A");
            var parser = new CMEDBParser();
            var csv = Csv(parser, 3.602997f, page(91));
            Assert.Contains(csv, l => l.StartsWith("PARSE ERROR;") && l.Contains("1650"));
            Assert.Equal(1, parser.LineParseErrorCount);
            // Dashes stand for no open interest; a short line after the total is a stop line.
            Assert.Contains("\"BRIT PND PUT\";\"6\";\"2014\";1660;0;0;0;0;1.00;0;1.00;0.05;-0.40;0;0;0;0;0;0;", csv);
            Assert.Contains("STOPPED ON N/A", csv);

            // The same parser fed pages whose headers carry bulletin numbers 91 and 92 is expected
            // to throw.
            Assert.Throws<Exception>(() => Csv(parser, 3.602997f, page(91), page(92)));

            var error = new StringWriter();
            Console.SetError(error);
            // Section 99 is not among the supported formats, so Main must return nonzero.
            var pdf = Write(dir, "Section99.pdf", Pdf(3.602997f, Page(Header(99, "LUMBER OPTIONS"), "LUMBER CALL")));
            Assert.NotEqual(0, Program.Main(new[] { pdf }));
            Assert.Contains("Section is not supported", error.ToString());
        }
    }
}

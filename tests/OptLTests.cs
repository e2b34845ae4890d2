/*
 * Builds synthetic CME daily-bulletin PDFs for option sections with the statically imported
 * Bulletins helpers, zips them into dated archives in a per-test temporary folder, and feeds them
 * to the OptL forms, parser and level generators. The tests then read back the written chart
 * templates, CSV files, parsed bulletins and saved settings, and compare them with values worked
 * out from the strike tables below. Calls1/Puts1 are the first day and Calls2/Puts2 the second, so
 * one pair of archives covers both days. Forms are shown modally, so the tests share the "GUI"
 * collection and the assembly turns off test parallelization.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using A_IOZ;
using CMEDB;
using MT4Tools;
using OptL;
using Xunit;
using static Tests.Bulletins;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    [Collection("GUI")]
    public class OptLTests : IDisposable
    {
        /// <summary>
        /// Day2 is a Friday; the processing test expects its level date to be the following Monday,
        /// 19 May.
        /// </summary>
        static readonly DateTime Day1 = new DateTime(2014, 5, 15), Day2 = new DateTime(2014, 5, 16);

        // strike, settlement, volume, open interest, its change
        static readonly object[][] Calls1 = { new object[] { 1640, "1.50", 10, 10, 10 }, new object[] { 1650, "1.00", 80, 80, 80 }, new object[] { 1660, "0.50", 100, 100, 100 } };
        static readonly object[][] Puts1 = { new object[] { 1640, "0.20", 50, 50, 50 }, new object[] { 1650, "0.40", 60, 60, 60 }, new object[] { 1660, "1.20", 30, 30, 30 } };
        /// <summary>
        /// The second day's open interest is the first day's plus the listed change. For example,
        /// the call at 1650 goes from 80 to 100 with a change of 20, and the put at 1650 goes from
        /// 60 to 40 with a change of -20.
        /// </summary>
        static readonly object[][] Calls2 = { new object[] { 1640, "1.60", 0, 10, 0 }, new object[] { 1650, "1.20", 25, 100, 20 }, new object[] { 1660, "0.60", 5, 100, 0 } };
        static readonly object[][] Puts2 = { new object[] { 1640, "0.10", 0, 50, 0 }, new object[] { 1650, "0.30", 20, 40, -20 }, new object[] { 1660, "1.00", 0, 30, 0 } };

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder for
        /// archives, templates and CSV output.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose()
        {
            // The delete is recursive, so it also removes the settings subfolder and any CSV file
            // a generator wrote here.
            Directory.Delete(dir, true);
        }

        /// <summary>A section with one contract per strike list: JUN14, then SEP14.</summary>
        static byte[] Section(int code, string name, string marker, DateTime date, params object[][][] contracts)
        {
            var opt = OptColumns(code);
            // Each strike list takes a block of its own: a futures line, one row per strike and a
            // TOTAL line. The lists are named JUN14 and SEP14 in order, so at most two lists can
            // be passed.
            var lines = new List<string> { marker };
            for (int i = 0; i < contracts.Length; i++)
            {
              lines.Add(new[] { "JUN14", "SEP14" }[i] + " FUTURES SETT. 1.6832");
              foreach (var s in contracts[i])
              {
                int change = (int)s[4];
                // A negative change is written as a trailing minus on the open interest plus the
                // absolute change, and zero is written as "UNCH". Puts2 at 1650 gives "40-" and
                // "20", which the processing test reads back as -20.
                lines.Add(Row(opt, s[0].ToString(), "----", "----", "----", (string)s[1], (string)s[1], "UNCH", ".50", "----",
                    s[2].ToString(), s[3] + (change < 0 ? "-" : ""), change == 0 ? "UNCH" : Math.Abs(change).ToString(), "----", "----"));
              }
              lines.Add("TOTAL     0 0 0");
            }
            // The invariant culture keeps the weekday and month in English, for example "Thu, May
            // 15, 2014".
            var header = "PG" + code + " BULLETIN # 91@ " + name + " " + date.ToString("ddd, MMM d, yyyy", CultureInfo.InvariantCulture) + " PG" + code;
            return Pdf(3.602997f, Page(header, lines.ToArray()));
        }

        /// <summary>A bulletin archive of the given section files.</summary>
        string Archive(DateTime date, params Tuple<string, byte[]>[] sections)
        {
            // The zip name carries the date as yyyyMMdd. The processing test expects the
            // bulletin's FileName to be this name without ".zip".
            var path = Path.Combine(dir, "DailyBulletin_pdf_" + date.ToString("yyyyMMdd") + "091.zip");
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (var entry in sections)
                    using (var stream = zip.CreateEntry(entry.Item1).Open())
                        stream.Write(entry.Item2, 0, entry.Item2.Length);
            }
            return path;
        }

        /// <summary>A GBP bulletin archive: calls in section 27, puts in section 28.</summary>
        string Archive(DateTime date, object[][] calls, object[][] puts)
        {
            // Sections 27 and 28 hold the British pound calls and puts.
            return Archive(date,
                Tuple.Create("Section27_British_Pound_Call_Options.pdf", Section(27, "BRITISH POUND CALL OPTIONS", "BRIT PND CALL", date, calls)),
                Tuple.Create("Section28_British_Pound_Put_Options.pdf", Section(28, "BRITISH POUND PUT OPTIONS", "BRIT PND PUT", date, puts)));
        }

        /// <summary>A main form for the instrument and generator, with the archives loaded.</summary>
        static MainForm Loaded(int instrument, int generator, params string[] archives)
        {
            var form = new MainForm();
            form.InstrumentComboBox.SelectedIndex = instrument;
            form.GeneratorComboBox.SelectedIndex = generator;
            form.AddBulletins(archives);
            return form;
        }

        MainForm Loaded(int generator)
        {
            // The archives are passed with Day2 first, so the generator tests do not depend on the
            // order in which files are added.
            return Loaded(0, generator, Archive(Day2, Calls2, Puts2), Archive(Day1, Calls1, Puts1));
        }

        /// <summary>A GBP bulletin parsed straight from its two sections.</summary>
        static DBParser Bulletin(DateTime date, object[][] calls, object[][] puts)
        {
            // Both sections are parsed into one DBParser, which gives a bulletin without going
            // through an archive or a form.
            var db = new DBParser();
            new CMEDBParser().Parse(new MemoryStream(Section(27, "BRITISH POUND CALL OPTIONS", "BRIT PND CALL", date, calls)), db);
            new CMEDBParser().Parse(new MemoryStream(Section(28, "BRITISH POUND PUT OPTIONS", "BRIT PND PUT", date, puts)), db);
            return db;
        }

        static XmlNodeList Objects(string template)
        {
            var document = new XmlDocument();
            document.Load(new TemplateReader(template));
            // Only objects of the window whose indicator is named main are returned; the second
            // window is not included.
            return document.SelectNodes("/chart/window/indicator[name='main']/object");
        }

        static double Seconds(DateTime date)
        {
            // Converts to seconds since the Unix epoch, the form that the templates' time_0 and
            // time_1 values use.
            return (date - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        static string Value(XmlNode o, string name)
        {
            // SelectSingleNode returns null when no child matches, so a missing field throws
            // instead of returning an empty string.
            return o.SelectSingleNode(name).InnerText;
        }

        [Fact]
        public void ProcessingFormLoadsBulletinArchives()
        {
            var form = new ProcessingForm();
            var day1 = Archive(Day1, Calls1, Puts1);
            // Result follows the input order, so Result[1] is the Day2 bulletin.
            form.Start(new[] { day1, Archive(Day2, Calls2, Puts2) }, new[] { CurrencyInfo.AvailableCurrencyInfoList[0] });
            Assert.Equal(DialogResult.OK, form.ShowDialog());

            var db = form.Result[1];
            Assert.Equal("DailyBulletin_pdf_20140516091", db.FileName);
            Assert.Equal(Day2, db.Date);
            Assert.Equal(new DateTime(2014, 5, 19), db.LevelDate);
            Assert.Equal("FINAL", db.BulletinType);
            var calls = db.GetSection(27).Contracts.Single();
            Assert.Equal("BRIT PND CALL", calls.Name);
            Assert.Equal(new DateTime(2014, 6, 1), calls.Date);
            // The open interest comes from Calls2: 10, 100 and 100.
            Assert.Equal(new[] { 10, 100, 100 }, calls.Strikes.Select(s => s.OpenInterest));
            Assert.Equal(new[] { 0, -20, 0 }, db.GetSection(28).Contracts.Single().Strikes.Select(s => s.OpenInterestChange));
            // Section 39 was not in the archive, so it is still present but has no contracts.
            Assert.Empty(db.GetSection(39).Contracts);

            var sorter = new ItemSorter();
            var first = new ListViewItem { Tag = form.Result[0] };
            var second = new ListViewItem { Tag = form.Result[1] };
            sorter.SortColumn = 1;
            // Both sort columns put the Day1 bulletin before the Day2 bulletin.
            Assert.True(sorter.Compare(first, second) < 0);
            sorter.SortColumn = 3;
            Assert.True(sorter.Compare(second, first) > 0);

            // Cancelled: the loaded bulletins are thrown away.
            form = new ProcessingForm();
            form.Start(new[] { day1 }, new[] { CurrencyInfo.AvailableCurrencyInfoList[0] });
            // The private cancel handler runs before the dialog is shown, so ShowDialog returns
            // Cancel and no result is kept.
            typeof(ProcessingForm).GetMethod("CancelButton_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
            Assert.Equal(DialogResult.Cancel, form.ShowDialog());
            Assert.Null(form.Result);

            // A failed load shows its error and closes the form.
            form = new ProcessingForm();
            // The bytes are the same as day1's and only the name differs, so the load fails
            // because the name lacks the dated pattern.
            form.Start(new[] { Write(dir, "DB.zip", File.ReadAllBytes(day1)) }, new[] { CurrencyInfo.AvailableCurrencyInfoList[0] });
            var timer = new Timer { Interval = 200, Enabled = true };
            // A Windows Forms timer ticks on the UI thread inside the modal loop. It closes every
            // other open form, such as the error window, so ShowDialog can return Abort.
            timer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f != form).ToList().ForEach(f => f.Close());
            Assert.Equal(DialogResult.Abort, form.ShowDialog());
            timer.Dispose();
            Assert.Null(form.Result);
        }

        [Fact]
        public void LibraryCallsReadWhatTheyWrite()
        {
            var strike = new Strike { StrikeValue = 1650, SettPrice = 1.32m, Delta = 0.52m, VolumeTradesCleared = 10, PntVolume = 2, OpenInterest = 100, OpenInterestChange = -5, ContractHight = 2.1m, ContractLow = 0.8m };
            var xml = new StringWriter();
            using (var writer = XmlWriter.Create(xml))
                strike.WriteXML(writer);
            var reader = XmlReader.Create(new StringReader(xml.ToString()));
            reader.MoveToContent();
            var back = Strike.ReadXML(reader, "BRIT PND CALL", new DateTime(2014, 6, 1));
            Assert.Equal(strike.ToString().Replace("\"\"", "\"BRIT PND CALL\"").Replace("\"1\";\"1\"", "\"6\";\"2014\""), back.ToString());

            var volumes = LevelVolumes.Parse("2014-05-15;1.6832;120;extra");
            Assert.Equal(new DateTime(2014, 5, 15), volumes.Date);
            Assert.Equal(1.6832m, volumes.Price);
            Assert.Equal(120, volumes.Volume);
        }

        [Fact]
        public void IOZWritesZoneLevels()
        {
            var form = Loaded(0);
            var template = Path.Combine(dir, "ioz.tpl");
            form.WriteTemplate(template);

            // The 19 May objects are the levels built from the Day2 bulletin.
            var day2 = Objects(template).Cast<XmlNode>().Where(o => Value(o, "time_0") == Seconds(new DateTime(2014, 5, 19)).ToString()).ToList();
            // K2_TOP1 (70% of calls), K2_TOP2 (40%), K2_BOTTOM1 (70% of puts), K2_BOTTOM2 (40%), K2_BALANCEY
            Assert.Equal(new[] { "1.660", "1.650", "1.640", "1.650", "1.650" }, day2.Select(o => Value(o, "value_0")));
            Assert.Equal(new[] { "32768", "3329330", "128", "3937500", "65535" }, day2.Select(o => Value(o, "color")));

            // The put contracts are counted without being added to the call section's own list.
            Assert.All(form.BulletinListView.Items.Cast<ListViewItem>(), i => Assert.Single(((DBParser)i.Tag).GetSection(27).Contracts));

            // The lowest strike alone holds 80% of the calls; a day with no put interest and one
            // with no contracts give no zones.
            var gbp = CurrencyInfo.AvailableCurrencyInfoList[0];
            var document = new XmlDocument();
            document.Load(new TemplateReader(MainForm.TemplatePath));
            var lowCalls = new[] { new object[] { 1640, "1.50", 0, 80, 0 }, new object[] { 1650, "1.00", 0, 10, 0 }, new object[] { 1660, "0.50", 0, 10, 0 } };
            var noPuts = Puts2.Select(s => new[] { s[0], s[1], 0, 0, 0 }).ToArray();
            // The first bulletin gives five zones: 80 of 100 call interest at 1640 covers both
            // call shares. Puts1 summed from the top is 30, 90 and 140, so it gives 1650 for 40%
            // and 1640 for 70%. The other two bulletins give no objects at all.
            new IOZ().GenerateTemplate(new[] { Bulletin(Day1, lowCalls, Puts1), Bulletin(Day2, Calls2, noPuts), new DBParser() }, gbp, new TemplateBuilder(document, gbp, false));
            Assert.Equal(new[] { "1.640", "1.640", "1.640", "1.650", "1.640" },
                document.SelectNodes("/chart/window/indicator[name='main']/object").Cast<XmlNode>().Select(o => Value(o, "value_0")));
        }

        [Fact]
        public void ClassicGeneratorWritesBarsAveragesAndCsv()
        {
            var form = Loaded(1);
            ((ClassicOptionLevelsGenerator2)form.GeneratorComboBox.SelectedItem).SaveCSV = ClassicOptionLevelStyle.All;
            var template = Path.Combine(dir, "classic.tpl");
            form.WriteTemplate(template);

            var start = Seconds(new DateTime(2014, 5, 19));
            var day2 = Objects(template).Cast<XmlNode>().Where(o => Value(o, "time_0") == start.ToString()).ToList();
            Func<string, IEnumerable<string>> named = suffix => day2.Where(o => Value(o, "object_name").EndsWith("_" + suffix))
                .Select(o => Value(o, "color") + " " + Value(o, "value_0") + " " + Math.Round((double.Parse(Value(o, "time_1"), CultureInfo.InvariantCulture) - start) / 60));
            // Today's open interest dark, yesterday's bright, the longer bar first; 100 is the day's largest.
            Assert.Equal(new[] { "25600 1.6604 1440", "65280 1.6604 1152" }, named("C1650"));
            // The put bars at 1650 use the interest 60 for 864 minutes and 40 for 576 minutes.
            Assert.Equal(new[] { "255 1.6455 864", "139 1.6455 576" }, named("P1650"));
            // Each end time must parse as a whole number.
            Assert.All(day2, o => long.Parse(Value(o, "time_1")));
            Func<string, decimal> level = name => Math.Round(decimal.Parse(Value(day2.Single(o => Value(o, "object_name").EndsWith("_" + name)), "value_0"), CultureInfo.InvariantCulture), 6);
            Assert.Equal(1.643m, level("PR_DAY_TARGET"));
            Assert.Equal(1.662333m, level("K2_TOP2"));
            Assert.Equal(1.655303m, level("K2_BALANCEY"));

            var csv = File.ReadAllLines(Directory.GetFiles(dir, "*.csv").Single());
            // Day1 totals: call volume, open interest and change are 10 + 80 + 100 = 190 each, and
            // puts are 50 + 60 + 30 = 140.
            Assert.Contains("190;190;190;;;;;;TOTAL;140;140;140", csv);
            // Day2 totals: call volume is 30, open interest 210 and change 20; put volume is 20,
            // open interest 120 and change -20.
            Assert.Contains("30;210;20;;;;;;TOTAL;20;120;-20", csv);
        }

        [Fact]
        public void TemplateWithoutNeededObjectIsRejected()
        {
            var path = Path.Combine(dir, "empty.tpl");
            // The template has both windows but no objects, so the generator throws
            // TemplateNotFound for the first object it needs, K2_TOP1.
            File.WriteAllLines(path, new[] { "<chart>", "<window>", "<indicator>", "name=main", "</indicator>", "</window>",
                "<window>", "<indicator>", "name=" + TemplateBuilder.SecondWindowName, "</indicator>", "</window>", "</chart>" });
            var document = new XmlDocument();
            document.Load(new TemplateReader(path));
            var db = Bulletin(Day1, Calls1, Puts1);
            var gbp = CurrencyInfo.AvailableCurrencyInfoList[0];

            var e = Assert.Throws<TemplateNotFound>(() => new IOZ().GenerateTemplate(new[] { db }, gbp, new TemplateBuilder(document, gbp, false)));
            Assert.Equal("K2_TOP1", e.TemplateName);
        }
    
        static void EditLabel(MainForm form, DateTime date, string text)
        {
            var row = form.BulletinListView.Items.Cast<ListViewItem>().Single(i => ((DBParser)i.Tag).Date == date);
            // Calls the protected label-edit hook directly, as finishing an edit in the list
            // would.
            typeof(ListView).GetMethod("OnAfterLabelEdit", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(form.BulletinListView, new object[] { new LabelEditEventArgs(row.Index, text) });
            // After each edit the row text must match the stored CAD forward points, including for
            // empty or non-numeric input.
            Assert.Equal(row.Text, ((DBParser)row.Tag).ForwardPoints["CAD"].ToString());
        }

        [Fact]
        public void SpotTemplateInvertsReversePairAndSubtractsForwardPoints()
        {
            var form = Loaded(2, 0,
                Archive(Day1, Tuple.Create("Section29_Canadian_Dollar_Call_Options.pdf", Section(29, "CANADIAN DOLLAR CALL OPTIONS", "CANADA DLR CALL", Day1, Calls1)),
                    Tuple.Create("Section30_Canadian_Dollar_Put_Options.pdf", Section(30, "CANADIAN DOLLAR PUT OPTIONS", "CANADA DLR PUT", Day1, Puts1))),
                Archive(Day2, Tuple.Create("Section29_Canadian_Dollar_Call_Options.pdf", Section(29, "CANADIAN DOLLAR CALL OPTIONS", "CANADA DLR CALL", Day2, Calls2)),
                    Tuple.Create("Section30_Canadian_Dollar_Put_Options.pdf", Section(30, "CANADIAN DOLLAR PUT OPTIONS", "CANADA DLR PUT", Day2, Puts2))));
            // Day1 ends with no points, because the expected level is a plain 1 / 1.660. Day2
            // keeps 12.5, because "abc" must not replace it.
            EditLabel(form, Day1, "3");
            EditLabel(form, Day1, "");
            EditLabel(form, Day2, "12.5");
            EditLabel(form, Day2, "abc");
            form.SpotCheckBox.Checked = true;
            var template = Path.Combine(dir, "spot.tpl");
            form.WriteTemplate(template);

            // K2_TOP1 is strike 1660 on both days: 1 / 1.660, less 12.5 points of 0.0001 on day 2.
            var top1 = Objects(template).Cast<XmlNode>().Where(o => Value(o, "color") == "32768")
                .Select(o => Math.Round(decimal.Parse(Value(o, "value_0"), CultureInfo.InvariantCulture), 6));
            // 1 / 1.660 = 0.602410, and 0.602410 - 12.5 * 0.0001 = 0.601160.
            Assert.Equal(new[] { 0.602410m, 0.601160m }, top1);
        }

        [Fact]
        public void SettingsAreKeptBetweenRuns()
        {
            // SettingsPath points into the temporary folder, so saving here does not touch any
            // other settings file.
            MainForm.SettingsPath = Path.Combine(dir, "OptL", "Settings.xml");
            var form = new MainForm();
            var generator = (ClassicOptionLevelsGenerator2)form.GeneratorComboBox.Items[1];
            generator.SaveCSV = ClassicOptionLevelStyle.OnlyLast;
            generator.ContractN = "SEP14";
            // Showing and then closing the form is what stores the settings; a new MainForm then
            // loads them.
            form.Show();
            form.Close();

            generator = (ClassicOptionLevelsGenerator2)new MainForm().GeneratorComboBox.Items[1];
            Assert.Equal(ClassicOptionLevelStyle.OnlyLast, generator.SaveCSV);
            Assert.Equal("SEP14", generator.ContractN);
        }

        [Fact]
        public void ContractGivenAsMonthPicksThatExpiration()
        {
            // One archive holds both expirations: JUN14 uses Calls1/Puts1 and SEP14 uses
            // Calls2/Puts2.
            var form = Loaded(0, 1, Archive(Day1,
                Tuple.Create("Section27_British_Pound_Call_Options.pdf", Section(27, "BRITISH POUND CALL OPTIONS", "BRIT PND CALL", Day1, Calls1, Calls2)),
                Tuple.Create("Section28_British_Pound_Put_Options.pdf", Section(28, "BRITISH POUND PUT OPTIONS", "BRIT PND PUT", Day1, Puts1, Puts2))));
            var generator = (ClassicOptionLevelsGenerator2)form.GeneratorComboBox.SelectedItem;
            generator.ContractN = "SEP14";
            var template = Path.Combine(dir, "sep.tpl");
            form.WriteTemplate(template);

            // The SEP14 strikes are Calls2 and Puts2 on their own: C1650 is 1.650 + 1.20 * 0.01.
            var c1650 = Objects(template).Cast<XmlNode>().Where(o => Value(o, "object_name").EndsWith("_C1650")).Select(o => Value(o, "value_0"));
            Assert.Equal(new[] { "1.6620", "1.6620" }, c1650);
            // Assert.Throws needs the exact Exception type, not a subclass, for a name that
            // matches no contract.
            Assert.Throws<Exception>(() => generator.ContractN = "SOON");
        }
    
        [Fact]
        public void SwissFrancArchiveGivesLevels()
        {
            // Sections 35 and 36 hold the Swiss franc calls and puts.
            var form = Loaded(5, 0, Archive(Day1,
                Tuple.Create("Section35_Swiss_Franc_Call_Options.pdf", Section(35, "SWISS FRANC CALL OPTIONS", "SWISS FRNC CALL", Day1, Calls1)),
                Tuple.Create("Section36_Swiss_Franc_Put_Options.pdf", Section(36, "SWISS FRANC PUT OPTIONS", "SWISS FRNC PUT", Day1, Puts1))));
            var template = Path.Combine(dir, "chf.tpl");
            form.WriteTemplate(template);

            // Calls1 summed from the bottom is 10, 90 and 190 of 190, giving 1660 for 70% and 1650
            // for 40%. Puts1 summed from the top is 30, 90 and 140, giving 1640 and 1650.
            Assert.Equal(new[] { "1.660", "1.650", "1.640", "1.650", "1.650" }, Objects(template).Cast<XmlNode>().Select(o => Value(o, "value_0")));
        }
    }
}

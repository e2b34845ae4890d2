/*
 * Produces historical option levels: for each loaded day in date order, it replays every strike of
 * the selected contract, turns the accumulated call and put data into chart levels through the
 * template builder and adds three aggregate levels. History holds the day parsers sorted by date
 * and is shared by the small Day, Contract and StrikeHistory values, which look data up in the
 * parsers when enumerated instead of storing it. ContractN selects a contract by ordinal or by
 * expiration month, and SaveCSV optionally adds one CSV file to the returned files.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using CMEDB;

namespace OptL
{
    /// <summary>
    /// Исторические классические уровни (динамика открытого интереса страйков)
    /// </summary>
    public partial class ClassicOptionLevelsGenerator2 : LevelsGenerator2
    {
        public override string ToString()
        {
            return "Исторические уровни";
        }

        public override bool WritesTemplate
        {
            get { return true; }
        }

        /// <summary>
        /// This is an iterator, so no level reaches templateBuilder until the caller enumerates the
        /// result; the CSV file, if any, is yielded only after every day has been processed.
        /// </summary>
        public override IEnumerable<LevelsGeneratorAdditionalFile> GenerateTemplate(IEnumerable<DBParser> dbs, CurrencyInfo ci, ITemplateBuilder templateBuilder)
        {
            History history = new History(dbs, ci);

            foreach (Day day in history.Days)
            {
                List<SInfo> levels = ProcessDay(day);
                
                int maxLCall = 0;
                int maxLPut = 0;

                // The scale is the largest open interest of either side that day, taking both the
                // current value and the previous one (current minus change), so bar lengths l1 and
                // l2 never exceed 1.
                levels.FindAll(s => s.isCall).ForEach(s => maxLCall = Math.Max(maxLCall, Math.Max(s.OpenInterest, s.Last.OpenInterest - s.Last.OpenInterestChange)));
                
                levels.FindAll(s => !s.isCall).ForEach(s => maxLPut = Math.Max(maxLPut, Math.Max(s.OpenInterest, s.Last.OpenInterest - s.Last.OpenInterestChange)));
                
                int maxL = Math.Max(maxLCall, maxLPut);

                // A day with a zero scale is skipped, which also keeps the divisions by maxL below
                // from dividing by zero.
                if (maxL == 0)
                    continue;

                decimal volCall = 0;
                decimal volPut = 0;
                int cntCall = 0;
                int cntPut = 0;

                foreach (SInfo s in levels)
                {
                    Strike c = s.Last;
                    // Calls sit above the strike and puts below it by the weighted average
                    // settlement price; s.OpenInterest is never zero here, because CalcHistory
                    // discards such accumulators. Example: strike 1300, StrikeMultiplier 0.001,
                    // average 20 and SettPriceMultiplier 0.0001 give 1.302 for a call and 1.298
                    // for a put.
                    decimal level = c.StrikeValue * ci.StrikeMultiplier + (s.isCall ? 1 : -1) * (s.settPriceWeighted / s.OpenInterest) * ci.SettPriceMultiplier;
                    string strLevel = c.OpenInterest + (c.OpenInterestChange >= 0 ? "+" : "") + c.OpenInterestChange;

                    float l1 = (float)c.OpenInterest / maxL;
                    float l2 = (float)(c.OpenInterest - c.OpenInterestChange) / maxL;

                    string strikeLabel = (s.isCall ? "C" : "P") + c.StrikeValue;

                    // Each strike gets two levels: today's open interest (l1) is always dark and
                    // the previous day's (l2) always bright, and the longer of the two is added
                    // first.
                    if (l1 > l2)
                    {
                        string colorL = s.isCall ? "COL_CALL_DARK" : "COL_PUT_DARK";
                            
                        templateBuilder.AddLevel(level, level, day.DB.LevelDate, day.DB, l1, strikeLabel, strLevel, colorL);
                        colorL = s.isCall ? "COL_CALL_BRIGHT" : "COL_PUT_BRIGHT";
                        templateBuilder.AddLevel(level, level, day.DB.LevelDate, day.DB, l2, strikeLabel, strLevel, colorL);
                    }
                    else
                    {
                        string colorL = s.isCall ? "COL_CALL_BRIGHT" : "COL_PUT_BRIGHT";
                        templateBuilder.AddLevel(level, level, day.DB.LevelDate, day.DB, l2, strikeLabel, strLevel, colorL);
                        colorL = s.isCall ? "COL_CALL_DARK" : "COL_PUT_DARK";
                        templateBuilder.AddLevel(level, level, day.DB.LevelDate, day.DB, l1, strikeLabel, strLevel, colorL);
                    }

                    // Open-interest-weighted sums of the level prices per side feed the aggregate
                    // levels.
                    if (s.isCall)
                    {
                        volCall += level * c.OpenInterest;
                        cntCall += c.OpenInterest;
                    }
                    else
                    {
                        volPut += level * c.OpenInterest;
                        cntPut += c.OpenInterest;
                    }
                }

                // Aggregates are added only when both sides have open interest: the weighted mean
                // put level, the weighted mean call level and the mean over both. Example: put
                // levels 1.29 with OI 100 and 1.30 with OI 300 give 519 / 400 = 1.2975.
                if (cntPut > 0 && cntCall > 0)
                {
                    decimal PR_DAY_TARGET = volPut / cntPut;

                    templateBuilder.AddLevel(PR_DAY_TARGET, PR_DAY_TARGET, day.DB.LevelDate, day.DB, 1, "PR_DAY_TARGET", "PUT", "PR_DAY_TARGET");

                    decimal K2_TOP2 = volCall / cntCall;
                    templateBuilder.AddLevel(K2_TOP2, K2_TOP2, day.DB.LevelDate, day.DB, 1, "K2_TOP2", "CALL", "K2_TOP2");

                    decimal K2_BALANCEY = (volPut + volCall) / (cntPut + cntCall);

                    templateBuilder.AddLevel(K2_BALANCEY, K2_BALANCEY, day.DB.LevelDate, day.DB, 1, "K2_BALANCEY", "PUT+CALL", "K2_BALANCEY");
                }
            }

            if (SaveCSV != ClassicOptionLevelStyle.NoExport)
            {
                StringBuilder csv = CreateCSV(history);

                // The file name starts with the current local date; Encoding.UTF8.GetBytes writes
                // the text without a byte-order mark.
                yield return new LevelsGeneratorAdditionalFile { Name = string.Format("{0} Исторические уровни.csv", DateTime.Now.ToString("yyyy-MM-dd")), Data = Encoding.UTF8.GetBytes(csv.ToString()) };
            }
        }

        class History
        {
            List<DBParser> dbs;
            public CurrencyInfo ci { get; private set; }

            public History(IEnumerable<DBParser> dbs, CurrencyInfo ci)
            {
                this.ci = ci;

                this.dbs = new List<DBParser>(dbs);
                // Oldest-first order makes LastDay the latest day and lets GetStrikeHistory stop
                // at the requested day.
                this.dbs.Sort((a, b) => a.Date.CompareTo(b.Date));
            }

            public Day LastDay
            {
                get
                {
                    return new Day(dbs[dbs.Count - 1], this);
                }
            }

            public IEnumerable<Day> Days
            {
                get
                {
                    foreach (DBParser db in dbs)
                    {
                        yield return new Day(db, this);
                    }
                }
            }

            /// <summary>
            /// Yields one item per parser, from the oldest up to and including lastDB; if lastDB is
            /// not in the list, every parser is yielded.
            /// </summary>
            public IEnumerable<StrikeHistoryItem> GetStrikeHistory(int Strike, DateTime ExpirationDate, DBParser lastDB)
            {
                foreach (DBParser db in dbs)
                {
                    StrikeHistoryItem item = GetHistoryItem(Strike, ExpirationDate, db);

                    yield return item;

                    if (db == lastDB)
                        yield break;
                }
            }

            internal StrikeHistoryItem GetHistoryItem(int Strike, DateTime ExpirationDate, DBParser db)
            {
                string callName = ci.CallContractName;
                string putName = ci.PutContractName;

                DateTime ed = ExpirationDate;

                // Each side takes the first contract whose name starts with the configured prefix
                // and whose date equals the expiration; a missing contract or strike leaves that
                // side null.
                ContractData callContr = db.GetSection(ci.CallSection).Contracts.Find(c => c.Name.StartsWith(callName) && c.Date == ed);
                ContractData putContr = db.GetSection(ci.PutSection).Contracts.Find(c => c.Name.StartsWith(putName) && c.Date == ed);

                StrikeHistoryItem item = new StrikeHistoryItem();

                if (callContr != null)
                    item.Call = callContr.Strikes.Find(s => s.StrikeValue == Strike);

                if (putContr != null)
                    item.Put = putContr.Strikes.Find(s => s.StrikeValue == Strike);

                item.DB = db;

                return item;
            }
        }

        struct Day
        {
            DBParser db;
            History history;
            public Day(DBParser db, History history)
            {
                this.db = db;
                this.history = history;
            }

            public IEnumerable<Contract> Contracts
            {
                get
                {
                    string callName = history.ci.CallContractName;
                    string putName = history.ci.PutContractName;

                    // Contracts are numbered from 1 by ascending distinct expiration date over
                    // both sections, so an expiration's number is fixed per day and can differ
                    // from day to day.
                    List<ContractData> callContracts = db.GetSection(history.ci.CallSection).Contracts.FindAll(c => c.Name.StartsWith(callName));
                    List<ContractData> putContracts = db.GetSection(history.ci.PutSection).Contracts.FindAll(c => c.Name.StartsWith(putName));

                    List<DateTime> allDates = new List<DateTime>();

                    foreach (ContractData cd in callContracts)
                        if (!allDates.Contains(cd.Date))
                            allDates.Add(cd.Date);
                    foreach (ContractData cd in putContracts)
                        if (!allDates.Contains(cd.Date))
                            allDates.Add(cd.Date);

                    allDates.Sort();

                    for (int i = 0; i < allDates.Count; i++)
                        yield return new Contract(allDates[i], i + 1, db, history);
                }
            }

            public DBParser DB { get { return db; } }
        }

        struct Contract
        {
            DBParser db;
            History history;
            public readonly DateTime ExpirationDate;
            public readonly int N;

            public Contract(DateTime expirationDate, int n, DBParser db, History history)
            {
                this.db = db;
                this.history = history;
                this.ExpirationDate = expirationDate;
                this.N = n;
            }

            public IEnumerable<StrikeHistory> Strikes
            {
                get
                {
                    string callName = history.ci.CallContractName;
                    string putName = history.ci.PutContractName;

                    DateTime ed = ExpirationDate;

                    ContractData callContr = db.GetSection(history.ci.CallSection).Contracts.Find(c => c.Name.StartsWith(callName) && c.Date == ed);
                    ContractData putContr = db.GetSection(history.ci.PutSection).Contracts.Find(c => c.Name.StartsWith(putName) && c.Date == ed);

                    List<int> allStrikes = new List<int>();

                    if (callContr != null)
                        allStrikes.AddRange(callContr.Strikes.ConvertAll<int>(s => s.StrikeValue));

                    if (putContr != null)
                        allStrikes.AddRange(putContr.Strikes.ConvertAll<int>(s => s.StrikeValue));

                    // Strikes listed on both sides appear twice; after sorting, comparing with the
                    // previous value is enough to drop the repeat.
                    allStrikes.Sort();

                    int lastStrike = -1;

                    foreach (int st in allStrikes)
                    {
                        if (st == lastStrike) //skip dublicates
                            continue;

                        yield return new StrikeHistory(st, ExpirationDate, db, history);

                        lastStrike = st;
                    }
                }
            }
        }

        struct StrikeHistory
        {
            public readonly int Strike;
            DateTime ExpirationDate;
            DBParser db;
            History history;
            public StrikeHistory(int strike, DateTime ExpirationDate, DBParser db, History history)
            {
                this.Strike = strike;
                this.ExpirationDate = ExpirationDate;
                this.db = db;
                this.history = history;
            }

            /// <summary>
            /// Each enumeration reads every parser again, from the oldest up to this strike's day.
            /// </summary>
            public IEnumerable<StrikeHistoryItem> History
            {
                get
                {
                    return history.GetStrikeHistory(Strike, ExpirationDate, db);
                }
            }

            public StrikeHistoryItem Last
            {
                get
                {
                    return history.GetHistoryItem(Strike, ExpirationDate, db);
                }
            }
        }

        struct StrikeHistoryItem
        {
            public DBParser DB { get; set; }
            public Strike Call { get; set; }
            public Strike Put { get; set; }
        }

        [Description("Кроме создания шаблона, также выполнять сохранение в CSV для Excel")]
        [DisplayName("Сохранять в файл")]
        [DefaultValue(false)]
        public ClassicOptionLevelStyle SaveCSV
        {
            get { return saveCSV; }
            set
            {
                if (saveCSV != value)
                {
                    saveCSV = value;

                    OnPropertyChanged("SaveCSV");
                }
            }
        }

        /// <summary>
        /// Defaults: no CSV export and the contract numbered 1, the nearest expiration.
        /// </summary>
        private ClassicOptionLevelStyle saveCSV = ClassicOptionLevelStyle.NoExport;
        private DateTime? forContractDate = null;
        private int? forContractNumber = 1;

        /// <summary>
        /// en-us is used both to parse and to print month abbreviations, so a date filter reads
        /// back as, for example, NOV13.
        /// </summary>
        static CultureInfo dateFormat = CultureInfo.GetCultureInfo("en-us");

        [DefaultValue("1")]
        [DisplayName("Контракт")]
        [Description("№ контракта (1 = текущий, 2 следующий и т.д.) или дата экспирации (например NOV13 = ноябрь 2013)")]
        public string ContractN
        {
            get { return forContractNumber.HasValue ? forContractNumber.ToString() : forContractDate.HasValue ? forContractDate.Value.ToString("MMMyy", dateFormat).ToUpper() : "???"; }
            set
            {
                int n;
                // A number below 1 matches no contract, since numbering starts at 1.
                if (int.TryParse(value, out n))
                {
                    forContractNumber = n;
                    forContractDate = null;
                }
                else
                {
                    DateTime d;
                    // The value gets "01" in front, giving the first of the month at midnight;
                    // SkipContract keeps only contracts whose expiration equals that exact date.
                    // Text that parses neither way throws and leaves both filters unchanged.
                    if (DateTime.TryParse("01" + value, dateFormat, DateTimeStyles.None, out d))
                    {
                        forContractNumber = null;
                        forContractDate = d;
                    }
                    else
                        throw new Exception("Нужно ввести номер или дату в виде MMMYY");
                }

                OnPropertyChanged("ContractN");
            }
        }
    }
}

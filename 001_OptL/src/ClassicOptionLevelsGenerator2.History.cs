/*
 * Builds the semicolon-separated CSV export and the per-strike accumulation behind both the CSV
 * and the template levels. CreateCSV walks every loaded day, but writes only when SaveCSV is All,
 * or when it is OnlyLast and the day is the latest. For each selected contract it writes a header
 * block, one row per strike holding the call fields, the strike and the put fields, and then a
 * TOTAL row. CalcHistory replays a strike's history from the oldest day up to the current one
 * through SInfo. SInfo keeps an open-interest-weighted settlement price and splits open-interest
 * changes into Ask and Bid.
 */
using System.Text;
using CMEDB;

namespace OptL
{
    /// <summary>
    /// Исторические классические уровни (динамика открытого интереса страйков)
    /// </summary>
    public partial class ClassicOptionLevelsGenerator2 : LevelsGenerator2
    {
        
        /// <summary>
        /// Creates csv file contents to export data
        /// </summary>
        private System.Text.StringBuilder CreateCSV(History history)
        {
            StringBuilder result = new StringBuilder();

            foreach (Day day in history.Days)
            {
                // LastDay builds a new Day over the latest-dated parser, so the latest day is
                // recognised by comparing DB references rather than Day values.
                bool exportCurDay = SaveCSV == ClassicOptionLevelStyle.All || (SaveCSV == ClassicOptionLevelStyle.OnlyLast && history.LastDay.DB == day.DB);

                foreach (Contract contract in day.Contracts)
                {
                    if (SkipContract(contract))
                        continue;

                    if (exportCurDay)
                    {
                        result.AppendLine(";;;;;;;DATE;" + day.DB.Date.ToShortDateString());
                        result.AppendLine(";;;;;;;;OPTIONS");
                        result.AppendLine(";;;;;;;;" + contract.ExpirationDate.ToString("MMMM yyyy", System.Globalization.CultureInfo.InvariantCulture));
                        result.AppendLine(";;CALL;;;;;;STRIKE PRICE;;;PUT");
                        result.Append("VOLUME TRADES CLEARED;OPEN INTEREST;OPEN INTEREST CHANGE;SETT.PRICE;H_SETT.PRICE;AskOPEN INTEREST;BidOPEN INTEREST;DELTA");
                        result.Append(";;");
                        result.AppendLine("VOLUME TRADES CLEARED;OPEN INTEREST;OPEN INTEREST CHANGE;SETT.PRICE;H_SETT.PRICE;AskOPEN INTEREST;BidOPEN INTEREST;DELTA");
                    }
                    
                    // Totals are reset for each contract and summed even on days that are not
                    // written; only the output is gated by exportCurDay.
                    int volCall = 0;
                    int openCall = 0;
                    int changesCall = 0;

                    int volPut = 0;
                    int openPut = 0;
                    int changesPut = 0;

                    foreach (StrikeHistory s in contract.Strikes)
                    {
                        SInfo callInfo, putInfo;
                        // The accumulated results feed only the H_SETT.PRICE, Ask and Bid columns
                        // written by FormatStrike.
                        CalcHistory(s, out callInfo, out putInfo);

                        // Totals use the current day's own figures from s.Last, not the values
                        // accumulated over earlier days.
                        StrikeHistoryItem last = s.Last;

                        if (last.Call != null)
                        {
                            volCall += last.Call.VolumeTradesCleared;
                            openCall += last.Call.OpenInterest;
                            changesCall += last.Call.OpenInterestChange;
                        }
                        if (last.Put != null)
                        {
                            volPut += last.Put.VolumeTradesCleared;
                            openPut += last.Put.OpenInterest;
                            changesPut += last.Put.OpenInterestChange;
                        }

                        if (exportCurDay)
                        {
                            result.Append(FormatStrike(last.Call, callInfo));
                            result.Append(";");
                            result.Append(s.Strike);
                            result.Append(";");
                            result.AppendLine(FormatStrike(last.Put, putInfo));

                        }
                    }
                    if (exportCurDay)
                    {
                        // Five empty fields after the call totals put TOTAL in the strike-price
                        // column, matching the header, so the put totals fall under the first
                        // three put columns.
                        result.AppendLine(string.Format("{0};{1};{2};;;;;;TOTAL;{3};{4};{5}",
                            volCall,
                            openCall,
                            changesCall,
                            volPut,
                            openPut,
                            changesPut));
                        result.AppendLine();
                    }
                }
            }
            return result;
        }

        private void CalcHistory(StrikeHistory s, out SInfo callInfo, out SInfo putInfo)
        {
            callInfo = null;
            putInfo = null;

            // Items come oldest first and stop at this strike's day, so after the loop each
            // accumulator reflects that day's state.
            foreach (StrikeHistoryItem item in s.History)
            {
                if (item.Call != null)
                {
                    if (callInfo == null)
                        callInfo = new SInfo(true);

                    callInfo.Add(item.Call);

                    // Dropping the accumulator at zero open interest discards its weighted price,
                    // Ask and Bid, so a side whose open interest reopens later starts from
                    // scratch; a null result therefore means the side never appeared or its latest
                    // appearance had zero open interest.
                    if (callInfo.OpenInterest == 0)
                        callInfo = null;
                }

                if (item.Put != null)
                {
                    if (putInfo == null)
                        putInfo = new SInfo(false);

                    putInfo.Add(item.Put);

                    if (putInfo.OpenInterest == 0)
                        putInfo = null;
                }

            }
        }

        /// <summary>
        /// Formats strike for csv file
        /// </summary>
        private string FormatStrike(Strike strike, SInfo si)
        {
            if (strike != null)
            {
                // The fifth field is the weighted average settlement price, falling back to the
                // day's own price when open interest is not positive, and "----" marks a side with
                // no accumulator.
                return string.Format("{0};{1};{2};{3};{4:.00};{5};{6};{7}",
                    strike.VolumeTradesCleared,
                    strike.OpenInterest,
                    strike.OpenInterestChange,
                    strike.SettPrice,
                    si == null ? "----" : (si.OpenInterest > 0 ? si.settPriceWeighted / si.OpenInterest : strike.SettPrice).ToString(".00"),
                    si == null ? "----" : si.Ask.ToString(),
                    si == null ? "----" : si.Bid.ToString(),
                    strike.Delta);
            }
            else
                return ";;;;;;;";
        }

        /// <summary>
        /// Running state of one side, call or put, of one strike across the days replayed by
        /// CalcHistory.
        /// </summary>
        class SInfo
        {
            public Strike Last { get; private set; }
            public bool isCall { get; private set; }

            public int OpenInterest;
            public decimal settPriceWeighted;

            public decimal SettPrice { get { return settPriceWeighted / OpenInterest; } }

            public decimal Ask;
            public decimal Bid;

            public SInfo(bool isCall)
            {
                this.isCall = isCall;
            }

            internal void Add(Strike s)
            {
                // Only the change in open interest since the previous Add is priced, at the
                // current settlement price. Example: OI 100 at 2.0 gives 200; next day OI 150 at
                // 3.0 adds 50 * 3.0 = 150, giving 350 and an average of 350 / 150 ≈ 2.33. A drop
                // in open interest subtracts at the current price.
                settPriceWeighted += (s.OpenInterest - OpenInterest) * s.SettPrice;

                OpenInterest = s.OpenInterest;

                // Growing open interest counts toward Ask when the price is below 0.9 and toward
                // Bid when it is above; shrinking open interest does the reverse with a negative
                // amount. A price of exactly 0.9, or a zero change, affects neither.
                if (s.OpenInterestChange > 0)
                {
                    if (s.SettPrice < 0.9M)
                        Ask += s.OpenInterestChange;
                    else if (s.SettPrice > 0.9M)
                        Bid += s.OpenInterestChange;

                }
                else if (s.OpenInterestChange < 0)
                {
                    if (s.SettPrice < 0.9M)
                        Bid += s.OpenInterestChange;
                    else if (s.SettPrice > 0.9M)
                        Ask += s.OpenInterestChange;
                }

                Last = s;
            }
        }
    }
}

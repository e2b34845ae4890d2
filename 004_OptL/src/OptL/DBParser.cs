using System;
using System.Collections.Generic;
using CMEDB;

namespace OptL
{
    /// <summary>
    /// One bulletin: the sections of its archive are parsed into it, and the levels generators
    /// read its contracts by section.
    /// </summary>
    public class DBParser : ICMEDBParserListener
    {
        Dictionary<int, SectionData> sections = new Dictionary<int, SectionData>();
        SectionData currentSection;

        public string Path { get; set; }
        public string FileName { get; set; }

        /// <summary>The bulletin date.</summary>
        public DateTime Date { get; private set; }

        /// <summary>FINAL or PRELIMINARY.</summary>
        public string BulletinType { get; private set; }

        /// <summary>Forward points the user gave for this bulletin, by instrument's ForexName.</summary>
        public ForwardPointsTable ForwardPoints { get; } = new ForwardPointsTable();

        /// <summary>
        /// The trading day the levels are for: the next weekday after the bulletin date.
        /// </summary>
        public DateTime LevelDate
        {
            get
            {
                DateTime d = Date.AddDays(1);
                while (d.DayOfWeek == DayOfWeek.Saturday || d.DayOfWeek == DayOfWeek.Sunday)
                    d = d.AddDays(1);
                return d;
            }
        }

        /// <summary>A section the bulletin lacks gives an empty one.</summary>
        public SectionData GetSection(int code)
        {
            SectionData section;
            return sections.TryGetValue(code, out section) ? section : new SectionData();
        }

        public void ProcessSectionInfo(int bulletinSectionCode, string bulletinName, int bulletinNumber, DateTime bulletinDate, bool isFinal)
        {
            Date = bulletinDate;
            BulletinType = isFinal ? "FINAL" : "PRELIMINARY";
            if (!sections.TryGetValue(bulletinSectionCode, out currentSection))
                sections.Add(bulletinSectionCode, currentSection = new SectionData());
        }

        public void ProcessStrike(Strike strike)
        {
            ContractData contract = currentSection.Contracts.Find(c => c.Name == strike.Name && c.Date == strike.ContractDate);
            if (contract == null)
                currentSection.Contracts.Add(contract = new ContractData { Name = strike.Name, Date = strike.ContractDate });
            contract.Strikes.Add(strike);
        }

        public void ProcessTotal(int total_vol, int total_oi, int total_oi_ch, string contractName, DateTime contractDate, decimal futuresSettPrice)
        {
        }

        public void ProcessFut(FuturesInfo fut)
        {
        }

        public void ProcessFutTotal(int rth_vol, int globex_vol, int oi, int oi_ch)
        {
        }

        public void ProcessStop(string line)
        {
        }

        public void Error(Exception ex, string line)
        {
        }
    }

    public class SectionData
    {
        public List<ContractData> Contracts { get; } = new List<ContractData>();
    }

    /// <summary>
    /// The strikes of one option contract: Name is the option marker, e.g. "BRIT PND CALL", and
    /// Date the contract month.
    /// </summary>
    public class ContractData
    {
        public string Name { get; set; }
        public DateTime Date { get; set; }
        public List<Strike> Strikes { get; } = new List<Strike>();
    }

    public class ForwardPointsTable
    {
        Dictionary<string, decimal> values = new Dictionary<string, decimal>();

        /// <summary>null where no value is set; setting null clears it.</summary>
        public decimal? this[string forexName]
        {
            get
            {
                decimal value;
                return values.TryGetValue(forexName, out value) ? value : (decimal?)null;
            }
            set
            {
                if (value.HasValue)
                    values[forexName] = value.Value;
                else
                    values.Remove(forexName);
            }
        }
    }
}

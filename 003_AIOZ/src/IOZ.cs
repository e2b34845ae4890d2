/*
 * Turns option open interest into price levels for a template: each database's call and put
 * strikes are merged, cumulative shares are computed from both ends, and five levels per day are
 * handed to the template builder. GenerateTemplate runs ProcessDB once per database; every result
 * goes through the builder rather than as returned files.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using OptL;

namespace A_IOZ
{
	public class IOZ : LevelsGenerator2
	{
		public override bool WritesTemplate
		{
			get { return true; }
		}

		/// <summary>
		/// Returns an empty array, because all levels are added through templateBuilder.
		/// </summary>
		public override IEnumerable<LevelsGeneratorAdditionalFile> GenerateTemplate(IEnumerable<DBParser> dbs, CurrencyInfo ci, ITemplateBuilder templateBuilder)
		{
			foreach (var db in dbs)
				ProcessDB(templateBuilder, ci, db);
			return new LevelsGeneratorAdditionalFile[0];
		}

		/// <summary>
		/// One row per distinct strike value: summed open interest, running totals and the share of
		/// total open interest for each side.
		/// </summary>
		private class StrikeInfo
		{
			public int Strike;
			public int PutOISumm;
			public int CallOISumm;
			public int CallV;
			public int PutV;
			public float CallVPerc;
			public float PutVPerc;
		}

		private void ProcessDB(ITemplateBuilder templateBuilder, CurrencyInfo ci, DBParser db)
		{
			var dict = new Dictionary<int, StrikeInfo>();
			var list = new List<StrikeInfo>();
			// When calls and puts share a section, it is read once so contracts are not counted
			// twice.
			var contracts = new List<ContractData>(db.GetSection(ci.CallSection).Contracts);
			if (ci.PutSection != ci.CallSection)
				contracts.AddRange(db.GetSection(ci.PutSection).Contracts);
			var callOI = 0;
			var putOI = 0;
			foreach (var c in contracts)
			{
				// A contract matching neither name prefix is skipped.
				var isCall = c.Name.StartsWith(ci.CallContractName);
				if (!isCall && !c.Name.StartsWith(ci.PutContractName))
					continue;
				foreach (var s in c.Strikes)
				{
					StrikeInfo si;
					if (!dict.ContainsKey(s.StrikeValue))
					{
						si = new StrikeInfo { Strike = s.StrikeValue };
						dict.Add(s.StrikeValue, si);
						list.Add(si);
					}
					else
						si = dict[s.StrikeValue];
					if (isCall)
					{
						callOI += s.OpenInterest;
						si.CallOISumm += s.OpenInterest;
					}
					else
					{
						putOI += s.OpenInterest;
						si.PutOISumm += s.OpenInterest;
					}
				}
			}
			// Without open interest on both sides there are no zones for this day; this also
			// leaves out a day with no matching strikes.
			if (callOI == 0 || putOI == 0)
				return;
			// Ascending order lets call totals run upward from the lowest strike and put totals
			// run downward from the highest.
			list.Sort((s1, s2) => s1.Strike.CompareTo(s2.Strike));
			var num = list.Count - 1;
			list[0].CallV = list[0].CallOISumm;
			list[num].PutV = list[num].PutOISumm;
			var output = new StringBuilder();
			StrikeInfo fromOTC7 = null;
			StrikeInfo toOTP7 = null;
			StrikeInfo fromOTC4 = null;
			StrikeInfo toOTP4 = null;
			// Starts at 0, so the seeded endpoints, index 0 (calls) and index num (puts), get
			// their percentages and can be the first strike past a threshold.
			for (int i = 0; i <= num; i++)
			{
				// Each pass fills call data from the bottom and put data from the top. A put total
				// at index num-i uses index num-i+1, which was filled one pass earlier.
				var ci1 = list[i];
				var pi1 = list[num - i];
				if (i > 0)
					ci1.CallV = ci1.CallOISumm + list[i - 1].CallV;
				ci1.CallVPerc = (float)ci1.CallV / (float)callOI;
				if (fromOTC7 == null && ci1.CallVPerc >= 0.7f)
					fromOTC7 = ci1;
				if (fromOTC4 == null && ci1.CallVPerc >= 0.4f)
					fromOTC4 = ci1;
				if (i > 0)
					pi1.PutV = pi1.PutOISumm + list[num - i + 1].PutV;
				pi1.PutVPerc = (float)pi1.PutV / (float)putOI;
				if (toOTP7 == null && pi1.PutVPerc >= 0.7f)
					toOTP7 = pi1;
				if (toOTP4 == null && pi1.PutVPerc >= 0.4f)
					toOTP4 = pi1;
			}
			// Example: strikes 100/110/120 with call OI 2/5/3 give call shares 0.2/0.7/1.0, so 110
			// passes both call thresholds. Put OI 4/4/2 gives put shares 1.0/0.6/0.2, so 110
			// passes 0.4 and 100 passes 0.7. The gaps are 0.8/0.1/0.8, so 110 is the balance.
			StrikeInfo balanceYellow = null;
			for (int i = 0; i <= num; i++)
			{
				var si = list[i];
				// Strict greater-than keeps the lowest strike when several are equally balanced.
				if (balanceYellow == null || Math.Abs(balanceYellow.PutVPerc - balanceYellow.CallVPerc) > Math.Abs(si.PutVPerc - si.CallVPerc))
					balanceYellow = si;
				output.Append(si.CallVPerc.ToString("0.00"));
				output.Append("\t");
				output.Append(si.CallOISumm);
				output.Append("\t");
				output.Append(si.Strike);
				output.Append("\t");
				output.Append(si.PutVPerc.ToString("0.00"));
				output.Append("\t");
				output.Append(si.PutOISumm);
				output.AppendLine();
			}
			// None of the four thresholds can be null here, because the last cumulative share on
			// each side equals the full total, which is 1.0.
			var from70 = (decimal)fromOTC7.Strike * ci.StrikeMultiplier;
			var from40 = (decimal)fromOTC4.Strike * ci.StrikeMultiplier;
			var to70 = (decimal)toOTP7.Strike * ci.StrikeMultiplier;
			var to40 = (decimal)toOTP4.Strike * ci.StrikeMultiplier;
			var balanceLevel = (decimal)balanceYellow.Strike * ci.StrikeMultiplier;
			templateBuilder.AddLevel(from70, from70, db.LevelDate, db, 1f, null, null, "K2_TOP1");
			templateBuilder.AddLevel(from40, from40, db.LevelDate, db, 1f, null, null, "K2_TOP2");
			templateBuilder.AddLevel(to70, to70, db.LevelDate, db, 1f, null, null, "K2_BOTTOM1");
			templateBuilder.AddLevel(to40, to40, db.LevelDate, db, 1f, null, null, "K2_BOTTOM2");
			templateBuilder.AddLevel(balanceLevel, balanceLevel, db.LevelDate, db, 1f, null, null, "K2_BALANCEY");
		}

		public override void SaveSettings(XmlElement settings)
		{
			
		}

		public override void LoadSettings(XmlElement genSettings)
		{
			
		}

		/// <summary>
		/// Returns the display name shown for this generator.
		/// </summary>
		public override string ToString()
		{
			return "Индикатор опционных зон";
		}
	}
}

/*
 * Gathers one day's accumulated call and put data per strike for the selected contract: ProcessDay
 * walks the day's contracts, drops those rejected by SkipContract, and keeps each side for which
 * CalcHistory returns a non-null result.
 */
using System.Collections.Generic;
using CMEDB;

namespace OptL
{
    /// <summary>
    /// Исторические классические уровни (динамика открытого интереса страйков)
    /// </summary>
    public partial class ClassicOptionLevelsGenerator2 : LevelsGenerator2
    {
        List<SInfo> ProcessDay(Day day)
        {
            List<SInfo> result = new List<SInfo>();

            foreach (Contract contract in day.Contracts)
            {

                if (SkipContract(contract))
                    continue;

                foreach (StrikeHistory s in contract.Strikes)
                {

                    SInfo callInfo;
                    SInfo putInfo;

                    CalcHistory(s, out callInfo, out putInfo);

                    if (callInfo != null)
                        result.Add(callInfo);

                    if (putInfo != null)
                        result.Add(putInfo);
                }
            }

            return result;
        }

        private bool SkipContract(Contract c)
        {
            // The ContractN setter clears one filter when it sets the other, so at most one of
            // them applies; with neither set, every contract passes.
            if (forContractNumber.HasValue && c.N != forContractNumber)
                return true;
            if (forContractDate.HasValue && c.ExpirationDate != forContractDate.Value)
                return true;
            return false;
        }
    }
}

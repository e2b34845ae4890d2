using System;

namespace CMEDB
{
    /// <summary>
    /// Receives what CMEDBParser reads from one section: its header first, then strikes, futures,
    /// totals, stop lines and lines that could not be parsed, in the order of the bulletin.
    /// </summary>
    public interface ICMEDBParserListener
    {
        void ProcessSectionInfo(int bulletinSectionCode, string bulletinName, int bulletinNumber, DateTime bulletinDate, bool isFinal);
        void ProcessStrike(Strike strike);
        void ProcessTotal(int total_vol, int total_oi, int total_oi_ch, string contractName, DateTime contractDate, decimal futuresSettPrice);
        void ProcessFut(FuturesInfo fut);
        void ProcessFutTotal(int rth_vol, int globex_vol, int oi, int oi_ch);
        void ProcessStop(string line);
        void Error(Exception ex, string line);
    }
}

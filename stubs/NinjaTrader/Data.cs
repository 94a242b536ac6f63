// Stands in for NinjaTrader 8's NinjaTrader.Data market data, which only NinjaTrader itself has: just the
// members that TradeSetupTool calls. Ticks come from the host's data feed, which this stand-in does not
// have, so nothing here raises Update.
using System;
using NinjaTrader.Cbi;

namespace NinjaTrader.Data
{
    public enum MarketDataType { Ask, Bid, Last }

    public class MarketDataEventArgs : EventArgs
    {
        public MarketDataType MarketDataType { get; set; }
        public double Price { get; set; }
        public double Last { get; set; }
    }

    public class MarketData
    {
        public MarketData(Instrument instrument)
        {
            Instrument = instrument;
        }

        public Instrument Instrument { get; }

#pragma warning disable 67 // raised by the host's data feed
        public event EventHandler<MarketDataEventArgs> Update;
#pragma warning restore 67
    }
}

/*
 * Holds a quote snapshot for one symbol with trade, bid and ask prices and times, volumes, 52-week
 * and year-to-date ranges, and split data. No code in these files converts or reads it.
 */
using System;

namespace Norbefen.ESignal.Plugin.Models
{
    public class NorbefenQuote
    {
		public string Symbol { get; set; }
		/// <summary>
		/// Each DateTime property is non-nullable, so an unset date reads as DateTime.MinValue
		/// rather than null.
		/// </summary>
		public DateTime TradeDate { get; set; }
		public DateTime BidDate { get; set; }
		public DateTime AskDate { get; set; }
		public Double Open { get; set; }
		public Double High { get; set; }
		public Double Low { get; set; }
		public long Volume { get; set; }
		public long LastVolume { get; set; }
		public long CVolume { get; set; }
		public Double Bid { get; set; }
		public Double Ask { get; set; }
		public Double Last { get; set; }
		public long BidSize { get; set; }
		public long AskSize { get; set; }
		public long TradeCount { get; set; }
		public long TradeCondition { get; set; }
		public long MarketCondition { get; set; }
		public long Direction { get; set; }
		/// <summary>
		/// double and Double are the same type, so Change behaves like the other price fields.
		/// </summary>
		public double Change { get; set; }
		public Double High52Week { get; set; }
		public Double Low52Week { get; set; }
		public DateTime High52WeekDate { get; set; }
		public DateTime Low52WeekDate { get; set; }
		public Double AverageVolume { get; set; }
		public Double HighYTD { get; set; }
		public Double LowYTD { get; set; }
		public DateTime HighYTDDate { get; set; }
		public DateTime LowYTDDate { get; set; }
		public Double Volatility { get; set; }	 
		public DateTime LastSplitDate { get; set; }
		public Double LastSplitFactor { get; set; }
		public long Delay { get; set; } 
		public string ExchangeID { get; set; }
		public string SymbolDescription { get; set; }
		public string type { get; set; }
	 }
}

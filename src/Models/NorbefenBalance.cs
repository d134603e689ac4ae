/*
 * Holds one account's balance figures. PluginAccountData.getDataAsPluginData reads only
 * AccountNumber, AccountType, TotalCash, TotalEquity, OptionBuyingPower, StockBuyingPower and
 * CashAvailable, and the converter ignores the rest.
 */
using System;

namespace Norbefen.ESignal.Plugin.Models
{
    public class NorbefenBalance
    {
        public string AccountNumber { get; set; }
        /// <summary>
        /// The converter matches this against the exact lowercase strings "margin", "cash" and
        /// "pdt".
        /// </summary>
        public string AccountType { get; set; }
        public Double ClosedProfitAndLoss { get; set; }
        public Double CurrentOptionRequirement { get; set; }
        public Double DividendBalance { get; set; }
        public Double EquityValue { get; set; }
        public Double LongLiquidValue { get; set; }
        public Double LongMarketValue { get; set; }
        public Double MarketValue { get; set; }
        public Double NetValue { get; set; }
        public Double OpenProfitAndLoss { get; set; }
        public Double OptionBuyingPower { get; set; }
        public Double OptionLongValue { get; set; }
        public Double OptionRequirement { get; set; }
        public Double OptionShortValue { get; set; }
        public Double PendingCash { get; set; }
        public long PendingOrdersCount { get; set; }
        public Double ShortLiquidValue { get; set; }
        public Double ShortMarketValue { get; set; }
        /// <summary>
        /// Shown as stock buying power for "margin" and "pdt" accounts.
        /// </summary>
        public Double StockBuyingPower { get; set; }
        public Double StockLongValue { get; set; }
        public Double StockShortValue { get; set; }
        public Double UnclearedFunds { get; set; }
        /// <summary>
        /// Feeds both Balance and CashBalance of the converted record, while TotalEquity becomes
        /// TotalAccountValue.
        /// </summary>
        public Double TotalCash { get; set; }
        public Double TotalEquity { get; set; }
        /// <summary>
        /// Used as stock buying power for "cash" accounts in place of StockBuyingPower.
        /// </summary>
        public Double CashAvailable { get; set; }
        public Double PrevDayCashAvailable { get; set; }
        public long FedCall { get; set; }
        public long MaintenanceCall { get; set; }
        public long PreviousMaintenanceCall { get; set; }
        /// <summary>
        /// Not read by the converter; "pdt" accounts get StockBuyingPower instead.
        /// </summary>
        public Double PDTBuyingPower { get; set; }
        public long Sweep { get; set; }
        public long SMACallPrevious { get; set; }
        public Double SMA { get; set; }
        public Double SMAChange { get; set; }
    }
}

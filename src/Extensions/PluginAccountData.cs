/*
 * Turns a NorbefenBalance into an eSignal AccountData record with four extra amount columns
 * declared through CustomField attributes. The static converter copies the account number, cash
 * and equity, and fixes the currency to USD. It then picks which buying power figures to fill from
 * the account type string.
 */
using InteractiveData.eSignalDesktop.Trading;
using InteractiveData.eSignalDesktop.Trading.Attributes;
using Norbefen.ESignal.Plugin.Models;
using System;

namespace Norbefen.ESignal.Plugin.Extensions
{
    /// <summary>
    /// Account record for the plug-in with extra amount columns, converted from a NorbefenBalance.
    /// </summary>
    public sealed class PluginAccountData : AccountData
    {
        public PluginAccountData(string Id) : base(Id) { }

        #region Custom Properties

        /// <summary>
        /// The four columns are nullable, so a field the converter leaves unset stays null rather
        /// than showing zero.
        /// </summary>
        [CustomField("Account_Value_Total", "Total Account Value",
           Format = FormatType.Amount
        )]
        public double? TotalAccountValue { get; set; }

        [CustomField("Account_Value_Cash", "Cash Balance",
          Format = FormatType.Amount
        )]
        public double? CashBalance { get; set; }

        /// <summary>
        /// Filled only when AccountType is exactly "margin".
        /// </summary>
        [CustomField("BuyingPower_Option", "Opt Buying Power",
          Format = FormatType.Amount
        )]
        public double? OptionBuyingPower { get; set; }

        [CustomField("BuyingPower_Stock", "Stock Buying Power",
          Format = FormatType.Amount
        )]
        public double? StockBuyingPower { get; set; }

        #endregion

        #region DataConverter

        public static PluginAccountData getDataAsPluginData(NorbefenBalance norbefenBalance)
        {
            PluginAccountData pluginAccountData = new PluginAccountData(Convert.ToString(norbefenBalance.AccountNumber))
            {
                Id = Convert.ToString(norbefenBalance.AccountNumber),
                Balance = norbefenBalance.TotalCash,
                Currency = Currency.USD,
                TotalAccountValue = norbefenBalance.TotalEquity,
                CashBalance = norbefenBalance.TotalCash
            };

            // The comparisons are exact and case-sensitive. A type matching none of "margin",
            // "cash" or "pdt" leaves both buying power columns null.
            if (norbefenBalance.AccountType == "margin")
            {
                pluginAccountData.OptionBuyingPower = norbefenBalance.OptionBuyingPower;
                pluginAccountData.StockBuyingPower = norbefenBalance.StockBuyingPower;
            }
            else if (norbefenBalance.AccountType == "cash")
            {
                // A cash account shows CashAvailable as its stock buying power, and its option
                // buying power stays null.
                pluginAccountData.StockBuyingPower = norbefenBalance.CashAvailable;
            }
            else if (norbefenBalance.AccountType == "pdt")
            {
                pluginAccountData.StockBuyingPower = norbefenBalance.StockBuyingPower;
            }

            return pluginAccountData;
        }

        #endregion
    }
}

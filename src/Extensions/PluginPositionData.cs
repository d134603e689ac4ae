/*
 * Turns a NorbefenPosition into an eSignal PositionData, deriving the average price from cost
 * basis and quantity and always reporting zero realized profit or loss.
 */
using InteractiveData.eSignalDesktop.Trading;
using Norbefen.ESignal.Plugin.Models;
using System;

namespace Norbefen.ESignal.Plugin.Extensions
{
    /// <summary>
    /// Position record for the plug-in, converted from a NorbefenPosition.
    /// </summary>
    public sealed class PluginPositionData : PositionData
    {
        public PluginPositionData(string Id, string Symbol) : base(Id, Symbol) { }

        #region DataConverter

        public static PluginPositionData getDataAsPluginData(NorbefenPosition norbefenPosition)
        {
            PluginPositionData pluginPositionData = new PluginPositionData(Convert.ToString(norbefenPosition.Id), norbefenPosition.Symbol);
            pluginPositionData.Account = Convert.ToString(norbefenPosition.AccountNumber);
            pluginPositionData.AveragePrice = 0;

            // A zero quantity keeps AveragePrice at 0 instead of dividing by zero.
            if (norbefenPosition.Quantity != 0)
            {
                // Symbols of up to six characters divide by quantity, so cost 1500 over quantity
                // 10 gives 150. A longer or null symbol divides by quantity times 100, giving 1.5
                // for the same numbers. Both results round to three decimals.
                if (norbefenPosition.Symbol != null && norbefenPosition.Symbol.Length <= 6)
                {
                    pluginPositionData.AveragePrice = Math.Round((Double)(norbefenPosition.CostBasis / norbefenPosition.Quantity), 3); 
                }
                else
                {
                    pluginPositionData.AveragePrice = Math.Round((Double)(norbefenPosition.CostBasis/(norbefenPosition.Quantity * 100)),3);
                }
            }

            pluginPositionData.Quantity = (int)norbefenPosition.Quantity;
            pluginPositionData.RealizedProfitLoss = 0;

            return pluginPositionData;
        }

        #endregion
    }
}

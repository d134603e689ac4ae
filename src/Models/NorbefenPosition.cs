/*
 * Holds one position. PluginPositionData divides CostBasis by Quantity, or by Quantity times 100
 * for symbols longer than six characters, to get the average price.
 */
using System;

namespace Norbefen.ESignal.Plugin.Models
{
    public class NorbefenPosition
    {
        public long Id { get; set; }
        public string AccountNumber { get; set; }
        public string Symbol { get; set; }
        public long Quantity { get; set; }
        public Double CostBasis { get; set; }
        public DateTime DateAcquired { get; set; }
        public string Description { get; set; }
    }
}

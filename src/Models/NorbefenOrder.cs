/*
 * Holds one order together with a list of OptionLeg entries. Each leg repeats most order fields
 * but carries PrimarySymbol in place of Symbol, and it has no account, id or creation, transaction
 * or order times. Nothing in these files fills or reads these types.
 */
using System;
using System.Collections.Generic;

namespace Norbefen.ESignal.Plugin.Models
{
    public class NorbefenOrder
    {
        public string AccountNumber { get; set; }
        public long Id { get; set; }
        public string OrderType { get; set; }
        public string OrderClass { get; set; }
        public string Symbol { get; set; }
        public string Side { get; set; }
        public long Quantity { get; set; }
        public string Status { get; set; }
        public string Duration { get; set; }
        public Double Price { get; set; }
        public string OptionType { get; set; }
        /// <summary>
        /// A non-nullable DateTime holds DateTime.MinValue when never set.
        /// </summary>
        public DateTime OptionExpirationDate { get; set; }
        public string Exchange { get; set; }
        public Double AverageFillPrice { get; set; }
        public long QuantityExecuted { get; set; }
        public string ExchangeExecutedAt { get; set; }
        public Double PriceLast { get; set; }
        public long QuantityLast { get; set; }
        /// <summary>
        /// Stored as given, not computed from Quantity and QuantityExecuted.
        /// </summary>
        public long QuantityRemaining { get; set; }
        public Double StopPrice { get; set; }
        /// <summary>
        /// Stored independently of OptionLegs, so its value is not derived from OptionLegs.Count.
        /// </summary>
        public long NumberOfLegs { get; set; }
        public string Strategy { get; set; }
        public bool IsExtendedHours { get; set; }
        public string OptionSymbol { get; set; } 
        /// <summary>
        /// Has no initializer, so it is null until assigned; check for null before iterating.
        /// </summary>
        public List<OptionLeg> OptionLegs { get; set; }	 
        public DateTime CreatedDate { get; set; }
        public DateTime TransactionDate { get; set; }
        public DateTime OrderTime { get; set; }
    }

    public class OptionLeg
    {
        public string OptionSymbol { get; set; }
        public string OrderType { get; set; }
        public string OrderClass { get; set; }
        public string PrimarySymbol { get; set; }
        public string Side { get; set; }
        public long Quantity { get; set; }
        public string Status { get; set; }
        public string Duration { get; set; }
        public Double Price { get; set; }
        public string OptionType { get; set; }
        public DateTime OptionExpirationDate { get; set; }
        public string Exchange { get; set; }
        public Double AverageFillPrice { get; set; }
        public long QuantityExecuted { get; set; }
        public string ExchangeExecutedAt { get; set; }
        public Double PriceLast { get; set; }
        public long QuantityLast { get; set; }
        public long QuantityRemaining { get; set; }
        public Double StopPrice { get; set; }
        /// <summary>
        /// Each leg has its own NumberOfLegs and Strategy, separate from the parent order's values.
        /// </summary>
        public long NumberOfLegs { get; set; }
        public string Strategy { get; set; }
        public bool IsExtendedHours { get; set; }
    }
}

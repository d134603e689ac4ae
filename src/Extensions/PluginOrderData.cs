/*
 * Converts orders between the backend's NorbefenOrder model and the eSignal trading types.
 * getDataAsPluginData and getDataAsExecutionData build platform order and fill records from a
 * backend order, choosing the displayed symbol by order class and mapping type, side, state and
 * duration through TradingConstants dictionaries. getDataAsNorbefenData works the other way for an
 * order held in the platform: it decides equity, option or multileg from the symbol length and the
 * leg data. Amount carries the backend Price when the order type has no limit price to hold it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Globalization;

using InteractiveData.eSignalDesktop.Trading;
using InteractiveData.eSignalDesktop.Trading.Attributes;

using Norbefen.ESignal.Plugin.Common;
using Norbefen.ESignal.Plugin.Models;

namespace Norbefen.ESignal.Plugin.Extensions
{
    /// <summary>
    /// Amount appears only among the multileg inputs, which is where getDataAsNorbefenData reads it
    /// back as the backend Price.
    /// </summary>
    [OrderInputsAttribute("account", "expiry"),
    OrderDefaultsAttribute("account", "expiry"),
    MultilegOrderInputsAttribute("type", "expiry", "Amount")]
    public class PluginOrderData : OrderData
    {
        public PluginOrderData(string Id, string Symbol) : base(Id, Symbol) { }

        /// <summary>
        /// An en-US TextInfo built with useUserOverride false makes title-casing of state text
        /// independent of the machine's regional settings.
        /// </summary>
        static TextInfo textInfo = new CultureInfo("en-US", false).TextInfo;

        [OrderExpiryAttribute]
        public OrderExpiry Expiry { get; set; }

        [OrderTimeAttribute]
        public DateTime OrderTime { get; set; }

        [OrderGoodTillDateAttribute]
        public DateTime? GoodTillDate { get; set; }

        [CustomFieldAttribute("Amount", "Amount", Format = FormatType.CURRENCY)]
        public double? Amount { get; set; }

        /// <summary>
        /// Type and duration lookups fall back to market and day when the lower-cased backend value
        /// is not a key. The state lookup has no fallback, so an unknown status throws
        /// KeyNotFoundException.
        /// </summary>
        public static PluginOrderData getDataAsPluginData(NorbefenOrder norbefenOrder)
        {
            var orderData = new PluginOrderData(Convert.ToString(norbefenOrder.Id), norbefenOrder.Symbol);

            orderData.Account = Convert.ToString(norbefenOrder.AccountNumber);
            orderData.Type = TradingConstants.ORDER_TYPES.ContainsKey(norbefenOrder.OrderType.ToLower()) ? TradingConstants.ORDER_TYPES[norbefenOrder.OrderType.ToLower()] : TradingConstants.ORDER_TYPES["market"];
            orderData.Id = Convert.ToString(norbefenOrder.Id);

            // A price goes to LimitPrice only for limit and stop_limit types. For any other type
            // it goes to Amount. For example, a market-typed order with price 3.2 shows Amount 3.2
            // and no limit price.
            if (norbefenOrder.Price > 0)
            {
                if (orderData.Type.Equals(TradingConstants.ORDER_TYPES["limit"]) || orderData.Type.Equals(TradingConstants.ORDER_TYPES["stop_limit"]))
                {
                    orderData.LimitPrice = norbefenOrder.Price;
                }
                else
                {
                    orderData.Amount = norbefenOrder.Price;
                }
            }
            orderData.Expiry = TradingConstants.ORDER_DURATIONS.ContainsKey(norbefenOrder.Duration.ToLower()) ? TradingConstants.ORDER_DURATIONS[norbefenOrder.Duration.ToLower()] : TradingConstants.ORDER_DURATIONS["day"];
            orderData.State = TradingConstants.ORDER_STATES[norbefenOrder.Status.ToLower()];
            // Lower-casing first matters because ToTitleCase leaves all-uppercase words unchanged.
            // With it, FILLED becomes Filled rather than staying FILLED.
            orderData.StateText = textInfo.ToTitleCase(norbefenOrder.Status.ToLower());
            if (norbefenOrder.StopPrice > 0)
            {
                orderData.StopPrice = norbefenOrder.StopPrice;
            }

            // Equity and multileg orders show the underlying symbol, option orders show the full
            // option symbol, and combo orders show the first leg's primary symbol, which needs at
            // least one leg. Any other class keeps the symbol passed to the constructor.
            if ("equity".Equals(norbefenOrder.OrderClass, StringComparison.InvariantCultureIgnoreCase))
            {
                orderData.Symbol = norbefenOrder.Symbol;
            }
            else if ("option".Equals(norbefenOrder.OrderClass, StringComparison.InvariantCultureIgnoreCase))
            {
                orderData.Symbol = norbefenOrder.OptionSymbol;
            }
            else if ("multileg".Equals(norbefenOrder.OrderClass, StringComparison.InvariantCultureIgnoreCase))
            {
                orderData.Symbol = norbefenOrder.Symbol;
            }
            else if ("combo".Equals(norbefenOrder.OrderClass, StringComparison.InvariantCultureIgnoreCase))
            {
                orderData.Symbol = norbefenOrder.OptionLegs[0].PrimarySymbol;
            }

            if ("equity".Equals(norbefenOrder.OrderClass, StringComparison.InvariantCultureIgnoreCase) || "option".Equals(norbefenOrder.OrderClass, StringComparison.InvariantCultureIgnoreCase))
            {
                if (TradingConstants.ORDER_ACTIONS.ContainsKey(norbefenOrder.Side.ToLower()))
                {
                    orderData.Action = TradingConstants.ORDER_ACTIONS[norbefenOrder.Side.ToLower()];
                }
                // The casts to int truncate, so a fractional quantity such as 2.7 is shown as 2.
                orderData.TotalQuantity = (int)norbefenOrder.Quantity;
                orderData.FilledQuantity = (int)norbefenOrder.QuantityExecuted;
                if (norbefenOrder.AverageFillPrice != 0)
                {
                    orderData.AveragePrice = norbefenOrder.AverageFillPrice;
                }
            }
            else if ("multileg".Equals(norbefenOrder.OrderClass, StringComparison.InvariantCultureIgnoreCase))
            {
                // A multileg order is shown as one unit. Its per-leg symbols, quantities and
                // actions go into parallel arrays matched by index. Each leg's side is looked up
                // with no fallback, so an unknown leg side throws.
                if (norbefenOrder.NumberOfLegs > 0)
                {
                    List<string> lstSymbols = new List<string>();
                    List<int> lstQuantities = new List<int>();
                    List<int> lstQuantitiesFilled = new List<int>();
                    List<OrderAction> lstActions = new List<OrderAction>();
                    int totalQty = 0;
                    int totalQtyFilled = 0;

                    foreach (OptionLeg optionLeg in norbefenOrder.OptionLegs)
                    {
                        lstSymbols.Add(optionLeg.OptionSymbol);
                        lstQuantities.Add((int)optionLeg.Quantity);
                        lstQuantitiesFilled.Add((int)optionLeg.QuantityExecuted);
                        lstActions.Add(TradingConstants.ORDER_ACTIONS[optionLeg.Side.ToLower()]);
                        totalQty += (int)optionLeg.Quantity;
                        totalQtyFilled += (int)optionLeg.QuantityExecuted;
                    }

                    orderData.TotalQuantity = 1;
                    // This status test is case-sensitive, unlike the lower-cased lookups above, so
                    // only exactly "filled" marks the single unit as filled.
                    if (norbefenOrder.Status.Equals("filled"))
                    {
                        orderData.FilledQuantity = 1;
                    }
                    // The average price comes from the first leg only.
                    if (norbefenOrder.OptionLegs[0].AverageFillPrice != 0.0)
                    {
                        orderData.AveragePrice = norbefenOrder.OptionLegs[0].AverageFillPrice;
                    }
                    
                    orderData.LegSymbols = lstSymbols.ToArray();
                    orderData.LegQuantities = lstQuantities.ToArray();
                    orderData.LegActions = lstActions.ToArray();
                }
            }
            else
            {
                // Combo and any unrecognized classes set quantities only when Quantity is nonzero,
                // and otherwise keep the base defaults.
                if (norbefenOrder.Quantity != 0)
                {
                    orderData.TotalQuantity = (int)norbefenOrder.Quantity;
                    orderData.FilledQuantity = (int)norbefenOrder.QuantityExecuted;
                    if (norbefenOrder.AverageFillPrice != 0)
                    {
                        orderData.AveragePrice = norbefenOrder.AverageFillPrice;
                    }
                }
            }
            orderData.OrderTime = norbefenOrder.CreatedDate;
            DateTime time = orderData.OrderTime; 
            return orderData;
        }

        /// <summary>
        /// Builds a fill record. Buy is true for any side whose lower-cased text contains "buy",
        /// whatever follows it. An order with legs reports quantity 1, matching the single-unit
        /// view in getDataAsPluginData.
        /// </summary>
        public static ExecutionData getDataAsExecutionData(NorbefenOrder norbefenOrder)
        {
            var orderData = new ExecutionData(Convert.ToString(norbefenOrder.Id), norbefenOrder.Symbol);

            if ("equity".Equals(norbefenOrder.OrderClass, StringComparison.InvariantCultureIgnoreCase))
            {
                orderData.Symbol = norbefenOrder.Symbol;
            }
            else if ("option".Equals(norbefenOrder.OrderClass, StringComparison.InvariantCultureIgnoreCase))
            {
                orderData.Symbol = norbefenOrder.OptionSymbol;
            }
            else if ("multileg".Equals(norbefenOrder.OrderClass, StringComparison.InvariantCultureIgnoreCase))
            {
                orderData.Symbol = norbefenOrder.Symbol;
            }
            else if ("combo".Equals(norbefenOrder.OrderClass, StringComparison.InvariantCultureIgnoreCase))
            {
                orderData.Symbol = norbefenOrder.OptionLegs[0].PrimarySymbol;
            }

            orderData.Account = Convert.ToString(norbefenOrder.AccountNumber);
            orderData.Buy = norbefenOrder.Side.ToLower().Contains("buy");
            orderData.Exchange = norbefenOrder.ExchangeExecutedAt;
            orderData.Order = Convert.ToString(norbefenOrder.Id);
            orderData.Price = norbefenOrder.AverageFillPrice;
            orderData.Quantity = Convert.ToInt32(norbefenOrder.QuantityExecuted);
            if (norbefenOrder.NumberOfLegs > 0)
            {
                orderData.Quantity = 1;
            }
            orderData.Time = norbefenOrder.TransactionDate;

            return orderData;
        }

        /// <summary>
        /// Id must be a base-10 integer string, or Convert.ToInt32 throws FormatException. Each
        /// reverse lookup is keyed on the platform value and has no fallback.
        /// </summary>
        public NorbefenOrder getDataAsNorbefenData()
        {
            var norbefenOrder = new NorbefenOrder();

            // A symbol longer than six characters is treated as an option. For example, AAPL (4
            // characters) is routed to equity or multileg handling, while a full option symbol
            // takes the option branch.
            var option = Symbol.Length > 6;

            norbefenOrder.AccountNumber = Account;
            norbefenOrder.Id = Convert.ToInt32(this.Id, 10);
            norbefenOrder.OrderType = TradingConstants.ORDER_TYPES_REVERSE[Type];
            
            if (option)
            {
                norbefenOrder.OrderClass = "option";

                // handle special case option symbols
                if (Symbol.Substring(0, 2).Equals("O:", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Symbols starting with "O:" are first converted to backend form by
                    // PluginHelper. The underlying is then the text before the first digit, so
                    // SPY240119C00450000 yields SPY.
                    var convertedSymbol = Norbefen.ESignal.Plugin.Common.PluginHelper.ConvertToNorbefenOptionSymbol(Symbol);
                    var exp = System.Text.RegularExpressions.Regex.Match(convertedSymbol, @"\d");
                    norbefenOrder.Symbol = convertedSymbol.Substring(0, exp.Index);
                    norbefenOrder.OptionSymbol = convertedSymbol;
                }
                else
                {
                    var exp = System.Text.RegularExpressions.Regex.Match(Symbol, @"\d");
                    norbefenOrder.Symbol = Symbol.Substring(0, exp.Index);
                    norbefenOrder.OptionSymbol = Symbol;
                }

                // The side map is keyed on the lower-cased enum name of Action, using
                // option-specific values.
                norbefenOrder.Side = TradingConstants.ORDER_ACTIONS_OPTION_REVERSE[Action.ToString().ToLower()];
            }
            else if (this.IsMultilegOrder)
            {
                // handle multileg order
                if (LegSymbols == null || LegSymbols.Length == 0)
                {
                    norbefenOrder.OrderClass = "equity";
                    norbefenOrder.Symbol = Symbol;
                    norbefenOrder.Side = TradingConstants.ORDER_ACTIONS_EQUITY_REVERSE[Action.ToString().ToLower()];
                }
                else
                {
                    norbefenOrder.OrderClass = "multileg";
                    norbefenOrder.Symbol = Symbol;

                    // Amount is copied into Price here, but a positive LimitPrice assigned further
                    // down overwrites it.
                    if (this.Amount != null)
                    {
                        norbefenOrder.Price = (double)this.Amount;
                    }

                    List<OptionLeg> optionLegs = new List<OptionLeg>();
                    for (int i = 0; i < LegSymbols.Length; i++)
                    {
                        var optionLeg = new OptionLeg();
                        var legSymbol = LegSymbols[i];
                        if (legSymbol.Substring(0, 2).Equals("O:", StringComparison.InvariantCultureIgnoreCase))
                        {
                            optionLeg.OptionSymbol = PluginHelper.ConvertToNorbefenOptionSymbol(legSymbol);
                        }
                        else
                        {
                            optionLeg.OptionSymbol = legSymbol;
                        }
                        optionLeg.Quantity = LegQuantities[i];
                        // Leg actions are trimmed and lower-cased before the lookup, so stray
                        // whitespace in the enum text does not miss a key.
                        optionLeg.Side = TradingConstants.ORDER_ACTIONS_OPTION_REVERSE[LegActions[i].ToString().Trim().ToLower()];
                        optionLegs.Add(optionLeg);
                    }

                    norbefenOrder.OptionLegs = optionLegs;
                }
            }
            else
            {
                norbefenOrder.OrderClass = "equity";
                norbefenOrder.Symbol = Symbol;
                norbefenOrder.Side = TradingConstants.ORDER_ACTIONS_EQUITY_REVERSE[Action.ToString().ToLower()];
            }

            // Applied after the class branches, so for multileg orders a positive limit price wins
            // over Amount. Zero or null leaves Price untouched.
            if (LimitPrice != null && LimitPrice > 0)
            {
                norbefenOrder.Price = (double)LimitPrice;
            }
            if (StopPrice != null && StopPrice > 0)
            {
                norbefenOrder.StopPrice = (double)StopPrice;
            }

            // map order properties
            norbefenOrder.Status = State.ToString();
            norbefenOrder.Duration = TradingConstants.ORDER_DURATIONS_REVERSE[Expiry];
            DateTime time = OrderTime;
            norbefenOrder.CreatedDate = OrderTime;
            norbefenOrder.Quantity = TotalQuantity;
            
            return norbefenOrder;
        }

        /// <summary>
        /// Produces one line of name=value pairs separated by "::", covering the main order fields.
        /// </summary>
        override public string ToString()
        {
            StringBuilder sbuf = new StringBuilder();
            sbuf.Append(" Type=" + Type.ToString() + "::");
            sbuf.Append(" Account=" + Account + "::");
            sbuf.Append(" Action+" + Action + "::");
            sbuf.Append(" AveragePrice=" + AveragePrice + "::");
            sbuf.Append(" BrokerID=" + BrokerID + "::");
            sbuf.Append(" FilledQuantity=" + FilledQuantity + "::");
            sbuf.Append(" Id=" + Id + "::");
            sbuf.Append(" LimitPrice=" + LimitPrice + "::");
            sbuf.Append(" State=" + State + "::");
            sbuf.Append(" StateText=" + StateText + "::");
            sbuf.Append(" StopPrice=" + StopPrice + "::");
            sbuf.Append(" Symbol=" + Symbol + "::");
            sbuf.Append(" TotalQuantity=" + TotalQuantity + "::");
            sbuf.Append(" Type=" + Type + "::");
            sbuf.Append(" Expiry=" + Expiry + "::");
            sbuf.Append("Action=" + Action + "::");
            return sbuf.ToString();
        }
    }
}

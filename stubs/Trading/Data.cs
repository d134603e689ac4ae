// Stand-in for the trading platform's API (the platform can't be had here): the data objects that a
// plug-in sends to the platform, with only the members the plug-in and the host stand-in use.
using System;

namespace InteractiveData.eSignalDesktop.Trading
{
    public class ConnectionSettings
    {
    }

    /// <summary>
    /// An order type: a StandardOrderType or a plug-in's own enum value, equal by value.
    /// </summary>
    public struct OrderType : IEquatable<OrderType>
    {
        public OrderType(Enum value) : this() { Value = value; }

        public object Value { get; private set; }

        public bool IsValid { get { return Value != null; } }

        public bool Equals(OrderType other) { return Equals(Value, other.Value); }

        public override bool Equals(object obj) { return obj is OrderType && Equals((OrderType)obj); }

        public override int GetHashCode() { return Value == null ? 0 : Value.GetHashCode(); }

        public override string ToString() { return Convert.ToString(Value); }
    }

    public class OrderTypeDeclaration
    {
        public OrderTypeDeclaration(StandardOrderType type) : this(type.ToString(), new OrderType(type)) { }

        public OrderTypeDeclaration(string name, OrderType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; private set; }
        public OrderType Type { get; private set; }
    }

    public class OrderData
    {
        public OrderData(string Id, string Symbol)
        {
            this.Id = Id;
            this.Symbol = Symbol;
        }

        public string Id { get; set; }
        public string Symbol { get; set; }
        public string Account { get; set; }
        public string BrokerID { get; set; }
        public OrderType Type { get; set; }
        public OrderAction Action { get; set; }
        public OrderState State { get; set; }
        public string StateText { get; set; }
        public int TotalQuantity { get; set; }
        public int FilledQuantity { get; set; }
        public double? AveragePrice { get; set; }
        public double? LimitPrice { get; set; }
        public double? StopPrice { get; set; }
        public bool IsMultilegOrder { get; set; }
        public string[] LegSymbols { get; set; }
        public int[] LegQuantities { get; set; }
        public OrderAction[] LegActions { get; set; }
    }

    public class ExecutionData
    {
        public ExecutionData(string Id, string Symbol)
        {
            this.Id = Id;
            this.Symbol = Symbol;
        }

        public string Id { get; set; }
        public string Symbol { get; set; }
        public string Account { get; set; }
        public string Order { get; set; }
        public bool Buy { get; set; }
        public string Exchange { get; set; }
        public double Price { get; set; }
        public int Quantity { get; set; }
        public DateTime Time { get; set; }
    }

    public class AccountData
    {
        public AccountData(string Id) { this.Id = Id; }

        public string Id { get; set; }
        public double? Balance { get; set; }
        public Currency Currency { get; set; }
    }

    public class PositionData
    {
        public PositionData(string Id, string Symbol)
        {
            this.Id = Id;
            this.Symbol = Symbol;
        }

        public string Id { get; set; }
        public string Symbol { get; set; }
        public string Account { get; set; }
        public int Quantity { get; set; }
        public double AveragePrice { get; set; }
        public double RealizedProfitLoss { get; set; }
    }

    public class SymbolData
    {
        public SymbolData(string Symbol) { this.Symbol = Symbol; }

        public string Symbol { get; private set; }
        public bool Valid { get; set; }
        public SymbolType Type { get; set; }
        public double PointValue { get; set; }
        public int MinMovement { get; set; }
        public int PriceScale { get; set; }
        public SymbolPriceType PriceType { get; set; }
    }

    public class QuoteData
    {
        public QuoteData(string Symbol) { this.Symbol = Symbol; }

        public string Symbol { get; private set; }
        public double AskPrice { get; set; }
        public int AskSize { get; set; }
        public double BidPrice { get; set; }
        public int BidSize { get; set; }
        public double TradePrice { get; set; }
        public int TradeSize { get; set; }
    }
}

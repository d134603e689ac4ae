// Stand-in for the trading platform's API (the platform can't be had here): the enums the plug-in uses.
namespace InteractiveData.eSignalDesktop.Trading
{
    public enum ConnectionState { Disconnected, Connecting, Connected }

    public enum SymbolType { Stock, Option }

    public enum StandardOrderType { Market, Limit, Stop, StopLimit }

    public enum OrderAction { Buy, Sell, BuyToCover, SellShort }

    public enum OrderExpiry { Day, DayPlus, GTC }

    public enum OrderState { PendingSubmit, Working, Filled, Cancelled, Rejected }

    public enum OrderTicketMode { Ticket, Single, Multileg }

    public enum Currency { USD }

    public enum SymbolPriceType { Dollar }

    public enum FormatType { Amount, CURRENCY }
}

// Stand-in for the trading platform (which can't be had here): the parts it hands to a plug-in, an
// order ticket with its controls and a symbol the user typed.
using System.Globalization;
using System.Text.RegularExpressions;
using InteractiveData.eSignalDesktop.Trading;
using Norbefen.ESignal.Plugin.Common;

namespace Norbefen.Stubs.Host
{
    public class Control<T> : IDomainControl<T>, IPriceControl
    {
        public T[] Domain { get; set; }
        public T Value { get; set; }
        public bool IsReadonly { get; set; }
    }

    public class Ticket : IOrderTicket
    {
        public Ticket(OrderTicketMode mode, OrderType type)
        {
            Mode = mode;
            Type.Value = type;
        }

        public OrderTicketMode Mode { get; private set; }
        public Control<string> Account { get; } = new Control<string>();
        public Control<OrderType> Type { get; } = new Control<OrderType>();
        public Control<OrderAction> Action { get; } = new Control<OrderAction>();
        public Control<OrderExpiry> Expiry { get; } = new Control<OrderExpiry>();
        public Control<int> Quantity { get; } = new Control<int>();
        public Control<double> LimitPrice { get; } = new Control<double>();
        public Control<double> StopPrice { get; } = new Control<double>();
        public Control<double> Amount { get; } = new Control<double>();

        IDomainControl<string> IOrderTicket.Account { get { return Account; } }
        IDomainControl<OrderType> IOrderTicket.Type { get { return Type; } }
        IDomainControl<OrderAction> IOrderTicket.Action { get { return Action; } }
        IDomainControl<OrderExpiry> IOrderTicket.Expiry { get { return Expiry; } }
        IControl IOrderTicket.Quantity { get { return Quantity; } }
        IPriceControl IOrderTicket.LimitPrice { get { return LimitPrice; } }
        IPriceControl IOrderTicket.StopPrice { get { return StopPrice; } }

        public IControl GetCustomControl(string name)
        {
            return name == "Amount" ? Amount : null;
        }
    }

    /// <summary>
    /// A platform symbol: a stock as it is, an option as O:ROOT YYMstrike[Ddd], the month letter
    /// giving the month and call or put.
    /// </summary>
    public class InputSymbol : IInputSymbol
    {
        public InputSymbol(string symbol)
        {
            Symbol = symbol;
            ESignalSymbol = new ESignalSymbol { Type = SymbolType.Stock, Root = symbol };
            Match option = Regex.Match(symbol ?? "", @"^O:(\S+) (\d\d)([A-X])(\d+(?:\.\d+)?)(?:D(\d{1,2}))?$");
            if (option.Success)
            {
                int month;
                bool call = TradingConstants.OPTION_CALL_MONTH_CODE_REVERSE.TryGetValue(option.Groups[3].Value, out month);
                ESignalSymbol = new ESignalSymbol
                {
                    Type = SymbolType.Option,
                    Root = option.Groups[1].Value,
                    ExpirationYear = 2000 + int.Parse(option.Groups[2].Value),
                    ExpirationMonth = call ? month : TradingConstants.OPTION_PUT_MONTH_CODE_REVERSE[option.Groups[3].Value],
                    ExpirationDay = option.Groups[5].Success ? int.Parse(option.Groups[5].Value) : 0,
                    OptionIsCall = call,
                    OptionStrike = double.Parse(option.Groups[4].Value, CultureInfo.InvariantCulture),
                };
            }
        }

        public string Symbol { get; private set; }
        public ESignalSymbol ESignalSymbol { get; private set; }
    }
}

// Stand-in for the trading platform's API (the platform can't be had here): the interfaces between
// the platform and a plug-in, with only the members the plug-in and the host stand-in call.
using System;

namespace InteractiveData.eSignalDesktop.Trading
{
    public interface IPlugin
    {
        void OnHostAttach(IPluginHost Host);
        void OnHostDetach();
        void Connect(ConnectionSettings connectionSettings);
        void Disconnect();
        IConnectionSettingsPage CreateConnectionSettingsPage();
        ISymbolLookupPage CreateSymbolLookupPage();
        OrderTypeDeclaration[] GetSupportedOrderTypes();
        string MapSymbolFrom(IInputSymbol symbol);
        void PlaceOrder(OrderData order, IMethodRequest request);
        void ReplaceOrder(OrderData order, IMethodRequest request);
        void CancelOrder(string orderId, IMethodRequest request);
        void UpdateControls(IOrderTicket orderTicket);
    }

    public interface IPluginHost
    {
        event Action<string> SymbolSubscribed;
        event Action<string> SymbolUnsubscribed;
        void SendMessage(string format, params object[] args);
        void SetCustomLogsDirectory(string directory);
        void SendConnectionState(ConnectionState state);
        void EndOfAllHistory();
        void SendOrder(OrderData order);
        void SendExecution(ExecutionData execution);
        void SendAccount(AccountData account);
        void SendPosition(PositionData position);
        void SendSymbol(string symbolId, SymbolData symbol);
    }

    public interface IMethodRequest
    {
        void Succeeded(string result);
        void Failed(string reason);
    }

    public interface IConnectionSettingsPage
    {
        ConnectionSettings ConnectionSettings { get; }
    }

    public interface ISymbolLookupPage
    {
        string Symbol { get; }
    }

    public interface IInputSymbol
    {
        string Symbol { get; }
        ESignalSymbol ESignalSymbol { get; }
    }

    /// <summary>
    /// The platform's parsed form of a symbol.
    /// </summary>
    public class ESignalSymbol
    {
        public SymbolType Type { get; set; }
        public string Root { get; set; }
        public int ExpirationYear { get; set; }
        public int ExpirationMonth { get; set; }
        public int ExpirationDay { get; set; }
        public bool OptionIsCall { get; set; }
        public double OptionStrike { get; set; }
    }

    public interface IControl
    {
        bool IsReadonly { get; set; }
    }

    public interface IPriceControl : IControl
    {
    }

    public interface IDomainControl<T> : IControl
    {
        T[] Domain { get; set; }
        T Value { get; set; }
    }

    public interface IOrderTicket
    {
        OrderTicketMode Mode { get; }
        IDomainControl<string> Account { get; }
        IDomainControl<OrderType> Type { get; }
        IDomainControl<OrderAction> Action { get; }
        IDomainControl<OrderExpiry> Expiry { get; }
        IControl Quantity { get; }
        IPriceControl LimitPrice { get; }
        IPriceControl StopPrice { get; }
        IControl GetCustomControl(string name);
    }
}

/*
 * Connects the host trading application to a brokerage and handles orders through the host's
 * plugin interface. Connect checks the stored token's expiry and fetches the user profile. It then
 * pushes accounts, orders and positions to the host and starts an auto-refresh controller. Place,
 * replace and cancel call the order controller and echo the resulting order state back to the
 * host. While each of these runs, the refresh controller's isOrderQueued flag is held true, and
 * every exit path sets it back to false. OnHostAttach must run first because it sets PluginHost,
 * and the order methods use refreshController, which only a successful Connect creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using InteractiveData.eSignalDesktop.Trading;
using InteractiveData.eSignalDesktop.Trading.Attributes;
using Norbefen.ESignal.Plugin.Common;
using Norbefen.ESignal.Plugin.Controllers;
using Norbefen.ESignal.Plugin.Exceptions;
using Norbefen.ESignal.Plugin.Extensions;
using Norbefen.ESignal.Plugin.Models;
using Norbefen.ESignal.Plugin.Views;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace Norbefen.ESignal.Plugin
{
    /// <summary>
    /// Declares to the host the plugin's capabilities: multileg orders for the four listed actions,
    /// no data streaming, permanent order IDs, stock and option symbols, and a minimum Core
    /// dependency.
    /// </summary>
    [PluginAttribute(MultilegOrdersSupported=true, DataStreamingSupported=false, EntitlementBit="TRI_TRADR", AreOrderIDsPermanent=true, SupportOfMMSShouldBeEnabled=true), 
    SupportedSymbolTypes(SymbolType.Stock, SymbolType.Option), Dependency("Core", "12.3.0.0"), 
    SupportedMultilegOrderActions(OrderAction.Buy, OrderAction.Sell, OrderAction.BuyToCover, OrderAction.SellShort)]
    public sealed class NorbefenPlugin : IPlugin
    {
        IPluginHost PluginHost { get; set; }
        /// <summary>
        /// Cache of positions by Id that persists across refreshes. Entries are only overwritten,
        /// so a position missing from a later snapshot stays cached with quantity zero.
        /// </summary>
        private Dictionary<long, NorbefenPosition> currentPositions = new Dictionary<long, NorbefenPosition>();
        NorbefenUserProfile userTradingProfile = null;
        NorbefenConnectionSettings currentConnSettings = null;
        /// <summary>
        /// Created only after a successful Connect, and set to null by Disconnect and OnHostDetach.
        /// </summary>
        private AutoRefreshController refreshController = null;

        public void OnHostAttach(IPluginHost Host)
        {
            // Raises the process-wide limit on concurrent HTTP connections per host used by the
            // WebClient and request calls.
            ServicePointManager.DefaultConnectionLimit = 10;
            PluginHost = Host;
            SendMessage("Plugin loaded and attached!");
            PluginHost.SetCustomLogsDirectory("norbefenlogs");
            // Symbol subscription events from the host are answered by OnSymbolSubscribed with
            // symbol metadata.
            PluginHost.SymbolSubscribed += OnSymbolSubscribed;
            PluginHost.SymbolUnsubscribed += OnSymbolUnsubscribed;
        }

        public void OnHostDetach()
        {
            // Shuts refresh work down in order: cancel its orders task, raise the queued flag as
            // the order methods do while they run, then dispose its timer.
            if (refreshController != null)
            {
                refreshController.cancelOrdersTask();
                refreshController.isOrderQueued = true;
                refreshController.disposeTimer();
                refreshController = null; ;
            }

            currentPositions = null;
            refreshController = null;
            userTradingProfile = null;
            currentConnSettings = null;
            PluginHost = null;
        }

        public void Connect(ConnectionSettings connectionSettings)
        {
            try
            {                
                // A direct cast throws if the host passes a different settings type, and the catch
                // then reports Disconnected; a null passes the cast and is handled by the check
                // below.
                currentConnSettings = (NorbefenConnectionSettings)connectionSettings;

                PluginHost.SendConnectionState(ConnectionState.Connecting);

                DateTime currentDtime = DateTime.Now;

                //Token may be missing or expired.
                if (currentConnSettings == null || String.IsNullOrEmpty(currentConnSettings.AccessToken) ||
                    currentDtime.CompareTo(currentConnSettings.IssuedAt.AddSeconds((double)currentConnSettings.ExpiresIn)) > 0)
                {
                    PluginHost.SendMessage("Authorization expired. Disconnecting..");
                    MessageBox.Show("You are not authorized or authorization expired.\n Go to Broker Manager and click on Connection Settings to reauthorize access.", "Norbefen Brokerage Authorization Expired.");
                    PluginHost.SendConnectionState(ConnectionState.Disconnected);
                    return;
                }
                
                // Fetching the profile doubles as a live check of the token; loadInitialData
                // fetches it again.
                userTradingProfile = UserController.GetUserProfile(currentConnSettings);

                if (userTradingProfile == null || String.IsNullOrEmpty(userTradingProfile.UserID))
                {
                    MessageBox.Show("Your authorization expired or forcibly closed.\n Go to Broker Manager and click on Connection Settings to reauthorize access.", "Norbefen Brokerage Authorization Expired..");
                    PluginHost.SendConnectionState(ConnectionState.Disconnected);
                    return;
                }

                // Connected is announced before the data load, and loadInitialData catches its own
                // errors, so the connection stays up even if initial data fails.
                PluginHost.SendConnectionState(ConnectionState.Connected);
                loadInitialData();

                refreshController = new AutoRefreshController(this);
                refreshController.InitializeTimer();
                // Tells the host that initial history has been delivered, after the initial data
                // load and timer start.
                PluginHost.EndOfAllHistory();
            }
            catch (Exception e)
            {
                SendMessage("Error occured while connecting " + e.Message);
                MessageBox.Show("Error occured while connecting : " + e.Message, "Norbefen Brokerage");
                PluginHost.SendConnectionState(ConnectionState.Disconnected);
            }
        }

        public void Disconnect()
        {
            if (refreshController != null)
            {
                // Unlike OnHostDetach, this only disposes the timer; profile and settings are kept
                // for a later Connect.
                refreshController.disposeTimer();
            }

            refreshController = null;

            PluginHost.SendConnectionState(ConnectionState.Disconnected);

        }

        public IConnectionSettingsPage CreateConnectionSettingsPage()
        {
            return new ConnectionSettingsForm();
        }

        public ISymbolLookupPage CreateSymbolLookupPage()
        {
            return new SymbolLookupForm();
        }

        public OrderTypeDeclaration[] GetSupportedOrderTypes()
        {
            // The three custom multileg types are declared with display labels next to the four
            // standard types.
            return new OrderTypeDeclaration[]{ new OrderTypeDeclaration(StandardOrderType.Market),
                                                             new OrderTypeDeclaration(StandardOrderType.Limit), 
                                                             new OrderTypeDeclaration(StandardOrderType.Stop), 
                                                             new OrderTypeDeclaration(StandardOrderType.StopLimit),
                                                             new OrderTypeDeclaration("Net Debit", new OrderType(ZennorixSupportedOrderTypes.NetDebit)),
                                                             new OrderTypeDeclaration("Net Credit", new OrderType(ZennorixSupportedOrderTypes.NetCredit)), 
                                                             new OrderTypeDeclaration("Even", new OrderType(ZennorixSupportedOrderTypes.Even))};
        }

        /// <summary>
        /// Returns an empty string for null or empty input and null when the quote lookup throws or
        /// returns no symbol. Otherwise it returns the mapped id: option symbols prefixed "O:" are
        /// converted by the helper, and others pass through, so "IBM" becomes "IBM" if a quote
        /// exists.
        /// </summary>
        public string MapSymbolFrom(IInputSymbol symbol)
        {
            string symbolId = String.Empty;

            if (symbol == null || String.IsNullOrEmpty(symbol.Symbol))
            {
                return symbolId;
            }

            if (Regex.Match(symbol.Symbol, "^O:").Success)
			{
				symbolId = PluginHelper.ConvertToNorbefenOptionSymbol(symbol);
			}
			else
			{
                symbolId = symbol.Symbol;
			}

            try
            {
                NorbefenQuote q = MarketDataController.GetQuoteForSymbol(symbolId, currentConnSettings);
                if (q == null || q.Symbol == null)
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }

            return symbolId;
        }

        /// <summary>
        /// Order types are compared as the lowercase strings produced by the conversion. A
        /// stop_limit order must carry both a positive Price and a positive StopPrice, while a
        /// market order needs only a positive quantity.
        /// </summary>
        public void PlaceOrder(OrderData order, IMethodRequest request)
        {
            bool succeeded = false;
            try
            {
                NorbefenOrder norbefenOrder = ((PluginOrderData) order).getDataAsNorbefenData();

                if (norbefenOrder.Quantity <= 0)
                {
                    throw new OrderActionFailedException("Quantity cannot be empty or zero.");
                }

                if (norbefenOrder.OrderType == "limit" || norbefenOrder.OrderType == "stop_limit")
                {
                    if (norbefenOrder.Price <= 0)
                    {
                        throw new OrderActionFailedException("Limit Price cannot be empty or zero.");
                    }
                }

                if (norbefenOrder.OrderType == "stop" || norbefenOrder.OrderType == "stop_limit")
                {
                    if (norbefenOrder.StopPrice <= 0)
                    {
                        throw new OrderActionFailedException("Stop Price cannot be empty or zero.");
                    }
                }
                
                // The flag is raised only after validation passes; validation failures go to the
                // first catch, which resets it anyway.
                refreshController.isOrderQueued = true;

                norbefenOrder = OrderController.CreateOrder(norbefenOrder, currentConnSettings);
                SendMessage(" Order with ID: " + norbefenOrder.Id + " Created successfully!");
                // Success is reported as soon as the server returns an Id. The succeeded flag
                // keeps a later failure in GetOrder or SendOrder from also reporting Failed on the
                // same request.
                request.Succeeded(Convert.ToString(norbefenOrder.Id));
                succeeded = true;

                //Get The Placed Order Information.
                norbefenOrder = OrderController.GetOrder(norbefenOrder.Id, norbefenOrder.AccountNumber, currentConnSettings);
                PluginHost.SendOrder(PluginOrderData.getDataAsPluginData(norbefenOrder));

                refreshController.isOrderQueued = false;
            }
            catch (OrderActionFailedException e)
            {
                SendMessage("Error placing the order: " + e.Message);
                request.Failed("Error placing the order: " + e.Message);
                refreshController.isOrderQueued = false;
            }
            catch (Exception e)
            {
                SendMessage("Error placing the order: " + e.Message);
                if (!succeeded)
                {
                    request.Failed("Error placing the order: " + e.Message);
                }
                refreshController.isOrderQueued = false;
            }
        }

        /// <summary>
        /// Reports Succeeded under the original order Id once the change returns an order, then
        /// sends the server's view to the host. For example, if order 100 is partly filled and the
        /// change returns 101, order 101 is sent and then order 100 is fetched and sent again.
        /// </summary>
        public void ReplaceOrder(OrderData order, IMethodRequest request)
        {
            bool succeeded = false;
            try
            {
                refreshController.isOrderQueued = true;
                // The refresh controller's orders task is cancelled before the order is changed.
                refreshController.cancelOrdersTask();

                NorbefenOrder norbefenOrder = OrderController.ChangeOrder(((PluginOrderData) order).getDataAsNorbefenData(), currentConnSettings);

                // If the order is partially filled then a new separate order with the updated size is created.
                // Server returns a different order ID.
                if (norbefenOrder != null)
                {
                    request.Succeeded(Convert.ToString(order.Id));
                    succeeded = true;

                    //If the order is partially filled, then we have to handle update and create of a new order.
                    norbefenOrder = OrderController.GetOrder(norbefenOrder.Id, norbefenOrder.AccountNumber, currentConnSettings);
                    PluginHost.SendOrder(PluginOrderData.getDataAsPluginData(norbefenOrder));
                    // A different returned Id means the server created a separate order, so the
                    // original is re-read as well.
                    if (norbefenOrder.Id != Convert.ToInt32(order.Id))
                    {
                        NorbefenOrder updatedOrder = OrderController.GetOrder(Convert.ToInt32(order.Id), norbefenOrder.AccountNumber, currentConnSettings);
                        PluginHost.SendOrder(PluginOrderData.getDataAsPluginData(updatedOrder));
                    }
                }
                else
                {
                    SendMessage("Failed to modify Order.");
                    request.Failed("Unable to change order " + order.Id);
                }

                refreshController.isOrderQueued = false;
            }
            catch (OrderActionFailedException e)
            {
                SendMessage("Error modifying order: " + e.Message);
                request.Failed("Error updating the order: " + e.Message);
                refreshController.isOrderQueued = false;
            }
            catch (Exception e)
            {
                SendMessage("Error modifying order: " + e.Message);
                if (!succeeded)
                {
                    request.Failed("Error updating the order: " + e.Message);
                }
                refreshController.isOrderQueued = false;
            }
        }

        /// <summary>
        /// Non-numeric ids make Convert.ToInt32 throw, which is reported as a failure. Cancellation
        /// is only attempted when the order is found, because &amp;&amp; short-circuits.
        /// </summary>
        public void CancelOrder(string orderId, IMethodRequest request)
        {
            SendMessage("Cancelling Order: " + orderId);
            try
            {
                refreshController.isOrderQueued = true;
                refreshController.cancelOrdersTask();

                NorbefenOrder norbefenOrder = OrderController.GetOrder(Convert.ToInt32(orderId), currentConnSettings);

                if (norbefenOrder != null && OrderController.CancelOrder(Convert.ToInt32(orderId), currentConnSettings))
                {
                    request.Succeeded(orderId);
                    // The status is set locally instead of re-fetching the order before it is sent
                    // to the host.
                    norbefenOrder.Status = "Canceled";
                    PluginHost.SendOrder(PluginOrderData.getDataAsPluginData(norbefenOrder));
                }
                else
                {
                    // The failure message here is just the order id.
                    request.Failed(orderId);
                }

                refreshController.isOrderQueued = false;
            }
            catch (Exception e)
            {
                SendMessage("Error canceling order: " + e.Message);
                request.Failed("Error canceling the order: " + e.Message);
                refreshController.isOrderQueued = false;
            }
        }

        /// <summary>
        /// Always assigns the account list, even an empty one, so a profile without accounts leaves
        /// nothing to pick. Multileg tickets then get the multileg setup, and all other modes get
        /// the simple one.
        /// </summary>
        public void UpdateControls(IOrderTicket orderTicket)
        {
            try
            {
                List<String> accountList = new List<String>();
                
                if (userTradingProfile == null || userTradingProfile.Accounts == null || userTradingProfile.Accounts.Count < 1)
                {
                    SendMessage("There are no eleigible Accounts to Trade.");
                }
                else
                {
                    foreach (NorbefenAccount aUser in userTradingProfile.Accounts)
                    {
                        accountList.Add(aUser.AccountNumber);
                    }
                }

                orderTicket.Account.Domain = accountList.ToArray();
                orderTicket.Account.IsReadonly = false;

                if (orderTicket.Mode == OrderTicketMode.Multileg)
                {
                    this.UpdateMultilegOrderticket(orderTicket);
                    return;
                }

                this.UpdateSimpleOrderticket(orderTicket);
                
            }
            catch (Exception e)
            {
                PluginHost.SendMessage("Error updating order ticket: " + e.Message);
            }
        }

        /// <summary>
        /// Steps run in a fixed order inside one try: profile, balances, orders, positions. For
        /// example, if the balances call throws, no orders or positions are sent.
        /// </summary>
        private void loadInitialData()
        {
            try
            {
                userTradingProfile = UserController.GetUserProfile(currentConnSettings);
                sendAccountsToApp(UserController.GetUserBalances(currentConnSettings));
                sendOrdersToApp(UserController.GetUserOrders(currentConnSettings));
                sendPositionsToApp(UserController.GetUserPositions(currentConnSettings));
            }
            catch (Exception e)
            {
                SendMessage("Error loading initial data: " + e.Message);
            }
        }

        /// <summary>
        /// Every order is sent, and an execution is added only for the exact status strings
        /// "filled" or "partially_filled".
        /// </summary>
        public void sendOrdersToApp(List<NorbefenOrder> orders)
        {
            if (orders == null || orders.Count == 0)
            {
                return;
            }

            foreach (NorbefenOrder aOrder in orders)
            {
                PluginOrderData pOrder = PluginOrderData.getDataAsPluginData(aOrder);

                PluginHost.SendOrder(pOrder);

                if (aOrder.Status.Equals("filled") || aOrder.Status.Equals("partially_filled"))
                {
                    PluginHost.SendExecution(PluginOrderData.getDataAsExecutionData(aOrder));
                }
            }
        }

        public void sendAccountsToApp(List<NorbefenBalance> balances)
        {
            if (balances == null || balances.Count == 0)
            {
                SendMessage("No accounts assigned to this user.");
                return;
            }

            foreach (NorbefenBalance bal in balances)
            {
                PluginHost.SendAccount(PluginAccountData.getDataAsPluginData(bal));
            }
        }

        /// <summary>
        /// Merges a snapshot into the cache and resends every cached position. For example, with
        /// cache {1,2} and new list [2,3], the cache becomes {1,2,3}; 1 is sent with quantity 0,
        /// and 2 and 3 are sent as received. A null list counts as empty, so every cached position
        /// is zeroed.
        /// </summary>
        public void sendPositionsToApp(List<NorbefenPosition> newPositions)
        {
            try
            {
                if (newPositions == null)
                {
                    newPositions = new List<NorbefenPosition>();
                }

                Dictionary<long, NorbefenPosition> newPdict = new Dictionary<long, NorbefenPosition>();
                foreach (NorbefenPosition aPosition in newPositions)
                {
                    currentPositions[aPosition.Id] = aPosition;
                    newPdict[aPosition.Id] = aPosition;
                }

                NorbefenPosition tempPosition;

                // Iterates over a copied key list because the loop assigns into the dictionary,
                // which would otherwise invalidate the enumeration.
                foreach (long currentId in currentPositions.Keys.ToList())
                {
                    tempPosition = currentPositions[currentId];

                    if (!newPdict.ContainsKey(currentId))
                    {
                        // Quantity zero is how the host learns a position is no longer held.
                        tempPosition.Quantity = 0;
                        currentPositions[currentId] = tempPosition;                        
                    }    
                    
                    PluginHost.SendPosition(PluginPositionData.getDataAsPluginData(tempPosition));
                }

                newPdict = null;
            }
            catch (Exception e)
            {
                PluginHost.SendMessage("Error Updatating Positions..." + e.Message);
            }
        }


        /// <summary>
        /// Answers every subscription, marking an empty id invalid. Ids longer than six characters,
        /// or starting with "O:", are typed as options with point value 100. Shorter ids are stocks
        /// with point value 1, so a seven-character id is an option even without the prefix.
        /// </summary>
        private void OnSymbolSubscribed(string symbolId)
        {
            SymbolData symbol = new SymbolData(symbolId);
            if (String.IsNullOrEmpty(symbolId))
            {
                symbol.Valid = false;
                PluginHost.SendSymbol(symbolId, symbol);
            }
            else
            {
              if (symbolId.Length > 6 || symbolId.StartsWith("O:"))
              {                  
                    symbol.Type = SymbolType.Option;
                    symbol.PointValue = 100;
              }
              else
              {                  
                    symbol.Type = SymbolType.Stock;
                    symbol.PointValue = 1;
              }

              symbol.MinMovement = 1;
              symbol.PriceScale = 100;
              symbol.PriceType = SymbolPriceType.Dollar;
              symbol.Valid = true;

              PluginHost.SendSymbol(symbolId, symbol);
            }

        }

        /// <summary>
        /// Action is editable in Ticket mode and read-only in Single mode; other modes leave it
        /// unchanged. Price fields are then set from the selected type, which is cast to the
        /// standard enum offered here.
        /// </summary>
        private void UpdateSimpleOrderticket(IOrderTicket orderTicket)
        {
            orderTicket.Type.Domain = new OrderType[]{ new OrderType(StandardOrderType.Limit), 
                                                                               new OrderType(StandardOrderType.Market), 
                                                                               new OrderType(StandardOrderType.Stop), 
                                                                               new OrderType(StandardOrderType.StopLimit)};

            orderTicket.Action.Domain = new OrderAction[]{ OrderAction.Buy, OrderAction.Sell, OrderAction.BuyToCover, OrderAction.SellShort};

            orderTicket.Expiry.Domain = new OrderExpiry[]{ OrderExpiry.Day, OrderExpiry.DayPlus};

            orderTicket.Quantity.IsReadonly = false;
            orderTicket.Type.IsReadonly = false;
            orderTicket.Expiry.IsReadonly = false;
            if (orderTicket.Mode == OrderTicketMode.Ticket)
            {
                orderTicket.Action.IsReadonly = false;
            }
            else if (orderTicket.Mode == OrderTicketMode.Single)
            {
                orderTicket.Action.IsReadonly = true;
            }

            if (!orderTicket.Type.Value.IsValid)
            {
                return;
            }

            StandardOrderType type = (StandardOrderType) orderTicket.Type.Value.Value;
            if (orderTicket.Mode == OrderTicketMode.Multileg)
            {
                return;
            }

            // Limit price is editable only for Limit and StopLimit, and stop price only for Stop
            // and StopLimit, so Market locks both.
            orderTicket.LimitPrice.IsReadonly = type != StandardOrderType.Limit && type != StandardOrderType.StopLimit;
            orderTicket.StopPrice.IsReadonly = type != StandardOrderType.Stop && type != StandardOrderType.StopLimit;
        }

        /// <summary>
        /// Offers market plus the three custom net types and the same expiries as simple tickets.
        /// Any exception while setting the controls is logged rather than thrown to the host.
        /// </summary>
        private void UpdateMultilegOrderticket(IOrderTicket orderTicket)
        {
            try
            {
                orderTicket.Type.Domain = new OrderType[] { new OrderType(StandardOrderType.Market),
                                                                             new OrderType(ZennorixSupportedOrderTypes.NetDebit),
                                                                             new OrderType(ZennorixSupportedOrderTypes.NetCredit),
                                                                             new OrderType(ZennorixSupportedOrderTypes.Even)
                                                                               };

                orderTicket.Type.IsReadonly = false;
                orderTicket.Expiry.Domain = new OrderExpiry[] { OrderExpiry.Day, OrderExpiry.DayPlus };
                // The selected value may be a StandardOrderType or a ZennorixSupportedOrderTypes,
                // so the runtime type is checked before casting.
                if (orderTicket.Type != null && orderTicket.Type.Value.Value != null)
                {
                    object value = orderTicket.Type.Value.Value;
                    IPriceControl trailAmount = (IPriceControl) orderTicket.GetCustomControl("Amount");
                    // Market and Even orders carry no net amount, so the Amount control is locked
                    // for them and unlocked for the others.
                    if ((value.GetType() == typeof(StandardOrderType) && (StandardOrderType)value == StandardOrderType.Market) ||
                          (value.GetType() == typeof(ZennorixSupportedOrderTypes) && (ZennorixSupportedOrderTypes)value == ZennorixSupportedOrderTypes.Even))
                    {
                        trailAmount.IsReadonly = true;
                    }
                    else
                    {
                        trailAmount.IsReadonly = false;
                    }
                }
            }
            catch (Exception e)
            {
                SendMessage("Error updating multileg order ticket: " + e.Message);
            }
        }

        /// <summary>
        /// Subscribed in OnHostAttach; unsubscribing needs no action here.
        /// </summary>
        private void OnSymbolUnsubscribed(string symbolId)
        {
        }

        /// <summary>
        /// The null check means messages sent after OnHostDetach are dropped.
        /// </summary>
        public void SendMessage(string message)
        {
            if (PluginHost != null)
            {
                PluginHost.SendMessage(message, new object[0]);
            }
        }

        /// <summary>
        /// Null before Connect and after OnHostDetach.
        /// </summary>
        public NorbefenConnectionSettings ConnectionSettings
        {
            get {
                return currentConnSettings;
            }
        }

        /// <summary>
        /// Write-only; replaces the profile whose accounts UpdateControls offers.
        /// </summary>
        public NorbefenUserProfile UserProfile
        {
            set {
                userTradingProfile = value;
            }
        }
    }
}

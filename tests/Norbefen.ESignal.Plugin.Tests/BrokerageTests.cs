using System;
using System.Linq;
using InteractiveData.eSignalDesktop.Trading;
using Norbefen.ESignal.Plugin.Controllers;
using Norbefen.ESignal.Plugin.Exceptions;
using Norbefen.ESignal.Plugin.Extensions;
using Norbefen.ESignal.Plugin.Models;
using Norbefen.Stubs.Host;
using Xunit;

namespace Norbefen.ESignal.Plugin.Tests
{
    /// <summary>
    /// The plug-in's jobs against the brokerage stand-in.
    /// </summary>
    public class BrokerageTests : PluginTestBase
    {
        public BrokerageTests(Brokerage brokerage) : base(brokerage) { }

        /// <summary>
        /// Takes the last copy because an order is resent as its state changes; for example, the
        /// replace test reads Working and later Cancelled for the same id. Enumerable.Last throws
        /// if the host never received that id.
        /// </summary>
        OrderData SentOrder(string id)
        {
            return Host.Sent<OrderData>().Last(o => o.Id == id);
        }

        [Fact]
        public void Connect_SendsAccountsPositionsOrdersThenEndOfHistory()
        {
            var settings = (NorbefenConnectionSettings)Authorize("code-1").ConnectionSettings;
            // The market order is made through the controller before Connect, so the filled order
            // and its execution can only reach the host from what Connect loads, not from a Place
            // call.
            var filled = OrderController.CreateOrder(Order(Margin, "ABCD", OrderAction.Buy, 5, StandardOrderType.Market).getDataAsNorbefenData(), settings);

            Plugin.Connect(settings);

            Assert.Equal(new[] { "Connecting", "Connected" }, Host.Sent<ConnectionState>().Select(c => c.ToString()));
            Assert.Equal(new[] { Margin, Cash }, Host.Sent<AccountData>().Select(a => a.Id));
            // ABCD:5 is the position left by the market order filled above.
            Assert.Equal(new[] { "XYZ:100", "ABCD:5", Call + ":2" }, Host.Sent<PositionData>().Select(p => p.Symbol + ":" + p.Quantity));
            Assert.Equal(OrderState.Filled, SentOrder(filled.Id.ToString()).State);
            Assert.Equal(5, Host.Sent<ExecutionData>().Single(e => e.Order == filled.Id.ToString()).Quantity);
            // End of history has to come after the accounts, positions, orders and executions, so
            // it is the last string the host got.
            Assert.Equal("end of all history", Host.Sent<string>().Last());

            Plugin.Disconnect();
            Assert.Equal(ConnectionState.Disconnected, Host.Sent<ConnectionState>().Last());
        }

        [Fact]
        public void Refresh_ResendsSoldOutPositionWithZero()
        {
            Connect();
            string positionId = Host.Sent<PositionData>().Single(p => p.Symbol == "XYZ").Id;

            // A null Failure means the sale of the whole 100-share XYZ position was accepted.
            Assert.Null(Place(Order(Margin, "XYZ", OrderAction.Sell, 100, StandardOrderType.Market)).Failure);

            // The sold-out position has to come back under its old id with quantity 0; if it were
            // just left out, the host would keep showing the 100 shares.
            Host.WaitFor<PositionData>(p => p.Id == positionId && p.Quantity == 0);
            // Worked number: 25000 + 100 * 42.5 = 29250, the margin balance before the sale plus
            // 100 shares at 42.5.
            Host.WaitFor<AccountData>(a => a.Id == Margin && a.Balance == 25000 + 100 * 42.5);
        }

        [Fact]
        public void MapSymbolFrom_QuotedSymbolsOnly()
        {
            Connect();

            Assert.Equal("XYZ", Plugin.MapSymbolFrom(new InputSymbol("XYZ")));
            Assert.Equal("ABCD", Plugin.MapSymbolFrom(new InputSymbol("ABCD")));
            // InputSymbol parses this as root XYZ, year 2027, strike 45.00 and day 15, with the
            // month and call or put taken from the letter A; the plug-in has to map it to the
            // brokerage's Call symbol.
            Assert.Equal(Call, Plugin.MapSymbolFrom(new InputSymbol("O:XYZ 27A45.00D15")));
            // An unquoted symbol gives null, but an empty one comes back as the empty string.
            Assert.Null(Plugin.MapSymbolFrom(new InputSymbol("NOPE")));
            Assert.Equal("", Plugin.MapSymbolFrom(new InputSymbol("")));
        }

        [Fact]
        public void PlaceOrder_EquityOptionAndMultileg()
        {
            Connect();

            var market = Place(Order(Margin, "ABCD", OrderAction.Buy, 10, StandardOrderType.Market));
            var sent = SentOrder(market.Result);
            Assert.Equal(new object[] { OrderState.Filled, 10, 18.2 }, new object[] { sent.State, sent.FilledQuantity, sent.AveragePrice });

            // The order is given in the platform's option form; the sent order has to carry the
            // brokerage symbol Call instead.
            var limit = Order(Cash, "O:XYZ 27A45.00D15", OrderAction.Buy, 1, StandardOrderType.Limit);
            limit.LimitPrice = 1.5;
            sent = SentOrder(Place(limit).Result);
            Assert.Equal(new object[] { OrderState.Working, Call, 1.5 }, new object[] { sent.State, sent.Symbol, sent.LimitPrice });

            var multileg = new PluginOrderData("1", "XYZ")
            {
                Account = Cash, IsMultilegOrder = true, TotalQuantity = 1, Type = Plugin.GetSupportedOrderTypes()[4].Type, Amount = 0.7,
                LegSymbols = new[] { Call, Put }, LegActions = new[] { OrderAction.Buy, OrderAction.Sell }, LegQuantities = new[] { 1, 1 },
            };
            sent = SentOrder(Place(multileg).Result);
            // Amount is read through PluginOrderData because OrderData has no such member.
            Assert.Equal(new object[] { OrderState.Working, "NetDebit", 0.7, 1 }, new object[] { sent.State, sent.Type.ToString(), ((PluginOrderData)sent).Amount, sent.TotalQuantity });
            Assert.Equal(new[] { Call, Put }, sent.LegSymbols);
        }

        [Fact]
        public void PlaceOrder_FailsOnLocalChecksAndBrokerageErrors()
        {
            Connect();
            var stop = Order(Margin, "XYZ", OrderAction.Buy, 1, StandardOrderType.Stop);
            // A Stop order with only a limit price set, to show that the stop check ignores
            // LimitPrice.
            stop.LimitPrice = 40;

            Assert.Equal("Error placing the order: Quantity cannot be empty or zero.", Place(Order(Margin, "XYZ", OrderAction.Buy, 0, StandardOrderType.Market)).Failure);
            // A StopLimit order with neither price reports the limit price, so that check runs
            // before the stop check.
            Assert.Equal("Error placing the order: Limit Price cannot be empty or zero.", Place(Order(Margin, "XYZ", OrderAction.Buy, 1, StandardOrderType.StopLimit)).Failure);
            Assert.Equal("Error placing the order: Stop Price cannot be empty or zero.", Place(stop).Failure);
            // This message comes from the brokerage, trailing space included, not from a local
            // check.
            Assert.Equal("Error placing the order: No quote for symbol NOPE. ", Place(Order(Margin, "NOPE", OrderAction.Buy, 1, StandardOrderType.Market)).Failure);
            // None of the four failures may send an order to the host.
            Assert.Empty(Host.Sent<OrderData>());
        }

        [Fact]
        public void ReplaceOrder_PriceChangeKeepsId_QuantityChangeCancelsOriginal()
        {
            Connect();
            var limit = Order(Margin, "XYZ", OrderAction.Buy, 10, StandardOrderType.Limit);
            limit.LimitPrice = 40;
            string id = Place(limit).Result;

            var change = (PluginOrderData)SentOrder(id);
            change.LimitPrice = 39.5;
            var request = new Request();
            // A price-only change has to keep the order id, and the new price has to appear on the
            // same order.
            Plugin.ReplaceOrder(change, request);
            Assert.Equal(id, request.Result);
            Assert.Equal(39.5, SentOrder(id).LimitPrice);

            // The same change, now with a new quantity, has to produce an order under a new id
            // while the original goes to Cancelled; the replacement also keeps the 39.5 limit set
            // above.
            change.TotalQuantity = 20;
            Plugin.ReplaceOrder(change, request);
            var replacement = Host.Sent<OrderData>().Last(o => o.Id != id);
            Assert.Equal(new object[] { 20, OrderState.Working, 39.5 }, new object[] { replacement.TotalQuantity, replacement.State, replacement.LimitPrice });
            Assert.Equal(OrderState.Cancelled, SentOrder(id).State);
        }

        [Fact]
        public void CancelOrder_OpenOrderIsCancelled_UnknownFails()
        {
            Connect();
            var limit = Order(Cash, Put, OrderAction.Buy, 1, StandardOrderType.Limit);
            limit.LimitPrice = 1;
            string id = Place(limit).Result;

            var request = new Request();
            Plugin.CancelOrder(id, request);
            Assert.Equal(id, request.Result);
            Assert.Equal(OrderState.Cancelled, SentOrder(id).State);

            request = new Request();
            // An id the brokerage never issued has to fail, with only the prefix of the message
            // fixed.
            Plugin.CancelOrder("999999", request);
            Assert.StartsWith("Error canceling the order: ", request.Failure);
        }

        [Fact]
        public void OrderController_BrokerageErrorsBecomeOrderActionFailed()
        {
            var settings = (NorbefenConnectionSettings)Authorize("code-1").ConnectionSettings;
            var unknownAccount = Order("NOACCOUNT", "XYZ", OrderAction.Buy, 1, StandardOrderType.Market).getDataAsNorbefenData();
            var error = Assert.Throws<OrderActionFailedException>(() => OrderController.CreateOrder(unknownAccount, settings));
            Assert.Equal("Account NOACCOUNT not found. ", error.Message);
            // A failed create also marks the passed order data FAILED, so a caller that reuses
            // that object sees the failure.
            Assert.Equal("FAILED", unknownAccount.Status);

            var filled = OrderController.CreateOrder(Order(Margin, "XYZ", OrderAction.Sell, 1, StandardOrderType.Market).getDataAsNorbefenData(), settings);
            // A market sell fills at once, so changing its type tests the brokerage's refusal to
            // change or cancel a filled order.
            filled.OrderType = "limit";
            Assert.Contains("is filled and can't be changed", Assert.Throws<OrderActionFailedException>(() => OrderController.ChangeOrder(filled, settings)).Message);
            Assert.Contains("is filled and can't be cancelled", Assert.Throws<OrderActionFailedException>(() => OrderController.CancelOrder(filled.Id, settings)).Message);
        }

        [Fact]
        public void UserCalls_FailOnRefusedToken()
        {
            var refused = new NorbefenConnectionSettings { AccessToken = "not-issued" };

            // Assert.Throws matches the exact exception type, so each of these calls has to throw
            // a plain Exception, not a subclass, with a prefix naming the call that failed.
            Assert.StartsWith("Norbefen AddIn ERROR (getUserProfile): Error occured refreshing account data.", Assert.Throws<Exception>(() => UserController.GetUserProfile(refused)).Message);
            Assert.StartsWith("Norbefen AddIn ERROR (GetUserOrders): Error occured refreshing account data.", Assert.Throws<Exception>(() => UserController.GetUserOrders(refused)).Message);
            Assert.StartsWith("Norbefen AddIn ERROR (GetUserPositions): Error occured refreshing account data.", Assert.Throws<Exception>(() => UserController.GetUserPositions(refused)).Message);
            Assert.StartsWith("Norbefen AddIn ERROR (GetUserBalances): ", Assert.Throws<Exception>(() => UserController.GetUserBalances(refused)).Message);
            // The market-data error prefix carries no call name, unlike the user calls above.
            Assert.StartsWith("Norbefen AddIn ERROR: ", Assert.Throws<Exception>(() => MarketDataController.GetQuotesForSymbols(new System.Collections.Generic.List<string> { "XYZ" }, refused)).Message);
        }
    }
}

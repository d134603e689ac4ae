/*
 * Tests the plug-in's conversions without a live brokerage: option symbols between the platform's
 * "O:" form and the brokerage's root-date-type-strike form, platform orders to brokerage orders
 * and back, brokerage balances and positions to platform accounts and positions, and the zeroing
 * of positions that drop out between two position updates. Each test builds its inputs inline.
 * Most compare several mapped fields at once by packing them into arrays, so one failure shows the
 * whole row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InteractiveData.eSignalDesktop.Trading;
using Norbefen.ESignal.Plugin.Common;
using Norbefen.ESignal.Plugin.Extensions;
using Norbefen.ESignal.Plugin.Models;
using Norbefen.Stubs.Host;
using Xunit;

namespace Norbefen.ESignal.Plugin.Tests
{
    /// <summary>
    /// The rules the jobs rest on: symbol conversions and the mappings between the brokerage's
    /// records and the platform's.
    /// </summary>
    public class ConversionTests
    {
        [Fact]
        public void OptionSymbols_ConvertBothWays()
        {
            // A day suffix gives the day; without it, the Saturday after the third Friday.
            Assert.Equal("XYZ270115C00045000", PluginHelper.ConvertToNorbefenOptionSymbol("O:XYZ 27A45.00D15"));
            // No day suffix: the third Friday of January 2027 is the 15th, so the Saturday after
            // gives 270116.
            Assert.Equal("XYZ270116P00040000", PluginHelper.ConvertToNorbefenOptionSymbol("O:XYZ 27M40"));
            // E is a May call; the third Friday of May 2027 is the 21st, giving 270522.
            Assert.Equal("XYZ270522C00040000", PluginHelper.ConvertToNorbefenOptionSymbol("O:XYZ 27E40"));
            // A string that is not an option symbol comes back unchanged, even a single character.
            Assert.Equal("XYZ", PluginHelper.ConvertToNorbefenOptionSymbol("XYZ"));
            Assert.Equal("X", PluginHelper.ConvertToNorbefenOptionSymbol("X"));
            Assert.Equal("XYZ270115C00045000", PluginHelper.ConvertToNorbefenOptionSymbol(new InputSymbol("O:XYZ 27A45.00D15")));
            // P is an April put; the third Friday of April 2027 is the 16th, so the date is
            // 270417, and the fractional strike 12.5 becomes 00012500.
            Assert.Equal("AB270417P00012500", PluginHelper.ConvertToNorbefenOptionSymbol(new InputSymbol("O:AB 27P12.5")));
            // Q is the May put, landing on the same Saturday as the May call above.
            Assert.Equal("AB270522P00012500", PluginHelper.ConvertToNorbefenOptionSymbol(new InputSymbol("O:AB 27Q12.5")));
            // The InputSymbol overload returns an empty string, not the input, for a non-option
            // symbol.
            Assert.Equal("", PluginHelper.ConvertToNorbefenOptionSymbol(new InputSymbol("XYZ")));

            Assert.Equal("O:XYZ 27A45.00D15", PluginHelper.ConvertToESignalOptionSymbol("XYZ270115C00045000"));
            // Going back, a Saturday-after-third-Friday date drops the day suffix, and the strike
            // is written with two decimals.
            Assert.Equal("O:XYZ 27M40.00", PluginHelper.ConvertToESignalOptionSymbol("XYZ270116P00040000"));
            // The round trip reproduces the brokerage symbol exactly.
            Assert.Equal("XYZ270116P00040000", PluginHelper.ConvertToNorbefenOptionSymbol(PluginHelper.ConvertToESignalOptionSymbol("XYZ270116P00040000")));
        }

        [Fact]
        public void PlatformOrders_MapToBrokerageOrders()
        {
            // The string id "7" becomes the number 7, and the enum values become lower-case words
            // joined by underscores. A plain symbol makes an equity order.
            var equity = new PluginOrderData("7", "XYZ") { Account = "A1", Action = OrderAction.SellShort, TotalQuantity = 10, Type = new OrderType(StandardOrderType.StopLimit), LimitPrice = 41.5, StopPrice = 42, Expiry = OrderExpiry.GTC }
                .getDataAsNorbefenData();
            Assert.Equal(new object[] { 7L, "A1", "equity", "XYZ", "sell_short", 10L, "stop_limit", 41.5, 42d, "gtc" },
                new object[] { equity.Id, equity.AccountNumber, equity.OrderClass, equity.Symbol, equity.Side, equity.Quantity, equity.OrderType, equity.Price, equity.StopPrice, equity.Duration });

            // An eSignal option symbol makes an option order whose Symbol is the root and whose
            // OptionSymbol is in brokerage form. Sell becomes sell_to_close, and an unset expiry
            // becomes day.
            var option = new PluginOrderData("8", "O:XYZ 27A45.00D15") { Action = OrderAction.Sell, TotalQuantity = 2, Type = new OrderType(StandardOrderType.Market) }.getDataAsNorbefenData();
            Assert.Equal(new[] { "option", "XYZ", "XYZ270115C00045000", "sell_to_close", "day" }, new[] { option.OrderClass, option.Symbol, option.OptionSymbol, option.Side, option.Duration });
            // The brokerage form is recognised as an option too, and BuyToCover becomes
            // buy_to_close.
            Assert.Equal("buy_to_close", new PluginOrderData("8", "XYZ270115C00045000") { Action = OrderAction.BuyToCover, Type = new OrderType(StandardOrderType.Market) }.getDataAsNorbefenData().Side);

            // Index 4 is the Net Debit declaration, fifth of the seven types checked in
            // PluginTests.
            var debit = new NorbefenPlugin().GetSupportedOrderTypes()[4].Type;
            // Legs may mix both symbol forms. For legs, Buy maps to buy_to_open and SellShort to
            // sell_to_open, unlike the closing sides of a single option order.
            var multileg = new PluginOrderData("9", "XYZ")
            {
                IsMultilegOrder = true, TotalQuantity = 1, Type = debit, Amount = 0.7,
                LegSymbols = new[] { "O:XYZ 27A45.00D15", "XYZ270115P00040000" }, LegActions = new[] { OrderAction.Buy, OrderAction.SellShort }, LegQuantities = new[] { 1, 3 },
            }.getDataAsNorbefenData();
            // The multileg order keeps the ticket symbol and sends its Amount as the price.
            Assert.Equal(new object[] { "multileg", "XYZ", "debit", 0.7 }, new object[] { multileg.OrderClass, multileg.Symbol, multileg.OrderType, multileg.Price });
            Assert.Equal(new[] { "XYZ270115C00045000:buy_to_open:1", "XYZ270115P00040000:sell_to_open:3" },
                multileg.OptionLegs.Select(l => l.OptionSymbol + ":" + l.Side + ":" + l.Quantity));
        }

        [Fact]
        public void BrokerageOrders_MapToPlatformOrdersAndExecutions()
        {
            // Mapping back: the numeric id becomes "5", and partially_filled counts as a working
            // order. The status text capitalises each word but keeps the underscore.
            var equity = PluginOrderData.getDataAsPluginData(new NorbefenOrder
            {
                Id = 5, AccountNumber = "A1", OrderClass = "equity", Symbol = "XYZ", Side = "sell_short", OrderType = "limit", Price = 41.5,
                Duration = "gtc", Status = "partially_filled", Quantity = 10, QuantityExecuted = 4, AverageFillPrice = 41.6,
            });
            Assert.Equal(new object[] { "5", "A1", "XYZ", OrderAction.SellShort, StandardOrderType.Limit, 41.5, OrderExpiry.GTC, OrderState.Working, "Partially_Filled", 10, 4, 41.6 },
                new object[] { equity.Id, equity.Account, equity.Symbol, equity.Action, equity.Type.Value, equity.LimitPrice, equity.Expiry, equity.State, equity.StateText, equity.TotalQuantity, equity.FilledQuantity, equity.AveragePrice });

            // An order type the mapping does not know, here "bogus", falls back to Market.
            var option = new NorbefenOrder { Id = 6, OrderClass = "option", Symbol = "XYZ", OptionSymbol = "XYZ270115C00045000", Side = "buy_to_close", OrderType = "bogus", Duration = "day", Status = "filled", Quantity = 2, QuantityExecuted = 2, AverageFillPrice = 1.8 };
            var optionData = PluginOrderData.getDataAsPluginData(option);
            // For an option order the platform Symbol is the brokerage option symbol, not the
            // root.
            Assert.Equal(new object[] { "XYZ270115C00045000", OrderAction.BuyToCover, StandardOrderType.Market, OrderState.Filled },
                new object[] { optionData.Symbol, optionData.Action, optionData.Type.Value, optionData.State });
            // An execution takes its quantity from QuantityExecuted and its price from
            // AverageFillPrice; buy_to_close counts as a buy.
            var execution = PluginOrderData.getDataAsExecutionData(option);
            Assert.Equal(new object[] { "XYZ270115C00045000", true, 2, 1.8 }, new object[] { execution.Symbol, execution.Buy, execution.Quantity, execution.Price });

            var legs = new List<OptionLeg>
            {
                new OptionLeg { OptionSymbol = "XYZ270115C00045000", Side = "buy_to_open", Quantity = 1, QuantityExecuted = 1, AverageFillPrice = 1.8 },
                new OptionLeg { OptionSymbol = "XYZ270115P00040000", Side = "sell_to_open", Quantity = 3, QuantityExecuted = 3, AverageFillPrice = 1.1 },
            };
            // The order itself sets no QuantityExecuted or AverageFillPrice; only its legs do.
            var multileg = new NorbefenOrder { Id = 7, OrderClass = "multileg", Symbol = "XYZ", Side = "buy_to_open", OrderType = "credit", Price = 0.4, Duration = "day", Status = "filled", Quantity = 1, NumberOfLegs = 2, OptionLegs = legs };
            var multilegData = PluginOrderData.getDataAsPluginData(multileg);
            // credit maps to NetCredit, and Price goes to Amount with no limit price. A filled
            // status gives a filled quantity equal to the order's quantity of 1, and the average
            // price 1.8 matches the first leg's fill price.
            Assert.Equal(new object[] { "XYZ", "NetCredit", 0.4, null, 1, 1, 1.8 },
                new object[] { multilegData.Symbol, multilegData.Type.ToString(), multilegData.Amount, multilegData.LimitPrice, multilegData.TotalQuantity, multilegData.FilledQuantity, multilegData.AveragePrice });
            Assert.Equal(legs.Select(l => l.OptionSymbol), multilegData.LegSymbols);
            // Opening leg sides map back to Buy and SellShort.
            Assert.Equal(new[] { OrderAction.Buy, OrderAction.SellShort }, multilegData.LegActions);
            Assert.Equal(new[] { 1, 3 }, multilegData.LegQuantities);
            // The execution quantity is the order's 1, not the legs' 1 + 3.
            Assert.Equal(1, PluginOrderData.getDataAsExecutionData(multileg).Quantity);

            // With status open the filled quantity drops to 0 although the legs still report
            // executions, so for multileg orders it follows the status.
            multileg.Status = "open";
            Assert.Equal(0, PluginOrderData.getDataAsPluginData(multileg).FilledQuantity);
        }

        [Fact]
        public void Balances_GiveBuyingPowerByAccountType()
        {
            // Builds one account per account type from the same figures, so only the type decides
            // the buying power.
            Func<string, PluginAccountData> account = type => PluginAccountData.getDataAsPluginData(new NorbefenBalance
            {
                AccountNumber = "A1", AccountType = type, TotalCash = 100, TotalEquity = 250, CashAvailable = 90, StockBuyingPower = 400, OptionBuyingPower = 200,
            });

            var margin = account("margin");
            // A margin account reports TotalCash as both balance and cash balance and TotalEquity
            // as account value. It passes both buying powers through.
            Assert.Equal(new double?[] { 100, 100, 250, 400, 200 }, new[] { margin.Balance, margin.CashBalance, margin.TotalAccountValue, margin.StockBuyingPower, margin.OptionBuyingPower });
            Assert.Equal("A1", margin.Id);
            // A cash account uses CashAvailable, 90, as stock buying power and gets no option
            // buying power.
            Assert.Equal(new double?[] { 90, null }, new[] { account("cash").StockBuyingPower, account("cash").OptionBuyingPower });
            // A pdt account keeps the stock buying power 400 but gets no option buying power.
            Assert.Equal(new double?[] { 400, null }, new[] { account("pdt").StockBuyingPower, account("pdt").OptionBuyingPower });
            // The type match is case-sensitive: "Margin" counts as unknown and gets no buying
            // power at all.
            Assert.Equal(new double?[] { null, null }, new[] { account("Margin").StockBuyingPower, account("Margin").OptionBuyingPower });
        }

        [Fact]
        public void Positions_ArePricedPerShareOrPerContract()
        {
            // Stock: 127 / 3 = 42.3333..., which rounded to three places is 42.333.
            Assert.Equal(42.333, PluginPositionData.getDataAsPluginData(new NorbefenPosition { Id = 1, Symbol = "XYZ", Quantity = 3, CostBasis = 127 }).AveragePrice);
            // An option symbol also divides by the contract's 100: 450 / 3 / 100 = 1.5.
            Assert.Equal(1.5, PluginPositionData.getDataAsPluginData(new NorbefenPosition { Id = 2, Symbol = "XYZ270115C00045000", Quantity = 3, CostBasis = 450 }).AveragePrice);
            // With quantity left at zero the average price is 0 rather than a division by zero,
            // and the id becomes the string "3".
            var closed = PluginPositionData.getDataAsPluginData(new NorbefenPosition { Id = 3, AccountNumber = "A1", Symbol = "XYZ", CostBasis = 450 });
            Assert.Equal(new object[] { "3", "A1", 0, 0d }, new object[] { closed.Id, closed.Account, closed.Quantity, closed.AveragePrice });
        }

        [Fact]
        public void SendPositionsToApp_ResendsVanishedPositionWithZero()
        {
            var host = new RecordingHost();
            var plugin = new NorbefenPlugin();
            plugin.OnHostAttach(host);
            // The plug-in keeps each call's positions so it can compare the next call against
            // them.
            plugin.sendPositionsToApp(new List<NorbefenPosition> { new NorbefenPosition { Id = 1, Symbol = "XYZ", Quantity = 5, CostBasis = 200 }, new NorbefenPosition { Id = 2, Symbol = "ABCD", Quantity = 7, CostBasis = 70 } });
            plugin.sendPositionsToApp(new List<NorbefenPosition> { new NorbefenPosition { Id = 2, Symbol = "ABCD", Quantity = 6, CostBasis = 60 } });

            // Position 1 is missing from the second call, so it is sent again with quantity 0,
            // ahead of position 2's new quantity of 6.
            Assert.Equal(new[] { "1:5", "2:7", "1:0", "2:6" }, host.Sent<PositionData>().Select(p => p.Id + ":" + p.Quantity));
        }
    }
}

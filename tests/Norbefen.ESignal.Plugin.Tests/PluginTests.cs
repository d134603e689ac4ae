/*
 * Covers the plug-in's host-facing work that needs no brokerage: the order types it declares, the
 * SymbolData it sends when the platform subscribes a symbol, and how UpdateControls fills a
 * ticket's choice lists. It also checks which fields UpdateControls sets read-only for each ticket
 * mode and order type. xUnit builds a new instance per test, so each test gets its own plug-in
 * attached to its own recording host.
 */
using System.Collections.Generic;
using System.Linq;
using InteractiveData.eSignalDesktop.Trading;
using Norbefen.ESignal.Plugin.Models;
using Norbefen.Stubs.Host;
using Xunit;

namespace Norbefen.ESignal.Plugin.Tests
{
    /// <summary>
    /// The plug-in's host-side jobs that need no brokerage.
    /// </summary>
    public class PluginTests
    {
        readonly NorbefenPlugin plugin = new NorbefenPlugin();
        readonly RecordingHost host = new RecordingHost();

        public PluginTests()
        {
            plugin.OnHostAttach(host);
        }

        static OrderType TypeOf(NorbefenPlugin plugin, string name)
        {
            // Single throws if no declaration, or more than one, has that name.
            return plugin.GetSupportedOrderTypes().Single(d => d.Name == name).Type;
        }

        Ticket UpdatedTicket(OrderTicketMode mode, OrderType type)
        {
            // Starts from a fresh ticket; UpdateControls then fills its domains and read-only
            // flags.
            var ticket = new Ticket(mode, type);
            plugin.UpdateControls(ticket);
            return ticket;
        }

        [Fact]
        public void GetSupportedOrderTypes_DeclaresSevenTypes()
        {
            var declarations = plugin.GetSupportedOrderTypes();

            // Display names carry spaces; the last three types' ToString drops them.
            Assert.Equal(new[] { "Market", "Limit", "Stop", "StopLimit", "Net Debit", "Net Credit", "Even" }, declarations.Select(d => d.Name));
            Assert.Equal(new object[] { StandardOrderType.Market, StandardOrderType.Limit, StandardOrderType.Stop, StandardOrderType.StopLimit },
                declarations.Take(4).Select(d => d.Type.Value));
            Assert.Equal(new[] { "NetDebit", "NetCredit", "Even" }, declarations.Skip(4).Select(d => d.Type.ToString()));
        }

        [Fact]
        public void SymbolSubscribed_SendsTypeAndPointValue()
        {
            // The empty symbol comes last so that index 3 below is its SymbolData.
            foreach (string symbol in new[] { "XYZ", "O:XYZ 27A45.00D15", "XYZ270115C00045000", "" })
            {
                host.Subscribe(symbol);
            }

            var symbols = host.Sent<SymbolData>();
            Assert.Equal(new[] { "Stock", "Option", "Option" }, symbols.Take(3).Select(s => s.Type.ToString()));
            // Stocks have a point value of 1 and options 100, whichever option symbol form is
            // used.
            Assert.Equal(new[] { 1d, 100d, 100d }, symbols.Take(3).Select(s => s.PointValue));
            Assert.All(symbols.Take(3), s => Assert.True(s.Valid));
            // An empty symbol still gets SymbolData, marked invalid.
            Assert.False(symbols[3].Valid);
        }

        [Fact]
        public void UpdateControls_SimpleTicket()
        {
            // The account list comes from the user profile, in its order.
            plugin.UserProfile = new NorbefenUserProfile
            {
                Accounts = new List<NorbefenAccount> { new NorbefenAccount { AccountNumber = "A1" }, new NorbefenAccount { AccountNumber = "A2" } }
            };

            var ticket = UpdatedTicket(OrderTicketMode.Ticket, new OrderType(StandardOrderType.Limit));
            Assert.Equal(new[] { "A1", "A2" }, ticket.Account.Domain);
            Assert.Equal(new[] { "Limit", "Market", "Stop", "StopLimit" }, ticket.Type.Domain.Select(t => t.ToString()));
            Assert.Equal(new[] { "Buy", "Sell", "BuyToCover", "SellShort" }, ticket.Action.Domain.Select(a => a.ToString()));
            // Only Day and DayPlus are offered, although the order mapping also handles GTC.
            Assert.Equal(new[] { "Day", "DayPlus" }, ticket.Expiry.Domain.Select(e => e.ToString()));
            // In Ticket mode the action stays editable, and only the prices the order type uses
            // are editable: a limit price for Limit.
            Assert.False(ticket.Action.IsReadonly);
            Assert.False(ticket.LimitPrice.IsReadonly);
            Assert.True(ticket.StopPrice.IsReadonly);

            ticket = UpdatedTicket(OrderTicketMode.Single, new OrderType(StandardOrderType.Stop));
            // In Single mode the action is fixed, and a Stop order edits only the stop price.
            Assert.True(ticket.Action.IsReadonly);
            Assert.True(ticket.LimitPrice.IsReadonly);
            Assert.False(ticket.StopPrice.IsReadonly);

            // StopLimit needs both prices editable.
            ticket = UpdatedTicket(OrderTicketMode.Ticket, new OrderType(StandardOrderType.StopLimit));
            Assert.False(ticket.LimitPrice.IsReadonly);
            Assert.False(ticket.StopPrice.IsReadonly);
        }

        [Fact]
        public void UpdateControls_MultilegTicket()
        {
            var ticket = UpdatedTicket(OrderTicketMode.Multileg, TypeOf(plugin, "Market"));
            // With no user profile set there are no accounts, and the plug-in sends this message;
            // the text is compared exactly.
            Assert.Empty(ticket.Account.Domain);
            Assert.Contains("There are no eleigible Accounts to Trade.", host.Sent<string>());
            // Multileg tickets offer Market and the three net types, not Limit or Stop.
            Assert.Equal(new[] { "Market", "NetDebit", "NetCredit", "Even" }, ticket.Type.Domain.Select(t => t.ToString()));
            // Amount is editable only for Net Debit and Net Credit.
            Assert.True(ticket.Amount.IsReadonly);

            Assert.True(UpdatedTicket(OrderTicketMode.Multileg, TypeOf(plugin, "Even")).Amount.IsReadonly);
            Assert.False(UpdatedTicket(OrderTicketMode.Multileg, TypeOf(plugin, "Net Debit")).Amount.IsReadonly);

            // The user switches the same ticket from Market to Net Credit.
            ticket.Type.Value = TypeOf(plugin, "Net Credit");
            // Calling UpdateControls again on an existing ticket recomputes its flags for the new
            // type.
            plugin.UpdateControls(ticket);
            Assert.False(ticket.Amount.IsReadonly);
        }
    }
}

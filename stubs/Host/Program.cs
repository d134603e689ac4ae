// Stand-in for the trading platform (which can't be had here): loads NorbefenPlugin the way the
// platform does, prints every call the plug-in makes on it, and reads one command a line from
// standard input. Type "help" for the commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using InteractiveData.eSignalDesktop.Trading;
using Norbefen.ESignal.Plugin;
using Norbefen.ESignal.Plugin.Extensions;

namespace Norbefen.Stubs.Host
{
    public class Program : IPluginHost
    {
        const string Usage = @"commands:
  settings | connect | disconnect | lookup | types | quit
  subscribe SYMBOL | unsubscribe SYMBOL | map SYMBOL
  ticket ticket|single|multileg [TYPE]
  place ACCOUNT SYMBOL ACTION QUANTITY TYPE [LIMIT] [STOP] [day|gtc]
  multileg ACCOUNT UNDERLYING TYPE [AMOUNT] SYMBOL:ACTION:QUANTITY...
  replace ID QUANTITY [LIMIT] [STOP]
  cancel ID | sleep SECONDS
TYPE is a name from 'types' (Market, Limit, Stop, StopLimit, NetDebit, NetCredit, Even); a Stop
order takes its STOP as the first price. Options are O:ROOT YYMstrike[Ddd] or Norbefen symbols.";

        readonly NorbefenPlugin plugin = new NorbefenPlugin();
        readonly Dictionary<string, string> printed = new Dictionary<string, string>();
        readonly Dictionary<string, OrderData> sentOrders = new Dictionary<string, OrderData>();
        ConnectionSettings settings;
        int nextOrderId = 1;

        public event Action<string> SymbolSubscribed;
        public event Action<string> SymbolUnsubscribed;

        [STAThread]
        public static void Main()
        {
            new Program().Run();
        }

        void Run()
        {
            plugin.OnHostAttach(this);
            Print(Usage);
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                try
                {
                    if (!Execute(Words(line)))
                    {
                        Print(Usage);
                    }
                }
                catch (Exception e)
                {
                    Print("command failed: " + e.Message);
                    Print(Usage);
                }
            }
            plugin.OnHostDetach();
        }

        /// <summary>
        /// Splits a line on spaces, keeping "O:ROOT YYM..." option symbols together.
        /// </summary>
        static List<string> Words(string line)
        {
            var words = new List<string>();
            foreach (string word in line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (words.Count > 0 && words[words.Count - 1].StartsWith("O:") && !words[words.Count - 1].Contains(" "))
                    words[words.Count - 1] += " " + word;
                else
                    words.Add(word);
            }
            return words;
        }

        bool Execute(List<string> w)
        {
            if (w.Count == 0) return true;
            string arg = w.Count > 1 ? w[1] : null;
            switch (w[0] + "/" + w.Count)
            {
                case "settings/1":
                    var settingsPage = plugin.CreateConnectionSettingsPage();
                    if (((Form)settingsPage).ShowDialog() == DialogResult.OK)
                    {
                        settings = settingsPage.ConnectionSettings;
                        Print("settings: " + Describe(settings));
                    }
                    return true;
                case "connect/1":
                    plugin.Connect(settings);
                    return true;
                case "disconnect/1":
                    plugin.Disconnect();
                    return true;
                case "lookup/1":
                    var lookupPage = plugin.CreateSymbolLookupPage();
                    if (((Form)lookupPage).ShowDialog() == DialogResult.OK)
                    {
                        Print("symbol: " + lookupPage.Symbol);
                    }
                    return true;
                case "subscribe/2":
                    if (SymbolSubscribed != null) SymbolSubscribed(arg);
                    return true;
                case "unsubscribe/2":
                    if (SymbolUnsubscribed != null) SymbolUnsubscribed(arg);
                    return true;
                case "map/2":
                    Print("mapped: " + (plugin.MapSymbolFrom(new InputSymbol(arg)) ?? "(null)"));
                    return true;
                case "types/1":
                    foreach (OrderTypeDeclaration declaration in plugin.GetSupportedOrderTypes())
                        Print("type: " + declaration.Name + " = " + declaration.Type);
                    return true;
                case "sleep/2":
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(arg, CultureInfo.InvariantCulture)));
                    return true;
                case "cancel/2":
                    plugin.CancelOrder(arg, new Request("cancel"));
                    return true;
            }

            if (w[0] == "ticket" && (w.Count == 2 || w.Count == 3))
            {
                var ticket = new Ticket((OrderTicketMode)Enum.Parse(typeof(OrderTicketMode), arg, true), w.Count == 3 ? TypeNamed(w[2]) : new OrderType());
                plugin.UpdateControls(ticket);
                foreach (var control in new Dictionary<string, object> { { "Account", ticket.Account }, { "Type", ticket.Type }, { "Action", ticket.Action },
                    { "Expiry", ticket.Expiry }, { "Quantity", ticket.Quantity }, { "LimitPrice", ticket.LimitPrice }, { "StopPrice", ticket.StopPrice }, { "Amount", ticket.Amount } })
                    Print("control " + control.Key + ": " + Describe(control.Value));
                return true;
            }
            if (w[0] == "place" && w.Count >= 6 && w.Count <= 9)
            {
                var order = new PluginOrderData(Convert.ToString(nextOrderId++), w[2])
                {
                    Account = w[1],
                    Action = (OrderAction)Enum.Parse(typeof(OrderAction), w[3], true),
                    TotalQuantity = int.Parse(w[4]),
                    Type = TypeNamed(w[5]),
                    Expiry = w.Last() == "gtc" ? OrderExpiry.GTC : OrderExpiry.Day,
                    OrderTime = DateTime.UtcNow,
                };
                SetPrices(order, w.Skip(6).Where(x => x != "day" && x != "gtc").ToList());
                plugin.PlaceOrder(order, new Request("place"));
                return true;
            }
            if (w[0] == "multileg" && w.Count >= 5)
            {
                double amount;
                bool hasAmount = double.TryParse(w[4], NumberStyles.Float, CultureInfo.InvariantCulture, out amount);
                // A leg is SYMBOL:ACTION:QUANTITY; the symbol itself may hold a colon (O:...).
                var legs = w.Skip(hasAmount ? 5 : 4).Select(leg => leg.Split(':')).Select(p => new
                {
                    Symbol = String.Join(":", p.Take(p.Length - 2)),
                    Action = (OrderAction)Enum.Parse(typeof(OrderAction), p[p.Length - 2], true),
                    Quantity = int.Parse(p[p.Length - 1]),
                }).ToList();
                var order = new PluginOrderData(Convert.ToString(nextOrderId++), w[2])
                {
                    Account = w[1],
                    Type = TypeNamed(w[3]),
                    Amount = hasAmount ? amount : (double?)null,
                    IsMultilegOrder = true,
                    TotalQuantity = 1,
                    Expiry = OrderExpiry.Day,
                    OrderTime = DateTime.UtcNow,
                    LegSymbols = legs.Select(l => l.Symbol).ToArray(),
                    LegActions = legs.Select(l => l.Action).ToArray(),
                    LegQuantities = legs.Select(l => l.Quantity).ToArray(),
                };
                plugin.PlaceOrder(order, new Request("multileg"));
                return true;
            }
            if (w[0] == "replace" && w.Count >= 3 && w.Count <= 5)
            {
                OrderData sent;
                if (!sentOrders.TryGetValue(arg, out sent))
                {
                    Print("no order " + arg + " was sent by the plug-in");
                    return true;
                }
                var order = new PluginOrderData(sent.Id, sent.Symbol);
                foreach (var property in typeof(PluginOrderData).GetProperties().Where(p => p.CanWrite))
                    property.SetValue(order, property.GetValue(sent));
                order.IsMultilegOrder = sent.LegSymbols != null;
                order.TotalQuantity = int.Parse(w[2]);
                SetPrices(order, w.Skip(3).ToList());
                plugin.ReplaceOrder(order, new Request("replace"));
                return true;
            }
            return false;
        }

        static void SetPrices(OrderData order, List<string> prices)
        {
            var values = prices.Select(p => (double?)double.Parse(p, CultureInfo.InvariantCulture)).ToList();
            if (values.Count == 0) return;
            if (order.Type.Equals(new OrderType(StandardOrderType.Stop)))
            {
                order.StopPrice = values[0];
                return;
            }
            order.LimitPrice = values[0];
            if (values.Count > 1) order.StopPrice = values[1];
        }

        OrderType TypeNamed(string name)
        {
            return plugin.GetSupportedOrderTypes()
                .First(d => String.Equals(d.Name.Replace(" ", ""), name, StringComparison.OrdinalIgnoreCase)).Type;
        }

        /// <summary>
        /// One line of an object's public properties; arrays are joined with commas.
        /// </summary>
        static string Describe(object value)
        {
            if (value == null) return "(null)";
            return String.Join(" ", value.GetType().GetProperties().Select(p =>
            {
                object v = p.GetValue(value);
                var list = v as IEnumerable;
                return p.Name + "=" + (list != null && !(v is string) ? "[" + String.Join(",", list.Cast<object>()) + "]" : Convert.ToString(v, CultureInfo.InvariantCulture));
            }));
        }

        static readonly object consoleLock = new object();

        static void Print(string text)
        {
            lock (consoleLock)
            {
                Console.WriteLine(text);
            }
        }

        /// <summary>
        /// Prints a sent object, unless the same object was last printed as it is now.
        /// </summary>
        void PrintSent(string kind, string key, object value)
        {
            string text = Describe(value);
            lock (printed)
            {
                string last;
                if (printed.TryGetValue(kind + key, out last) && last == text) return;
                printed[kind + key] = text;
            }
            Print(kind + ": " + text);
        }

        class Request : IMethodRequest
        {
            readonly string name;

            public Request(string name) { this.name = name; }

            public void Succeeded(string result) { Print(name + " succeeded: " + result); }

            public void Failed(string reason) { Print(name + " failed: " + reason); }
        }

        #region IPluginHost

        public void SendMessage(string format, params object[] args)
        {
            Print("message: " + (args == null || args.Length == 0 ? format : String.Format(format, args)));
        }

        public void SetCustomLogsDirectory(string directory) { Print("logs directory: " + directory); }

        public void SendConnectionState(ConnectionState state) { Print("connection: " + state); }

        public void EndOfAllHistory() { Print("end of all history"); }

        public void SendOrder(OrderData order)
        {
            lock (sentOrders) sentOrders[order.Id] = order;
            PrintSent("order", order.Id, order);
        }

        public void SendExecution(ExecutionData execution) { PrintSent("execution", execution.Id, execution); }

        public void SendAccount(AccountData account) { PrintSent("account", account.Id, account); }

        public void SendPosition(PositionData position) { PrintSent("position", position.Id, position); }

        public void SendSymbol(string symbolId, SymbolData symbol) { PrintSent("symbol", symbolId, symbol); }

        #endregion
    }
}

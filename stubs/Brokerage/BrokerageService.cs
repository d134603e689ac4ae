// Stand-in for the Norbefen brokerage's REST service and its sign-in (token) service, which can't be
// had here. It answers the calls the plug-in's controllers make, in the element names they read,
// from a seed file's state (user, accounts, positions, quotes, token lifetime) and from the calls
// themselves: orders live in memory, market orders fill at once at the last price, and balances are
// computed from cash and positions. There is no matching engine: other orders stay open.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Linq;

namespace Norbefen.Stubs.Brokerage
{
    public class BrokerageService
    {
        class Account
        {
            public string Number, Type, OptionLevel;
            public double Cash;
            public List<Position> Positions = new List<Position>();
        }

        class Position
        {
            public long Id, Quantity;
            public string Symbol;
            public double CostBasis;
            public DateTime DateAcquired;
        }

        class Leg
        {
            public string OptionSymbol, Side;
            public long Quantity, Executed;
            public double FillPrice;
        }

        class Order
        {
            public long Id, Quantity, Executed;
            public string Account, Class, Symbol, OptionSymbol, Side, Type, Duration, Status;
            public double Price, Stop, FillPrice;
            public DateTime Created, Transaction;
            public List<Leg> Legs = new List<Leg>();
        }

        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        readonly string seedFile;
        readonly HashSet<string> tokens = new HashSet<string>();
        HttpListener listener;
        string userId, userName;
        long tokenLifetime, nextId;
        Dictionary<string, Account> accounts;
        Dictionary<string, XElement> quotes;
        List<Order> orders;

        public BrokerageService(string seedFile)
        {
            this.seedFile = seedFile;
            Load();
        }

        /// <summary>
        /// Sets the state to the seed file's: no orders, no tokens.
        /// </summary>
        public void Load()
        {
            lock (this)
            {
                XElement seed = XElement.Load(seedFile);
                XElement user = seed.Element("user");
                userId = (string)user.Attribute("id");
                userName = (string)user.Attribute("name");
                tokenLifetime = (long)seed.Attribute("token_lifetime");
                nextId = 1000;
                tokens.Clear();
                orders = new List<Order>();
                quotes = seed.Elements("quote").ToDictionary(q => (string)q.Attribute("symbol"));
                accounts = new Dictionary<string, Account>();
                foreach (XElement a in seed.Elements("account"))
                {
                    var account = new Account
                    {
                        Number = (string)a.Attribute("number"),
                        Type = (string)a.Attribute("type"),
                        OptionLevel = (string)a.Attribute("option_level"),
                        Cash = (double)a.Attribute("cash"),
                    };
                    foreach (XElement p in a.Elements("position"))
                    {
                        account.Positions.Add(new Position
                        {
                            Id = nextId++,
                            Symbol = (string)p.Attribute("symbol"),
                            Quantity = (long)p.Attribute("quantity"),
                            CostBasis = (double)p.Attribute("cost_basis"),
                            DateAcquired = DateTime.UtcNow,
                        });
                    }
                    accounts[account.Number] = account;
                }
            }
        }

        public void Start(string prefix)
        {
            listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            int status = 200;
            string body;
            try
            {
                string form = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                // Paths may arrive with a doubled slash; only the segments count.
                string[] path = request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                lock (this)
                {
                    body = Route(request.HttpMethod, path, HttpUtility.ParseQueryString(form), request.Headers["Authorization"], request.Headers["Accept"], ref status);
                }
            }
            catch (Exception e)
            {
                status = 400;
                body = new XElement("errors", new XElement("error", e.Message)).ToString();
            }

            byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
            context.Response.StatusCode = status;
            context.Response.ContentType = body != null && body.StartsWith("{") ? "application/json" : "application/xml";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        string Route(string method, string[] path, NameValueCollection form, string authorization, string accept, ref int status)
        {
            string route = method + " " + String.Join("/", path.Take(3));
            if (route == "POST v1/oauth/accesstoken")
            {
                return IssueToken(form["code"], accept, ref status);
            }

            if (authorization == null || !authorization.StartsWith("Bearer ") || !tokens.Contains(authorization.Substring(7)))
            {
                status = 401;
                return new XElement("fault", "Invalid access token").ToString();
            }

            switch (route)
            {
                case "GET v1/user/profile":
                    return new XElement("profile", new XElement("id", userId), new XElement("name", userName),
                        accounts.Values.Select(a => new XElement("account", new XElement("account_number", a.Number),
                            new XElement("type", a.Type),
                            new XElement("day_trader", a.Type == "pdt" ? "true" : "false"),
                            new XElement("option_level", a.OptionLevel),
                            new XElement("status", "active"),
                            new XElement("last_update_date", Date(DateTime.UtcNow))))).ToString();
                case "GET v1/user/orders":
                    return PerAccount(a => new XElement("orders", orders.Where(o => o.Account == a.Number).Select(OrderElement)));
                case "GET v1/user/positions":
                    return PerAccount(a => new XElement("positions", a.Positions.Select(p => new XElement("position",
                        new XElement("id", p.Id), new XElement("symbol", p.Symbol), new XElement("quantity", p.Quantity),
                        new XElement("cost_basis", Number(p.CostBasis)), new XElement("date_acquired", Date(p.DateAcquired))))));
                case "GET v1/user/balances":
                    return PerAccount(Balances);
                case "POST v1/markets/quotes":
                    return new XElement("quotes", (form["symbols"] ?? "").Split(',').Where(quotes.ContainsKey)
                        .Select(s => new XElement("quote", quotes[s].Attributes().Select(a => new XElement(a.Name, a.Value))))).ToString();
            }

            if (path.Length >= 4 && path[0] == "v1" && path[1] == "accounts" && path[3] == "orders")
            {
                if (path.Length == 4 && method == "POST")
                {
                    return CreateOrder(path[2], form);
                }

                long id;
                Order order = path.Length == 5 && long.TryParse(path[4], out id) ? orders.Find(o => o.Id == id && o.Account == path[2]) : null;
                if (order != null)
                {
                    switch (method)
                    {
                        case "GET":
                            return OrderElement(order).ToString();
                        case "PUT":
                            return ChangeOrder(order, form);
                        case "DELETE":
                            return CancelOrder(order);
                    }
                }
            }

            status = 404;
            return new XElement("fault", "Not found").ToString();
        }

        string IssueToken(string code, string accept, ref int status)
        {
            if (String.IsNullOrEmpty(code))
            {
                status = 400;
                return "{\"error\":\"code is missing\"}";
            }

            string token = Guid.NewGuid().ToString("N");
            tokens.Add(token);
            string issuedAt = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", Invariant), scope = "read write trade market stream";
            // The reply honours the Accept header: XML when that is asked for, else flat JSON.
            if (accept != null && accept.Contains("xml"))
            {
                return new XElement("accesstoken", new XElement("access_token", token), new XElement("expires_in", tokenLifetime),
                    new XElement("issued_at", issuedAt), new XElement("scope", scope), new XElement("status", "approved")).ToString();
            }
            // Flat JSON, and no value holds a comma: the plug-in splits the reply on commas.
            return "{\"access_token\":\"" + token + "\",\"expires_in\":\"" + tokenLifetime +
                   "\",\"issued_at\":\"" + issuedAt + "\",\"scope\":\"" + scope + "\",\"status\":\"approved\"}";
        }

        string CreateOrder(string accountNumber, NameValueCollection form)
        {
            Account account;
            if (!accounts.TryGetValue(accountNumber, out account))
            {
                return Errors("Account " + accountNumber + " not found.");
            }

            var order = new Order
            {
                Account = accountNumber,
                Class = form["class"],
                Symbol = form["symbol"],
                OptionSymbol = form["option_symbol"],
                Side = form["side"],
                Type = form["type"],
                Duration = form["duration"],
                Price = ParseNumber(form["price"]),
                Stop = ParseNumber(form["stop"]),
                Status = "open",
                Created = DateTime.UtcNow,
            };
            for (int i = 0; form["option_symbol[" + i + "]"] != null; i++)
            {
                order.Legs.Add(new Leg
                {
                    OptionSymbol = form["option_symbol[" + i + "]"],
                    Side = form["side[" + i + "]"],
                    Quantity = long.Parse(form["quantity[" + i + "]"], Invariant),
                });
            }

            // A multileg order is one unit, with its first leg's side.
            if (order.Class == "multileg")
            {
                order.Quantity = 1;
                order.Side = order.Legs.Count > 0 ? order.Legs[0].Side : null;
            }
            else
            {
                order.Quantity = long.Parse(form["quantity"], Invariant);
            }

            List<string> symbols = order.Class == "multileg" ? order.Legs.Select(l => l.OptionSymbol).ToList()
                : new List<string> { order.Class == "option" ? order.OptionSymbol : order.Symbol };
            if (symbols.Count == 0 || symbols.Any(s => s == null || !quotes.ContainsKey(s)))
            {
                return Errors("No quote for symbol " + String.Join(",", symbols) + ".");
            }

            order.Id = nextId++;
            orders.Add(order);
            FillIfMarket(account, order);
            return Ok(order);
        }

        string ChangeOrder(Order order, NameValueCollection form)
        {
            if (order.Status != "open")
            {
                return Errors("Order " + order.Id + " is " + order.Status + " and can't be changed.");
            }

            order.Duration = form["duration"] ?? order.Duration;
            order.Type = form["type"] ?? order.Type;
            if (form["price"] != null) order.Price = ParseNumber(form["price"]);
            if (form["stop"] != null) order.Stop = ParseNumber(form["stop"]);
            FillIfMarket(accounts[order.Account], order);
            return Ok(order);
        }

        string CancelOrder(Order order)
        {
            if (order.Status != "open")
            {
                return Errors("Order " + order.Id + " is " + order.Status + " and can't be cancelled.");
            }

            order.Status = "canceled";
            order.Transaction = DateTime.UtcNow;
            return Ok(order);
        }

        void FillIfMarket(Account account, Order order)
        {
            if (order.Type != "market")
            {
                return;
            }

            if (order.Class == "multileg")
            {
                foreach (Leg leg in order.Legs)
                {
                    leg.FillPrice = Trade(account, leg.OptionSymbol, leg.Side, leg.Quantity);
                    leg.Executed = leg.Quantity;
                }
            }
            else
            {
                order.FillPrice = Trade(account, order.Class == "option" ? order.OptionSymbol : order.Symbol, order.Side, order.Quantity);
            }

            order.Executed = order.Quantity;
            order.Status = "filled";
            order.Transaction = DateTime.UtcNow;
        }

        /// <summary>
        /// Trades at the last price (x100 for options): moves the cash and the position, which
        /// goes away when it reaches zero. Returns the price.
        /// </summary>
        double Trade(Account account, string symbol, string side, long quantity)
        {
            XElement quote = quotes[symbol];
            double price = (double)quote.Attribute("last");
            double multiplier = (string)quote.Attribute("type") == "option" ? 100 : 1;
            long signed = side.StartsWith("buy") ? quantity : -quantity;
            account.Cash -= signed * price * multiplier;

            Position position = account.Positions.Find(p => p.Symbol == symbol);
            if (position == null)
            {
                position = new Position { Id = nextId++, Symbol = symbol, DateAcquired = DateTime.UtcNow };
                account.Positions.Add(position);
            }

            long newQuantity = position.Quantity + signed;
            if (position.Quantity == 0 || Math.Sign(position.Quantity) == Math.Sign(signed))
            {
                position.CostBasis += signed * price * multiplier;
            }
            else if (Math.Sign(newQuantity) == Math.Sign(position.Quantity))
            {
                position.CostBasis = position.CostBasis * newQuantity / position.Quantity;
            }
            else
            {
                // Closed and opened the other way: what is left was bought (or sold) at this price.
                position.CostBasis = newQuantity * price * multiplier;
            }

            position.Quantity = newQuantity;
            if (newQuantity == 0)
            {
                account.Positions.Remove(position);
            }
            return price;
        }

        XElement Balances(Account account)
        {
            double stockLong = 0, optionLong = 0, optionShort = 0, shortValue = 0, cost = 0;
            foreach (Position p in account.Positions)
            {
                XElement quote = quotes[p.Symbol];
                bool option = (string)quote.Attribute("type") == "option";
                double value = p.Quantity * (double)quote.Attribute("last") * (option ? 100 : 1);
                cost += p.CostBasis;
                if (value < 0) shortValue += value;
                if (option && value < 0) optionShort += value;
                else if (option) optionLong += value;
                else if (value > 0) stockLong += value;
            }

            double longValue = stockLong + optionLong, marketValue = longValue + shortValue;
            double totalEquity = account.Cash + marketValue, free = Math.Max(account.Cash, 0);
            var balances = new XElement("balances",
                new XElement("account_type", account.Type),
                new XElement("close_pl", 0),
                new XElement("current_requirement", 0),
                new XElement("equity", Number(totalEquity)),
                new XElement("long_market_value", Number(longValue)),
                new XElement("market_value", Number(marketValue)),
                new XElement("open_pl", Number(marketValue - cost)),
                new XElement("option_long_value", Number(optionLong)),
                new XElement("option_requirement", 0),
                new XElement("option_short_value", Number(optionShort)),
                new XElement("short_market_value", Number(shortValue)),
                new XElement("stock_long_value", Number(stockLong)),
                new XElement("total_equity", Number(totalEquity)),
                new XElement("uncleared_funds", 0),
                new XElement("total_cash", Number(account.Cash)));

            // Buying power as the account type gives it: a cash account spends its cash, a margin
            // account twice and a pattern day trader four times its cash for stocks.
            if (account.Type == "cash")
            {
                balances.Add(new XElement("cash", new XElement("cash_available", Number(account.Cash))));
            }
            else
            {
                balances.Add(new XElement(account.Type == "pdt" ? "pdt" : "margin",
                    new XElement("stock_buying_power", Number(free * (account.Type == "pdt" ? 4 : 2))),
                    new XElement("option_buying_power", Number(free))));
            }
            return balances;
        }

        XElement OrderElement(Order order)
        {
            bool multileg = order.Class == "multileg";
            var element = new XElement("order",
                new XElement("id", order.Id),
                new XElement("type", order.Type),
                new XElement("symbol", order.Symbol),
                new XElement("side", order.Side),
                new XElement("quantity", order.Quantity),
                new XElement("status", order.Status),
                new XElement("duration", order.Duration),
                new XElement("avg_fill_price", Number(multileg ? order.Legs[0].FillPrice : order.FillPrice)),
                new XElement("exec_quantity", order.Executed),
                new XElement("last_fill_price", Number(order.FillPrice)),
                new XElement("last_fill_quantity", order.Executed),
                new XElement("remaining_quantity", order.Status == "open" ? order.Quantity - order.Executed : 0),
                new XElement("class", order.Class),
                new XElement("create_date", Date(order.Created)));
            if (order.Price > 0) element.Add(new XElement("price", Number(order.Price)));
            if (order.Stop > 0) element.Add(new XElement("stop_price", Number(order.Stop)));
            if (order.OptionSymbol != null) element.Add(new XElement("option_symbol", order.OptionSymbol));
            if (order.Transaction != default(DateTime)) element.Add(new XElement("transaction_date", Date(order.Transaction)));
            if (multileg)
            {
                element.Add(new XElement("num_legs", order.Legs.Count));
                element.Add(order.Legs.Select(l => new XElement("leg",
                    new XElement("type", order.Type),
                    new XElement("symbol", order.Symbol),
                    new XElement("option_symbol", l.OptionSymbol),
                    new XElement("side", l.Side),
                    new XElement("quantity", l.Quantity),
                    new XElement("status", order.Status),
                    new XElement("duration", order.Duration),
                    new XElement("avg_fill_price", Number(l.FillPrice)),
                    new XElement("exec_quantity", l.Executed),
                    new XElement("remaining_quantity", order.Status == "open" ? l.Quantity - l.Executed : 0))));
            }
            return element;
        }

        string PerAccount(Func<Account, XElement> content)
        {
            return new XElement("accounts", accounts.Values.Select(a => new XElement("account", new XElement("account_number", a.Number), content(a)))).ToString();
        }

        static string Ok(Order order)
        {
            return new XElement("order", new XElement("id", order.Id), new XElement("status", "ok")).ToString();
        }

        static string Errors(string error)
        {
            return new XElement("errors", new XElement("error", error)).ToString();
        }

        static double ParseNumber(string text)
        {
            return text == null ? 0 : double.Parse(text, Invariant);
        }

        static string Number(double value)
        {
            return value.ToString("0.00####", Invariant);
        }

        static string Date(DateTime utc)
        {
            return utc.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", Invariant);
        }
    }
}

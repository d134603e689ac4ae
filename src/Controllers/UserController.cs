/*
 * Fetches a user's profile, orders, positions and balances from a remote service over HTTP and
 * turns the XML replies into model objects. Each public method builds its address from a base URI
 * plus an endpoint constant and opens its own WebClient. It sets the Accept, Content-Type and
 * bearer Authorization headers through addStandardParams, downloads the body synchronously,
 * decodes it as UTF-8 and parses it with XElement. Three of the four methods route a WebException
 * through processException to get a user-facing message, and every method wraps any failure in an
 * outer Exception carrying the method name, the inner message and the stack trace. No state is
 * shared between calls, so the methods can be called in any order.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Text;
using Norbefen.ESignal.Plugin.Models;
using Norbefen.ESignal.Plugin.Common;
using Norbefen.ESignal.Plugin.Extensions;
using System.Linq;


namespace Norbefen.ESignal.Plugin.Controllers
{
    /// <summary>
    /// Class that will build and parse user requests
    /// </summary>
    public static class UserController
    {
        #region GetProfile

        /// <summary>
        /// Gets the profile from the specified connection and seetings
        /// </summary>
        /// <param name="settings">Settings.</param>
        public static NorbefenUserProfile GetUserProfile(NorbefenConnectionSettings settings)
        {

            // The address is a plain concatenation of two constants, so any separator between base
            // and path must already be part of one of them; no query string is added.
            string address = NorbefenApplicationConstants.BASE_URI + NorbefenApplicationConstants.URI_GET_USER_PROFILE;
            // Stays null until parsing has finished; every failure below throws, so a value that
            // is actually returned is never null.
            NorbefenUserProfile profile = null;
      

            try{

                // A fresh client per call means headers never carry over from earlier requests,
                // and the using block disposes it even when parsing throws.
                using (WebClient client = new WebClient())
                {
                    //Common headers
                    addStandardParams(client, settings);

                    byte[] response = null;
                    string xRequest;

                    try
                    {
                        // DownloadData performs a blocking GET and throws WebException for network
                        // failures and for non-success HTTP status codes, which the catch below
                        // turns into the user-facing message.
                        response = client.DownloadData(address);
                        // The body is decoded as UTF-8 whatever charset the server declares in its
                        // response headers.
                        xRequest = Encoding.UTF8.GetString(response);
                    }
                    catch (WebException wex)
                    {
                        // The text from processException becomes the new exception's message and
                        // the WebException its inner exception. The outer catch wraps this again,
                        // so the final message reads "Norbefen AddIn ERROR (getUserProfile): Error
                        // occured refreshing ..." followed by " :: " and the stack trace.
                        string errMessage =  processException(wex);
                        throw new Exception(errMessage, wex);
                    }
                  


                    // Writes the whole raw response text to standard output before it is parsed.
                    System.Console.WriteLine(xRequest);

                    // The root element is expected to hold name, id and zero or more account
                    // children directly. A body that is not well-formed XML makes Parse throw
                    // XmlException, which the outer catch wraps.
                    XElement content = XElement.Parse(xRequest);
                    profile = new NorbefenUserProfile();
                    // Element returns null when a child is missing, so a reply without name or id
                    // fails here with NullReferenceException rather than leaving the field empty.
                    profile.FullName = content.Element("name").Value;
                    profile.UserID = content.Element("id").Value;
                    // The list is attached before the loop fills it, so a reply with no account
                    // elements yields a profile with an empty list, not null.
                    List<Models.NorbefenAccount> accounts = new List<Models.NorbefenAccount>();
                    profile.Accounts = accounts;

                    foreach (XElement x in content.Elements("account"))
                    {
                        NorbefenAccount acc = new NorbefenAccount();
                        acc.AccountNumber = x.Element("account_number").Value;
                        acc.AccountType = x.Element("type").Value;
                        // Convert.ToBoolean accepts only "true" or "false" in any letter case;
                        // values such as "1" or "yes" throw FormatException and fail the whole
                        // call.
                        acc.IsDayTrader = Convert.ToBoolean(x.Element("day_trader").Value);
                        // option_level must be whole-number text; "2.0" throws FormatException
                        // because this value is not routed through double like the quantities
                        // elsewhere.
                        acc.OptionLevel = Convert.ToInt32(x.Element("option_level").Value);
                        acc.Status = x.Element("status").Value;
                        // Parsed with the current culture and, unlike the order and position
                        // dates, not converted to UTC.
                        acc.LastUpdated = Convert.ToDateTime(x.Element("last_update_date").Value);
                        accounts.Add(acc);
                    }
                    
                }
                  

            }catch(Exception ex){
                // Catches everything from the block above, including the exception built from
                // processException, and nests it as the inner exception; the stack trace is also
                // appended to the message text itself.
                throw new Exception("Norbefen AddIn ERROR (getUserProfile): " + ex.Message + " :: " + ex.StackTrace, ex);
            }



            return profile;
        }

        #endregion
        #region GetOrders

        /// <summary>
        /// Returns every order across all accounts as one flat list, each tagged with the
        /// account_number of the account element it came from. Only id, type, symbol, side,
        /// quantity and status are required; every other field keeps the model's default when its
        /// element is absent.
        /// </summary>
        public static List<NorbefenOrder> GetUserOrders(NorbefenConnectionSettings settings)
        {
            string address = NorbefenApplicationConstants.BASE_URI + NorbefenApplicationConstants.URI_GET_USER_ORDERS;
            // Created up front so that accounts without orders yield an empty list. On any failure
            // the partly filled list is discarded because the method throws.
            List<NorbefenOrder> orders = new List<NorbefenOrder>();

            try{
                using (WebClient client = new WebClient())
                {
                    //Common headers
                    addStandardParams(client, settings);

                    byte[] response = null;

                    try
                    {
                        // Same blocking GET and WebException translation as GetUserProfile; the
                        // body is decoded only after this try, so a failed download never reaches
                        // parsing.
                        response = client.DownloadData(address);
                    }
                    catch (WebException wex)
                    {
                        string errMessage =  processException(wex);
                        throw new Exception(errMessage, wex);
                    }
                  
                    XElement content = XElement.Parse(Encoding.UTF8.GetString(response));
                   

                    // Each account element must carry account_number and an orders child. If
                    // orders is missing, Element returns null and the Elements call throws, which
                    // fails the whole request instead of skipping that account.
                    foreach (XElement xAct in content.Elements("account"))
                    {
                        string actNum = xAct.Element("account_number").Value;
                        foreach (XElement x in xAct.Element("orders").Elements("order"))
                    {
                     
                            #region create order objects

                            NorbefenOrder order = new NorbefenOrder();

                            order.AccountNumber = actNum;
                            // The required fields are read without a null check, so an order
                            // lacking any of id, type, symbol, side, quantity or status makes the
                            // entire call throw.
                            order.Id = Convert.ToInt32(x.Element("id").Value);
                            order.OrderType = x.Element("type").Value;
                            order.Symbol = x.Element("symbol").Value;
                            order.Side = x.Element("side").Value;
                            // Quantities arrive as decimal text, so they are parsed as double with
                            // the invariant culture and then rounded by Convert.ToInt32, which
                            // rounds halves to the nearest even number: "100.0" gives 100, "2.5"
                            // gives 2 and "3.5" gives 4.
                            order.Quantity = Convert.ToInt32(Convert.ToDouble(x.Element("quantity").Value, System.Globalization.CultureInfo.InvariantCulture));
                            order.Status = x.Element("status").Value;

                            if (x.Element("duration") != null)
                            {
                                order.Duration = x.Element("duration").Value;
                            }
                            if (x.Element("price") != null)
                            {
                                
                                // InvariantCulture fixes '.' as the decimal separator, so "12.50"
                                // reads as 12.5 even on a machine whose culture uses a comma.
                                order.Price = Convert.ToDouble(x.Element("price").Value, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            if (x.Element("avg_fill_price") != null)
                            {
                                order.AverageFillPrice = Convert.ToDouble(x.Element("avg_fill_price").Value, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            if (x.Element("exec_quantity") != null)
                            {
                                order.QuantityExecuted = Convert.ToInt32(Convert.ToDouble(x.Element("exec_quantity").Value, System.Globalization.CultureInfo.InvariantCulture));
                            }

                            if (x.Element("last_fill_price") != null)
                            {
                                order.PriceLast= Convert.ToDouble(x.Element("last_fill_price").Value, System.Globalization.CultureInfo.InvariantCulture);
                            }

                            if (x.Element("last_fill_quantity") != null)
                            {
                                order.QuantityLast = Convert.ToInt32(Convert.ToDouble(x.Element("last_fill_quantity").Value, System.Globalization.CultureInfo.InvariantCulture));
                            }

                            if (x.Element("remaining_quantity") != null)
                            {
                                order.QuantityRemaining = Convert.ToInt32(Convert.ToDouble(x.Element("remaining_quantity").Value, System.Globalization.CultureInfo.InvariantCulture));
                            }
                            if (x.Element("stop_price") != null)
                            {
                                order.StopPrice = Convert.ToDouble(x.Element("stop_price").Value, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            if (x.Element("strategy") != null)
                            {
                                order.Strategy = x.Element("strategy").Value;
                            }
                            if (x.Element("class") != null)
                            {
                                order.OrderClass = x.Element("class").Value;
                            }
                            if (x.Element("num_legs") != null)
                            {
                                // num_legs is converted straight to int, so unlike the quantities
                                // it must not contain a decimal point.
                                order.NumberOfLegs = Convert.ToInt32(x.Element("num_legs").Value);
                            }
                            if (x.Element("option_symbol") != null)
                            {
                                order.OptionSymbol = x.Element("option_symbol").Value;
                            }
                            if (x.Element("create_date") != null)
                            {
                                // create_date is parsed twice, and OrderTime and CreatedDate get
                                // the same value. ToUniversalTime treats a parsed value without an
                                // offset as local time, so 10:00 on a machine at UTC+1 becomes
                                // 09:00 UTC.
                                order.OrderTime = Convert.ToDateTime(x.Element("create_date").Value).ToUniversalTime();
                                order.CreatedDate = Convert.ToDateTime(x.Element("create_date").Value).ToUniversalTime();
                            }
                            if (x.Element("transaction_date") != null)
                            {
                                // Converted to UTC in the same way as create_date.
                                order.TransactionDate = Convert.ToDateTime(x.Element("transaction_date").Value).ToUniversalTime();
                            }

                            #endregion

                          
                            // Legs are collected per order, and unlike the order itself no leg
                            // field is required; a leg element with no children still adds a leg
                            // with default values.
                            List<OptionLeg> legs = new List<OptionLeg>();

                            // Only direct leg children of the order element are read. Here the
                            // type element fills OptionType, whereas on the order the same element
                            // name fills OrderType.
                            foreach (XElement y in x.Elements("leg"))
                            {
                                OptionLeg leg = new OptionLeg();
                                if (y.Element("type") != null)
                                {
                                    leg.OptionType = y.Element("type").Value;
                                }
                                if (y.Element("symbol") != null)
                                {
                                              leg.PrimarySymbol = y.Element("symbol").Value;
                                }
                                if (y.Element("side") != null)
                                {
                                    leg.Side = y.Element("side").Value;
                                }
                                if (y.Element("quantity") != null)
                                {
                                    // Same double-then-round conversion as the order quantities,
                                    // so "1.0" gives 1.
                                    leg.Quantity = Convert.ToInt32(Convert.ToDouble(y.Element("quantity").Value, System.Globalization.CultureInfo.InvariantCulture));
                                }
                                if (y.Element("status") != null)
                                {
                                    leg.Status = y.Element("status").Value;
                                }
                                if (y.Element("duration") != null)
                                {
                                    leg.Duration = y.Element("duration").Value;
                                }
                                if (y.Element("price") != null)
                                {
                                    leg.Price = Convert.ToDouble(y.Element("price").Value, System.Globalization.CultureInfo.InvariantCulture);
                                }
                                if (y.Element("avg_fill_price") != null)
                                {
                                    leg.AverageFillPrice = Convert.ToDouble(y.Element("avg_fill_price").Value, System.Globalization.CultureInfo.InvariantCulture);
                                }
                                if (y.Element("exec_quantity") != null)
                                {
                                    leg.QuantityExecuted = Convert.ToInt32(Convert.ToDouble(y.Element("exec_quantity").Value, System.Globalization.CultureInfo.InvariantCulture));
                                }

                                if (y.Element("last_fill_price") != null)
                                {
                                    leg.PriceLast = Convert.ToDouble(y.Element("last_fill_price").Value, System.Globalization.CultureInfo.InvariantCulture);
                                }

                                if (y.Element("last_fill_quantity") != null)
                                {
                                    leg.QuantityLast = Convert.ToInt32(Convert.ToDouble(y.Element("last_fill_quantity").Value, System.Globalization.CultureInfo.InvariantCulture));
                                }

                                if (y.Element("remaining_quantity") != null)
                                {
                                    leg.QuantityRemaining = Convert.ToInt32(Convert.ToDouble(y.Element("remaining_quantity").Value, System.Globalization.CultureInfo.InvariantCulture));
                                }
                                if (y.Element("stop_price") != null)
                                {
                                    leg.StopPrice = Convert.ToDouble(y.Element("stop_price").Value, System.Globalization.CultureInfo.InvariantCulture);
                                }
                                if (y.Element("num_legs") != null)
                                {
                                    // Converted straight to int, so decimal text throws
                                    // FormatException.
                                    leg.NumberOfLegs = Convert.ToInt32(y.Element("num_legs").Value);
                                }
                                if (y.Element("option_symbol") != null)
                                {
                                    leg.OptionSymbol = y.Element("option_symbol").Value;
                                }
                                legs.Add(leg);
                            }

                            // OptionLegs is assigned only when at least one leg element exists.
                            // Otherwise it keeps whatever value the new NorbefenOrder already has.
                            if (legs != null && legs.Count > 0)
                            {
                                order.OptionLegs = legs;
                            }

                            // Added only after its legs are attached, so the list holds complete
                            // orders in document order: accounts in turn, then the orders within
                            // each account.
                            orders.Add(order);
                        }
                    }

                }


            }catch(Exception ex){
                throw new Exception("Norbefen AddIn ERROR (GetUserOrders): " + ex.Message + " :: " + ex.StackTrace, ex);
            }

            return orders;

        }//GetOrders
        #endregion
        #region GetPositions


        /// <summary>
        /// Flattens the positions of all accounts into one list, tagging each with its account
        /// number. Every position field is optional, so a position element with no children still
        /// produces an entry with default values.
        /// </summary>
        public static List<NorbefenPosition> GetUserPositions(NorbefenConnectionSettings settings)
        {


            string address = NorbefenApplicationConstants.BASE_URI + NorbefenApplicationConstants.URI_GET_USER_POSITIONS;
            List<NorbefenPosition> postions = new List<NorbefenPosition> ();
            


           try{
                using (WebClient client = new WebClient())
                {

                    //Common headers
                    addStandardParams(client, settings);
         
                    byte[] response = null;

                    try
                    {
                        // Download failures are translated through processException exactly as in
                        // the profile and order methods.
                        response = client.DownloadData(address);
                    }
                    catch (WebException wex)
                    {
                        string errMessage =  processException(wex);
                        throw new Exception(errMessage, wex);
                    }
                  

                    XElement content = XElement.Parse(Encoding.UTF8.GetString(response));
                    
                    foreach (XElement xPos in content.Elements("account"))
                    {

                        string accountNumber = xPos.Element("account_number").Value;
                        // A missing positions child throws here and fails the entire call, as with
                        // orders.
                        foreach (XElement x in xPos.Element("positions").Elements("position"))
                        {
                            NorbefenPosition pos = new NorbefenPosition();

                            pos.AccountNumber = accountNumber;

                            if (x.Element("id") != null)
                            {
                                // id is parsed as a plain int, so decimal text throws.
                                pos.Id = Convert.ToInt32(x.Element("id").Value);
                            }
                            if (x.Element("cost_basis") != null)
                            {
                                pos.CostBasis = Convert.ToDouble(x.Element("cost_basis").Value, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            if (x.Element("quantity") != null)
                            {
                                // Rounded via double like the order quantities: "10.0" gives 10,
                                // and a fractional count such as "0.5" gives 0 under
                                // round-half-to-even.
                                pos.Quantity = Convert.ToInt32(Convert.ToDouble(x.Element("quantity").Value, System.Globalization.CultureInfo.InvariantCulture));
                            }
                            if (x.Element("symbol") != null)
                            {
                                pos.Symbol = x.Element("symbol").Value;
                            }
                            if (x.Element("date_acquired") != null)
                            {
                                // Converted to UTC like the order dates, treating text without an
                                // offset as local time.
                                pos.DateAcquired = Convert.ToDateTime(x.Element("date_acquired").Value).ToUniversalTime();
                            }

                            postions.Add(pos);
                        }
                    }

                }

            }catch(Exception ex){
                // Wraps every failure, including the processException result and XML or conversion
                // errors, with the method name and stack trace.
                throw new Exception("Norbefen AddIn ERROR (GetUserPositions): " + ex.Message + " :: " + ex.StackTrace, ex);
            }

            return postions;
        }//getPositions

        #endregion
        #region GetBalances

        /// <summary>
        /// Produces one balance per account element. It has no inner WebException handler, so a
        /// failed download reaches the outer catch with the WebException's own message instead of
        /// the processException text.
        /// </summary>
        public static List<NorbefenBalance> GetUserBalances(NorbefenConnectionSettings settings){


            string address = NorbefenApplicationConstants.BASE_URI + NorbefenApplicationConstants.URI_GET_USER_BALANCES;
            List<NorbefenBalance> balances = new List<NorbefenBalance>();

            try{

                using (WebClient client = new WebClient())
                {
                    //Common headers
                    addStandardParams(client, settings);
         
                    // Not wrapped in its own try, so any WebException goes straight to the outer
                    // catch.
                    byte[] response = client.DownloadData(address);


					XElement content = XElement.Parse(Encoding.UTF8.GetString(response));

                    foreach (XElement xBal in content.Elements("account"))
                    {

                        string accountNumber = xBal.Element("account_number").Value;

                        // x is the balances child; if it is missing, the first field read below
                        // throws NullReferenceException.
                        XElement x = xBal.Element("balances");

                        NorbefenBalance bal = new NorbefenBalance();

                        bal.AccountNumber = accountNumber;
                        // The fields from account_type through total_cash are mandatory. Each is
                        // read without a null check, so a single missing element fails the whole
                        // call for every account.
                        bal.AccountType = x.Element("account_type").Value;
                        // All monetary values use the invariant culture, so "-15.25" parses as
                        // -15.25 whatever the machine's locale.
                        bal.ClosedProfitAndLoss = Convert.ToDouble(x.Element("close_pl").Value, System.Globalization.CultureInfo.InvariantCulture);
                        bal.CurrentOptionRequirement = Convert.ToDouble(x.Element("current_requirement").Value, System.Globalization.CultureInfo.InvariantCulture);
                        bal.EquityValue = Convert.ToDouble(x.Element("equity").Value, System.Globalization.CultureInfo.InvariantCulture);
                        bal.LongMarketValue = Convert.ToDouble(x.Element("long_market_value").Value, System.Globalization.CultureInfo.InvariantCulture);
                        bal.MarketValue = Convert.ToDouble(x.Element("market_value").Value, System.Globalization.CultureInfo.InvariantCulture);
                        bal.OpenProfitAndLoss = Convert.ToDouble(x.Element("open_pl").Value, System.Globalization.CultureInfo.InvariantCulture);
                        bal.OptionLongValue = Convert.ToDouble(x.Element("option_long_value").Value, System.Globalization.CultureInfo.InvariantCulture);
                        bal.OptionRequirement = Convert.ToDouble(x.Element("option_requirement").Value, System.Globalization.CultureInfo.InvariantCulture);
                        bal.OptionShortValue = Convert.ToDouble(x.Element("option_short_value").Value, System.Globalization.CultureInfo.InvariantCulture);
                        bal.ShortMarketValue = Convert.ToDouble(x.Element("short_market_value").Value, System.Globalization.CultureInfo.InvariantCulture);
                        bal.StockLongValue = Convert.ToDouble(x.Element("stock_long_value").Value, System.Globalization.CultureInfo.InvariantCulture);
                        bal.TotalEquity = Convert.ToDouble(x.Element("total_equity").Value, System.Globalization.CultureInfo.InvariantCulture);
                        bal.UnclearedFunds = Convert.ToDouble(x.Element("uncleared_funds").Value, System.Globalization.CultureInfo.InvariantCulture);
                        bal.TotalCash = Convert.ToDouble(x.Element("total_cash").Value, System.Globalization.CultureInfo.InvariantCulture);

                        // The cash, margin and pdt groups are optional, and so is each field
                        // inside them; a missing group or field leaves the model's default in
                        // place.
                        XElement cash = x.Element("cash");
                        if (cash != null)
                        {
                            if (cash.Element("cash_available") != null)
                            {
                                bal.CashAvailable = Convert.ToDouble(cash.Element("cash_available").Value, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            if (cash.Element("prev_day_cash_available") != null)
                            {
                                bal.PrevDayCashAvailable = Convert.ToDouble(cash.Element("prev_day_cash_available").Value, System.Globalization.CultureInfo.InvariantCulture);
                            }
                        }
                            

                        XElement margin = x.Element("margin");
                        if (margin != null)
                        {
                            if (margin.Element("fed_call") != null)
                            {
                                // Parsed as int, so fed_call must be whole-number text; "0.00"
                                // throws FormatException.
                                bal.FedCall = Convert.ToInt32(margin.Element("fed_call").Value);
                            }
                            if (margin.Element("maintenance_call") != null)
                            {
                                bal.MaintenanceCall = Convert.ToInt32(margin.Element("maintenance_call").Value);
                            }
                            if (margin.Element("option_buying_power") != null)
                            {
                                bal.OptionBuyingPower = Convert.ToDouble(margin.Element("option_buying_power").Value, System.Globalization.CultureInfo.InvariantCulture);
                            }

                            if (margin.Element("stock_buying_power") != null)
                            {
                                bal.StockBuyingPower = Convert.ToDouble(margin.Element("stock_buying_power").Value, System.Globalization.CultureInfo.InvariantCulture);
                            }

                            if (margin.Element("stock_short_value") != null)
                            {
                                bal.StockShortValue = Convert.ToDouble(margin.Element("stock_short_value").Value, System.Globalization.CultureInfo.InvariantCulture);
                            }

                            if (margin.Element("sweep") != null)
                            {
                                // sweep is parsed as int, unlike the buying-power values beside
                                // it, which are doubles.
                                bal.Sweep = Convert.ToInt32(margin.Element("sweep").Value);
                            }
                        }

                        // pdt is read after margin, so where both groups supply fed_call,
                        // maintenance_call, option_buying_power, stock_buying_power or
                        // stock_short_value, the pdt value overwrites the margin value.
                        XElement pdt = x.Element("pdt");
                        if (pdt != null)
                        {
                            if (pdt.Element("day_trade_buying_power") != null)
                            {
                                // PDTBuyingPower is first set from day_trade_buying_power and then
                                // replaced by buying_power when that element is also present, so
                                // buying_power wins when both exist.
                                bal.PDTBuyingPower = Convert.ToDouble(pdt.Element("day_trade_buying_power").Value, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            if (pdt.Element("fed_call") != null)
                            {
                                bal.FedCall = Convert.ToInt32(pdt.Element("fed_call").Value);
                            }
                            if (pdt.Element("maintenance_call") != null)
                            {
                                bal.MaintenanceCall = Convert.ToInt32(pdt.Element("maintenance_call").Value);
                            }
                            if (pdt.Element("maintenance_call_previous") != null)
                            {
                                // Whole-number text only, like the other call fields.
                                bal.PreviousMaintenanceCall= Convert.ToInt32(pdt.Element("maintenance_call_previous").Value);
                            }
                            if (pdt.Element("buying_power") != null)
                            {
                                bal.PDTBuyingPower = Convert.ToDouble(pdt.Element("buying_power").Value, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            if (pdt.Element("sma") != null)
                            {
                                bal.SMA = Convert.ToDouble(pdt.Element("sma").Value, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            if (pdt.Element("sma_change") != null)
                            {
                                bal.SMAChange = Convert.ToDouble(pdt.Element("sma_change").Value, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            if (pdt.Element("sma_or_call_previous") != null)
                            {
                                // sma_or_call_previous is converted to int, while sma and
                                // sma_change are read as doubles.
                                bal.SMACallPrevious = Convert.ToInt32(pdt.Element("sma_or_call_previous").Value);
                            }
                            if (pdt.Element("option_buying_power") != null)
                            {
                                bal.OptionBuyingPower = Convert.ToDouble(pdt.Element("option_buying_power").Value, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            if (pdt.Element("stock_buying_power") != null)
                            {
                                bal.StockBuyingPower = Convert.ToDouble(pdt.Element("stock_buying_power").Value, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            if (pdt.Element("stock_short_value") != null)
                            {
                                bal.StockShortValue = Convert.ToDouble(pdt.Element("stock_short_value").Value, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            
                        }

                        // Each account element yields exactly one balance, in document order.
                        balances.Add(bal);

                     }
                    

                }

            }catch(Exception ex){
                // Wraps every failure, including a raw WebException, with the method name, inner
                // message and stack trace.
                throw new Exception("Norbefen AddIn ERROR (GetUserBalances): " + ex.Message + " :: " + ex.StackTrace, ex);
            }
            return balances;
        }//GetBalances


        #endregion
        #region Helpers


        /// <summary>
        /// Adds the three headers each request needs. WebClient.Headers belongs to the client
        /// instance, so this must run on each new client before DownloadData. A null settings
        /// throws NullReferenceException here, which the caller's outer catch wraps.
        /// </summary>
        static void addStandardParams(WebClient client, NorbefenConnectionSettings settings)
        {

            //Request the XML Format.
            string authHeader = "Bearer " + settings.AccessToken;
            // Asks for XML so the body can go straight to XElement.Parse; a reply in another
            // format would fail parsing and be reported through the outer catch.
            client.Headers.Add(HttpRequestHeader.Accept, "application/xml");
            client.Headers.Add(HttpRequestHeader.ContentType, "application/x-www-form-urlencoded");
            // The access token is placed after the "Bearer " prefix as it stands, with no encoding
            // or validation.
            client.Headers.Add(HttpRequestHeader.Authorization, authHeader);

        }

        /// <summary>
        /// Builds a fixed user-facing notice followed by the WebException's own message. The HTTP
        /// status code and any response body are not read, so the caller only sees the exception's
        /// message text.
        /// </summary>
        static string processException(WebException wex)
        {
            return "Error occured refreshing account data. However you can continue to use the application normally.\n" + wex.Message;
        }
        #endregion

    }//class
    
}

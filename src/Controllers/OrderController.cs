/*
 * Creates, changes, cancels and reads orders on the brokerage service, each call through its own
 * WebClient with bearer-token headers and an XML reply. CreateOrder posts form fields built from a
 * NorbefenOrder and writes the returned id and a status back into that same object. ChangeOrder
 * first reads the stored order with GetOrder; a quantity difference turns the change into
 * CancelOrder followed by CreateOrder, otherwise it sends a PUT with the type, duration and price
 * fields. CancelOrder and the single-argument GetOrder find the account number by scanning
 * UserController.GetUserOrders before building their account-specific URLs. Error elements in a
 * reply become an OrderActionFailedException.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Norbefen.ESignal.Plugin.Exceptions;
using Norbefen.ESignal.Plugin.Common;
using Norbefen.ESignal.Plugin.Extensions;
using Norbefen.ESignal.Plugin.Models;


namespace Norbefen.ESignal.Plugin.Controllers
{
    /// <summary>
    /// Static Class to encapsulate order functions
    /// </summary>
    public static class OrderController
    {
        /// <summary>
        /// Creates order with given parameters. This function supports all types of orders equity, multileg and option.
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public static NorbefenOrder CreateOrder(NorbefenOrder order, NorbefenConnectionSettings settings)
        {

            // The account number fills the {account_id} placeholder of the URL template; for
            // example account "A1" replaces each {account_id} occurrence with A1.
            string urlOrder = (NorbefenApplicationConstants.BASE_URI + NorbefenApplicationConstants.URI_CREATE_ORDER).Replace("{account_id}", Convert.ToString(order.AccountNumber));

            using (WebClient client = new WebClient())
            {
                addStandardParams(client, settings);

                try
                {
                    // Defaults are written into the caller's order object, so after the call
                    // OrderClass and Duration hold "equity" and "day" when they were null.
                    if (order.OrderClass == null)
                        order.OrderClass = "equity";

                    if (order.Duration == null)
                        order.Duration = "day";

                    // CreatedDate is stamped in UTC before the request, so it is set even when the
                    // request later fails.
                    order.CreatedDate = DateTime.Now.ToUniversalTime();

                    NameValueCollection arguments = new NameValueCollection();

                    // class, symbol and duration are sent for every order class, multileg
                    // included.
                    arguments.Add("class", order.OrderClass);
                    arguments.Add("symbol", order.Symbol);
                    arguments.Add("duration", order.Duration);
                    

                    // class multileg doesn't require information about side and quantity
                    if (!order.OrderClass.Equals("multileg"))
                    {
                        // The multileg test above is a case-sensitive ordinal match, so "Multileg"
                        // is treated as single-leg here and sends side and quantity.
                        arguments.Add("side", order.Side);
                        arguments.Add("quantity", Convert.ToString(order.Quantity));
                    }

                    arguments.Add("type", order.OrderType);
                    // Price and stop are sent only when positive; zero or negative values leave
                    // the field out of the request.
                    if (order.Price > 0)
                       arguments.Add("price", Convert.ToString(order.Price, CultureInfo.InvariantCulture));

                    if (order.StopPrice > 0)  
                        arguments.Add("stop", Convert.ToString(order.StopPrice, CultureInfo.InvariantCulture));   

                    // Unlike the multileg tests, this comparison ignores case, so "Option" also
                    // sends option_symbol.
                    if (order.OrderClass.Equals("option", StringComparison.OrdinalIgnoreCase))
                    {
                        arguments.Add("option_symbol", order.OptionSymbol);
                    }

                    if (order.OrderClass.Equals("multileg"))
                    {
                        int i = 0;
                        // OptionLegs must be non-null for a multileg order, or the foreach throws
                        // NullReferenceException. Legs are numbered from zero in list order: two
                        // legs give option_symbol[0], side[0], quantity[0] and then the same keys
                        // with [1].
                        foreach (OptionLeg leg in order.OptionLegs)
                        {
                            string legPostFix = "[" + i + "]";
                            arguments.Add("option_symbol" + legPostFix, leg.OptionSymbol);
                            arguments.Add("side" + legPostFix, leg.Side);
                            arguments.Add("quantity" + legPostFix, Convert.ToString(leg.Quantity));
                            i++;
                        }
                    }

                    // UploadValues form-encodes the fields and throws WebException on an HTTP
                    // error status, which skips the status and error handling below.
                    byte[] responseBytes = client.UploadValues(urlOrder, "POST", arguments);

                    // The reply is decoded as UTF-8 and parsed; malformed XML throws XmlException
                    // out of CreateOrder.
                    XElement xmlQuoteResult = XElement.Parse(Encoding.UTF8.GetString(responseBytes));

                    // Check if error has occured
                    bool isError = false;
                    // Only a status element equal to OK, in any case, sets the id and marks the
                    // order submitted; a missing id element throws, and so does an id outside
                    // Int32 range.
                    if (xmlQuoteResult.Element("status") != null && xmlQuoteResult.Element("status").Value.Equals("OK", StringComparison.OrdinalIgnoreCase))
                    {
                        order.Id = Convert.ToInt32(xmlQuoteResult.Element("id").Value);
                        order.Status = "submitted";
                    }

                    string errorText = "";
                    // Every error element is appended with a trailing space, so errors "a" and "b"
                    // give "a b ". A reply with neither an OK status nor errors returns the order
                    // with its Status unchanged.
                    foreach (XElement xml in xmlQuoteResult.Elements("error"))
                    {
                        isError = true;
                        errorText += xml.Value;
                        errorText += " ";
                    }

                    if (isError)
                    {
                        // Status is set to FAILED on the caller's object before throwing, so the
                        // caller still sees it after catching the exception.
                        order.Status = "FAILED";
                        throw new OrderActionFailedException(errorText);
                    }
                }
                catch (Exception ex)
                {
                    String msg = "Norbefen AddIn ERROR (createOrder): " + ex.Message + ex.StackTrace;
                    throw ex;
                }
            }
            return order;
        }

        /// <summary>
        /// Changes the parameters of a given order. Calls cancel and create order under the hood if the change is for quantity
        /// </summary>
        /// <param name="order"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static NorbefenOrder ChangeOrder(NorbefenOrder order, NorbefenConnectionSettings settings)
        {
            // check if the quantity changes. If so, we have to cancel the order and re-enter
            NorbefenOrder previousOrder = GetOrder(order.Id, order.AccountNumber, settings);
            // Every change costs an extra GetOrder request. When quantities differ the PUT below
            // is skipped entirely; on an OK reply CreateOrder overwrites order.Id with the new
            // order's id and resets CreatedDate.
            if (previousOrder.Quantity != order.Quantity)
            {
                // CancelOrder returns true or throws; its exceptions propagate out of ChangeOrder
                // unchanged, and then no new order is created.
                bool cancelResult = CancelOrder(order.Id, settings);
                if (cancelResult)
                {
                    return CreateOrder(order, settings);
                }
                else
                {
                    throw new OrderActionFailedException("Unable to change quantity of the order! Cancel of the previous order failed.");
                }
            }

            // Both placeholders are filled: {account_id} from order.AccountNumber and {id} from
            // order.Id.
            string urlOrder = (NorbefenApplicationConstants.BASE_URI + NorbefenApplicationConstants.URI_CHANGE_ORDER).Replace("{account_id}", Convert.ToString(order.AccountNumber));
            urlOrder = urlOrder.Replace("{id}", Convert.ToString(order.Id));

            using (WebClient client = new WebClient())
            {
                addStandardParams(client, settings);

                try
                {

                    NameValueCollection arguments = new NameValueCollection();

                    // Duration is lower-cased before sending, and a null duration falls back to
                    // day as in CreateOrder, but here the default is not written back to the
                    // order.
                    if (order.Duration != null)
                        arguments.Add("duration", order.Duration.ToLower());
                    else
                        arguments.Add("duration", "day");

                    // OrderType is required here: a null type throws NullReferenceException inside
                    // the try.
                    arguments.Add("type", order.OrderType.ToLower());

                    // Only a limit order sends price and only a stop order sends stop, compared
                    // ignoring case; any other type sends neither, and the price is sent even when
                    // it is zero.
                    if ("limit".Equals(order.OrderType, StringComparison.OrdinalIgnoreCase))
                        arguments.Add("price", Convert.ToString(order.Price, CultureInfo.InvariantCulture));

                    if ("stop".Equals(order.OrderType, StringComparison.OrdinalIgnoreCase))
                        arguments.Add("stop", Convert.ToString(order.StopPrice, CultureInfo.InvariantCulture));

                
                    // The same form body goes out as a PUT; an HTTP error status throws
                    // WebException before the reply checks.
                    byte[] responseBytes = client.UploadValues(urlOrder, "PUT", arguments);

                    XElement xmlQuoteResult = XElement.Parse(Encoding.UTF8.GetString(responseBytes));
                    
                    bool isError = false;
                    // An OK status marks the order submitted; unlike CreateOrder no id is read, so
                    // order.Id keeps its value.
                    if (xmlQuoteResult.Element("status") != null && xmlQuoteResult.Element("status").Value.Equals("OK", StringComparison.OrdinalIgnoreCase))
                    {
                        order.Status = "submitted";
                    }

                    string errorText = "";
                    foreach (XElement xml in xmlQuoteResult.Elements("error"))
                    {
                        isError = true;
                        errorText += xml.Value;
                        errorText += " ";
                    }

                    if (isError)
                    {
                        order.Status = "FAILED";
                        throw new OrderActionFailedException(errorText);
                    }
                    // Returns the caller's own object, updated in place.
                    return order;
                }
                catch (Exception ex)
                {
                    String msg = "Norbefen AddIn ERROR (ChangeOrder): " + ex.Message + ex.StackTrace;
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Cancels the order with given ID. If the order with given ID doesn't exist user receives an error
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static bool CancelOrder(long orderId, NorbefenConnectionSettings settings)
        {
            string urlOrder = NorbefenApplicationConstants.BASE_URI + NorbefenApplicationConstants.URI_CANCEL_ORDER;
            string userAccountNumber = null;
            // first of all we have to get an account ID for the order.

            try
            {
                // The account number is found by scanning all of the user's orders for a matching
                // Id; the first match wins, and its AccountNumber fills the URL.
                List<NorbefenOrder> userOrders = UserController.GetUserOrders(settings);
                foreach (NorbefenOrder userOrder in userOrders)
                {
                    if (userOrder.Id == orderId)
                    {
                        userAccountNumber = userOrder.AccountNumber;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                String msg = "Norbefen AddIn ERROR (CancelOrder): " + ex.Message;
                throw ex;
            }

            // No match, or a match with an empty account number, ends the cancel before any DELETE
            // is sent.
            if (String.IsNullOrEmpty(userAccountNumber))
            {
                throw new OrderActionFailedException("Unable to cancel order " + orderId + ". Order does not exists or not associated with your account");
            }


            urlOrder = urlOrder.Replace("{account_id}", Convert.ToString(userAccountNumber));
            urlOrder = urlOrder.Replace("{id}", Convert.ToString(orderId));

            using (WebClient client = new WebClient())
            {
                // Headers are set here rather than through addStandardParams, leaving out
                // Content-Type because the DELETE carries an empty body.
                var authHeader = "Bearer " + settings.AccessToken;
                client.Headers.Add(HttpRequestHeader.Accept, "application/xml");
                client.Headers.Add(HttpRequestHeader.Authorization, authHeader);
                client.Headers.Add(HttpRequestHeader.UserAgent, "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");
                try
                {
                    
                    NameValueCollection arguments = new NameValueCollection();
                    // UploadData sends the DELETE with a zero-length body; an HTTP error status
                    // throws WebException.
                    byte[] responseBytes = client.UploadData(urlOrder, "DELETE", new byte[] { });

                    XElement result = XElement.Parse(Encoding.UTF8.GetString(responseBytes));

                    // Check if error has occured
                    bool cancelResult = true;
                    string error = "";
                    // Any error element makes the cancel throw with the joined texts; a reply with
                    // no error elements counts as success even without a status element.
                    foreach (XElement xml in result.Elements("error"))
                    {
                        cancelResult = false;
                        error += xml.Value;
                        error += " ";
                    }

                    if (!cancelResult)
                    {
                        throw new OrderActionFailedException(error);
                    }

                    // Only reached when no error element was found, so the returned value is
                    // always true.
                    return cancelResult;
                }
                catch (Exception ex)
                {
                    String msg = "Norbefen AddIn ERROR (Cancel Order): " + ex.Message + ex.StackTrace;
                    throw ex;
                }
            }
        }
        
        /// <summary>
        /// Gets the order for a given account with given orderID.
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="accountNumber"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static NorbefenOrder GetOrder(long orderID, string accountNumber, NorbefenConnectionSettings settings)
        {
            string urlOrder = NorbefenApplicationConstants.BASE_URI + NorbefenApplicationConstants.URI_GET_ORDER;
            NorbefenOrder order = null;
            try
            {
                // Replace parameters
                string path = urlOrder.Replace("{account_id}", Convert.ToString(accountNumber));
                // Example: account "A1" and id 42 fill both placeholders, so the path names that
                // account and that order.
                path = path.Replace("{id}", Convert.ToString(orderID));

                using (WebClient client = new WebClient())
                {
                    addStandardParams(client, settings);

                
                    // Call account
                    byte[] resultOrder = client.DownloadData(path);

                    // The reply root holds the order's fields as direct child elements.
                    XElement xmlOrderResult = XElement.Parse(Encoding.UTF8.GetString(resultOrder));

                    order = new NorbefenOrder();

                    // AccountNumber comes from the argument, not from the reply.
                    order.AccountNumber = accountNumber;
                    // id, type, symbol, side, quantity, status, duration, avg_fill_price,
                    // exec_quantity, last_fill_price, last_fill_quantity, remaining_quantity and
                    // class are read without null checks, so a reply missing any of them throws
                    // NullReferenceException.
                    order.Id = Convert.ToInt32(xmlOrderResult.Element("id").Value);
                    order.OrderType = xmlOrderResult.Element("type").Value;
                    order.Symbol = xmlOrderResult.Element("symbol").Value;
                    order.Side = xmlOrderResult.Element("side").Value;
                    // Quantities arrive as decimals and pass through double: "10.0" becomes 10,
                    // and a fractional value rounds to the nearest integer with ties to even, so
                    // 2.5 becomes 2.
                    order.Quantity = Convert.ToInt32(Convert.ToDouble(xmlOrderResult.Element("quantity").Value, CultureInfo.InvariantCulture));
                    order.Status = xmlOrderResult.Element("status").Value;
                    order.Duration = xmlOrderResult.Element("duration").Value;
                    // price, stop_price, strategy, num_legs and option_symbol are optional; when
                    // absent the object's default stays in place.
                    if (xmlOrderResult.Element("price") != null)
                      order.Price = Convert.ToDouble(xmlOrderResult.Element("price").Value, CultureInfo.InvariantCulture);

                    order.AverageFillPrice = Convert.ToDouble(xmlOrderResult.Element("avg_fill_price").Value, CultureInfo.InvariantCulture);
                    order.QuantityExecuted = Convert.ToInt32(Convert.ToDouble(xmlOrderResult.Element("exec_quantity").Value, CultureInfo.InvariantCulture));
                    order.PriceLast = Convert.ToDouble(xmlOrderResult.Element("last_fill_price").Value, CultureInfo.InvariantCulture);
                    order.QuantityLast = Convert.ToInt32(Convert.ToDouble(xmlOrderResult.Element("last_fill_quantity").Value, CultureInfo.InvariantCulture));
                    order.QuantityRemaining = Convert.ToInt32(Convert.ToDouble(xmlOrderResult.Element("remaining_quantity").Value, CultureInfo.InvariantCulture));

                    if (xmlOrderResult.Element("stop_price") != null)
                        order.StopPrice = Convert.ToDouble(xmlOrderResult.Element("stop_price").Value, CultureInfo.InvariantCulture);
                    
                    if (xmlOrderResult.Element("strategy") != null)
                       order.Strategy = xmlOrderResult.Element("strategy").Value;

                    order.OrderClass = xmlOrderResult.Element("class").Value;

                    if (xmlOrderResult.Element("num_legs") != null)
                        order.NumberOfLegs = Convert.ToInt32(xmlOrderResult.Element("num_legs").Value);

                    if (xmlOrderResult.Element("option_symbol") != null)
                    {
                        order.OptionSymbol = xmlOrderResult.Element("option_symbol").Value;
                    }

                    if (xmlOrderResult.Element("create_date") != null)
                    {
                        // create_date is parsed with the current culture; a value without an
                        // offset is treated as local time by ToUniversalTime. OrderTime and
                        // CreatedDate receive the same value.
                        order.OrderTime = Convert.ToDateTime(xmlOrderResult.Element("create_date").Value).ToUniversalTime();
                        order.CreatedDate = Convert.ToDateTime(xmlOrderResult.Element("create_date").Value).ToUniversalTime();
                    }

                    // transaction_date follows the same parsing and UTC conversion as create_date.
                    if (xmlOrderResult.Element("transaction_date") != null)
                          order.TransactionDate = Convert.ToDateTime(xmlOrderResult.Element("transaction_date").Value).ToUniversalTime();

                    // A leg is built for every leg element, with each leg field optional; an order
                    // without leg elements gets an empty list, never null.
                    List<OptionLeg> legs = new List<OptionLeg>();
                    foreach (XElement xmlLeg in xmlOrderResult.Elements("leg"))
                    {
                        OptionLeg leg = new OptionLeg();
                        
                        // In a leg, type goes to OptionType and symbol to PrimarySymbol, whereas
                        // at order level the same element names fill OrderType and Symbol.
                        if (xmlLeg.Element("type") != null)
                            leg.OptionType = xmlLeg.Element("type").Value;

                        if (xmlLeg.Element("symbol") != null)
                            leg.PrimarySymbol = xmlLeg.Element("symbol").Value;

                        if (xmlLeg.Element("side") != null)
                          leg.Side = xmlLeg.Element("side").Value;

                        if (xmlLeg.Element("quantity") != null)
                          leg.Quantity = Convert.ToInt32(Convert.ToDouble(xmlLeg.Element("quantity").Value, CultureInfo.InvariantCulture));

                        if (xmlLeg.Element("status") != null)
                          leg.Status = xmlLeg.Element("status").Value;

                        if (xmlLeg.Element("duration") != null)
                            leg.Duration = xmlLeg.Element("duration").Value;

                        if (xmlLeg.Element("price") != null)
                          leg.Price = Convert.ToDouble(xmlLeg.Element("price").Value, CultureInfo.InvariantCulture); ;

                        if (xmlLeg.Element("avg_fill_price") != null)
                          leg.AverageFillPrice = Convert.ToDouble(xmlLeg.Element("avg_fill_price").Value, CultureInfo.InvariantCulture);

                        if (xmlLeg.Element("exec_quantity") != null)
                          leg.QuantityExecuted = Convert.ToInt32(Convert.ToDouble(xmlLeg.Element("exec_quantity").Value, CultureInfo.InvariantCulture));

                        if (xmlLeg.Element("last_fill_price") != null)
                          leg.PriceLast = Convert.ToDouble(xmlLeg.Element("last_fill_price").Value, CultureInfo.InvariantCulture);

                        if (xmlLeg.Element("last_fill_quantity") != null)
                          leg.QuantityLast = Convert.ToInt32(Convert.ToDouble(xmlLeg.Element("last_fill_quantity").Value, CultureInfo.InvariantCulture));

                        if (xmlLeg.Element("remaining_quantity") != null)
                          leg.QuantityRemaining = Convert.ToInt32(Convert.ToDouble(xmlLeg.Element("remaining_quantity").Value, CultureInfo.InvariantCulture));

                        if (xmlLeg.Element("stop_price") != null)
                          leg.StopPrice = Convert.ToDouble(xmlLeg.Element("stop_price").Value, CultureInfo.InvariantCulture);

                        if (xmlLeg.Element("num_legs") != null)
                          leg.NumberOfLegs = Convert.ToInt32(xmlLeg.Element("num_legs").Value);

                        if (xmlLeg.Element("option_symbol") != null)
                        {
                            leg.OptionSymbol = xmlLeg.Element("option_symbol").Value;
                        }
                        legs.Add(leg);
                    }
                    order.OptionLegs = legs;
                }
            }
            catch (Exception ex)
            {
                Exception cause = ex.InnerException ?? ex;
                String msg = "Norbefen AddIn ERROR: " + cause.Message + "\n" + cause.StackTrace;
                throw ex;
            }
            return order;
        }

        /// <summary>
        /// Gets the order for the given order ID. This method obtains account number and calls GetOrder overload, using the order ID
        /// and account number as the parameters. If no order is found with the given ID, user receives an error
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="settings"></param>
        public static NorbefenOrder GetOrder(long orderId, NorbefenConnectionSettings settings)
        {
            string userAccountNumber = null;
            try
            {
                // The first order whose Id matches supplies the account number, and the
                // two-argument overload then does the fetch and parsing.
                List<NorbefenOrder> userOrders = UserController.GetUserOrders(settings);
                foreach (NorbefenOrder userOrder in userOrders)
                {
                    if (userOrder.Id == orderId)
                    {
                        userAccountNumber = userOrder.AccountNumber;
                        break;
                    }
                }
                
                return GetOrder(orderId, userAccountNumber, settings);
            }
            catch (Exception ex)
            {
                String msg = "Norbefen AddIn ERROR (GetOrder): " + ex.Message;
                throw ex;
            }
        }

        /// <summary>
        /// Adds standard parameters to the webclient request header
        /// </summary>
        /// <param name="client"></param>
        private static void addStandardParams(WebClient client, NorbefenConnectionSettings settings)
        {
            // CreateOrder, ChangeOrder and the two-argument GetOrder get their headers here; these
            // are the market data headers plus a fixed User-Agent string.
            var authHeader = "Bearer " + settings.AccessToken;

            client.Headers.Add(HttpRequestHeader.Accept, "application/xml");
            client.Headers.Add(HttpRequestHeader.ContentType, "application/x-www-form-urlencoded");
            client.Headers.Add(HttpRequestHeader.Authorization, authHeader);
            client.Headers.Add(HttpRequestHeader.UserAgent, "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");
        }
    }
}

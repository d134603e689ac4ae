/*
 * Requests quotes for one or more symbols from the brokerage service with a single form-encoded
 * POST, and turns each quote element of the XML reply into a NorbefenQuote. GetQuoteForSymbol
 * wraps one symbol in a list, calls GetQuotesForSymbols and keeps only the first result.
 * GetQuotesForSymbols builds the URL from constants and has addStandardParams put the Accept,
 * Content-Type and bearer Authorization headers on a fresh WebClient. It then posts the
 * comma-joined symbols and copies each reply field it finds into the quote. Any failure inside the
 * request or the mapping is rethrown as one Exception whose message carries the original message
 * and stack trace.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Norbefen.ESignal.Plugin.Extensions;
using Norbefen.ESignal.Plugin.Common;
using Norbefen.ESignal.Plugin.Models;

namespace Norbefen.ESignal.Plugin.Controllers
{
    /// <summary>
    /// Fetches quotes from the brokerage service and maps the XML reply to NorbefenQuote objects.
    /// Each call uses its own WebClient, so calls share no state.
    /// </summary>
    public static class MarketDataController
    {
        /// <summary>
        /// Retrieves the quote data for symbol
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static NorbefenQuote GetQuoteForSymbol(string symbol, NorbefenConnectionSettings settings)
        {
            
                // The single symbol goes through the batch path, so it gets the same headers,
                // parsing and error wrapping as a multi-symbol request.
                List<NorbefenQuote> quotes = GetQuotesForSymbols(new List<string>() { symbol }, settings);

                // Only the first quote is used. An empty list yields null; a failed request throws.
                if (quotes != null && quotes.Count > 0)
                {
                    // Returns the first quote element of the reply, with no check that its Symbol
                    // matches the symbol requested.
                    return quotes.ElementAt(0);
                }
                return null;
        }

        /// <summary>
        /// Gets the quotes for a list of symbols
        /// </summary>
        /// <param name="symbols"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static List<NorbefenQuote> GetQuotesForSymbols(List<string> symbols, NorbefenConnectionSettings settings)
        {
            // BASE_URI and URI_GET_QUOTES are joined as plain strings, so any separator between
            // them has to be part of one of the constants.
            string urlQuote = NorbefenApplicationConstants.BASE_URI + NorbefenApplicationConstants.URI_GET_QUOTES;
            // Any network, HTTP or parse error is thrown to the caller, so a returned list is
            // complete.
            List<NorbefenQuote> quotesList = new List<NorbefenQuote>();
            // The try covers header setup, the request, XML parsing and every field conversion, so
            // a failure at any of these steps reaches the single catch below.
            try
            {

                // The using block disposes the client once the reply is mapped or an exception
                // leaves the block.
                using (WebClient client = new WebClient())
                {
                    
                    // Headers are added before UploadValues because they are read when the request
                    // is sent.
                    addStandardParams(client, settings);

                    // Setup Arguments
                    NameValueCollection arguments = new NameValueCollection();
                    // All symbols go in one comma-separated field: a list of "X" and "Y" is sent
                    // as symbols=X,Y, and an empty list sends an empty value. A null list makes
                    // String.Join throw ArgumentNullException, which the catch wraps.
                    arguments.Add("symbols", String.Join(",", symbols));

                    // Call for symbol
                    byte[] resultQuote = client.UploadValues(urlQuote, "POST", arguments);

                    // The reply bytes are decoded as UTF-8 and parsed as one XML root; a body that
                    // is not well-formed XML throws here and fails the whole batch.
                    XElement xmlQuoteResult = XElement.Parse(Encoding.UTF8.GetString(resultQuote));


                    // Each quote element becomes one NorbefenQuote in reply order. A symbol
                    // without a quote element produces no entry, so the result can be shorter than
                    // the input.
                    foreach (XElement xml in xmlQuoteResult.Elements("quote"))
                    {
                        // Fields whose elements are absent keep whatever defaults NorbefenQuote
                        // gives them.
                        NorbefenQuote quoteData = new NorbefenQuote();


                        // Time fields are milliseconds counted from this 1970 midnight; the
                        // resulting DateTime values carry DateTimeKind.Unspecified, not Utc.
                        DateTime startDate = new DateTime(1970, 1, 1, 0, 0, 0, 0);

                        // Symbol is read without a null check, so a quote element lacking it fails
                        // the whole call.
                        quoteData.Symbol = xml.Element("symbol").Value;
                        if (xml.Element("trade_date") != null)
                        {
                            quoteData.TradeDate = startDate.AddMilliseconds(Convert.ToDouble(xml.Element("trade_date").Value, CultureInfo.InvariantCulture));
                        }
                        if (xml.Element("bid_date") != null)
                        {
                            quoteData.BidDate = startDate.AddMilliseconds(Convert.ToDouble(xml.Element("bid_date").Value, CultureInfo.InvariantCulture));
                        }
                        if (xml.Element("ask_date") != null)
                        {
                            quoteData.AskDate = startDate.AddMilliseconds(Convert.ToDouble(xml.Element("ask_date").Value, CultureInfo.InvariantCulture));
                        }
                        // Price fields are set only when the element exists and is non-empty, so
                        // an empty open leaves Open at its default instead of failing the call.
                        if (xml.Element("open") != null && !String.IsNullOrEmpty(xml.Element("open").Value))
                        {
                            quoteData.Open = Convert.ToDouble(xml.Element("open").Value, CultureInfo.InvariantCulture);
                        }

                        if (xml.Element("high") != null && !String.IsNullOrEmpty(xml.Element("high").Value))
                        {
                            quoteData.High = Convert.ToDouble(xml.Element("high").Value, CultureInfo.InvariantCulture);
                        }
                        if (xml.Element("low") != null && !String.IsNullOrEmpty(xml.Element("low").Value))
                        {
                            quoteData.Low = Convert.ToDouble(xml.Element("low").Value, CultureInfo.InvariantCulture);
                        }
                        if (xml.Element("volume") != null)
                        {
                            // Integer fields are parsed with the current culture and no empty
                            // check; an empty or non-integer volume such as "100.5", or one beyond
                            // Int32 range, throws and fails the whole call.
                            quoteData.Volume = Convert.ToInt32(xml.Element("volume").Value);
                        }
                        if (xml.Element("last_volume") != null)
                        {
                            quoteData.LastVolume = Convert.ToInt32(xml.Element("last_volume").Value);
                        }
                        if (xml.Element("cvolume") != null)
                        {
                            quoteData.CVolume = Convert.ToInt32(xml.Element("cvolume").Value);
                        }
                        if (xml.Element("bid") != null && !String.IsNullOrEmpty(xml.Element("bid").Value))
                        {
                            quoteData.Bid = Convert.ToDouble(xml.Element("bid").Value, CultureInfo.InvariantCulture);
                        }
                        if (xml.Element("ask") != null && !String.IsNullOrEmpty(xml.Element("ask").Value))
                        {
                            quoteData.Ask = Convert.ToDouble(xml.Element("ask").Value, CultureInfo.InvariantCulture);
                        }
                        if (xml.Element("last") != null && !String.IsNullOrEmpty(xml.Element("last").Value))
                        {
                            quoteData.Last = Convert.ToDouble(xml.Element("last").Value, CultureInfo.InvariantCulture);
                        }
                        if (xml.Element("bidsize") != null)
                        {
                            quoteData.BidSize = Convert.ToInt32(xml.Element("bidsize").Value);
                        }
                        if (xml.Element("asksize") != null)
                        {
                            quoteData.AskSize = Convert.ToInt32(xml.Element("asksize").Value);
                        }
                        if (xml.Element("trade_count") != null)
                        {
                            quoteData.TradeCount = Convert.ToInt32(xml.Element("trade_count").Value);
                        }
                        if (xml.Element("trade_condition") != null)
                        {
                            quoteData.TradeCondition = Convert.ToInt32(xml.Element("trade_condition").Value);
                        }
                        if (xml.Element("market_condition") != null)
                        {
                            quoteData.MarketCondition = Convert.ToInt32(xml.Element("market_condition").Value);
                        }
                        if (xml.Element("direction") != null)
                        {
                            quoteData.Direction = Convert.ToInt32(xml.Element("direction").Value);
                        }
                        if (xml.Element("change") != null && !String.IsNullOrEmpty(xml.Element("change").Value))
                        {
                            quoteData.Change = Convert.ToDouble(xml.Element("change").Value, CultureInfo.InvariantCulture);
                        }
                        if (xml.Element("week_52_high") != null)
                        {
                            // The 52-week, YTD, average volume, volatility and split values have
                            // no empty check either, so an empty element throws rather than being
                            // skipped.
                            quoteData.High52Week = Convert.ToDouble(xml.Element("week_52_high").Value, CultureInfo.InvariantCulture);
                        }
                        if (xml.Element("week_52_low") != null)
                        {
                            quoteData.Low52Week = Convert.ToDouble(xml.Element("week_52_low").Value, CultureInfo.InvariantCulture);
                        }
                        if (xml.Element("week_52_low_date") != null)
                        {
                            quoteData.Low52WeekDate = startDate.AddMilliseconds(Convert.ToDouble(xml.Element("week_52_low_date").Value, CultureInfo.InvariantCulture));
                        }
                        if (xml.Element("week_52_high_date") != null)
                        {
                            quoteData.High52WeekDate = startDate.AddMilliseconds(Convert.ToDouble(xml.Element("week_52_high_date").Value, CultureInfo.InvariantCulture));
                        }
                        if (xml.Element("average_volume") != null)
                        {
                            quoteData.AverageVolume = Convert.ToDouble(xml.Element("average_volume").Value, CultureInfo.InvariantCulture);
                        }
                        if (xml.Element("ytd_high") != null)
                        {
                            quoteData.HighYTD = Convert.ToDouble(xml.Element("ytd_high").Value, CultureInfo.InvariantCulture);
                        }
                        if (xml.Element("ytd_low") != null)
                        {
                            quoteData.LowYTD = Convert.ToDouble(xml.Element("ytd_low").Value, CultureInfo.InvariantCulture);
                        }
                        if (xml.Element("ytd_high_date") != null)
                        {
                            quoteData.HighYTDDate = startDate.AddMilliseconds(Convert.ToDouble(xml.Element("ytd_high_date").Value, CultureInfo.InvariantCulture));
                        }
                        if (xml.Element("ytd_low_date") != null)
                        {
                            quoteData.LowYTDDate = startDate.AddMilliseconds(Convert.ToDouble(xml.Element("ytd_low_date").Value, CultureInfo.InvariantCulture));
                        }
                        if (xml.Element("volatility") != null)
                        {
                            quoteData.Volatility = Convert.ToDouble(xml.Element("volatility").Value, CultureInfo.InvariantCulture);
                        }
                        if (xml.Element("last_split_date") != null)
                        {
                            quoteData.LastSplitDate = startDate.AddMilliseconds(Convert.ToDouble(xml.Element("last_split_date").Value, CultureInfo.InvariantCulture));
                        }
                        if (xml.Element("last_split_factor") != null)
                        {
                            quoteData.LastSplitFactor = Convert.ToDouble(xml.Element("last_split_factor").Value, CultureInfo.InvariantCulture);
                        }
                        if (xml.Element("delay") != null)
                        {
                            long val;
                            // Delay is set only when the text parses as a long; other text,
                            // including an empty value, is skipped without error. Text that fits a
                            // long but exceeds Int32 range still reaches Convert.ToInt32, which
                            // throws OverflowException.
                            if (long.TryParse(xml.Element("delay").Value, out val))
                            {
                                quoteData.Delay = Convert.ToInt32(xml.Element("delay").Value);
                            }
                        }
                        if (xml.Element("exch") != null)
                        {
                            // Exchange, description and type are copied as raw strings; an empty
                            // element yields an empty string rather than leaving the property at
                            // its default.
                            quoteData.ExchangeID = xml.Element("exch").Value;
                        }
                        if (xml.Element("description") != null)
                        {
                            quoteData.SymbolDescription = xml.Element("description").Value;
                        }
                        if (xml.Element("type") != null)
                        {
                            quoteData.type = xml.Element("type").Value;
                        }


                        // The quote is added only after every present field has converted; a
                        // conversion error abandons the whole list, not just this quote.
                        quotesList.Add(quoteData);

                    }
                }
            }
            catch (Exception ex)
            {
                // The message joins the original message and stack trace with a newline, so the
                // failing location appears in the text itself.
                String msg = "Norbefen AddIn ERROR: " + ex.Message + "\n" + ex.StackTrace;
                // The original exception travels as InnerException; callers see only the base
                // Exception type, so a WebException or FormatException cannot be caught by its
                // type at this level.
                throw new Exception(msg, ex);
            }
            // Reached only on success, so an empty list means no symbol has a quote.
            return quotesList;
        }

        #region Private Methods
        /// <summary>
        /// Adds standard parameters to the webclient request header
        /// </summary>
        /// <param name="client"></param>
        private static void addStandardParams(WebClient client, NorbefenConnectionSettings settings)
        {
            // AccessToken is appended as it stands; a null token gives the bare "Bearer " value.
            var authHeader = "Bearer " + settings.AccessToken;

            // Accept asks for XML because the caller parses the reply with XElement.Parse.
            client.Headers.Add(HttpRequestHeader.Accept, "application/xml");
            // The content type matches the form-encoded body that UploadValues sends.
            client.Headers.Add(HttpRequestHeader.ContentType, "application/x-www-form-urlencoded");
            client.Headers.Add(HttpRequestHeader.Authorization, authHeader);
        }
        #endregion
    }
}

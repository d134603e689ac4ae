/*
 * Converts option symbols between two forms. eSignal's form is "O:" plus the root, a space, a
 * two-digit year, a month letter that also marks a call (A–L) or a put (M–X), the strike, and an
 * optional "D" plus day. The broker's form is the root, a yyMMdd expiry, C or P, and the strike in
 * thousandths as eight digits. Month letters come from the TradingConstants tables, and a last
 * helper copies a broker quote into eSignal's QuoteData.
 */
using InteractiveData.eSignalDesktop.Trading;
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Norbefen.ESignal.Plugin.Extensions;
using Norbefen.ESignal.Plugin.Models;

namespace Norbefen.ESignal.Plugin.Common
{
    public static class PluginHelper
    {
        /// <summary>
        /// Returns empty for null or non-option input. The strike is scaled by 1000 and zero-padded
        /// to eight digits, so 12.5 becomes 00012500.
        /// </summary>
        public static string ConvertToNorbefenOptionSymbol(IInputSymbol symbol)
        {
            if (symbol == null || symbol.ESignalSymbol.Type != SymbolType.Option) return string.Empty;

            DateTime expiryDate;
            if (symbol.ESignalSymbol.ExpirationDay != 0)
            {
                expiryDate = new DateTime(symbol.ESignalSymbol.ExpirationYear, symbol.ESignalSymbol.ExpirationMonth, symbol.ESignalSymbol.ExpirationDay);
            }
            else
            {
                // With no expiry day, uses the Saturday after the third Friday, the first Saturday
                // on or after the 16th. If the 15th is a Saturday, this gives the 22nd.
                var tmpDate = new DateTime(symbol.ESignalSymbol.ExpirationYear, symbol.ESignalSymbol.ExpirationMonth, 16);
                while (tmpDate.DayOfWeek != DayOfWeek.Saturday) tmpDate = tmpDate.AddDays(1);
                expiryDate = tmpDate;
            }

            var strBuilder = new StringBuilder();
            strBuilder.Append(symbol.ESignalSymbol.Root);
            strBuilder.Append(expiryDate.ToString("yyMMdd"));
            strBuilder.Append(symbol.ESignalSymbol.OptionIsCall ? "C" : "P");
            strBuilder.Append(Convert.ToInt32(symbol.ESignalSymbol.OptionStrike * 1000).ToString("D8"));

            return strBuilder.ToString();
        }
        /// <summary>
        /// Null or empty gives empty, and text without "O:" comes back unchanged. The first run of
        /// digits starts the year, so the root is the text before it. Example: "O:IBM 24A150.00D19"
        /// gives root IBM, year 2024, a call in month 1, day 19 and strike 150, producing
        /// "IBM240119C00150000".
        /// </summary>
        public static string ConvertToNorbefenOptionSymbol(string symbol)
        {
            if (String.IsNullOrEmpty(symbol))
                return String.Empty;

            if (!symbol.StartsWith("O:"))
                return symbol;

            var regex = new System.Text.RegularExpressions.Regex(@"\d+");
            var match = regex.Match(symbol);
            string symbolName = symbol.Substring(2, match.Index - 2);

            int year = 2000 + Convert.ToInt32(symbol.Substring(match.Index, 2));
            int month = 1;
            int expiryDay = 1;
            string putCall = "";
            string attr = symbol.Substring(match.Index + 2, 1);

            // A letter in neither table leaves month 1 and no put/call code.
            if (TradingConstants.OPTION_CALL_MONTH_CODE_REVERSE.ContainsKey(attr))
            {
                putCall = "C";
                month = TradingConstants.OPTION_CALL_MONTH_CODE_REVERSE[attr];
            }
            else if (TradingConstants.OPTION_PUT_MONTH_CODE_REVERSE.ContainsKey(attr))
            {
                putCall = "P";
                month = TradingConstants.OPTION_PUT_MONTH_CODE_REVERSE[attr];
            }


            // Only the last three characters are searched for "D". When one is found, the day is
            // the text after the last "D" (one or two digits); otherwise the day is the Saturday
            // on or after the 16th, as in the overload above.
            if (symbol.Substring(symbol.Length - 3).Contains("D"))
            {
                expiryDay = Convert.ToInt32(symbol.Substring(symbol.LastIndexOf("D") + 1));
            }
            else
            {
                var tmpDate = new DateTime(year, month, 16);
                while (tmpDate.DayOfWeek != DayOfWeek.Saturday) tmpDate = tmpDate.AddDays(1);
                expiryDay = tmpDate.Day;
            }
            var expiryDate = new DateTime(year, month, expiryDay);
            // The strike text starts after the month letter and ends before a "D" if one follows;
            // it is parsed with the invariant culture, so "." is the decimal point.
            string bpString = symbol.Substring(match.Index + 3);


            var date2 = System.Text.RegularExpressions.Regex.Match(bpString, "D");
            double strikePrice = 0;

            if (date2.Success)
            {
                strikePrice = Convert.ToDouble(bpString.Substring(0, date2.Index), CultureInfo.InvariantCulture);
            }
            else
            {
                strikePrice = Convert.ToDouble(bpString, CultureInfo.InvariantCulture);
            }

            var strBuilder = new StringBuilder();
            strBuilder.Append(symbolName.Trim());
            strBuilder.Append(expiryDate.ToString("yyMMdd"));
            strBuilder.Append(putCall);
            strBuilder.Append(Convert.ToInt32(strikePrice * 1000).ToString("D8"));

            return strBuilder.ToString();
        }

        /// <summary>
        /// Drops the first two characters without checking for "O:" and does not trim, so "O:IBM
        /// 24A150.00" gives "IBM " with its trailing space.
        /// </summary>
        public static string GetBaseSymbol(string symbol)
        {
            var regex = new System.Text.RegularExpressions.Regex(@"\d+");
            var match = regex.Match(symbol);

            return symbol.Substring(2, match.Index - 2);
        }

        /// <summary>
        /// Expects the root to end at the first digit, followed by six date digits, C or P, and
        /// eight strike digits; null or empty comes back as given.
        /// </summary>
        public static string ConvertToESignalOptionSymbol(string symbol)
        {
            if (String.IsNullOrEmpty(symbol))
                return symbol;

            var regex = new System.Text.RegularExpressions.Regex(@"\d+");
            var match = regex.Match(symbol);

            var expiryDate = DateTime.ParseExact(symbol.Substring(match.Index, 6), "yyMMdd", CultureInfo.InvariantCulture);
            var putCall = symbol.Substring(match.Index + 6, 1);
            var strike = Convert.ToInt32(symbol.Substring(match.Index + 7, 8)) / 1000d;

            var strBuilder = new StringBuilder("O:");
            strBuilder.Append(symbol.Substring(0, match.Index));
            strBuilder.Append(" ");
            strBuilder.Append(expiryDate.ToString("yy"));
            if (putCall == "P")
                strBuilder.Append(TradingConstants.OPTION_PUT_MONTH_CODE[expiryDate.Month]);
            else if (putCall == "C")
                strBuilder.Append(TradingConstants.OPTION_CALL_MONTH_CODE[expiryDate.Month]);

            strBuilder.Append(Convert.ToString(strike.ToString("F2", CultureInfo.InvariantCulture)));
            // A Saturday expiry gets no day suffix, so the parser above falls back to the Saturday
            // on or after the 16th; other days are appended unpadded, as in D19 or D5.
            if(expiryDate.DayOfWeek != DayOfWeek.Saturday){
                strBuilder.Append('D');
                strBuilder.Append(expiryDate.Day);
            }
            
            return strBuilder.ToString();
        }

        /// <summary>
        /// Sizes and last volume are converted to int, while prices are copied unchanged.
        /// </summary>
        public static QuoteData GetQuoteAsSymbolData(NorbefenQuote quote)
        {
            return new QuoteData(quote.Symbol)
            {
                AskPrice = quote.Ask,
                AskSize = Convert.ToInt32(quote.AskSize),
                BidPrice = quote.Bid,
                BidSize = Convert.ToInt32(quote.BidSize),
                TradePrice = quote.Last,
                TradeSize = Convert.ToInt32(quote.LastVolume),
            };
        }
    }
}

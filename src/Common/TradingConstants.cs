/*
 * Defines the broker's string vocabulary for accounts, order classes, order types, sides,
 * statuses, durations and request parameters, along with the dictionaries that translate those
 * strings to and from eSignal's trading types. Several broker strings collapse onto one eSignal
 * value, so the forward maps are not inverses of the reverse maps. Option month letters give calls
 * A–L and puts M–X for January to December, and PluginHelper reads them to build and parse
 * symbols.
 */
using System.Collections.Generic;
using InteractiveData.eSignalDesktop.Trading;
using Norbefen.ESignal.Plugin.Extensions;
using Norbefen.ESignal.Plugin.Models;

namespace Norbefen.ESignal.Plugin.Common
{
    public static class TradingConstants
    {
        public const string ACCOUNT_TYPE_CASH = "cash";
        public const string ACCOUNT_TYPE_MARGIN = "margin";
        public const string ACCOUNT_TYPE_PDT = "pdt";

        public const string ORDER_CLASS_EQUITY = "equity";
        public const string ORDER_CLASS_OPTION = "option";
        public const string ORDER_CLASS_MULTI_LEG = "multileg";
        public const string ORDER_CLASS_COMBO = "combo";

        public const string SYMBOL_TYPE_STOCK = "stock";
        public const string SYMBOL_TYPE_OPTION = "option";

        public const string ORDER_TYPE_MARKET = "market";
        public const string ORDER_TYPE_LIMIT = "limit";
        public const string ORDER_TYPE_STOP = "stop";
        public const string ORDER_TYPE_STOP_LIMIT = "stop_limit";

        /// <summary>
        /// These are the net-price order types, which ORDER_TYPES builds from
        /// ZennorixSupportedOrderTypes rather than from StandardOrderType.
        /// </summary>
        public const string ORDER_TYPE_CREDIT = "credit";
        public const string ORDER_TYPE_DEBIT = "debit";
        public const string ORDER_TYPE_EVEN = "even";

        public const string ORDER_SIDE_BUY = "buy";
        /// <summary>
        /// Option orders use the to_open and to_close sides, while equity orders use buy, sell,
        /// buy_to_cover and sell_short, as the two reverse maps below show.
        /// </summary>
        public const string ORDER_SIDE_BUY_TO_OPEN = "buy_to_open";
        public const string ORDER_SIDE_BUY_TO_COVER = "buy_to_cover";
        public const string ORDER_SIDE_BUY_TO_CLOSE = "buy_to_close";

        public const string ORDER_SIDE_SELL = "sell";
        public const string ORDER_SIDE_SELL_SHORT = "sell_short";
        public const string ORDER_SIDE_SELL_TO_OPEN = "sell_to_open";
        public const string ORDER_SIDE_SELL_TO_CLOSE = "sell_to_close";

        public const string ORDER_STATUS_FILLED = "filled";
        /// <summary>
        /// The broker's status string is spelled "canceled" with one l, even though the constant
        /// name uses two.
        /// </summary>
        public const string ORDER_STATUS_CANCELLED = "canceled";
        public const string ORDER_STATUS_REJECTED = "rejected";
        public const string ORDER_STATUS_OPEN = "open";
        public const string ORDER_STATUS_EXPIRED = "expired";
        public const string ORDER_STATUS_PENDING = "pending";
        public const string ORDER_STATUS_PARTIALLY_FILLED = "partially_filled";
        public const string ORDER_STATUS_SUBMITTED = "submitted";
        public const string ORDER_STATUS_FAILED = "failed";
        public const string ORDER_STATUS_WORKING = "working";
        public const string ORDER_STATUS_PLACING = "placing";

        

        public const string REQUEST_STATUS_OK = "OK";
        public const string REQUEST_STATUS_FAILED = "FAILED";

        public const string ORDER_DURATION_DAY = "day";
        public const string ORDER_DURATION_GTC = "gtc";

        /// <summary>
        /// Option type names come in two spellings: full words, and single letters that match the C
        /// and P written into broker option symbols.
        /// </summary>
        public const string OPTION_TYPE_PUT = "put";
        public const string OPTION_TYPE_CALL = "call";
        public const string OPTION_TYPE_CODE_PUT = "P";
        public const string OPTION_TYPE_CODE_CALL = "C";

        
        
        /// <summary>
        /// The number of shares one standard option contract covers.
        /// </summary>
        public const int OPTION_CONTRACT_QTY = 100;

        public const string PARAM_ORDER_CLASS = "class";
        public const string PARAM_ORDER_SYMBOL = "symbol";
        public const string PARAM_ORDER_SYMBOLS = "symbols";
        public const string PARAM_ORDER_DURATION = "duration";
        public const string PARAM_ORDER_SIDE = "side";
        public const string PARAM_ORDER_QUANTITY = "quantity";
        public const string PARAM_ORDER_TYPE = "type";
        public const string PARAM_ORDER_PRICE = "price";
        public const string PARAM_ORDER_STOP = "stop";
        public const string PARAM_ORDER_OPTION_SYMBOL = "option_symbol";

        /// <summary>
        /// Maps broker order type strings to eSignal OrderType. The credit, debit and even entries
        /// are built from ZennorixSupportedOrderTypes values instead of StandardOrderType.
        /// </summary>
        public static Dictionary<string, OrderType> ORDER_TYPES = new Dictionary<string, OrderType>()
        {
            {TradingConstants.ORDER_TYPE_MARKET , new OrderType(StandardOrderType.Market)},
            {TradingConstants.ORDER_TYPE_LIMIT, new OrderType(StandardOrderType.Limit)},
            {TradingConstants.ORDER_TYPE_STOP, new OrderType(StandardOrderType.Stop)},
            {TradingConstants.ORDER_TYPE_STOP_LIMIT, new OrderType(StandardOrderType.StopLimit)},
            {TradingConstants.ORDER_TYPE_CREDIT, new OrderType(ZennorixSupportedOrderTypes.NetCredit)},
            {TradingConstants.ORDER_TYPE_DEBIT, new OrderType(ZennorixSupportedOrderTypes.NetDebit)},
            {TradingConstants.ORDER_TYPE_EVEN, new OrderType(ZennorixSupportedOrderTypes.Even)},   
        };

        /// <summary>
        /// Every key here is a new OrderType instance, so lookups depend on OrderType's equality
        /// and hash code.
        /// </summary>
        public static Dictionary<OrderType, string> ORDER_TYPES_REVERSE = new Dictionary<OrderType, string>()
        {
            {new OrderType(StandardOrderType.Market) , TradingConstants.ORDER_TYPE_MARKET},
            {new OrderType(StandardOrderType.Limit), TradingConstants.ORDER_TYPE_LIMIT},
            {new OrderType(StandardOrderType.Stop), TradingConstants.ORDER_TYPE_STOP},
            {new OrderType(StandardOrderType.StopLimit), TradingConstants.ORDER_TYPE_STOP_LIMIT},
            {new OrderType(ZennorixSupportedOrderTypes.NetCredit), TradingConstants.ORDER_TYPE_CREDIT},
            {new OrderType(ZennorixSupportedOrderTypes.NetDebit), TradingConstants.ORDER_TYPE_DEBIT},
            {new OrderType(ZennorixSupportedOrderTypes.Even), TradingConstants.ORDER_TYPE_EVEN},   
        };

        /// <summary>
        /// Both equity sides and option open/close sides map onto four eSignal actions: buy_to_open
        /// to Buy, sell_to_close to Sell, buy_to_close to BuyToCover and sell_to_open to SellShort.
        /// As a result, an equity side and an option side share each action.
        /// </summary>
        public static Dictionary<string, OrderAction> ORDER_ACTIONS = new Dictionary<string, OrderAction>()
        {
            {TradingConstants.ORDER_SIDE_BUY , OrderAction.Buy},
            {TradingConstants.ORDER_SIDE_SELL, OrderAction.Sell},
            {TradingConstants.ORDER_SIDE_BUY_TO_COVER, OrderAction.BuyToCover},
            {TradingConstants.ORDER_SIDE_SELL_SHORT, OrderAction.SellShort},
            {TradingConstants.ORDER_SIDE_BUY_TO_OPEN, OrderAction.Buy},
            {TradingConstants.ORDER_SIDE_BUY_TO_CLOSE, OrderAction.BuyToCover},
            {TradingConstants.ORDER_SIDE_SELL_TO_OPEN, OrderAction.SellShort},
            {TradingConstants.ORDER_SIDE_SELL_TO_CLOSE, OrderAction.Sell},
        };

        /// <summary>
        /// Keys are lower-case words with no separators, matching OrderAction names once lowered
        /// (BuyToCover as buytocover), and values are equity sides.
        /// </summary>
        public static Dictionary<string, string> ORDER_ACTIONS_EQUITY_REVERSE = new Dictionary<string, string>()
        {
            {"buy" , TradingConstants.ORDER_SIDE_BUY },
            {"sell", TradingConstants.ORDER_SIDE_SELL},
            {"buytocover", TradingConstants.ORDER_SIDE_BUY_TO_COVER},
            {"sellshort", TradingConstants.ORDER_SIDE_SELL_SHORT},
        };

        /// <summary>
        /// Uses the same keys as the equity map but yields option sides, pairing buy with
        /// buy_to_open, sell with sell_to_close, buytocover with buy_to_close and sellshort with
        /// sell_to_open. These pairings reverse the option entries of ORDER_ACTIONS.
        /// </summary>
        public static Dictionary<string, string> ORDER_ACTIONS_OPTION_REVERSE = new Dictionary<string, string>()
        {
            {"buy" , TradingConstants.ORDER_SIDE_BUY_TO_OPEN },
            {"sell", TradingConstants.ORDER_SIDE_SELL_TO_CLOSE},
            {"buytocover", TradingConstants.ORDER_SIDE_BUY_TO_CLOSE},
            {"sellshort", TradingConstants.ORDER_SIDE_SELL_TO_OPEN},
        };

        /// <summary>
        /// Eleven broker statuses fold into five eSignal states. Expired joins canceled as
        /// Cancelled, failed joins rejected as Rejected, and placing alone becomes PendingSubmit.
        /// Open, submitted, pending and partially_filled all count as Working, so a partial fill
        /// shows as Working rather than Filled.
        /// </summary>
        public static Dictionary<string, OrderState> ORDER_STATES = new Dictionary<string, OrderState>()
        {
            {TradingConstants.ORDER_STATUS_FILLED , OrderState.Filled},
            {TradingConstants.ORDER_STATUS_CANCELLED, OrderState.Cancelled},
            {TradingConstants.ORDER_STATUS_EXPIRED, OrderState.Cancelled},
            {TradingConstants.ORDER_STATUS_REJECTED, OrderState.Rejected},
            {TradingConstants.ORDER_STATUS_WORKING, OrderState.Working},
            {TradingConstants.ORDER_STATUS_OPEN, OrderState.Working},
            {TradingConstants.ORDER_STATUS_SUBMITTED, OrderState.Working},
            {TradingConstants.ORDER_STATUS_PENDING, OrderState.Working},
            {TradingConstants.ORDER_STATUS_PARTIALLY_FILLED, OrderState.Working},
            {TradingConstants.ORDER_STATUS_PLACING, OrderState.PendingSubmit},
            {TradingConstants.ORDER_STATUS_FAILED, OrderState.Rejected},
            
        };

        /// <summary>
        /// Only day and gtc are present, so a lookup by indexer throws KeyNotFoundException for any
        /// other duration string.
        /// </summary>
        public static Dictionary<string, OrderExpiry> ORDER_DURATIONS = new Dictionary<string, OrderExpiry>()
        {
            {TradingConstants.ORDER_DURATION_DAY , OrderExpiry.Day},
            {TradingConstants.ORDER_DURATION_GTC, OrderExpiry.GTC},
        };
        /// <summary>
        /// The inverse of ORDER_DURATIONS, covering the same two values only.
        /// </summary>
        public static Dictionary<OrderExpiry, string> ORDER_DURATIONS_REVERSE = new Dictionary<OrderExpiry, string>()
        {
            {OrderExpiry.Day , TradingConstants.ORDER_DURATION_DAY},
            {OrderExpiry.GTC, TradingConstants.ORDER_DURATION_GTC},
        };

        //http://www.cboe.com/data/osiquotefiles/optmonthcodesjan_nov.html
        public static Dictionary<int, string> OPTION_CALL_MONTH_CODE = new Dictionary<int, string>()
        {
            {1, "A"},
            {2, "B"},
            {3, "C"},
            {4, "D"},
            {5, "E"},
            {6, "F"},
            {7, "G"},
            {8, "H"},
            {9, "I"},
            {10, "J"},
            {11, "K"},
            {12, "L"},
        };
        /// <summary>
        /// Turns the letter after the year in an eSignal option symbol back into a month number.
        /// Letters outside A–L are absent, which is how PluginHelper tells a put letter from a call
        /// letter.
        /// </summary>
        public static Dictionary<string, int> OPTION_CALL_MONTH_CODE_REVERSE = new Dictionary<string, int>()
        {
            {"A", 1},
            {"B", 2},
            {"C", 3},
            {"D", 4},
            {"E", 5},
            {"F", 6},
            {"G", 7},
            {"H", 8},
            {"I", 9},
            {"J", 10},
            {"K", 11},
            {"L", 12},
        };

        /// <summary>
        /// Put months use the letters M–X, twelve positions after the call letters; April, for
        /// example, is D for a call and P for a put.
        /// </summary>
        public static Dictionary<int, string> OPTION_PUT_MONTH_CODE = new Dictionary<int, string>()
        {
            {1, "M"},
            {2, "N"},
            {3, "O"},
            {4, "P"},
            {5, "Q"},
            {6, "R"},
            {7, "S"},
            {8, "T"},
            {9, "U"},
            {10, "V"},
            {11, "W"},
            {12, "X"},
        };
        /// <summary>
        /// PluginHelper checks the call table before this one, so the two letter ranges must stay
        /// disjoint or a put letter would be read as a call.
        /// </summary>
        public static Dictionary<string, int> OPTION_PUT_MONTH_CODE_REVERSE = new Dictionary<string, int>()
        {
            {"M", 1},
            {"N", 2},
            {"O", 3},
            {"P", 4},
            {"Q", 5},
            {"R", 6},
            {"S", 7},
            {"T", 8},
            {"U", 9},
            {"V", 10},
            {"W", 11},
            {"X", 12},
        };
    }
}

/*
 * Holds the fixed values the plugin uses to reach a brokerage web API: the base address, the
 * client identity and scope, header and content-type values, HTTP verb names, polling intervals
 * and resource paths.
 */
namespace Norbefen.ESignal.Plugin.Common
{
    public static class NorbefenApplicationConstants
    {
        /// <summary>
        /// Resource paths below are appended to this base: the setting NORBEFEN_BASE_URI (an
        /// environment variable), else the service's own address.
        /// </summary>
        public static readonly string BASE_URI = System.Environment.GetEnvironmentVariable("NORBEFEN_BASE_URI") ?? "https://api.brokerage.example/";

        public const string ESIGNAL_APP_USERNAME = "YOUR_CLIENT_ID";
        public const string ESIGNAL_APP_PASSWORD = "YOUR_CLIENT_SECRET";

        public const string HEADER_AUTHORIZATION_BASIC = "Basic";

        public const string ESIGNAL_APP_ID = "YOUR_CLIENT_ID";
        /// <summary>
        /// Scopes are one comma-separated string, with no spaces between the entries.
        /// </summary>
        public const string ESIGNAL_APP_SCOPE = "read,write,trade,market,stream";

        public const string CONTENT_TYPE_WWW_FORM = "application/x-www-form-urlencoded";
        
        public const string HEADER_ACCEPT_JSON = "application/json";
        public const string HEADER_ACCEPT_XML = "application/xml";

        public const string HTTP_METHOD_GET = "GET";
        public const string HTTP_METHOD_POST = "POST";
        public const string HTTP_METHOD_DELETE = "DELETE";
        public const string HTTP_METHOD_PUT = "PUT";
        /// <summary>
        /// These intervals share the unit of AUTO_REFRESH_INTERVAL_PROFILE, where 5 * 60 * 1000 =
        /// 300000 is five minutes, so 1500 and 1000 read as milliseconds.
        /// </summary>
        public const int AUTO_REFRESH_INTERVAL = 1500;
        public const int AUTO_CONNECT_INTERVAL = 1000;
        public const int AUTO_REFRESH_INTERVAL_PROFILE = 5 * 60 * 1000; //5 mins

        /// <summary>
        /// The path already carries a query string, so any further parameters must be joined with
        /// '&amp;' rather than '?'.
        /// </summary>
        public const string URI_GET_ACCESS_CODE = "v1/oauth/accesstoken?grant_type=authorization_code";

        public const string URI_GET_USER_PROFILE = "/v1/user/profile";
        public const string URI_GET_USER_ORDERS = "/v1/user/orders";
        public const string URI_GET_USER_POSITIONS = "/v1/user/positions";
        public const string URI_GET_USER_BALANCES = "/v1/user/balances";

        /// <summary>
        /// Order paths carry an {account_id} placeholder in braces, plus {id} for a single order,
        /// and these must be filled in before a request is made; change and cancel share one path.
        /// </summary>
        public const string URI_CREATE_ORDER = "v1/accounts/{account_id}/orders";
        public const string URI_CHANGE_ORDER = "v1/accounts/{account_id}/orders/{id}";
        public const string URI_CANCEL_ORDER = "v1/accounts/{account_id}/orders/{id}";
        public const string URI_GET_ORDER = "/v1/accounts/{account_id}/orders/{id}";

        public const string URI_GET_QUOTES = "/v1/markets/quotes";
    }
}

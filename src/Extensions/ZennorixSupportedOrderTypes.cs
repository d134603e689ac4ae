/*
 * Numbers order types 0 to 5; the last three (net debit, net credit and even) feed the net-price
 * entries in TradingConstants.
 */
namespace Norbefen.ESignal.Plugin.Extensions
{
    internal enum ZennorixSupportedOrderTypes
    {
        Market = 0,
        Limit = 1,
        Stop = 2,

        NetDebit = 3,
        NetCredit = 4,
        Even = 5,
    }
}

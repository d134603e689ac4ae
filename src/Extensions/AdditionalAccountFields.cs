/*
 * Names four extra account fields: total account value, cash account value, and separate buying
 * power for options and for stocks; each constant's value equals its own name.
 */
namespace Norbefen.ESignal.Plugin.Extensions
{
    internal struct AdditionalAccountFields
    {
        public const string Account_Value_Total = "Account_Value_Total";

        public const string Account_Value_Cash = "Account_Value_Cash";

        public const string BuyingPower_Option="BuyingPower_Option";

        public const string BuyingPower_Stock = "BuyingPower_Stock";
    }
}

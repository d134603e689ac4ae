/*
 * Names one extra order field, whose stored key is "Amount" rather than the constant's name.
 */
namespace Norbefen.ESignal.Plugin.Extensions
{
    internal struct AdditionalOrderFields
    {
        public const string MLO_Amount = "Amount";
    }
}

/*
 * Describes one account in a NorbefenUserProfile: number, type, day-trader flag, option level,
 * status and last update time.
 */
using System;

namespace Norbefen.ESignal.Plugin.Models
{
    public class NorbefenAccount
    {
        public string AccountNumber { get; set; }
        public string AccountType { get; set; }
        public bool IsDayTrader { get; set; }
        public long OptionLevel { get; set; }
        public DateTime LastUpdated { get; set; }
        public string Status { get; set; }
    }
}

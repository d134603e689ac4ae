/*
 * Holds a user's name, ID and the NorbefenAccount list, which stays null until assigned.
 */
using System.Collections.Generic;

namespace Norbefen.ESignal.Plugin.Models
{
    public class NorbefenUserProfile
    {
        public string FullName { get; set; }

        public string UserID { get; set; }

        public List<NorbefenAccount> Accounts { get; set; }
    }
}

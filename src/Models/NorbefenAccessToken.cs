/*
 * Holds an access token with its scope, status, issue time and ExpiresIn value, with no expiry
 * check applied here.
 */
using System;

namespace Norbefen.ESignal.Plugin.Models
{
    public class NorbefenAccessToken
    {
        public string AccessToken { get; set; }
        public string Scope { get; set; }
        public DateTime IssuedAt { get; set; }
        public string Status { get; set; }
        public long ExpiresIn { get; set; }
    }
}

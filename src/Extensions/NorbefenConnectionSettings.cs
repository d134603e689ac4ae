/*
 * Extends the eSignal connection settings with OAuth-style token data obtained for the backend.
 * The data comes from a parsed access-token response together with the authorization code that
 * produced it. Every UserController call in the refresh workers receives an instance of this class
 * through the plugin's ConnectionSettings.
 */
using System;
using System.Xml.Linq;
using InteractiveData.eSignalDesktop.Trading;
using Norbefen.ESignal.Plugin.Models;

namespace Norbefen.ESignal.Plugin.Extensions
{
    public class NorbefenConnectionSettings : ConnectionSettings
    {
        public string AuthCode { get; set; }

        public string AccessToken { get; set; }

        public long ExpiresIn { get; set; }

        public DateTime IssuedAt { get; set; }

        public DateTime ExpiresAt { get; set; }

        public string Scope { get; set; }

        public string Status { get; set; }
        
        public NorbefenConnectionSettings() { }

        /// <summary>
        /// Copies the token response field by field, so the settings no longer depend on the
        /// response object afterwards. ExpiresAt is left at its default here.
        /// </summary>
        public NorbefenConnectionSettings(string AuthCode, NorbefenAccessToken cymebexAccessToken)
        {
            this.AuthCode = AuthCode;
            this.AccessToken = cymebexAccessToken.AccessToken;
            this.ExpiresIn = cymebexAccessToken.ExpiresIn;
            this.IssuedAt = cymebexAccessToken.IssuedAt;
            this.Scope = cymebexAccessToken.Scope;
            this.Status = cymebexAccessToken.Status;
        }
    }
    
}

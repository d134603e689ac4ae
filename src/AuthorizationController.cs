/*
 * Exchanges an authorization code for an access token. It POSTs the code as a URL-encoded form
 * field with a JSON Accept header and a Basic Authorization header. It then splits the flat JSON
 * reply into a key-value dictionary with a regular expression and copies five fields into a new
 * token object. It returns null for an empty code, a null response, or any exception raised while
 * sending or parsing.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Norbefen.ESignal.Plugin.Models;
using Norbefen.ESignal.Plugin.Common;

namespace Norbefen.ESignal.Plugin
{
    public class AuthorizationController
    {
        public static NorbefenAccessToken GetAccessToken(string authCode)
        {
            NorbefenAccessToken accessToken = null;
            // The token endpoint is the configured base URI followed by the access-code path.
            String mUrl = NorbefenApplicationConstants.BASE_URI + NorbefenApplicationConstants.URI_GET_ACCESS_CODE;

            // Validate Authorization Code.
            if (String.IsNullOrEmpty(authCode))
            {
                return accessToken;
            }

            // Construct http POST request parameters.
            using (WebClient wc = new WebClient())
            {
                try
                {
                    //Send a POST request to norbefen Authorization Server to retrive Access_Token.
                    string authHeader = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("YOUR_CLIENT_ID:YOUR_CLIENT_SECRET"));
                    wc.Headers.Add(System.Net.HttpRequestHeader.Accept, "application/json");
                    wc.Headers.Add(HttpRequestHeader.ContentType, "application/x-www-form-urlencoded");
                    wc.Headers.Add(HttpRequestHeader.Authorization, authHeader);
                    NameValueCollection post = new NameValueCollection();
                    post.Add("code", authCode);

                    // UploadValues encodes the collection as form data and returns the raw
                    // response body.
                    byte[] response = wc.UploadValues(mUrl, "POST", post);
                    if (response == null)
                    {
                        return null;
                    }

                    // Norbefen server returns a JSON string. 
                    var sResult = System.Text.Encoding.UTF8.GetString(response);
                    char[] charsToTrim = { '"', '{', '}' };
                    // Trimming quotes and braces from both ends strips the outer object, so
                    // {"access_token":"abc","expires_in":3600} becomes
                    // access_token":"abc","expires_in":3600 before matching.
                    sResult = sResult.Trim(charsToTrim);

                    // Use Regular expressions to convert JSON to Dictionary. 
                    Dictionary<string, string> valuePair
                      = Regex.Matches(sResult, "\\s*(.*?)\\s*:\\s*(.*?)\\s*(,|$)")
                        .OfType<Match>()
                            .ToDictionary(m => m.Groups[1].Value.Trim(charsToTrim), m => m.Groups[2].Value.Trim(charsToTrim));

                    //Create a NorbefenAccessToken object.
                    accessToken = new NorbefenAccessToken();
                    // Each key below must be present, or the indexer throws, the catch returns
                    // null, and no partial token is returned; a repeated key also fails earlier
                    // inside ToDictionary.
                    accessToken.AccessToken = valuePair["access_token"];
                    // Numbers and dates are converted from strings, so a value that will not parse
                    // also ends in a null result.
                    accessToken.ExpiresIn = Convert.ToInt32(valuePair["expires_in"]);
                    accessToken.IssuedAt = Convert.ToDateTime(valuePair["issued_at"]);
                    accessToken.Scope = valuePair["scope"];
                    accessToken.Status = valuePair["status"];
                }
                catch(Exception e)
                {
                    String msg = "Norbefen AddIn ERROR (getAccessToken): " + e.Message;                    
                    return null;
                }
            }

            return accessToken;           
        }
    }
}

// Stand-in for the OAuth 1.0a client library (OAuth.Manager) that the Twitter tab was written
// against: only the members it calls, signing requests with HMAC-SHA1 as RFC 5849 sets out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace OAuth
{
    /// <summary>
    /// Signs OAuth 1.0a requests with HMAC-SHA1. The indexer holds the consumer key and secret and
    /// the current token and token secret, and AuthzHeader builds the signed Authorization header
    /// from them. AcquireRequestToken and AcquireAccessToken both send a signed request through
    /// AcquireToken, parse its form-encoded reply and overwrite token and token_secret. A request
    /// token is therefore acquired before the access token that replaces it. Once a token is set,
    /// each later header carries it and its secret joins the signing key. Nonce shares one Random
    /// under a lock between callers.
    /// </summary>
    public class Manager
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private static readonly Random random = new Random();

        /// <summary>
        /// "consumer_key", "consumer_secret", "token" and "token_secret"; a key never set reads
        /// as "".
        /// </summary>
        public string this[string key]
        {
            get { string value; return values.TryGetValue(key, out value) ? value : ""; }
            set { values[key] = value; }
        }

        /// <summary>
        /// Asks for a request token for out-of-band sign-in and keeps it as the token.
        /// </summary>
        public void AcquireRequestToken(string uri, string method)
        {
            AcquireToken(uri, method, new Dictionary<string, string> { { "oauth_callback", "oob" } });
        }

        /// <summary>
        /// Swaps the request token and the verifier the user was shown for an access token.
        /// </summary>
        public void AcquireAccessToken(string uri, string method, string verifier)
        {
            AcquireToken(uri, method, new Dictionary<string, string> { { "oauth_verifier", verifier } });
        }

        /// <summary>
        /// The Authorization header value for one request, with a fresh nonce and timestamp.
        /// </summary>
        public string GenerateAuthzHeader(string uri, string method)
        {
            return AuthzHeader(uri, method, new Dictionary<string, string>());
        }

        private void AcquireToken(string uri, string method, Dictionary<string, string> extra)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            request.Headers.Add("Authorization", AuthzHeader(uri, method, extra));
            request.Timeout = 5000;
            if (method == "POST")
            {
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = 0;
            }

            string body;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                body = reader.ReadToEnd();
            }

            Dictionary<string, string> reply = ParseForm(body);
            if (!reply.ContainsKey("oauth_token") || !reply.ContainsKey("oauth_token_secret"))
            {
                throw new WebException("The reply holds no token: " + body);
            }
            this["token"] = reply["oauth_token"];
            this["token_secret"] = reply["oauth_token_secret"];
        }

        private string AuthzHeader(string uri, string method, Dictionary<string, string> extra)
        {
            Dictionary<string, string> oauth = new Dictionary<string, string>(extra)
            {
                { "oauth_consumer_key", this["consumer_key"] },
                { "oauth_nonce", Nonce() },
                { "oauth_signature_method", "HMAC-SHA1" },
                { "oauth_timestamp", ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString() },
                { "oauth_version", "1.0" }
            };
            if (this["token"] != "")
            {
                oauth["oauth_token"] = this["token"];
            }
            oauth["oauth_signature"] = Signature(uri, method, oauth);

            return "OAuth " + string.Join(", ", oauth.OrderBy(p => p.Key, StringComparer.Ordinal)
                .Select(p => Encode(p.Key) + "=\"" + Encode(p.Value) + "\""));
        }

        /// <summary>
        /// HMAC-SHA1 over the method, the URL without its query, and every OAuth and query
        /// parameter, encoded and sorted.
        /// </summary>
        private string Signature(string uri, string method, Dictionary<string, string> oauth)
        {
            Uri url = new Uri(uri);
            List<KeyValuePair<string, string>> parameters = ParseForm(url.Query.TrimStart('?')).ToList();
            parameters.AddRange(oauth);
            string normalized = string.Join("&", parameters
                .Select(p => Encode(p.Key) + "=" + Encode(p.Value))
                .OrderBy(p => p, StringComparer.Ordinal));

            string baseUrl = url.Scheme.ToLowerInvariant() + "://" + url.Host.ToLowerInvariant()
                + (url.IsDefaultPort ? "" : ":" + url.Port) + url.AbsolutePath;
            string baseString = method.ToUpperInvariant() + "&" + Encode(baseUrl) + "&" + Encode(normalized);
            string key = Encode(this["consumer_secret"]) + "&" + Encode(this["token_secret"]);

            using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
            }
        }

        private static Dictionary<string, string> ParseForm(string text)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (string pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                result[Decode(parts[0])] = parts.Length > 1 ? Decode(parts[1]) : "";
            }
            return result;
        }

        private static string Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }

        /// <summary>
        /// Percent-encoding of RFC 3986: only letters, digits and "-._~" stay as they are.
        /// </summary>
        private static string Encode(string text)
        {
            StringBuilder result = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(text))
            {
                char c = (char)b;
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || "-._~".IndexOf(c) >= 0)
                {
                    result.Append(c);
                }
                else
                {
                    result.Append('%').Append(b.ToString("X2"));
                }
            }
            return result.ToString();
        }

        private static string Nonce()
        {
            lock (random)
            {
                return random.Next(123400, 9999999).ToString() + random.Next(123400, 9999999).ToString();
            }
        }
    }
}

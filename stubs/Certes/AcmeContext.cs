// Stand-in for the Certes library (not served): an ACME client (RFC 8555) over HTTPS, every
// request a JWS signed with the account key. Own code, written from CertificateManager's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Certes.Acme;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Certes
{
    public interface IAcmeContext
    {
        IKey AccountKey { get; }

        Task<IAccountContext> NewAccount(string email, bool termsOfServiceAgreed);

        Task<IAccountContext> Account();

        Task<IOrderContext> NewOrder(IList<string> identifiers);
    }

    public class AcmeContext : IAcmeContext
    {
        private static readonly HttpClient http = new HttpClient();
        private readonly Uri directoryUri;
        private JObject directory;
        private string nonce;
        private Uri accountUrl;

        /// <summary>Without an account key a new ES256 key is made, for a new account.</summary>
        public AcmeContext(Uri directoryUri, IKey accountKey = null)
        {
            this.directoryUri = directoryUri;
            AccountKey = accountKey ?? KeyFactory.NewKey(KeyAlgorithm.ES256);
        }

        public IKey AccountKey { get; }

        public Task<IAccountContext> NewAccount(string email, bool termsOfServiceAgreed)
        {
            return Account(new JObject { ["contact"] = new JArray("mailto:" + email), ["termsOfServiceAgreed"] = termsOfServiceAgreed });
        }

        /// <summary>Finds the existing account of the account key; the server refuses an unknown key.</summary>
        public Task<IAccountContext> Account()
        {
            return Account(new JObject { ["onlyReturnExisting"] = true });
        }

        private async Task<IAccountContext> Account(JObject payload)
        {
            var response = await Post(await Directory("newAccount"), payload);
            accountUrl = response.Location;
            return new AccountContext(this, accountUrl, JObject.Parse(response.Body));
        }

        public async Task<IOrderContext> NewOrder(IList<string> identifiers)
        {
            var payload = new JObject { ["identifiers"] = new JArray(identifiers.Select(name => new JObject { ["type"] = "dns", ["value"] = name })) };
            return new OrderContext(this, (await Post(await Directory("newOrder"), payload)).Location);
        }

        private async Task<Uri> Directory(string resource)
        {
            if (directory == null)
            {
                directory = JObject.Parse(await http.GetStringAsync(directoryUri));
            }
            return new Uri((string)directory[resource]);
        }

        /// <summary>
        /// POSTs a flattened JWS; a null payload is a POST-as-GET. Before an account URL is known the
        /// header carries the public key (jwk), after it the account URL (kid). An error status throws
        /// with the server's problem document; a rejected nonce (badNonce) is first retried a few
        /// times with the fresh nonce that the error response carries (RFC 8555, section 6.5).
        /// </summary>
        internal async Task<(Uri Location, string Body)> Post(Uri url, JObject payload, int attempts = 5)
        {
            var key = (Key)AccountKey;
            if (nonce == null)
            {
                using (var head = await http.SendAsync(new HttpRequestMessage(HttpMethod.Head, await Directory("newNonce"))))
                {
                    nonce = head.Headers.GetValues("Replay-Nonce").First();
                }
            }
            var header = new JObject { ["alg"] = key.Algorithm.ToString(), ["nonce"] = nonce, ["url"] = url.ToString() };
            if (accountUrl == null)
            {
                header["jwk"] = key.Jwk();
            }
            else
            {
                header["kid"] = accountUrl.ToString();
            }
            string protectedPart = Key.Base64Url(Encoding.UTF8.GetBytes(header.ToString(Formatting.None)));
            string payloadPart = payload == null ? "" : Key.Base64Url(Encoding.UTF8.GetBytes(payload.ToString(Formatting.None)));
            var jws = new JObject
            {
                ["protected"] = protectedPart,
                ["payload"] = payloadPart,
                ["signature"] = Key.Base64Url(key.Sign(Encoding.ASCII.GetBytes(protectedPart + "." + payloadPart)))
            };
            var content = new StringContent(jws.ToString(Formatting.None));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/jose+json");
            using (var response = await http.PostAsync(url, content))
            {
                nonce = response.Headers.TryGetValues("Replay-Nonce", out var nonces) ? nonces.First() : null;
                string body = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    if (attempts > 1 && nonce != null && body.Contains("urn:ietf:params:acme:error:badNonce"))
                    {
                        return await Post(url, payload, attempts - 1);
                    }
                    throw new InvalidOperationException("ACME request to " + url + " failed (" + (int)response.StatusCode + "): " + body);
                }
                return (response.Headers.Location, body);
            }
        }

        internal string KeyAuthorization(string token)
        {
            return token + "." + ((Key)AccountKey).Thumbprint();
        }
    }
}

namespace Certes.Acme
{
    public static class WellKnownServers
    {
        /// <summary>
        /// Let's Encrypt's directory, unless the environment variable ACME_DIRECTORY names another
        /// (a local ACME server, for runs on a machine that cannot reach Let's Encrypt).
        /// </summary>
        public static Uri LetsEncryptV2 { get; } = new Uri(Environment.GetEnvironmentVariable("ACME_DIRECTORY") ?? "https://acme-v02.api.letsencrypt.org/directory");
    }
}

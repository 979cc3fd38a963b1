// Stand-in for the Certes library (not served): the ACME account, order, authorization and
// challenge resources (RFC 8555 section 7), each known by its URL. Own code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Certes.Acme.Resource;
using Newtonsoft.Json.Linq;

namespace Certes.Acme
{
    public interface IAccountContext
    {
        /// <summary>
        /// This stub returns a plain Task; Certes's Update gives back the updated Account.
        /// </summary>
        Task Update(IList<string> contact = null, bool agreeTermsOfService = false);
    }

    public interface IOrderContext
    {
        Task<IEnumerable<IAuthorizationContext>> Authorizations();

        /// <summary>
        /// This stub returns a plain Task, where Certes's Finalize returns the updated Order.
        /// </summary>
        Task Finalize(byte[] csr);

        Task<CertificateChain> Download();
    }

    public interface IAuthorizationContext
    {
        Task<IChallengeContext> Http();
    }

    public interface IChallengeContext
    {
        string Token { get; }

        /// <summary>The HTTP-01 key authorization: the token, a dot and the account key's thumbprint.</summary>
        string KeyAuthz { get; }

        Task<Challenge> Resource();

        /// <summary>Tells the server the response is in place; it then checks it on its own.</summary>
        Task<Challenge> Validate();
    }

    /// <summary>An ACME resource, read by POST-as-GET to its URL.</summary>
    internal abstract class ResourceContext
    {
        protected readonly AcmeContext context;
        protected readonly Uri url;

        protected ResourceContext(AcmeContext context, Uri url)
        {
            this.context = context;
            this.url = url;
        }

        protected async Task<JObject> Fetch()
        {
            return JObject.Parse((await context.Post(url, null)).Body);
        }
    }

    internal class AccountContext : ResourceContext, IAccountContext
    {
        private readonly JObject account;

        internal AccountContext(AcmeContext context, Uri url, JObject account) : base(context, url)
        {
            this.account = account;
        }

        /// <summary>Without new contacts the account's own are sent again, so the update is never empty.</summary>
        public Task Update(IList<string> contact = null, bool agreeTermsOfService = false)
        {
            var payload = new JObject
            {
                ["contact"] = contact != null ? new JArray(contact) : account["contact"] ?? new JArray(),
                ["termsOfServiceAgreed"] = agreeTermsOfService
            };
            return context.Post(url, payload);
        }
    }

    internal class OrderContext : ResourceContext, IOrderContext
    {
        internal OrderContext(AcmeContext context, Uri url) : base(context, url)
        {
        }

        public async Task<IEnumerable<IAuthorizationContext>> Authorizations()
        {
            return (await Fetch())["authorizations"].Select(authz => new AuthorizationContext(context, new Uri((string)authz))).ToList();
        }

        public async Task Finalize(byte[] csr)
        {
            await context.Post(new Uri((string)(await Fetch())["finalize"]), new JObject { ["csr"] = Key.Base64Url(csr) });
        }

        /// <summary>Waits while the server issues the certificate, then fetches the PEM chain.</summary>
        public async Task<CertificateChain> Download()
        {
            JObject order;
            while ((string)(order = await Fetch())["status"] == "processing")
            {
                await Task.Delay(1000);
            }
            if ((string)order["status"] != "valid")
            {
                throw new InvalidOperationException("ACME order " + url + " is " + order["status"] + ": " + order["error"]);
            }
            return new CertificateChain((await context.Post(new Uri((string)order["certificate"]), null)).Body);
        }
    }

    internal class AuthorizationContext : ResourceContext, IAuthorizationContext
    {
        internal AuthorizationContext(AcmeContext context, Uri url) : base(context, url)
        {
        }

        public async Task<IChallengeContext> Http()
        {
            var challenge = (await Fetch())["challenges"].First(c => (string)c["type"] == "http-01");
            return new ChallengeContext(context, new Uri((string)challenge["url"]), (string)challenge["token"]);
        }
    }

    internal class ChallengeContext : ResourceContext, IChallengeContext
    {
        internal ChallengeContext(AcmeContext context, Uri url, string token) : base(context, url)
        {
            Token = token;
        }

        public string Token { get; }

        public string KeyAuthz => context.KeyAuthorization(Token);

        public async Task<Challenge> Resource()
        {
            return (await Fetch()).ToObject<Challenge>();
        }

        public async Task<Challenge> Validate()
        {
            return JObject.Parse((await context.Post(url, new JObject())).Body).ToObject<Challenge>();
        }
    }
}

namespace Certes.Acme.Resource
{
    public enum ChallengeStatus
    {
        Pending,
        Processing,
        Valid,
        Invalid
    }

    public class Challenge
    {
        public Uri Url { get; set; }

        public string Type { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ChallengeStatus? Status { get; set; }

        public AcmeError Error { get; set; }
    }

    /// <summary>An ACME problem document (RFC 7807), as a challenge's error.</summary>
    public class AcmeError
    {
        public Identifier Identifier { get; set; }

        public int? Status { get; set; }

        public string Type { get; set; }

        public string Detail { get; set; }

        public IList<AcmeError> Subproblems { get; set; }
    }

    public class Identifier
    {
        public string Type { get; set; }

        public string Value { get; set; }

        public override string ToString()
        {
            return Type + ":" + Value;
        }
    }
}

// Stand-in for the third-party OpenID library: OpenID 2.0 indirect messages carried in the query
// string, without associations or signatures. The provider's endpoint control takes a relying
// party's checkid request (openid.mode, .return_to, .realm, .identity, .claimed_id and the sreg and
// pape extensions) and keeps it in the session as the pending request; SendResponse redirects the
// browser back to return_to with openid.mode id_res (asserted) or cancel, and the extension answers.
// The relying party finds a provider by the <link rel="openid2.provider"> of the identifier's page
// (as the identity endpoint control renders it), redirects there, and reads the answer back.

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;

namespace DotNetOpenAuth.Messaging
{
    public interface IDirectWebRequestHandler
    {
    }

    /// <summary>
    /// Empty in this stub. The library's StandardWebRequestHandler is the one that makes the HTTP
    /// requests used for discovery and direct messages.
    /// </summary>
    public class StandardWebRequestHandler : IDirectWebRequestHandler
    {
    }

    public class Channel
    {
        private readonly IDirectWebRequestHandler _handler = new StandardWebRequestHandler();

        public IDirectWebRequestHandler WebRequestHandler
        {
            get { return _handler; }
        }
    }

    internal static class Message
    {
        /// <summary>
        /// The url with the fields added to its query string.
        /// </summary>
        internal static string AddFields(string url, IDictionary<string, string> fields)
        {
            StringBuilder result = new StringBuilder(url);
            bool first = !url.Contains("?");
            foreach (KeyValuePair<string, string> field in fields)
            {
                if (field.Value == null)
                {
                    continue;
                }
                result.Append(first ? '?' : '&').Append(HttpUtility.UrlEncode(field.Key)).Append('=').Append(HttpUtility.UrlEncode(field.Value));
                first = false;
            }
            return result.ToString();
        }

        internal static NameValueCollection Fields(HttpRequest request)
        {
            NameValueCollection fields = new NameValueCollection();
            fields.Add(request.QueryString);
            if (request.HttpMethod == "POST" && request.Form["openid.mode"] != null)
            {
                fields.Add(request.Form);
            }
            return fields;
        }
    }
}

namespace DotNetOpenAuth.OpenId
{
    public enum RelyingPartyDiscoveryResult
    {
        NoServiceDocument,
        Success
    }

    /// <summary>
    /// An OpenID identifier: the URL (or XRI) a user is known by.
    /// </summary>
    [Serializable]
    public class Identifier
    {
        private readonly string _value;

        public Identifier(string value)
        {
            _value = value;
        }

        public static implicit operator Identifier(Uri uri)
        {
            return uri == null ? null : new Identifier(uri.AbsoluteUri);
        }

        public static implicit operator Identifier(string value)
        {
            return value == null ? null : new Identifier(value);
        }

        public static explicit operator string(Identifier identifier)
        {
            return identifier == null ? null : identifier._value;
        }

        public override string ToString()
        {
            return _value;
        }

        public override bool Equals(object obj)
        {
            Identifier other = obj as Identifier;
            return other != null && other._value == _value;
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }
    }

    /// <summary>
    /// The address pattern of the sites a relying party covers.
    /// </summary>
    [Serializable]
    public class Realm
    {
        private readonly string _value;

        public Realm(string value)
        {
            _value = value;
        }

        public static explicit operator string(Realm realm)
        {
            return realm == null ? null : realm._value;
        }

        public override string ToString()
        {
            return _value;
        }
    }

    public interface IOpenIdMessageExtension
    {
    }

    internal static class Protocol
    {
        internal const string IdentifierSelect = "http://specs.openid.net/auth/2.0/identifier_select";
        internal const string SregNamespace = "http://openid.net/extensions/sreg/1.1";
        internal const string PapeNamespace = "http://specs.openid.net/extensions/pape/1.0";
    }
}

namespace DotNetOpenAuth.OpenId.Messages
{
    // Named by the code's using directives only.
    internal static class NamespaceHolder
    {
    }
}

namespace DotNetOpenAuth.OpenId.Extensions.AttributeExchange
{
    // Named by the code's using directives only.
    internal static class NamespaceHolder
    {
    }
}

namespace DotNetOpenAuth.OpenId.Extensions.SimpleRegistration
{
    public enum DemandLevel
    {
        NoRequest,
        Request,
        Require
    }

    public enum Gender
    {
        Male,
        Female
    }

    /// <summary>
    /// The profile fields a relying party asks for (openid.sreg.required / .optional).
    /// </summary>
    [Serializable]
    public class ClaimsRequest : IOpenIdMessageExtension
    {
        public DemandLevel BirthDate { get; set; }
        public DemandLevel Country { get; set; }
        public DemandLevel Email { get; set; }
        public DemandLevel FullName { get; set; }
        public DemandLevel Gender { get; set; }
        public DemandLevel Language { get; set; }
        public DemandLevel Nickname { get; set; }
        public DemandLevel PostalCode { get; set; }
        public DemandLevel TimeZone { get; set; }

        public ClaimsResponse CreateResponse()
        {
            return new ClaimsResponse();
        }

        internal static readonly string[] FieldNames = { "dob", "country", "email", "fullname", "gender", "language", "nickname", "postcode", "timezone" };

        internal DemandLevel this[string field]
        {
            get
            {
                switch (field)
                {
                    case "dob": return BirthDate;
                    case "country": return Country;
                    case "email": return Email;
                    case "fullname": return FullName;
                    case "gender": return Gender;
                    case "language": return Language;
                    case "nickname": return Nickname;
                    case "postcode": return PostalCode;
                    default: return TimeZone;
                }
            }
            set
            {
                switch (field)
                {
                    case "dob": BirthDate = value; break;
                    case "country": Country = value; break;
                    case "email": Email = value; break;
                    case "fullname": FullName = value; break;
                    case "gender": Gender = value; break;
                    case "language": Language = value; break;
                    case "nickname": Nickname = value; break;
                    case "postcode": PostalCode = value; break;
                    case "timezone": TimeZone = value; break;
                }
            }
        }

        internal static ClaimsRequest Read(NameValueCollection fields)
        {
            if (fields["openid.ns.sreg"] == null && fields["openid.sreg.required"] == null && fields["openid.sreg.optional"] == null)
            {
                return null;
            }
            ClaimsRequest request = new ClaimsRequest();
            foreach (string name in (fields["openid.sreg.optional"] ?? string.Empty).Split(','))
            {
                request[name.Trim()] = DemandLevel.Request;
            }
            foreach (string name in (fields["openid.sreg.required"] ?? string.Empty).Split(','))
            {
                request[name.Trim()] = DemandLevel.Require;
            }
            return request;
        }

        internal void Write(IDictionary<string, string> fields)
        {
            List<string> required = new List<string>();
            List<string> optional = new List<string>();
            foreach (string name in FieldNames)
            {
                if (this[name] == DemandLevel.Require)
                {
                    required.Add(name);
                }
                else if (this[name] == DemandLevel.Request)
                {
                    optional.Add(name);
                }
            }
            fields["openid.ns.sreg"] = Protocol.SregNamespace;
            fields["openid.sreg.required"] = string.Join(",", required.ToArray());
            fields["openid.sreg.optional"] = string.Join(",", optional.ToArray());
        }
    }

    /// <summary>
    /// The profile fields a provider gives (openid.sreg.*).
    /// </summary>
    [Serializable]
    public class ClaimsResponse : IOpenIdMessageExtension
    {
        public DateTime? BirthDate { get; set; }
        public string Country { get; set; }
        public string Email { get; set; }
        public string FullName { get; set; }
        public Gender? Gender { get; set; }
        public string Language { get; set; }
        public string Nickname { get; set; }
        public string PostalCode { get; set; }
        public string TimeZone { get; set; }

        /// <summary>
        /// The language and country as a culture; null when the language is not one.
        /// </summary>
        public CultureInfo Culture
        {
            get
            {
                if (string.IsNullOrEmpty(Language))
                {
                    return null;
                }
                try
                {
                    return new CultureInfo(string.IsNullOrEmpty(Country) ? Language : Language + "-" + Country);
                }
                catch (ArgumentException)
                {
                    return null;
                }
            }
            set
            {
                if (value == null)
                {
                    Language = null;
                    return;
                }
                Language = value.TwoLetterISOLanguageName;
                if (!value.IsNeutralCulture && value.Name.Contains("-"))
                {
                    Country = value.Name.Substring(value.Name.LastIndexOf('-') + 1);
                }
            }
        }

        internal void Write(IDictionary<string, string> fields)
        {
            fields["openid.ns.sreg"] = Protocol.SregNamespace;
            fields["openid.sreg.dob"] = BirthDate.HasValue ? BirthDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : null;
            fields["openid.sreg.country"] = Country;
            fields["openid.sreg.email"] = Email;
            fields["openid.sreg.fullname"] = FullName;
            fields["openid.sreg.gender"] = Gender.HasValue ? (Gender.Value == SimpleRegistration.Gender.Male ? "M" : "F") : null;
            fields["openid.sreg.language"] = Language;
            fields["openid.sreg.nickname"] = Nickname;
            fields["openid.sreg.postcode"] = PostalCode;
            fields["openid.sreg.timezone"] = TimeZone;
        }

        internal static ClaimsResponse Read(NameValueCollection fields)
        {
            if (fields["openid.ns.sreg"] == null)
            {
                return null;
            }
            ClaimsResponse response = new ClaimsResponse();
            DateTime dob;
            if (DateTime.TryParseExact(fields["openid.sreg.dob"], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dob))
            {
                response.BirthDate = dob;
            }
            response.Country = fields["openid.sreg.country"];
            response.Email = fields["openid.sreg.email"];
            response.FullName = fields["openid.sreg.fullname"];
            string gender = fields["openid.sreg.gender"];
            response.Gender = gender == "M" ? SimpleRegistration.Gender.Male : gender == "F" ? SimpleRegistration.Gender.Female : (Gender?)null;
            response.Language = fields["openid.sreg.language"];
            response.Nickname = fields["openid.sreg.nickname"];
            response.PostalCode = fields["openid.sreg.postcode"];
            response.TimeZone = fields["openid.sreg.timezone"];
            return response;
        }
    }
}

namespace DotNetOpenAuth.OpenId.Extensions.ProviderAuthenticationPolicy
{
    public enum NistAssuranceLevel
    {
        InsufficientForLevel1,
        Level1,
        Level2,
        Level3,
        Level4
    }

    [Serializable]
    public class PolicyRequest : IOpenIdMessageExtension
    {
        internal static PolicyRequest Read(NameValueCollection fields)
        {
            // Only the presence of openid.ns.pape is checked. The library's PolicyRequest also
            // reads the preferred policies and the maximum authentication age, which this stub
            // drops.
            return fields["openid.ns.pape"] != null ? new PolicyRequest() : null;
        }
    }

    [Serializable]
    public class PolicyResponse : IOpenIdMessageExtension
    {
        public NistAssuranceLevel? NistAssuranceLevel { get; set; }

        internal void Write(IDictionary<string, string> fields)
        {
            fields["openid.ns.pape"] = Protocol.PapeNamespace;
            // A fixed value in this stub. The library's PolicyResponse writes its ActualPolicies
            // list here.
            fields["openid.pape.auth_policies"] = "none";
            fields["openid.pape.nist_auth_level"] = NistAssuranceLevel.HasValue ? ((int)NistAssuranceLevel.Value).ToString(CultureInfo.InvariantCulture) : null;
        }
    }
}

namespace DotNetOpenAuth.OpenId.Provider
{
    using DotNetOpenAuth.Messaging;
    using DotNetOpenAuth.OpenId.Extensions.ProviderAuthenticationPolicy;
    using DotNetOpenAuth.OpenId.Extensions.SimpleRegistration;

    public interface IHostProcessedRequest
    {
        Realm Realm { get; }
        RelyingPartyDiscoveryResult IsReturnUrlDiscoverable(IDirectWebRequestHandler webRequestHandler);
        T GetExtension<T>() where T : IOpenIdMessageExtension;
        void AddResponseExtension(IOpenIdMessageExtension extension);
    }

    public interface IAuthenticationRequest : IHostProcessedRequest
    {
        bool IsDirectedIdentity { get; }
        Identifier LocalIdentifier { get; set; }
        Identifier ClaimedIdentifier { get; set; }
        bool? IsAuthenticated { get; set; }
    }

    public interface IAnonymousRequest : IHostProcessedRequest
    {
        bool? IsApproved { get; set; }
    }

    /// <summary>
    /// A relying party's request, kept in the session while the user decides.
    /// </summary>
    [Serializable]
    internal class HostProcessedRequest : IAuthenticationRequest, IAnonymousRequest
    {
        private readonly List<IOpenIdMessageExtension> _extensions = new List<IOpenIdMessageExtension>();
        private readonly List<IOpenIdMessageExtension> _responseExtensions = new List<IOpenIdMessageExtension>();

        internal HostProcessedRequest(NameValueCollection fields, string endpoint)
        {
            ReturnTo = fields["openid.return_to"];
            Realm = new Realm(fields["openid.realm"] ?? fields["openid.trust_root"] ?? ReturnTo);
            Endpoint = endpoint;
            IsAuthentication = fields["openid.identity"] != null;
            if (IsAuthentication)
            {
                LocalIdentifier = fields["openid.identity"];
                ClaimedIdentifier = fields["openid.claimed_id"] ?? fields["openid.identity"];
            }
            ClaimsRequest claims = ClaimsRequest.Read(fields);
            if (claims != null)
            {
                _extensions.Add(claims);
            }
            PolicyRequest policy = PolicyRequest.Read(fields);
            if (policy != null)
            {
                _extensions.Add(policy);
            }
        }

        internal string ReturnTo { get; private set; }
        internal string Endpoint { get; private set; }
        internal bool IsAuthentication { get; private set; }

        public Realm Realm { get; private set; }

        public bool IsDirectedIdentity
        {
            get { return (string)LocalIdentifier == Protocol.IdentifierSelect; }
        }

        public Identifier LocalIdentifier { get; set; }
        public Identifier ClaimedIdentifier { get; set; }
        public bool? IsAuthenticated { get; set; }
        public bool? IsApproved { get; set; }

        /// <summary>
        /// Success when the return address lies within the realm.
        /// </summary>
        public RelyingPartyDiscoveryResult IsReturnUrlDiscoverable(IDirectWebRequestHandler webRequestHandler)
        {
            string realm = (string)Realm;
            return ReturnTo != null && realm != null && ReturnTo.StartsWith(realm.Replace("*.", string.Empty), StringComparison.OrdinalIgnoreCase)
                ? RelyingPartyDiscoveryResult.Success
                : RelyingPartyDiscoveryResult.NoServiceDocument;
        }

        public T GetExtension<T>() where T : IOpenIdMessageExtension
        {
            foreach (IOpenIdMessageExtension extension in _extensions)
            {
                if (extension is T)
                {
                    return (T)extension;
                }
            }
            return default(T);
        }

        public void AddResponseExtension(IOpenIdMessageExtension extension)
        {
            _responseExtensions.Add(extension);
        }

        /// <summary>
        /// The address the browser is sent back to with the answer.
        /// </summary>
        internal string ResponseUrl()
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            fields["openid.ns"] = "http://specs.openid.net/auth/2.0";
            bool positive = IsAuthentication ? IsAuthenticated == true : IsApproved == true;
            // Only id_res or cancel come out of this stub. The library, following OpenID 2.0,
            // answers a declined checkid_immediate with setup_needed instead of cancel.
            fields["openid.mode"] = positive ? "id_res" : "cancel";
            if (positive)
            {
                fields["openid.op_endpoint"] = Endpoint;
                fields["openid.return_to"] = ReturnTo;
                fields["openid.response_nonce"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture) + Guid.NewGuid().ToString("N");
                if (IsAuthentication)
                {
                    Identifier claimed = IsDirectedIdentity || (string)ClaimedIdentifier == Protocol.IdentifierSelect ? LocalIdentifier : ClaimedIdentifier;
                    fields["openid.claimed_id"] = (string)claimed;
                    fields["openid.identity"] = (string)LocalIdentifier;
                }
                foreach (IOpenIdMessageExtension extension in _responseExtensions)
                {
                    if (extension is ClaimsResponse)
                    {
                        ((ClaimsResponse)extension).Write(fields);
                    }
                    else if (extension is PolicyResponse)
                    {
                        ((PolicyResponse)extension).Write(fields);
                    }
                }
            }
            return Message.AddFields(ReturnTo, fields);
        }
    }

    public class OpenIdProvider
    {
        private readonly Channel _channel = new Channel();

        public Channel Channel
        {
            get { return _channel; }
        }
    }

    public class AuthenticationChallengeEventArgs : EventArgs
    {
        internal AuthenticationChallengeEventArgs(IAuthenticationRequest request)
        {
            Request = request;
        }

        public IAuthenticationRequest Request { get; private set; }
    }

    public class AnonymousRequestEventArgs : EventArgs
    {
        internal AnonymousRequestEventArgs(IAnonymousRequest request)
        {
            Request = request;
        }

        public IAnonymousRequest Request { get; private set; }
    }

    /// <summary>
    /// The provider's endpoint: placed on the page relying parties send their requests to. A checkid
    /// request becomes the pending request, and AuthenticationChallenge or AnonymousRequest is
    /// raised for the page to send the user to the page that asks for a decision.
    /// </summary>
    public class ProviderEndpoint : Control
    {
        private const string PendingRequestKey = "DotNetOpenAuth.OpenId.Provider.PendingRequest";
        private static readonly OpenIdProvider _provider = new OpenIdProvider();

        public event EventHandler<AuthenticationChallengeEventArgs> AuthenticationChallenge;
        public event EventHandler<AnonymousRequestEventArgs> AnonymousRequest;

        public static OpenIdProvider Provider
        {
            get { return _provider; }
        }

        public static IHostProcessedRequest PendingRequest
        {
            get { return HttpContext.Current.Session == null ? null : HttpContext.Current.Session[PendingRequestKey] as IHostProcessedRequest; }
            set { HttpContext.Current.Session[PendingRequestKey] = value; }
        }

        public static IAuthenticationRequest PendingAuthenticationRequest
        {
            get
            {
                HostProcessedRequest request = PendingRequest as HostProcessedRequest;
                return request != null && request.IsAuthentication ? request : null;
            }
        }

        public static IAnonymousRequest PendingAnonymousRequest
        {
            get
            {
                HostProcessedRequest request = PendingRequest as HostProcessedRequest;
                return request != null && !request.IsAuthentication ? request : null;
            }
        }

        /// <summary>
        /// Sends the answer to the pending request back to the relying party and forgets the request.
        /// </summary>
        public static void SendResponse()
        {
            HostProcessedRequest request = (HostProcessedRequest)PendingRequest;
            PendingRequest = null;
            HttpContext.Current.Response.Redirect(request.ResponseUrl());
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            NameValueCollection fields = Message.Fields(Page.Request);
            string mode = fields["openid.mode"];
            if (mode != "checkid_setup" && mode != "checkid_immediate")
            {
                return;
            }
            HostProcessedRequest request = new HostProcessedRequest(fields, Page.Request.Url.GetLeftPart(UriPartial.Path));
            PendingRequest = request;
            if (request.IsAuthentication)
            {
                if (AuthenticationChallenge != null)
                {
                    AuthenticationChallenge(this, new AuthenticationChallengeEventArgs(request));
                }
            }
            else if (AnonymousRequest != null)
            {
                AnonymousRequest(this, new AnonymousRequestEventArgs(request));
            }
        }
    }

    public class IdentityEndpointNormalizationEventArgs : EventArgs
    {
        internal IdentityEndpointNormalizationEventArgs(Uri userSuppliedIdentifier)
        {
            UserSuppliedIdentifier = userSuppliedIdentifier;
            NormalizedIdentifier = userSuppliedIdentifier;
        }

        public Uri UserSuppliedIdentifier { get; private set; }
        public Uri NormalizedIdentifier { get; set; }
    }

    /// <summary>
    /// Makes the page an identity page: renders the provider's address (and the local identifier)
    /// as link elements. When the requested address is not the normalized one, the browser is sent
    /// to the normalized address.
    /// </summary>
    public class IdentityEndpoint : Control
    {
        public string ProviderEndpointUrl { get; set; }
        public string ProviderLocalIdentifier { get; set; }

        public event EventHandler<IdentityEndpointNormalizationEventArgs> NormalizeUri;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (NormalizeUri == null || Page.IsPostBack || Page.Request.HttpMethod != "GET")
            {
                return;
            }
            IdentityEndpointNormalizationEventArgs args = new IdentityEndpointNormalizationEventArgs(Page.Request.Url);
            NormalizeUri(this, args);
            if (args.NormalizedIdentifier != null && args.NormalizedIdentifier.AbsoluteUri != Page.Request.Url.AbsoluteUri && ProviderEndpoint.PendingRequest == null)
            {
                Page.Response.Redirect(args.NormalizedIdentifier.AbsoluteUri);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (string.IsNullOrEmpty(ProviderEndpointUrl))
            {
                return;
            }
            writer.Write("<link rel=\"openid2.provider\" href=\"" + HttpUtility.HtmlAttributeEncode(new Uri(Page.Request.Url, ResolveUrl(ProviderEndpointUrl)).AbsoluteUri) + "\" />");
            if (!string.IsNullOrEmpty(ProviderLocalIdentifier))
            {
                writer.Write("<link rel=\"openid2.local_id\" href=\"" + HttpUtility.HtmlAttributeEncode(new Uri(Page.Request.Url, ResolveUrl(ProviderLocalIdentifier)).AbsoluteUri) + "\" />");
            }
        }
    }
}

namespace DotNetOpenAuth.OpenId.RelyingParty
{
    using DotNetOpenAuth.Messaging;
    using DotNetOpenAuth.OpenId.Extensions.SimpleRegistration;

    public enum AuthenticationStatus
    {
        Canceled,
        Failed,
        SetupRequired,
        ExtensionsOnly,
        Authenticated
    }

    public interface IAuthenticationRequest
    {
        void AddExtension(IOpenIdMessageExtension extension);
        void RedirectToProvider();
    }

    public interface IAuthenticationResponse
    {
        AuthenticationStatus Status { get; }
        Identifier ClaimedIdentifier { get; }
        string FriendlyIdentifierForDisplay { get; }
        Exception Exception { get; }
        T GetExtension<T>() where T : IOpenIdMessageExtension;
    }

    internal class AuthenticationRequest : IAuthenticationRequest
    {
        private readonly Dictionary<string, string> _fields = new Dictionary<string, string>();
        private readonly string _endpoint;

        internal AuthenticationRequest(string endpoint, string claimedIdentifier, string localIdentifier, Realm realm, Uri returnTo)
        {
            _endpoint = endpoint;
            _fields["openid.ns"] = "http://specs.openid.net/auth/2.0";
            _fields["openid.mode"] = "checkid_setup";
            _fields["openid.claimed_id"] = claimedIdentifier;
            _fields["openid.identity"] = localIdentifier;
            _fields["openid.return_to"] = returnTo.AbsoluteUri;
            _fields["openid.realm"] = (string)realm;
        }

        public void AddExtension(IOpenIdMessageExtension extension)
        {
            // Every extension except ClaimsRequest is silently dropped in this stub. The library
            // adds any extension it is given, PolicyRequest included, to the outgoing message.
            ClaimsRequest claims = extension as ClaimsRequest;
            if (claims != null)
            {
                claims.Write(_fields);
            }
        }

        public void RedirectToProvider()
        {
            HttpContext.Current.Response.Redirect(Message.AddFields(_endpoint, _fields));
        }
    }

    internal class AuthenticationResponse : IAuthenticationResponse
    {
        private readonly NameValueCollection _fields;

        internal AuthenticationResponse(NameValueCollection fields)
        {
            _fields = fields;
            // Only Authenticated, Canceled or Failed come out of this stub, so SetupRequired and
            // ExtensionsOnly never appear. The library reports SetupRequired for a setup_needed
            // answer and checks the assertion before calling it Authenticated.
            Status = fields["openid.mode"] == "id_res" ? AuthenticationStatus.Authenticated :
                fields["openid.mode"] == "cancel" ? AuthenticationStatus.Canceled : AuthenticationStatus.Failed;
            if (Status == AuthenticationStatus.Authenticated)
            {
                ClaimedIdentifier = fields["openid.claimed_id"];
            }
        }

        public AuthenticationStatus Status { get; private set; }
        public Identifier ClaimedIdentifier { get; private set; }
        /// <summary>
        /// Never set in this stub, so it stays null even when Status is Failed. The library gives
        /// the failure's details here when it has them.
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// The claimed identifier without its scheme and trailing slash.
        /// </summary>
        public string FriendlyIdentifierForDisplay
        {
            get
            {
                string value = (string)ClaimedIdentifier;
                return value == null ? null : Regex.Replace(value, "^https?://", string.Empty).TrimEnd('/');
            }
        }

        public T GetExtension<T>() where T : IOpenIdMessageExtension
        {
            // Only ClaimsResponse is read in this stub, and any other extension type,
            // PolicyResponse included, gives null. The library reads any extension it knows from
            // the response.
            object extension = typeof(T) == typeof(ClaimsResponse) ? ClaimsResponse.Read(_fields) : null;
            return (T)extension;
        }
    }

    public class OpenIdRelyingParty
    {
        /// <summary>
        /// The answer of a provider in the current request, or null when the request holds none.
        /// </summary>
        public IAuthenticationResponse GetResponse()
        {
            NameValueCollection fields = Message.Fields(HttpContext.Current.Request);
            string mode = fields["openid.mode"];
            return mode == "id_res" || mode == "cancel" || mode == "error" ? new AuthenticationResponse(fields) : null;
        }

        /// <summary>
        /// A request to the provider of the identifier, found on the identifier's page.
        /// </summary>
        public IAuthenticationRequest CreateRequest(Identifier userSuppliedIdentifier, Realm realm, Uri returnTo)
        {
            string identifier = (string)userSuppliedIdentifier;
            if (!identifier.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !identifier.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                identifier = "http://" + identifier;
            }
            string page;
            using (WebClient client = new WebClient())
            {
                page = client.DownloadString(identifier);
            }
            // The pattern needs rel before href, both in double quotes, exactly as
            // IdentityEndpoint renders them, or the request throws. The library tries XRDS (Yadis)
            // discovery before HTML and is not tied to one attribute order.
            Match provider = Regex.Match(page, "<link rel=\"openid2.provider\" href=\"([^\"]*)\"");
            if (!provider.Success)
            {
                throw new ProtocolException("No OpenID endpoint found for " + identifier);
            }
            Match local = Regex.Match(page, "<link rel=\"openid2.local_id\" href=\"([^\"]*)\"");
            string localIdentifier = local.Success ? HttpUtility.HtmlDecode(local.Groups[1].Value) : identifier;
            return new AuthenticationRequest(HttpUtility.HtmlDecode(provider.Groups[1].Value), identifier, localIdentifier, realm, returnTo);
        }
    }

    public class ProtocolException : Exception
    {
        public ProtocolException(string message)
            : base(message)
        {
        }
    }
}

/*
 * Hands out API tokens and licence verdicts for a licence string by asking one of two SOAP clients
 * and keeping the answers in the shared IMemoryCache. Each public call first builds a key from the
 * licence and returns a cached entry that is still valid. Otherwise it opens a fresh client,
 * awaits the remote call, caches a usable answer with an absolute expiry one _lifetime ahead, and
 * wraps it in a RemoteApiResult. Errors from the call are logged and turned into a result with
 * Success false. Those results are not cached, so the next call asks again.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using privoLio.AIIntegration.Service.Options;

namespace privoLio.AIIntegration.Service
{
    /// <summary>
    /// Licence checks and API tokens through the licensing SOAP services (AuthService for the
    /// production API, AuthServiceEdge for the edge API) at the addresses of the Endpoint settings.
    /// Answers are cached: a token until it expires, a licence check for an hour.
    /// </summary>
    public class Auth : IAuth
    {
        /// <summary>
        /// Both tokens and licence verdicts use this lifetime, so a token fetched at 10:00 is
        /// reused until 11:00.
        /// </summary>
        private static readonly TimeSpan _lifetime = TimeSpan.FromHours(1);

        private readonly IMemoryCache _cache;
        private readonly EndpointOptions _endpointOptions;
        private readonly ILogger<Auth> _logger;

        public Auth(IMemoryCache cache, IOptions<EndpointOptions> endpointOptions, ILogger<Auth> logger)
        {
            _cache = cache;
            _endpointOptions = endpointOptions.Value;
            _logger = logger;
        }

        public async Task<RemoteApiResult<ApiToken>> GetAuthTokenAsync(string license, bool forEdgeApi)
        {
            // Key example: licence ABC for the edge API gives "ApiToken:True:ABC", so the edge and
            // production tokens for one licence are cached apart.
            string key = $"{nameof(ApiToken)}:{forEdgeApi}:{license}";
            // The expiry is checked here as well, so an entry past its time is not handed out even
            // if the cache still holds it.
            if (_cache.TryGetValue(key, out ApiToken? cached) && cached!.Expiration > DateTime.Now)
            {
                return new RemoteApiResult<ApiToken>(true, cached);
            }

            try
            {
                string? value;
                if (forEdgeApi)
                {
                    using var client = EdgeClient();
                    // A reply without a body yields null, which is treated below as a refusal.
                    value = (await client.AuthenticateAsync(license)).Body?.Enc_return;
                }
                else
                {
                    using var client = ProductionClient();
                    value = (await client.AuthenticateAsync(license)).Body?.Enc_return;
                }

                // An empty answer is a refusal: the call succeeded, but there is no token.
                if (string.IsNullOrEmpty(value))
                {
                    // Refusals are not cached, so each call for a refused licence reaches the
                    // service again.
                    return new RemoteApiResult<ApiToken>(true, null!);
                }

                var token = new ApiToken(value, DateTime.Now.Add(_lifetime));
                _cache.Set(key, token, token.Expiration);
                return new RemoteApiResult<ApiToken>(true, token);
            }
            catch (Exception ex)
            {
                _logger.LogError($"{nameof(Auth)}: licensing service could not be reached ({ex.Message})");
                // Success false tells callers that the service failed, not the licence; nothing is
                // cached, so the next call retries.
                return new RemoteApiResult<ApiToken>(false, null!);
            }
        }

        public async Task<RemoteApiResult<bool>> IsAllowedAsync(string license)
        {
            // Key example: "IsAllowed:ABC". There is one entry per licence because only the
            // production client is asked.
            string key = $"{nameof(IsAllowed)}:{license}";
            if (_cache.TryGetValue(key, out IsAllowed? cached) && cached!.Expires > DateTime.Now)
            {
                return new RemoteApiResult<bool>(true, cached.Value);
            }

            try
            {
                using var client = ProductionClient();
                string? value = (await client.IsAllowedAsync(license)).Body?.Enc_return;
                // Only a reply that bool.TryParse reads as true counts: "True" or "true" gives
                // true, while null, "1" or "yes" give false. A false verdict is cached for the
                // full hour, just like a true one.
                var isAllowed = new IsAllowed
                {
                    Value = bool.TryParse(value, out bool allowed) && allowed,
                    Expires = DateTime.Now.Add(_lifetime)
                };
                _cache.Set(key, isAllowed, isAllowed.Expires);
                return new RemoteApiResult<bool>(true, isAllowed.Value);
            }
            catch (Exception ex)
            {
                _logger.LogError($"{nameof(Auth)}: licensing service could not be reached ({ex.Message})");
                // Here false means unknown rather than refused, so callers must check Success
                // first.
                return new RemoteApiResult<bool>(false, false);
            }
        }

        /// <summary>
        /// This service knows no demo licence, so every licence is checked remotely.
        /// </summary>
        public bool IsDemo(string license)
        {
            return false;
        }

        private AuthService.VelmetorWebService2SoapClient ProductionClient()
        {
            var endpoint = AuthService.VelmetorWebService2SoapClient.EndpointConfiguration.VelmetorWebService2Soap;
            // An empty or missing address falls back to the endpoint the generated client is
            // configured with; otherwise the configured address replaces it.
            return string.IsNullOrEmpty(_endpointOptions.AuthServiceAddress)
                ? new AuthService.VelmetorWebService2SoapClient(endpoint)
                : new AuthService.VelmetorWebService2SoapClient(endpoint, _endpointOptions.AuthServiceAddress);
        }

        private AuthServiceEdge.VelmetorWebServiceEdgeSoapClient EdgeClient()
        {
            var endpoint = AuthServiceEdge.VelmetorWebServiceEdgeSoapClient.EndpointConfiguration.VelmetorWebServiceEdgeSoap;
            // The edge client uses the same fallback rule with its own address setting.
            return string.IsNullOrEmpty(_endpointOptions.AuthServiceEdgeAddress)
                ? new AuthServiceEdge.VelmetorWebServiceEdgeSoapClient(endpoint)
                : new AuthServiceEdge.VelmetorWebServiceEdgeSoapClient(endpoint, _endpointOptions.AuthServiceEdgeAddress);
        }
    }
}

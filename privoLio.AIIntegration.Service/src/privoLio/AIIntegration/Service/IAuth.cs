/*
 * Licensing operations used by controllers; each RemoteApiResult separates whether the remote call
 * worked from what it returned.
 */
using Microsoft.Extensions.Caching.Memory;
using AuthService;
using AuthServiceEdge;

namespace privoLio.AIIntegration.Service
{
    public interface IAuth
    {
        Task<RemoteApiResult<ApiToken>> GetAuthTokenAsync(string license, bool forEdgeApi);

        Task<RemoteApiResult<bool>> IsAllowedAsync(string license);

        bool IsDemo(string license);
    }
} 

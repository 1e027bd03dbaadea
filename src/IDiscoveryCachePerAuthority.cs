/*
 * Describes a per-authority discovery cache: register an authority URL with TryAdd, check it with
 * Contains, then read its discovery document synchronously or asynchronously.
 */
using IdentityModel.Client;

namespace Garrolix.Identity;

public interface IDiscoveryCachePerAuthority
{
    DiscoveryDocumentResponse Get(string authorityUrl);
    
    Task<DiscoveryDocumentResponse> GetAsync(string authorityUrl);

    bool Contains(string authorityUrl);
    
    bool TryAdd(string authorityUrl, DiscoveryPolicy? policy = default);

    bool TryAdd(string authorityUrl, Func<HttpMessageInvoker> httpClientFunc, DiscoveryPolicy? policy = default);
}

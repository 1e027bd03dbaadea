/*
 * Keeps one IdentityModel DiscoveryCache per authority URL in a concurrent dictionary. Callers
 * must register an authority through TryAdd before calling Get or GetAsync, which look up the
 * cache by the exact URL string and return its discovery document.
 */
using System.Collections.Concurrent;
using IdentityModel.Client;

namespace Garrolix.Identity;

/// <summary>
/// Holds a dictionary of discovery caches, one per authority.
/// </summary>
public class DiscoveryCachePerAuthority : IDiscoveryCachePerAuthority
{
    private readonly ConcurrentDictionary<string, DiscoveryCache> _dictionary;

    public DiscoveryCachePerAuthority()
    {
        _dictionary = new ConcurrentDictionary<string, DiscoveryCache>();
    }

    public bool Contains(string authorityUrl)
    {
        return _dictionary.ContainsKey(authorityUrl);
    }

    /// <summary>
    /// Returns false if the URL is already registered. The new cache is built anyway and then
    /// discarded, so the first registered policy stays in effect.
    /// </summary>
    public bool TryAdd(string authorityUrl, DiscoveryPolicy? policy = default)
    {
        return _dictionary.TryAdd(authorityUrl, new DiscoveryCache(authorityUrl, policy));
    }

    public bool TryAdd(string authorityUrl, Func<HttpMessageInvoker> httpClientFunc, DiscoveryPolicy? policy = default)
    {
        return _dictionary.TryAdd(authorityUrl, new DiscoveryCache(authorityUrl, httpClientFunc, policy));
    }

    public DiscoveryDocumentResponse Get(string authorityUrl)
    {
        return GetAsync(authorityUrl).GetAwaiter().GetResult();
    }

    public async Task<DiscoveryDocumentResponse> GetAsync(string authorityUrl)
    {
        ArgumentNullException.ThrowIfNull(authorityUrl, nameof(authorityUrl));
        
        // Lookups never create a cache, so an unregistered URL throws.
        if (!_dictionary.TryGetValue(authorityUrl, out var discoveryCache))
        {
            throw new Exception("Discovery cache not found for authority url");
        }
        
        return await discoveryCache.GetAsync();
    }
}

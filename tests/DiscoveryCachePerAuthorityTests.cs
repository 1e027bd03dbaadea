/*
 * Tests the per-authority discovery cache against a loopback stub: exact-string registration,
 * cached document identity, concurrent adds, caller-supplied clients and policies, and refusal of
 * unknown or null authorities.
 */
using Garrolix.Identity.Stubs;
using IdentityModel.Client;
using Xunit;

namespace Garrolix.Identity.Tests;

public class DiscoveryCachePerAuthorityTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test starts and disposes its own listener
    /// on this fixed port.
    /// </summary>
    private readonly StubAuthority _authority = new(5319);
    private readonly DiscoveryCachePerAuthority _caches = new();

    public void Dispose() => _authority.Dispose();

    [Fact]
    public async Task Registers_an_authority_and_serves_its_cached_document()
    {
        Assert.True(_caches.TryAdd(_authority.Url));
        Assert.True(_caches.Contains(_authority.Url));
        // Lookup is by exact string, so a trailing slash names a different authority.
        Assert.False(_caches.Contains(_authority.Url + "/"));
        var document = await _caches.GetAsync(_authority.Url);
        Assert.Equal(_authority.Url, document.Issuer);
        // Same instance shows that Get returns the document that GetAsync cached.
        Assert.Same(document, _caches.Get(_authority.Url));
        // A failed assertion in any iteration surfaces as an AggregateException.
        Parallel.For(0, 999999, i => Assert.True(_caches.TryAdd($"{i}") && _caches.Contains($"{i}")));
    }

    [Fact]
    public async Task Fetches_through_the_callers_client_under_the_callers_policy()
    {
        var calls = 0;
        Func<HttpMessageInvoker> client = () => { calls++; return new HttpClient(); };
        _caches.TryAdd(_authority.Url, client, new DiscoveryPolicy());
        _caches.TryAdd("http://localhost:5319", client, new DiscoveryPolicy { AllowHttpOnLoopback = false });
        Assert.False((await _caches.GetAsync(_authority.Url)).IsError);
        Assert.Contains("HTTPS", (await _caches.GetAsync("http://localhost:5319")).Error);
        Assert.Equal(2, calls);
    }

    [Fact]
    public async Task Refuses_unknown_and_null_authorities_and_keeps_the_first_registration()
    {
        // ThrowsAsync matches the exact type, so a subclass of Exception would fail here.
        await Assert.ThrowsAsync<Exception>(() => _caches.GetAsync(_authority.Url));
        await Assert.ThrowsAsync<ArgumentNullException>(() => _caches.GetAsync(null!));
        // This first registration's strict loopback policy stays in force, so the fetch below
        // errors.
        Assert.True(_caches.TryAdd(_authority.Url, new DiscoveryPolicy { AllowHttpOnLoopback = false }));
        Assert.False(_caches.TryAdd(_authority.Url));
        Assert.True((await _caches.GetAsync(_authority.Url)).IsError);
    }
}

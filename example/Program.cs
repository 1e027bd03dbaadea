/*
 * Registers a loopback stub authority in the per-authority cache, then fetches and prints its
 * discovery document's issuer or error.
 */
using Garrolix.Identity;
using Garrolix.Identity.Stubs;

using var authority = new StubAuthority(5320);
IDiscoveryCachePerAuthority caches = new DiscoveryCachePerAuthority();
caches.TryAdd(authority.Url);
Console.WriteLine($"Registered: {caches.Contains(authority.Url)}");
var document = await caches.GetAsync(authority.Url);
Console.WriteLine(document.IsError
    ? $"Error: {document.Error}"
    : $"Issuer: {document.Issuer}");

// Stand-in for a real OpenID Connect authority: serves a discovery document and an empty key set on loopback.
using System.Net;
using System.Text;

namespace Garrolix.Identity.Stubs;

public sealed class StubAuthority : IDisposable
{
    private readonly HttpListener _listener = new();

    public string Url { get; }

    public StubAuthority(int port)
    {
        Url = $"http://127.0.0.1:{port}";
        _listener.Prefixes.Add(Url + "/");
        _listener.Start();
        _ = Serve();
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            var context = await _listener.GetContextAsync();
            // Real OpenID Connect providers also list required fields such as
            // authorization_endpoint; this gives only issuer and jwks_uri.
            var body = context.Request.Url!.AbsolutePath switch
            {
                "/.well-known/openid-configuration" =>
                    $"{{\"issuer\":\"{Url}\",\"jwks_uri\":\"{Url}/jwks\"}}",
                "/jwks" => "{\"keys\":[]}",
                _ => null
            };
            context.Response.StatusCode = body == null ? 404 : 200;
            context.Response.Close(Encoding.UTF8.GetBytes(body ?? ""), false);
        }
    }

    public void Dispose() => _listener.Close();
}

using System.Net;

namespace MCP_SSB.Tests;

/// <summary>
/// Answers HTTP requests in place of the licensing server and records what was sent.
/// Without a status it fails as an unreachable server does.
/// </summary>
internal sealed class FakeHandler(HttpStatusCode? status, string json = "{}") : HttpMessageHandler
{
    public List<(HttpRequestMessage Request, string Body)> Requests { get; } = new();

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        Requests.Add((request, request.Content == null ? "" : await request.Content.ReadAsStringAsync(cancellationToken)));
        return new HttpResponseMessage(status ?? throw new HttpRequestException("connection refused")) { Content = new StringContent(json) };
    }
}

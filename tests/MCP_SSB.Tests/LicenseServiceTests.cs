/*
 * Drives LicenseService through the real service graph from Program.CreateBuilder. The license key
 * and cache file are supplied in memory, and the HttpClient is replaced by one over a FakeHandler
 * that records every request. Each test checks how InitializeLicenseAsync ends, whether it stopped
 * the host through ApplicationStopping, which requests went out, and what became of the cache
 * file.
 */
using System.Net;
using System.Text.Json;
using MCP_SSB.Licensing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace MCP_SSB.Tests;

public class LicenseServiceTests
{
    private readonly string _cacheFile = Path.Combine(Path.GetTempPath(), $"mcp-ssb-{Guid.NewGuid()}.json");

    private IHost BuildHost(FakeHandler handler, string? licenseKey)
    {
        var builder = Program.CreateBuilder([]);
        // These values are added after the builder's default sources, so they override any
        // appsettings.json or environment entries with the same names.
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Licensing:LicenseKey"] = licenseKey,
            ["Licensing:CacheFile"] = _cacheFile
        });
        // This is registered after CreateBuilder's own HttpClient, so it wins when a single
        // HttpClient is resolved, and KeygenClient therefore talks to the fake handler.
        builder.Services.AddSingleton(new HttpClient(handler));
        return builder.Build();
    }

    private static bool StopRequested(IHost host) =>
        host.Services.GetRequiredService<IHostApplicationLifetime>().ApplicationStopping.IsCancellationRequested;

    [Fact]
    public void StatusBeforeInitialisation()
    {
        using var host = BuildHost(new FakeHandler(HttpStatusCode.OK), null);

        var status = host.Services.GetRequiredService<LicenseService>().GetLicenseStatus();

        Assert.Equal(false, status["IsValid"]);
        Assert.Equal(true, status["IsRequired"]);
        Assert.Equal("", status["LicenseKey"]);
        Assert.Equal("", status["Fingerprint"]);
        Assert.Equal(24.0, status["HeartbeatInterval"]);
        // ValidUntil is left out of the dictionary rather than set to null, so callers must check
        // whether the key exists.
        Assert.False(status.ContainsKey("ValidUntil"));
    }

    [Theory]
    [InlineData("NOT_FOUND")]
    [InlineData("FINGERPRINT_SCOPE_MISMATCH")]
    [InlineData("EXPIRED")]
    public async Task RefusedKeyStopsAfterOneValidation(string code)
    {
        // Each of these codes is a refusal that must end startup after the one validate-key call,
        // with no activation attempt and no cache file written.
        var handler = new FakeHandler(HttpStatusCode.OK, $$$"""{"data":null,"meta":{"valid":false,"code":"{{{code}}}","detail":"refused"}}""");
        using var host = BuildHost(handler, "TEST-KEY-1234");

        Assert.False(await host.Services.GetRequiredService<LicenseService>().InitializeLicenseAsync());
        Assert.True(StopRequested(host));

        var (request, body) = Assert.Single(handler.Requests);
        Assert.Equal(HttpMethod.Post, request.Method);
        Assert.EndsWith("/licenses/actions/validate-key", request.RequestUri!.AbsolutePath);
        var meta = JsonDocument.Parse(body).RootElement.GetProperty("meta");
        Assert.Equal("TEST-KEY-1234", meta.GetProperty("key").GetString());
        // The validation is scoped to this machine: the fingerprint sent must be the one the
        // registered IFingerprintService produces.
        Assert.Equal(host.Services.GetRequiredService<IFingerprintService>().GetFingerprint(),
            meta.GetProperty("scope").GetProperty("fingerprint").GetString());
        Assert.False(File.Exists(_cacheFile));
    }

    [Fact]
    public async Task UnactivatedMachineIsActivatedThenRevalidated()
    {
        // Every answer says NO_MACHINE for license lic-1, so the re-validation after activation fails too.
        var handler = new FakeHandler(HttpStatusCode.OK, """{"data":{"id":"lic-1"},"meta":{"valid":false,"code":"NO_MACHINE"}}""");
        using var host = BuildHost(handler, "TEST-KEY-1234");

        Assert.False(await host.Services.GetRequiredService<LicenseService>().InitializeLicenseAsync());
        Assert.True(StopRequested(host));

        // NO_MACHINE makes the service activate through the machines endpoint, using the license
        // id from the first answer, and then validate once more. That second answer is refused
        // too, and no further activation is attempted.
        Assert.Equal(["validate-key", "machines", "validate-key"], handler.Requests.Select(r => r.Request.RequestUri!.Segments[^1]));
        // Activation authenticates with the license key itself under the License authorization
        // scheme.
        Assert.Equal("License TEST-KEY-1234", handler.Requests[1].Request.Headers.Authorization?.ToString());
        Assert.Contains("\"id\":\"lic-1\"", handler.Requests[1].Body);
    }

    [Fact]
    public async Task NoKeyFailsWithoutRequest()
    {
        var handler = new FakeHandler(HttpStatusCode.OK);
        using var host = BuildHost(handler, null);

        Assert.False(await host.Services.GetRequiredService<LicenseService>().InitializeLicenseAsync());
        Assert.Empty(handler.Requests);
    }

    [Fact]
    public async Task CachedLicenseOfAnotherMachineIsClearedAndStops()
    {
        var handler = new FakeHandler(HttpStatusCode.OK);
        using var host = BuildHost(handler, "TEST-KEY-1234");
        // A cached license whose fingerprint differs from this machine's is rejected before any
        // network call, and the cache file is deleted.
        await host.Services.GetRequiredService<LicenseCacheService>().SaveLicenseAsync(new CachedLicense
        {
            LicenseKey = "TEST-KEY-1234",
            Fingerprint = new string('0', 64),
            ValidUntil = DateTime.UtcNow.AddDays(1),
            LastHeartbeat = DateTime.UtcNow
        });

        Assert.False(await host.Services.GetRequiredService<LicenseService>().InitializeLicenseAsync());
        Assert.True(StopRequested(host));
        Assert.False(File.Exists(_cacheFile));
        Assert.Empty(handler.Requests);
    }
}

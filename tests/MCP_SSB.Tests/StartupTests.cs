/*
 * Checks that the fingerprint service gives a stable 64-character upper-case hex fingerprint that
 * also appears in its hardware info. It also checks that NordicStatsApiClient binds to its
 * region's config and defaults to SSB.
 */
using MCP_SSB.Licensing;
using MCP_SSB.Services;
using Microsoft.Extensions.Logging.Abstractions;

namespace MCP_SSB.Tests;

public class StartupTests
{
    [Fact]
    public void FingerprintIsStableUpperCaseHex()
    {
        var service = new WindowsFingerprintService(NullLogger<WindowsFingerprintService>.Instance);

        var fingerprint = service.GetFingerprint();
        Assert.Matches("^[0-9A-F]{64}$", fingerprint);
        Assert.Equal(fingerprint, service.GetFingerprint());

        var info = service.GetHardwareInfo();
        Assert.Equal("Windows", info["Platform"]);
        Assert.Equal(fingerprint, info["Fingerprint"]);
    }

    [Fact]
    public void ClientIsBoundToItsRegionConfig()
    {
        var client = new NordicStatsApiClient(new HttpClient(), NordicRegion.SCB);
        Assert.Equal(NordicRegion.SCB, client.Region);
        Assert.Equal("https://statistikdatabasen.scb.se/api/v2", client.Config.BaseUrl);
        Assert.Equal("sv", client.Config.DefaultLanguage);

        Assert.Equal(NordicRegion.SSB, new NordicStatsApiClient(new HttpClient()).Region);
        // Guards the factory dictionary: a region added to the enum without a config entry makes
        // GetConfig throw here.
        Assert.All(Enum.GetValues<NordicRegion>(), region => Assert.NotNull(NordicStatsClientFactory.GetConfig(region)));
    }
}

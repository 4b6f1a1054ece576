/*
 * Tests LicenseCacheService through a temporary file unique to each test instance. Each newly
 * created service reads the same file, so a value that shows up in a fresh cache proves it was
 * written to disk.
 */
using MCP_SSB.Licensing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;

namespace MCP_SSB.Tests;

public class LicenseCacheServiceTests
{
    /// <summary>
    /// The GUID in the file name keeps parallel tests and earlier runs from sharing a cache file.
    /// </summary>
    private readonly string _cacheFile = Path.Combine(Path.GetTempPath(), $"mcp-ssb-{Guid.NewGuid()}.json");

    private LicenseCacheService CreateCache() => new(
        new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["Licensing:CacheFile"] = _cacheFile }).Build(),
        NullLogger<LicenseCacheService>.Instance);

    [Fact]
    public async Task RoundTripHeartbeatAndClear()
    {
        var license = new CachedLicense
        {
            LicenseKey = "TEST-KEY",
            Fingerprint = "FP",
            ValidUntil = DateTime.UtcNow.AddDays(1),
            LastHeartbeat = DateTime.UtcNow.AddHours(-1),
            LastValidationResponse = new KeygenResponse { Meta = new KeygenMeta { Valid = true, Code = "VALID" } }
        };
        await CreateCache().SaveLicenseAsync(license);

        var cache = CreateCache();
        var loaded = await cache.LoadLicenseAsync();
        Assert.Equal("FP", loaded?.Fingerprint);
        Assert.Equal("VALID", loaded?.LastValidationResponse?.Meta?.Code);
        Assert.True(await cache.IsCachedLicenseValidAsync());

        await cache.UpdateLastHeartbeatAsync();
        // The heartbeat update also changed the object returned by the earlier load. The service
        // therefore hands out the same license instance it later updates, not a copy.
        Assert.True(DateTime.UtcNow - loaded!.LastHeartbeat < TimeSpan.FromMinutes(1));
        Assert.Equal(loaded.LastHeartbeat, (await CreateCache().LoadLicenseAsync())?.LastHeartbeat);

        await cache.ClearCacheAsync();
        Assert.Null(await CreateCache().LoadLicenseAsync());
    }

    [Fact]
    public async Task ExpiredOrSilentLicenseIsNotValid()
    {
        var cache = CreateCache();
        await cache.SaveLicenseAsync(new CachedLicense { ValidUntil = DateTime.UtcNow.AddMinutes(-1), LastHeartbeat = DateTime.UtcNow });
        Assert.False(await cache.IsCachedLicenseValidAsync());

        // This license has not expired, but its last heartbeat was 49 hours ago, and it is still
        // rejected. Since a one-hour-old heartbeat passed in the other test, the heartbeat cutoff
        // lies between 1 and 49 hours.
        await cache.SaveLicenseAsync(new CachedLicense { ValidUntil = DateTime.UtcNow.AddDays(1), LastHeartbeat = DateTime.UtcNow.AddHours(-49) });
        Assert.False(await cache.IsCachedLicenseValidAsync());
        await cache.ClearCacheAsync();
    }
}

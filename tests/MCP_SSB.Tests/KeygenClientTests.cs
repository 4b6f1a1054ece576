/*
 * Tests KeygenClient against a FakeHandler that answers every request with a fixed status and
 * body. It checks that activation yields the machine data on success and no data on a refusal, and
 * that a heartbeat reports false rather than throwing.
 */
using System.Net;
using MCP_SSB.Licensing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;

namespace MCP_SSB.Tests;

public class KeygenClientTests
{
    /// <summary>
    /// An empty configuration is passed, so the client runs with no licensing settings at all.
    /// </summary>
    private static KeygenClient CreateClient(HttpMessageHandler handler) =>
        new(new HttpClient(handler), new ConfigurationBuilder().Build(), NullLogger<KeygenClient>.Instance);

    [Fact]
    public async Task ActivationGivesMachineOrNoDataOnRefusal()
    {
        var created = new FakeHandler(HttpStatusCode.Created, """{"data":{"id":"machine-1","type":"machines"}}""");
        var refused = new FakeHandler((HttpStatusCode)422, """{"errors":[{"title":"Unprocessable resource","detail":"has already been taken","code":"FINGERPRINT_TAKEN"}]}""");

        Assert.Equal("machine-1", (await CreateClient(created).ActivateDeviceAsync("license-1", "TEST-KEY", "FP")).Data?.Id);
        Assert.Null((await CreateClient(refused).ActivateDeviceAsync("license-1", "TEST-KEY", "FP")).Data);
    }

    [Fact]
    public async Task HeartbeatIsFalseOnErrorAnswerOrNetworkFailure()
    {
        Assert.True(await CreateClient(new FakeHandler(HttpStatusCode.OK)).SendHeartbeatAsync("machine-1", "TEST-KEY"));
        Assert.False(await CreateClient(new FakeHandler(HttpStatusCode.NotFound)).SendHeartbeatAsync("machine-1", "TEST-KEY"));
        // A FakeHandler given null stands for a network failure in this test, and that failure
        // must also give false rather than an exception.
        Assert.False(await CreateClient(new FakeHandler(null)).SendHeartbeatAsync("machine-1", "TEST-KEY"));
    }
}

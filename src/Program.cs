/*
 * Builds the host, runs the license check before the host starts and then runs the host until it
 * stops, returning exit code 1 when licensing fails and 0 otherwise. CreateBuilder is public so
 * that tests can build the same service graph and override configuration or services before Build.
 */
using MCP_SSB.Licensing;
using MCP_SSB.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace MCP_SSB;

public static class Program
{
    public static async Task<int> Main(string[] args)
    {
        using var host = CreateBuilder(args).Build();
        // The license service has already logged why when this fails.
        if (!await host.Services.GetRequiredService<LicenseService>().InitializeLicenseAsync())
        {
            return 1;
        }

        await host.RunAsync();
        return 0;
    }

    /// <summary>
    /// Reads appsettings.json beside the program and the environment, and registers the services.
    /// </summary>
    public static HostApplicationBuilder CreateBuilder(string[] args)
    {
        var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings
        {
            Args = args,
            ContentRootPath = AppContext.BaseDirectory
        });

        builder.Services.AddSingleton(new HttpClient());
        builder.Services.AddSingleton<KeygenClient>();
        builder.Services.AddSingleton<LicenseCacheService>();
        builder.Services.AddSingleton<IFingerprintService, WindowsFingerprintService>();
        builder.Services.AddSingleton<LicenseService>();
        // The hosted service resolves the same LicenseService singleton, so the instance that Main
        // initialises is the one the host starts, not a second copy.
        builder.Services.AddHostedService(services => services.GetRequiredService<LicenseService>());
        builder.Services.AddSingleton<NordicStatsApiClient>();
        return builder;
    }
}

using System.Net.Http.Json;
using System.Text.Json;
using System.Web;

namespace MCP_SSB.Services;

/// <summary>
/// API client for Nordic national statistics agencies, bound to a single region.
/// </summary>
public class NordicStatsApiClient
{
	private readonly HttpClient _httpClient;
	/// <summary>
	/// Set once at construction, so Config is looked up from this region on every access rather
	/// than stored.
	/// </summary>
	private readonly NordicRegion _region;

	/// <summary>
	/// Gets the current region.
	/// </summary>
	public NordicRegion Region { get { return _region; } }

	/// <summary>
	/// Gets the current region configuration.
	/// </summary>
	public NordicRegionConfig Config { get { return NordicStatsClientFactory.GetConfig(_region); } }

	/// <summary>
	/// Creates a new NordicStatsApiClient with the specified HttpClient and region.
	/// </summary>
	public NordicStatsApiClient(HttpClient httpClient, NordicRegion region = NordicRegion.SSB)
	{
		_httpClient = httpClient;
		_region = region;
	}

	/// <summary>
	/// Property names are matched without regard to case, so response keys whose casing differs
	/// from the C# properties still bind.
	/// </summary>
	private static readonly JsonSerializerOptions JsonOptions = new()
	{
		PropertyNameCaseInsensitive = true
	};
}

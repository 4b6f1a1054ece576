namespace MCP_SSB.Services;

/// <summary>
/// Configuration for a Nordic statistics region.
/// </summary>
/// <param name="BaseUrl">The base URL for the API.</param>
/// <param name="DefaultLanguage">Default language for responses.</param>
/// <param name="Name">Short name of the region.</param>
/// <param name="FullName">Full name of the region.</param>
/// <param name="RateLimitPerWindow">Rate limit per window.</param>
/// <param name="RateLimitWindowSeconds">Rate limit window duration in seconds.</param>
/// <param name="MaxCells">Maximum data cells per request.</param>
/// <param name="UsesPostForData">Whether the API requires POST for data queries instead of GET.</param>
/// <param name="ApiVersion">API version.</param>
public record NordicRegionConfig(
	string BaseUrl,
	string DefaultLanguage,
	string Name,
	string FullName,
	int RateLimitPerWindow,
	int RateLimitWindowSeconds,
	int MaxCells,
	bool UsesPostForData = false,
	string ApiVersion = "v2");

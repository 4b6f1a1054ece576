/*
 * Maps each NordicRegion to a fixed NordicRegionConfig in a static dictionary built once, and
 * GetConfig is a plain lookup into it.
 */
namespace MCP_SSB.Services;

/// <summary>
/// Configuration of each Nordic statistics region.
/// </summary>
public static class NordicStatsClientFactory
{
	/// <summary>
	/// Every NordicRegion value needs an entry here, because the indexer throws
	/// KeyNotFoundException for a missing key. The StatFI, DST and Hagstofa entries pass two extra
	/// arguments, true and "v1", which the SSB and SCB entries omit.
	/// </summary>
	private static readonly Dictionary<NordicRegion, NordicRegionConfig> Configs = new()
	{
		[NordicRegion.SSB] = new("https://data.ssb.no/api/pxwebapi/v2", "no", "SSB", "Statistics Norway", 30, 60, 800000),
		[NordicRegion.SCB] = new("https://statistikdatabasen.scb.se/api/v2", "sv", "SCB", "Statistics Sweden", 30, 10, 100000),
		[NordicRegion.StatFI] = new("https://pxdata.stat.fi/PxWeb/api/v1", "fi", "StatFI", "Statistics Finland", 30, 10, 100000, true, "v1"),
		[NordicRegion.DST] = new("https://api.statbank.dk/v1", "da", "DST", "Statistics Denmark", 30, 10, 100000, true, "v1"),
		[NordicRegion.Hagstofa] = new("https://px.hagstofa.is/pxis/api/v1", "is", "Hagstofa", "Statistics Iceland", 30, 10, 100000, true, "v1")
	};

	/// <summary>
	/// Gets the configuration of the specified region.
	/// </summary>
	public static NordicRegionConfig GetConfig(NordicRegion region)
	{
		return Configs[region];
	}
}

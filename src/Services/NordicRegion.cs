namespace MCP_SSB.Services;

/// <summary>
/// Represents a Nordic/Baltic statistics region
/// </summary>
public enum NordicRegion
{
    /// <summary>
    /// Statistics Norway (SSB)
    /// </summary>
    SSB,

    /// <summary>
    /// Statistics Sweden (SCB)
    /// </summary>
    SCB,

    /// <summary>
    /// Statistics Finland
    /// </summary>
    StatFI,

    /// <summary>
    /// Statistics Denmark
    /// </summary>
    DST,

    /// <summary>
    /// Statistics Iceland
    /// </summary>
    Hagstofa
}

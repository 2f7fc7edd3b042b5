namespace TalmeLin.Core.Hardware;

/// <summary>Processor identity and its estimated age.</summary>
public sealed record CpuIdentity(
    string? Vendor,
    string? Family,
    string? Generation,
    int? LaunchYear,
    CpuTier Tier,
    bool? Windows11Supported,
    string? Basis)
{
    public static readonly CpuIdentity Unknown = new(null, null, null, null, CpuTier.Unknown, null, null);

    /// <summary>
    /// Either a launch year or a tier is enough to treat the processor as identified.
    /// </summary>
    public bool IsKnown => LaunchYear is not null || Tier != CpuTier.Unknown;

    /// <summary>Rough build year range for the report's year estimate, e.g. "2020–2022".</summary>
    public string? EstimatedBuildYears =>
        LaunchYear is { } year ? $"{year}–{year + 2}" : null;
}

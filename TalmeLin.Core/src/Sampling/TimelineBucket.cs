namespace TalmeLin.Core.Sampling;

/// <summary>Per-interval summary for the timeline view.</summary>
public sealed record TimelineBucket(
    DateTimeOffset StartUtc,
    int SecondOffset,
    int SampleCount,
    double? CpuTimeBusyPct,
    double? CpuUtilityPct,
    double? DiskActivePct,
    double? AvailablePctOfInstalled,
    double? CommitPct,
    IReadOnlyList<ProcessUsage> TopByCpu,
    IReadOnlyList<ProcessUsage> TopByMemory,
    IReadOnlyList<ProcessUsage> TopByIo
);

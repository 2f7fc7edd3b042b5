namespace TalmeLin.Core.Sampling;

/// <summary>
/// The two "busiest" rankings for one resource over an interval: the busiest individual processes
/// and the busiest programs (processes aggregated by identity). Drives both the full analysis section
/// and the post-hoc TopUsers section, so the two always read off the same ranking machinery.
/// </summary>
public sealed record BusiestLists(
    UsageResource Resource,
    IReadOnlyList<ProcessUsage> ByCopy,
    IReadOnlyList<ProcessUsage> ByProgram
);

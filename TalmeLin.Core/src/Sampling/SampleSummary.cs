/*
 * Holds the results of one collection window: start and end times, a reading count, a MetricSeries
 * for each counter (empty unless set), lists of the busiest programs per resource, a timeline and
 * process visibility. Duration is computed from the two timestamps rather than stored. For looks
 * up one resource's list by scanning Busiest.
 */
using System.Collections.Generic;
using System.Linq;

namespace TalmeLin.Core.Sampling;

public sealed record SampleSummary {
    public required System.DateTimeOffset StartedUtc { get; init; }
    public required System.DateTimeOffset EndedUtc { get; init; }
    /// <summary>
    /// This is negative if EndedUtc precedes StartedUtc; nothing here checks their order.
    /// </summary>
    public System.TimeSpan Duration => EndedUtc - StartedUtc;
    public required int SampleCount { get; init; }

    public MetricSeries CpuTimeBusyPct { get; init; } = MetricSeries.Empty;
    public MetricSeries CpuUtilityPct { get; init; } = MetricSeries.Empty;
    public MetricSeries CpuPctOfMaxFrequency { get; init; } = MetricSeries.Empty;
    public MetricSeries AvailablePctOfInstalled { get; init; } = MetricSeries.Empty;
    public MetricSeries CommitPct { get; init; } = MetricSeries.Empty;
    public MetricSeries PagesInputPerSec { get; init; } = MetricSeries.Empty;
    public MetricSeries PagesOutputPerSec { get; init; } = MetricSeries.Empty;
    public MetricSeries DiskActivePct { get; init; } = MetricSeries.Empty;
    /// <summary>Average seconds per storage operation.</summary>
    public MetricSeries DiskSecPerTransfer { get; init; } = MetricSeries.Empty;
    public MetricSeries DiskQueueLength { get; init; } = MetricSeries.Empty;
    public MetricSeries DiskBytesPerSec { get; init; } = MetricSeries.Empty;
    public MetricSeries ProcessorQueueLength { get; init; } = MetricSeries.Empty;

    public IReadOnlyList<BusiestLists> Busiest { get; init; } = System.Array.Empty<BusiestLists>();
    public IReadOnlyList<TimelineBucket> Timeline { get; init; } = System.Array.Empty<TimelineBucket>();

    public required ProcessVisibility Visibility { get; init; }

    /// <summary>
    /// Returns the first list whose Resource matches, so a later duplicate for the same resource is
    /// never returned; null when Busiest has none.
    /// </summary>
    public BusiestLists? For(UsageResource resource) => Busiest.FirstOrDefault(b => b.Resource == resource);
}

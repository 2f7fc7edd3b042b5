using System;

namespace TalmeLin.Core.Sampling;

/// <summary>
/// Everything the collectors need from their host, passed in rather than read from the
/// environment. This is what keeps them unit-testable - a test states the processor count
/// instead of mutating Environment.
/// </summary>
public sealed record SampleOptions(
    int LogicalProcessorCount,
    int? OwnPid = null,
    int BucketSeconds = 10,
    int TopCount = 5,
    int TopPerBucket = 3,
    string Mechanism = "unspecified")
{
    /// <summary>
    /// The processor count, never less than one, so it is always safe to divide by.
    /// </summary>
    public int SafeProcessorCount => Math.Max(1, LogicalProcessorCount);
}

using System;
using System.Collections.Generic;

namespace TalmeLin.Core.Sampling;

/// <summary>
/// In-memory system reading.
/// </summary>
/// <remarks>
/// All percentages and rates are nullable because not every counter is
/// available on every Windows SKU; a best-effort adapter populates what
/// it can and leaves the rest null.
/// </remarks>
public sealed record SystemReading(
    DateTimeOffset AtUtc,
    double? CpuTimeBusyPct = null,
    double? CpuUtilityPct = null,
    double? CpuPctOfMaxFrequency = null,
    double? AvailableBytes = null,
    double? TotalPhysicalBytes = null,
    double? CommitPct = null,
    double? PagesInputPerSec = null,
    double? PagesOutputPerSec = null,
    double? DiskIdlePct = null,
    double? DiskSecPerTransfer = null,
    double? DiskQueueLength = null,
    double? DiskBytesPerSec = null,
    double? ProcessorQueueLength = null)
{
    /// <summary>
    /// Synthesised from <see cref="DiskIdlePct"/> as a convenience so UI
    /// templates do not need to subtract from 100 inline.
    /// Clamped to 0..100.
    /// </summary>
    public double? DiskActivePct =>
        DiskIdlePct is { } idle ? Math.Clamp(100.0 - idle, 0, 100) : null;

    /// <summary>
    /// Percentage of installed physical memory free. Useful for the
    /// "running low" heuristic without needing a baseline.
    /// </summary>
    public double? AvailablePctOfInstalled =>
        AvailableBytes is { } avail && TotalPhysicalBytes is { } total && total > 0
            ? (100.0 * avail) / total
            : null;
}

/// <summary>
/// In-memory per-process reading. The <see cref="CpuTime"/> and
/// <see cref="IoBytes"/> values are cumulative; rates are derived by the
/// delta engine, not recorded alongside absolute values.
/// </summary>
/// <param name="Pid">Process ID at sample time (may be reused by the OS later).</param>
/// <param name="Name">Executable short name, e.g. "chrome" (no ".exe").</param>
/// <param name="CreateTimeRaw">
/// Raw process create-time at sample time. Combined with
/// <see cref="Pid"/> this forms the identity key: if the PID is reused by
/// a different process, the create-time differs and the two are treated
/// as distinct.
/// </param>
/// <param name="CpuTime">Cumulative user + kernel CPU time.</param>
/// <param name="WorkingSetBytes">Resident memory in bytes.</param>
/// <param name="IoBytes">Cumulative read + write bytes across all I/O paths.</param>
/// <param name="ExecutablePath">Full path to the executable, when queryable.</param>
/// <param name="FriendlyName">Display name of the executable.</param>
/// <param name="ServiceNames">Service names hosted by this process, if any.</param>
public sealed record ProcessReading(
    int Pid,
    string Name,
    long CreateTimeRaw,
    TimeSpan CpuTime,
    long WorkingSetBytes,
    ulong IoBytes,
    string? ExecutablePath = null,
    string? FriendlyName = null,
    IReadOnlyList<string>? ServiceNames = null)
{
    /// <summary>Stable key used to join the same process across ticks.</summary>
    public ProcessKey Key => new(Pid, CreateTimeRaw);
}

/// <summary>PID + create-time pair, suitable for use as a dictionary key.</summary>
public readonly record struct ProcessKey(int Pid, long CreateTimeRaw);

/// <summary>
/// In-memory tick payload: one system reading plus the per-process readings.
/// </summary>
public sealed record SampleTick(
    SystemReading System,
    IReadOnlyList<ProcessReading> Processes)
{
    /// <summary>Convenience for sources that return no per-process detail.</summary>
    public static SampleTick Of(SystemReading system) => new(system, Array.Empty<ProcessReading>());
}

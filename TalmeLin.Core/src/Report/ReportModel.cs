using System;
using System.Collections.Generic;

namespace TalmeLin.Core.Report;

/// <summary>Static facts about the machine's processor.</summary>
public sealed record ProcessorFacts(
    string? Name = null,
    int? Cores = null,
    int? LogicalProcessors = null,
    int? MaxClockMhz = null,
    int? LaunchYear = null,
    string? Tier = null,
    string? Generation = null);

/// <summary>Collected historical diagnostics: boot times and issue counts.</summary>
public sealed record HistoryFacts(
    int LookbackDays,
    DateTime? OldestSystemEventUtc = null,
    int BootCount = 0,
    IReadOnlyList<long>? BootTimesMs = null,
    int SlowBootEvents = 0,
    int LowMemoryEvents = 0,
    int DiskErrorEvents = 0,
    int AppHangEvents = 0,
    int AppCrashEvents = 0,
    int UnexpectedRestartEvents = 0,
    int CpuLimitedEvents = 0,
    long? LongestCpuCapSeconds = null,
    IReadOnlyDictionary<string, int>? HangsByApp = null)
{
    /// <summary>Boot times in milliseconds, or an empty list when none were collected.</summary>
    public IReadOnlyList<long> Boots => BootTimesMs ?? Array.Empty<long>();

    /// <summary>Per-app hang counts.</summary>
    public IReadOnlyDictionary<string, int> Hangs => HangsByApp ?? new Dictionary<string, int>();
}

using TalmeLin.Core.Hardware;

namespace TalmeLin.Core.Report;

/// <summary>
/// One physical disk with its reliability reading resolved and classified once.
/// </summary>
public sealed record DiskFacts(
    PhysicalDiskInfo Raw,
    DriveKind Kind,
    double? WearPct = null,
    int? TemperatureC = null,
    long? PowerOnHours = null,
    bool ReliabilityRead = false);

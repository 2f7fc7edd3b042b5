using TalmeLin.Core.Hardware;

namespace TalmeLin.Core.Report;

/// <summary>
/// A volume's free space once, so nothing downstream keeps its own division.
/// </summary>
public sealed record VolumeFacts(
    string Name,
    long? TotalBytes,
    long? FreeBytes,
    string Format,
    bool IsSystemDrive)
{
    /// <summary>
    /// Null unless the total is positive and free space is known, so a zero-size volume never
    /// divides by zero; 50 GB free of 200 GB gives 25.0.
    /// </summary>
    public double? FreePct => TotalBytes is > 0 and var total && FreeBytes is { } free
        ? 100.0 * free / total
        : null;
}

namespace TalmeLin.Core.Sampling;

/// <summary>
/// Usage picture for one named program over an interval.
/// `Name` is the program identity (executable name); `Pid` is the dominant
/// instance and may be null when the list mixes many instances of a program.
/// </summary>
/// <param name="CopyCount">Number of currently-running copies of this program, as of the final sample. Distinct from the number of instances aggregated over the whole interval.</param>
public sealed record ProcessUsage(
    string Name,
    int? Pid,
    string FriendlyName,
    string ExecutablePath,
    int CopyCount,
    double CpuPct,
    long PeakWorkingSetBytes,
    ulong IoBytes,
    IReadOnlyList<string> ServiceNames
)
{
    /// <summary>Display label: the friendly product name when available, otherwise the executable name.</summary>
    public string DisplayName => !string.IsNullOrWhiteSpace(FriendlyName) ? FriendlyName : Name;
}

namespace TalmeLin.Core.Sampling;

/// <summary>
/// How many of the distinct processes seen in a session could actually be measured.
/// Without this disclosure, a timeline missing the processes that could not be opened
/// could be read as "nothing was running".
/// </summary>
/// <param name="ProcessesRefused">Number of observed processes that could not be measured.</param>
/// <param name="ProgramsRefused">Number of programs with at least one process that could not be measured.</param>
/// <param name="PidReuses">Number of process ids seen again for a different process during the session.</param>
/// <param name="Mechanism">Description of how the refused processes were denied.</param>
public sealed record ProcessVisibility(
    int ProcessesSeen,
    int ProcessesWithCpu,
    int ProcessesRefused,
    int ProgramsRefused,
    int PidReuses,
    string Mechanism)
{
    /// <summary>
    /// True when the whole program list could be measured: when <see cref="ProcessesRefused"/> is zero.
    /// </summary>
    public bool IsComplete => ProcessesRefused == 0;

    /// <summary>
    /// Share of observed processes that could not be measured, as a percentage.
    /// Null when there is nothing observed to refuse. Per process, not per program.
    /// </summary>
    public double? RefusedPct => ProcessesSeen > 0
        ? 100.0 * ProcessesRefused / ProcessesSeen
        : null;
}

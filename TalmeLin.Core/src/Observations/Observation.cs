namespace TalmeLin.Core.Observations;

/// <summary>A named value behind an observation — a threshold, or the number that decided it.</summary>
public sealed record ObservationValue(string Name, string Value);

/// <summary>
/// One threshold check and its outcome. Statement is what is shown when the check ran. Reason
/// explains why it could not run.
/// </summary>
public sealed record Observation(
    string Id,
    ObservationState State,
    Severity Severity,
    string Statement,
    IReadOnlyList<ObservationValue> Thresholds,
    IReadOnlyList<ObservationValue> Evidence,
    string? Reason = null,
    bool Provisional = false)
{
    /// <summary>
    /// This is true only for the Fired state, so a not-evaluated observation never counts as fired.
    /// </summary>
    public bool Fired => State == ObservationState.Fired;

    /// <summary>
    /// Not-evaluated observations carry no thresholds or evidence, only the reason.
    /// </summary>
    public static Observation NotEvaluated(string id, Severity severity, string reason, bool provisional = false) =>
        new(id, ObservationState.NotEvaluated, severity, "Not evaluated.", [], [], reason, provisional);
}

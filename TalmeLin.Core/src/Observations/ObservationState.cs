namespace TalmeLin.Core.Observations;

/// <summary>
/// Three-way truth for an observation: distinguishes "we checked and it fired" from "we checked
/// and it didn't" from "we never checked" — so callers never infer absence from a null.
/// </summary>
public enum ObservationState
{
    /// <summary>
    /// The observation was checked and its condition held.
    /// </summary>
    Fired,
    /// <summary>
    /// The observation was checked and its condition did not hold, which is different from not
    /// being checked.
    /// </summary>
    NotFired,
    /// <summary>
    /// The observation was never checked; callers must not read this as absence.
    /// </summary>
    NotEvaluated,
}

namespace TalmeLin.Core.Sources;

/// <summary>
/// Reliability state for a report section's source material.
/// </summary>
/// <remarks>
/// <see cref="Partial"/> means some sampled or read data exists, but one or more rows are suspicious
/// or incomplete. It is not a successful trend.
/// </remarks>
public enum SourceState
{
    /// <summary>
    /// The source material was read in full.
    /// </summary>
    Collected,
    /// <summary>
    /// Some data exists but is incomplete or suspicious; see the remarks on this type.
    /// </summary>
    Partial,
    /// <summary>
    /// Nothing usable was read; StatusText also maps unknown states to this text.
    /// </summary>
    Unavailable,
}

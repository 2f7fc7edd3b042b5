namespace TalmeLin.Core.Observations;

/// <summary>
/// Severity levels are part of the report contract: the HTML report colors and orders by
/// these values.
/// </summary>
public enum Severity
{
    /// <summary>
    /// Lowest severity; the declaration order sets the enum values the report orders by.
    /// </summary>
    Info,
    Watch,
    Concern,
}

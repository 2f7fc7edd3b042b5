namespace TalmeLin.Core.Observations;

/// <summary>
/// Vendor support lifecycle for a Windows version.
/// Lets callers close branches that are already decided without re-deriving the build → lifecycle
/// mapping themselves.
/// </summary>
public enum SupportStatus
{
    /// <summary>Could not be determined from the supplied inputs.</summary>
    Unknown,
    /// <summary>
    /// The version is within its vendor support lifecycle.
    /// </summary>
    Supported,
    /// <summary>
    /// The version is still supported, but its end of support is near.
    /// </summary>
    EndingSoon,
    /// <summary>
    /// Vendor support for the version is over.
    /// </summary>
    Ended,
    /// <summary>Windows Server or another edition outside this tool's desktop support scope.</summary>
    OutOfScope,
}

namespace TalmeLin.Core.Hardware;

/// <summary>
/// Coarse, vendor-neutral strength tier for a CPU, for the section's deliberately modest
/// low-port observation. Derived from name, core count, and clock — never vendor benchmark lists.
/// </summary>
public enum CpuTier
{
    /// <summary>No name or value supports a confident tier; section infers nothing from it.</summary>
    Unknown,
    /// <summary>Low-end mainstream/mobile class — the port observation may fire.</summary>
    Entry,
    /// <summary>Capable mainstream desktop class — never marked low; no enthusiast buying advice.</summary>
    Mainstream,
    /// <summary>High-end desktop/server/workstation class.</summary>
    Performance,
}

namespace TalmeLin.Core.Sampling;

/// <summary>Which resource a usage row measures.</summary>
public enum UsageResource
{
    /// <summary>Processor time, percent of total time.</summary>
    Cpu,
    /// <summary>Committed bytes, percent of physical RAM.</summary>
    Memory,
    /// <summary>Page reads/sec (hard-fault-ish disk reading).</summary>
    Io,
}

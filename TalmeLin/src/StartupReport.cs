using System.Collections.Generic;
using TalmeLin.Core.Hardware;

/// <summary>The startup entries found on the machine.</summary>
internal sealed record StartupReport(IReadOnlyList<StartupEntry> Entries, bool Truncated);

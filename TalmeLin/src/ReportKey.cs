using System.Collections.Generic;

/// <summary>Identifies a report item.</summary>
public sealed record ReportKey(string Category, string Title, string Detail, IReadOnlyList<int> Ordinals);

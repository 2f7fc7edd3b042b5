using System.Collections.Generic;
using System.Linq;
using TalmeLin.Core.Hardware;

internal static partial class StartupScanner
{
    /// <summary>The most entries one report lists.</summary>
    public const int MaxEntries = 200;

    /// <summary>One key per entry: the label of where it was registered, then its name.</summary>
    public static string BuildEntryKey(string label, string name) => label + "\\" + name;

    /// <summary>
    /// The startup-folder entries, then the registry entries, up to <paramref name="cap"/>. Both
    /// enumerations are lazy, so nothing past one entry beyond the cap is read; that one entry
    /// is what shows the cap cut the list.
    /// </summary>
    public static StartupReport Scan(string userProfile, int cap = MaxEntries)
    {
        List<StartupEntry> entries = EnumerateStartupEntries(userProfile)
            .Concat(EnumerateStartupEntriesWin32(userProfile))
            .Take(cap + 1)
            .ToList();
        bool truncated = entries.Count > cap;
        if (truncated)
        {
            entries.RemoveAt(cap);
        }

        return new StartupReport(entries, truncated);
    }
}

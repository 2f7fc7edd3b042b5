namespace TalmeLin.Core.Hardware;

/// <summary>
/// Turns <c>CurrentBuildNumber</c> into the corrected release name.
///
/// Windows 11 builds kept identifying as "Windows 10", so ProductName says one thing
/// while the build says another. The build number is ground truth.
/// <see cref="Windows11MinimumBuild"/> is the first build of 21H2, the earliest
/// shipping Windows 11 release.
/// </summary>
public static class WindowsVersionMapper
{
    /// <summary>First build of 21H2, the earliest shipping Windows 11 release.</summary>
    public const int Windows11MinimumBuild = 22000;

    public const string Windows10 = "Windows 10";
    public const string Windows11 = "Windows 11";
    public const string WindowsServer = "Windows Server";
    public const string Windows7 = "Windows 7";
    public const string Windows8 = "Windows 8";
    public const string Windows81 = "Windows 8.1";

    /// <summary>True for the families older than Windows 10: Windows 7, 8 and 8.1.</summary>
    public static bool IsPreWindows10(string family) =>
        family == Windows7 || family == Windows8 || family == Windows81;

    public const string Unknown = "unknown";

    public static WindowsRelease Map(WindowsVersionInfo info)
    {
        // A missing or non-numeric build becomes null, which FamilyFromBuild reports as "unknown"
        // rather than guessing a family.
        var build = int.TryParse(info.CurrentBuild, out var parsed) ? parsed : (int?)null;

        // Server is checked before the build, so a server whose build is 22000 or higher is never
        // labelled Windows 11 and keeps its ProductName unchanged.
        if (IsServer(info))
            return new WindowsRelease(WindowsServer, info.ProductName, info.EditionId,
                info.DisplayVersion, build, info.Ubr, IsServer: true, IsSupportedScope: false);

        var family = FamilyFromBuild(build);

        return new WindowsRelease(
            Family: family,
            DisplayName: CorrectedName(info.ProductName, family),
            EditionId: info.EditionId,
            DisplayVersion: info.DisplayVersion,
            Build: build,
            Ubr: info.Ubr,
            IsServer: false,
            IsSupportedScope: family is Windows10 or Windows11);
    }

    /// <summary>
    /// Arms are tried top-down, so each lower bound only applies below the previous one; for
    /// example 19045 falls past 22000 and lands on Windows 10, and 7000 is unknown.
    /// </summary>
    public static string FamilyFromBuild(int? build) => build switch
    {
        null => Unknown,
        >= Windows11MinimumBuild => Windows11,
        >= 10240 => Windows10,   // 1507 shipped as 10240
        >= 9600 => Windows81,
        >= 9200 => Windows8,
        >= 7600 => Windows7,
        _ => Unknown,
    };

    public static bool IsServer(WindowsVersionInfo info)
    {
        if (string.Equals(info.InstallationType, "Server", StringComparison.OrdinalIgnoreCase)) return true;
        if (string.Equals(info.InstallationType, "Server Core", StringComparison.OrdinalIgnoreCase)) return true;
        // The == true comparison makes a null EditionId or ProductName count as not a server
        // instead of throwing.
        if (info.EditionId?.Contains("Server", StringComparison.OrdinalIgnoreCase) == true) return true;
        return info.ProductName?.Contains(WindowsServer, StringComparison.OrdinalIgnoreCase) == true;
    }

    /// <summary>
    /// ProductName is wrong on Windows 11 ("Windows 10 Pro"). Rewrite the prefix only —
    /// the edition half is still right, and "Windows 11 Pro" is what should be printed.
    /// </summary>
    public static string? CorrectedName(string? productName, string family)
    {
        if (string.IsNullOrWhiteSpace(productName)) return null;
        // Only Windows 11 names are rewritten; every other family keeps ProductName exactly as
        // reported.
        if (family != Windows11) return productName;

        // Replace swaps every occurrence ignoring case, so "windows 10 Pro" becomes "Windows 11
        // Pro" and the edition text is left as it was.
        return productName.Contains(Windows10, StringComparison.OrdinalIgnoreCase)
            ? productName.Replace(Windows10, Windows11, StringComparison.OrdinalIgnoreCase)
            : productName;
    }
}

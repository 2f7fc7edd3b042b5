namespace TalmeLin.Core.Hardware;

/// <summary>
/// The Windows version values as read from the registry's CurrentVersion key, before any
/// correction. <paramref name="CurrentBuild"/> stays text because that is how the registry
/// stores it; the mapper parses it.
/// </summary>
public sealed record WindowsVersionInfo(
    string? CurrentBuild,
    string? ProductName = null,
    string? EditionId = null,
    string? DisplayVersion = null,
    int? Ubr = null,
    string? InstallationType = null);

/// <summary>
/// The Windows release as the report names it: family from the build number, the product
/// name corrected to match it. Defaults describe a release that was not read.
/// </summary>
/// <param name="IsSupportedScope">
/// True for Windows 10 and 11 desktops and laptops, the scope the checks were built for;
/// null when the release was not read.
/// </param>
public sealed record WindowsRelease(
    string Family = WindowsVersionMapper.Unknown,
    string? DisplayName = null,
    string? EditionId = null,
    string? DisplayVersion = null,
    int? Build = null,
    int? Ubr = null,
    bool IsServer = false,
    bool? IsSupportedScope = null)
{
    /// <summary>The build with its update revision when known, e.g. "22631.4602"; null without a build.</summary>
    public string? BuildText => Build is { } build
        ? Ubr is { } ubr ? $"{build}.{ubr}" : build.ToString(System.Globalization.CultureInfo.InvariantCulture)
        : null;
}

namespace TalmeLin.Core.Hardware;

/// <summary>
/// Cleans what the startup scan reads before it reaches the report, so the report names
/// programs and commands but never the user's own folder.
/// </summary>
public static class StartupMapper
{
    /// <summary>What stands in the report where the user's profile folder stood.</summary>
    public const string ProfileToken = "%USERPROFILE%";

    /// <summary>Files that every startup folder holds and that start nothing.</summary>
    private static readonly HashSet<string> NoiseFiles = new(StringComparer.OrdinalIgnoreCase)
    {
        "desktop.ini",
        "thumbs.db",
    };

    /// <summary>True for a startup-folder file that starts nothing, such as desktop.ini.</summary>
    public static bool IsStartupFolderNoise(string fileName) => NoiseFiles.Contains(fileName);

    /// <summary>
    /// The user-profile folder replaced by <see cref="ProfileToken"/>, ignoring case, wherever it
    /// stands, so a quoted command loses it too. A blank profile leaves the path as it is.
    /// </summary>
    public static string ReplaceProfile(string path, string? userProfile) =>
        string.IsNullOrEmpty(userProfile)
            ? path
            : path.Replace(userProfile, ProfileToken, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A registry command, trimmed and with the profile replaced. Values that are not text reach
    /// here as null; they and blank values give null.
    /// </summary>
    public static string? CleanCommand(string? command, string? userProfile) =>
        string.IsNullOrWhiteSpace(command) ? null : ReplaceProfile(command.Trim(), userProfile);
}

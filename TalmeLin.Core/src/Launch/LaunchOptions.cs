using System.Globalization;

namespace TalmeLin.Core.Launch;

/// <summary>Parameters that let the tool relaunch itself elevated and skip the launcher dialog.</summary>
/// <param name="Elevated">This copy was started by the elevated relaunch.</param>
/// <param name="LookbackDays">
/// Days of history to read. Allowed values: <see cref="LookbackChoices"/>.
/// </param>
/// <param name="Record">Save this assessment to the results history once it completes.</param>
public sealed record LaunchOptions(bool Elevated, int LookbackDays, bool Record)
{
    /// <summary>The history windows offered to the user.</summary>
    public static IReadOnlyList<int> LookbackChoices { get; } = [7, 30, 90];

    /// <summary>Used when no window is supplied.</summary>
    public const int DefaultLookbackDays = 30;

    /// <summary>Nothing supplied: open as a normal, unelevated assessment window.</summary>
    public static LaunchOptions Default { get; } = new(false, DefaultLookbackDays, false);

    /// <summary>
    /// Reads the launcher's own flags. Unknown arguments are ignored so the tool keeps opening
    /// as a normal window even if a user passes something it does not understand.
    /// </summary>
    public static LaunchOptions Parse(IReadOnlyList<string> args)
    {
        var elevated = false;
        var record = false;
        var lookback = DefaultLookbackDays;

        for (var i = 0; i < args.Count; i++)
        {
            // Flags match case-insensitively, so "--ELEVATED" and "--elevated" behave the same;
            // repeating a flag is harmless and the last valid lookback wins.
            switch (args[i].ToLowerInvariant())
            {
                case "--elevated":
                    elevated = true;
                    break;
                case "--record":
                    record = true;
                    break;
                case "--lookback":
                    // The value is consumed even when it fails to parse or is not an offered
                    // choice, so a bad value such as "--lookback 45" never gets read as a flag;
                    // the default window stays in force.
                    if (i + 1 < args.Count &&
                        int.TryParse(args[++i], NumberStyles.None, CultureInfo.InvariantCulture, out var days) &&
                        LookbackChoices.Contains(days))
                    {
                        lookback = days;
                    }
                    break;
                default:
                    break;
            }
        }

        // Unknown arguments fall through here unchanged, so any input yields options within
        // LookbackChoices.
        return new LaunchOptions(elevated, lookback, record);
    }

    /// <summary>The argument string the elevated copy is started with.</summary>
    public string ToElevatedArguments() =>
        $"--elevated --lookback {LookbackDays.ToString(CultureInfo.InvariantCulture)}" +
        (Record ? " --record" : "");
}

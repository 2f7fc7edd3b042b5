using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using TalmeLin.Core.Hardware;

namespace TalmeLin.Core.Observations;

/// <summary>
/// Microsoft's Windows support end dates, loaded from the versioned catalog,
/// and the answer to one question: has this installation reached the end of
/// standard support?
///
/// This answers a specific, narrow question and nothing else. It says whether
/// Microsoft still ships free security updates for this Windows version and
/// edition. It does not say whether the computer is fast.
///
/// Consumer and business editions leave support on different dates, so the
/// catalog names both edition tracks rather than one.
/// </summary>
public static class WindowsLifecycle
{
    public const string EsuUnknown = "unknown";

    public static string CatalogVersion => Loaded.Value.CatalogVersion;

    /// <summary>
    /// The catalog loads once, on the first access to CatalogVersion or Evaluate. Any failure in
    /// Load surfaces at that point.
    /// </summary>
    private static readonly Lazy<Catalog> Loaded = new(Load);

    // Manifest resources are named from the project tree rather than the
    // folder, so this finds the file wherever the csproj places it.
    private static Catalog Load()
    {
        var assembly = typeof(WindowsLifecycle).Assembly;
        // Single throws when no resource name, or more than one, ends with this file name. Either
        // case fails the first use of the catalog instead of picking a file silently.
        var name = assembly.GetManifestResourceNames()
            .Single(n => n.EndsWith("windows-lifecycle.json", StringComparison.Ordinal));

        using var stream = assembly.GetManifestResourceStream(name)!;
        return JsonSerializer.Deserialize<Catalog>(stream,
                   new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
               ?? throw new InvalidOperationException("windows-lifecycle.json could not be read.");
    }

    /// <summary>
    /// Evaluates a release against the catalog as of <paramref name="asOf"/>.
    ///
    /// <paramref name="asOf"/> is injectable rather than read from the clock
    /// inside, so this is testable against dates that are actually in the past.
    /// </summary>
    public static WindowsSupport Evaluate(
        WindowsRelease release,
        DateOnly asOf,
        int warnDaysBeforeEnd = 90)
    {
        // Server is checked before the pre-Windows 10 and edition checks, so a server release is
        // always OutOfScope, whatever its family.
        if (release.IsServer)
        {
            return new WindowsSupport(
                SupportStatus.OutOfScope, null, null, EsuUnknown,
                "This tool does not cover Windows Server, so its support status is not assessed.");
        }

        // These families skip the edition and catalog lookup. They are Ended even when
        // PreWindows10EndDate has no date for them; the message then leaves out the date.
        if (WindowsVersionMapper.IsPreWindows10(release.Family))
        {
            var preEnd = PreWindows10EndDate(release.Family);
            return new WindowsSupport(
                SupportStatus.Ended, preEnd, null, EsuUnknown,
                $"{release.DisplayName ?? release.Family} reached the end of standard support{(preEnd is { } d ? " on " + d.ToString("MMMM d, yyyy", CultureInfo.InvariantCulture) : "")}. This tool does not assess versions older than Windows 10 in any further detail.");
        }

        var track = TrackOf(release.EditionId);
        // An edition that is blank or appears in neither catalog list stops here, before any
        // release lookup.
        if (track is null)
        {
            return new WindowsSupport(
                SupportStatus.Unknown, null, null, EsuUnknown,
                $"Edition '{release.EditionId ?? EsuUnknown}' is not in the lifecycle catalog, so its support dates are unknown.");
        }

        var entry = FindRelease(release);
        // A build below the oldest version the catalog covers is not "unknown",
        // it is conclusively old. Do not hide that behind a shrug.
        if (entry is null)
        {
            // Takes every positive catalog build for this family. DefaultIfEmpty leaves one null
            // entry when there are none, so Min() yields null rather than throwing on an empty
            // sequence, and the Ended branch is not taken then.
            var knownBuilds = Loaded.Value.Releases
                .Where(r => string.Equals(r.Family, release.Family, StringComparison.OrdinalIgnoreCase))
                .Select(r => r.Build)
                .Where(b => b > 0)
                .DefaultIfEmpty();

            // Only a known build strictly below the oldest catalogued build counts as past
            // support. A missing build, or one at or above the floor that still matched no entry,
            // falls through to Unknown.
            if (release.Build is { } build
                && knownBuilds.Min() is { } floor
                && build < floor)
            {
                return new WindowsSupport(
                    SupportStatus.Ended, null, null, EsuUnknown,
                    $"{release.DisplayName ?? release.Family} is an older release than any still receiving standard support, so it is past end of support.");
            }

            return new WindowsSupport(
                SupportStatus.Unknown, null, null, EsuUnknown,
                "This Windows version is not in the lifecycle catalog, so its support dates are unknown.");
        }

        // The track chosen from the EditionId decides which of the two catalog dates applies,
        // because consumer and business editions end on different days.
        var lastDayText = track == Track.HomePro ? entry.HomeProLastDay : entry.EnterpriseEducationLastDay;
        // An entry may lack a date for one edition track. A missing or unparseable date gives
        // Unknown here rather than throwing.
        if (!DateOnly.TryParse(lastDayText, CultureInfo.InvariantCulture, out var lastDay))
        {
            return new WindowsSupport(
                SupportStatus.Unknown, null, null, EsuUnknown,
                "The lifecycle catalog has no end date for this version and edition.");
        }

        // Whole days from asOf to the last supported day. That day still counts as supported:
        // lastDay 2025-10-14 with asOf 2025-10-14 gives 0, which is EndingSoon, not Ended. Only
        // from the next day is the value negative.
        var days = lastDay.DayNumber - asOf.DayNumber;
        // With the default of 90, 90 days out is EndingSoon and 91 is Supported. A
        // warnDaysBeforeEnd of 0 warns only on the last day itself.
        var status = days < 0
            ? SupportStatus.Ended
            : days <= warnDaysBeforeEnd
                ? SupportStatus.EndingSoon
                : SupportStatus.Supported;

        // The ESU field is always EsuUnknown here; the Ended note tells the user that Extended
        // Security Updates are not looked at.
        return new WindowsSupport(status, lastDay, days, EsuUnknown, NoteFor(status, release, lastDay));
    }

    // Older than Windows 10, so no per-edition tracks and no release entry
    // exist. These dates are fixed, so they are constants.
    private static DateOnly? PreWindows10EndDate(string family) => family switch
    {
        "Windows 7" => new DateOnly(2020, 1, 14),
        "Windows 8" => new DateOnly(2016, 1, 12),
        "Windows 8.1" => new DateOnly(2023, 1, 10),
        _ => null
    };

    private enum Track { HomePro, EnterpriseEducation }

    private static Track? TrackOf(string? editionId)
    {
        // A blank edition has no track, so the caller reports Unknown.
        if (string.IsNullOrWhiteSpace(editionId)) return null;
        var tracks = Loaded.Value.EditionTracks;
        // HomePro is checked first, so an edition listed under both tracks is treated as HomePro.
        if (tracks.HomePro.Contains(editionId, StringComparer.OrdinalIgnoreCase)) return Track.HomePro;
        if (tracks.EnterpriseEducation.Contains(editionId, StringComparer.OrdinalIgnoreCase))
            return Track.EnterpriseEducation;
        return null;
    }

    // Exact display version first: feature updates that share a build number
    // are exactly why the field exists. Fall back to the build.
    private static Release? FindRelease(WindowsRelease release)
    {
        var releases = Loaded.Value.Releases;

        if (!string.IsNullOrWhiteSpace(release.DisplayVersion))
        {
            // An exact family and display-version match wins even when another entry shares the
            // build number.
            var byVersion = releases.FirstOrDefault(r =>
                string.Equals(r.Family, release.Family, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(r.DisplayVersion, release.DisplayVersion, StringComparison.OrdinalIgnoreCase));
            if (byVersion is not null) return byVersion;
        }

        if (release.Build is not { } build) return null;

        // If several entries share this build, the first one in catalog order is returned. That is
        // why the display version is tried first.
        return releases.FirstOrDefault(r =>
            string.Equals(r.Family, release.Family, StringComparison.OrdinalIgnoreCase)
            && r.Build == build);
    }

    // Only an approaching or past end date gets a note; a supported release
    // gets none.
    private static string? NoteFor(
        SupportStatus status, WindowsRelease release, DateOnly lastDay)
    {
        var name = release.DisplayName ?? release.Family;
        // The invariant culture keeps month names in English whatever the machine's locale is.
        var date = lastDay.ToString("MMMM d, yyyy", CultureInfo.InvariantCulture);

        return status switch
        {
            SupportStatus.EndingSoon =>
                $"{name} reaches the end of standard support on {date}.",
            SupportStatus.Ended =>
                $"{name} reached the end of standard support on {date}. " +
                "This check does not look at Extended Security Updates, which can continue past that date.",
            _ => null
        };
    }

    private sealed record Catalog(
        [property: JsonPropertyName("catalog_version")] string CatalogVersion,
        [property: JsonPropertyName("updated")] string Updated,
        [property: JsonPropertyName("edition_tracks")] EditionTracks EditionTracks,
        [property: JsonPropertyName("releases")] List<Release> Releases,
        [property: JsonPropertyName("windows_10_esu")] Windows10Esu Windows10Esu);

    private sealed record EditionTracks(
        [property: JsonPropertyName("home_pro")] List<string> HomePro,
        [property: JsonPropertyName("enterprise_education")] List<string> EnterpriseEducation);

    private sealed record Release(
        [property: JsonPropertyName("family")] string Family,
        [property: JsonPropertyName("display_version")] string DisplayVersion,
        [property: JsonPropertyName("build")] int? Build,
        [property: JsonPropertyName("home_pro_last_supported_day")] string HomeProLastDay,
        [property: JsonPropertyName("enterprise_education_last_supported_day")] string EnterpriseEducationLastDay,
        [property: JsonPropertyName("note")] string? Note);

    private sealed record Windows10Esu(
        [property: JsonPropertyName("standard_support_ended")] string StandardSupportEnded,
        [property: JsonPropertyName("consumer_esu_last_supported_day")] string ConsumerEsuLastDay);
}

/*
 * Identifies a processor from its raw name using rules read once from an embedded JSON resource.
 * Identify normalizes the name, tries each compiled family pattern in catalog order, and hands the
 * first match to Build. Build fills the family text from capture groups. When the rule names a
 * group, it replaces the rule's default generation, launch year and Windows 11 flag with values
 * from the Intel generation or AMD series tables. ResolveTier then shifts the tier by the name's
 * trailing suffix. Blank or unmatched names give CpuIdentity.Unknown.
 */
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace TalmeLin.Core.Hardware;

/// <summary>
/// Maps a raw marketing name to a <see cref="CpuIdentity"/> by pattern matching.
///
/// The knowledge lives in cpu-catalog.json rather than in code.
/// </summary>
public static class CpuCatalog
{
    /// <summary>
    /// Deferred until first use; with Lazy's default mode, an exception thrown by Load is cached
    /// and rethrown on every later access.
    /// </summary>
    private static readonly Lazy<Catalog> Loaded = new(Load);

    /// <summary>
    /// Keeps the catalog's rule order, so an earlier rule wins over a later one that also matches.
    /// An invalid pattern in the JSON throws when this list is first built.
    /// </summary>
    private static readonly Lazy<List<(FamilyRule Rule, Regex Pattern)>> Rules =
        new(() => Loaded.Value.Families
            .Select(rule => (rule, new Regex(rule.Pattern,
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)))
            .ToList());

    /// <summary>The catalog's own version.</summary>
    public static string CatalogVersion => Loaded.Value.CatalogVersion;

    /// <summary>How many rules the catalog holds.</summary>
    public static int RuleCount => Rules.Value.Count;

    private static Catalog Load()
    {
        var assembly = typeof(CpuCatalog).Assembly;
        // Single throws unless exactly one embedded resource name ends with the catalog file name.
        var name = assembly.GetManifestResourceNames().Single(n =>
            n.EndsWith("cpu-catalog.json", StringComparison.Ordinal));
        using var stream = assembly.GetManifestResourceStream(name)!;
        // Keys map through the JsonPropertyName attributes on the records below; a JSON null
        // document becomes the InvalidOperationException.
        return JsonSerializer.Deserialize<Catalog>(stream,
                   new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
               ?? throw new InvalidOperationException("cpu-catalog.json could not be read.");
    }

    /// <summary>Identify a raw processor name. Empty identity when nothing matches.</summary>
    public static CpuIdentity Identify(string? processorName)
    {
        if (string.IsNullOrWhiteSpace(processorName))
        {
            return CpuIdentity.Unknown;
        }

        // Matching runs on the cleaned name, so trademark marks, clock speeds and graphics text
        // never reach the patterns.
        var normalized = Normalize(processorName);

        foreach (var (rule, pattern) in Rules.Value)
        {
            var match = pattern.Match(normalized);
            if (match.Success)
            {
                return Build(rule, match, normalized);
            }
        }

        return CpuIdentity.Unknown;
    }

    private static CpuIdentity Build(FamilyRule rule, Match match, string normalizedName)
    {
        var catalog = Loaded.Value;

        // By convention, group 1 carries the model class. It is used only if the pattern has such
        // a group and the group took part in the match.
        string? modelClass = match.Groups.Count > 1 && match.Groups[1].Success
            ? match.Groups[1].Value
            : null;

        // Example: family "Core {class}" with group 1 "i5" gives "Core i5". The final Trim removes
        // the leftover space when {class} is empty.
        var family = rule.Family
            .Replace("{class}", modelClass ?? string.Empty, StringComparison.Ordinal)
            .Replace("{match}", Capitalize(match.Value.Trim()), StringComparison.Ordinal)
            .Trim();

        var generation = rule.Generation;
        int? launchYear = rule.LaunchYear;
        bool? win11 = rule.Windows11Supported;

        // The rule gives the group number to read. Leading zeros are stripped so "08" finds the
        // table key "8".
        if (rule.GenerationGroup is { } genGroup && match.Groups[genGroup].Success)
        {
            var num = match.Groups[genGroup].Value.TrimStart('0');
            if (catalog.IntelCoreYears.TryGetValue(num, out var year))
            {
                launchYear = year;
            }

            if (catalog.IntelCoreNames.TryGetValue(num, out var codename))
            {
                // Example: "12" becomes "12th generation" followed by the codename from the table
                // in parentheses, or no parentheses when the table lacks the number.
                generation = $"{Ordinal(num)} generation ({codename})";
            }
            else
            {
                generation = $"{Ordinal(num)} generation";
            }

            if (int.TryParse(num, out var genNumber))
            {
                // The flag is set only from a numeric generation. If the catalog's threshold were
                // 8, generation 7 would give false.
                win11 = genNumber >= catalog.IntelFirstWin11Generation;
            }
        }
        else if (rule.AmdSeriesGroup is { } seriesGroup && match.Groups[seriesGroup].Success)
        {
            var series = match.Groups[seriesGroup].Value;
            if (catalog.AmdRyzenYears.TryGetValue(series, out var year))
            {
                launchYear = year;
            }
            // Example: series "5" gives "Ryzen 5000 series".
            generation = $"Ryzen {series}000 series";
            if (int.TryParse(series, out var seriesNumber))
            {
                win11 = seriesNumber >= catalog.AmdFirstWin11Series;
            }
        }

        var tier = ResolveTier(rule, modelClass, normalizedName);

        // A summary is produced only with a known launch year. Blank parts are dropped, so an
        // empty family yields "generation, launched N".
        var summary = launchYear is null
            ? null
            : string.Join(", ", new[] { family, generation, $"launched {launchYear}" }
                .Where(p => !string.IsNullOrWhiteSpace(p)));

        return new CpuIdentity(
            Vendor: rule.Vendor,
            Family: string.IsNullOrWhiteSpace(family) ? null : family,
            Generation: generation,
            LaunchYear: launchYear,
            Tier: tier,
            Windows11Supported: win11,
            Basis: summary);
    }

    /// <summary>
    /// A 45W H-series is not a 15W U-series. Marketing names usually carry
    /// the distinction in a trailing suffix, so read it from there rather
    /// than trusting the class alone.
    /// </summary>
    private static CpuTier ResolveTier(FamilyRule rule, string? modelClass, string normalizedName)
    {
        // A fixed tier on the rule takes precedence; otherwise the matched model class is looked
        // up, and a missing key leaves the name null.
        var baseTierName = rule.Tier;
        if (baseTierName is null && modelClass is not null)
        {
            rule.TierByModelClass?.TryGetValue(modelClass, out baseTierName);
        }

        var tier = ParseTier(baseTierName);

        var suffix = TrailingSuffix(normalizedName);
        // An Unknown tier is never adjusted, and names without a recognisable suffix keep the base
        // tier.
        if (suffix is null || tier == CpuTier.Unknown)
        {
            return tier;
        }

        var catalog = Loaded.Value;

        // A performance suffix raises only Mainstream. A low-power suffix lowers Mainstream or
        // Performance by one step. Example: "i5-1235U" with "U" listed as low power turns
        // Mainstream into Entry.
        if (catalog.Performance.Suffixes.Contains(suffix, StringComparer.OrdinalIgnoreCase))
        {
            return tier == CpuTier.Mainstream ? CpuTier.Performance : tier;
        }

        if (catalog.LowPower.Suffixes.Contains(suffix, StringComparer.OrdinalIgnoreCase))
        {
            return tier switch
            {
                CpuTier.Mainstream => CpuTier.Entry,
                CpuTier.Performance => CpuTier.Mainstream,
                _ => tier,
            };
        }

        return tier;
    }

    /// <summary>
    /// Takes one to three letters and an optional digit that directly follow a digit at the end.
    /// "i7-1165G7" gives "G7" and "i9-13900H" gives "H". "5800X Processor" gives null because a
    /// space separates the digits from the letters.
    /// </summary>
    private static string? TrailingSuffix(string normalizedName)
    {
        // e.g. "i5-1235U", "i7-1165G7", "i9-13900H"
        var match = Regex.Match(normalizedName, @"\d(?<suffix>[A-Za-z]{1,3}\d?)\s*$",
            RegexOptions.CultureInvariant);
        return match.Success ? match.Groups["suffix"].Value : null;
    }

    /// <summary>
    /// Case is ignored; null or unrecognised text maps to Unknown.
    /// </summary>
    private static CpuTier ParseTier(string? name) => name?.ToLowerInvariant() switch
    {
        "entry" => CpuTier.Entry,
        "mainstream" => CpuTier.Mainstream,
        "performance" => CpuTier.Performance,
        _ => CpuTier.Unknown,
    };

    /// <summary>
    /// Non-numeric text just gets "th" appended. 11 to 13 always take "th", so 12 gives "12th"
    /// while 22 gives "22nd" and 21 gives "21st".
    /// </summary>
    private static string Ordinal(string number)
    {
        if (!int.TryParse(number, out var value))
        {
            return number + "th";
        }

        var suffix = (value % 100 is >= 11 and <= 13) ? "th"
            : (value % 10) switch { 1 => "st", 2 => "nd", 3 => "rd", _ => "th" };
        return $"{value}{suffix}";
    }

    private static string Normalize(string name)
    {
        // Example: "Intel(R) Core(TM) i5-1235U @ 2.5GHz" becomes "Intel Core i5-1235U" after the
        // mark removal, the '@' cut and the whitespace collapse below.
        var value = name
            .Replace("(R)", " ", StringComparison.OrdinalIgnoreCase)
            .Replace("(TM)", " ", StringComparison.OrdinalIgnoreCase)
            .Replace("(C)", " ", StringComparison.OrdinalIgnoreCase);

        var at = value.IndexOf('@');
        // The check is greater than zero, so a leading '@' or " with " is kept rather than
        // emptying the name.
        if (at > 0)
        {
            value = value[..at];
        }

        var with = value.IndexOf(" with ", StringComparison.OrdinalIgnoreCase);
        if (with > 0)
        {
            value = value[..with];
        }

        return Regex.Replace(value, @"\s+", " ").Trim();
    }

    /// <summary>
    /// Example: "RYZEN" becomes "Ryzen"; empty text is returned unchanged.
    /// </summary>
    private static string Capitalize(string text)
        => text.Length == 0
            ? text
            : char.ToUpper(text[0], CultureInfo.InvariantCulture) + text[1..].ToLowerInvariant();

    /// <summary>
    /// Top-level shape of the JSON. The generation and series tables are keyed by digit strings,
    /// which is why Build looks them up with trimmed text.
    /// </summary>
    private sealed record Catalog(
        [property: JsonPropertyName("catalog_version")] string CatalogVersion,
        [property: JsonPropertyName("intel_core_generation_years")] Dictionary<string, int> IntelCoreYears,
        [property: JsonPropertyName("intel_core_generation_names")] Dictionary<string, string> IntelCoreNames,
        [property: JsonPropertyName("intel_core_first_windows_11_generation")] int IntelFirstWin11Generation,
        [property: JsonPropertyName("families")] List<FamilyRule> Families,
        [property: JsonPropertyName("amd_ryzen_series_years")] Dictionary<string, int> AmdRyzenYears,
        [property: JsonPropertyName("amd_ryzen_first_windows_11_series")] int AmdFirstWin11Series,
        [property: JsonPropertyName("low_power_suffixes")] SuffixSet LowPower,
        [property: JsonPropertyName("performance_suffixes")] SuffixSet Performance);

    /// <summary>
    /// One matching rule. Generation, LaunchYear, Tier and Windows11Supported are defaults that
    /// Build or ResolveTier may override. The two group fields are regex group numbers within
    /// Pattern.
    /// </summary>
    private sealed record FamilyRule(
        [property: JsonPropertyName("id")] string Id,
        [property: JsonPropertyName("pattern")] string Pattern,
        [property: JsonPropertyName("vendor")] string Vendor,
        [property: JsonPropertyName("family")] string Family,
        [property: JsonPropertyName("generation")] string? Generation,
        [property: JsonPropertyName("launch_year")] int? LaunchYear,
        [property: JsonPropertyName("tier")] string? Tier,
        [property: JsonPropertyName("tier_by_model_class")] Dictionary<string, string>? TierByModelClass,
        [property: JsonPropertyName("generation_group")] int? GenerationGroup,
        [property: JsonPropertyName("amd_series_group")] int? AmdSeriesGroup,
        [property: JsonPropertyName("windows_11_supported")] bool? Windows11Supported,
        [property: JsonPropertyName("source")] string? Source);

    /// <summary>
    /// Suffix lists are compared ignoring case in ResolveTier.
    /// </summary>
    private sealed record SuffixSet(
        [property: JsonPropertyName("suffixes")] List<string> Suffixes);
}

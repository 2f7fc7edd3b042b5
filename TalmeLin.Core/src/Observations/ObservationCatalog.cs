using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TalmeLin.Core.Observations;

/// <summary>
/// <para>What the catalogue says about one observation. <c>Thresholds</c> is an open
/// dictionary rather than a fixed set of fields, so that a single new threshold is a
/// JSON edit and not a code change.</para>
///
/// <para>Read a threshold with <see cref="Threshold"/> rather than indexing the
/// dictionary yourself: a missing key is a bug in a rule, and it should fail at once
/// and name the key, not surface later as "no mote below 400px found in empty data".
/// The catalogue is compiled in as an embedded resource for the same reason; the
/// application should never find that <c>observations.json</c> is missing underneath
/// it.</para>
/// </summary>
public sealed record ObservationDefinition(
    string Id,
    Severity Severity,
    string FiresWhen,
    IReadOnlyDictionary<string, double> Thresholds,
    bool Provisional,
    string Evidence)
{
    public double Threshold(string name)
    {
        if (!Thresholds.TryGetValue(name, out var value))
        {
            throw new KeyNotFoundException(
                $"observations.json: '{Id}' has no threshold '{name}'.");
        }

        return value;
    }

    /// <summary>
    /// The cast truncates toward zero, so 1.9 reads as 1; a value too large for long does not throw
    /// in an unchecked context.
    /// </summary>
    public long ThresholdBytes(string name) => (long)Threshold(name);

    public int ThresholdInt(string name) => (int)Threshold(name);

    /// <summary>
    /// Every threshold, in a stable order, as rows for the report.
    /// </summary>
    public IReadOnlyList<ObservationValue> AsValues() =>
        Thresholds
            .OrderBy(t => t.Key, System.StringComparer.Ordinal)
            .Select(t => new ObservationValue(t.Key, t.Value.ToString("G17",
                System.Globalization.CultureInfo.InvariantCulture)))
            .ToArray();
}

public static class ObservationCatalog
{
    /// <summary>
    /// The property names match the JSON keys in the file, and case-insensitive matching also
    /// accepts different casing.
    /// </summary>
    private sealed record CatalogFile(
        [property: JsonPropertyName("catalog_version")] string CatalogVersion,
        [property: JsonPropertyName("updated")] string Updated,
        [property: JsonPropertyName("observations")] List<Row> Observations);

    private sealed record Row(
        [property: JsonPropertyName("id")] string Id,
        [property: JsonPropertyName("severity")] string Severity,
        [property: JsonPropertyName("fires_when")] string FiresWhen,
        [property: JsonPropertyName("thresholds")] Dictionary<string, double> Thresholds,
        [property: JsonPropertyName("provisional")] bool Provisional,
        [property: JsonPropertyName("evidence")] string Evidence);

    /// <summary>
    /// Read as an embedded resource: the catalogue ships inside the library, so the
    /// same definitions are there under test, on the command line and in the app.
    /// </summary>
    private static readonly Lazy<CatalogFile> Loaded = new(Load);

    /// <summary>
    /// Built once on first use from the single parsed file. ToDictionary throws on a duplicate id,
    /// and an unknown severity throws too, so one bad row fails the whole catalogue rather than
    /// being skipped. A row with no thresholds object gets an empty dictionary, so every name
    /// lookup on it fails with the threshold message.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, ObservationDefinition>> Definitions =
        new(() => Loaded.Value.Observations.ToDictionary(
            r => r.Id,
            r => new ObservationDefinition(
                r.Id,
                ParseSeverity(r.Severity, r.Id),
                r.FiresWhen,
                r.Thresholds ?? new Dictionary<string, double>(),
                r.Provisional,
                r.Evidence),
            System.StringComparer.Ordinal));

    public static string CatalogVersion => Loaded.Value.CatalogVersion;

    public static string Updated => Loaded.Value.Updated;

    /// <summary>
    /// Copied to an array on every call, so callers get a snapshot and cannot modify the
    /// catalogue's keys.
    /// </summary>
    public static IReadOnlyCollection<string> Ids => Definitions.Value.Keys.ToArray();

    public static IReadOnlyCollection<ObservationDefinition> All => Definitions.Value.Values.ToArray();

    /// <summary>
    /// An unknown id is treated as a bug in a rule. It throws with the id named instead of
    /// returning null.
    /// </summary>
    public static ObservationDefinition Get(string id)
    {
        if (!Definitions.Value.TryGetValue(id, out var definition))
        {
            throw new KeyNotFoundException($"observations.json has no observation '{id}'.");
        }
        return definition;
    }

    public static bool Has(string id) => Definitions.Value.ContainsKey(id);

    private static CatalogFile Load()
    {
        var assembly = typeof(ObservationCatalog).Assembly;
        // Single throws unless exactly one embedded resource name ends in observations.json;
        // matching the suffix leaves the namespace prefix of the resource name free.
        var resourceName = assembly.GetManifestResourceNames()
            .Single(n => n.EndsWith("observations.json", System.StringComparison.Ordinal));

        using var stream = assembly.GetManifestResourceStream(resourceName);
        return JsonSerializer.Deserialize<CatalogFile>(stream!,
                   new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
               ?? throw new InvalidOperationException("observations.json could not be read.");
    }

    /// <summary>
    /// Case-insensitive: "Watch" and "WATCH" both map to Watch. A null or any other text throws and
    /// names the observation id.
    /// </summary>
    private static Severity ParseSeverity(string text, string id) => text?.ToLowerInvariant() switch
    {
        "info" => Severity.Info,
        "watch" => Severity.Watch,
        "concern" => Severity.Concern,
        _ => throw new InvalidOperationException(
            $"observations.json: '{id}' has an unknown severity '{text}'."),
    };
}

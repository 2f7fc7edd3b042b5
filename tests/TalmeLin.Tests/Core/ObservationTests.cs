/*
 * Checks the Windows support lifecycle, the observation catalog and the ordering of fired
 * observations. The Evaluate helper maps a version record through WindowsVersionMapper before
 * calling WindowsLifecycle.Evaluate, so each case exercises the mapper and the lifecycle together
 * against a fixed as-of date.
 */
using TalmeLin.Core.Hardware;
using TalmeLin.Core.Observations;

namespace TalmeLin.Tests.Core;

public class ObservationTests
{
    /// <summary>
    /// The product name is fixed at Windows 10 Pro, so only the build, edition, display version and
    /// installation type vary the outcome.
    /// </summary>
    private static WindowsSupport Evaluate(string build, string edition, string? displayVersion, DateOnly asOf, string? installation = null) =>
        WindowsLifecycle.Evaluate(
            WindowsVersionMapper.Map(new WindowsVersionInfo(build, "Windows 10 Pro", edition, displayVersion, null, installation)), asOf);

    [Fact]
    public void Evaluate_TrackDecidesTheDateAndTheWindowDecidesTheStatus()
    {
        // The same 23H2 build ends on a later date for Enterprise than for Professional, so the
        // edition picks the support track.
        var supported = Evaluate("22631", "Enterprise", "23H2", new DateOnly(2026, 1, 1));
        Assert.Equal(SupportStatus.Supported, supported.Status);
        Assert.Equal(new DateOnly(2026, 11, 10), supported.LastSupportedDay);
        Assert.Null(supported.Note);

        // On the last supported day itself, DaysRemaining is 0 and the status is EndingSoon.
        var endingSoon = Evaluate("22631", "Professional", "23H2", new DateOnly(2025, 11, 11));
        Assert.Equal(SupportStatus.EndingSoon, endingSoon.Status);
        Assert.Equal(0, endingSoon.DaysRemaining);
        Assert.Equal("Windows 11 Pro reaches the end of standard support on November 11, 2025.", endingSoon.Note);

        // A result of -1 on October 15, 2025 puts the last supported day for 19045 Core one day
        // earlier, hence Ended.
        var ended = Evaluate("19045", "Core", null, new DateOnly(2025, 10, 15));
        Assert.Equal(SupportStatus.Ended, ended.Status);
        Assert.Equal(-1, ended.DaysRemaining);
        Assert.Contains("Extended Security Updates", ended.Note);
    }

    [Fact]
    public void Evaluate_ServerOldReleasesAndUnknownEditions()
    {
        var asOf = new DateOnly(2026, 12, 13);
        // A server installation is outside the lifecycle's scope.
        Assert.Equal(SupportStatus.OutOfScope, Evaluate("26100", "ServerStandard", "24H2", asOf, "Server").Status);

        // Build 7601 predates Windows 10 and gets a fixed end date of January 14, 2020.
        var preTen = Evaluate("7601", "Professional", null, asOf);
        Assert.Equal(SupportStatus.Ended, preTen.Status);
        Assert.Equal(new DateOnly(2020, 1, 14), preTen.LastSupportedDay);

        // A Windows 10 build below the oldest listed release is Ended, with a note, rather than
        // Unknown.
        var older = Evaluate("17134", "Professional", null, asOf);
        Assert.Equal(SupportStatus.Ended, older.Status);
        Assert.Contains("older release than any", older.Note);

        // An edition with no track gives Unknown, with a note naming the edition. An unlisted
        // display version also gives Unknown.
        var unknownEdition = Evaluate("22631", "IoTEnterpriseS", "23H2", asOf);
        Assert.Equal(SupportStatus.Unknown, unknownEdition.Status);
        Assert.Contains("IoTEnterpriseS", unknownEdition.Note);

        Assert.Equal(SupportStatus.Unknown, Evaluate("22700", "Professional", "99H9", asOf).Status);
    }

    [Fact]
    public void Catalog_ReadsDefinitionsAndNamesWhatIsMissing()
    {
        Assert.NotEmpty(ObservationCatalog.CatalogVersion);
        Assert.NotEmpty(ObservationCatalog.Ids);
        // Each catalog entry must have thresholds, and AsValues must produce one value per
        // threshold.
        foreach (var definition in ObservationCatalog.All)
        {
            Assert.NotEmpty(definition.Thresholds);
            Assert.Equal(definition.Thresholds.Count, definition.AsValues().Count);
        }

        var first = ObservationCatalog.All.First();
        var name = first.Thresholds.Keys.First();
        Assert.Equal(first.Thresholds[name], first.Threshold(name));
        // A missing threshold throws with a message naming both the observation and the threshold.
        var missing = Assert.Throws<KeyNotFoundException>(() => first.Threshold("no_such_threshold"));
        Assert.Contains($"'{first.Id}' has no threshold 'no_such_threshold'", missing.Message);
        Assert.Throws<KeyNotFoundException>(() => ObservationCatalog.Get("no_such_observation"));
        Assert.False(ObservationCatalog.Has("no_such_observation"));
    }

    [Fact]
    public void Fired_MostSevereFirstThenByOrdinalId()
    {
        // Builds an observation with no thresholds or evidence, varying only its id, state and
        // severity.
        Observation Make(string id, ObservationState state, Severity severity) => new(id, state, severity, "s", [], []);

        var fired = ObservationEvaluator.Fired([
            Make("b", ObservationState.Fired, Severity.Watch),
            Make("Z", ObservationState.Fired, Severity.Concern),
            Make("a", ObservationState.Fired, Severity.Concern),
            Make("c", ObservationState.NotFired, Severity.Concern),
            Observation.NotEvaluated("d", Severity.Concern, "not read"),
        ]);

        // Not-fired and not-evaluated entries are dropped. Concern comes before Watch, and ordinal
        // comparison puts uppercase Z before lowercase a.
        Assert.Equal(["Z", "a", "b"], fired.Select(o => o.Id));
    }
}

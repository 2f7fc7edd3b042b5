namespace TalmeLin.Core.Observations;

/// <summary>Derives the views of an observation list that every rendering shares.</summary>
public static class ObservationEvaluator
{
    /// <summary>
    /// The fired observations, most severe first, then by id compared ordinally, so the e-mail
    /// lists them in the same order as the HTML report on any machine culture.
    /// </summary>
    public static IReadOnlyList<Observation> Fired(IEnumerable<Observation> observations) =>
        observations
            .Where(o => o.Fired)
            .OrderByDescending(o => o.Severity)
            .ThenBy(o => o.Id, StringComparer.Ordinal)
            .ToArray();
}

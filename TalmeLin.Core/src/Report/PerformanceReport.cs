using TalmeLin.Core.Envelope;
using TalmeLin.Core.Observations;

namespace TalmeLin.Core.Report;

// The one shape every renderer/formatter consumes: the PC that was inspected
// (envelope), the raw facts collected from it, AND the human findings derived
// from those facts (observations). The alert email, the tray app, the console,
// and the viewer are four renderings of this ONE object -- no rendering
// touches collectors, and no facts panel sits before the findings.
public sealed record PerformanceReport(
    ReportEnvelope Envelope,
    PerformanceFacts Facts,
    IReadOnlyList<Observation> Observations)
{
    // Derived, never stored: "can't happen" comments rot, properties see every
    // state (the derive-don't-flag rule applied to our own types).
    public IReadOnlyList<Observation> Fired => ObservationEvaluator.Fired(Observations);

    public int ConcernCount => Fired.Count(o => o.Severity == Severity.Concern);

    // The ONE subject line source. The top concerns give the user context
    // before they even open the email.
    public string EmailSubject()
    {
        // A null computer name still yields a usable subject.
        string machine = Envelope.Machine.ComputerName ?? "unknown PC";
        // Read once: each access re-derives Fired, so caching keeps one evaluation per subject.
        int concerns = ConcernCount;
        // Takes the first two concerns in Fired's order; with three concerns the subject reads "3
        // concerns (a, b)".
        string[] top = Fired
            .Where(o => o.Severity == Severity.Concern)
            .Take(2)
            .Select(o => o.Id)
            .ToArray();
        // With no concerns the parentheses are dropped entirely, giving "0 concerns".
        string topPhrase = top.Length > 0 ? " (" + string.Join(", ", top) + ")" : "";
        // The subject goes into a mail header, so the dash and the plural are
        // plain ASCII.
        return $"PC Performance Checkup: {machine} - {concerns} concern{(concerns == 1 ? "" : "s")}{topPhrase}";
    }

    // Needs-admin sources, from the envelope: every source whose reason is the
    // canonical "Needs admin rights." string.
    public IReadOnlyList<string> SourcesNeedingAdmin()
    {
        // Exact, case-sensitive match on the reason text; any other wording is not counted as
        // needing admin.
        return Envelope.Sources
            .Where(s => s.Reason == "Needs admin rights.")
            .Select(s => s.Id)
            .ToArray();
    }
}

/*
 * Turns a PerformanceReport into the HTML and plain-text parts of an email. Html writes its
 * sections in a fixed order: admin-rights banner, scope warning, client block, machine header,
 * fired observations, client facts, unchecked checks and footer. It uses the two private helpers
 * for the observation tables. Text follows nearly the same order without styling, starts with the
 * subject line, and leaves out the scope warning and the elevated-run line. Report text that
 * reaches the HTML part goes through Esc, which forwards to HtmlReport.Escape, while the text part
 * writes the same values as they are.
 */
using System.Text;
using TalmeLin.Core.Observations;

namespace TalmeLin.Core.Report;

/// <summary>The email delivery format: subject, HTML part, and plain-text part.</summary>
/// <remarks>
/// The email is the delivery format only. The client who reads it is trusting the technician, so
/// it lists only what is already exempt from the observation catalog, which is identifiers and
/// provenance, and it never shows a hardware count. Fired observations appear because they are
/// pass or fail checks, which may be put in an email.
/// </remarks>
public static class EmailBody
{
    /// <summary>
    /// Builds the whole HTML part in one StringBuilder inside a single styled div. That div is
    /// closed just before the return, so any new section must be appended before that point to keep
    /// the markup balanced.
    /// </summary>
    public static string Html(PerformanceReport report)
    {
        var facts = report.Facts;
        var body = new StringBuilder();

        body.Append("<div style=\"font-family:Segoe UI,system-ui,sans-serif;font-size:14px;color:#1a1a1a\">");

        // There are three outcomes. A non-elevated run with missing sources gets the amber banner,
        // where a list of two sources such as A and B is joined as "A, B". An elevated run gets
        // the green line. A non-elevated run with nothing missing gets no line at all.
        var missing = report.SourcesNeedingAdmin();
        if (!facts.Elevated && missing.Count > 0)
            body.Append($"<p style=\"background:#fff6e5;padding:.5rem .7rem;border-left:3px solid #8a5a00\">" +
                        $"<strong>Run as a standard user.</strong> A second run with admin rights would add: {Esc(string.Join(", ", missing))}.</p>");
        else if (facts.Elevated)
            body.Append("<p style=\"color:#1e7b34\"><strong>Run with admin rights</strong>, so the admin-only sources were read.</p>");

        // The property pattern matches only when Windows is non-null and IsSupportedScope is
        // false, so a null Windows entry shows no out-of-scope warning.
        if (facts.Windows is { IsSupportedScope: false })
            body.Append("<p style=\"background:#fdecea;padding:.5rem .7rem;border-left:3px solid #b42318\"><strong>Out of scope.</strong> This is not a Windows 10 or 11 desktop or laptop, so treat anything missing below as untested rather than clean.</p>");

        // What the client said comes first for the same reason it sits first on the incident page: it
        // is the opinion set everything below it has to beat. The envelope is already verified by the
        // time this renders, so the block shown is the one that was importable.
        var client = report.Envelope.Client;
        // A null client block leaves out the whole section, heading included.
        if (client is not null)
        {
            body.Append("<h3 style=\"margin:1rem 0 .3rem\">What the client said</h3><p>");
            if (!string.IsNullOrWhiteSpace(client.NameAndCompany))
                body.Append($"<strong>{Esc(client.NameAndCompany)}</strong><br>");
            // A blank or whitespace-only note is shown as an italic "no note" rather than an empty
            // paragraph.
            body.Append(string.IsNullOrWhiteSpace(client.Note) ? "<em>no note</em>" : Esc(client.Note));
            body.Append("</p>");
        }

        body.Append($"<h3 style=\"margin:1rem 0 .3rem\">{Esc(report.Envelope.Machine.ComputerName)}</h3>");
        // The timestamp uses a fixed 24-hour pattern with no time-zone conversion here. The "UTC"
        // label is only correct if CollectedAtUtc already holds UTC. LookbackDays is a number, so
        // it is not escaped.
        body.Append($"<p style=\"color:#555;font-size:13px\">{report.Envelope.CollectedAtUtc:yyyy-MM-dd HH:mm} UTC &middot; " +
                    $"mode {Esc(report.Envelope.Run.Mode)} &middot; look-back {report.Envelope.Run.LookbackDays} days &middot; " +
                    $"as {Esc(report.Envelope.Run.Account)}</p>");

        AppendObservations(body, report);

        // Facts about the machine first, then what the run is showing.
        body.Append("<h3 style=\"margin:1.2rem 0 .3rem\">Facts (what the client sees)</h3><table style=\"font-size:13px\">");
        // Rows from About and WhileChecking share one table, with About rows first and no
        // separator between the two groups.
        foreach (var fact in ClientFacts.About(facts))
            body.Append($"<tr><td style=\"padding:2px 10px 2px 0;color:#555\">{Esc(fact.Label)}</td>" +
                        $"<td style=\"padding:2px 0\">{Esc(fact.Value)}</td></tr>");
        foreach (var fact in ClientFacts.WhileChecking(facts))
            body.Append($"<tr><td style=\"padding:2px 10px 2px 0;color:#555\">{Esc(fact.Label)}</td>" +
                        $"<td style=\"padding:2px 0\">{Esc(fact.Value)}</td></tr>");
        body.Append("</table>");

        AppendNotEvaluated(body, report);

        // The footer ties this email to its JSON attachment through the report id, tool version
        // and observation catalog version.
        body.Append("<p style=\"color:#777;font-size:12px;margin-top:1.4rem\">" +
                    "The attached JSON is the full report, for the assessment step. " +
                    $"Report {Esc(report.Envelope.ReportId)} &middot; tool {Esc(report.Envelope.Tool.Version)} &middot; " +
                    $"observations {Esc(ObservationCatalog.CatalogVersion)}</p>");

        body.Append("</div>");
        return body.ToString();
    }

    private static void AppendObservations(StringBuilder body, PerformanceReport report)
    {
        var fired = report.Fired;
        // An empty Fired list writes only the explanatory paragraph and returns early, so no
        // heading or empty table is produced.
        if (fired.Count == 0)
        {
            body.Append("<p><strong>Nothing fired.</strong> No observation crossed its threshold. " +
                        "Check the \"not evaluated\" list below before reading that as a clean bill of health.</p>");
            return;
        }

        body.Append($"<h3 style=\"margin:1rem 0 .3rem\">{fired.Count} observation(s) fired</h3>");
        body.Append("<p style=\"color:#555;font-size:13px;margin:.2rem 0 .5rem\">Threshold checks, not conclusions. Each carries the number that fired it.</p>");
        body.Append("<table style=\"font-size:13px;border-collapse:collapse\">");
        foreach (var o in fired)
        {
            // Concern is red and Watch is amber, and any other severity falls back to grey. The
            // same colour is used for both the id and the severity label in the row.
            var colour = o.Severity switch
            {
                Severity.Concern => "#a3231a",
                Severity.Watch => "#8a5a00",
                _ => "#555",
            };
            body.Append($"<tr><td style=\"padding:3px 10px 3px 0;vertical-align:top;white-space:nowrap\">" +
                        $"<code style=\"color:{colour}\">{Esc(o.Id)}</code><br>" +
                        $"<span style=\"font-size:11px;color:{colour}\">{o.Severity.ToString().ToUpperInvariant()}</span></td>");
            body.Append($"<td style=\"padding:3px 0;vertical-align:top\">{Esc(o.Statement)}");
            // Evidence is joined into name=value pairs separated by commas before escaping, so two
            // items x=3 and y=5 become "x=3, y=5". A row with no evidence skips this line.
            if (o.Evidence.Count > 0)
                body.Append($"<br><span style=\"font-size:11px;color:#666\">{Esc(string.Join(", ", o.Evidence.Select(e => $"{e.Name}={e.Value}")))}</span>");
            if (o.Provisional)
                body.Append("<br><span style=\"font-size:11px;color:#8a5a00\">provisional threshold: no real machine has exercised this yet</span>");
            body.Append("</td></tr>");
        }
        body.Append("</table>");
    }

    /// <summary>What could not be checked. Shown in every format, including this one.</summary>
    private static void AppendNotEvaluated(StringBuilder body, PerformanceReport report)
    {
        // Only NotEvaluated observations are kept, sorted by id with ordinal comparison so the
        // order does not depend on culture. The Text part does not sort, so its list keeps
        // report.Observations order.
        var skipped = report.Observations
            .Where(o => o.State is ObservationState.NotEvaluated)
            .OrderBy(o => o.Id, StringComparer.Ordinal)
            .ToArray();
        // Unlike the fired section, an empty list here writes nothing at all, not even a heading.
        if (skipped.Length == 0) return;

        body.Append($"<h3 style=\"margin:1.2rem 0 .3rem\">{skipped.Length} check(s) could not be made</h3>");
        body.Append("<p style=\"color:#555;font-size:13px;margin:.2rem 0 .5rem\">These are not passes. Nothing was measured.</p>");
        body.Append("<table style=\"font-size:13px\">");
        foreach (var o in skipped)
            body.Append($"<tr><td style=\"padding:2px 10px 2px 0;vertical-align:top;white-space:nowrap\">" +
                        $"<code>{Esc(o.Id)}</code></td>" +
                        $"<td style=\"padding:2px 0;color:#555\">{Esc(o.Reason)}</td></tr>");
        body.Append("</table>");
    }


    /// <summary>
    /// Builds the plain-text part line by line, starting with the subject and a blank line. It
    /// makes the same non-elevated, missing-sources check as Html, but it has no line for elevated
    /// runs and no out-of-scope warning.
    /// </summary>
    public static string Text(PerformanceReport report)
    {
        var text = new StringBuilder();
        text.AppendLine(report.EmailSubject());
        text.AppendLine();

        var missing = report.SourcesNeedingAdmin();
        if (!report.Facts.Elevated && missing.Count > 0)
        {
            text.AppendLine($"Run as a standard user. An admin run would add: {string.Join(", ", missing)}.");
            text.AppendLine();
        }

        var client = report.Envelope.Client;
        if (client is not null)
        {
            text.AppendLine("What the client said:");
            if (!string.IsNullOrWhiteSpace(client.NameAndCompany))
                text.AppendLine($"  {client.NameAndCompany}");
            // A blank note is skipped here instead of reading "no note", so a client with a blank
            // name and a blank note prints only the heading.
            if (!string.IsNullOrWhiteSpace(client.Note))
                text.AppendLine($"  {client.Note}");
            text.AppendLine();
        }

        // Plain text has no colour; the leading tag carries the severity instead.
        text.AppendLine("Fired:");
        // An empty Fired list prints "(nothing)", and the loop below then adds no lines.
        if (report.Fired.Count == 0) text.AppendLine("  (nothing)");
        foreach (var o in report.Fired)
            text.AppendLine($"  [{o.Severity.ToString().ToUpperInvariant()}] {o.Id}: {o.Statement}");
        text.AppendLine();

        text.AppendLine("Facts:");
        // Concat keeps About facts before WhileChecking facts, which matches the row order of the
        // HTML table.
        foreach (var fact in ClientFacts.About(report.Facts).Concat(ClientFacts.WhileChecking(report.Facts)))
            text.AppendLine($"  {fact.Label}: {fact.Value}");
        text.AppendLine();

        var skipped = report.Observations.Where(o => o.State is ObservationState.NotEvaluated).ToArray();
        if (skipped.Length > 0)
        {
            text.AppendLine("Could not be checked (these are NOT passes):");
            foreach (var o in skipped) text.AppendLine($"  {o.Id}: {o.Reason}");
            text.AppendLine();
        }

        text.AppendLine($"Report {report.Envelope.ReportId}");
        return text.ToString();
    }

    /// <summary>
    /// Single escaping point for the HTML part, so every call above that uses Esc shares
    /// HtmlReport's escaping rules.
    /// </summary>
    private static string Esc(string value) => HtmlReport.Escape(value);
}

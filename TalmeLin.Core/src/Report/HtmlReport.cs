/*
 * Turns a PerformanceReport into one self-contained HTML page, returned as a string. Write appends
 * the sections in a fixed order to one StringBuilder: header, the client's own words, facts about
 * the PC, what was seen while checking, observations, sources, busiest programs, startup entries
 * and a version footer. Sections with nothing to show are left out, and report text goes through
 * Escape before it is inserted. AppendUsage, Copies and Services build the two busiest-programs
 * tables.
 */
using System.Text;
using TalmeLin.Core.Envelope;
using TalmeLin.Core.Hardware;
using TalmeLin.Core.Observations;
using TalmeLin.Core.Sampling;

namespace TalmeLin.Core.Report;

public static class HtmlReport
{
    /// <summary>
    /// Caps how many service names one row lists; with 9 names, the row shows 6 followed by " and 3
    /// more".
    /// </summary>
    private const int MaxServiceNamesShown = 6;

    public static string Write(PerformanceReport report)
    {
        var facts = report.Facts;
        var html = new StringBuilder();
        // The inline stylesheet keeps the page a single file; an observation's tone class is
        // either skip or its lowercased severity name, so only severities named concern, watch or
        // info get a colour rule here.
        html.Append("""
            <!DOCTYPE html>
            <html lang="en"><head><meta charset="utf-8">
            <title>PC Performance Checkup</title>
            <style>
              body { font-family: Segoe UI, system-ui, sans-serif; margin: 2rem auto; max-width: 60rem; color: #1a1a1a; }
              h1 { font-size: 1.5rem; } h2 { font-size: 1.15rem; margin-top: 2rem; border-bottom: 1px solid #ddd; padding-bottom: .3rem; }
              table { border-collapse: collapse; width: 100%; margin: .5rem 0 1rem; }
              th, td { text-align: left; padding: .35rem .6rem; border-bottom: 1px solid #eee; vertical-align: top; }
              th { width: 16rem; font-weight: 600; color: #444; }
              .concern { color: #a3231a; } .watch { color: #8a5a00; } .info { color: #555; }
              .skip { color: #777; font-style: italic; }
              .small { font-size: .85rem; color: #666; }
              code { background: #f4f4f4; padding: 0 .2rem; }
            </style></head><body>
            """);

        html.Append("<h1>PC Performance Checkup</h1>");
        // The machine name and mode are escaped, while the elevation flag becomes one of two fixed
        // phrases.
        html.Append($"""<p class="small">{Escape(report.Envelope.Machine.ComputerName)} &middot; {report.Envelope.CollectedAtUtc:yyyy-MM-dd HH:mm} UTC &middot; {(report.Envelope.Run.Elevated ? "run with administrator rights" : "run as a standard user")} &middot; mode {Escape(report.Envelope.Run.Mode)}</p>""");

        // The client's own words come first: this read-out is going to that person, and it
        // must open with their experience, not with an observation keyed to this org.
        var client = report.Envelope.Client;
        // The section appears only when a client record exists and at least one of its two fields
        // has non-blank text, and each row is then added on its own test.
        if (client is not null && (!string.IsNullOrWhiteSpace(client.NameAndCompany) || !string.IsNullOrWhiteSpace(client.Note)))
        {
            html.Append("<h2>What you told us</h2><table>");
            if (!string.IsNullOrWhiteSpace(client.NameAndCompany))
                html.Append($"<tr><th>Name</th><td>{Escape(client.NameAndCompany)}</td></tr>");
            if (!string.IsNullOrWhiteSpace(client.Note))
                html.Append($"<tr><th>What is slow, and when</th><td>{Escape(client.Note)}</td></tr>");
            html.Append("</table>");
        }

        html.Append("<h2>About this PC</h2><table>");
        foreach (var fact in ClientFacts.About(facts))
            html.Append($"<tr><th>{Escape(fact.Label)}</th><td>{Escape(fact.Value)}</td></tr>");
        html.Append("</table>");

        // What the person was doing while we checked. Absent when nothing has been sampled.
        var whileChecking = ClientFacts.WhileChecking(facts);
        if (whileChecking.Count > 0)
        {
            html.Append("<h2>What we saw while checking</h2><table>");
            foreach (var fact in whileChecking)
                html.Append($"<tr><th>{Escape(fact.Label)}</th><td>{Escape(fact.Value)}</td></tr>");
            // The sampling caveat follows the table so the numbers above it are read with their
            // limits.
            html.Append($"</table><p class=\"small\">{Escape(ClientFacts.SampleCaveat(facts))}</p>");
        }

        html.Append("<h2>Observations (Brightline only)</h2>");
        html.Append("<p class=\"small\">Threshold checks over the facts, with the number that decided each one. These are leads, not conclusions.</p><table>");
        // Fired rows come first because true sorts above false when descending, then higher
        // severity by the enum's order, then Id compared ordinally so the order does not depend on
        // culture.
        foreach (var o in report.Observations.OrderByDescending(o => o.Fired).ThenByDescending(o => o.Severity).ThenBy(o => o.Id, StringComparer.Ordinal))
        {
            // Not-evaluated rows use the skip style whatever their severity, while every other
            // row, including ones that did not fire, takes its severity's colour.
            var tone = o.State == ObservationState.NotEvaluated ? "skip" : o.Severity.ToString().ToLowerInvariant();
            // Any state other than Fired or NotEvaluated is shown as "ok".
            var label = o.State switch
            {
                ObservationState.Fired => o.Severity.ToString().ToUpperInvariant(),
                ObservationState.NotEvaluated => "not evaluated",
                _ => "ok"
            };
            // Not-evaluated rows show their Reason instead of the fixed statement, and a null
            // Reason becomes empty through Escape.
            var statement = o.State == ObservationState.NotEvaluated ? Escape(o.Reason) : Escape(o.Statement);
            // Pairs are joined before escaping, so two thresholds print as "a=5, b=10"; an empty
            // list adds no line break.
            var thresholds = o.Thresholds.Count == 0 ? ""
                : "<br><span class=\"small\">thresholds: " + Escape(string.Join(", ", o.Thresholds.Select(t => $"{t.Name}={t.Value}"))) + "</span>";
            var evidence = o.Evidence.Count == 0 ? ""
                : "<br><span class=\"small\">evidence: " + Escape(string.Join(", ", o.Evidence.Select(e => $"{e.Name}={e.Value}"))) + "</span>";
            var provisional = o.Provisional ? "<br><span class=\"small\">provisional: no real machine has exercised this threshold yet</span>" : "";

            // Statement, thresholds and evidence were escaped above, and the label comes from enum
            // names or literals, so neither is escaped again here.
            html.Append($"<tr><th><code>{Escape(o.Id)}</code><br><span class=\"small {tone}\">{label}</span></th>" +
                        $"<td>{statement}{thresholds}{evidence}{provisional}</td></tr>");
        }
        html.Append("</table>");

        html.Append("<h2>Sources</h2><p class=\"small\">What was read, and what could not be. &ldquo;Unavailable&rdquo; means the tool could not look &mdash; not that there was nothing to find.</p><table>");
        foreach (var source in report.Envelope.Sources)
            html.Append($"<tr><th><code>{Escape(source.Id)}</code></th><td>{Escape(source.Status)}{(source.Reason is null ? "" : " &mdash; " + Escape(source.Reason))}</td></tr>");
        html.Append("</table>");

        // Who was working while we checked. Two lists: the copy list keeps many anonymous
        // copies of one program identifiable, the program list catches a browser whose
        // tabs each miss the top five.
        var cpuSample = facts.Sample?.For(UsageResource.Cpu);
        // The whole section is skipped when there is no sample or no CPU entry in it.
        if (cpuSample is not null)
        {
            html.Append("<h2>Busiest programs during the sample</h2>");
            html.Append("<p class=\"small\">Two lists, because neither alone is enough: one row per running copy keeps <code>svchost</code> meaningful, and grouping by program catches a browser whose many copies each miss the top five.</p>");
            AppendUsage(html, "By running copy", cpuSample.ByCopy);
            AppendUsage(html, "By program", cpuSample.ByProgram);
        }

        if (facts.Startup.Count > 0)
        {
            html.Append("<h2>Starts with Windows</h2><table>");
            foreach (var s in facts.Startup)
            {
                // A null Enabled value is shown as "unknown" rather than taken as enabled or
                // disabled.
                var state = s.Enabled is true ? "enabled" : s.Enabled is false ? "disabled" : "unknown";
                html.Append($"<tr><th>{Escape(s.Name)}</th><td>{Escape(s.Command)} " +
                            $"<span class=\"small\">({Escape(s.Origin.ToString())}, {state})</span></td></tr>");
            }
            html.Append("</table>");
        }

        // The footer records which report, tool and catalog versions produced the page.
        html.Append($"""<p class="small">Report {Escape(report.Envelope.ReportId)} &middot; tool {Escape(report.Envelope.Tool.Version)} &middot; observation catalog {Escape(ObservationCatalog.CatalogVersion)} &middot; lifecycle catalog {Escape(WindowsLifecycle.CatalogVersion)}</p>""");
        html.Append("</body></html>");
        return html.ToString();
    }

    /// <summary>One section of the busiest-programs list: a title and a row per program or copy.</summary>
    private static void AppendUsage(StringBuilder html, string title, IReadOnlyList<ProcessUsage> rows)
    {
        // An empty list writes neither heading nor table, so only one of the two lists may appear.
        if (rows.Count == 0) return;

        html.Append($"<h3 class=\"small\">{Escape(title)}</h3><table>");
        foreach (var row in rows)
        {
            // A row with a Pid is one running copy and shows that pid; a row without one is a
            // program group and shows its copy count.
            var who = row.Pid is { } pid
                ? $"{Escape(row.DisplayName)} <span class=\"small\">(pid {pid})</span>"
                : $"{Escape(row.DisplayName)} <span class=\"small\">({Copies(row.CopyCount)})</span>";

            // CpuPct uses invariant culture with at most two decimals, so 3.5 prints "3.5" and 2
            // prints "2"; megabytes use integer division, so 1.5 MiB prints as 1.
            html.Append($"<tr><th>{who}</th><td>{row.CpuPct.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)}% CPU, {row.PeakWorkingSetBytes / (1024 * 1024)} MB peak, {row.IoBytes / (1024UL * 1024)} MB I/O{Services(row)}</td></tr>");
        }
        html.Append("</table>");
    }

    private static string Copies(int count) => count == 1 ? "1 copy" : $"{count} copies";

    private static string Services(ProcessUsage row)
    {
        // Service names are listed only on per-copy rows; grouped rows never show them.
        if (row.Pid is null || row.ServiceNames.Count == 0) return "";

        var shown = row.ServiceNames.Take(MaxServiceNamesShown).ToArray();
        var more = row.ServiceNames.Count - shown.Length;
        var suffix = more > 0 ? $" and {more} more" : "";
        return $"<br><span class=\"small\">services: {Escape(string.Join(", ", shown))}{Escape(suffix)}</span>";
    }

    /// <summary>
    /// The ampersand is replaced first so the entities added later are not escaped twice:
    /// "&lt;a&amp;b&gt;" becomes "&amp;lt;a&amp;amp;b&amp;gt;". Quotes are escaped too, so the
    /// result can also sit inside attribute values, and null or empty input gives an empty string.
    /// </summary>
    internal static string Escape(string? text) =>
        string.IsNullOrEmpty(text) ? "" : text
            .Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;")
            .Replace("\"", "&quot;").Replace("'", "&#39;");
}

/*
 * Runs the whole tool once, in a fixed order: scan startup entries, build facts and an envelope
 * from one shared collection time, write the HTML and JSON reports, print the plain e-mail body,
 * and then try to send. The files are written before sending starts, so a failed send still leaves
 * both reports on disk. Any exception from the send becomes a failed outcome, so the run ends by
 * printing a message instead of stopping with an unhandled error. Progress lines go to the console
 * through Report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TalmeLin.Core.Envelope;
using TalmeLin.Core.Launch;
using TalmeLin.Core.Observations;
using TalmeLin.Core.Report;
using TalmeLin.Core.Send;
using TalmeLin.Core.Sources;

/// <summary>The start: scan, build the report, save it, then offer it for sending.</summary>
internal static class Program
{
    internal static async Task Main(string[] args)
    {
        LaunchOptions options = LaunchOptions.Parse(args);
        SessionInfo session = new SessionInfo();
        Console.WriteLine(session.Label);

        Report(new ProgressUpdate("startup", "Reading the programs that start with Windows.", 10));
        // Scan keeps at most 200 entries; when more exist it drops the extra one it read and sets
        // Truncated.
        StartupReport startup = StartupScanner.Scan(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

        Report(new ProgressUpdate("report", "Building the report.", 40));
        bool elevated = Environment.IsPrivilegedProcess;
        string mode = options.Record ? ReportEnvelope.RecordMode : ReportEnvelope.StandardMode;
        // With 201 entries found, the source is Partial and its reason reads "Only the first 200
        // entries are listed."; otherwise it is Collected with no reason.
        PerformanceFacts facts = new PerformanceFacts
        {
            Elevated = elevated,
            Mode = mode,
            Startup = startup.Entries,
            Sources = [("startup", startup.Truncated ? SourceState.Partial : SourceState.Collected, startup.Truncated ? $"Only the first {startup.Entries.Count} entries are listed." : null)],
        };
        // CollectedAtUtc comes from facts, so the envelope and the facts carry the same time;
        // ToolVersion is "" when the assembly has no informational version.
        ReportEnvelope envelope = EnvelopeBuilder.Build(new EnvelopeInputs
        {
            ToolVersion = typeof(Program).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "",
            ComputerName = Environment.MachineName,
            TimeZoneId = TimeZoneInfo.Local.Id,
            Account = Environment.UserName,
            Elevated = elevated,
            Mode = mode,
            // Record mode disables the event look-back, which the envelope states as 0.
            LookbackDays = options.Record ? 0 : options.LookbackDays,
            CollectedAtUtc = facts.CollectedAtUtc,
        });
        // Copies the source list into the envelope in the same order, turning each state into its
        // status text.
        EnvelopeBuilder.FillSources(envelope, facts.Sources);
        // No detector exists in these files, so the report carries no observations.
        PerformanceReport report = new PerformanceReport(envelope, facts, Array.Empty<Observation>());

        // Saved before any send, so a failed send never loses the report.
        string htmlPath = Path.Combine(Environment.CurrentDirectory, envelope.ReportId + ".html");
        // Both files are named by the report id and written to the current directory, so a rerun
        // writes a new pair.
        string jsonPath = Path.Combine(Environment.CurrentDirectory, envelope.ReportId + ".json");
        File.WriteAllText(htmlPath, HtmlReport.Write(report));
        // The JSON text is kept in a variable so the attachment sends exactly what was saved.
        string json = JsonReport.Write(report);
        File.WriteAllText(jsonPath, json);
        Report(new ProgressUpdate("save", $"Saved {htmlPath} and {jsonPath}.", 70));
        Console.WriteLine(EmailBody.Text(report));

        Report(new ProgressUpdate("send", "Sending the report.", 90));
        SendOutcome outcome;
        try
        {
            // The attachment takes the saved file's name and holds its UTF-8 bytes.
            IReadOnlyList<MailAttachment> attachments = [new MailAttachment(Path.GetFileName(jsonPath), "application/json", Encoding.UTF8.GetBytes(json))];
            // CancellationToken.None means nothing here can stop the send once it has started.
            outcome = await GraphMailSender.SendAsync(report.EmailSubject(), EmailBody.Html(report), attachments, CancellationToken.None);
        }
        catch (Exception exception)
        {
            // Any failure, including one before the request is made, is reported as Unexpected
            // with the exception's message.
            outcome = SendOutcome.Fail(SendFailureKind.Unexpected, exception.Message);
        }

        Console.WriteLine(outcome.Message);
        // Detail is printed only when the outcome carries one.
        if (!string.IsNullOrEmpty(outcome.Detail))
        {
            Console.WriteLine(outcome.Detail);
        }
    }

    /// <summary>
    /// Prints "[startup 10%] Reading…" when a percent is given, and "[stage] message" when it is
    /// not.
    /// </summary>
    private static void Report(ProgressUpdate update) =>
        Console.WriteLine(update.Percent is { } percent ? $"[{update.Stage} {percent}%] {update.Message}" : $"[{update.Stage}] {update.Message}");
}

using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TalmeLin.Core.Hardware;
using TalmeLin.Core.Observations;
using TalmeLin.Core.Sampling;

namespace TalmeLin.Core.Report;

/// <summary>One line of the report's supporting section: a label and the fact it states.</summary>
public sealed record ClientFact(string Label, string Value);

/// <summary>
/// The supporting section of the report, and the one place its wording rule is enforced.
///
/// This section contains no traffic-light state: a fact is something read off the PC or measured
/// on it, phrased plainly, never compared to a "normal" and never a judgement or a recommendation.
/// </summary>
public static class ClientFacts {
    /// <summary>
    /// Words the wording rule forbids from any client fact. Matched with \b word boundaries and
    /// case-insensitively by FindForbiddenWord.
    /// </summary>
    public static readonly string[] ForbiddenWords = {
        "slow", "old", "bad", "poor", "weak", "outdated", "obsolete", "ancient",
        "concern", "warning", "problem", "issue", "fail", "failing", "degraded",
        "insufficient", "inadequate", "too little",
        "should", "recommend", "needs upgrading"
    };

    /// <summary>
    /// Quoted names of the program's own UI that would otherwise trip ForbiddenWords. A quoted
    /// occurrence of one of these is ignored by FindForbiddenWord.
    /// </summary>
    public static readonly string[] QuotedUiLabels = { "Record while it is slow" };

    /// <summary>
    /// Returns the first ForbiddenWords entry found in <paramref name="text"/> outside a quoted
    /// QuotedUiLabels span, or null when none is present.
    /// </summary>
    public static string? FindForbiddenWord(string? text) {
        // Null, empty or blank text has nothing to check, so it counts as passing.
        if (string.IsNullOrWhiteSpace(text)) {
            return null;
        }

        // Quoted UI labels are removed before matching, so "Record while it is slow" in quotes
        // does not report "slow", while an unquoted "slow" still does.
        var stripped = text;
        foreach (var label in QuotedUiLabels) {
            // Only the label wrapped in double quotes is removed; the label without quotes stays
            // and is checked like any other text.
            stripped = stripped.Replace("\"" + label + "\"", string.Empty, System.StringComparison.OrdinalIgnoreCase);
        }

        foreach (var word in ForbiddenWords) {
            // Escape keeps entries literal, and the \b at both ends makes "too little" match as a
            // phrase while "old" does not match inside "hold" or "bold".
            var pattern = @"\b" + System.Text.RegularExpressions.Regex.Escape(word) + @"\b";
            if (System.Text.RegularExpressions.Regex.IsMatch(stripped, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase)) {
                // Returns the first hit in ForbiddenWords order, not the first by position in the
                // text.
                return word;
            }
        }

        return null;
    }

    /// <summary>
    /// The plain-fact lines about this PC itself, in the order the report shows them in.
    /// </summary>
    public static IReadOnlyList<ClientFact> About(PerformanceFacts facts) {
        var lines = new List<ClientFact>();

        var windows = facts.Windows;
        if (windows is not null) {
            // DisplayVersion is added only when it has visible text, giving for example "Windows
            // 11 Pro, version 23H2".
            var windowsValue = windows.DisplayName ?? windows.Family;
            if (!string.IsNullOrWhiteSpace(windows.DisplayVersion)) {
                windowsValue += $", version {windows.DisplayVersion}";
            }
            lines.Add(new ClientFact("Windows", windowsValue));

            // The support line needs both a known status of Supported or Ended and a last day; any
            // other status, or a missing day, leaves the line out.
            if (facts.Support is { Status: SupportStatus.Supported or SupportStatus.Ended } support && support.LastSupportedDay is { } lastDay) {
                // Past tense for Ended, present for Supported.
                var ended = support.Status == SupportStatus.Ended;
                // The date uses the invariant culture, so the month name is always English
                // whatever the PC's locale.
                lines.Add(new ClientFact("Windows support", $"Microsoft's standard support for this version {(ended ? "ended" : "ends")} on {lastDay.ToString("MMMM d, yyyy", CultureInfo.InvariantCulture)}."));
            }

            if (facts.Support is { Status: SupportStatus.OutOfScope }) {
                lines.Add(new ClientFact("Please note", "This check is built for Windows 10 and Windows 11 on desktops and laptops. It still reads this machine, but the checks below were not designed for Windows Server, so treat anything missing as untested rather than as a clean result."));
            }
        }

        if (facts.Processor is { Name: { } processorName }) {
            var processorValue = processorName;
            if (facts.Processor.Cores is { } cores) {
                processorValue += $" ({cores} cores)";
            }
            lines.Add(new ClientFact("Processor", processorValue));

            if (facts.Processor.LaunchYear is { } launchYear) {
                // When the processor was introduced, with its generation when known.
                var built = string.IsNullOrWhiteSpace(facts.Processor.Generation)
                    ? $"based on its processor, introduced in {launchYear}"
                    : $"based on its processor, {facts.Processor.Generation}, introduced in {launchYear}";
                // The range spans the launch year and two years after it, for example 2019 gives
                // "2019–2021".
                lines.Add(new ClientFact("Built around", $"{launchYear}–{launchYear + 2} ({built})"));
            }
        }

        if (facts.WindowsInstalledUtc is { } installed) {
            // Install times are kept in UTC and shown in the PC's local time, so near midnight the
            // date shown may differ from the UTC date.
            var installedValue = installed.ToLocalTime().ToString("MMMM d, yyyy", CultureInfo.InvariantCulture);
            if (facts.WindowsFirstInstalledUtc is { } firstInstalled) {
                installedValue += $", and this PC had Windows on it as early as {firstInstalled.ToLocalTime().ToString("MMMM yyyy", CultureInfo.InvariantCulture)}";
            }

            lines.Add(new ClientFact("This Windows installed", installedValue));
        }

        if (facts.Memory is { TotalBytes: > 0 } memory) {
            var memoryValue = $"{Gb(memory.TotalBytes)}";
            if (memory.TypeName is not null) {
                memoryValue += $" of {memory.TypeName}";
            }

            // The slot wording needs both SlotCount and FreeSlots; otherwise the soldered note is
            // used, and neither is shown when IsSoldered is false or unknown.
            if (memory.SlotCount is { } slots && memory.FreeSlots is { } free) {
                memoryValue += $", in {memory.ModuleCount} of {slots} slots ({free} free)";
            }
            else if (memory.IsSoldered == true) {
                memoryValue += ", soldered to the board";
            }

            lines.Add(new ClientFact("Memory", memoryValue));
        }

        if (facts.SystemDisk is { } disk) {
            lines.Add(new ClientFact("Main drive", StorageMapper.ClientText(disk.Raw, disk.Kind)));
        }

        // Free space on the drive Windows is on, straight off its own volume record.
        if (facts.SystemVolume is { TotalBytes: > 0 and var volumeTotal, FreeBytes: { } volumeFree }) {
            lines.Add(new ClientFact("Space on the main drive", Gb(volumeFree) + " free of " + Gb(volumeTotal)));
        }

        // A battery is always reported when present; without a health figure the second wording
        // says the capacity could not be measured instead of leaving the line out.
        if (facts.Battery is { Present: true, HealthPct: { } healthPct }) {
            lines.Add(new ClientFact("Battery", "holds " + healthPct.ToString("0", CultureInfo.InvariantCulture) + "% of the charge it held when new"));
        }
        else if (facts.Battery is { Present: true }) {
            lines.Add(new ClientFact("Battery", "this PC has a battery, but it did not report the capacity it had when new, so how much it still holds could not be measured"));
        }

        return lines;
    }

    /// <summary>
    /// The plain-fact lines about the collection window. Returns an empty list when there are no
    /// samples at all.
    /// </summary>
    public static IReadOnlyList<ClientFact> WhileChecking(PerformanceFacts facts) {
        var lines = new List<ClientFact>();
        var sample = facts.Sample;
        // A missing sample or a zero count gives an empty list, so the report shows no window
        // facts rather than zeros.
        if (sample is null || sample.SampleCount <= 0) {
            return lines;
        }

        // Minutes are rounded to whole numbers, so a run of under 30 seconds reads "0 minute(s)".
        lines.Add(new ClientFact("How long we watched", $"{sample.Duration.TotalMinutes:0} minute(s), {sample.SampleCount} readings"));

        if (sample.CpuTimeBusyPct.Stats.Avg is { } cpuAvg) {
            // A missing maximum is shown as 0% when an average exists.
            lines.Add(new ClientFact("Processor in use", cpuAvg.ToString("0", CultureInfo.InvariantCulture) + "% on average, " + (sample.CpuTimeBusyPct.Stats.Max ?? 0).ToString("0", CultureInfo.InvariantCulture) + "% at its highest"));
        }

        if (sample.AvailablePctOfInstalled.Stats.Avg is { } memAvg) {
            lines.Add(new ClientFact("Memory free", memAvg.ToString("0", CultureInfo.InvariantCulture) + "% of the PC's memory was free on average"));
        }

        if (sample.DiskActivePct.Stats.Avg is { } diskAvg) {
            lines.Add(new ClientFact("Main drive in use", diskAvg.ToString("0", CultureInfo.InvariantCulture) + "% of the time on average"));
        }

        if (sample.DiskSecPerTransfer.Stats.Avg is { } diskResponse) {
            // Seconds per request, shown in milliseconds.
            lines.Add(new ClientFact("Main drive response", (diskResponse * 1000.0).ToString("0.#", CultureInfo.InvariantCulture) + " milliseconds per request on average"));
        }

        // The program leading the processor list.
        if (sample.For(UsageResource.Cpu)?.ByProgram.FirstOrDefault() is { } busiest) {
            lines.Add(new ClientFact("Busiest program", busiest.DisplayName + " (" + busiest.CpuPct.ToString("0.#", CultureInfo.InvariantCulture) + "% of the processor)"));
        }

        // The wording depends on whether the check ran elevated; both versions say the hidden
        // programs' use is still counted, only their file is unknown.
        if (!sample.Visibility.IsComplete) {
            var hidden = sample.Visibility.ProgramsRefused;
            var countPhrase = hidden == 1 ? "1 program" : $"{hidden} programs";
            lines.Add(new ClientFact(
                "What we could not see",
                (facts.Elevated
                    ? "Windows protects " + countPhrase + " closely enough that even this check, run with administrator rights, could not read which file they run from. How much of the processor and memory they used is still counted above, under the short name Windows reports for them."
                    : countPhrase + " did not report which file they run from, because this check ran as a standard user. How much of the processor and memory they used is still counted above, under the short name Windows reports for them. A run with administrator rights names more of them, though never all.")));
        }

        return lines;
    }

    /// <summary>
    /// The caveat line under the sample-window facts above: in the default mode it points to the
    /// "Record while it is slow" option; in record mode it says the readings were taken while the
    /// PC was in use.
    /// </summary>
    public static string SampleCaveat(PerformanceFacts facts) {
        // Any mode other than "record", in any letter case and including null, gets the default
        // caveat.
        if (!string.Equals(facts.Mode, "record", System.StringComparison.OrdinalIgnoreCase)) {
            return "These readings cover the few minutes the check was running. If the PC behaves differently at other times, the \"Record while it is slow\" option captures that instead.";
        }

        return "These readings were taken while you were using the PC, using the record option.";
    }

    /// <summary>
    /// Bytes to gigabytes (base-2), one decimal, with a " GB" suffix.
    /// </summary>
    private static string Gb(long bytes) => (bytes / 1024.0 / 1024 / 1024).ToString("0.#", CultureInfo.InvariantCulture) + " GB";
}

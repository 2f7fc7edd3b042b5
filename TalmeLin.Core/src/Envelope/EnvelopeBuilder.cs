using TalmeLin.Core.Hardware;
using TalmeLin.Core.Sources;

namespace TalmeLin.Core.Envelope;

/// <summary>
/// Assembles a <see cref="ReportEnvelope"/> from the executable's discovery results, and
/// hosts the two string translations the shape requires: source states to their vocabulary
/// text, and the Windows time-zone ID to its IANA name.
/// </summary>
public static class EnvelopeBuilder
{
    /// <summary>
    /// Builds the envelope. Pure string logic — no registry, WMI, or file access — so every
    /// behavior here is testable without Windows.
    /// </summary>
    public static ReportEnvelope Build(EnvelopeInputs inputs)
    {
        // Manufacturer and model are normalized once up front because the chassis classifier below
        // takes the normalized values, so placeholder text never steers classification.
        string? manufacturer = MachineIdentity.Normalize(inputs.Manufacturer);
        string? model = MachineIdentity.Normalize(inputs.Model);

        // ReportId is formatted with "D", so it is lowercase hyphenated here, while the SMBIOS
        // UUID is uppercased.
        return new ReportEnvelope
        {
            Tool = new EnvelopeTool { Version = inputs.ToolVersion },
            ReportId = inputs.ReportId.ToString("D"),
            CollectedAtUtc = inputs.CollectedAtUtc,
            TimeZone = IanaTimeZone(inputs.TimeZoneId),
            Machine = new EnvelopeMachine
            {
                ComputerName = MachineIdentity.Normalize(inputs.ComputerName),
                DnsHostName = MachineIdentity.Normalize(inputs.DnsHostName),
                Manufacturer = manufacturer,
                Model = model,
                SerialNumber = MachineIdentity.Normalize(inputs.SerialNumber),
                SmbiosUuid = MachineIdentity.NormalizeUuid(inputs.SmbiosUuid),
                Chassis = ChassisClassifier.Classify(
                    inputs.ChassisTypes, model, manufacturer, inputs.IsWindowsServer),
            },
            Run = new EnvelopeRun
            {
                Account = inputs.Account,
                Elevated = inputs.Elevated,
                Mode = inputs.Mode,
                LookbackDays = inputs.LookbackDays,
            },
            Client = Client(inputs.ClientNameAndCompany, inputs.ClientNote),
        };
    }

    /// <summary>
    /// Fills <c>Sources</c> from the collection's section records, in collection order with
    /// their <c>{state, reason}</c> intact. The bracket does this while the report is being
    /// written, so it never follows the final task result and never reads a
    /// partial-looking file.
    /// </summary>
    public static void FillSources(
        ReportEnvelope envelope,
        IEnumerable<(string Id, SourceState State, string? Reason)> sources)
    {
        // ToList fixes the collection order once; the sequence is read a single time, and an empty
        // input yields an empty list rather than null.
        envelope.Sources = sources.Select(s => new EnvelopeSource
        {
            Id = s.Id,
            Status = StatusText(s.State),
            Reason = s.Reason,
        }).ToList();
    }

    /// <summary>
    /// The one place states become vocabulary text, shared by the envelope and the advice
    /// workbook's Sources tab.
    /// </summary>
    public static string StatusText(SourceState state) => state switch
    {
        SourceState.Collected => "collected",
        SourceState.Partial => "partial",
        SourceState.Unavailable => "unavailable",
        _ => "unavailable",
    };

    /// <summary>
    /// Returns null when both fields are blank, so the envelope omits the client object entirely
    /// instead of carrying an empty one.
    /// </summary>
    private static EnvelopeClient? Client(string? nameAndCompany, string? note)
    {
        // Whitespace-only text counts as absent; otherwise the trimmed value is kept as typed,
        // with no further parsing.
        string? name = string.IsNullOrWhiteSpace(nameAndCompany) ? null : nameAndCompany.Trim();
        string? trimmedNote = string.IsNullOrWhiteSpace(note) ? null : note.Trim();

        return name is null && trimmedNote is null
            ? null
            : new EnvelopeClient { NameAndCompany = name, Note = trimmedNote };
    }

    /// <summary>
    /// Translates a Windows time-zone ID (e.g. "Pacific Standard Time") into its IANA name
    /// via <see cref="TimeZoneInfo.TryConvertWindowsIdToIanaId"/>. An ID that is already an
    /// IANA name (contains a slash, or is "UTC") passes through unchanged. Other unmapped IDs
    /// are omitted and the report remains valid — an unknown zone must never fail
    /// assembly or registration.
    /// </summary>
    public static string? IanaTimeZone(string? timeZoneId)
    {
        // Null, empty or whitespace IDs are treated as unknown and omitted, never passed to the
        // conversion.
        if (string.IsNullOrWhiteSpace(timeZoneId))
        {
            return null;
        }

        // A successful Windows-to-IANA mapping wins; for example, "Pacific Standard Time" becomes
        // "America/Los_Angeles".
        if (TimeZoneInfo.TryConvertWindowsIdToIanaId(timeZoneId, out string? iana))
        {
            return iana;
        }

        // Unmapped IDs survive only if they already look like IANA names; anything else returns
        // null so an unknown zone never fails assembly.
        return timeZoneId.Contains('/', StringComparison.Ordinal) || timeZoneId == "UTC"
            ? timeZoneId
            : null;
    }
}

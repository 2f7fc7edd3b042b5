using TalmeLin.Core.Launch;

namespace TalmeLin.Core.Envelope;

/// <summary>
/// Everything the new-shape report needs that the brick discovers about the machine at
/// collection time, gathered into one immutable snapshot so the assembly can be tested
/// apart from WMI/registry access.
/// </summary>
/// <remarks>
/// This is the envelope's counterpart to <c>PerformanceReport.Identity</c>: where the
/// struct reads the old shape, this record carries the discovery results. Both sides —
/// the report and the advice workbook — take values from one snapshot, because the two
/// artifacts are read together and cannot disagree about who ran the tool or what mode it
/// ran in.
/// </remarks>
public sealed record EnvelopeInputs
{
    /// <summary>The running tool version, from the assembly's informational version.</summary>
    public string ToolVersion { get; init; } = "";

    /// <summary>NetBIOS computer name, from <c>Environment.MachineName</c>.</summary>
    public string? ComputerName { get; init; }

    /// <summary>DNS host name from the memoized <c>Win32_ComputerSystem.DNSHostName</c> read.</summary>
    public string? DnsHostName { get; init; }

    /// <summary>Raw SMBIOS manufacturer text; filtered through the placeholder list.</summary>
    public string? Manufacturer { get; init; }

    /// <summary>Raw SMBIOS model text; filtered through the placeholder list.</summary>
    public string? Model { get; init; }

    /// <summary>Raw BIOS serial; filtered through the placeholder list.</summary>
    public string? SerialNumber { get; init; }

    /// <summary>Raw SMBIOS UUID; filtered through the null-UUID sentinels.</summary>
    public string? SmbiosUuid { get; init; }

    /// <summary>
    /// SMBIOS chassis-type codes, in SMBIOS order, for the existing
    /// <see cref="ChassisClassifier"/> to classify. Unclassified chassis truthfully becomes
    /// <c>desktop</c>, so callers must pass the real codes.
    /// </summary>
    public IReadOnlyList<int> ChassisTypes { get; init; } = [];

    /// <summary>True when the operating system reports a Server product type.</summary>
    public bool IsWindowsServer { get; init; }

    /// <summary>Local time-zone ID; translated to an IANA zone via <see cref="EnvelopeBuilder.IanaTimeZone"/>.</summary>
    public string? TimeZoneId { get; init; }

    /// <summary>The user the elevated task ran as, or the interactive user in background mode.</summary>
    public string? Account { get; init; }

    /// <summary>Whether the process held an elevated token.</summary>
    public bool Elevated { get; init; }

    /// <summary>
    /// <c>standard</c> or <c>record</c>. <c>record</c> marks the machine as temporary:
    /// registration does not run and the standard task is torn down.
    /// </summary>
    public string Mode { get; init; } = ReportEnvelope.StandardMode;

    /// <summary>
    /// How far back event-log analysis looked, in days; <c>0</c> disables the Events
    /// sub-section. Defaults to the brick's historical 30-day window.
    /// </summary>
    public int LookbackDays { get; init; } = LaunchOptions.DefaultLookbackDays;

    /// <summary>
    /// The client note as the client typed it (e.g. "Jane Doe, Acme"), or null when the
    /// client left the box empty.
    /// </summary>
    public string? ClientNameAndCompany { get; init; }

    /// <summary>Free-text note distinguishing multiple machines for one client.</summary>
    public string? ClientNote { get; init; }

    /// <summary>The collection instant; the envelope's filename uses its UTC date.</summary>
    public DateTimeOffset CollectedAtUtc { get; init; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// The machine's stable upload identifier. Minted once by the executable and shared with
    /// the report and its workbook so the three agree (see <see cref="EnvelopeBuilder"/>).
    /// </summary>
    public Guid ReportId { get; init; } = Guid.NewGuid();
}

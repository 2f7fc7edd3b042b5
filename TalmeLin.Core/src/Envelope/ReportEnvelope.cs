using System.Text.Json.Serialization;

namespace TalmeLin.Core.Envelope;

/// <summary>
/// The machine-readable envelope embedded in every collection artifact (tool version
/// 1.0.x). The central service reads vocabulary from this shape, and the Beginnings
/// download valve matches artifacts to machines, clients, and collection times via the
/// machine identity, run facts, and client attribution here.
///
/// <para>
/// This is a facts-and-provenance shape: it carries machine identity, run facts,
/// per-source outcomes, and client attribution, never observations, findings, severity,
/// or advice. Unknown identity and run fields are absent, and unknown source outcomes
/// read <c>unavailable</c>.
/// </para>
///
/// <para>
/// The envelope rides inline in both the live inspector's model and its HTML artifact;
/// there is no sidecar JSON file.
/// </para>
/// </summary>
public sealed class ReportEnvelope
{
    /// <summary>
    /// Current schema version. No migration machinery exists and none is planned:
    /// pre-first-task 1.0.x drafts are deleted, and a breaking reconception of the
    /// fields would mint a new <c>ReportSchema</c> value instead.
    /// </summary>
    public const int CurrentVersion = 1;

    /// <summary>Fixed tool identifier; never varies.</summary>
    public const string ToolId = "pc-performance-checkup";

    /// <summary>Fixed tool display name; never varies.</summary>
    public const string ToolName = "PC Performance Checkup";

    /// <summary>The report schema value present in every current artifact.</summary>
    public const string ReportSchema = "performance-report-v1";

    /// <summary>
    /// Logon-task default run; event-lookback truth depends on the run actually
    /// collecting.
    /// </summary>
    public const string StandardMode = "standard";

    /// <summary>
    /// Temporary troubleshooting run; the machine is short-lived, event lookback is
    /// disabled, registration does not run, and the standard logon task is torn down
    /// before export.
    /// </summary>
    public const string RecordMode = "record";

    /// <summary>
    /// Envelope schema version for the surviving 1.0.x artifact set. Integer 1, emitted
    /// as the envelope's <c>version</c> field.
    /// </summary>
    [JsonPropertyName("version")]
    public int EnvelopeVersion { get; set; } = CurrentVersion;

    /// <summary>Tool identity and version.</summary>
    [JsonPropertyName("tool")]
    public EnvelopeTool Tool { get; set; } = new();

    /// <summary>
    /// Stable per-machine upload identifier in uppercase canonical GUID form, minted
    /// once on first run. The same value appears in the HTML report envelope and
    /// filename stamp.
    /// </summary>
    [JsonPropertyName("report_id")]
    public string ReportId { get; set; } = "";

    /// <summary>
    /// Collection instant in UTC (local time converted at build). The envelope's
    /// filename instant, but NOT the outer <c>.ajcpc.json</c> filename's date — the
    /// download valve matches <c>run.time_zone</c>-local dates.
    /// </summary>
    [JsonPropertyName("collected_at_utc")]
    public DateTimeOffset CollectedAtUtc { get; set; }

    /// <summary>
    /// Platform facts, BIOS strings normalized (placeholders omitted), with
    /// <c>chassis</c> classified by <see cref="ChassisClassifier"/>.
    /// </summary>
    [JsonPropertyName("machine")]
    public EnvelopeMachine Machine { get; set; } = new();

    /// <summary>
    /// Run facts. Raw <c>host_id</c>/<c>session_id</c> never enter any artifact; the
    /// central service derives them.
    /// </summary>
    [JsonPropertyName("run")]
    public EnvelopeRun Run { get; set; } = new();

    /// <summary>
    /// IANA time zone derived from the Windows time-zone ID (<c>Eastern Standard
    /// Time</c> -> <c>America/New_York</c>); omitted when the ID is unmapped.
    /// </summary>
    [JsonPropertyName("time_zone")]
    public string? TimeZone { get; set; }

    /// <summary>
    /// Client attribution; matched back from the <c>--C1ENT3NAM3</c> task argument and
    /// staging sidecar for scheduled runs.
    /// </summary>
    [JsonPropertyName("client")]
    public EnvelopeClient? Client { get; set; }

    /// <summary>
    /// Source outcomes in collection order, each <c>{id, status, reason?}</c>, filled by
    /// the bracket as the report is written so <c>Sources</c> is populated in the file.
    /// </summary>
    [JsonPropertyName("sources")]
    public List<EnvelopeSource> Sources { get; set; } = [];
}

/// <summary>Tool identification: a fixed identifier and display name plus the running version.</summary>
public sealed class EnvelopeTool
{
    /// <summary>Fixed tool identifier; never varies.</summary>
    [JsonPropertyName("id")]
    public string Id { get; set; } = ReportEnvelope.ToolId;

    /// <summary>Fixed tool display name; never varies.</summary>
    [JsonPropertyName("name")]
    public string Name { get; set; } = ReportEnvelope.ToolName;

    /// <summary>Tool version from the assembly informational version (<c>1.0.0</c> for now).</summary>
    [JsonPropertyName("version")]
    public string Version { get; set; } = "";

    /// <summary>
    /// Report schema value; present in every current artifact because the ingestor can
    /// encounter historical 1.0.x artifacts. Integer <c>version</c> is the envelope
    /// schema version only.
    /// </summary>
    [JsonPropertyName("report_schema")]
    public string ReportSchema { get; set; } = ReportEnvelope.ReportSchema;
}

/// <summary>
/// Machine platform facts. Every field is omitted when unknown, and the SMBIOS strings
/// are BIOS-reported and unverified.
/// </summary>
public sealed class EnvelopeMachine
{
    /// <summary>NetBIOS computer name, the fallback host identity.</summary>
    [JsonPropertyName("computer_name")]
    public string? ComputerName { get; set; }

    /// <summary>
    /// Memoized DNS host name (<c>Win32_ComputerSystem.DNSHostName</c>); reused
    /// verbatim by the Hardware section's identity row, omitted when unknown.
    /// </summary>
    [JsonPropertyName("dns_host_name")]
    public string? DnsHostName { get; set; }

    /// <summary>
    /// SMBIOS manufacturer; null/placeholders omitted. Duplicates strings already in the
    /// report for convenience and independent retention, not as a privacy boundary.
    /// </summary>
    [JsonPropertyName("manufacturer")]
    public string? Manufacturer { get; set; }

    /// <summary>SMBIOS model; omitted alongside the manufacturer when missing or placeholder.</summary>
    [JsonPropertyName("model")]
    public string? Model { get; set; }

    /// <summary>BIOS serial; placeholders omitted. The hardest identity discriminator for shared model names.</summary>
    [JsonPropertyName("serial_number")]
    public string? SerialNumber { get; set; }

    /// <summary>
    /// Canonical uppercase 8-4-4-4-12 with hyphens; null sentinels (<c>FFFF...</c>,
    /// <c>0000...</c>) omitted. No endianness normalization beyond string canonicalization.
    /// </summary>
    [JsonPropertyName("smbios_uuid")]
    public string? SmbiosUuid { get; set; }

    /// <summary>
    /// Coarse: <c>desktop</c>/<c>tower</c>/<c>tiny_desktop</c>/<c>all_in_one</c>/
    /// <c>laptop</c>/<c>hybrid_laptop</c>/<c>tablet</c>/<c>virtual</c>/<c>server</c>;
    /// see <see cref="ChassisClassifier"/> for the classifier order and the chassis
    /// laptop/tablet conflict rule.
    /// </summary>
    [JsonPropertyName("chassis")]
    public string? Chassis { get; set; }
}

/// <summary>
/// Run facts. Raw <c>host_id</c>/<c>session_id</c> never enter any artifact; the central
/// service derives them.
/// </summary>
public sealed class EnvelopeRun
{
    /// <summary>
    /// The user the elevated task ran as, or the interactive user in background mode;
    /// omitted if unknown.
    /// </summary>
    [JsonPropertyName("account")]
    public string? Account { get; set; }

    /// <summary>Whether the process held an elevated token.</summary>
    [JsonPropertyName("elevated")]
    public bool Elevated { get; set; }

    /// <summary>
    /// <c>standard</c> (logon-task default) or <c>record</c> (temporary troubleshooting:
    /// machine is short-lived, event lookback is disabled, and the standard logon task
    /// is torn down before export); omitted when unknown.
    /// </summary>
    [JsonPropertyName("mode")]
    public string? Mode { get; set; } = ReportEnvelope.StandardMode;

    /// <summary>
    /// Days of event-history analysis lookback; omitted ⇔ Events sub-section is
    /// <c>unavailable</c>.
    /// </summary>
    [JsonPropertyName("lookback_days")]
    public int? LookbackDays { get; set; }
}

/// <summary>
/// Client attribution. Scheduled runs match back from the <c>--C1ENT3NAM3</c> task
/// argument and the staging sidecar, so a brand-new client's first scheduled report
/// still carries attribution without a published directory update.
/// </summary>
public sealed class EnvelopeClient
{
    /// <summary>
    /// As typed in the "Client name and company" box; the central service parses into
    /// first/last/company.
    /// </summary>
    [JsonPropertyName("name_and_company")]
    public string? NameAndCompany { get; set; }

    /// <summary>Free-text note distinguishing multiple machines for one client.</summary>
    [JsonPropertyName("note")]
    public string? Note { get; set; }
}

/// <summary>
/// One source outcome as it appears in the envelope. Obsolete sources are absent, and
/// omitted sections do not become <c>Sources</c> entries.
/// </summary>
public sealed class EnvelopeSource
{
    /// <summary>
    /// Exactly: <c>core</c>, <c>usage_samples</c>, <c>storage</c>, <c>startup</c>,
    /// <c>events</c>.
    /// </summary>
    [JsonPropertyName("id")]
    public string Id { get; set; } = "";

    /// <summary>Outcome vocabulary: <c>collected</c>, <c>partial</c>, or <c>unavailable</c>.</summary>
    [JsonPropertyName("status")]
    public string Status { get; set; } = "";

    /// <summary>
    /// Optional short explanation carried from the collection record's reason text,
    /// present only when the section recorded one.
    /// </summary>
    [JsonPropertyName("reason")]
    public string? Reason { get; set; }
}

using TalmeLin.Core.Hardware;
using TalmeLin.Core.Observations;
using TalmeLin.Core.Sampling;
using TalmeLin.Core.Sources;

namespace TalmeLin.Core.Report;

/// <summary>
/// Everything the collector could read, normalised into one immutable value.
///
/// This is the single type both renderers consume: the Markdown document and
/// the Word document must agree on facts, and agreeing is guaranteed only when
/// they print the same object. Keeping it immutable is what makes that
/// guarantee worth anything.
///
/// <see cref="Sources"/> accounts for every probe, fetched or not.
/// </summary>
public sealed record PerformanceFacts
{
    /// <summary>
    /// Defaults to the moment the record is built, not when probes ran, unless the collector sets
    /// it explicitly.
    /// </summary>
    public DateTimeOffset CollectedAtUtc { get; init; } = DateTimeOffset.UtcNow;

    public bool Elevated { get; init; }

    /// <summary>"quick", "standard", or "full".</summary>
    public string Mode { get; init; } = "standard";

    public WindowsRelease Windows { get; init; } = new();

    /// <summary>
    /// Unknown support is the default, so a record built without a support check still prints a
    /// readable status instead of nothing.
    /// </summary>
    public WindowsSupport Support { get; init; } = new(SupportStatus.Unknown, null, null, null, "Support status is unknown.");

    public ProcessorFacts Processor { get; init; } = new();

    /// <summary>
    /// Null here means not collected, which the renderers can show apart from a real reading.
    /// </summary>
    public MemorySummary? Memory { get; init; }

    public IReadOnlyList<DiskFacts> Disks { get; init; } = Array.Empty<DiskFacts>();

    public IReadOnlyList<VolumeFacts> Volumes { get; init; } = Array.Empty<VolumeFacts>();

    public BatterySummary? Battery { get; init; }

    public PowerInfo? Power { get; init; }

    public SampleSummary? Sample { get; init; }

    public HistoryFacts? History { get; init; }

    public IReadOnlyList<StartupEntry> Startup { get; init; } = Array.Empty<StartupEntry>();

    /// <summary>
    /// True only when the Logon task chain is known to have run to completion.
    /// </summary>
    public bool LogonTasksComplete { get; init; }

    public IReadOnlyList<SecurityProductInfo> SecurityProducts { get; init; } = Array.Empty<SecurityProductInfo>();

    /// <summary>Why <see cref="Win11AppraiserRed"/> is set, read on this machine. Null when clean or unread.</summary>
    public string? Win11RedReason { get; init; }

    /// <summary>
    /// The appraiser's own hardware verdict. <c>true</c> means a Win11 upgrade
    /// would be refused; <c>false</c> means it would not;
    /// <c>null</c> means it was not read.
    /// </summary>
    public bool? Win11AppraiserRed { get; init; }

    public DateTimeOffset? WindowsInstalledUtc { get; init; }

    /// <summary>
    /// When this Windows was first installed, before any in-place upgrade reset
    /// <see cref="WindowsInstalledUtc"/>. Null when it was not read.
    /// </summary>
    public DateTimeOffset? WindowsFirstInstalledUtc { get; init; }

    public TimeSpan? Uptime { get; init; }

    /// <summary>
    /// Whether Fast Startup is enabled.
    /// </summary>
    public bool FastStartupEnabled { get; init; }

    /// <summary>
    /// True once a restart is pending, so that numbers taken now and numbers
    /// taken after the reboot are told apart rather than compared silently.
    /// </summary>
    public bool PendingRestart { get; init; }

    /// <summary>
    /// The applied BIOS/UEFI build date.
    /// </summary>
    public DateTimeOffset? BiosReleaseDate { get; init; }

    /// <summary>The applied BIOS/UEFI version — what the firmware actually runs, as opposed to a UEFI capsule version.</summary>
    public string? BiosVersion { get; init; }

    /// <summary>The TPM specification version, or null when no TPM was read.</summary>
    public string? TpmVersion { get; init; }

    /// <summary>
    /// Whether Secure Boot is enabled. Null when it was not read.
    /// </summary>
    public bool? SecureBootEnabled { get; init; }

    public int? InstalledAppCount { get; init; }

    /// <summary>
    /// One entry per probe, fetched or not.
    /// </summary>
    public IReadOnlyList<(string Id, SourceState State, string? Reason)> Sources { get; init; }
        = Array.Empty<(string, SourceState, string?)>();

    /// <summary>
    /// First volume flagged as the system drive; null when Volumes is empty or none is flagged, so
    /// callers must handle a missing system volume.
    /// </summary>
    public VolumeFacts? SystemVolume => Volumes.FirstOrDefault(v => v.IsSystemDrive);

    /// <summary>
    /// Taken from the raw disk flag rather than matched to SystemVolume, so the two can disagree;
    /// null when no disk is flagged.
    /// </summary>
    public DiskFacts? SystemDisk => Disks.FirstOrDefault(d => d.Raw.IsSystemDisk);

    /// <summary>The observation of <paramref name="id"/>, or null when that source
    /// was not part of this collection.</summary>
    public SourceState? StateOf(string id)
    {
        var match = Sources.FirstOrDefault(s => s.Id == id);
        // Sources holds value tuples, so FirstOrDefault on no match yields a default tuple with a
        // null Id; checking Id is what tells "absent" apart from a real entry. With duplicate ids
        // the first entry wins.
        return match.Id == null ? null : match.State;
    }

    /// <summary>True when <paramref name="id"/> was actually read, so a sourceless
    /// facts object reads as "not collected" rather than "nothing wrong".</summary>
    public bool WasRead(string id) => StateOf(id) is SourceState.Collected or SourceState.Partial;

    public string? ReasonFor(string id)
    {
        var match = Sources.FirstOrDefault(s => s.Id == id);
        // Same default-tuple test as StateOf: null means the id was never listed, while a listed
        // id may still carry a null Reason.
        return match.Id == null ? null : match.Reason;
    }
}

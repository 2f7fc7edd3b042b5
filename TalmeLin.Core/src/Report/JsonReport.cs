/*
 * Turns a finished performance report into one indented JSON string. Write builds a tree of
 * anonymous objects, one per report section, from the report's facts, sample and observations,
 * then serializes the tree in a single call with the shared options. The public text helpers turn
 * enum values into fixed snake_case strings, and the private Stats and Usage helpers shape the
 * repeated metric and per-process records inside the activity section.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

using TalmeLin.Core.Envelope;
using TalmeLin.Core.Hardware;
using TalmeLin.Core.Observations;
using TalmeLin.Core.Sampling;

namespace TalmeLin.Core.Report;

/// <summary>
/// The JSON report: the envelope, every observation with its thresholds and evidence, and
/// the structured facts behind them.
/// </summary>
public static class JsonReport
{
    /// <summary>
    /// Shared by every call. The snake_case naming policy renames members that have no explicit
    /// name, such as sample.StartedUtc, to started_utc; names already written in snake_case stay as
    /// they are. With the Never ignore condition, null members are written as explicit nulls, so a
    /// section that is missing still appears as a key. Enum values without their own text helper
    /// are written as snake_case strings rather than numbers.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        DefaultIgnoreCondition = JsonIgnoreCondition.Never,
        Converters = { new JsonStringEnumConverter(JsonNamingPolicy.SnakeCaseLower) },
    };

    /// <summary>
    /// The JSON keys come out in the order the members are declared in each anonymous type. That
    /// includes the top-level order in the document object at the end.
    /// </summary>
    public static string Write(PerformanceReport report)
    {
        var facts = report.Facts;
        var sample = facts.Sample;

        var catalog = new
        {
            observations = ObservationCatalog.CatalogVersion,
            windows_lifecycle = WindowsLifecycle.CatalogVersion,
            cpus = CpuCatalog.CatalogVersion,
        };

        // The windows, processor, memory, activity and history sections become a JSON null when
        // their facts are absent. Firmware, timeline, startup, win11 and client are always
        // objects, though their fields may be null.
        var windows = facts.Windows is null ? null : new
        {
            family = facts.Windows.Family,
            display_name = facts.Windows.DisplayName,
            edition_id = facts.Windows.EditionId,
            display_version = facts.Windows.DisplayVersion,
            build = facts.Windows.BuildText,
            is_server = facts.Windows.IsServer,
            is_supported_scope = facts.Windows.IsSupportedScope,
            support_status = SupportStatusText(facts.Support?.Status),
            support_last_day = facts.Support?.LastSupportedDay?.ToString("yyyy-MM-dd"),
            days_remaining = facts.Support?.DaysRemaining,
            esu_status = facts.Support?.EsuStatus,
            note = facts.Support?.Note,
        };

        var processor = facts.Processor is null ? null : new
        {
            name = facts.Processor.Name,
            cores = facts.Processor.Cores,
            logical_processors = facts.Processor.LogicalProcessors,
            max_clock_mhz = facts.Processor.MaxClockMhz,
            launch_year = facts.Processor.LaunchYear,
            tier = facts.Processor.Tier,
            generation = facts.Processor.Generation,
            catalog_year = facts.Processor.LaunchYear is int year
                ? $"{year}-{year + 2}"
                : null,
        };

        var memory = facts.Memory is null ? null : new
        {
            total_bytes = facts.Memory.TotalBytes,
            modules = facts.Memory.ModuleCount,
            slot_count = facts.Memory.SlotCount,
            free_slots = facts.Memory.FreeSlots,
            type = facts.Memory.TypeName,
            soldered = facts.Memory.IsSoldered,
            speeds_mhz = facts.Memory.SpeedsMhz,
            channel_picture = facts.Memory.ChannelPicture,
            maximum_capacity_bytes = facts.Memory.MaxCapacityBytes,
            maximum_capacity_note = facts.Memory.MaxCapacityNote,
        };

        // The query is lazy. Its mapper calls run only when the serializer walks the collection,
        // so any exception they throw surfaces from the Serialize call.
        var disks = facts.Disks.Select(d => new
        {
            friendly_name = d.Raw.FriendlyName,
            kind = StorageMapper.Code(d.Kind),
            media_type = d.Raw.MediaType,
            bus = StorageMapper.BusText(d.Raw.BusType),
            bus_type = d.Raw.BusType,
            spindle_rpm = d.Raw.SpindleRpm,
            size_bytes = d.Raw.SizeBytes,
            health = StorageMapper.HealthText(d.Raw.HealthStatus),
            health_is_per_disk = StorageMapper.HealthIsPerDisk(d.Raw, d.Kind),
            is_raid_volume = StorageMapper.IsRaidVolume(d.Raw),
            is_system_disk = d.Raw.IsSystemDisk,
            reliability_read = d.ReliabilityRead,
            wear_pct = d.WearPct,
            temperature_c = d.TemperatureC,
            power_on_hours = d.PowerOnHours,
        });

        var volumes = facts.Volumes.Select(v => new
        {
            name = v.Name,
            total_bytes = v.TotalBytes,
            free_bytes = v.FreeBytes,
            free_pct = v.FreePct,
            format = v.Format,
            is_system_drive = v.IsSystemDrive,
        });

        var firmware = new
        {
            bios_version = facts.BiosVersion,
            bios_release_date = facts.BiosReleaseDate?.ToString("yyyy-MM-dd"),
            tpm_version = facts.TpmVersion,
            secure_boot_enabled = facts.SecureBootEnabled,
        };

        var timeline = new
        {
            windows_installed_utc = facts.WindowsInstalledUtc,
            windows_first_installed_utc = facts.WindowsFirstInstalledUtc,
            uptime_seconds = facts.Uptime?.TotalSeconds,
            fast_startup_enabled = facts.FastStartupEnabled,
            pending_restart = facts.PendingRestart,
            installed_app_count = facts.InstalledAppCount,
        };

        var startup = new
        {
            count = facts.Startup.Count,
            logon_tasks_complete = facts.LogonTasksComplete,
            programs = facts.Startup.Select(e => new
            {
                name = e.Name,
                command = e.Command,
                origin = OriginText(e.Origin),
                enabled = e.Enabled,
                publisher = e.Publisher,
            }),
        };

        var securityProducts = facts.SecurityProducts.Select(SecurityProductMapper.Summarize);

        var win11 = new
        {
            appraiser_red = facts.Win11AppraiserRed,
            appraiser_red_reason = facts.Win11RedReason,
        };

        // Members copied without a name, such as sample.SampleCount or Visibility.PidReuses, are
        // renamed by the naming policy, for example to sample_count and pid_reuses.
        var activity = sample is null ? null : new
        {
            sample.StartedUtc,
            sample.EndedUtc,
            sample.SampleCount,
            duration_seconds = sample.Duration.TotalSeconds,
            logical_cpu_percent = Stats(sample.CpuTimeBusyPct.Stats),
            cpu_utility_percent = Stats(sample.CpuUtilityPct.Stats),
            cpu_pct_of_max_frequency = Stats(sample.CpuPctOfMaxFrequency.Stats),
            available_pct_of_installed = Stats(sample.AvailablePctOfInstalled.Stats),
            commit_percent = Stats(sample.CommitPct.Stats),
            pages_input_per_sec = Stats(sample.PagesInputPerSec.Stats),
            pages_output_per_sec = Stats(sample.PagesOutputPerSec.Stats),
            disk_active_percent = Stats(sample.DiskActivePct.Stats),
            disk_sec_per_transfer = Stats(sample.DiskSecPerTransfer.Stats),
            disk_queue_length = Stats(sample.DiskQueueLength.Stats),
            visibility = new
            {
                sample.Visibility.ProcessesSeen,
                sample.Visibility.ProcessesWithCpu,
                sample.Visibility.ProcessesRefused,
                sample.Visibility.ProgramsRefused,
                refused_percent = sample.Visibility.RefusedPct,
                sample.Visibility.PidReuses,
                sample.Visibility.Mechanism,
                sample.Visibility.IsComplete,
            },
            busiest = sample.Busiest.Select(b => new
            {
                resource = b.Resource.ToString().ToLowerInvariant(),
                by_program = b.ByCopy.Select(Usage),
                by_executable = b.ByProgram.Select(Usage),
            }),
            timeline = sample.Timeline.Select(t => new
            {
                second = t.SecondOffset,
                start_utc = t.StartUtc,
                sample_count = t.SampleCount,
                cpu_busy_percent = t.CpuTimeBusyPct,
                disk_active_percent = t.DiskActivePct,
                available_percent = t.AvailablePctOfInstalled,
                top_by_cpu = t.TopByCpu.Select(Usage),
                top_by_memory = t.TopByMemory.Select(Usage),
                top_by_disk = t.TopByIo.Select(Usage),
            }),
        };

        var history = facts.History is null ? null : new
        {
            lookback_days = facts.History.LookbackDays,
            oldest_system_event_utc = facts.History.OldestSystemEventUtc,
            boot_count = facts.History.BootCount,
            boots = facts.History.Boots,
            slow_boot = facts.History.SlowBootEvents,
            low_memory = facts.History.LowMemoryEvents,
            disk_errors = facts.History.DiskErrorEvents,
            app_hangs = facts.History.AppHangEvents,
            app_crashes = facts.History.AppCrashEvents,
            unexpected_restarts = facts.History.UnexpectedRestartEvents,
            cpu_limited_events = facts.History.CpuLimitedEvents,
            longest_cpu_cap_seconds = facts.History.LongestCpuCapSeconds,
            hangs = facts.History.Hangs,
        };

        // Observation state goes through StateText, while severity uses only its lower-cased enum
        // name.
        var observations = report.Observations.Select(o => new
        {
            id = o.Id,
            state = StateText(o.State),
            severity = o.Severity.ToString().ToLowerInvariant(),
            statement = o.Statement,
            reason = o.Reason,
            provisional = o.Provisional,
            thresholds = o.Thresholds.ToDictionary(t => t.Name, t => t.Value),
            evidence = o.Evidence.ToDictionary(e => e.Name, e => e.Value),
        });

        // Label/value pairs from ClientFacts, kept in the order ClientFacts returns them.
        var client = new
        {
            about = ClientFacts.About(facts).Select(f => new { label = f.Label, value = f.Value }),
            while_checking = ClientFacts.WhileChecking(facts).Select(f => new { label = f.Label, value = f.Value }),
            sample_caveat = ClientFacts.SampleCaveat(facts),
        };

        var document = new
        {
            envelope = report.Envelope,
            catalog,
            windows,
            processor,
            memory,
            disks,
            volumes,
            battery = facts.Battery,
            power = facts.Power,
            firmware,
            timeline,
            startup,
            security_products = securityProducts,
            win11,
            activity,
            history,
            observations,
            client,
        };

        // This is the only point where the serializer runs, so every lazy Select above is
        // enumerated here.
        return JsonSerializer.Serialize(document, Options);
    }

    /// <summary>
    /// A null status stays null, which matches the null written when support facts are missing. A
    /// status not listed falls back to its lower-cased member name.
    /// </summary>
    public static string SupportStatusText(SupportStatus? status) => status switch
    {
        SupportStatus.Unknown => "unknown",
        SupportStatus.Supported => "supported",
        SupportStatus.EndingSoon => "ending_soon",
        SupportStatus.Ended => "ended",
        SupportStatus.OutOfScope => "out_of_scope",
        null => null,
        _ => status.ToString()!.ToLowerInvariant(),
    };

    /// <summary>
    /// Gives each known origin fixed text. Any other value falls back to its lower-cased name.
    /// </summary>
    public static string OriginText(StartupOrigin origin) => origin switch
    {
        StartupOrigin.RunKeyMachine => "run_key_machine",
        StartupOrigin.RunKeyUser => "run_key_user",
        StartupOrigin.StartupFolderMachine => "startup_folder_machine",
        StartupOrigin.StartupFolderUser => "startup_folder_user",
        StartupOrigin.LogonTask => "logon_task",
        _ => origin.ToString().ToLowerInvariant(),
    };

    /// <summary>
    /// Unlike the other helpers, this one maps every unlisted state to the fixed word "unknown" and
    /// never to its own name.
    /// </summary>
    public static string StateText(ObservationState state) => state switch
    {
        ObservationState.Fired => "fired",
        ObservationState.NotFired => "not_fired",
        ObservationState.NotEvaluated => "not_evaluated",
        _ => "unknown",
    };

    /// <summary>
    /// Returned as object, so the serializer writes the members of the anonymous type. The unnamed
    /// Count becomes "count" through the naming policy, matching the explicitly named siblings.
    /// </summary>
    private static object Stats(MetricStats stats) => new
    {
        stats.Count,
        min = stats.Min,
        avg = stats.Avg,
        p50 = stats.P50,
        p95 = stats.P95,
        max = stats.Max,
    };

    /// <summary>
    /// Shapes each per-process row used by the busiest lists and the timeline's top lists.
    /// </summary>
    private static object Usage(ProcessUsage usage) => new
    {
        usage.Name,
        pid = usage.Pid,
        usage.FriendlyName,
        usage.ExecutablePath,
        copies = usage.CopyCount,
        cpu_pct = Math.Round(usage.CpuPct, 3),
        peak_working_set_bytes = usage.PeakWorkingSetBytes,
        io_bytes = usage.IoBytes,
        service_names = usage.Pid is not null ? usage.ServiceNames : [],
    };
}

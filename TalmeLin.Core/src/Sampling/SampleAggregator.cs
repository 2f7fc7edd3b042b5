/*
 * Turns a run of sampled ticks into a SampleSummary: machine-wide metric series, ranked busiest
 * processes and programs, a bucketed timeline, and counts of how much process detail was seen.
 * Accumulate reduces a set of ticks to first and last counter readings per ProcessKey. ToUsage and
 * CpuPct turn each of those into CPU share, I/O bytes and peak working set. The whole run goes
 * through Accumulate once for the busiest lists, and each timeline bucket goes through it again,
 * so every bucket's deltas cover only its own ticks. An empty tick list returns early, which lets
 * every later step index the first and last tick.
 */
namespace TalmeLin.Core.Sampling;

/// <summary>
/// Reduces collected ticks into factual usage. Per-process, per-program and per-time-bucket breakdowns are built from
/// the process deltas.
/// </summary>
public static class SampleAggregator
{
    /// <summary>
    /// Readings with this pid are skipped by Accumulate and never appear in any usage list.
    /// </summary>
    private const int IdleProcessId = 0;

    public static SampleSummary Aggregate(IReadOnlyList<SampleTick> ticks, SampleOptions options)
    {
        // With no readings there are no first and last timestamps, so the current UTC time is used
        // for both ends and no series, busiest lists or timeline are built.
        if (ticks.Count == 0)
        {
            DateTimeOffset now = DateTimeOffset.UtcNow;
            return new SampleSummary
            {
                StartedUtc = now,
                EndedUtc = now,
                SampleCount = 0,
                Visibility = new ProcessVisibility(0, 0, 0, 0, 0, "not sampled")
            };
        }

        SystemReading[] system = ticks.Select(t => t.System).ToArray();
        Dictionary<ProcessKey, Accumulator> accumulators = Accumulate(ticks, options, out ProcessVisibility visibility);
        // Computed once for the whole run and used as the CPU% denominator for every process in
        // the busiest lists.
        double elapsedSeconds = ElapsedSeconds(system);

        return new SampleSummary
        {
            StartedUtc = system[0].AtUtc,
            EndedUtc = system[^1].AtUtc,
            SampleCount = ticks.Count,
            CpuTimeBusyPct = MetricSeries.From(system.Select(s => s.CpuTimeBusyPct)),
            CpuUtilityPct = MetricSeries.From(system.Select(s => s.CpuUtilityPct)),
            CpuPctOfMaxFrequency = MetricSeries.From(system.Select(s => s.CpuPctOfMaxFrequency)),
            AvailablePctOfInstalled = MetricSeries.From(system.Select(s => s.AvailablePctOfInstalled)),
            CommitPct = MetricSeries.From(system.Select(s => s.CommitPct)),
            PagesInputPerSec = MetricSeries.From(system.Select(s => s.PagesInputPerSec)),
            PagesOutputPerSec = MetricSeries.From(system.Select(s => s.PagesOutputPerSec)),
            DiskActivePct = MetricSeries.From(system.Select(s => s.DiskActivePct)),
            DiskSecPerTransfer = MetricSeries.From(system.Select(s => s.DiskSecPerTransfer)),
            DiskQueueLength = MetricSeries.From(system.Select(s => s.DiskQueueLength)),
            DiskBytesPerSec = MetricSeries.From(system.Select(s => s.DiskBytesPerSec)),
            ProcessorQueueLength = MetricSeries.From(system.Select(s => s.ProcessorQueueLength)),
            Busiest = BuildBusiest(accumulators.Values, elapsedSeconds, options),
            Timeline = BuildTimeline(ticks, options),
            Visibility = visibility
        };
    }

    /// <summary>
    /// Reduces ticks to one Accumulator per ProcessKey holding first and last CPU and I/O counters
    /// and the largest working set seen. Name is overwritten on every reading, so the last one
    /// wins. FriendlyName and ExecutablePath keep the first non-null value, and ServiceNames keeps
    /// the last non-empty list.
    /// </summary>
    private static Dictionary<ProcessKey, Accumulator> Accumulate(IReadOnlyList<SampleTick> ticks, SampleOptions options, out ProcessVisibility visibility)
    {
        Dictionary<ProcessKey, Accumulator> accumulators = new();
        Dictionary<int, long> createTimeByPid = new();
        int pidReuseSuspects = 0;

        foreach (SampleTick tick in ticks)
        {
            foreach (ProcessReading reading in tick.Processes)
            {
                if (options.OwnPid is { } own && reading.Pid == own)
                {
                    continue;
                }

                if (reading.Pid == IdleProcessId) continue;

                // The create time is tracked by pid alone, so each change counts once: create
                // times A, B, B give one suspect, and A, B, A give two.
                if (createTimeByPid.TryGetValue(reading.Pid, out long seen) && seen != reading.CreateTimeRaw)
                {
                    pidReuseSuspects++;
                }
                createTimeByPid[reading.Pid] = reading.CreateTimeRaw;

                if (!accumulators.TryGetValue(reading.Key, out Accumulator? accumulator))
                {
                    accumulator = new Accumulator { Key = reading.Key };
                    accumulators[reading.Key] = accumulator;
                }

                accumulator.Name = reading.Name;
                accumulator.FriendlyName ??= reading.FriendlyName;
                accumulator.ExecutablePath ??= reading.ExecutablePath;
                if (reading.ServiceNames is { Count: > 0 })
                {
                    accumulator.ServiceNames = reading.ServiceNames;
                }

                if (!accumulator.SeenCpu)
                {
                    accumulator.FirstCpu = reading.CpuTime;
                    accumulator.SeenCpu = true;
                }
                accumulator.LastCpu = reading.CpuTime;

                if (!accumulator.SeenIo)
                {
                    accumulator.FirstIo = reading.IoBytes;
                    accumulator.SeenIo = true;
                }
                accumulator.LastIo = reading.IoBytes;

                accumulator.PeakWorkingSet = Math.Max(accumulator.PeakWorkingSet, reading.WorkingSetBytes);
            }
        }

        // A process counts as unresolved only if no reading ever supplied an executable path; its
        // name is counted once regardless of case.
        Accumulator[] unresolved = accumulators.Values.Where(a => a.ExecutablePath is null).ToArray();
        visibility = new ProcessVisibility(
            accumulators.Count,
            accumulators.Values.Count(a => a.SeenCpu),
            unresolved.Length,
            unresolved.Select(a => a.Name).Distinct(StringComparer.OrdinalIgnoreCase).Count(),
            pidReuseSuspects,
            options.Mechanism);

        return accumulators;
    }

    /// <summary>
    /// Uses the wall-clock span from the first to the last reading. If that span is zero or
    /// negative, it counts one second per interval between readings: a single tick gives 1, and
    /// three ticks with equal timestamps give 2.
    /// </summary>
    private static double ElapsedSeconds(IReadOnlyList<SystemReading> system)
    {
        double total = (system[^1].AtUtc - system[0].AtUtc).TotalSeconds;
        return total > 0 ? total : Math.Max(1, system.Count - 1);
    }

    /// <summary>
    /// Each accumulator becomes one row with CopyCount 1; GroupByProgram later sums these copies
    /// per name.
    /// </summary>
    private static ProcessUsage ToUsage(Accumulator accumulator, double elapsedSeconds, SampleOptions options)
    {
        TimeSpan cpuDelta = accumulator.CpuDelta;
        double cpuPct = CpuPct(cpuDelta, elapsedSeconds, options);

        return new ProcessUsage(
            accumulator.Name,
            accumulator.Key.Pid,
            accumulator.FriendlyName,
            accumulator.ExecutablePath,
            CopyCount: 1,
            CpuPct: cpuPct,
            PeakWorkingSetBytes: accumulator.PeakWorkingSet,
            IoBytes: accumulator.IoDelta,
            accumulator.ServiceNames);
    }

    /// <summary>
    /// Per-process CPU% is reported against the capacity of the whole machine, so the figures for all processes sum to at most 100%.
    /// </summary>
    private static double CpuPct(TimeSpan cpuDelta, double elapsedSeconds, SampleOptions options)
    {
        // Capacity is in CPU-seconds: 10 elapsed seconds on 4 processors is 40, so a process that
        // used 5 CPU-seconds shows 12.5%.
        double capacity = elapsedSeconds * options.SafeProcessorCount;
        if (capacity <= 0) return 0;
        return Math.Max(0, 100 * cpuDelta.TotalSeconds / capacity);
    }

    /// <summary>
    /// Builds one entry each for CPU, memory and I/O, each pairing the top single processes with
    /// the top programs merged by name.
    /// </summary>
    private static IReadOnlyList<BusiestLists> BuildBusiest(IEnumerable<Accumulator> accumulators, double elapsedSeconds, SampleOptions options)
    {
        ProcessUsage[] rows = accumulators.Select(a => ToUsage(a, elapsedSeconds, options)).ToArray();
        IReadOnlyList<ProcessUsage> byProgram = GroupByProgram(rows);
        return
        [
            new BusiestLists(UsageResource.Cpu, Top(rows, UsageResource.Cpu, options.TopCount), Top(byProgram, UsageResource.Cpu, options.TopCount)),
            new BusiestLists(UsageResource.Memory, Top(rows, UsageResource.Memory, options.TopCount), Top(byProgram, UsageResource.Memory, options.TopCount)),
            new BusiestLists(UsageResource.Io, Top(rows, UsageResource.Io, options.TopCount), Top(byProgram, UsageResource.Io, options.TopCount))
        ];
    }

    /// <summary>
    /// The merged row takes the name casing of the first row in the group and the first non-blank
    /// friendly name and path. I/O is folded with Aggregate because Enumerable.Sum has no ulong
    /// overload.
    /// </summary>
    private static IReadOnlyList<ProcessUsage> GroupByProgram(IReadOnlyList<ProcessUsage> rows)
    {
        // Processes are merged by name, ignoring case. Pid is dropped and CopyCount holds the
        // number of merged rows. CPU and I/O are sums. Memory is the sum of each process's own
        // peak, not a peak taken at a single moment.
        return rows.GroupBy(r => r.Name, StringComparer.OrdinalIgnoreCase)
            .Select(group => new ProcessUsage(
                group.First().Name,
                Pid: null,
                group.Select(r => r.FriendlyName).FirstOrDefault(n => !string.IsNullOrWhiteSpace(n)),
                group.Select(r => r.ExecutablePath).FirstOrDefault(p => !string.IsNullOrWhiteSpace(p)),
                group.Count(),
                group.Sum(r => r.CpuPct),
                group.Sum(r => r.PeakWorkingSetBytes),
                group.Aggregate(0UL, (total, r) => total + r.IoBytes),
                group.SelectMany(r => r.ServiceNames).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToArray()))
            .ToArray();
    }

    /// <summary>
    /// Rows whose measure is zero are dropped, so a list can be shorter than count. Ties are
    /// ordered by name, ignoring case, which keeps the result stable.
    /// </summary>
    private static IReadOnlyList<ProcessUsage> Top(IReadOnlyList<ProcessUsage> rows, UsageResource resource, int count)
    {
        return rows.Where(r => Measure(r, resource) > 0)
            .OrderByDescending(r => Measure(r, resource))
            .ThenBy(r => r.Name, StringComparer.OrdinalIgnoreCase)
            .Take(count)
            .ToArray();
    }

    /// <summary>
    /// Memory and I/O byte counts are converted to double only so all three resources can share one
    /// ordering key.
    /// </summary>
    private static double Measure(ProcessUsage usage, UsageResource resource)
    {
        return resource switch
        {
            UsageResource.Cpu => usage.CpuPct,
            UsageResource.Memory => usage.PeakWorkingSetBytes,
            UsageResource.Io => usage.IoBytes,
            _ => 0
        };
    }

    /// <summary>
    /// Each tick goes into bucket floor(seconds since the first tick / width). With width 60, a
    /// tick at 135 seconds lands in bucket 2, which starts at offset 120. Only buckets that contain
    /// ticks are emitted, in order of first appearance, and a width below 1 is raised to 1.
    /// </summary>
    private static IReadOnlyList<TimelineBucket> BuildTimeline(IReadOnlyList<SampleTick> ticks, SampleOptions options)
    {
        DateTimeOffset start = ticks[0].System.AtUtc;
        int width = Math.Max(1, options.BucketSeconds);
        List<TimelineBucket> buckets = new();

        foreach (IGrouping<int, SampleTick> group in ticks.GroupBy(t => (int)((t.System.AtUtc - start).TotalSeconds / width)))
        {
            SampleTick[] inBucket = group.ToArray();
            SystemReading[] system = inBucket.Select(t => t.System).ToArray();
            // Deltas here run from the first to the last reading inside the bucket. A process seen
            // only once in a bucket therefore has zero CPU and I/O and is left out of those two
            // lists, though it can still rank by memory. Elapsed time comes from the bucket's own
            // span, with ElapsedSeconds' fallback for a single tick.
            IReadOnlyList<ProcessUsage> processes = Accumulate(inBucket, options, out _)
                .Values.Select(a => ToUsage(a, ElapsedSeconds(system), options)).ToArray();

            // The second value is the bucket's start offset in seconds from the first tick.
            buckets.Add(new TimelineBucket(
                system[0].AtUtc,
                group.Key * width,
                inBucket.Length,
                MetricStats.From(system.Select(s => s.CpuTimeBusyPct)).Avg,
                MetricStats.From(system.Select(s => s.CpuUtilityPct)).Avg,
                MetricStats.From(system.Select(s => s.DiskActivePct)).Avg,
                MetricStats.From(system.Select(s => s.AvailablePctOfInstalled)).Avg,
                MetricStats.From(system.Select(s => s.CommitPct)).Avg,
                Top(processes, UsageResource.Cpu, options.TopPerBucket),
                Top(processes, UsageResource.Memory, options.TopPerBucket),
                Top(processes, UsageResource.Io, options.TopPerBucket)));
        }

        return buckets;
    }

    /// <summary>
    /// Mutable running state for one ProcessKey, filled in reading order by Accumulate and read by
    /// ToUsage.
    /// </summary>
    private sealed class Accumulator
    {
        public required ProcessKey Key { get; init; }
        public string Name = "";
        public string? FriendlyName;
        public string? ExecutablePath;
        /// <summary>
        /// Starts empty rather than null, so GroupByProgram can flatten service names from every
        /// row.
        /// </summary>
        public IReadOnlyList<string> ServiceNames = Array.Empty<string>();

        public TimeSpan FirstCpu;
        public TimeSpan LastCpu;
        /// <summary>
        /// Set on the first reading so FirstCpu is captured exactly once; later readings only move
        /// LastCpu.
        /// </summary>
        public bool SeenCpu;
        /// <summary>
        /// Starts at zero, so a process whose readings never report a positive working set keeps
        /// zero and drops out of memory rankings.
        /// </summary>
        public long PeakWorkingSet;

        public ulong FirstIo;
        public ulong LastIo;
        public bool SeenIo;

        // Counters never move backwards; if they appear to, the delta is reported as zero.
        public TimeSpan CpuDelta => SeenCpu && LastCpu >= FirstCpu ? LastCpu - FirstCpu : TimeSpan.Zero;
        /// <summary>
        /// For example, readings of 1,000 and then 4,000 bytes give 3,000, while a later value
        /// below the first gives 0.
        /// </summary>
        public ulong IoDelta => SeenIo && LastIo >= FirstIo ? LastIo - FirstIo : 0;
    }
}

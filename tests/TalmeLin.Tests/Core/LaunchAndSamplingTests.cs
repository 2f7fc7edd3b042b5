/*
 * Covers command-line parsing of launch options and the aggregation of sampled readings into a
 * performance summary. LaunchOptions.Parse must read back what ToElevatedArguments writes.
 * SampleAggregator.Aggregate turns a list of ticks into per-copy and per-program usage, system
 * metric series, visibility counts and a timeline. MetricSeries holds the percentile and run rules
 * those series use.
 */
using TalmeLin.Core.Launch;
using TalmeLin.Core.Sampling;

namespace TalmeLin.Tests.Core;

public class LaunchAndSamplingTests
{
    [Fact]
    public void Parse_ReadsFlagsAndRoundTripsThroughTheElevatedArguments()
    {
        // Flag names match ignoring case, and unknown flags are skipped.
        var options = LaunchOptions.Parse(["--LOOKBACK", "90", "--record", "--unknown"]);
        Assert.Equal(new LaunchOptions(false, 90, true), options);

        // Splitting on spaces works because the written arguments carry no quoted values. The
        // round trip adds Elevated and keeps the lookback and the record flag.
        var elevated = LaunchOptions.Parse(options.ToElevatedArguments().Split(' '));
        Assert.Equal(new LaunchOptions(true, 90, true), elevated);
        Assert.Equal("--elevated --lookback 30", LaunchOptions.Default.ToElevatedArguments());
    }

    [Theory]
    [InlineData("45")]
    [InlineData("-7")]
    public void Parse_ConsumesARejectedLookbackAndKeepsTheDefault(string value)
    {
        // 45 and -7 are rejected but still consumed, so the --elevated after them is read as a
        // flag. A bare trailing --lookback leaves every option at its default.
        var options = LaunchOptions.Parse(["--lookback", value, "--elevated"]);
        Assert.Equal(LaunchOptions.DefaultLookbackDays, options.LookbackDays);
        Assert.True(options.Elevated);
        Assert.Equal(LaunchOptions.Default, LaunchOptions.Parse(["--lookback"]));
    }

    /// <summary>
    /// Fixed start time, so tick offsets come out as exact seconds.
    /// </summary>
    private static readonly DateTimeOffset T0 = new(2026, 12, 13, 9, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// Builds a process reading. The created value tells a reused PID apart from the same process,
    /// and this suite passes a null path for the process counted as refused.
    /// </summary>
    private static ProcessReading Process(int pid, string name, double cpuSeconds, long ws, ulong io, long created = 1, string? path = "C:\\app.exe") =>
        new(pid, name, created, TimeSpan.FromSeconds(cpuSeconds), ws, io, path);

    [Fact]
    public void Aggregate_RanksCopiesAndProgramsAgainstWholeMachineCapacity()
    {
        var options = new SampleOptions(LogicalProcessorCount: 2, OwnPid: 99, BucketSeconds: 10);
        // The ticks are 20 s apart on 2 processors, so capacity is 40 CPU-seconds. chrome's 8 s is
        // 20% and Chrome's 4 s is 10%, and the two are grouped ignoring case into one program at
        // 30%.
        var summary = SampleAggregator.Aggregate([
            new SampleTick(new SystemReading(T0, CpuTimeBusyPct: 20, DiskIdlePct: 90, AvailableBytes: 4, TotalPhysicalBytes: 16),
                [Process(10, "chrome", 0, 100, 0), Process(11, "Chrome", 0, 300, 0), Process(99, "self", 0, 1, 0), Process(0, "Idle", 0, 1, 0)]),
            new SampleTick(new SystemReading(T0.AddSeconds(20), CpuTimeBusyPct: 60, DiskIdlePct: 50),
                [Process(10, "chrome", 8, 200, 1000), Process(11, "Chrome", 4, 250, 0), Process(12, "hidden", 2, 50, 0, path: null)]),
        ], options);

        Assert.Equal(2, summary.SampleCount);
        Assert.Equal(TimeSpan.FromSeconds(20), summary.Duration);
        Assert.Equal(40, summary.CpuTimeBusyPct.Stats.Avg);
        Assert.Equal(30, summary.DiskActivePct.Stats.Avg);
        // Only the first tick has memory totals, and 4 of 16 is 25%. Disk activity is 100 minus
        // idle, giving 10 and 50, which average to 30.
        Assert.Equal([25.0], summary.AvailablePctOfInstalled.Readings);

        var cpu = summary.For(UsageResource.Cpu)!;
        Assert.Equal([10, 11], cpu.ByCopy.Select(u => u.Pid));
        Assert.Equal(20, cpu.ByCopy[0].CpuPct, 6);
        Assert.Equal(1, cpu.ByCopy[0].CopyCount);
        var program = Assert.Single(cpu.ByProgram);
        Assert.Null(program.Pid);
        Assert.Equal(2, program.CopyCount);
        Assert.Equal(30, program.CpuPct, 6);
        // The program peak adds each copy's own peak, 200 and 300, rather than taking either
        // tick's total of 400 or 450.
        Assert.Equal(500, program.PeakWorkingSetBytes);

        // The own PID 99 and PID 0 are left out of the seen count. PID 12 has no path and is
        // counted as refused.
        Assert.Equal(3, summary.Visibility.ProcessesSeen);
        Assert.Equal(1, summary.Visibility.ProcessesRefused);
        Assert.False(summary.Visibility.IsComplete);
        Assert.Equal([0, 20], summary.Timeline.Select(b => b.SecondOffset));
        // With 10 s buckets the ticks land at offsets 0 and 20. The first bucket has no earlier
        // reading to diff against, so it has no CPU ranking.
        Assert.Empty(summary.Timeline[0].TopByCpu);
    }

    [Fact]
    public void Aggregate_PidReuseAndBackwardCountersAndNoTicks()
    {
        // PID 10 reappears with a new creation value, counted as one reuse. Its CPU time then
        // falls from 1 to 0, and neither change yields a usage entry.
        var summary = SampleAggregator.Aggregate([
            new SampleTick(new SystemReading(T0), [Process(10, "a", 5, 1, 10, created: 1)]),
            new SampleTick(new SystemReading(T0), [Process(10, "b", 1, 1, 0, created: 2)]),
            new SampleTick(new SystemReading(T0), [Process(10, "b", 0, 1, 0, created: 2)]),
        ], new SampleOptions(1));

        Assert.Equal(1, summary.Visibility.PidReuses);
        Assert.Empty(summary.For(UsageResource.Cpu)!.ByCopy);

        var empty = SampleAggregator.Aggregate([], new SampleOptions(4));
        Assert.Equal(0, empty.SampleCount);
        Assert.Empty(empty.Busiest);
        Assert.Equal(MetricStats.None, empty.CpuTimeBusyPct.Stats);
    }

    [Fact]
    public void Series_PercentilesAreObservedValuesAndRunsCountConsecutiveReadings()
    {
        // Null and NaN are dropped, leaving 10, 20, 95, 96, 97 when sorted. P50 is 95 and P95 is
        // 97, both actual readings. 3 of 5 readings are at or above 95, giving 0.6, and the
        // longest consecutive run is 96, 97.
        var series = MetricSeries.From([95, null, 10, double.NaN, 96, 97, 20]);
        Assert.Equal([95, 10, 96, 97, 20], series.Readings);
        Assert.Equal(95, series.Stats.P50);
        Assert.Equal(97, series.Stats.P95);
        Assert.Equal(0.6, series.FractionAtOrAbove(95));
        Assert.Equal(2, series.LongestRunAtOrAbove(95));
        Assert.Null(MetricSeries.Empty.FractionAtOrAbove(1));
    }
}

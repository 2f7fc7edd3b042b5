using System;
using System.Collections.Generic;
using System.Linq;

namespace TalmeLin.Core.Sampling;

/// <summary>
/// The numeric spread of one metric over the series.
///
/// Averages lie: a CPU that averages 40% but sits at 99% for a minute is a bottleneck and
/// the average hides it - that is why max and the upper percentile are here alongside it.
///
/// Nulls - a denied CPU read, a reader that could not see one process - are dropped rather
/// than counted as zeros, because a zero would drag the average down and mask a real spike.
/// Percentiles use nearest-rank, which stays a real observed value instead of inventing one.
/// </summary>
public sealed record MetricStats(
    int Count,
    double? Min,
    double? Avg,
    double? P50,
    double? P95,
    double? Max)
{
    public static readonly MetricStats None = new(0, null, null, null, null, null);

    public bool HasReadings => Count > 0;

    public static MetricStats From(IEnumerable<double?> readings)
    {
        // Sorting here serves only min, max and the percentiles; the series keeps its own unsorted
        // copy.
        double[] clean = readings
            .Where(v => v is not null && !double.IsNaN(v.Value) && !double.IsInfinity(v.Value))
            .Select(v => v!.Value)
            .OrderBy(v => v)
            .ToArray();

        // No usable readings gives the shared None with Count zero and every value null, never
        // zeros.
        if (clean.Length == 0)
        {
            return None;
        }

        return new MetricStats(
            Count: clean.Length,
            Min: clean[0],
            Avg: clean.Average(),
            P50: Percentile(clean, 0.50),
            P95: Percentile(clean, 0.95),
            Max: clean[^1]);
    }

    /// <summary>
    /// Nearest-rank percentile over a sorted, non-empty array. Returns an observed value,
    /// so a peak that never happened is never reported.
    /// </summary>
    private static double Percentile(double[] sorted, double fraction)
    {
        // Nearest rank is ceil(fraction * n) minus one as a zero-based index; with 20 samples, P95
        // is ceil(19) - 1 = index 18, the 19th smallest.
        int rank = (int)Math.Ceiling(fraction * sorted.Length) - 1;
        // The clamp keeps a fraction of zero (rank -1) on the first element.
        return sorted[Math.Clamp(rank, 0, sorted.Length - 1)];
    }
}

/// <summary>
/// The readings one machine produced, ordered in time, plus their spread.
///
/// Order is load-bearing: runs of consecutive samples above a threshold only exist if the
/// list really is the series in the order it was taken. Nothing here re-sorts.
/// </summary>
public sealed record MetricSeries(
    IReadOnlyList<double> Readings,
    MetricStats Stats)
{
    public static readonly MetricSeries Empty = new(Array.Empty<double>(), MetricStats.None);

    public static MetricSeries From(IEnumerable<double?> readings)
    {
        // This filter matches the one in MetricStats.From, so Readings and Stats always describe
        // the same values; unlike there, time order is kept.
        double[] clean = readings
            .Where(v => v is not null && !double.IsNaN(v.Value) && !double.IsInfinity(v.Value))
            .Select(v => v!.Value)
            .ToArray();

        return new MetricSeries(clean, MetricStats.From(clean.Select(v => (double?)v)));
    }

    /// <summary>
    /// Fraction of samples whose value is at or above <paramref name="threshold"/>.
    /// This is the "sustained" signal - what fraction of the window was the resource
    /// the bottleneck.
    /// </summary>
    public double? FractionAtOrAbove(double threshold)
        => Readings.Count == 0
            ? null
            : (double)Readings.Count(v => v >= threshold) / Readings.Count;

    /// <summary>
    /// Length of the longest run of consecutive samples at or above
    /// <paramref name="threshold"/>. The "transient" signal - a run of one or two samples
    /// is a spike, not a bottleneck, even if the run is the series maximum.
    /// </summary>
    public int LongestRunAtOrAbove(double threshold)
    {
        int longest = 0;
        int current = 0;
        foreach (double v in Readings)
        {
            // At-or-above is inclusive, so a reading exactly at the threshold extends a run.
            if (v >= threshold)
            {
                current++;
                // Updated inside the loop so a run that reaches the end of the series still
                // counts.
                longest = Math.Max(longest, current);
            }
            else
            {
                current = 0;
            }
        }
        return longest;
    }
}

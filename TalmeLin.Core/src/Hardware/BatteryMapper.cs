/*
 * Turns raw battery readings into the summary shown with results. Summarize returns the shared
 * NoBattery value for a null input; otherwise it gets health from HealthPercent, derives wear from
 * health, and drops unusable cycle counts and blank chemistry.
 */
namespace TalmeLin.Core.Hardware;

/// <summary>Battery capacity and identity as read from the system.</summary>
public sealed record BatteryInfo(
    double? DesignCapacityMwh,
    double? FullChargeCapacityMwh,
    int? CycleCount = null,
    string? Chemistry = null,
    string? Manufacturer = null);

/// <summary>The battery view shown with the results.</summary>
public sealed record BatterySummary(
    bool Present,
    double? HealthPct,
    double? WearPct,
    int? CycleCount,
    string? Chemistry,
    string? Note);

public static class BatteryMapper
{
    public static BatterySummary NoBattery { get; } =
        new(false, null, null, null, null, "This PC has no battery.");

    public static BatterySummary Summarize(BatteryInfo? battery)
    {
        if (battery is null)
        {
            return NoBattery;
        }

        var health = HealthPercent(battery.DesignCapacityMwh, battery.FullChargeCapacityMwh);
        string? note = health is null
            ? "The battery's designed capacity could not be read, so wear is unknown."
            : null;

        // Wear is 100 minus health, so 84.0 gives 16.0. A cycle count of zero or less becomes
        // null, and Manufacturer is not carried into the summary.
        return new BatterySummary(
            Present: true,
            HealthPct: health,
            WearPct: health is null ? null : Math.Round(100d - health.Value, 1),
            CycleCount: battery.CycleCount is > 0 ? battery.CycleCount : null,
            Chemistry: string.IsNullOrWhiteSpace(battery.Chemistry) ? null : battery.Chemistry,
            Note: note);
    }

    /// <summary>Full-charge capacity as a percentage of design capacity, clamped to 0–100.</summary>
    public static double? HealthPercent(double? designMwh, double? fullChargeMwh)
    {
        // A missing or non-positive capacity gives null, which makes Summarize add the
        // unknown-wear note.
        if (designMwh is not { } design || design <= 0 || fullChargeMwh is not { } full || full <= 0)
        {
            return null;
        }

        // For example, 42000 of 50000 mWh gives 84.0, and 52000 of 50000 is clamped to 100.
        return Math.Round(Math.Clamp(100d * full / design, 0d, 100d), 1);
    }
}

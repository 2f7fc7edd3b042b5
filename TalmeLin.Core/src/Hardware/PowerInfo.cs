using System;

namespace TalmeLin.Core.Hardware;

/// <summary>
/// How the machine is being powered right now: which Windows power plan is
/// active and whether we are currently running on battery.
/// </summary>
/// <param name="ActivePlan">
/// GUID of the active power scheme, or null when it is unavailable.
/// </param>
/// <param name="ActiveOverlayAc">
/// GUID of the active AC power-mode overlay (Balanced / Best performance /
/// Best power efficiency), or null when unavailable or unknown.
/// </param>
/// <param name="ActiveOverlayDc">
/// GUID of the active DC power-mode overlay, or null.
/// </param>
/// <param name="OnBattery">
/// True when the machine is running on battery power.
/// </param>
public sealed record PowerInfo(
    Guid? ActivePlan,
    Guid? ActiveOverlayAc = null,
    Guid? ActiveOverlayDc = null,
    bool OnBattery = false);

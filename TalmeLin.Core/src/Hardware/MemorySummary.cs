using System;
using System.Collections.Generic;
using System.Linq;

namespace TalmeLin.Core.Hardware;

/// <summary>
/// One memory module as read from SMBIOS 17 (Memory Device). This is the
/// per-stick half of the memory report: SMBIOS is the only place that says
/// what <i>kind</i> of memory is fitted and how fast each stick is rated.
/// </summary>
/// <param name="CapacityBytes">
/// Module size in bytes. 0 or null means the slot is empty; an empty slot
/// contributes nothing to the report.
/// </param>
/// <param name="SmbiosMemoryType">
/// SMBIOS memory-device type code (e.g. 26 = DDR4, 34 = DDR5), or null.
/// </param>
/// <param name="FormFactor">SMBIOS form-factor code, or null.</param>
/// <param name="SpeedMhz">Rated bus speed in MT/s (a.k.a. MHz), or null.</param>
/// <param name="ConfiguredSpeedMhz">
/// Speed the module is actually running at right now, in MT/s, or null.
/// This is what distinguishes a module clocked down by the firmware from
/// one running at its rating.
/// </param>
/// <param name="DeviceLocator">e.g. "DIMM 0", "J1 CHANNEL-0-DIMM0", "BGA 1".</param>
/// <param name="BankLabel">e.g. "P0 CHANNEL A-DIMM0", "CHANNEL 1-SO-DIMM 0".</param>
public sealed record MemoryModuleInfo(
    long? CapacityBytes,
    int? SmbiosMemoryType = null,
    int? FormFactor = null,
    int? SpeedMhz = null,
    int? ConfiguredSpeedMhz = null,
    string? DeviceLocator = null,
    string? BankLabel = null);

/// <summary>
/// Aggregate memory report: what is fitted, the type and speed, the channel
/// arrangement, and the maximum the machine can be upgraded to.
/// </summary>
/// <param name="TotalBytes">Sum of module capacities. 0 when nothing is fitted.</param>
/// <param name="ModuleCount">Number of populated slots (empty ones excluded).</param>
/// <param name="SlotCount">Total physical sockets, from physical memory array 0, or null.</param>
/// <param name="FreeSlots">
/// <c>SlotCount − ModuleCount</c> when both are known and consistent, otherwise null.
/// </param>
/// <param name="TypeName">
/// Human name for the single memory type in use (e.g. "DDR4"), or null when
/// the type is unknown or genuinely mixed.
/// </param>
/// <param name="IsSoldered">
/// True when the single fitted type is an LPDDR type, which is not
/// user-replaceable, otherwise false; null when the type is unknown or mixed.
/// </param>
/// <param name="SpeedsMhz">
/// Distinct running speeds in MT/s, the speed being actively driven
/// (configured) where known, otherwise the rating.
/// </param>
/// <param name="ChannelPicture">
/// Channel arrangement: "single", "multi", or "unknown".
/// </param>
/// <param name="MaxCapacityBytes">
/// Maximum memory the firmware says the machine can take, in bytes;
/// null when the firmware reported nothing usable.
/// </param>
/// <param name="MaxCapacityNote">
/// Why <paramref name="MaxCapacityBytes"/> is absent or was rejected
/// (e.g. "firmware did not report a maximum"), or null when it is present.
/// </param>
public sealed record MemorySummary(
    long TotalBytes,
    int ModuleCount,
    int? SlotCount,
    int? FreeSlots,
    string? TypeName,
    bool? IsSoldered,
    IReadOnlyList<int> SpeedsMhz,
    string ChannelPicture,
    long? MaxCapacityBytes,
    string? MaxCapacityNote);

/// <summary>
/// Folds SMBIOS memory-device modules into the report the GUI shows. Pure,
/// so the fiddly rules — which modules count, what an empty slot is worth,
/// how the channel arrangement reads, which maximum to trust — are testable
/// without a machine full of DIMMs.
/// </summary>
public static class MemoryMapper
{
    /// <summary>
    /// SMBIOS memory-hardware type codes (MEMORY_DEVICE.MemoryType) and the
    /// names worth showing. A code not listed yields no type name.
    /// </summary>
    private static readonly Dictionary<int, string> TypeNames = new()
    {
        [20] = "DDR",
        [21] = "DDR2",
        [22] = "DDR2 FB-DIMM",
        [24] = "DDR3",
        [25] = "FBD2",
        [26] = "DDR4",
        [27] = "LPDDR",
        [28] = "LPDDR2",
        [29] = "LPDDR3",
        [30] = "LPDDR4",
        [34] = "DDR5",
        [35] = "LPDDR5",
    };

    /// <summary>
    /// Memory types that are soldered to the board and so cannot be
    /// replaced by the user: the LPDDR types (27–30, 35).
    /// </summary>
    private static readonly HashSet<int> SolderedTypes = new()
    {
        27, 28, 29, 30, 35,
    };

    /// <summary>
    /// Anything above this (2 TiB) is treated as a firmware lie, not real memory.
    /// </summary>
    private const long MaxPlausibleCapacityBytes = 2L << 40;

    /// <summary>
    /// Fold the SMBIOS type-17 modules and the physical-array device count
    /// into the memory report.
    /// </summary>
    /// <param name="modules">Modules from SMBIOS 17; those without a positive capacity are skipped.</param>
    /// <param name="memoryDevices">Sockets reported by physical memory array 0 (MaxDevices), or null.</param>
    /// <param name="maxCapacityExKb">
    /// Upgrade ceiling from physical memory array 0, in KB (MaximumCapacity2),
    /// or null. Sanity-checked here: firmware members are frequently zero or
    /// absurd, and we report "unknown" rather than a fake ceiling.
    /// </param>
    public static MemorySummary Summarize(
        IEnumerable<MemoryModuleInfo> modules,
        int? memoryDevices,
        long? maxCapacityExKb)
    {
        // Materialised once because the modules are enumerated several times below. A null, zero
        // or negative capacity marks an empty slot, which is excluded from every count.
        var present = modules
            .Where(m => m.CapacityBytes is > 0)
            .ToArray();

        // The fallback to 0 never applies, since present only holds positive capacities; with no
        // modules the total is 0.
        long totalBytes = present.Sum(m => m.CapacityBytes ?? 0);

        // The type is only reported when every populated module agrees.
        // A mixed set (some DDR4, some DDR5) is reported as no single type.
        int[] types = present
            .Select(m => m.SmbiosMemoryType)
            .Where(t => t is not null)
            .Select(t => t!.Value)
            .Distinct()
            .ToArray();

        // One distinct code is enough, even when some modules report no type at all; modules with
        // a null type don't count as a disagreement.
        string? typeName = types.Length == 1 && TypeNames.TryGetValue(types[0], out string? name)
            ? name
            : null;

        // Keyed on TypeNames, not just on a single code, so an unlisted code gives null rather
        // than a confident false; each soldered code is also listed there.
        bool? isSoldered = types.Length == 1 && TypeNames.ContainsKey(types[0])
            ? SolderedTypes.Contains(types[0])
            : null;

        // The speed that matters is the one actually being driven now; the
        // rating is only a fallback for firmware that doesn't report it (null, or SMBIOS's 0).
        int[] speeds = present
            .Select(m => m.ConfiguredSpeedMhz is > 0 ? m.ConfiguredSpeedMhz : m.SpeedMhz)
            .Where(s => s is > 0)
            .Select(s => s!.Value)
            .Distinct()
            .OrderBy(s => s)
            .ToArray();

        // Checked against the installed total, so totalBytes must be computed first.
        var (maxCapacity, maxNote) = PlausibleMaxCapacity(maxCapacityExKb, totalBytes);

        return new MemorySummary(
            TotalBytes: totalBytes,
            ModuleCount: present.Length,
            SlotCount: memoryDevices is > 0 ? memoryDevices : null,
            FreeSlots: FreeSlots(present.Length, memoryDevices),
            TypeName: typeName,
            IsSoldered: isSoldered,
            SpeedsMhz: speeds,
            ChannelPicture: ChannelPicture(present, memoryDevices),
            MaxCapacityBytes: maxCapacity,
            MaxCapacityNote: maxNote);
    }

    private static int? FreeSlots(int moduleCount, int? memoryDevices)
    {
        // An unknown or non-positive socket count, or more modules than sockets, gives null rather
        // than a negative or invented free count.
        if (memoryDevices is not > 0 || memoryDevices < moduleCount)
        {
            return null;
        }

        return memoryDevices - moduleCount;
    }

    /// <summary>
    /// Channel arrangement, read from each module's device locator and
    /// bank label.
    /// </summary>
    /// <remarks>
    /// - "multi":   the fitted modules sit on more than one channel.
    /// - "single":  exactly one module is fitted, or every fitted module
    ///   sits on the same channel.
    /// - "unknown": nothing is fitted, more modules are reported than there
    ///   are sockets, or several modules carry no channel in their location.
    /// </remarks>
    public static string ChannelPicture(
        IReadOnlyList<MemoryModuleInfo> present,
        int? memoryDevices)
    {
        if (present.Count == 0)
        {
            return "unknown";
        }

        // If there are more populated modules than sockets, the socket count is contradicted, so
        // no arrangement is claimed. A null or non-positive socket count skips this check.
        if (memoryDevices is > 0 && present.Count > memoryDevices)
        {
            return "unknown";
        }

        // Modules whose location names no channel are dropped. "Channel a" and "CHANNEL A" count
        // as one channel because the comparison ignores case.
        string?[] channels = present
            .Select(ChannelOf)
            .Where(c => c is not null)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();

        if (channels.Length > 1)
        {
            // Modules are spread over more than one channel.
            return "multi";
        }

        // Reached only when no more than one distinct channel was found. Two or more modules with
        // no channel stated read as "unknown", not "single", because nothing shows they share one.
        if (present.Count > 1 && channels.Length <= 1)
        {
            // Every fitted module is on the same channel, or no module
            // states a channel at all.
            return channels.Length == 1 ? "single" : "unknown";
        }

        // One module fitted.
        return present.Count == 1 ? "single" : "unknown";
    }

    /// <summary>
    /// The channel a module is fitted on, from its location strings —
    /// "CHANNEL A" → "A", "CHANNEL-0" → "0" — or null when neither states
    /// a channel.
    /// </summary>
    private static string? ChannelOf(MemoryModuleInfo module)
    {
        // DeviceLocator is tried before BankLabel. The first string that names a channel wins,
        // even if the other names a different one.
        foreach (string? location in new[] { module.DeviceLocator, module.BankLabel })
        {
            if (string.IsNullOrWhiteSpace(location))
            {
                continue;
            }

            int at = location.IndexOf("channel", StringComparison.OrdinalIgnoreCase);
            if (at < 0)
            {
                continue;
            }

            // Skips the word and any spaces or dashes after it: "P0 CHANNEL A-DIMM0" leaves
            // "A-DIMM0", and "J1 CHANNEL-0-DIMM0" leaves "0-DIMM0".
            string rest = location[(at + "channel".Length)..]
                .TrimStart(' ', '-');
            // Cuts at the next space or dash, so "A-DIMM0" becomes "A". With no separator the
            // whole remainder is kept.
            int end = rest.IndexOfAny(new[] { ' ', '-' });
            if (end >= 0)
            {
                rest = rest[..end];
            }

            // If "channel" ends the string, the remainder is empty and the location counts as
            // stating no channel.
            return rest.Length > 0 ? rest : null;
        }

        return null;
    }

    /// <summary>
    /// Turn firmware's maximum-memory report into a width-correct byte
    /// count, or null with the reason when the report can't be taken at
    /// face value. Public because the sanity rules are the part worth testing.
    /// </summary>
    /// <param name="maxCapacityExKb">
    /// Raw MaximumCapacity2 value from SMBIOS, in KB (1024-byte units),
    /// or null when the firmware said nothing.
    /// </param>
    /// <param name="installedBytes">
    /// Memory actually fitted. A ceiling below this is not an upgrade
    /// ceiling — it contradicts the machine's own report.
    /// </param>
    public static (long? Bytes, string? Note) PlausibleMaxCapacity(
        long? maxCapacityExKb,
        long installedBytes)
    {
        // Null, zero and negative values are all treated as no report.
        if (maxCapacityExKb is not > 0)
        {
            return (null, "firmware did not report a maximum");
        }

        // KB here are 1024-byte units, so a reported 33554432 KB becomes 34359738368 bytes (32
        // GiB), well under the 2 TiB cut-off.
        long maxBytes = maxCapacityExKb.Value * 1024;

        // The 2 TiB cut-off comes before the installed-memory comparison, so an absurd value is
        // reported as implausible rather than as merely above what is fitted.
        if (maxBytes > MaxPlausibleCapacityBytes)
        {
            return (null, $"firmware reported an implausible maximum ({maxCapacityExKb.Value:N0} KB), so it is not shown");
        }

        // A ceiling equal to the installed total is kept: a full machine can report exactly what
        // it holds.
        if (maxBytes < installedBytes)
        {
            return (null, "firmware reported a maximum below the memory actually installed, so it is not shown");
        }

        return (maxBytes, null);
    }
}

using System.Globalization;

namespace TalmeLin.Core.Hardware;

/// <summary>
/// One physical disk as the storage API (MSFT_PhysicalDisk) reports it. The codes stay raw so
/// the report can carry them as read; <see cref="StorageMapper"/> gives them names.
/// </summary>
/// <param name="MediaType">0 unspecified, 3 HDD, 4 SSD, 5 SCM; null when not read.</param>
/// <param name="BusType">Storage bus code, e.g. 7 USB, 8 RAID, 11 SATA, 17 NVMe; null when not read.</param>
/// <param name="SpindleRpm">Rotation speed; 0 for solid-state media, uint.MaxValue when unknown.</param>
/// <param name="HealthStatus">0 healthy, 1 warning, 2 unhealthy, 5 unknown; null when not read.</param>
/// <param name="IsSystemDisk">The disk holds the volume Windows runs from.</param>
public sealed record PhysicalDiskInfo(
    string? FriendlyName,
    int? MediaType = null,
    int? BusType = null,
    long? SpindleRpm = null,
    long? SizeBytes = null,
    int? HealthStatus = null,
    bool IsSystemDisk = false);

/// <summary>Names for the storage API's disk codes, and the plain drive line of the report.</summary>
public static class StorageMapper
{
    /// <summary>The storage API's bus code for a hardware-RAID volume.</summary>
    public const int RaidBusType = 8;

    /// <summary>The spindle speed the storage API reports when it does not know one.</summary>
    private const long UnknownSpindleRpm = uint.MaxValue;

    private static readonly Dictionary<int, string> BusNames = new()
    {
        [0] = "Unknown",
        [1] = "SCSI",
        [2] = "ATAPI",
        [3] = "ATA",
        [4] = "IEEE 1394",
        [5] = "SSA",
        [6] = "Fibre Channel",
        [7] = "USB",
        [8] = "RAID",
        [9] = "iSCSI",
        [10] = "SAS",
        [11] = "SATA",
        [12] = "SD",
        [13] = "MMC",
        [14] = "Virtual",
        [15] = "File-backed virtual",
        [16] = "Storage Spaces",
        [17] = "NVMe",
        [18] = "SCM",
        [19] = "UFS",
    };

    /// <summary>The report's code for a drive kind.</summary>
    public static string Code(DriveKind kind) => kind switch
    {
        DriveKind.Hdd => "hdd",
        DriveKind.Ssd => "ssd",
        DriveKind.Nvme => "nvme",
        DriveKind.Emmc => "emmc",
        DriveKind.Removable => "removable",
        DriveKind.Virtual => "virtual",
        DriveKind.RaidVolume => "raid_volume",
        _ => "unknown",
    };

    /// <summary>The bus name for a storage-API bus code; null when not read, the number itself when unlisted.</summary>
    public static string? BusText(int? busType) => busType is not { } code
        ? null
        : BusNames.TryGetValue(code, out var name) ? name : code.ToString(CultureInfo.InvariantCulture);

    /// <summary>The storage API's own health verdict as text; null when not read.</summary>
    public static string? HealthText(int? health) => health switch
    {
        null => null,
        0 => "healthy",
        1 => "warning",
        2 => "unhealthy",
        _ => "unknown",
    };

    /// <summary>True when the bus code marks a hardware-RAID volume rather than one member disk.</summary>
    public static bool IsRaidVolume(PhysicalDiskInfo disk) => disk.BusType == RaidBusType;

    /// <summary>
    /// Whether the health status speaks for this one disk. A RAID volume's status is the
    /// array's, and a virtual disk's is whatever the host chose to report.
    /// </summary>
    public static bool HealthIsPerDisk(PhysicalDiskInfo disk, DriveKind kind) =>
        !IsRaidVolume(disk) && kind is not (DriveKind.RaidVolume or DriveKind.Virtual);

    /// <summary>
    /// The report's "Main drive" line: name, kind and size, stated plainly, e.g.
    /// "Samsung SSD 980, NVMe solid-state drive, 931.5 GB". Parts that were not read are left out.
    /// </summary>
    public static string ClientText(PhysicalDiskInfo disk, DriveKind kind)
    {
        var kindText = kind switch
        {
            DriveKind.Hdd => "hard disk",
            DriveKind.Ssd => "solid-state drive",
            DriveKind.Nvme => "NVMe solid-state drive",
            DriveKind.Emmc => "eMMC flash storage",
            DriveKind.Removable => "removable drive",
            DriveKind.Virtual => "virtual disk",
            DriveKind.RaidVolume => "RAID volume",
            _ => "drive of an unreported type",
        };

        // Only a spinning disk has a speed worth stating; 0 and the unknown marker are not speeds.
        if (kind == DriveKind.Hdd && disk.SpindleRpm is > 0 and < UnknownSpindleRpm)
        {
            kindText += $" turning at {disk.SpindleRpm.Value.ToString(CultureInfo.InvariantCulture)} rpm";
        }

        var parts = new List<string>();
        if (!string.IsNullOrWhiteSpace(disk.FriendlyName)) parts.Add(disk.FriendlyName.Trim());
        parts.Add(kindText);
        if (disk.SizeBytes is > 0 and var size)
        {
            parts.Add((size / 1024.0 / 1024 / 1024).ToString("0.#", CultureInfo.InvariantCulture) + " GB");
        }

        return string.Join(", ", parts);
    }
}

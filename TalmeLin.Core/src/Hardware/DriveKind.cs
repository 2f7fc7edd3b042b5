namespace TalmeLin.Core.Hardware;

/// <summary>
/// Drive classification for the report's drive table, independent of
/// <see cref="Evidence.StorageClassifier"/>'s drive-letter patterns so the two can evolve separately.
/// </summary>
public enum DriveKind
{
    /// <summary>Media type could not be determined from any available signal.</summary>
    Unknown,
    /// <summary>Rotational disk.</summary>
    Hdd,
    /// <summary>SATA/SAS solid-state drive.</summary>
    Ssd,
    /// <summary>NVMe device.</summary>
    Nvme,
    /// <summary>Embedded multimedia card (eMMC), common on boot drives of small, low-cost machines.</summary>
    Emmc,
    /// <summary>Removable media (USB flash drive, SD card, etc.)</summary>
    Removable,
    /// <summary>Virtual disk exposed by a hypervisor or virtualization layer, not physical storage.</summary>
    Virtual,
    /// <summary>A hardware-RAID volume rather than any single physical member disk.</summary>
    RaidVolume,
}

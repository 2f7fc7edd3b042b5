/*
 * Checks the pure mappers that turn raw hardware and Windows readings into report facts.
 * CpuCatalog reads a processor name, and MemoryMapper, BatteryMapper, WindowsVersionMapper and
 * StorageMapper each reduce their records to summary values and plain text. Each test feeds
 * literal records straight to a static method, so no machine state is read and the tests run in
 * any order.
 */
using TalmeLin.Core.Hardware;

namespace TalmeLin.Tests.Core;

public class HardwareTests
{
    /// <summary>
    /// Each row fixes the family, generation, launch year, tier and Windows 11 eligibility for one
    /// name. The rows pin an i7 U part as Mainstream, an i5 G7 part as Entry and an i5 H part as
    /// Performance. The i3-7100 and the Ryzen 1700X are the rows outside Windows 11.
    /// </summary>
    [Theory]
    [InlineData("Intel(R) Core(TM) i7-8650U @ 1.90GHz", "Core i7", "8th generation (Coffee Lake)", 2017, CpuTier.Mainstream, true)]
    [InlineData("11th Gen Intel(R) Core(TM) i5-1135G7 @ 2.40GHz", "Core i5", "11th generation (Tiger Lake)", 2020, CpuTier.Entry, true)]
    [InlineData("Intel(R) Core(TM) i5-10400H", "Core i5", "10th generation (Comet Lake)", 2019, CpuTier.Performance, true)]
    [InlineData("Intel(R) Core(TM) i3-7100", "Core i3", "7th generation (Kaby Lake)", 2017, CpuTier.Entry, false)]
    [InlineData("AMD Ryzen 5 3500U with Radeon Vega Mobile Gfx", "Ryzen 5", "Ryzen 3000 series", 2019, CpuTier.Entry, true)]
    [InlineData("AMD Ryzen 7 1700X Eight-Core Processor", "Ryzen 7", "Ryzen 1000 series", 2017, CpuTier.Performance, false)]
    public void Identify_ReadsGenerationTierAndWindows11FromTheName(
        string name, string family, string generation, int year, CpuTier tier, bool win11)
    {
        var cpu = CpuCatalog.Identify(name);

        Assert.Equal(family, cpu.Family);
        Assert.Equal(generation, cpu.Generation);
        Assert.Equal(year, cpu.LaunchYear);
        Assert.Equal(tier, cpu.Tier);
        Assert.Equal(win11, cpu.Windows11Supported);
        // Basis joins the three identified parts in exactly this format.
        Assert.Equal($"{family}, {generation}, launched {year}", cpu.Basis);
    }

    [Fact]
    public void Identify_FixedTierFamiliesAndUnknownNames()
    {
        // Celeron is known, with a fixed Entry tier but no generation, so Basis stays null.
        var celeron = CpuCatalog.Identify("Intel(R) Celeron(R) N4020 CPU @ 1.10GHz");
        Assert.Equal("Celeron", celeron.Family);
        Assert.Equal(CpuTier.Entry, celeron.Tier);
        Assert.Null(celeron.Basis);
        Assert.True(celeron.IsKnown);

        // An unrecognised name, a blank name and a Core name without a generation number each
        // return the shared Unknown instance, checked by reference.
        Assert.Same(CpuIdentity.Unknown, CpuCatalog.Identify("Some Future Chip 3000"));
        Assert.Same(CpuIdentity.Unknown, CpuCatalog.Identify("  "));
        Assert.Same(CpuIdentity.Unknown, CpuCatalog.Identify("Intel(R) Core(TM) i7 CPU 920 @ 2.67GHz"));
    }

    [Fact]
    public void Memory_SummarizesFittedModulesTypeSpeedsChannelsAndMaximum()
    {
        // Two 8 GiB modules plus a zero-size entry. The empty entry is not counted, so 4 reported
        // devices minus 2 fitted modules leaves 2 free slots.
        var summary = MemoryMapper.Summarize([
            new MemoryModuleInfo(8L << 30, 26, SpeedMhz: 3200, ConfiguredSpeedMhz: 2666, BankLabel: "P0 CHANNEL A"),
            new MemoryModuleInfo(8L << 30, 26, SpeedMhz: 3200, DeviceLocator: "J1 CHANNEL-B-DIMM0"),
            new MemoryModuleInfo(0, 26),
        ], memoryDevices: 4, maxCapacityExKb: 64L * 1024 * 1024);

        Assert.Equal(16L << 30, summary.TotalBytes);
        Assert.Equal(2, summary.ModuleCount);
        Assert.Equal(2, summary.FreeSlots);
        Assert.Equal("DDR4", summary.TypeName);
        Assert.False(summary.IsSoldered);
        // The first module reports 2666 as its configured speed and the second reports only 3200,
        // giving [2666, 3200].
        Assert.Equal([2666, 3200], summary.SpeedsMhz);
        // CHANNEL A in one bank label and CHANNEL-B in the other locator make the picture multi.
        Assert.Equal("multi", summary.ChannelPicture);
        // 64 × 1024 × 1024 in KB is 64 GiB. With 16 GiB installed, this maximum is kept and
        // carries no note.
        Assert.Equal(64L << 30, summary.MaxCapacityBytes);
        Assert.Null(summary.MaxCapacityNote);
    }

    [Fact]
    public void Memory_MixedOrSolderedTypesAndUntrustworthyMaximums()
    {
        // Differing type codes leave the type and soldered state null. Without a device count, the
        // free slots and channel picture cannot be worked out.
        var mixed = MemoryMapper.Summarize([new MemoryModuleInfo(8L << 30, 26), new MemoryModuleInfo(8L << 30, 34)], null, null);
        Assert.Null(mixed.TypeName);
        Assert.Null(mixed.IsSoldered);
        Assert.Null(mixed.FreeSlots);
        Assert.Equal("unknown", mixed.ChannelPicture);
        Assert.Equal("firmware did not report a maximum", mixed.MaxCapacityNote);

        // A BGA locator marks the module as soldered, and one module in one device reads as single
        // channel.
        var soldered = MemoryMapper.Summarize([new MemoryModuleInfo(16L << 30, 35, DeviceLocator: "BGA 1")], 1, null);
        Assert.True(soldered.IsSoldered);
        Assert.Equal("single", soldered.ChannelPicture);

        // A maximum of 4 × 1024³ with 0 installed yields no byte value. A maximum of 1024 against
        // 1 GiB installed yields a note saying it is below what is fitted.
        Assert.Null(MemoryMapper.PlausibleMaxCapacity(4L * 1024 * 1024 * 1024, 0).Bytes);
        Assert.Contains("below the memory actually installed", MemoryMapper.PlausibleMaxCapacity(1024, 1L << 30).Note);
        // Three modules cannot fit in two devices, so the picture is unknown.
        Assert.Equal("unknown", MemoryMapper.ChannelPicture([new(1), new(1), new(1)], 2));
    }

    [Fact]
    public void Battery_HealthWearAndMissingReadings()
    {
        // 43210 of 50000 is 86.42%, rounded to 86.4, and wear is the remaining 13.6. A cycle count
        // of 0 and blank chemistry are both treated as missing.
        var summary = BatteryMapper.Summarize(new BatteryInfo(50000, 43210, CycleCount: 0, Chemistry: " "));
        Assert.True(summary.Present);
        Assert.Equal(86.4, summary.HealthPct);
        Assert.Equal(13.6, summary.WearPct);
        Assert.Null(summary.CycleCount);
        Assert.Null(summary.Chemistry);
        Assert.Null(summary.Note);

        // A null reading returns the shared NoBattery instance. A zero design capacity still
        // summarises but attaches a note. A full charge above the design capacity caps health at
        // 100.
        Assert.Same(BatteryMapper.NoBattery, BatteryMapper.Summarize(null));
        Assert.NotNull(BatteryMapper.Summarize(new BatteryInfo(0, 40000)).Note);
        Assert.Equal(100d, BatteryMapper.HealthPercent(40000, 45000));
    }

    /// <summary>
    /// Build 22631 maps to Windows 11 despite the product name, with the edition supplying Pro.
    /// 9600 is Windows 8.1 and out of scope. The Server installation type marks a server. A
    /// non-numeric build gives Unknown but keeps the product name for display.
    /// </summary>
    [Theory]
    [InlineData("22631", "Windows 10 Pro", "Professional", null, WindowsVersionMapper.Windows11, "Windows 11 Pro", false, true)]
    [InlineData("19045", "Windows 10 Home", "Core", null, WindowsVersionMapper.Windows10, "Windows 10 Home", false, true)]
    [InlineData("9600", "Windows 8.1 Pro", "Professional", null, WindowsVersionMapper.Windows81, "Windows 8.1 Pro", false, false)]
    [InlineData("26100", "Windows Server 2025 Standard", "ServerStandard", "Server", WindowsVersionMapper.WindowsServer, "Windows Server 2025 Standard", true, false)]
    [InlineData("n/a", "Windows 10 Pro", "Professional", null, WindowsVersionMapper.Unknown, "Windows 10 Pro", false, false)]
    public void Map_TrustsTheBuildOverTheProductName(string build, string product, string edition, string? installation,
        string family, string displayName, bool server, bool scope)
    {
        var release = WindowsVersionMapper.Map(new WindowsVersionInfo(build, product, edition, "23H2", 4602, installation));

        Assert.Equal(family, release.Family);
        Assert.Equal(displayName, release.DisplayName);
        Assert.Equal(server, release.IsServer);
        Assert.Equal(scope, release.IsSupportedScope);
        // BuildText joins the build and the update number 4602, as in 22631.4602. It is null when
        // the build is not a number.
        Assert.Equal(int.TryParse(build, out var b) ? $"{b}.4602" : null, release.BuildText);
    }

    [Fact]
    public void Storage_NamesTheDiskCodesAndStatesTheMainDrivePlainly()
    {
        // 1000204886016 bytes divided by 1024³ is 931.5, the GB figure expected in the client
        // text.
        var hdd = new PhysicalDiskInfo("WDC WD10EZEX", MediaType: 3, BusType: 11, SpindleRpm: 7200, SizeBytes: 1000204886016, HealthStatus: 1);
        // The RAID disk has no size and a spindle speed of uint.MaxValue, so its text carries only
        // the model and the RAID label.
        var raid = new PhysicalDiskInfo("PERC H730", BusType: StorageMapper.RaidBusType, SpindleRpm: uint.MaxValue, HealthStatus: 5);

        Assert.Equal("WDC WD10EZEX, hard disk turning at 7200 rpm, 931.5 GB", StorageMapper.ClientText(hdd, DriveKind.Hdd));
        Assert.Equal("PERC H730, RAID volume", StorageMapper.ClientText(raid, DriveKind.RaidVolume));
        Assert.Equal("SATA", StorageMapper.BusText(hdd.BusType));
        // An unmapped bus code falls back to its number, and a null code stays null.
        Assert.Equal("42", StorageMapper.BusText(42));
        Assert.Null(StorageMapper.BusText(null));
        Assert.Equal("warning", StorageMapper.HealthText(hdd.HealthStatus));
        Assert.Equal("unknown", StorageMapper.HealthText(raid.HealthStatus));
        // Per-disk health is claimed only for a real drive kind; an Unknown or Virtual kind gives
        // false.
        Assert.True(StorageMapper.HealthIsPerDisk(hdd, DriveKind.Hdd));
        Assert.False(StorageMapper.HealthIsPerDisk(raid, DriveKind.Unknown));
        Assert.False(StorageMapper.HealthIsPerDisk(hdd, DriveKind.Virtual));
        Assert.True(StorageMapper.IsRaidVolume(raid));
        Assert.Equal("raid_volume", StorageMapper.Code(DriveKind.RaidVolume));
    }
}

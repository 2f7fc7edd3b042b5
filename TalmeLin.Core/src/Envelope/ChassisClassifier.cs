namespace TalmeLin.Core.Envelope;

/// <summary>
/// Classifies the machine envelope from SMBIOS data: chassis type codes overridden by
/// virtual/cloud markers found in the model or manufacturer string. Marker vendors are
/// declared in <see cref="VirtualMarkers"/>.
/// </summary>
public static class ChassisClassifier
{
    /// <summary>Envelope labels surfaced by the assessment.</summary>
    public const string Laptop = "laptop";
    public const string Desktop = "desktop";
    public const string AllInOne = "all-in-one";
    public const string Tablet = "tablet";
    public const string Server = "server";
    public const string Virtual = "virtual";
    public const string Other = "other";

    /// <summary>Case-insensitive substrings that mark a virtual or cloud machine.</summary>
    private static readonly string[] VirtualMarkers =
    [
        "virtual machine", "vmware", "virtualbox", "kvm", "qemu", "bochs",
        "xen", "hvm domu", "parallels", "google compute engine", "amazon ec2", "hyper-v", "innotek",
    ];

    /// <summary>
    /// Classifies the chassis from its SMBIOS type codes, applying the virtual/cloud and
    /// server overrides. First mapped code wins; an empty or unknown set falls to
    /// <see cref="Other"/>. <paramref name="model"/>/<paramref name="manufacturer"/> may be null or empty.
    /// </summary>
    public static string Classify(IEnumerable<int>? chassisTypes, string? model, string? manufacturer, bool isWindowsServer)
    {
        // Virtual markers win over both the server flag and the chassis codes, because hypervisors
        // often report a physical chassis type.
        if (IsVirtual(model) || IsVirtual(manufacturer)) return Virtual;
        if (isWindowsServer) return Server;
        // Unmapped codes yield null and are skipped; a null or empty set, or one with no mapped
        // code, falls to Other.
        return chassisTypes?.Select(FromChassisType).FirstOrDefault(c => c is not null) ?? Other;
    }

    /// <summary>True when the string carries a known virtual/cloud marker (case-insensitive). Null/empty is false.</summary>
    public static bool IsVirtual(string? modelOrManufacturer) =>
        !string.IsNullOrEmpty(modelOrManufacturer)
        && VirtualMarkers.Any(m => modelOrManufacturer.Contains(m, StringComparison.OrdinalIgnoreCase));

    /// <summary>Maps an SMBIOS chassis type code to an envelope label, or null for unmapped codes.</summary>
    private static string? FromChassisType(int type) => type switch
    {
        3 or 4 or 5 or 6 or 7 or 15 or 16 or 24 or 34 or 35 or 36 => Desktop,
        8 or 9 or 10 or 14 or 31 or 32 => Laptop,
        30 => Tablet,
        13 => AllInOne,
        17 or 23 or 25 or 28 or 29 => Server,
        _ => null,
    };
}

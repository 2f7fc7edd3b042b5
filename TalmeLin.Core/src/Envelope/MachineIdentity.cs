namespace TalmeLin.Core.Envelope;

/// <summary>
/// Normalizes machine-reported identity strings for the envelope: null or placeholder BIOS
/// text becomes absent, so the ingestor never decodes OEM default strings as machine facts.
/// </summary>
public static class MachineIdentity
{
    /// <summary>
    /// Known null or placeholder BIOS strings, compared case-insensitively after
    /// trimming. Deliberately conservative: genuine models are never on this list,
    /// and new placeholders belong here with their vendor source.
    /// </summary>
    private static readonly HashSet<string> Placeholders = new(StringComparer.OrdinalIgnoreCase)
    {
        "To Be Filled By O.E.M.",
        "Default string",
        "System Serial Number",
        "System Product Name",
        "System manufacturer",
        "Not Applicable",
        "Not Specified",
        "None",
        "N/A",
        "0",
        "00000000",
        "0123456789",
        "123456789",
        "Chassis Serial Number",
        "Base Board Serial Number",
        "OEM",
        "O.E.M.",
        "xxxxxxxxxx"
    };

    /// <summary>
    /// Trims <paramref name="value"/> and returns null for null, empty, whitespace, or
    /// placeholder text. Non-null results are the trimmed original, placeholder matching
    /// ignoring case.
    /// </summary>
    public static string? Normalize(string? value)
    {
        // Trimming before the lookup means " None " matches the "None" placeholder; an
        // all-whitespace value trims to empty and becomes null.
        string? trimmed = value?.Trim();
        return string.IsNullOrEmpty(trimmed) || Placeholders.Contains(trimmed) ? null : trimmed;
    }

    /// <summary>
    /// Normalizes an SMBIOS UUID to canonical uppercase 8-4-4-4-12 hyphenated form, or
    /// returns null when the input is missing, not a valid UUID, or one of the two null
    /// sentinels ("FF...F" or "00...0"). This does not normalize byte endianness.
    /// </summary>
    public static string? NormalizeUuid(string? value)
    {
        // TryParse rejects null and malformed text, so any non-UUID input yields null rather than
        // throwing.
        if (!Guid.TryParse(value?.Trim(), out Guid guid))
        {
            return null;
        }

        // Uppercasing here makes the sentinel check below compare against 'F' only, whatever case
        // the BIOS reported.
        string formatted = guid.ToString("D").ToUpperInvariant();
        // Hyphens are removed so that every one of the 32 hex digits is tested against the
        // sentinel pattern.
        string digits = formatted.Replace("-", "");

        // An all-zero or all-F UUID is a null sentinel and is dropped; any other value keeps its
        // hyphenated uppercase form.
        return digits.All(c => c == '0') || digits.All(c => c == 'F') ? null : formatted;
    }
}

using System.Globalization;

namespace TalmeLin.Core.Events;

/// <summary>One named value from an event's data — an EventData Name plus its Data value.</summary>
public sealed record EventField(string Name, string Value)
{
    /// <summary>
    /// Unnamed Data elements are positional; Field cannot find them, but At can.
    /// </summary>
    public bool IsPositional => string.IsNullOrEmpty(Name);
}

/// <summary>
/// A system event parsed from its XML rendering: detectors read named fields instead of
/// searching raw text. Field names are looked up ignoring case; a field the rendering
/// does not carry reads as <c>null</c>.
/// </summary>
public sealed record SystemEvent(string Provider, int EventId, DateTime TimeCreatedUtc,
    IReadOnlyList<EventField> Data)
{
    /// <summary>
    /// The value of the EventData field named <paramref name="name"/>, ignoring case —
    /// or <c>null</c> when the rendering carries no such field.
    /// </summary>
    public string? Field(string name)
    {
        // The first match in data order wins when a name repeats.
        foreach (var field in Data)
            if (string.Equals(field.Name, name, StringComparison.OrdinalIgnoreCase))
                return field.Value;
        return null;
    }

    /// <summary>The value of the data field at zero-based <paramref name="index"/>.</summary>
    public string? At(int index) => index >= 0 && index < Data.Count ? Data[index].Value : null;

    /// <summary>Whether the event carries a field named <paramref name="name"/> at all.</summary>
    public bool Has(string name) => Field(name) is not null;

    /// <summary>The named field as an unsigned decimal value, or <c>null</c> when absent or unparseable.</summary>
    public uint? Decimal(string name) =>
        uint.TryParse(Field(name), NumberStyles.None, CultureInfo.InvariantCulture, out var value)
            ? value
            : null;

    /// <summary>The named field as a signed 64-bit value, or <c>null</c> when absent or unparseable.</summary>
    public long? Long(string name) =>
        long.TryParse(Field(name), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var value)
            ? value
            : null;

    /// <summary>The named field as hex (<c>0x</c> prefix optional), or <c>null</c> when absent or unparseable.</summary>
    public ulong? Hex(string name) => ParseHex(Field(name));

    /// <summary>
    /// A boolean or bit field: a provider may write true/false (case-insensitive), a
    /// decimal 0/1, or hex. <c>null</c> when the field is absent or none of those renderings.
    /// </summary>
    public bool? Flag(string name)
    {
        var text = Field(name);
        if (string.IsNullOrWhiteSpace(text)) return null;

        // True/false is tried before numbers, then decimal, then hex, so "10" reads as decimal ten
        // and "A" reaches the hex step.
        if (bool.TryParse(text, out var boolean)) return boolean;
        // Any nonzero decimal is true, not only 1.
        if (ulong.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var number))
            return number != 0;
        return ParseHex(text) is { } bits ? bits != 0 : null;
    }

    /// <summary>
    /// Parses "2CDD3F09", "0x2CDD3F09" (any case) or "0x0" into <c>0x2CDD3F09</c> /
    /// <c>0x0</c>. <c>null</c> for a blank or non-hex value — an empty value
    /// must read as unset, not as zero.
    /// </summary>
    internal static ulong? ParseHex(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        var body = text.Trim();
        // Only one prefix is stripped; HexNumber accepts no "0x" of its own, so "0x0x1" returns
        // null.
        if (body.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) body = body[2..];
        // Digits beyond 16 overflow ulong and return null.
        return ulong.TryParse(body, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value)
            ? value
            : null;
    }
}

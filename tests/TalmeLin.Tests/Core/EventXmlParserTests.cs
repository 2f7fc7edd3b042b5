/*
 * Pins how Windows event XML renderings become parsed events. Each test builds an Event document
 * through the Event helper, hands it to EventXmlParser.Parse or ParseAll, and then checks the
 * provider, ID, UTC time and the typed readers over the Data entries. The tests share no state and
 * run in any order.
 */
using TalmeLin.Core.Events;

namespace TalmeLin.Tests.Core;

public class EventXmlParserTests
{
    /// <summary>
    /// This is the namespace Windows event XML declares on its Event element, and the helper stamps
    /// it on each rendering it builds.
    /// </summary>
    private const string Ns = "http://schemas.microsoft.com/win/2004/08/events/event";

    /// <summary>
    /// Builds a minimal rendering with a fixed provider. The id, time and raw EventData or UserData
    /// markup are spliced in unescaped, so malformed values reach the parser exactly as given.
    /// </summary>
    private static string Event(string id, string time, string data) =>
        $"<Event xmlns='{Ns}'><System><Provider Name='Microsoft-Windows-Kernel-Power'/><EventID>{id}</EventID>" +
        $"<TimeCreated SystemTime='{time}'/></System>{data}</Event>";

    [Fact]
    public void Parse_ReadsProviderIdUtcTimeAndNamedFields()
    {
        var parsed = EventXmlParser.Parse(Event("41", "2026-03-01T10:00:00.000+02:00",
            "<EventData><Data Name='BugcheckCode'>0x9F</Data><Data Name='SleepInProgress'>true</Data>" +
            "<Data Name='PowerButtonTimestamp'>0</Data><Data Name='Delta'>-12</Data><Data>positional</Data></EventData>"));

        Assert.NotNull(parsed);
        Assert.Equal("Microsoft-Windows-Kernel-Power", parsed.Provider);
        Assert.Equal(41, parsed.EventId);
        // 10:00 at +02:00 is 08:00 UTC, and the Kind must also be Utc, not just the clock value.
        Assert.Equal(new DateTime(2026, 3, 1, 8, 0, 0, DateTimeKind.Utc), parsed.TimeCreatedUtc);
        Assert.Equal(DateTimeKind.Utc, parsed.TimeCreatedUtc.Kind);
        // The name is looked up ignoring case, since the field is written as BugcheckCode.
        Assert.Equal(0x9FUL, parsed.Hex("bugcheckcode"));
        Assert.True(parsed.Flag("SleepInProgress"));
        // A Data value of 0 reads as false.
        Assert.False(parsed.Flag("PowerButtonTimestamp"));
        Assert.Equal(-12L, parsed.Long("Delta"));
        // Delta is -12, so the unsigned Decimal reader gives null while Long gives the signed
        // value.
        Assert.Null(parsed.Decimal("Delta"));
        // At is zero-based over all Data entries, named or not. Index 4 is the fifth entry, the
        // unnamed one, and index 9 is past the end.
        Assert.Equal("positional", parsed.At(4));
        Assert.True(parsed.Data[4].IsPositional);
        Assert.False(parsed.Has("Missing"));
        Assert.Null(parsed.At(9));
    }

    [Fact]
    public void Parse_UserDataLeavesKeepTheirElementNames()
    {
        var parsed = EventXmlParser.Parse(Event("1002", "2026-03-01T10:00:00Z",
            "<UserData><Hang><AppName>app.exe</AppName><Inner><Seconds>30</Seconds></Inner></Hang></UserData>"));

        // Only leaf elements become data, each named after its own element. The nested Seconds
        // under Inner appears, while Hang and Inner do not.
        Assert.Equal(["AppName", "Seconds"], parsed!.Data.Select(d => d.Name));
        Assert.Equal(30U, parsed.Decimal("Seconds"));
    }

    [Fact]
    public void ParseAll_SkipsRenderingsThatAreNotUsableEvents()
    {
        // Each bad rendering is dropped without an exception: unparseable XML, an empty string, an
        // ID with a leading space, a time that is not a timestamp, and a System block with no
        // provider or time.
        var events = EventXmlParser.ParseAll([
            "<not xml",
            "",
            Event(" 41", "2026-03-01T10:00:00Z", ""),
            Event("41", "yesterday", ""),
            $"<Event xmlns='{Ns}'><System><EventID>41</EventID></System></Event>",
            Event("6008", "2026-03-01T10:00:00Z", ""),
        ]);

        Assert.Equal(6008, Assert.Single(events).EventId);
    }

    /// <summary>
    /// One 0x or 0X prefix is accepted. A second prefix, blank text, or 17 hex digits (more than a
    /// 64-bit value holds) each give null.
    /// </summary>
    [Theory]
    [InlineData("0x2CDD3F09", 0x2CDD3F09UL)]
    [InlineData("0X0", 0UL)]
    [InlineData("0x0x1", null)]
    [InlineData(" ", null)]
    [InlineData("12345678901234567", null)]
    public void Hex_ReadsOnePrefixAndRejectsBlankOrOverflow(string text, ulong? expected) =>
        Assert.Equal(expected, EventXmlParser.Parse(Event("1", "2026-03-01T10:00:00Z",
            $"<EventData><Data Name='V'>{text}</Data></EventData>"))!.Hex("V"));
}

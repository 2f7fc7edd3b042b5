/*
 * Checks that EnvelopeBuilder cleans machine identity, client text and the time zone, that
 * FillSources keeps source order and maps states to status text, and that ChassisClassifier
 * applies its precedence.
 */
using TalmeLin.Core.Envelope;
using TalmeLin.Core.Sources;

namespace TalmeLin.Tests.Core;

public class EnvelopeTests
{
    [Fact]
    public void Build_NormalizesIdentityAndFillSourcesKeepsOrder()
    {
        // A fixed id lets the test compare the report id as text.
        var id = Guid.Parse("0f8fad5b-d9cb-469f-a165-70867728950e");
        var envelope = EnvelopeBuilder.Build(new EnvelopeInputs
        {
            ToolVersion = "1.0.0",
            ComputerName = " DESK-01 ",
            Manufacturer = "To Be Filled By O.E.M.",
            Model = "Latitude 7420",
            SerialNumber = "none",
            SmbiosUuid = "4c4c4544-0042-3510-8052-b4c04f4e3332",
            ChassisTypes = [1, 10],
            TimeZoneId = "Pacific Standard Time",
            ClientNameAndCompany = "  Jane Doe, Acme ",
            ClientNote = "   ",
            ReportId = id,
        });
        EnvelopeBuilder.FillSources(envelope, [
            ("core", SourceState.Collected, null),
            ("startup", SourceState.Partial, "Cut at the cap."),
            ("events", (SourceState)42, null),
        ]);

        // Surrounding spaces are trimmed from the computer name.
        Assert.Equal("DESK-01", envelope.Machine.ComputerName);
        // A placeholder manufacturer string is dropped to null.
        Assert.Null(envelope.Machine.Manufacturer);
        // The serial "none" is likewise treated as no value.
        Assert.Null(envelope.Machine.SerialNumber);
        // The UUID is kept, but in upper case.
        Assert.Equal("4C4C4544-0042-3510-8052-B4C04F4E3332", envelope.Machine.SmbiosUuid);
        Assert.Equal(ChassisClassifier.Laptop, envelope.Machine.Chassis);
        // The Windows zone id is converted to its IANA name.
        Assert.Equal("America/Los_Angeles", envelope.TimeZone);
        // The report id is the Guid's lowercase hyphenated text.
        Assert.Equal("0f8fad5b-d9cb-469f-a165-70867728950e", envelope.ReportId);
        Assert.Equal("Jane Doe, Acme", envelope.Client!.NameAndCompany);
        // A note made only of whitespace becomes null.
        Assert.Null(envelope.Client.Note);
        Assert.Equal(["core", "startup", "events"], envelope.Sources.Select(s => s.Id));
        // The undefined state 42 maps to "unavailable" instead of throwing.
        Assert.Equal(["collected", "partial", "unavailable"], envelope.Sources.Select(s => s.Status));
        Assert.Equal("Cut at the cap.", envelope.Sources[1].Reason);
    }

    /// <summary>
    /// Rows show precedence: a virtual model beats the codes, the server flag comes next, then
    /// codes, with 99 skipped; an empty code list gives Other.
    /// </summary>
    [Theory]
    [InlineData(new[] { 3 }, "VMware Virtual Platform", false, ChassisClassifier.Virtual)]
    [InlineData(new[] { 3 }, "PowerEdge", true, ChassisClassifier.Server)]
    [InlineData(new[] { 99, 13 }, "Aio", false, ChassisClassifier.AllInOne)]
    [InlineData(new int[0], "Tower", false, ChassisClassifier.Other)]
    public void Chassis_VirtualWinsThenServerThenFirstMappedCode(int[] codes, string model, bool server, string expected) =>
        Assert.Equal(expected, ChassisClassifier.Classify(codes, model, null, server));

    [Fact]
    public void Build_OmitsBlankClientAndUnknownZone_AndDropsNullUuids()
    {
        var envelope = EnvelopeBuilder.Build(new EnvelopeInputs
        {
            SmbiosUuid = "FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF",
            TimeZoneId = "Not A Zone",
            ClientNameAndCompany = " ",
        });

        // A blank client name removes the whole Client object.
        Assert.Null(envelope.Client);
        // An unrecognised zone id gives null, not the raw text.
        Assert.Null(envelope.TimeZone);
        // An all-F UUID is dropped; lines below show all-zero and malformed ones are dropped too.
        Assert.Null(envelope.Machine.SmbiosUuid);
        Assert.Null(MachineIdentity.NormalizeUuid("00000000-0000-0000-0000-000000000000"));
        Assert.Null(MachineIdentity.NormalizeUuid("not-a-uuid"));
        // An id that is already an IANA name passes through unchanged.
        Assert.Equal("Europe/Berlin", EnvelopeBuilder.IanaTimeZone("Europe/Berlin"));
    }
}

/*
 * Exercises the report writers over one shared fact set and observation list. The Report helper
 * builds an envelope and wraps the facts and observations in a PerformanceReport, which
 * HtmlReport, JsonReport, EmailBody and the subject and admin helpers then render. ClientFacts
 * turns the same facts into labelled plain lines and screens text for forbidden words. The
 * fixtures are static readonly and are only read.
 */
using System.Text.Json;
using TalmeLin.Core.Envelope;
using TalmeLin.Core.Hardware;
using TalmeLin.Core.Observations;
using TalmeLin.Core.Report;
using TalmeLin.Core.Sources;

namespace TalmeLin.Tests.Core;

public class ReportTests
{
    /// <summary>
    /// The envelope fields carry &lt;, &gt; and &amp; so each writer's escaping can be checked. The
    /// events source is marked unavailable with an admin-rights note, which is what the admin
    /// prompts are checked against.
    /// </summary>
    private static PerformanceReport Report(PerformanceFacts? facts = null, IReadOnlyList<Observation>? observations = null, string computer = "DESK<1>")
    {
        var envelope = EnvelopeBuilder.Build(new EnvelopeInputs
        {
            ToolVersion = "1.0.0",
            ComputerName = computer,
            Account = "jane",
            ClientNameAndCompany = "Jane & Co",
            ClientNote = "Slow after lunch <b>",
        });
        EnvelopeBuilder.FillSources(envelope, [("startup", SourceState.Collected, null), ("events", SourceState.Unavailable, "Needs admin rights.")]);
        return new PerformanceReport(envelope, facts ?? new PerformanceFacts(), observations ?? []);
    }

    /// <summary>
    /// One fact of each kind: build 22631 with a Windows 10 product name, an 8 GiB DDR4 module
    /// across 2 devices, a 512 GiB NVMe system disk, a 400 GiB volume with 100 GiB free, a startup
    /// command containing quotes and angle brackets, and two security products with differing state
    /// values.
    /// </summary>
    private static readonly PerformanceFacts Facts = new()
    {
        Windows = WindowsVersionMapper.Map(new WindowsVersionInfo("22631", "Windows 10 Pro", "Professional", "23H2", 4602)),
        Support = new WindowsSupport(SupportStatus.Supported, new DateOnly(2025, 11, 11), 30, "unknown", null),
        Processor = new ProcessorFacts("Intel Core i5-8250U", 4, 8, 1800, LaunchYear: 2017, Generation: "8th generation"),
        Memory = MemoryMapper.Summarize([new MemoryModuleInfo(8L << 30, 26)], 2, null),
        Disks = [new DiskFacts(new PhysicalDiskInfo("Samsung SSD", 4, 17, 0, 512L << 30, 0, IsSystemDisk: true), DriveKind.Nvme)],
        Volumes = [new VolumeFacts("C:", 400L << 30, 100L << 30, "NTFS", true)],
        Battery = BatteryMapper.Summarize(new BatteryInfo(50000, 40000)),
        Power = new PowerInfo(Guid.Empty, OnBattery: true),
        Startup = [new StartupEntry("Updater", "\"%USERPROFILE%\\up.exe\" <x>", StartupOrigin.RunKeyUser, "run|Updater", null)],
        SecurityProducts = [new SecurityProductInfo("Defender", 0x061100), new SecurityProductInfo("Old AV", 0x060010)],
        Sources = [("startup", SourceState.Collected, null), ("events", SourceState.Unavailable, null)],
    };

    /// <summary>
    /// The input order starts with the Watch entry. The HTML and email writers reorder by severity,
    /// while JSON keeps this order.
    /// </summary>
    private static readonly Observation[] Observations =
    [
        new("watch_b", ObservationState.Fired, Severity.Watch, "Watch <it>", [new("limit", "1")], [new("seen", "2")]),
        new("concern_a", ObservationState.Fired, Severity.Concern, "First concern", [], []),
        new("concern_b", ObservationState.Fired, Severity.Concern, "Second concern", [], [], Provisional: true),
        new("concern_c", ObservationState.Fired, Severity.Concern, "Third concern", [], []),
        new("quiet", ObservationState.NotFired, Severity.Info, "Fine", [], []),
        Observation.NotEvaluated("skipped", Severity.Watch, "No battery <here>"),
    ];

    [Fact]
    public void Html_RendersFactsObservationsStartupAndEscapesMachineText()
    {
        var html = HtmlReport.Write(Report(Facts, Observations));

        // The computer name, client name and note appear only in escaped form.
        Assert.Contains("DESK&lt;1&gt;", html);
        Assert.Contains("Jane &amp; Co", html);
        Assert.DoesNotContain("<b>", html);
        Assert.Contains("<tr><th>Windows</th><td>Windows 11 Pro, version 23H2</td></tr>", html);
        Assert.Contains("Samsung SSD, NVMe solid-state drive, 512 GB", html);
        Assert.Contains("&quot;%USERPROFILE%\\up.exe&quot; &lt;x&gt;", html);
        // The startup entry has no enabled value, so it shows its origin followed by unknown.
        Assert.Contains("(RunKeyUser, unknown)", html);
        Assert.Contains("No battery &lt;here&gt;", html);
        Assert.Contains("Needs admin rights.", html);
        Assert.Contains(ObservationCatalog.CatalogVersion, html);
        Assert.Contains(WindowsLifecycle.CatalogVersion, html);
        // The expected order is fired Concerns, then fired Watch, then not-evaluated, then
        // not-fired; the first position of each id must be ascending.
        var order = new[] { "concern_a", "concern_b", "concern_c", "watch_b", "skipped", "quiet" }.Select(id => html.IndexOf($"<code>{id}</code>")).ToArray();
        Assert.Equal(order.Order(), order);
    }

    [Fact]
    public void Json_WritesEnvelopeFactsMappedCodesAndObservations()
    {
        using var document = JsonDocument.Parse(JsonReport.Write(Report(Facts, Observations)));
        var root = document.RootElement;

        Assert.Equal("performance-report-v1", root.GetProperty("envelope").GetProperty("tool").GetProperty("report_schema").GetString());
        Assert.Equal(CpuCatalog.CatalogVersion, root.GetProperty("catalog").GetProperty("cpus").GetString());
        var windows = root.GetProperty("windows");
        // The build and update number are joined, and the mapped support status and disk codes are
        // written as lowercase snake_case strings.
        Assert.Equal("22631.4602", windows.GetProperty("build").GetString());
        Assert.Equal("supported", windows.GetProperty("support_status").GetString());
        Assert.True(windows.GetProperty("is_supported_scope").GetBoolean());
        var disk = root.GetProperty("disks")[0];
        Assert.Equal("nvme", disk.GetProperty("kind").GetString());
        Assert.Equal("NVMe", disk.GetProperty("bus").GetString());
        Assert.Equal("healthy", disk.GetProperty("health").GetString());
        Assert.True(disk.GetProperty("health_is_per_disk").GetBoolean());
        Assert.True(root.GetProperty("power").GetProperty("on_battery").GetBoolean());
        var program = root.GetProperty("startup").GetProperty("programs")[0];
        Assert.Equal("run_key_user", program.GetProperty("origin").GetString());
        // The startup entry was built with a null enabled value, and it is written as JSON null
        // rather than dropped.
        Assert.Equal(JsonValueKind.Null, program.GetProperty("enabled").ValueKind);
        var products = root.GetProperty("security_products");
        // The two product state values read as enabled with current definitions for the first and
        // as neither for the second.
        Assert.True(products[0].GetProperty("enabled").GetBoolean());
        Assert.True(products[0].GetProperty("definitions_up_to_date").GetBoolean());
        Assert.False(products[1].GetProperty("enabled").GetBoolean());
        Assert.False(products[1].GetProperty("definitions_up_to_date").GetBoolean());
        // JSON keeps input order: the not-evaluated entry stays at index 5 and watch_b at index 0,
        // with evidence values as strings.
        Assert.Equal("not_evaluated", root.GetProperty("observations")[5].GetProperty("state").GetString());
        Assert.Equal("2", root.GetProperty("observations")[0].GetProperty("evidence").GetProperty("seen").GetString());
        // No sampling summary was supplied, so activity is null.
        Assert.Equal(JsonValueKind.Null, root.GetProperty("activity").ValueKind);
    }

    [Fact]
    public void Email_SubjectAndBodiesListFiredMostSevereFirst()
    {
        var report = Report(Facts, Observations);

        // The subject counts the three fired Concerns and names the first two by id.
        Assert.Equal("PC Performance Checkup: DESK<1> - 3 concerns (concern_a, concern_b)", report.EmailSubject());
        Assert.Equal(3, report.ConcernCount);
        // Only the source marked Unavailable is listed as needing admin rights.
        Assert.Equal(["events"], report.SourcesNeedingAdmin());

        var html = EmailBody.Html(report);
        Assert.Contains("A second run with admin rights would add: events", html);
        Assert.Contains("Slow after lunch &lt;b&gt;", html);
        // Four fired: three Concerns and one Watch. Evidence is shown as name=value, and the
        // provisional flag adds a note.
        Assert.Contains("4 observation(s) fired", html);
        Assert.Contains("seen=2", html);
        Assert.Contains("provisional threshold", html);
        Assert.DoesNotContain("Out of scope", html);
        Assert.True(html.IndexOf("concern_c") < html.IndexOf("watch_b"));

        // The text body opens with the subject and keeps raw text such as <here> unescaped.
        var text = EmailBody.Text(report);
        Assert.StartsWith(report.EmailSubject(), text);
        Assert.Contains("  [CONCERN] concern_a: First concern\n  [CONCERN] concern_b", text.ReplaceLineEndings("\n"));
        Assert.Contains("  skipped: No battery <here>", text);
        Assert.Contains("  Main drive: Samsung SSD, NVMe solid-state drive, 512 GB", text);
    }

    [Fact]
    public void Email_NothingFiredAndOutOfScopeBanner()
    {
        var server = new PerformanceFacts
        {
            Elevated = true,
            Windows = WindowsVersionMapper.Map(new WindowsVersionInfo("20348", "Windows Server 2022", "ServerStandard")),
        };
        // A null computer name falls back to unknown PC in the subject.
        var report = Report(server, computer: null!);

        Assert.Equal("PC Performance Checkup: unknown PC - 0 concerns", report.EmailSubject());
        var html = EmailBody.Html(report);
        Assert.Contains("Nothing fired.", html);
        Assert.Contains("Out of scope.", html);
        Assert.Contains("Run with admin rights", html);
        Assert.Contains("  (nothing)", EmailBody.Text(report));
    }

    [Fact]
    public void ClientFacts_StatePlainFactsThatPassTheWordingRule()
    {
        // With the fixture facts, 8L << 30 shows as 8 GB and the 400 and 100 GiB volume sizes show
        // as 400 GB and 100 GB.
        var about = ClientFacts.About(Facts);

        Assert.Equal(["Windows", "Windows support", "Processor", "Built around", "Memory", "Main drive", "Space on the main drive", "Battery"],
            about.Select(f => f.Label));
        Assert.Equal("Microsoft's standard support for this version ends on November 11, 2025.", about[1].Value);
        Assert.Equal("8 GB of DDR4, in 1 of 2 slots (1 free)", about[4].Value);
        Assert.Equal("100 GB free of 400 GB", about[6].Value);
        // Every line and the sampling caveat must pass FindForbiddenWord. The caveat's quoted
        // button label contains slow and passes because quoted text is skipped.
        Assert.All(about, f => Assert.Null(ClientFacts.FindForbiddenWord(f.Value)));
        Assert.Contains("\"Record while it is slow\"", ClientFacts.SampleCaveat(Facts));
        Assert.Null(ClientFacts.FindForbiddenWord(ClientFacts.SampleCaveat(Facts)));
        Assert.Empty(ClientFacts.WhileChecking(Facts));

        // An out-of-scope support status replaces the second label with Please note.
        var outOfScope = ClientFacts.About(Facts with { Support = new WindowsSupport(SupportStatus.OutOfScope, null, null, null, null) });
        Assert.Equal("Please note", outOfScope[1].Label);
    }

    /// <summary>
    /// Whole words match ignoring case and are returned in lower case. A word inside a longer word,
    /// or inside double quotes, does not match.
    /// </summary>
    [Theory]
    [InlineData("This PC is slow", "slow")]
    [InlineData("You should upgrade", "should")]
    [InlineData("There is TOO LITTLE memory", "too little")]
    [InlineData("Hold the bold button", null)]
    [InlineData("Use \"Record while it is slow\" next time", null)]
    [InlineData("Use Record while it is slow next time", "slow")]
    public void FindForbiddenWord_MatchesWholeWordsOutsideQuotedUiLabels(string text, string? expected) =>
        Assert.Equal(expected, ClientFacts.FindForbiddenWord(text));
}

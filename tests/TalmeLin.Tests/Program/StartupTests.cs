/*
 * Tests the startup scan using registry values kept as files. Each test points TALMELIN_REGISTRY
 * at its own new temporary folder. Inside it, a folder per hive holds the run key folder, and that
 * holds one file per value, named after the value and containing its command. The tests check how
 * entries are cleaned, missing keys, the cap and its Truncated flag, the mapper rules, and a full
 * Main run that writes the HTML and JSON reports. Dispose restores the earlier variable and
 * deletes the folder.
 */
using TalmeLin.Core.Hardware;

namespace TalmeLin.Tests.Program;

[Collection(EnvironmentCollection.Name)]
public sealed class StartupTests : IDisposable
{
    /// <summary>
    /// RunKey is the run key folder under each hive. EntryLabel prefixes the value name in the
    /// fourth field of each expected entry.
    /// </summary>
    private const string RunKey = "UnreadableString255357751";
    private const string EntryLabel = "UnreadableString255347899";

    private readonly string registry = Directory.CreateTempSubdirectory("registry").FullName;
    /// <summary>
    /// If the variable was not set, previous is null, and restoring it clears the variable again.
    /// </summary>
    private readonly string? previous = Environment.GetEnvironmentVariable("TALMELIN_REGISTRY");

    public StartupTests() => Environment.SetEnvironmentVariable("TALMELIN_REGISTRY", registry);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("TALMELIN_REGISTRY", previous);
        Directory.Delete(registry, recursive: true);
    }

    /// <summary>
    /// CreateDirectory reuses folders that already exist, so several values can share one hive and
    /// key.
    /// </summary>
    private void Value(string hive, string name, string text)
    {
        var key = Directory.CreateDirectory(Path.Combine(registry, hive, RunKey)).FullName;
        File.WriteAllText(Path.Combine(key, name), text);
    }

    [Fact]
    public void Scan_ReadsMachineThenUserRunKeysWithCleanedCommands()
    {
        Value("HKEY_LOCAL_MACHINE", "Tray", "  C:\\Program Files\\Tray\\tray.exe  \n");
        Value("HKEY_LOCAL_MACHINE", "Blank", "   ");
        Value("HKEY_CURRENT_USER", "Updater", "\"c:\\users\\JANE\\AppData\\up.exe\" --quiet");

        // A blank command becomes null, and whitespace and newlines around a command are trimmed.
        // A profile path written in different case becomes %USERPROFILE%, with the quotes and
        // arguments kept.
        var report = StartupScanner.Scan("C:\\Users\\jane");

        Assert.False(report.Truncated);
        // Sorting by origin and then by ordinal name means the scanner's own listing order is not
        // checked.
        Assert.Equal(
            [
                new StartupEntry("Blank", null, StartupOrigin.RunKeyMachine, EntryLabel + "\\Blank", null),
                new StartupEntry("Tray", "C:\\Program Files\\Tray\\tray.exe", StartupOrigin.RunKeyMachine, EntryLabel + "\\Tray", null),
                new StartupEntry("Updater", "\"%USERPROFILE%\\AppData\\up.exe\" --quiet", StartupOrigin.RunKeyUser, EntryLabel + "\\Updater", null),
            ],
            report.Entries.OrderBy(e => e.Origin).ThenBy(e => e.Name, StringComparer.Ordinal));
    }

    [Fact]
    public void Scan_SkipsMissingKeysAndMarksACutList()
    {
        // At this point no hive folders exist, so the scan returns an empty list.
        Assert.Empty(StartupScanner.Scan("/home/jane").Entries);

        Value("HKEY_CURRENT_USER", "One", "one.exe");
        Value("HKEY_CURRENT_USER", "Two", "two.exe");
        Value("HKEY_CURRENT_USER", "Three", "three.exe");

        // Three values with a cap of 2 are cut to two entries and flagged. A cap of 3 equals the
        // count and is not flagged.
        var cut = StartupScanner.Scan("/home/jane", cap: 2);
        Assert.True(cut.Truncated);
        Assert.Equal(2, cut.Entries.Count);
        Assert.False(StartupScanner.Scan("/home/jane", cap: 3).Truncated);
    }

    [Fact]
    public void StartupFolderNoiseAndProfileRules()
    {
        Assert.True(StartupMapper.IsStartupFolderNoise("Desktop.INI"));
        Assert.False(StartupMapper.IsStartupFolderNoise("OneDrive.lnk"));
        // The profile is matched without regard to case. An empty profile leaves the path
        // unchanged.
        Assert.Equal("%USERPROFILE%\\x.lnk", StartupMapper.ReplaceProfile("C:\\USERS\\Jane\\x.lnk", "C:\\Users\\jane"));
        Assert.Equal("C:\\x.lnk", StartupMapper.ReplaceProfile("C:\\x.lnk", ""));
        Assert.Null(StartupMapper.CleanCommand(null, "C:\\Users\\jane"));
    }

    [Fact]
    public async Task Main_SavesBothReportsHoldingTheEntriesBeforeOfferingTheSend()
    {
        Value("HKEY_CURRENT_USER", "Updater", "updater.exe --tray");
        var folder = Directory.CreateTempSubdirectory("run").FullName;
        // Main writes its reports into the current folder and prints to the console. Both are
        // saved here and restored in the finally block.
        var (cwd, console) = (Environment.CurrentDirectory, Console.Out);
        var output = new StringWriter();
        try
        {
            Environment.CurrentDirectory = folder;
            Console.SetOut(output);
            await global::Program.Main(["--record"]);
        }
        finally
        {
            Environment.CurrentDirectory = cwd;
            Console.SetOut(console);
        }

        // Assert.Single also requires exactly one file of each kind.
        var html = File.ReadAllText(Assert.Single(Directory.GetFiles(folder, "*.html")));
        var json = File.ReadAllText(Assert.Single(Directory.GetFiles(folder, "*.json")));
        // The folder is deleted before the content checks, so a failing check does not leave it
        // behind.
        Directory.Delete(folder, recursive: true);
        Assert.Contains("<tr><th>Updater</th><td>updater.exe --tray <span class=\"small\">(RunKeyUser, unknown)</span></td></tr>", html);
        Assert.Contains("\"origin\": \"run_key_user\"", json);
        Assert.Contains("\"mode\": \"record\"", json);
        Assert.Contains("\"lookback_days\": 0", json);
        var text = output.ToString();
        // The console output must begin with the session line, which carries this process's id.
        Assert.StartsWith("Session " + Environment.ProcessId, text);
        Assert.Contains("[save 70%] Saved ", text);
        Assert.Contains("report was saved", text);
    }
}

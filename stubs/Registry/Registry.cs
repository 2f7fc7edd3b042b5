// STAND-IN: not the Windows registry. A plain replacement for Microsoft.Win32.Registry and
// RegistryKey, compiled into the program when it is not built on Windows, with only the members
// the startup scanner calls. It reads the folder that the environment variable TALMELIN_REGISTRY
// names: HKEY_LOCAL_MACHINE and HKEY_CURRENT_USER are folders in it, a key is a folder (the
// backslashes of a key path are folder levels) and a value is a file holding its text.
// Without that folder there are no keys.
using System;
using System.IO;
using System.Linq;

namespace Microsoft.Win32;

/// <summary>The registry's two roots the scanner reads, as folders of the stand-in's tree.</summary>
internal static class Registry
{
    /// <summary>The environment variable that names the folder holding the registry tree.</summary>
    public const string FolderVariable = "TALMELIN_REGISTRY";

    // Properties, not fields, so each scan reads the folder the variable names at that time.
    public static RegistryKey LocalMachine => new RegistryKey(Root("HKEY_LOCAL_MACHINE"));

    public static RegistryKey CurrentUser => new RegistryKey(Root("HKEY_CURRENT_USER"));

    private static string? Root(string hive) =>
        Environment.GetEnvironmentVariable(FolderVariable) is { Length: > 0 } folder ? Path.Combine(folder, hive) : null;
}

/// <summary>One key: a folder whose sub-folders are its sub-keys and whose files are its values.</summary>
internal sealed class RegistryKey : IDisposable
{
    private readonly string? folder;

    internal RegistryKey(string? folder)
    {
        this.folder = folder;
    }

    /// <summary>The sub-key, or null when it does not exist.</summary>
    public RegistryKey? OpenSubKey(string name)
    {
        if (folder is null) return null;
        string path = Path.Combine(new[] { folder }.Concat(name.Split('\\', StringSplitOptions.RemoveEmptyEntries)).ToArray());
        return Directory.Exists(path) ? new RegistryKey(path) : null;
    }

    public string[] GetValueNames() =>
        folder is null ? Array.Empty<string>() : Directory.GetFiles(folder).Select(Path.GetFileName).OfType<string>().ToArray();

    /// <summary>The value's text, or null when the key holds no value of that name.</summary>
    public object? GetValue(string name)
    {
        string? path = folder is null ? null : Path.Combine(folder, name);
        return path is not null && File.Exists(path) ? File.ReadAllText(path) : null;
    }

    public void Dispose()
    {
    }
}

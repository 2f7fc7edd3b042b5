namespace TalmeLin.Core.Hardware;

/// <summary>One program that starts with Windows, as the report lists it.</summary>
/// <param name="Command">The command or file it starts, with the user profile replaced; null when not text.</param>
/// <param name="Key">Identifies the entry across runs: where it was registered, plus its name.</param>
/// <param name="Enabled">Whether Windows will start it; null when that state was not read.</param>
/// <param name="Publisher">Who signed the program, when known.</param>
public sealed record StartupEntry(
    string Name,
    string? Command,
    StartupOrigin Origin,
    string Key,
    bool? Enabled,
    string? Publisher = null);

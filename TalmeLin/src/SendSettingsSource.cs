using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

/// <summary>
/// Reads the send settings, once, from <c>send-settings.json</c> beside the program or from the
/// file that the environment variable <c>TALMELIN_SEND_SETTINGS</c> names. A missing or unreadable
/// file gives no values, so sending stays unconfigured.
/// </summary>
internal static class SendSettingsSource
{
    public const string FileVariable = "TALMELIN_SEND_SETTINGS";

    public const string FileName = "send-settings.json";

    private const string DefaultSignInBase = "https://login.microsoftonline.com";

    private const string DefaultGraphBase = "https://graph.microsoft.com";

    private static readonly Lazy<Dictionary<string, string>> Values = new(Load);

    public static string? TenantId() => Value("tenant_id");

    public static string? ClientId() => Value("client_id");

    public static string? ClientSecret() => Value("client_secret");

    public static string? SenderMailbox() => Value("sender_mailbox");

    public static string? Recipient() => Value("recipient");

    /// <summary>The sign-in service's address, so a run can point it at this machine.</summary>
    public static string SignInBase() => (Value("sign_in_base") ?? DefaultSignInBase).TrimEnd('/');

    /// <summary>Microsoft Graph's address, so a run can point it at this machine.</summary>
    public static string GraphBase() => (Value("graph_base") ?? DefaultGraphBase).TrimEnd('/');

    private static string? Value(string name) =>
        Values.Value.TryGetValue(name, out string? value) && !string.IsNullOrWhiteSpace(value) ? value.Trim() : null;

    private static Dictionary<string, string> Load()
    {
        string path = Environment.GetEnvironmentVariable(FileVariable) is { Length: > 0 } named
            ? named
            : Path.Combine(AppContext.BaseDirectory, FileName);
        try
        {
            using JsonDocument document = JsonDocument.Parse(File.ReadAllText(path));
            // Only text values are settings; anything else in the file is left out.
            return document.RootElement.EnumerateObject()
                .Where(p => p.Value.ValueKind == JsonValueKind.String)
                .ToDictionary(p => p.Name, p => p.Value.GetString()!);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException or InvalidOperationException)
        {
            return new Dictionary<string, string>();
        }
    }
}

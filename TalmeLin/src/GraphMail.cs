using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

/// <summary>The requests the sender makes to the sign-in service and Microsoft Graph, and how it reads the answers.</summary>
internal static class GraphMail
{
    /// <summary>Graph refuses a request larger than 4 MB.</summary>
    public const int MaxRequestBytes = 4 * 1024 * 1024;

    /// <summary>How many times the message is posted before a busy service's answer is final.</summary>
    public const int MaxAttempts = 3;

    /// <summary>The client-credentials grant asks for Graph's default scope: the app's granted permissions.</summary>
    private const string GraphDefaultScope = "https://graph.microsoft.com/.default";

    public static string TokenEndpoint(string tenant) =>
        $"{SendSettingsSource.SignInBase()}/{Uri.EscapeDataString(tenant)}/oauth2/v2.0/token";

    public static IEnumerable<KeyValuePair<string, string>> TokenForm(SendSettings settings) =>
    [
        new("client_id", settings.ClientId ?? ""),
        new("client_secret", settings.ClientSecret ?? ""),
        new("scope", GraphDefaultScope),
        new("grant_type", "client_credentials"),
    ];

    /// <summary>The token from the sign-in service's answer, or null when the body carries none.</summary>
    public static string? ReadAccessToken(string body)
    {
        try
        {
            using JsonDocument document = JsonDocument.Parse(body);
            return document.RootElement.ValueKind == JsonValueKind.Object
                && document.RootElement.TryGetProperty("access_token", out JsonElement token)
                && token.ValueKind == JsonValueKind.String
                && !string.IsNullOrWhiteSpace(token.GetString())
                ? token.GetString()
                : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public static string SendMailEndpoint(string mailbox) =>
        $"{SendSettingsSource.GraphBase()}/v1.0/users/{Uri.EscapeDataString(mailbox)}/sendMail";

    /// <summary>Graph's sendMail message: an HTML body, the files as base64 attachments, no copy in sent items.</summary>
    public static string BuildSendMailJson(string recipient, string subject, string html, IReadOnlyList<MailAttachment> attachments) =>
        JsonSerializer.Serialize(new
        {
            message = new
            {
                subject,
                body = new { contentType = "HTML", content = html },
                toRecipients = new[] { new { emailAddress = new { address = recipient } } },
                attachments = attachments.Select(a => new Dictionary<string, string>
                {
                    ["@odata.type"] = "#microsoft.graph.fileAttachment",
                    ["name"] = a.Name,
                    ["contentType"] = a.ContentType,
                    ["contentBytes"] = Convert.ToBase64String(a.Content),
                }),
            },
            saveToSentItems = false,
        });

    public static bool FitsInOneRequest(string json) => Encoding.UTF8.GetByteCount(json) <= MaxRequestBytes;

    /// <summary>
    /// How long to wait before posting again: only for 429, 503 and 504 while attempts remain,
    /// the service's Retry-After when it gave one, else a short back-off of 2, 4, ... seconds.
    /// Null means the status is final.
    /// </summary>
    public static TimeSpan? RetryDelay(int status, TimeSpan? retryAfter, int attempt) =>
        status is 429 or 503 or 504 && attempt < MaxAttempts
            ? retryAfter ?? TimeSpan.FromSeconds(Math.Pow(2, attempt))
            : null;
}

using System.Text.Json;

internal sealed partial class GraphMailSender
{
    private static SendSettings CurrentSettings() => Settings;

    /// <summary>
    /// The service's own error message from a JSON error body (Graph's error.message, or the
    /// sign-in service's error_description), else the trimmed body, else "".
    /// </summary>
    internal static string ErrorDetail(string? body)
    {
        if (string.IsNullOrWhiteSpace(body))
        {
            return "";
        }

        try
        {
            using JsonDocument document = JsonDocument.Parse(body);
            JsonElement root = document.RootElement;
            if (root.ValueKind == JsonValueKind.Object)
            {
                if (root.TryGetProperty("error", out JsonElement error) && error.ValueKind == JsonValueKind.Object
                    && error.TryGetProperty("message", out JsonElement message) && message.ValueKind == JsonValueKind.String)
                {
                    return message.GetString()!;
                }

                if (root.TryGetProperty("error_description", out JsonElement description) && description.ValueKind == JsonValueKind.String)
                {
                    return description.GetString()!;
                }
            }
        }
        catch (JsonException)
        {
            // Not JSON: the body itself is the detail.
        }

        return body.Trim();
    }
}

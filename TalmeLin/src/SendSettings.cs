using System.Diagnostics.CodeAnalysis;

/// <summary>The app registration and mailboxes the report is sent with.</summary>
internal sealed record SendSettings(string? TenantId, string? ClientId, string? ClientSecret, string? SenderMailbox, string? Recipient)
{
    /// <summary>Every value is present; without one of them nothing can be sent.</summary>
    [MemberNotNullWhen(true, nameof(TenantId), nameof(ClientId), nameof(ClientSecret), nameof(SenderMailbox), nameof(Recipient))]
    public bool IsConfigured =>
        !string.IsNullOrWhiteSpace(TenantId) && !string.IsNullOrWhiteSpace(ClientId) && !string.IsNullOrWhiteSpace(ClientSecret)
        && !string.IsNullOrWhiteSpace(SenderMailbox) && !string.IsNullOrWhiteSpace(Recipient);
}

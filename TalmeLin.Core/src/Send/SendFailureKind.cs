namespace TalmeLin.Core.Send;

/// <summary>
/// Why an optional send did not deliver. Only <see cref="GraphRejected"/> implies TORTALIX's
/// mailbox rejected the message; every other kind is a local condition the user can
/// fix, which is why nothing is persisted for a later re-attempt.
/// </summary>
public enum SendFailureKind
{
    /// <summary>
    /// Zero value meaning no failure, so a default-initialized result reads as delivered.
    /// </summary>
    None,

    /// <summary>No sender address is stored (record mode, or a tampered configuration file).</summary>
    NotConfigured,

    /// <summary>
    /// Offline refusal or a transport failure (DNS, connect). Known limitation: a captive portal
    /// that still connects reports as <see cref="Unexpected"/> instead.
    /// </summary>
    NoNetwork,

    /// <summary>HTTP 401, or the PDPX consent signature is missing or invalid.</summary>
    AuthRejected,

    /// <summary>
    /// Any other non-success response. The single failure contact/brick/keep_out
    /// guarantees attach to: only an HTTP response proves the trip reached TORTALIX's mailbox.
    /// </summary>
    GraphRejected,

    /// <summary>HTTP 413, or the PDPX payload exceeds the fixed size cap.</summary>
    TooLarge,

    /// <summary>Transport timeout in any phase (connect, proxy, header, request, or body).</summary>
    Timeout,

    /// <summary>The sign-in service answered with a server error (HTTP 5xx) while fetching the token.</summary>
    ServerError,

    /// <summary>The sign-in service refused the token request with a status that is not a credential refusal.</summary>
    TokenFailed,

    /// <summary>The sign-in service answered success, but its body carried no access token.</summary>
    InvalidTokenResponse,

    /// <summary>
    /// A non-HTTP failure with no subtype recorded — reached exclusively from the senders'
    /// catch-all. Treated as local, like every non-brick kind.
    /// </summary>
    Unexpected,
}

using System;

namespace TalmeLin.Core.Send;

/// <summary>
/// What the optional Send button learned. Send is a feature that can be off or fail
/// without the product being broken: the report is always saved first, so the fallback
/// is "save the file, email it".
///
/// The outcome always says what happened AND what to do, so the customer is never stuck.
/// </summary>
public sealed record SendOutcome(
    bool Sent,
    SendFailureKind Failure,
    string Message,
    string? Detail = null)
{
    public static SendOutcome Success()
        => new(true, SendFailureKind.None, "Sent. Larkspur Tech Services has your report.");

    /// <summary>
    /// 400, 401 and 403 from the sign-in service mean the credentials were refused, so they map to
    /// AuthRejected and its "out of date" message; 5xx maps to ServerError and anything else to
    /// TokenFailed.
    /// </summary>
    public static SendOutcome FromTokenStatus(int status, string detail)
        => status is 400 or 401 or 403
            ? Fail(SendFailureKind.AuthRejected, detail)
            : Fail(status >= 500 ? SendFailureKind.ServerError : SendFailureKind.TokenFailed,
                $"Sign-in service returned HTTP {status}. {detail}".Trim());

    /// <summary>
    /// Only 202 counts as sent; any other 2xx falls to the default arm and is reported as
    /// GraphRejected.
    /// </summary>
    public static SendOutcome FromSendMailStatus(int status, string detail) => status switch
    {
        202                  => Success(),
        401 or 403           => Fail(SendFailureKind.AuthRejected, detail),
        413                  => Fail(SendFailureKind.TooLarge, detail),
        _                    => Fail(SendFailureKind.GraphRejected,
                                     $"Microsoft 365 returned HTTP {status}. {detail}".Trim()),
    };

    /// <summary>
    /// The customer message depends only on the kind; the HTTP status and service text go to
    /// Detail, with a trailing space trimmed when detail is empty.
    /// </summary>
    public static SendOutcome Fail(SendFailureKind kind, string? detail = null)
        => new(false, kind, MessageFor(kind), detail);

    /// <summary>
    /// Every kind gets a message that still tells the customer the report was saved and what to do
    /// next; unlisted kinds share the default wording.
    /// </summary>
    public static string MessageFor(SendFailureKind kind) => kind switch
    {
        SendFailureKind.None           => "Sent. Larkspur Tech Services has your report.",
        SendFailureKind.NotConfigured  => "This copy of the tool can't send email. Your report was saved - please email it to Larkspur Tech Services.",
        SendFailureKind.NoNetwork      => "Couldn't reach the internet. Your report was saved - connect and try again, or email it to Larkspur Tech Services.",
        SendFailureKind.AuthRejected   => "Couldn't send - this copy of the tool is out of date. Please get the latest version from Larkspur Tech Services. Your report was saved.",
        SendFailureKind.TooLarge       => "The report is too large to send automatically. Your report was saved - please email it to Larkspur Tech Services.",
        SendFailureKind.Timeout        => "Sending took too long. Your report was saved - try again, or email it to Larkspur Tech Services.",
        _                              => "Couldn't send the report. Your report was saved - please email it to Larkspur Tech Services.",
    };
}

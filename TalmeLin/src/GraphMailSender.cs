/*
 * Sends an HTML message with attachments through Microsoft Graph and reports the result as a
 * SendOutcome instead of throwing for expected failures. Settings and payload size are checked
 * before any network call. A form post to the tenant's token endpoint then yields an access token,
 * and the prebuilt JSON is posted to the sender mailbox's send endpoint, waiting and repeating
 * while GraphMail.RetryDelay returns a delay. Connection failures and client-side timeouts become
 * failure outcomes, while cancellation by the caller is not caught and reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TalmeLin.Core.Send;

/// <summary>Sends a report by e-mail through Microsoft Graph, using an app-only access token.</summary>
internal sealed partial class GraphMailSender
{
    /// <summary>
    /// One client shared by all sends; a request exceeding the 60-second timeout throws
    /// TaskCanceledException, which the Timeout handler below recognises.
    /// </summary>
    private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

    /// <summary>
    /// Built once, when the type is first used.
    /// </summary>
    private static readonly SendSettings Settings = new SendSettings(
        SendSettingsSource.TenantId(),
        SendSettingsSource.ClientId(),
        SendSettingsSource.ClientSecret(),
        SendSettingsSource.SenderMailbox(),
        SendSettingsSource.Recipient());

    /// <summary>Fetches a token, then posts the message, waiting and retrying while the service asks for it.</summary>
    public static async Task<SendOutcome> SendAsync(string subject, string htmlBody, IReadOnlyList<MailAttachment> attachments, CancellationToken cancellationToken)
    {
        SendSettings settings = CurrentSettings();
        // An unconfigured sender returns here without ever contacting the token endpoint.
        if (!settings.IsConfigured)
        {
            return SendOutcome.Fail(SendFailureKind.NotConfigured, null);
        }

        // The JSON is built once and reused unchanged for every retry attempt.
        string json = GraphMail.BuildSendMailJson(settings.Recipient, subject, htmlBody, attachments);
        // Oversized payloads are rejected before a token is requested, so no network round trip is
        // wasted.
        if (!GraphMail.FitsInOneRequest(json))
        {
            return SendOutcome.Fail(SendFailureKind.TooLarge, null);
        }

        try
        {
            using HttpResponseMessage tokenResponse = await Http.PostAsync(
                GraphMail.TokenEndpoint(settings.TenantId),
                new FormUrlEncodedContent(GraphMail.TokenForm(settings)),
                cancellationToken);
            // The body is read even on failure so the error detail can be passed into the outcome.
            string tokenBody = await tokenResponse.Content.ReadAsStringAsync(cancellationToken);
            if (!tokenResponse.IsSuccessStatusCode)
            {
                return SendOutcome.FromTokenStatus((int)tokenResponse.StatusCode, ErrorDetail(tokenBody));
            }

            // A null token means the success response could not be read, which is reported
            // separately from HTTP failures.
            string? accessToken = GraphMail.ReadAccessToken(tokenBody);
            if (accessToken == null)
            {
                return SendOutcome.Fail(SendFailureKind.InvalidTokenResponse, "UnreadableString1");
            }

            // No upper bound here: the loop ends only when RetryDelay returns null for the status
            // and attempt number, or when an exception or cancellation occurs.
            for (int attempt = 1; ; attempt++)
            {
                using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, GraphMail.SendMailEndpoint(settings.SenderMailbox))
                {
                    Content = new StringContent(json, Encoding.UTF8, "UnreadableString2"),
                };
                // A new request is built on each pass because HttpClient does not allow one
                // request message to be sent twice.
                request.Headers.Authorization = new AuthenticationHeaderValue("UnreadableString3", accessToken);
                using HttpResponseMessage response = await Http.SendAsync(request, cancellationToken);
                int status = (int)response.StatusCode;
                // RetryAfter.Delta is null when the header is absent or carries a date rather than
                // a duration.
                TimeSpan? delay = GraphMail.RetryDelay(status, response.Headers.RetryAfter?.Delta, attempt);
                if (delay.HasValue)
                {
                    await Task.Delay(delay.Value, cancellationToken);
                    continue;
                }

                // A 202 Accepted status needs no body read; for any other status, the body
                // supplies error detail.
                string? body = status == 202 ? null : await response.Content.ReadAsStringAsync(cancellationToken);
                return SendOutcome.FromSendMailStatus(status, ErrorDetail(body));
            }
        }
        catch (HttpRequestException exception)
        {
            // Covers DNS and connection failures, where no HTTP status exists.
            return SendOutcome.Fail(SendFailureKind.NoNetwork, exception.Message);
        }
        catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            // The filter leaves cancellation by the caller to propagate, so only the client's own
            // timeout is reported as Timeout.
            return SendOutcome.Fail(SendFailureKind.Timeout, null);
        }
    }
}

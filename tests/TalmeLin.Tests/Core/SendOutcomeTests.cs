/*
 * Pins how HTTP statuses from the sign-in token request and from the mail send call become a
 * SendOutcome with a failure kind, detail text and a user message. MessageFor is checked
 * separately for each failure kind.
 */
using TalmeLin.Core.Send;

namespace TalmeLin.Tests.Core;

public class SendOutcomeTests
{
    /// <summary>
    /// 400 and 401 count as refused credentials and keep the response text as is. 503 is a server
    /// error and 404 a generic token failure, and both are prefixed with the status.
    /// </summary>
    [Theory]
    [InlineData(401, SendFailureKind.AuthRejected, "bad secret")]
    [InlineData(400, SendFailureKind.AuthRejected, "bad secret")]
    [InlineData(503, SendFailureKind.ServerError, "Sign-in service returned HTTP 503. bad secret")]
    [InlineData(404, SendFailureKind.TokenFailed, "Sign-in service returned HTTP 404. bad secret")]
    public void FromTokenStatus_CredentialRefusalsServerErrorsAndTheRest(int status, SendFailureKind kind, string detail)
    {
        var outcome = SendOutcome.FromTokenStatus(status, "bad secret");
        Assert.False(outcome.Sent);
        Assert.Equal(kind, outcome.Failure);
        Assert.Equal(detail, outcome.Detail);
    }

    /// <summary>
    /// Only 202 counts as sent. Even 200 is a rejection with a status detail, while 403 and 413
    /// keep the empty body as their detail.
    /// </summary>
    [Theory]
    [InlineData(202, SendFailureKind.None, null)]
    [InlineData(403, SendFailureKind.AuthRejected, "")]
    [InlineData(413, SendFailureKind.TooLarge, "")]
    [InlineData(200, SendFailureKind.GraphRejected, "Microsoft 365 returned HTTP 200.")]
    public void FromSendMailStatus_OnlyAcceptedCountsAsSent(int status, SendFailureKind kind, string? detail)
    {
        var outcome = SendOutcome.FromSendMailStatus(status, "");
        Assert.Equal(status == 202, outcome.Sent);
        Assert.Equal(kind, outcome.Failure);
        Assert.Equal(detail, outcome.Detail);
        Assert.Equal(SendOutcome.MessageFor(kind), outcome.Message);
    }

    [Fact]
    public void MessageFor_EveryFailureSaysTheReportWasSaved()
    {
        // Each failure message must tell the user that the report was saved.
        foreach (var kind in Enum.GetValues<SendFailureKind>().Where(k => k != SendFailureKind.None))
            Assert.Contains("report was saved", SendOutcome.MessageFor(kind));
    }
}

/*
 * Runs the mail sender against the shared FakeSignIn service. Each test sets the status and body
 * the service will answer, calls the sender, and checks the failure kind and detail it reports.
 * Some tests also check what the sender posted. The collection keeps one FakeSignIn for all its
 * tests, so Requests builds up across tests and the answer set by one test lasts until another
 * changes it.
 */
using TalmeLin.Core.Send;

namespace TalmeLin.Tests.Program;

[Collection(EnvironmentCollection.Name)]
public sealed class SendTests(FakeSignIn signIn)
{
    /// <summary>
    /// Sends one attachment of zero bytes. The default of 16 bytes stays far below the size limit
    /// that the TooLarge test crosses.
    /// </summary>
    private static Task<SendOutcome> Send(int attachmentBytes = 16) =>
        GraphMailSender.SendAsync("subject", "<p>report</p>",
            [new MailAttachment("report.json", "application/json", new byte[attachmentBytes])], CancellationToken.None);

    [Fact]
    public async Task RefusedCredentials_AreAuthRejectedWithTheServiceMessage()
    {
        signIn.Answer(401, """{"error":"invalid_client","error_description":"The secret is wrong."}""");

        var outcome = await Send();

        Assert.Equal(SendFailureKind.AuthRejected, outcome.Failure);
        Assert.Equal("The secret is wrong.", outcome.Detail);
        // Requests still holds the requests from earlier tests, so the last entry is the token
        // request made by this test.
        var (path, form) = signIn.Requests[^1];
        Assert.Equal($"/{FakeSignIn.Tenant}/oauth2/v2.0/token", path);
        Assert.Contains("grant_type=client_credentials", form);
        Assert.Contains($"client_secret={FakeSignIn.ClientSecret}", form);
        // The scope is form-encoded, so ':' becomes %3A and '/' becomes %2F.
        Assert.Contains("scope=https%3A%2F%2Fgraph.microsoft.com%2F.default", form);
    }

    /// <summary>
    /// A JSON body gives its error_description as the detail. A plain-text body is trimmed, so "
    /// not here  " becomes "not here".
    /// </summary>
    [Theory]
    [InlineData(503, """{"error":"temporarily_unavailable","error_description":"Try later."}""", SendFailureKind.ServerError, "Sign-in service returned HTTP 503. Try later.")]
    [InlineData(404, "  not here  ", SendFailureKind.TokenFailed, "Sign-in service returned HTTP 404. not here")]
    public async Task OtherTokenStatuses_AreServerErrorOrTokenFailed(int status, string body, SendFailureKind kind, string detail)
    {
        signIn.Answer(status, body);

        var outcome = await Send();

        Assert.Equal(kind, outcome.Failure);
        Assert.Equal(detail, outcome.Detail);
    }

    /// <summary>
    /// None of these bodies has a usable access_token: the field is missing, blank, or the body is
    /// not JSON. Each is refused even though the status is 200.
    /// </summary>
    [Theory]
    [InlineData("""{"token_type":"Bearer","expires_in":3599}""")]
    [InlineData("""{"access_token":"  "}""")]
    [InlineData("not json")]
    public async Task ATokenAnswerWithoutAToken_IsAnInvalidTokenResponse(string body)
    {
        signIn.Answer(200, body);

        Assert.Equal(SendFailureKind.InvalidTokenResponse, (await Send()).Failure);
    }

    [Fact]
    public async Task AMessageOverTheRequestLimit_IsTooLargeWithoutAnyRequest()
    {
        // If the count is unchanged afterwards, the size was refused before even the sign-in
        // request was made.
        var before = signIn.Requests.Count;

        // 3.2 MB of attachment grows past 4 MB as base64.
        var outcome = await Send(3_200_000);

        Assert.Equal(SendFailureKind.TooLarge, outcome.Failure);
        Assert.Equal(before, signIn.Requests.Count);
    }

    [Fact]
    public async Task NothingListeningAtTheSignInAddress_IsNoNetwork()
    {
        // Responses turn off keep-alive, so once the listener stops nothing answers at the
        // address. The finally block restarts the listener for the tests that follow.
        signIn.Stop();
        try
        {
            var outcome = await Send();
            Assert.Equal(SendFailureKind.NoNetwork, outcome.Failure);
            Assert.NotNull(outcome.Detail);
        }
        finally
        {
            signIn.Start();
        }
    }
}

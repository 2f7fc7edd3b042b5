// STAND-IN: not Microsoft's sign-in service and not Microsoft Graph. A small local server that
// answers the two requests GraphMailSender makes, written from the sender's own calls, so the send
// job can run on a machine that cannot reach those services. It issues random tokens for the one
// client id and secret it is started with, and saves each message it is sent to an outbox folder.
//
//   dotnet run --project stubs/GraphStandIn -- --urls http://127.0.0.1:5099 \
//       --client-id <id> --client-secret <secret> --outbox <folder>
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
// Only the stand-in's own lines: one per request, so the console reads as a request log.
builder.Logging.ClearProviders();
var app = builder.Build();

string clientId = app.Configuration["client-id"] ?? throw new ArgumentException("--client-id is required.");
string clientSecret = app.Configuration["client-secret"] ?? throw new ArgumentException("--client-secret is required.");
string outbox = Directory.CreateDirectory(app.Configuration["outbox"] ?? "outbox").FullName;
var issued = new ConcurrentDictionary<string, DateTimeOffset>();

app.Use(async (context, next) =>
{
    await next();
    Console.WriteLine($"{DateTimeOffset.Now:HH:mm:ss} {context.Request.Method} {context.Request.Path} -> {context.Response.StatusCode}");
});

// The sign-in service's client-credentials grant.
app.MapPost("/{tenant}/oauth2/v2.0/token", async (string tenant, HttpRequest request) =>
{
    if (!request.HasFormContentType)
        return SignInError(400, "invalid_request", "The token request must be a form.");
    var form = await request.ReadFormAsync();
    if (form["grant_type"] != "client_credentials")
        return SignInError(400, "unsupported_grant_type", "Only the client_credentials grant is served.");
    if (form["client_id"] != clientId || form["client_secret"] != clientSecret)
        return SignInError(401, "invalid_client", "The client id or secret is not the one this stand-in was started with.");

    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    issued[token] = DateTimeOffset.UtcNow;
    Console.WriteLine($"issued a token for tenant {tenant}, scope {form["scope"]}: {token}");
    return Results.Json(new { token_type = "Bearer", expires_in = 3599, access_token = token });
});

// Graph's sendMail: needs a token issued above; the message is saved to the outbox.
app.MapPost("/v1.0/users/{mailbox}/sendMail", async (string mailbox, HttpRequest request) =>
{
    // The scheme word is the sender's own; the token after it is what is checked.
    var parts = request.Headers.Authorization.ToString().Split(' ', 2);
    if (parts.Length != 2 || !issued.ContainsKey(parts[1]))
        return GraphError(401, "InvalidAuthenticationToken", "The access token was not issued by this stand-in.");

    JsonDocument message;
    try
    {
        message = await JsonDocument.ParseAsync(request.Body);
    }
    catch (JsonException exception)
    {
        return GraphError(400, "ErrorInvalidRequest", "The body is not JSON: " + exception.Message);
    }
    using (message)
    {
        if (message.RootElement.ValueKind != JsonValueKind.Object || !message.RootElement.TryGetProperty("message", out _))
            return GraphError(400, "ErrorInvalidRequest", "The body has no message.");

        var file = Path.Combine(outbox, $"{DateTimeOffset.UtcNow:yyyyMMdd-HHmmss}-{Guid.NewGuid():N}.json");
        await File.WriteAllTextAsync(file, message.RootElement.GetRawText());
        Console.WriteLine($"saved a message from {mailbox} to {file}");
        return Results.StatusCode(202);
    }
});

app.Run();

static IResult SignInError(int status, string error, string description) =>
    Results.Json(new { error, error_description = description }, statusCode: status);

static IResult GraphError(int status, string code, string message) =>
    Results.Json(new { error = new { code, message } }, statusCode: status);

using System.Net;
using System.Net.Sockets;
using System.Text;

namespace TalmeLin.Tests.Program;

/// <summary>
/// The sign-in service the send tests talk to: a loopback listener that answers each request with
/// the status and body the test set, and keeps what it was sent. Creating it writes the send
/// settings that point the sender's sign-in and Graph addresses here.
/// </summary>
public sealed class FakeSignIn : IDisposable
{
    public const string Tenant = "tenant-1";
    public const string ClientSecret = "secret-1";

    private readonly HttpListener listener = new();
    private readonly string settingsFile = Path.Combine(Path.GetTempPath(), $"send-settings-{Guid.NewGuid():N}.json");
    private (int Status, string Body) answer = (401, "{}");

    public FakeSignIn()
    {
        // HttpListener needs a fixed port: take one the system reports free.
        using var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var address = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
        probe.Stop();
        listener.Prefixes.Add(address + "/");
        Start();

        File.WriteAllText(settingsFile, $$"""
            { "tenant_id": "{{Tenant}}", "client_id": "client-1", "client_secret": "{{ClientSecret}}",
              "sender_mailbox": "reports@example.com", "recipient": "desk@example.com",
              "sign_in_base": "{{address}}", "graph_base": "{{address}}" }
            """);
        Environment.SetEnvironmentVariable("TALMELIN_SEND_SETTINGS", settingsFile);
    }

    /// <summary>Every request so far: its path and its body.</summary>
    public List<(string Path, string Body)> Requests { get; } = [];

    public void Answer(int status, string body) => answer = (status, body);

    public void Start()
    {
        listener.Start();
        _ = Serve();
    }

    public void Stop() => listener.Stop();

    private async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception exception) when (exception is HttpListenerException or ObjectDisposedException)
            {
                return;
            }

            using var reader = new StreamReader(context.Request.InputStream);
            Requests.Add((context.Request.Url!.AbsolutePath, await reader.ReadToEndAsync()));
            // No kept-alive connection, so a stopped listener means nothing is listening.
            context.Response.KeepAlive = false;
            context.Response.StatusCode = answer.Status;
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(answer.Body));
            context.Response.Close();
        }
    }

    public void Dispose()
    {
        listener.Close();
        File.Delete(settingsFile);
    }
}

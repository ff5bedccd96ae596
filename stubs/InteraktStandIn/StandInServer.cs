using System.Net;
using System.Text;
using System.Text.Json;

namespace InteraktStandIn;

/// <summary>
/// One message the stand-in accepted, as the client posted it.
/// </summary>
public sealed record AcceptedMessage(
    string Id,
    string Authorization,
    string CountryCode,
    string PhoneNumber,
    string CallbackData,
    string TemplateName,
    string LanguageCode,
    IReadOnlyList<string> BodyValues);

/// <summary>
/// Answers POSTs to /v1/public/message/ on 127.0.0.1 as Interakt does: a missing Basic
/// authorization gives 401, a missing phone number or template name 400 with result false, and
/// an accepted message 201 with result true and a new id.
/// </summary>
public sealed class StandInServer : IDisposable
{
    private readonly HttpListener _listener;
    private readonly List<AcceptedMessage> _messages = new();

    public int Port { get; }

    public string Endpoint => $"http://127.0.0.1:{Port}/v1/public/message/";

    public event Action<AcceptedMessage>? MessageAccepted;

    /// <summary>
    /// A snapshot of the accepted messages in arrival order.
    /// </summary>
    public IReadOnlyList<AcceptedMessage> Messages
    {
        get
        {
            lock (_messages)
                return _messages.ToList();
        }
    }

    private StandInServer(HttpListener listener, int port)
    {
        _listener = listener;
        Port = port;
        _ = Task.Run(ServeAsync);
    }

    /// <summary>
    /// Listens on the given port, or on a free one when the port is 0.
    /// </summary>
    public static StandInServer Start(int port = 0)
    {
        for (var attempt = 0; ; attempt++)
        {
            var candidate = port != 0 ? port : Random.Shared.Next(20000, 60000);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{candidate}/");
            try
            {
                listener.Start();
                return new StandInServer(listener, candidate);
            }
            catch (HttpListenerException) when (port == 0 && attempt < 20)
            {
                listener.Close();
            }
        }
    }

    public void Dispose()
    {
        _listener.Close();
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }

            try
            {
                var (status, body) = await HandleAsync(context.Request);
                var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(body));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
            catch (Exception)
            {
                context.Response.Abort();
            }
        }
    }

    private async Task<(int Status, object Body)> HandleAsync(HttpListenerRequest request)
    {
        if (request.HttpMethod != "POST" || request.Url?.AbsolutePath.TrimEnd('/') != "/v1/public/message")
            return (404, new { result = false, message = "Not found." });

        var authorization = request.Headers["Authorization"] ?? string.Empty;
        if (!authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase) || authorization.Length <= 6)
            return (401, new { result = false, message = "Missing Basic authorization." });

        using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
        JsonDocument document;
        try
        {
            document = JsonDocument.Parse(await reader.ReadToEndAsync());
        }
        catch (JsonException)
        {
            return (400, new { result = false, message = "Body is not JSON." });
        }

        using var _ = document;
        var root = document.RootElement;
        if (root.ValueKind != JsonValueKind.Object)
            return (400, new { result = false, message = "Body is not a JSON object." });

        var phoneNumber = ReadString(root, "phoneNumber");
        var template = root.TryGetProperty("template", out var t) && t.ValueKind == JsonValueKind.Object ? t : default;
        var templateName = template.ValueKind == JsonValueKind.Object ? ReadString(template, "name") : string.Empty;

        if (phoneNumber.Length == 0)
            return (400, new { result = false, message = "phoneNumber is required." });

        if (templateName.Length == 0)
            return (400, new { result = false, message = "template.name is required." });

        var bodyValues = template.TryGetProperty("bodyValues", out var values) && values.ValueKind == JsonValueKind.Array
            ? values.EnumerateArray().Select(v => v.ToString()).ToList()
            : new List<string>();

        var message = new AcceptedMessage(
            Guid.NewGuid().ToString(),
            authorization,
            ReadString(root, "countryCode"),
            phoneNumber,
            ReadString(root, "callbackData"),
            templateName,
            ReadString(template, "languageCode"),
            bodyValues);

        lock (_messages)
            _messages.Add(message);
        MessageAccepted?.Invoke(message);

        return (201, new { result = true, message = "Message created successfully", id = message.Id });
    }

    private static string ReadString(JsonElement element, string name)
    {
        return element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()!.Trim()
            : string.Empty;
    }
}

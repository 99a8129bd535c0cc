// Stand-in for the outside services the calendar parts reach (Office 365 and Google). It is a
// loopback HTTPS proxy: it accepts CONNECT, terminates TLS with a certificate from its own CA, and
// answers only the requests the parts send, from a JSON data file, filtered by the request. It
// never forwards anything anywhere.
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;

namespace Services;

public sealed class ServiceStandIn : IDisposable
{
    private readonly TcpListener _listener;
    private readonly JsonObject _data;
    private readonly Dictionary<string, X509Certificate2> _certificates = new();

    public ServiceStandIn(string dataFile, int port = 0)
    {
        _data = JsonNode.Parse(File.ReadAllText(dataFile))!.AsObject();
        using var key = RSA.Create(2048);
        var request = new CertificateRequest($"CN={AuthorityName} {Guid.NewGuid():N}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true));
        Authority = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        _ = AcceptLoop();
    }

    private const string AuthorityName = "Loopback service stand-in CA";

    public X509Certificate2 Authority { get; }

    public Uri ProxyUri => new($"http://127.0.0.1:{((IPEndPoint)_listener.LocalEndpoint).Port}");

    /// <summary>Points every HttpClient of this process at the stand-in and trusts its CA.</summary>
    public void UseInProcess()
    {
        using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        foreach (var earlier in store.Certificates.Where(c => c.Subject.StartsWith("CN=" + AuthorityName)))
            store.Remove(earlier);
        store.Add(X509CertificateLoader.LoadCertificate(Authority.RawData));
        HttpClient.DefaultProxy = new WebProxy(ProxyUri);
    }

    public void Dispose() => _listener.Stop();

    private async Task AcceptLoop()
    {
        while (true)
        {
            TcpClient client;
            try { client = await _listener.AcceptTcpClientAsync(); }
            catch (ObjectDisposedException) { return; }
            catch (SocketException) { return; }
            _ = Task.Run(() => Serve(client));
        }
    }

    private async Task Serve(TcpClient client)
    {
        using var _ = client;
        try
        {
            var network = client.GetStream();
            var connect = await ReadHead(network);
            var target = connect?.Split(' ')[1];
            if (connect == null || !connect.StartsWith("CONNECT ") || target == null)
            {
                await network.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 405 Method Not Allowed\r\nContent-Length: 0\r\n\r\n"));
                return;
            }
            await network.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
            var host = target.Split(':')[0];
            using var tls = new SslStream(network);
            await tls.AuthenticateAsServerAsync(CertificateFor(host));
            while (await ReadHead(tls) is { } head)
            {
                var lines = head.Split("\r\n");
                var headers = lines.Skip(1).Select(l => l.Split(':', 2)).Where(p => p.Length == 2)
                                   .ToDictionary(p => p[0].Trim().ToLowerInvariant(), p => p[1].Trim());
                // The body is read only by Content-Length, so a chunked request body is not
                // decoded, unlike a full HTTP/1.1 server.
                var body = new byte[int.Parse(headers.GetValueOrDefault("content-length", "0"))];
                await tls.ReadExactlyAsync(body);
                var parts = lines[0].Split(' ');
                var (status, json) = Answer(new Request(parts[0], host, new Uri("https://" + host + parts[1]), headers, Encoding.UTF8.GetString(body)));
                var payload = Encoding.UTF8.GetBytes(json);
                await tls.WriteAsync(Encoding.ASCII.GetBytes(
                    $"HTTP/1.1 {(int)status} {status}\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: {payload.Length}\r\n\r\n"));
                await tls.WriteAsync(payload);
            }
        }
        catch (Exception e) when (e is IOException or System.Security.Authentication.AuthenticationException or SocketException)
        {
            // the client went away or refused the certificate: that connection ends
        }
    }

    private static async Task<string?> ReadHead(Stream stream)
    {
        var head = new List<byte>();
        var one = new byte[1];
        while (await stream.ReadAsync(one) == 1)
        {
            head.Add(one[0]);
            if (head.Count >= 4 && head[^1] == '\n' && head[^2] == '\r' && head[^3] == '\n' && head[^4] == '\r')
                return Encoding.ASCII.GetString(head.ToArray(), 0, head.Count - 4);
        }
        return null;
    }

    private X509Certificate2 CertificateFor(string host)
    {
        lock (_certificates)
        {
            if (_certificates.TryGetValue(host, out var known))
                return known;
            using var key = RSA.Create(2048);
            var request = new CertificateRequest($"CN={host}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName(host);
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new("1.3.6.1.5.5.7.3.1") }, false));
            var serial = RandomNumberGenerator.GetBytes(16);
            using var issued = request.Create(Authority, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddMonths(6), serial);
            return _certificates[host] = issued.CopyWithPrivateKey(key);
        }
    }

    public record Request(string Method, string Host, Uri Uri, Dictionary<string, string> Headers, string Body)
    {
        public string Query(string name) => System.Web.HttpUtility.ParseQueryString(Uri.Query)[name];

        public string Bearer => Headers.GetValueOrDefault("authorization", "") is var a && a.StartsWith("Bearer ") ? a[7..] : null;
    }

    private (HttpStatusCode, string) Answer(Request request)
    {
        if (request.Host == "outlook.office365.com" && request.Uri.AbsolutePath == "/api/v1.0/me/calendarview")
            return Office365CalendarView(request);
        if (request.Host == "oauth2.googleapis.com" && request.Uri.AbsolutePath == "/token")
            return GoogleToken(request);
        if (request.Host == "www.googleapis.com" && request.Uri.AbsolutePath.StartsWith("/calendar/v3/"))
            return request.Bearer == (string)_data["google"]!["accessToken"]!
                ? GoogleCalendar(request.Uri.AbsolutePath["/calendar/v3/".Length..].Split('/').Select(Uri.UnescapeDataString).ToArray(), request)
                : Error(HttpStatusCode.Unauthorized, 401, "Invalid Credentials");
        return Error(HttpStatusCode.NotFound, "NotFound", $"The stand-in does not serve {request.Method} {request.Uri}.");
    }

    private (HttpStatusCode, string) Office365CalendarView(Request request)
    {
        var office = _data["office365"]!;
        if (request.Bearer != (string)office["accessToken"]!)
            return Error(HttpStatusCode.Unauthorized, "InvalidAuthenticationToken", "Access token is invalid.");
        // The real calendar view answers in pages continued by a nextLink, but this stub reads
        // only the two bounds and returns every overlapping event in one response.
        var from = DateTime.Parse(request.Query("startdatetime"));
        var to = DateTime.Parse(request.Query("enddatetime"));
        var events = office["events"]!.AsArray()
            .Where(e => Overlaps(Time(e!["start"]), Time(e!["end"]), from, to))
            .OrderBy(e => Time(e!["start"]))
            .Select(e => e!.DeepClone());
        return (HttpStatusCode.OK, new JsonObject { ["value"] = new JsonArray(events.ToArray()) }.ToJsonString());

        static DateTime Time(JsonNode? node) => DateTime.Parse((string)node!["dateTime"]!);
    }

    /// <summary>A refresh token of the data file gets its access token.</summary>
    private (HttpStatusCode, string) GoogleToken(Request request)
    {
        var google = _data["google"]!;
        var form = System.Web.HttpUtility.ParseQueryString(request.Body);
        // Google's token endpoint also checks the client id and secret, but this stub checks only
        // the grant type and refresh token, and it answers every time with the same access token
        // from the data file.
        if (form["grant_type"] != "refresh_token" || form["refresh_token"] != (string)google["refreshToken"]!)
            return (HttpStatusCode.BadRequest, new JsonObject { ["error"] = "invalid_grant", ["error_description"] = "Bad Request" }.ToJsonString());
        return (HttpStatusCode.OK, new JsonObject
        {
            ["access_token"] = (string)google["accessToken"]!,
            ["expires_in"] = 3600,
            ["token_type"] = "Bearer"
        }.ToJsonString());
    }

    /// <summary>The colour palette, the calendar list, and a calendar's events that overlap timeMin..timeMax.</summary>
    private (HttpStatusCode, string) GoogleCalendar(string[] path, Request request)
    {
        var google = _data["google"]!;
        var calendars = google["calendars"]!.AsArray();
        switch (path)
        {
            case ["colors"]:
                return (HttpStatusCode.OK, new JsonObject { ["kind"] = "calendar#colors", ["calendar"] = google["colors"]!.DeepClone(), ["event"] = new JsonObject() }.ToJsonString());
            case ["users", "me", "calendarList"]:
                var items = calendars.Select(c =>
                {
                    var entry = c!.DeepClone().AsObject();
                    entry.Remove("events");
                    return (JsonNode)entry;
                });
                return (HttpStatusCode.OK, new JsonObject { ["kind"] = "calendar#calendarList", ["items"] = new JsonArray(items.ToArray()) }.ToJsonString());
            case ["calendars", var id, "events"] when calendars.FirstOrDefault(c => (string)c!["id"]! == id) is { } calendar:
                // Only timeMin and timeMax are read; other parameters such as singleEvents,
                // orderBy or pageToken are ignored. Events come back as stored, sorted by start,
                // in one page, whereas Google pages them and expands recurring events only when
                // singleEvents is set.
                var from = DateTimeOffset.Parse(request.Query("timeMin")).UtcDateTime;
                var to = DateTimeOffset.Parse(request.Query("timeMax")).UtcDateTime;
                var events = calendar["events"]!.AsArray()
                    .Where(e => Overlaps(Time(e!["start"]!), Time(e!["end"]!), from, to))
                    .OrderBy(e => Time(e!["start"]!))
                    .Select(e => e!.DeepClone());
                return (HttpStatusCode.OK, new JsonObject { ["kind"] = "calendar#events", ["items"] = new JsonArray(events.ToArray()) }.ToJsonString());
            default:
                return Error(HttpStatusCode.NotFound, 404, "Not Found");
        }

        static DateTime Time(JsonNode time) =>
            time["dateTime"] is { } dateTime ? DateTimeOffset.Parse((string)dateTime!).UtcDateTime : DateTime.Parse((string)time["date"]!);
    }

    /// <summary>An event is in a range when it overlaps it; one of no length when it starts in it.</summary>
    private static bool Overlaps(DateTime start, DateTime end, DateTime from, DateTime to) =>
        start < to && (end > from || start >= from);

    private static (HttpStatusCode, string) Error(HttpStatusCode status, JsonNode code, string message) =>
        (status, new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } }.ToJsonString());
}

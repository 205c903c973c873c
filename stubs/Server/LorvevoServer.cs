// Stands in for the Lorvevo backend: start-up, routing, sessions and errors of the local replacement server.
// Run: dotnet run --project stubs/Server -- --port 5080 --data ./server-data   (listens on 127.0.0.1 only)
using System.Text;
using Lorvevo.Models.Rest;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Lorvevo.Server;

public sealed class LorvevoServer : IDisposable
{
    readonly WebApplication _app;
    public string BaseUrl { get; }
    public string DataDir { get; }
    public string OutboxPath => Path.Combine(DataDir, "outbox.jsonl");

    LorvevoServer(WebApplication app, string baseUrl, string dataDir) { _app = app; BaseUrl = baseUrl; DataDir = dataDir; }

    /// <summary>Starts the server on 127.0.0.1:port (0 = any free port); sessions idle longer than sessionLifetime expire (default 30 days).</summary>
    public static LorvevoServer Start(int port, string dataDir, TimeSpan? sessionLifetime = null)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = 64L * 1024 * 1024);
        var app = builder.Build();
        var api = new Api(new Store(dataDir), sessionLifetime ?? TimeSpan.FromDays(30));
        api.Map(app);
        app.StartAsync().GetAwaiter().GetResult();
        string url = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        return new LorvevoServer(app, url.TrimEnd('/'), Path.GetFullPath(dataDir));
    }

    public void Stop() => _app.StopAsync().GetAwaiter().GetResult();

    public void Dispose()
    {
        Stop();
        ((IAsyncDisposable)_app).DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    public static int Main(string[] args)
    {
        int port = 5080;
        string data = "server-data";
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--port") port = int.Parse(args[++i]);
            else if (args[i] == "--data") data = args[++i];
        }
        using var server = Start(port, data);
        Console.WriteLine($"Lorvevo stand-in server on {server.BaseUrl}, data in {server.DataDir}. Ctrl+C to stop.");
        server._app.WaitForShutdown();
        return 0;
    }
}

public class ApiError : Exception
{
    public int Status, Code;
    public bool ShowToUser;
    public ApiError(int status, int code, string message, bool showToUser = true) : base(message) { Status = status; Code = code; ShowToUser = showToUser; }
}

/// <summary>One request: its body, route values and the session it came with.</summary>
public sealed class Call
{
    public HttpContext Http;
    public byte[] Raw;
    public SessionRec Session;
    public UserRec Owner;      // owner of the space the session is in
    public ContactRec Guest;   // the contact a guest session stands for, null for the owner
    public bool IsGuest => Guest != null;
    public string Body => Encoding.UTF8.GetString(Raw);
    public string R(string key) => Http.GetRouteValue(key)?.ToString();
    public string Q(string key) => Http.Request.Query[key].FirstOrDefault();
    public int QInt(string key, int def) => int.TryParse(Q(key), out int v) ? v : def;
    public string Base => $"{Http.Request.Scheme}://{Http.Request.Host}";
    public T Json<T>() where T : class =>
        (Raw.Length == 0 ? null : JsonConvert.DeserializeObject<T>(Body)) ?? throw new ApiError(400, 81, "missing body");
}

public partial class Api
{
    public const string SessionHeader = "X-Lorvevo-Session";
    readonly Store S;
    readonly TimeSpan _lifetime;
    Db Db => S.Db;

    public Api(Store store, TimeSpan lifetime) { S = store; _lifetime = lifetime; }

    public static IResult Json(object o, int status = 200) =>
        Results.Text(JsonConvert.SerializeObject(o), "application/json", Encoding.UTF8, status);

    public static IResult NoContent() => Results.StatusCode(204);

    static ApiError Err(int status, int code, string internalMessage = null) => new(status, code, internalMessage ?? $"error {code}");
    static ApiError NotFound(int code) => Err(404, code);
    static ApiError Forbidden() => Err(403, 663, "insufficient rights");

    public void Map(WebApplication app)
    {
        MapAccount(app);
        MapSpace(app);
        MapFiles(app);
        MapContacts(app);
    }

    /// <summary>Registers a route; the handler runs under the store lock with the caller's session checked (unless anonymous).</summary>
    void Route(WebApplication app, string verb, string pattern, Func<Call, IResult> handler, bool anonymous = false)
    {
        app.MapMethods("/api/v1/" + pattern, new[] { verb }, async (HttpContext http) =>
        {
            using var ms = new MemoryStream();
            await http.Request.Body.CopyToAsync(ms);
            var call = new Call { Http = http, Raw = ms.ToArray() };
            try
            {
                lock (S.Lock)
                {
                    if (!anonymous) Authenticate(call, http.Request.Headers[SessionHeader].FirstOrDefault() ?? call.Q("sessionid"));
                    return handler(call);
                }
            }
            catch (ApiError e)
            {
                string text = e.ShowToUser ? Lorvevo.Core.Resources.Errors.ResourceManager.GetString("error_" + e.Code) : null;
                return Json(new ReponseError { Error = new ErrorContent { InternalCode = e.Code, EndUserMessage = text, InternalMessage = e.Message } }, e.Status);
            }
            catch (JsonException e)
            {
                return Json(new ReponseError { Error = new ErrorContent { InternalCode = 81, InternalMessage = e.Message } }, 400);
            }
        });
    }

    void Authenticate(Call c, string sessionId)
    {
        var s = FindSession(sessionId) ?? throw new ApiError(401, 609, "session missing or expired");
        s.LastUsed = Store.Now();
        c.Session = s;
        c.Owner = Db.Users.First(u => u.Id == s.UserId);
        c.Guest = s.ContactId == null ? null : Db.Contacts.First(x => x.Id == s.ContactId);
    }

    SessionRec FindSession(string sessionId)
    {
        if (string.IsNullOrEmpty(sessionId)) return null;
        var s = Db.Sessions.FirstOrDefault(x => x.Id == sessionId);
        if (s == null) return null;
        if (DateTimeOffset.FromUnixTimeSeconds(s.LastUsed) + _lifetime < DateTimeOffset.UtcNow
            || !Db.Users.Any(u => u.Id == s.UserId) || (s.ContactId != null && !Db.Contacts.Any(x => x.Id == s.ContactId)))
        {
            Db.Sessions.Remove(s);
            S.Save();
            return null;
        }
        return s;
    }

    SessionRec NewSession(UserRec owner, ContactRec guest)
    {
        var s = new SessionRec { Id = Store.NewId(), UserId = owner.Id, ContactId = guest?.Id, Created = Store.Now(), LastUsed = Store.Now() };
        Db.Sessions.Add(s);
        return s;
    }

    static void OwnerOnly(Call c)
    {
        if (c.IsGuest) throw Forbidden();
    }

    static bool IsRoot(string id) => string.IsNullOrEmpty(id) || id == "-1" || id == "root";

    static ListOf<T> Page<T>(IEnumerable<T> all, int offset, int limit)
    {
        var list = all.ToList();
        offset = Math.Max(0, offset);
        var page = (limit < 0 ? list.Skip(offset) : list.Skip(offset).Take(limit)).ToList();
        int lim = limit < 0 ? list.Count : limit;
        PageNavigation Nav(int o) => new() { Offset = o, Limit = lim };
        return new ListOf<T>
        {
            Offset = offset, Limit = lim, TotalCount = list.Count, PageCount = page.Count, List = page,
            First = Nav(0),
            Last = Nav(lim > 0 && list.Count > 0 ? (list.Count - 1) / lim * lim : 0),
            Prev = offset > 0 ? Nav(Math.Max(0, offset - lim)) : null,
            Next = offset + page.Count < list.Count ? Nav(offset + page.Count) : null,
        };
    }

    static IEnumerable<T> Sort<T>(IEnumerable<T> items, string sort, string direction, Func<T, string> name, Func<T, long> date, Func<T, long> custom)
    {
        bool desc = string.Equals(direction, "descending", StringComparison.OrdinalIgnoreCase);
        switch ((sort ?? "").ToLowerInvariant())
        {
            case "name":
                return desc ? items.OrderByDescending(name, StringComparer.OrdinalIgnoreCase) : items.OrderBy(name, StringComparer.OrdinalIgnoreCase);
            case "custom":
            case "":
                return desc ? items.OrderByDescending(custom) : items.OrderBy(custom);
            default:
                return desc ? items.OrderByDescending(date) : items.OrderBy(date);
        }
    }
}

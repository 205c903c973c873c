using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Lorvevo.Core.Resources;
using Lorvevo.Server;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lorvevo.Tests;

/// <summary>The server stand-in that a group of job tests shares, started on 127.0.0.1 with its data (and the phones the
/// tests start) in a temporary folder; the API calls with which the fixtures set up their spaces.</summary>
public abstract class JobsServerFixture : IDisposable
{
    private readonly HttpClient _http = new HttpClient();

    public string Dir { get; }
    public LorvevoServer Server { get; }

    protected JobsServerFixture(string name)
    {
        // The GUID keeps fixtures of different collections or runs out of each other's folders.
        Dir = Path.Combine(Path.GetTempPath(), "lorvevo-" + name + "-" + Guid.NewGuid().ToString("N"));
        // Port 0 is passed here, and callers always take the address from Server.BaseUrl.
        Server = LorvevoServer.Start(0, Path.Combine(Dir, "server"));
    }

    /// <summary>One call of the server's API, which must succeed; returns its JSON answer (null when empty).</summary>
    public JObject Send(HttpMethod method, string path, object body, string sid = null)
    {
        var request = new HttpRequestMessage(method, $"{Server.BaseUrl}/api/v1/{path}");
        // The body goes through JObject, so an anonymous object's property names become the JSON
        // keys as written.
        if (body != null) request.Content = new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json");
        if (sid != null) request.Headers.Add("X-Lorvevo-Session", sid);
        // Check asserts success, so a failed set-up call fails the test at this point, with the
        // answer's text in the message.
        return Check(_http.Send(request), path);
    }

    /// <summary>Registers a member and signs them in through the API; returns the session id.</summary>
    public string Register(string email, string password)
    {
        Send(HttpMethod.Post, "auth/register", new { email, password, newsletter = false, langCode = "en" });
        // Registering gives no session. The login answer holds the session id.
        return (string)Send(HttpMethod.Post, "auth/login", new { login = email, password })["sessionid"];
    }

    /// <summary>The commands with which a member signs in on a new phone, past the onboarding, and answers the first-use
    /// backup screen with <paramref name="firstUse"/> (Skip unless given).</summary>
    public static string SignIn(string email, string password, string firstUse = null) => $@"swipe left
        swipe left
        tap {CommonStrings.on_boarding_got_it}
        tap {CommonStrings.login_sign_in}
        tap {CommonStrings.login_my_account}
        type {CommonStrings.login_email} = {email}
        type {CommonStrings.login_password} = {password}
        tap {CommonStrings.login_sign_in}
        {firstUse ?? "tap " + CommonStrings.sync_settings_skip}
        ";

    /// <summary>Uploads a file in one chunk and saves it into the album; returns the file's id.</summary>
    public string Upload(string sid, string album, string name, byte[] content)
    {
        var init = Send(HttpMethod.Post, $"uploads?albumid={album}&filename={name}&size={content.Length}", null, sid);
        var put = new HttpRequestMessage(HttpMethod.Put, (string)init["serviceURLForUpload"]) { Content = new ByteArrayContent(content) };
        // The whole file is sent as one range. For 317 bytes this is "bytes 0-316/317".
        put.Content.Headers.ContentRange = new ContentRangeHeaderValue(0, content.Length - 1, content.Length);
        put.Headers.Add("X-Lorvevo-Session", sid);
        // This id is the upload's id and goes into the album call as uploadid. The stored file's
        // id comes back from that call.
        string fileId = (string)Check(_http.Send(put), "upload")["fileid"];
        return (string)Send(HttpMethod.Post, $"albums/{album}/files", new { uploadid = fileId, filename = name, synchronous = true }, sid)["fileid"];
    }

    private static JObject Check(HttpResponseMessage response, string what)
    {
        // The body is read before the assert so that its text appears in the failure message.
        string text = response.Content.ReadAsStringAsync().Result;
        Assert.True(response.IsSuccessStatusCode, what + ": " + response.StatusCode + " " + text);
        // An empty answer gives null, so callers that index the result need a call that answers
        // with a body.
        return text.Length == 0 ? null : JObject.Parse(text);
    }

    public void Dispose()
    {
        Server.Dispose();
        // An IOException while deleting is ignored, so the folder can remain, but disposal does
        // not fail.
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}

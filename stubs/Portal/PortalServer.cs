// Stand-in for the game's web portal, sign-in and video-info services, which can't be had here: a
// small HTTP server on 127.0.0.1 that answers from the data folder it is given and what it is sent.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

public sealed class PortalServer : IDisposable
{
    class Token { public string username, id; }

    readonly string data;
    readonly HttpListener listener = new HttpListener();
    readonly ConcurrentDictionary<string, Token> tokens = new ConcurrentDictionary<string, Token>();
    int nextId = 1000;

    public PortalServer(string dataFolder, int port)
    {
        data = dataFolder;
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Task.Run(Serve);
    }

    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
        string folder = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "portal-data");
        using var server = new PortalServer(folder, port);
        Console.WriteLine("Portal on http://127.0.0.1:" + port + "/ serving " + folder + "; run the example with UNITY_WEB_REDIRECT=http://127.0.0.1:" + port);
        Task.Delay(-1).Wait();
    }

    async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); }
            catch (Exception) { return; }
            try { Answer(context); }
            catch (Exception e) { Reply(context, 500, "text/plain", e.Message); }
        }
    }

    void Answer(HttpListenerContext context)
    {
        var request = context.Request;
        string path = request.Url.AbsolutePath;
        var form = request.HasEntityBody ? System.Web.HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd()) : new System.Collections.Specialized.NameValueCollection();
        string c = form["c"] ?? "", p = form["p"] ?? "";
        switch (path)
        {
            case "/api/getSettings.php":
                Reply(context, 200, "application/json", File.ReadAllText(Path.Combine(data, "settings.json")));
                return;
            case "/api/requestToken.php":
                if (!Regex.IsMatch(c, "^[0-9]+$") || !Regex.IsMatch(p, "^[0-9a-f]{64}$")) { Json(context, new { result = "2", data = "invalid request" }); return; }
                string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
                tokens[token] = new Token();
                Json(context, new { result = "0", data = token });
                return;
            case "/api/auth.php":
                string t = request.QueryString["token"] ?? "", name = request.QueryString["name"];
                if (!tokens.TryGetValue(t, out var entry)) { Reply(context, 404, "text/html", "<p>Unknown token.</p>"); return; }
                if (string.IsNullOrWhiteSpace(name))
                {
                    Reply(context, 200, "text/html", "<form method=\"get\"><input type=\"hidden\" name=\"token\" value=\"" + t + "\">Name: <input name=\"name\"><button>Sign in</button></form>");
                    return;
                }
                lock (entry) { entry.username ??= name.Trim(); entry.id ??= (nextId++).ToString(); }
                Reply(context, 200, "text/html", "<p>Signed in as " + WebUtility.HtmlEncode(entry.username) + ". You can go back to the game.</p>");
                return;
            case "/api/checkToken.php":
                if (!tokens.TryGetValue(p, out var check)) Json(context, new { result = "2", data = "unknown token" });
                else if (check.username == null) Json(context, new { result = "1", data = "pending" });
                else Json(context, new { result = "0", username = check.username, id = check.id });
                return;
            case "/api/info":
                Info(context, request.QueryString["url"] ?? "");
                return;
        }
        const string clientData = "/gameclient/clientdata/";
        string file = Path.GetFullPath(Path.Combine(data, "clientdata", path.StartsWith(clientData) ? path.Substring(clientData.Length) : "-"));
        if (file.StartsWith(Path.GetFullPath(data)) && File.Exists(file)) Reply(context, 200, "application/octet-stream", File.ReadAllBytes(file));
        else Reply(context, 404, "text/plain", "Not found");
    }

    // Video info: the channel named at the end of the URL, from the channel list.
    void Info(HttpListenerContext context, string url)
    {
        string channel = url.TrimEnd('/').Split('/').Last();
        using var list = JsonDocument.Parse(File.ReadAllText(Path.Combine(data, "channels.json")));
        if (!list.RootElement.TryGetProperty(channel, out var info)) { Reply(context, 404, "application/json", "{\"error\":\"no video found\"}"); return; }
        Reply(context, 200, "application/json", "{\"videos\":[" + info.GetRawText() + "]}");
    }

    static void Json(HttpListenerContext context, object value) => Reply(context, 200, "application/json", JsonSerializer.Serialize(value));

    static void Reply(HttpListenerContext context, int status, string type, string body) => Reply(context, status, type, Encoding.UTF8.GetBytes(body));

    static void Reply(HttpListenerContext context, int status, string type, byte[] body)
    {
        context.Response.StatusCode = status;
        context.Response.ContentType = type;
        context.Response.OutputStream.Write(body);
        context.Response.Close();
    }

    public void Dispose() => listener.Close();
}

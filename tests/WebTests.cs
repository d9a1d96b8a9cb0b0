/*
 * Integration tests drive the Login and world scenes against a local portal server, checking that
 * portal settings land in PlayerPrefs, that SceneID sign-in waits for a browser visit, and that
 * stream, slide and flag downloads retry and fall back. The constructor copies the bundled
 * portal-data folder into a per-test temp directory, and the server serves from that directory, so
 * EditSettings and direct file writes change what the game fetches without touching the bundled
 * files. UNITY_WEB_REDIRECT is set to the server's address, and console output is captured so
 * tests can read and count log lines. Dispose undoes these steps.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Photon.Pun;
using TMPro;
using UnityEngine;
using Xunit;

// Each test talks to a portal stand-in of its own on a free loopback port.
public class WebTests : World
{
    /// <summary>
    /// The "N" format gives 32 hex digits with no dashes, so each test instance gets its own folder
    /// name.
    /// </summary>
    readonly string data = Path.Combine(Path.GetTempPath(), "portal-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Fixed once in the constructor, so a server recreated later binds the same address the game
    /// already uses.
    /// </summary>
    readonly int port;
    /// <summary>
    /// Not readonly, because one test replaces the server partway through.
    /// </summary>
    PortalServer portal;
    readonly StringWriter log = new StringWriter();
    /// <summary>
    /// Holds the original writer so Dispose can put it back after the capture into log.
    /// </summary>
    readonly TextWriter console = Console.Out;

    public WebTests()
    {
        // Walks every file at any depth under portal-data and copies it, keeping its path relative
        // to that folder.
        foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "portal-data"), "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(data, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "portal-data"), file));
            // File.Copy does not create folders, so each target's folder is made first.
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        // Port 0 lets the OS pick a free loopback port; the listener is stopped so PortalServer
        // can bind that port.
        var free = new TcpListener(System.Net.IPAddress.Loopback, 0);
        free.Start();
        port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        portal = new PortalServer(data, port);
        Environment.SetEnvironmentVariable("UNITY_WEB_REDIRECT", "http://127.0.0.1:" + port);
        // Redirected last, so everything the game prints from here on lands in log.
        Console.SetOut(log);
    }

    public override void Dispose()
    {
        // Restored first, so output from the steps below no longer goes into log.
        Console.SetOut(console);
        // The server is stopped before its data folder is deleted.
        portal.Dispose();
        Environment.SetEnvironmentVariable("UNITY_WEB_REDIRECT", null);
        Directory.Delete(data, true);
        base.Dispose();
    }

    /// <summary>
    /// A plain text Replace on settings.json. If `from` is absent, the file is rewritten unchanged
    /// and no error is raised.
    /// </summary>
    void EditSettings(string from, string to) =>
        File.WriteAllText(Path.Combine(data, "settings.json"), File.ReadAllText(Path.Combine(data, "settings.json")).Replace(from, to));

    static string Notification() => Find("NotificationText").GetComponent<TextMeshProUGUI>().text;

    [Fact]
    public void J1_ServerSettingsLandInPlayerPrefsThenTheSceneIdPanel()
    {
        Load("Login", usePortal: true);
        Host.Frames(2);
        // Comparing tuples checks all five values in one assertion.
        Assert.Equal(("World", "eu", 20, 1, 2), (PlayerPrefs.GetString("level"), PlayerPrefs.GetString("region"), PlayerPrefs.GetInt("maxNrOfPlayers"), PlayerPrefs.GetInt("streamEnabled"), PlayerPrefs.GetInt("slideCount")));
        Assert.Equal("Welcome from the portal!", PlayerPrefs.GetString("messageOfTheDay"));
        Assert.Equal("https://www.game-portal.example/gameclient/clientdata/beamslides/slide1.png", PlayerPrefs.GetString("slide_1"));
        Assert.Equal("https://www.game-portal.example/gameclient/clientdata/boozedrome/flag.png", PlayerPrefs.GetString("boozedrome"));
        Assert.True(Find("LoginToSceneID").activeSelf);
    }

    [Fact]
    public void J1_SettingsWithoutALevelAreRetriedThenAConnectionError()
    {
        // Removes the whole level entry, including its trailing comma, so the JSON stays well
        // formed.
        EditSettings("\"level\": \"World\",", "");
        Load("Login", usePortal: true);
        // After 19 seconds the login still shows Loading. Two seconds later the error shows, and
        // by then the failure has been logged 11 times.
        Host.Seconds(19f);
        Assert.True(Find("Loading").activeSelf);
        Host.Seconds(2f);
        Assert.Equal("Connection Error, check your internet", Notification());
        Assert.Equal(11, Regex.Matches(log.ToString(), "Could not load settings from server").Count);
    }

    string SignIn()
    {
        Load("Login", usePortal: true);
        Host.Frames(2);
        Click("SignIn");
        // Takes the first OpenURL the game logged, up to the next whitespace.
        var url = Regex.Match(log.ToString(), @"OpenURL: (\S+)").Groups[1].Value;
        // The address starts with the loopback server, so the redirect was applied to the sign-in
        // link.
        Assert.StartsWith("http://127.0.0.1:" + port + "/api/auth.php?token=", url);
        return url;
    }

    [Fact]
    public void J2_SceneIdSignInWaitsForTheBrowserThenKeepsNameAndId()
    {
        var url = SignIn();
        // With no browser visit yet, sign-in stays on Loading and logs that the SceneID is
        // pending.
        Host.Seconds(4f);
        Assert.True(Find("Loading").activeSelf);
        Assert.Contains("sceneID Pending", log.ToString());
        using (var browser = new HttpClient())
            Assert.Contains("Signed in as Alice", browser.GetStringAsync(url + "&name=Alice").Result);
        // Gives the game time to see that the token was confirmed.
        Host.Seconds(2.1f);
        Assert.True(Find("ChooseWorld").activeSelf);
        Assert.Equal("Alice", PlayerPrefs.GetString("username"));
        Assert.Matches("^[0-9]+$", PlayerPrefs.GetString("userID"));
        Assert.Equal(("Alice", PlayerPrefs.GetString("userID")), (PhotonNetwork.NickName, PhotonNetwork.AuthValues.UserId));
    }

    [Fact]
    public void J2_ASecondSignInOnTheSameComponentSendsOnlyItsOwnToken()
    {
        var first = SignIn();
        using var browser = new HttpClient();
        browser.GetStringAsync(first + "&name=Alice").Wait();
        Host.Seconds(2.1f);
        // Calls the same component again, rather than reloading the scene.
        Find<SceneAuthentication>().AuthenticateSceneID();
        Host.Frame();
        // Index 1 is the second OpenURL in the log, the one for this new sign-in.
        var second = Regex.Matches(log.ToString(), @"OpenURL: (\S+)")[1].Groups[1].Value;
        // The link must end in exactly one 32-hex-digit token, so nothing of the first token is
        // carried over.
        Assert.Matches("token=[0-9a-f]{32}$", second);
        browser.GetStringAsync(second + "&name=Bob").Wait();
        Host.Seconds(2.1f);
        Assert.True(Find("ChooseWorld").activeSelf);
        Assert.Equal("Bob", PlayerPrefs.GetString("username"));
    }

    // The world entered with the portal's settings, without SceneID.
    static VideoScreenManager ScreensWithPortalSettings()
    {
        Load("Login", usePortal: true);
        Host.Frames(2);
        // Signs in by name, skipping SceneID.
        Find<Launcher>().LoginWithName("Alice");
        Click("JoinWorld");
        Host.Seconds(2f);
        return Find("VideoScreens").GetComponent<VideoScreenManager>();
    }

    [Fact]
    public void J30_TheSettingsChooseSlidesOrStreamAtStart()
    {
        EditSettings("\"streamEnabled\": \"1\"", "\"streamEnabled\": \"0\"");
        var manager = ScreensWithPortalSettings();
        Assert.Same(manager.slideMaterial, manager.screens[0].GetComponent<Renderer>().material);
        Assert.False(manager.streamMediaPlayer.IsPlaying);
        var text = Find("Announcement").GetComponent<TMPro.TextMeshProUGUI>();
        Assert.StartsWith("Welcome Home!", text.text);
        // F2 switches from slides to the stream, and the announcement names the default stream.
        Host.Press(KeyCode.F2);
        Host.Seconds(1.5f);
        Assert.Equal("Stream: RevisionParty (default)", text.text);

        // Slides that can't be had at all still let the stream start.
        NewRun(false);
        // The test's data folder outlives NewRun, so settings.json still says 0 and is flipped
        // back here.
        EditSettings("\"streamEnabled\": \"0\"", "\"streamEnabled\": \"1\"");
        // Points the first slide at a file the server does not have.
        EditSettings("slide0.png", "missing.png");
        manager = ScreensWithPortalSettings();
        // Long enough for the slide failures to run out while the stream still opens.
        Host.Seconds(16f);
        Assert.Equal("https://streams.example/revision/best.m3u8", manager.streamMediaPlayer.OpenedPath);
    }

    [Fact]
    public void J2_ATokenThePortalDoesNotKnowEndsInTheNotification()
    {
        SignIn();
        // A new server on the same port no longer knows the token handed out before, so its check
        // answers with "unknown token".
        portal.Dispose();
        portal = new PortalServer(data, port);
        Host.Seconds(21f);
        Assert.True(Find("Notification").activeSelf);
        Assert.Equal("SceneID verification failed", Notification());
        Assert.Contains("unknown token", log.ToString());
    }

    [Fact]
    public void J29_FlagTextureLandsAndAMissingFileIsRetriedThenGivenUp()
    {
        // Set directly, because EnterWorld signs in without the portal.
        PlayerPrefs.SetString("boozedrome", "https://www.game-portal.example/gameclient/clientdata/boozedrome/flag.png");
        EnterWorld();
        var texture = Find("BoozedromeFlag").GetComponent<MeshRenderer>().materials[0].GetTexture("_MainTex");
        Assert.Equal((12, 8), (texture.width, texture.height));

        // NewRun(false) clears PlayerPrefs, so the flag address must be set again.
        NewRun(false);
        PlayerPrefs.SetString("boozedrome", "https://www.game-portal.example/gameclient/clientdata/boozedrome/missing.png");
        EnterWorld();
        Host.Seconds(25f);
        // After 25 seconds the missing file has been tried and logged 10 times. The flag material
        // is then left with no texture.
        Assert.Equal(10, Regex.Matches(log.ToString(), "Error retrieving boozembly flag").Count);
        Assert.Null(Find("BoozedromeFlag").GetComponent<MeshRenderer>().materials[0].GetTexture("_MainTex"));
    }

    [Fact]
    public void J30_StreamSlidesAndSwitchingAsTheKeysSay()
    {
        var manager = ScreensWithPortalSettings();
        var stream = manager.streamMediaPlayer;
        Assert.Equal("https://streams.example/revision/best.m3u8", stream.OpenedPath);
        Assert.Same(manager.streamMaterial, manager.screens[0].GetComponent<Renderer>().material);

        Host.Press(KeyCode.F2);
        Host.Seconds(1.5f);
        Assert.Equal("Beamslides", Find("Announcement").GetComponent<TMPro.TextMeshProUGUI>().text);
        Assert.Same(manager.slideMaterial, manager.screens[0].GetComponent<Renderer>().material);
        // In slide mode, the second player opens scenesatURL.
        Assert.Equal(manager.scenesatURL, manager.scenesatMediaPlayer.OpenedPath);
        var first = manager.slideMaterial.mainTexture;
        Assert.Equal(16, first.width);
        // One full interval brings in a different texture object.
        Host.Seconds(manager.slideTransitionInterval);
        Assert.NotSame(first, manager.slideMaterial.mainTexture);

        // The first F4 picks format 0 (480p) and the second picks format 1 (720p).
        Host.Press(KeyCode.F4);
        Host.Seconds(1.5f);
        Assert.Equal("Stream: 0 - RevisionParty 480p", Find("Announcement").GetComponent<TMPro.TextMeshProUGUI>().text);
        Assert.Equal("https://streams.example/revision/480p.m3u8", stream.OpenedPath);
        Host.Press(KeyCode.F4);
        Host.Seconds(1.5f);
        Assert.Equal("https://streams.example/revision/720p.m3u8", stream.OpenedPath);

        Host.Press(KeyCode.F3);
        // Two frames are enough to show the announcement before the refetch finishes.
        Host.Frames(2);
        Assert.Equal("Refreshing all stream URL's", Find("Announcement").GetComponent<TMPro.TextMeshProUGUI>().text);
        Host.Seconds(1.5f);
        // Index 1 is still chosen after the refresh, so the 720p address stays open.
        Assert.Equal("https://streams.example/revision/720p.m3u8", stream.OpenedPath);
        // The list was fetched again: its log line appears a second time.
        Assert.Equal(2, Regex.Matches(log.ToString(), "^2 1 - RevisionParty 720p", RegexOptions.Multiline).Count);

        // A list that comes back shorter than the chosen entry falls back to its first.
        File.WriteAllText(Path.Combine(data, "channels.json"), "{\"RevisionParty\": {\"url\": \"https://streams.example/revision/best.m3u8\", \"formats\": []}}");
        // The chosen index is 1 but formats is now empty, so the stream reopens the channel's main
        // url.
        Host.Press(KeyCode.F3);
        Host.Seconds(2f);
        Assert.Equal("https://streams.example/revision/best.m3u8", stream.OpenedPath);
    }
}

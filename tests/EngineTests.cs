/*
 * Drives the running game through Host, one test per feature. Each test enters the world, feeds
 * keys, mouse moves and frame or second steps, then asserts on scene objects found by name. MoveTo
 * and Press wrap Host calls with a few settle frames, so the assertions after them see the game's
 * reaction. Shown and Label read the text that UI elements display. Some tests restart with NewRun
 * and read PlayerPrefs to check that saved settings and collected items carry over. Others make a
 * remote copy of a PhotonView to check what another client sees.
 */
using System.IO;
using System.Linq;
using MadGoat.SSAA;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using Xunit;

public class EngineTests : World
{
    /// <summary>
    /// Places the player on the ground plane at the given x and z, then runs three frames so the
    /// game has reacted to the new spot before the caller asserts.
    /// </summary>
    static void MoveTo(GameObject player, float x, float z)
    {
        player.transform.position = new Vector3(x, 0, z);
        Host.Frames(3);
    }

    /// <summary>
    /// Taps a key and runs two frames, so the effect of the tap has had time to show before any
    /// assertion.
    /// </summary>
    static void Press(KeyCode key)
    {
        Host.Press(key);
        Host.Frames(2);
    }

    /// <summary>
    /// Shown returns the TextMeshPro text of a named object, used here mostly for the announcement
    /// line.
    /// </summary>
    static string Shown(string name) => Find(name).GetComponent<TextMeshProUGUI>().text;
    /// <summary>
    /// Label reads the plain Text of the "Value" child under a settings row, for example "High" for
    /// Quality at spawn.
    /// </summary>
    static string Label(string setting) => Find(setting).transform.Find("Value").GetComponent<Text>().text;

    /// <summary>
    /// Checks the defaults at spawn: crosshair on, vsync 1, FXAA, yaw 720 and pitch -360, quality
    /// High and party music playing. It then checks that every changed control takes effect one
    /// frame later, and that a quit and new run brings them back.
    /// </summary>
    [Fact]
    public void J16_SettingsLoadAtSpawnApplyAndSurviveARestart()
    {
        var player = EnterWorld();
        var cam = player.GetComponent<TTCameraLogic>();
        Assert.True(Find("Crosshair").activeSelf);
        Assert.Equal(1, QualitySettings.vSyncCount);
        Assert.Equal(PostProcessLayer.Antialiasing.FastApproximateAntialiasing, cam.cameraTransform.GetComponent<PostProcessLayer>().antialiasingMode);
        Assert.Equal((720f, -360f), (cam.yawSpeed, cam.pitchSpeed));
        Assert.Equal("High", Label("Quality"));
        Assert.True(Find("PartyLeben").GetComponent<AudioSource>().isPlaying);

        // All controls change before a single Host.Frame, so the asserts below show that changes
        // made in the same frame are all applied together.
        Find("ToggleCrosshair").GetComponent<Toggle>().isOn = false;
        Find("ToggleFullscreen").GetComponent<Toggle>().isOn = true;
        Find("ToggleFSSAA").GetComponent<Toggle>().isOn = true;
        Find("ToggleMouseYInvert").GetComponent<Toggle>().isOn = true;
        Find("TogglePartyLeben").GetComponent<Toggle>().isOn = false;
        Find("ToggleAmbient").GetComponent<Toggle>().isOn = false;
        Find("Quality").GetComponent<Slider>().value = 4;
        Find("Bloom").GetComponent<Slider>().value = 1.5f;
        Find("Gamma").GetComponent<Slider>().value = 2f;
        Find("SuperSampling").GetComponent<Slider>().value = 3;
        Host.Frame();
        Assert.False(Find("Crosshair").activeSelf);
        Assert.Equal(FullScreenMode.FullScreenWindow, Screen.fullScreenMode);
        // Switching to fullscreen stores the windowed width, here 1280, which is what lets the
        // window come back at the end of the test.
        Assert.Equal(1280, PlayerPrefs.GetInt("SettingsWindowedWidth"));
        // Slider value 4 shows as "Smashing", sets quality level 4 and gives the stage spotlight
        // soft shadows.
        Assert.Equal(("Smashing", 4, LightShadows.Soft), (Label("Quality"), QualitySettings.GetQualityLevel(), Find("StageSpot").GetComponent<Light>().shadows));
        Assert.Equal(("1.5", "2"), (Label("Bloom"), Label("Gamma")));
        cam.cameraTransform.GetComponent<PostProcessVolume>().profile.TryGetSettings(out ColorGrading grading);
        // A gamma slider value of 2 ends as -0.5 in the w part of the color grading gamma.
        Assert.Equal(-0.5f, grading.gamma.value.w);
        // Mouse Y invert flips the sign of pitchSpeed, from -360 at spawn to 360.
        Assert.Equal(360f, cam.pitchSpeed);
        var ssaa = cam.cameraTransform.GetComponent<MadGoatSSAA>();
        // Super sampling slider 3 shows "2.0x" and selects SSAA_X4, while the FSSAA toggle sets
        // the post antialiasing mode.
        Assert.Equal(("2.0x", SSAAMode.SSAA_X4, PostAntiAliasingMode.FSSAA), (Label("SuperSampling"), ssaa.renderMode, ssaa.postAntiAliasing));
        Assert.False(Find("PartyLeben").GetComponent<AudioSource>().isPlaying);
        // The ambient toggle is checked through mute, the party toggle through isPlaying.
        Assert.True(Find("AmbientSpeaker").GetComponent<AudioSource>().mute);

        // After the quit and NewRun(true), every value checked has to come back from what was
        // saved before.
        Application.Quit();
        NewRun(true);
        player = EnterWorld();
        Assert.False(Find("Crosshair").activeSelf);
        Assert.Equal("Smashing", Label("Quality"));
        Assert.Equal(360f, player.GetComponent<TTCameraLogic>().pitchSpeed);
        Assert.True(Find("AmbientSpeaker").GetComponent<AudioSource>().mute);
        // Back out of fullscreen, the window saved before the restart returns.
        Find("ToggleFullscreen").GetComponent<Toggle>().isOn = false;
        Host.Frame();
        Assert.Equal((1280, 720, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));
    }

    [Fact]
    public void J17_WalkRunToggleJumpAndPush()
    {
        var player = EnterWorld();
        // Walk holds the keys for the given seconds, releases them and runs one more frame so the
        // release is handled. It returns how far z grew, which serves as speed in units per
        // second.
        float Walk(float seconds, params KeyCode[] keys)
        {
            float z = player.transform.position.z;
            foreach (var k in keys) Host.Hold(k);
            Host.Seconds(seconds);
            foreach (var k in keys) Host.Release(k);
            Host.Frame();
            return player.transform.position.z - z;
        }
        // Walking gives about 1.5 units in one second; running with Shift gives about 4.5.
        AssertNear(1.5f, Walk(1f, KeyCode.W), 0.05f);
        AssertNear(4.5f, Walk(1f, KeyCode.W, KeyCode.LeftShift), 0.1f);
        // CapsLock turns running on as a toggle, so W alone runs at 4.5 and holding Shift then
        // slows back to 1.5.
        Press(KeyCode.CapsLock);
        AssertNear(4.5f, Walk(1f, KeyCode.W), 0.1f);
        AssertNear(1.5f, Walk(1f, KeyCode.W, KeyCode.LeftShift), 0.05f);

        // Within 0.2 s of the jump the player rises above 0.4, and after 1.5 s more it is back at
        // 0.
        Press(KeyCode.Space);
        Host.Seconds(0.2f);
        Assert.True(player.transform.position.y > 0.4f);
        Host.Seconds(1.5f);
        AssertNear(0f, player.transform.position.y, 0.01f);

        // The crate is a 0.5 cube centred 0.25 up, so it rests on the ground 1 unit ahead. Half a
        // second of walking must push it forward with positive z velocity.
        var crate = new GameObject("Crate");
        crate.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
        var body = crate.AddComponent<Rigidbody>();
        crate.transform.position = player.transform.position + new Vector3(0, 0.25f, 1f);
        float crateZ = crate.transform.position.z;
        Walk(0.5f, KeyCode.W);
        Assert.True(body.velocity.z > 0f);
        Assert.True(crate.transform.position.z > crateZ);
    }

    [Fact]
    public void J18_EmotesDancesAndTheBodyTurningAfterTheCamera()
    {
        var player = EnterWorld();
        var logic = player.GetComponent<TTPlayerLogic>();
        var animator = logic.modelTransform.GetComponent<Animator>();
        // Reads the Animator's non-public triggers set by reflection to see whether a named
        // trigger was fired.
        bool Triggered(string name) => ((System.Collections.Generic.HashSet<string>)typeof(Animator).GetField("triggers", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(animator)).Contains(name);
        // Key 1 sets Emote to 1 and fires StartEmote. Shift with 0 instead sets Dance to 10 and
        // fires StartDance, with Emote back at 0.
        Press(KeyCode.Alpha1);
        Assert.Equal((1f, 0f, true), (animator.GetFloat("Emote"), animator.GetFloat("Dance"), Triggered("StartEmote")));
        Host.Hold(KeyCode.LeftShift);
        Press(KeyCode.Alpha0);
        Host.Release(KeyCode.LeftShift);
        Assert.Equal((0f, 10f, true), (animator.GetFloat("Emote"), animator.GetFloat("Dance"), Triggered("StartDance")));

        // Turning the camera yaw 30 degrees leaves the body at 0 and sets layer 2's weight to
        // 30/90, about 0.33. At 90 degrees the body turns to follow within about a second.
        logic.cameraYaw.rotation = Quaternion.Euler(0, 30, 0);
        Host.Frames(2);
        AssertNear(30f / 90f, animator.GetLayerWeight(2), 0.01f);
        Assert.Equal(0f, logic.modelTransform.rotation.eulerAngles.y);
        logic.cameraYaw.rotation = Quaternion.Euler(0, 90, 0);
        Host.Seconds(1f);
        AssertNear(90f, logic.modelTransform.rotation.eulerAngles.y, 1.5f);
    }

    [Fact]
    public void J19_MouseLookWithinLimitsAndScrollSwitchesThePerson()
    {
        var player = EnterWorld();
        var cam = player.GetComponent<TTCameraLogic>();
        // In first person the model sits on layer 11.
        Assert.Equal(11, cam.modelTransforms[0].gameObject.layer);
        // One frame of mouse motion (30, 100) ends at yaw 36 and pitch 315, which is -45 written
        // in Euler angles kept within 0 to 360.
        Host.MoveMouse(30, 100);
        Host.Frame();
        AssertNear(36f, cam.cameraYaw.localRotation.eulerAngles.y, 0.01f);
        AssertNear(315f, cam.cameraPitch.localRotation.eulerAngles.x, 0.01f);

        // Scrolling by -1 switches to the third person camera and moves the model to layer 0;
        // after half a second the camera sits at TPStarget. Scrolling by +1 puts layer 11 back.
        Host.MoveMouse(0, 0, -1);
        Host.Seconds(0.5f);
        Assert.Equal(TTCameraLogic.CameraMode.TPS, cam.cameraMode);
        Assert.Equal(0, cam.modelTransforms[1].gameObject.layer);
        AssertNear(cam.TPStarget.position, cam.cameraTransform.position, 0.01f);
        Host.MoveMouse(0, 0, 1);
        Host.Frame();
        Assert.Equal(11, cam.modelTransforms[1].gameObject.layer);
    }

    [Fact]
    public void J20_FallingTheResetKeyAndTheCompoKey()
    {
        var player = EnterWorld();
        // Dropping to y -6 sends the player back to x 0 within two frames, with the announcement.
        player.transform.position = new Vector3(3, -6, 3);
        Host.Frames(2);
        AssertNear(0f, player.transform.position.x);
        Assert.Equal("Oops, back to the start.", Shown("Announcement"));
        MoveTo(player, 3, 3);
        // Backspace resets the player from (3, 3) to z 0, and F9 moves it to z -50.
        Press(KeyCode.Backspace);
        AssertNear(0f, player.transform.position.z, 0.01f);
        Press(KeyCode.F9);
        AssertNear(-50f, player.transform.position.z, 0.01f);
    }

    [Fact]
    public void J23_BarGivesADrinkSwigsRaiseDrunkennessAndTheBottleIsThrown()
    {
        var player = EnterWorld();
        var drunk = player.GetComponent<TTDrunk>();
        // At (10, 10), E puts exactly one bottle under beerBottleParent.
        MoveTo(player, 10, 10);
        Press(KeyCode.E);
        var hand = drunk.beerBottleParent;
        Assert.Equal(1, hand.childCount);
        var bottle = hand.GetChild(0).gameObject;
        var info = bottle.GetComponent<DrinkInfo>();
        // Each swig raises drunkenness by drunkenPerSwig, so 0.1 per swig gives 0.1, 0.2 and so
        // on. The bottle has no Rigidbody while it is held.
        for (int i = 0; i < info.numSwigs; i++)
        {
            Assert.Null(bottle.GetComponent<Rigidbody>());
            Press(KeyCode.R);
            AssertNear(info.drunkenPerSwig * (i + 1), drunk.drunkenness);
        }
        // After the last swig the bottle is thrown: unparented, collider on, and either faster
        // than 0.5 or still above 1.2. It is then registered both as the own bottle and as a known
        // one.
        Assert.Null(bottle.transform.parent);
        Assert.True(bottle.GetComponent<Collider>().enabled);
        Assert.True(bottle.GetComponent<Rigidbody>().velocity.magnitude > 0.5f || bottle.transform.position.y > 1.2f);
        Assert.Same(bottle, BarManager.myBeerBottle);
        Assert.Contains(bottle, BarManager.knownBeerBottles);
    }

    [Fact]
    public void J25_PepperSchnappsAnnouncesAndSobersAfterItsTime()
    {
        var player = EnterWorld();
        var drunk = player.GetComponent<TTDrunk>();
        // At (20, 10) one drink sets drunkenness to 0.3 and shows its announcement.
        MoveTo(player, 20, 10);
        Press(KeyCode.E);
        Assert.Equal("PePpeRsChNaPps...", Shown("Announcement"));
        AssertNear(0.3f, drunk.drunkenness);
        Host.Seconds(10f);
        Assert.Equal("Again! Again! Again!...", Shown("Announcement"));
        // After 10 seconds drunkenness is 0.3 - 0.7 * 0.1 * 1.2 = 0.216, within 0.005, and the
        // follow-up announcement is shown.
        AssertNear(0.3f - 0.7f * 0.1f * 1.2f, drunk.drunkenness, 0.005f);
    }

    [Fact]
    public void J26_BloomAndThePostEffectFollowDrunkennessAndVomitingSobers()
    {
        var player = EnterWorld();
        var drunk = player.GetComponent<TTDrunk>();
        // Drunkenness 0.5 gives a bloom threshold of 0.45 and an intensity of 8.5.
        drunk.drunkenness = 0.5f;
        Host.Frame();
        drunk.post.profile.TryGetSettings(out Bloom bloom);
        AssertNear(0.45f, bloom.threshold.value, 0.01f);
        AssertNear(8.5f, bloom.intensity.value, 0.05f);
        // Single() requires exactly one property sheet on the layer, and its uDrunkenness float
        // must equal drunkenness.
        var sheet = drunk.cameraTransform.GetComponent<PostProcessLayer>().context.propertySheets.All.Single();
        Assert.Equal(drunk.drunkenness, sheet.properties.GetFloat("uDrunkenness"));

        float before = drunk.drunkenness;
        Host.Seconds(1f);
        // Sobering removes 1/soberRate per second; with soberRate 50, one second takes off 0.02.
        AssertNear(before - 1f / drunk.soberRate, drunk.drunkenness, 0.002f);
        // Holding V for 0.3 s lowers drunkenness by more than 0.25, and the sheet matches again
        // one frame later.
        Host.Hold(KeyCode.V);
        Host.Seconds(0.3f);
        Host.Release(KeyCode.V);
        Assert.True(drunk.drunkenness < before - 0.25f);
        Host.Frame();
        Assert.Equal(drunk.drunkenness, sheet.properties.GetFloat("uDrunkenness"));
    }

    [Fact]
    public void J27_BodilyFunctionHeldLimitedCooledDownAndSeenByOthers()
    {
        var player = EnterWorld();
        var vomit = player.GetComponent<TTDrunk>().vomit;
        var audio = vomit.transform.parent.GetComponent<AudioSource>();
        // RemoteCopy makes a non-owned copy of the player through its PhotonView, used to check
        // what other clients see.
        var copy = Host.RemoteCopy(player.GetComponent<PhotonView>());
        var copyVomit = copy.GetComponent<TTDrunk>().vomit;
        // After 0.3 s of holding, the local particles, their sound and the copy all emit. By 3.3 s
        // the local ones stop although V is still held, and the copy follows by 3.6 s.
        Host.Hold(KeyCode.V);
        Host.Seconds(0.3f);
        Assert.True(vomit.isEmitting && audio.isPlaying);
        Assert.True(copyVomit.isEmitting);
        Host.Seconds(3f);
        Assert.False(vomit.isEmitting || audio.isPlaying);
        Host.Seconds(0.3f);
        Assert.False(copyVomit.isEmitting);
        // Holding again one frame after release gives nothing for 0.2 s. After 5.2 s released, a
        // new hold emits again.
        Host.Release(KeyCode.V);
        Host.Frame();
        Host.Hold(KeyCode.V);
        Host.Seconds(0.2f);
        Assert.False(vomit.isEmitting);
        Host.Release(KeyCode.V);
        Host.Seconds(5.2f);
        Host.Hold(KeyCode.V);
        Host.Seconds(0.2f);
        Assert.True(vomit.isEmitting);
    }

    [Fact]
    public void J28_BoozedromePlaysTheTrackOfTheWallClock()
    {
        EnterWorld();
        var source = Find("Boozedrome").GetComponent<AudioSource>();
        var tracks = Find("Boozedrome").GetComponent<Boozedrome>().tracks;
        // Finds where the wall clock falls in the looping playlist: Unix seconds modulo the summed
        // track lengths, then subtract lengths until the rest fits one track. With tracks of 100 s
        // and 200 s and 1000150 s on the clock, the remainder is 250, so track 1 at 150 s.
        void AssertOnTheClock()
        {
            double elapsed = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() * 0.001 % tracks.Sum(t => t.length);
            int i = 0;
            for (; elapsed >= tracks[i].length; i++) elapsed -= tracks[i].length;
            Assert.Same(tracks[i], source.clip);
            AssertNear((float)elapsed, source.time, 0.5f);
            Assert.True(source.isPlaying);
        }
        AssertOnTheClock();
        // After jumping to 0.01 s before the end of the clip, clip and time must still match the
        // clock two frames later.
        source.time = source.clip.length - 0.01f;
        Host.Frames(2);
        AssertOnTheClock();
    }

    [Fact]
    public void J31_JukeboxPlaysARandomTrackWithFades()
    {
        var player = EnterWorld();
        // At (30, 10), E plays one of the jukebox's myMusic clips. It starts quiet, between 0.001
        // and 0.1, and reaches full volume within a second.
        MoveTo(player, 30, 10);
        var source = Find("Jukebox").GetComponent<AudioSource>();
        Press(KeyCode.E);
        Assert.True(source.isPlaying);
        Assert.Contains(source.clip, Find("Jukebox").GetComponent<OnEPlaySound>().myMusic);
        Assert.InRange(source.volume, 0.001f, 0.1f);
        Host.Seconds(1f);
        Assert.True(source.volume >= 1f);
        // With 1.5 s left, the volume is between 0.2 and 0.9 after 0.7 s as it fades. After 0.85 s
        // more the clip has ended, with the source stopped at volume 0.
        source.time = source.clip.length - 1.5f;
        Host.Seconds(0.7f);
        Assert.InRange(source.volume, 0.2f, 0.9f);
        Host.Seconds(0.85f);
        Assert.False(source.isPlaying);
        Assert.Equal(0f, source.volume);
    }

    [Fact]
    public void J32_AmbientSoundAfterTheWaitingTime()
    {
        EnterWorld();
        var source = Find("AmbientSpeaker").GetComponent<AudioSource>();
        Assert.False(source.isPlaying);
        // Nothing plays at first; after 30.1 seconds one of the speaker's myMusic clips is
        // playing.
        Host.Seconds(30.1f);
        Assert.True(source.isPlaying);
        Assert.Contains(source.clip, Find("AmbientSpeaker").GetComponent<PlayRandomSound>().myMusic);
    }

    [Fact]
    public void J33_PhotoBoothSavesAPngOfTheCameraSizeAndAnnouncesIt()
    {
        var player = EnterWorld();
        // At (40, 10), the first frame after E sets the flash to 3, and the next shows "Picture: "
        // followed by the saved path.
        MoveTo(player, 40, 10);
        Host.Press(KeyCode.E);
        Host.Frame();
        Assert.Equal(3f, Find("Flash").GetComponent<Light>().intensity);
        Host.Frame();
        string path = Shown("Announcement").Substring("Picture: ".Length);
        // The file is deleted right after reading and before the asserts, so a failing assert
        // leaves no file behind.
        byte[] png = File.ReadAllBytes(path);
        File.Delete(path);
        Assert.StartsWith(Application.dataPath + "/sofaworld_", path);
        // The file must start with the PNG signature bytes. The low 16 bits of the big-endian
        // width and height in the header must read 64 by 48.
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, png.Take(4));
        Assert.Equal((64, 48), (png[19] | png[18] << 8, png[23] | png[22] << 8));
        // The flash is back to 0 after 0.2 s.
        Host.Seconds(0.2f);
        Assert.Equal(0f, Find("Flash").GetComponent<Light>().intensity);
    }

    [Fact]
    public void J34_PickUpCarryDropRespawnAndSync()
    {
        var player = EnterWorld();
        var item = Find("PartySpeaker");
        var view = item.GetComponent<PhotonView>();
        // Giving the view another owner means picking the item up has to take over ownership,
        // which IsMine confirms.
        Set(view, "owner", new Photon.Realtime.Player { NickName = "Carol" });
        var copy = Host.RemoteCopy(view);
        MoveTo(player, 10, -12);
        // The first E parents the item to the model, the second drops it, and the third picks it
        // up again. Walking to (30, -30) then drops it.
        Press(KeyCode.E);
        Host.Frame();
        Assert.True(view.IsMine);
        Assert.Same(player.GetComponent<TTPlayerLogic>().modelTransform, item.transform.parent);
        Press(KeyCode.E);
        Assert.Null(item.transform.parent);
        Press(KeyCode.E);
        Host.Frame();
        Assert.NotNull(item.transform.parent);
        MoveTo(player, 30, -30);
        Assert.Null(item.transform.parent);

        item.transform.position = new Vector3(12, 0.25f, -8);
        Host.Seconds(0.3f);
        // Only x and z are compared, since the item sits 0.25 up; the copy must follow within 0.3
        // s.
        AssertNear(new Vector3(12, 0, -8), Vector3.Scale(copy.transform.position, new Vector3(1, 0, 1)), 0.05f);
        // Placed below the floor at y -11, the item returns to (10, 0.25, -10) within one frame.
        item.transform.position = new Vector3(12, -11, -8);
        Host.Frame();
        AssertNear(new Vector3(10, 0.25f, -10), item.transform.position, 0.05f);
    }

    [Fact]
    public void J35_PortalMovesThePlayerAndTurnsTheView()
    {
        var player = EnterWorld();
        var logic = player.GetComponent<TTPlayerLogic>();
        // Stepping onto (-10, -10) puts the player at (-40, 0, -10) with camera yaw 90.
        MoveTo(player, -10, -10);
        AssertNear(new Vector3(-40, 0, -10), player.transform.position, 0.05f);
        AssertNear(90f, logic.cameraYaw.rotation.eulerAngles.y, 0.01f);
    }

    [Fact]
    public void J36_OkkiesAreMarkedCollectedKeptAndAllOfThemGiveTheMoustache()
    {
        var player = EnterWorld();
        // After 1.6 s okkie 0's Glow is on and its Body bobs at bobble_t * 0.1.
        Host.Seconds(1.6f);
        Assert.True(Find("Okkie0").transform.Find("Glow").gameObject.activeSelf);
        AssertNear(SecretOkkieSniper.bobble_t * 0.1f, Find("Okkie0").transform.Find("Body").localPosition.y);
        // E collects okkie 0: it hides, the count reads 1 of 2, and PlayerPrefs key okkie0 becomes
        // 1.
        Press(KeyCode.E);
        Assert.Equal("You found Secret Okkie 1 of 2!", Shown("Announcement"));
        Assert.False(Find("Okkie0").activeSelf);
        Assert.Equal(1, PlayerPrefs.GetInt("okkie0"));

        // After the new run okkie 0 stays hidden. Collecting the other one at (6, 0) gives 2 of 2
        // and turns on the male model's moustache.
        NewRun(true);
        player = EnterWorld();
        Assert.False(Find("Okkie0").activeSelf);
        MoveTo(player, 6, 0);
        Press(KeyCode.E);
        Assert.Equal("You found Secret Okkie 2 of 2!", Shown("Announcement"));
        Assert.True(player.transform.Find("Model/Male/Moustache").gameObject.activeSelf);
    }

    [Fact]
    public void J37_EvilBotOverlayFadesInAndThePlayerIsPutBack()
    {
        var player = EnterWorld();
        var overlay = Find("EvilBot").GetComponent<EvilBotOnPlayerEnter>().m;
        // At (-10, 20), _EvilBot is about 0.4 after 2 s with _Fade at 1. After 7.1 s more, the
        // player is back at z 0.
        MoveTo(player, -10, 20);
        Host.Seconds(2f);
        AssertNear(0.4f, overlay.GetFloat("_EvilBot"), 0.02f);
        Assert.Equal(1f, overlay.GetFloat("_Fade"));
        Host.Seconds(7.1f);
        AssertNear(0f, player.transform.position.z, 0.05f);
    }

    [Fact]
    public void J39_FlashlightKeyTogglesOnlyTheLocalPlayersLight()
    {
        var player = EnterWorld();
        // F turns on only the local player's light while the remote copy stays dark; a second F
        // turns it off.
        var copy = Host.RemoteCopy(player.GetComponent<PhotonView>());
        Press(KeyCode.F);
        Assert.True(player.GetComponentInChildren<Flashlight>().lightSource.enabled);
        Assert.False(copy.GetComponentInChildren<Flashlight>().lightSource.enabled);
        Press(KeyCode.F);
        Assert.False(player.GetComponentInChildren<Flashlight>().lightSource.enabled);
    }

    [Fact]
    public void J44_EBurstsTwentyParticles()
    {
        var player = EnterWorld();
        // E at (-20, 20) gives a confetti burst of exactly 20 particles.
        MoveTo(player, -20, 20);
        Press(KeyCode.E);
        Assert.Equal(20, Find("Confetti").GetComponent<ParticleSystem>().particleCount);
    }

    [Fact]
    public void J45_ScreenSoundFallsWithDistance()
    {
        var player = EnterWorld();
        var control = Find("MediaScreen").GetComponent<RenderHeads.Media.AVProVideo.MediaPlayer>().Control;
        // The expected volume is 1, minus 0.015 per unit of distance to the screen, minus 0.2; at
        // distance 10 that is 0.65.
        float Expected() => 1f - Vector3.Distance(Find("MediaScreen").transform.position, player.transform.position) * 0.015f - 0.2f;
        MoveTo(player, 0, 37);
        AssertNear(Expected(), control.GetVolume(), 0.01f);
        float near = control.GetVolume();
        MoveTo(player, 0, 0);
        AssertNear(Expected(), control.GetVolume(), 0.01f);
        // A drop of more than 0.5 means the distance grew by over 33 units, as 0.5 / 0.015 is
        // about 33.3.
        Assert.True(control.GetVolume() < near - 0.5f);
    }

    [Fact]
    public void GameKeysWaitWhileTheChatIsOpen()
    {
        var player = EnterWorld();
        var drunk = player.GetComponent<TTDrunk>();
        // With the chat open, E at the bar gives no drink. After closing it E gives one; then,
        // with the chat reopened, R takes no swig and drunkenness stays at or below 0.
        Press(KeyCode.Tab);
        MoveTo(player, 10, 10);
        Press(KeyCode.E);
        Assert.Equal(0, drunk.beerBottleParent.childCount);
        Press(KeyCode.Tab);
        Press(KeyCode.E);
        Press(KeyCode.Tab);
        Press(KeyCode.R);
        Assert.True(drunk.drunkenness <= 0f);

        // The chat stays open from here to the end. The booth shows no picture, okkie 0 stays
        // uncollected, and Backspace leaves z at 3.
        MoveTo(player, 40, 10);
        Press(KeyCode.E);
        Assert.DoesNotContain("Picture", Shown("Announcement"));
        MoveTo(player, 0, 0);
        Host.Seconds(1.6f);
        Press(KeyCode.E);
        Assert.True(Find("Okkie0").activeSelf);
        MoveTo(player, 3, 3);
        Press(KeyCode.Backspace);
        AssertNear(3f, player.transform.position.z);
    }

    [Fact]
    public void J24_ThrownBottlesAreCappedOldestFirstAndTheOwnIsKept()
    {
        var player = EnterWorld();
        // With the cap at 3, five bottles are fetched and thrown; the inner loop swigs until the
        // hand is empty.
        Find("BarManager").GetComponent<BarManager>().maxRigidBodies = 3;
        MoveTo(player, 10, 10);
        var hand = player.GetComponent<TTDrunk>().beerBottleParent;
        for (int i = 0; i < 5; i++)
        {
            Press(KeyCode.E);
            while (hand.childCount > 0) Press(KeyCode.R);
            Host.Frames(2);
        }
        // Fewer than 3 bottle managers remain, and the own bottle is still alive and still listed.
        Assert.True(Resources.FindObjectsOfTypeAll(typeof(BeerBottleManager)).Length < 3);
        Assert.True(BarManager.myBeerBottle);
        Assert.Contains(BarManager.myBeerBottle, BarManager.knownBeerBottles);
        // Over the cap by more than one, the list is still trimmed down to the own bottle.
        Find("BarManager").GetComponent<BarManager>().maxRigidBodies = 1;
        Host.Frame();
        Assert.Same(BarManager.myBeerBottle, Assert.Single(BarManager.knownBeerBottles));
    }

    [Fact]
    public void ASecondDrinkIsRefusedWhileOneIsInHand()
    {
        var player = EnterWorld();
        MoveTo(player, 10, 10);
        Press(KeyCode.E);
        var first = player.GetComponent<TTDrunk>().beerBottleParent.GetChild(0);
        // A second E with a bottle already in hand is ignored; the hand keeps the same single
        // bottle.
        Press(KeyCode.E);
        Assert.Equal(1, player.GetComponent<TTDrunk>().beerBottleParent.childCount);
        Assert.Same(first, player.GetComponent<TTDrunk>().beerBottleParent.GetChild(0));
    }
}

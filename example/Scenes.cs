/*
 * Builds the Login and World scenes and the networked player prefab in code, in place of Unity's
 * scene and prefab files. Register hands Host one builder callback per scene name. Each builder
 * creates GameObjects through the small helpers and wires components together by assigning their
 * fields directly, or by reflection through Set where a field is private. Panels are created
 * inactive, so the scripts decide when each is shown. The player prefab is registered in Photon's
 * prefab pool under "Player" before the spawner that uses it is created.
 */
using System;
using System.Reflection;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using MadGoat.SSAA;

// The scenes and the player prefab, built in code as Unity's scene and prefab files would hold them.
public static class Scenes
{
    /// <summary>
    /// Login passes this name to ServerSettings as the level, and Register uses the same name as
    /// the world scene's key.
    /// </summary>
    public const string World = "World";

    public static void Register(bool usePortal)
    {
        // The builders are registered, not run; the lambda captures usePortal so the Login scene
        // is built with the same choice each time it loads.
        Host.AddScene("Login", () => Login(usePortal));
        Host.AddScene(World, BuildWorld);
    }

    /// <summary>
    /// SetParent is called with worldPositionStays false, so x, y and z are local to the parent;
    /// with a null parent the object is at the root and they are world coordinates.
    /// </summary>
    static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0, float z = 0)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    /// <summary>
    /// Each call makes a fresh GameObject named name that carries only the requested component
    /// besides its Transform.
    /// </summary>
    static T Add<T>(string name, Transform parent = null, float x = 0, float y = 0, float z = 0) where T : Component =>
        Obj(name, parent, x, y, z).AddComponent<T>();

    static TextMeshProUGUI Tmp(string name, Transform parent, string text = "")
    {
        var t = Add<TextMeshProUGUI>(name, parent);
        t.text = text;
        return t;
    }

    /// <summary>
    /// The listener is attached at build time, so clicking the button, including through Program's
    /// click command, calls onClick directly.
    /// </summary>
    static Button ButtonFor(string name, Transform parent, Action onClick)
    {
        var b = Add<Button>(name, parent);
        b.onClick.AddListener(onClick);
        return b;
    }

    // A serialized field that the inspector sets, private ones included.
    public static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

    /// <summary>
    /// Panels start inactive, so Program reports them hidden until a script activates them.
    /// </summary>
    static GameObject Panel(string name, Transform parent)
    {
        var p = Obj(name, parent);
        p.SetActive(false);
        return p;
    }

    static void Login(bool usePortal)
    {
        // All five login panels hang under this one canvas object and start hidden; LoginUIScript
        // gets each one by reference.
        var canvas = Obj("Canvas").transform;
        var login = Obj("Login");
        var ui = login.AddComponent<LoginUIScript>();
        ui.useSceneID = usePortal;
        ui.LoginToSceneID = Panel("LoginToSceneID", canvas);
        ui.Loading = Panel("Loading", canvas);
        ui.ChooseWorld = Panel("ChooseWorld", canvas);
        ui.LoginWithoutSceneID = Panel("LoginWithoutSceneID", canvas);
        ui.Notification = Panel("Notification", canvas);

        var settings = login.AddComponent<ServerSettings>();
        // The two switches are opposites: the portal path uses the SceneID login, and the
        // name-only path uses local settings.
        settings.useLocalSettingsInstead = !usePortal;
        settings.minimalVersion = "1.0.0";
        settings.region = "eu";
        settings.level = World;
        settings.maxNrOfPlayers = 20;
        settings.messageOfTheDay = "Welcome to the party world!";
        settings.streamEnabled = 1;
        settings.slideCount = 0;
        var auth = login.AddComponent<SceneAuthentication>();
        var launcher = login.AddComponent<Launcher>();

        // Each button is parented under the panel it belongs to, so it only counts as shown in
        // Program's click command while that panel is active.
        ButtonFor("SignIn", ui.LoginToSceneID.transform, auth.AuthenticateSceneID);
        Tmp("LoadingText", ui.Loading.transform).gameObject.AddComponent<LoadingText>();
        ButtonFor("JoinWorld", ui.ChooseWorld.transform, launcher.JoinWorld);
        Add<WorldSelectionRotate>("WorldSpinner", ui.ChooseWorld.transform);
        var nameField = Add<InputField>("NameField", ui.LoginWithoutSceneID.transform);
        // The lambda reads nameField.text when the button is clicked, so whatever was typed into
        // the field before the click becomes the nickname.
        ButtonFor("Login", ui.LoginWithoutSceneID.transform, () => launcher.LoginWithName(nameField.text));
        var notification = ui.Notification.AddComponent<LoginNotification>();
        notification.text = Tmp("NotificationText", ui.Notification.transform).gameObject;
        ButtonFor("Quit", ui.Notification.transform, notification.Quit);
        // This quit button sits directly on the canvas, outside every Panel, so it is available
        // whichever login panel is showing.
        var quit = Add<Quit>("QuitGame", canvas);
        ButtonFor("QuitButton", quit.transform, quit.QuitApplication);
    }

    static void BuildWorld()
    {
        // The prefab must be in the pool's ResourceCache before the spawner is created, because
        // the spawner is given the same cached object.
        PhotonNetwork.PrefabPool.ResourceCache["Player"] = Host.Prefab(PlayerPrefab);
        Obj("PlayerStartPos", null, 0, 0.01f, 0);
        // A 400 by 400 box centred at y -0.5 with height 1 has its top at y 0, so PlayerStartPos
        // at y 0.01 sits just above the ground.
        Add<BoxCollider>("Ground", null, 0, -0.5f, 0).size = new Vector3(400, 1, 400);
        Add<PlayerSpawner>("Spawner").playerPrefab = PhotonNetwork.PrefabPool.ResourceCache["Player"];
        Obj("CompoResetPos", null, 50, 0.01f, -50);
        Hud();
        Sky();
        Decor();
        Interactions();
    }

    /// <summary>
    /// A silent stereo clip at 44100 Hz; the sample count is per channel, so Clip("Anthem", 180)
    /// holds 7,938,000 samples.
    /// </summary>
    static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 2, 44100, false);

    // A trigger volume that the local player walks into.
    static GameObject Area(string name, float x, float z, float size = 4f)
    {
        // The centre at y 1.5 with a height of 3 makes the volume span from y 0 up to y 3; for
        // example, PickupArea with size 8 covers 8 by 3 by 8.
        var area = Obj(name, null, x, 1.5f, z);
        var box = area.AddComponent<BoxCollider>();
        box.size = new Vector3(size, 3, size);
        box.isTrigger = true;
        return area;
    }

    /// <summary>
    /// Drinks are built through Host.Prefab, so each builder describes one bottle type: Beer gives
    /// 3 swigs of 0.1 and Wine gives 2 of 0.2.
    /// </summary>
    static GameObject Drink(string name, float drunkenPerSwig, int numSwigs)
    {
        var drink = Obj(name);
        var info = drink.AddComponent<DrinkInfo>();
        info.drunkenPerSwig = drunkenPerSwig;
        info.numSwigs = numSwigs;
        drink.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.3f, 0.1f);
        // The bottle's collider starts disabled.
        drink.GetComponent<BoxCollider>().enabled = false;
        drink.AddComponent<MeshRenderer>();
        return drink;
    }

    // The world's things to use: bars, music, the photo booth, the pick-up item, portals, Okkies and more.
    static void Interactions()
    {
        var beers = Host.Prefab(() => Drink("Beer", 0.1f, 3));
        var wine = Host.Prefab(() => Drink("Wine", 0.2f, 2));
        // Set is used because beerBottlePrefabs may be a non-public field; the bar gets both the
        // beer and the wine prefab.
        Set(Area("Bar", 10, 10).AddComponent<BarInstance>(), "beerBottlePrefabs", new[] { beers, wine });
        var dubmarine = Area("Dubmarine", 20, 10).AddComponent<Dubmarine>();
        Set(dubmarine, "beerBottlePrefabs", new[] { Host.Prefab(() => Drink("PepperSchnapps", 0.3f, 1)) });
        Obj("BarManager").AddComponent<BarManager>();

        var boozedrome = Obj("Boozedrome", null, -20, 1, 0);
        boozedrome.AddComponent<AudioSource>();
        // Three silent tracks of 120, 180 and 240 seconds, all played through the AudioSource on
        // the same object.
        boozedrome.AddComponent<Boozedrome>().tracks = new[] { Clip("Opening", 120), Clip("Anthem", 180), Clip("Closing", 240) };

        var jukebox = Area("Jukebox", 30, 10);
        jukebox.AddComponent<AudioSource>().playOnAwake = false;
        jukebox.AddComponent<OnEPlaySound>().myMusic = new[] { Clip("Polka", 60), Clip("Schlager", 90) };

        var ambient = Obj("AmbientSpeaker", null, -30, 2, 10);
        // The tag is set along with the AudioSource and PlayRandomSound; the tag names the object
        // as an ambient sound source.
        ambient.tag = "AmbientSounds";
        ambient.AddComponent<AudioSource>().playOnAwake = false;
        var randomSound = ambient.AddComponent<PlayRandomSound>();
        randomSound.myMusic = new[] { Clip("Birds", 20), Clip("Crowd", 25) };
        randomSound.timeBetweenClips = 30f;

        var booth = Area("PhotoBooth", 40, 10).AddComponent<Photoboot>();
        booth.photobootCamera = Add<Camera>("BoothCamera", booth.transform, 0, 0, 1.5f);
        booth.photobootCamera.targetTexture = new RenderTexture(64, 48, 24);
        booth.flash = Add<Light>("Flash", booth.transform, 0, 1, 1.5f);
        booth.flash.intensity = 0f;

        var speaker = Obj("PartySpeaker", null, 10, 0.25f, -10);
        // The speaker is a scene object with the fixed ViewID 1, and its PickupItem is observed so
        // its state goes through that view.
        speaker.AddComponent<PhotonView>().ViewID = 1;
        speaker.AddComponent<Rigidbody>();
        speaker.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
        var pickup = speaker.AddComponent<PickupItem>();
        speaker.GetComponent<PhotonView>().ObservedComponents.Add(pickup);
        pickup.partySpeakerSpawnPoint = Obj("PartySpeakerSpawn", null, 10, 0.25f, -10).transform;
        // The pickup trigger is an 8-wide Area centred on the same x and z as the speaker and its
        // spawn point.
        pickup.theTrigger = Area("PickupArea", 10, -10, 8).AddComponent<PlayerTrigger>();

        var destination = Obj("PortalExit", null, -40, 1.5f, -10).transform;
        // The exit faces 90 degrees about the vertical axis and sits at y 1.5, above ground level.
        destination.rotation = Quaternion.Euler(0, 90, 0);
        Area("Portal", -10, -10).AddComponent<Portal>().destination = destination;

        var sniper = Obj("OkkieSniper").AddComponent<SecretOkkieSniper>();
        sniper.gameObject.AddComponent<AudioSource>();
        sniper.okkieSounds = new[] { Clip("Okkie", 1) };
        sniper.okkies = new GameObject[2];
        for (int i = 0; i < 2; i++)
        {
            var okkie = Obj("Okkie" + i, null, i * 6, 1.6f, 30);
            // Each Okkie is on the SecretOkkie layer, with a 0.5 box collider, a Glow child as its
            // interactable object and a Bobble body; they are 6 units apart along x.
            okkie.layer = LayerMask.NameToLayer("SecretOkkie");
            okkie.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
            okkie.AddComponent<Okkie>().interactable = Obj("Glow", okkie.transform);
            var body = Obj("Body", okkie.transform).AddComponent<Bobble>();
            body.rotateX = 10f; body.translateY = 0.1f;
            sniper.okkies[i] = okkie;
        }

        // The EvilBot area gets a named overlay material and resetPlayerAfter set to 10.
        var evilBot = Area("EvilBot", -10, 20).AddComponent<EvilBotOnPlayerEnter>();
        evilBot.m = new Material((Shader)null) { name = "EvilBotOverlay" };
        evilBot.resetPlayerAfter = 10f;

        var emitter = Area("Confetti", -20, 20);
        emitter.AddComponent<ParticleSystem>();
        emitter.AddComponent<onESpawnParticle>();

        var screen = Obj("MediaScreen", null, 0, 3, 40);
        screen.AddComponent<RenderHeads.Media.AVProVideo.MediaPlayer>();
        screen.AddComponent<Fake3dSound>();

        Add<Light>("StageSpot", null, -20, 6, 0).tag = "SmashShadows";

        var flag = Add<MeshRenderer>("BoozedromeFlag", null, -20, 6, -5);
        flag.sharedMaterial = new Material((Shader)null) { name = "Flag" };
        flag.gameObject.AddComponent<BoozedromeFlag>();

        var screens = Obj("VideoScreens", null, 0, 3, 40).AddComponent<VideoScreenManager>();
        screens.screens = new[] { Add<MeshRenderer>("Screen1", screens.transform).gameObject, Add<MeshRenderer>("Screen2", screens.transform, 8).gameObject };
        screens.lightSource = Add<MeshRenderer>("ScreenLight", screens.transform, 4, 2);
        // Find looks MediaScreen up by name, so this line must stay after MediaScreen is created
        // above; with no such object, GameObject.Find returns null and the call throws.
        screens.streamMediaPlayer = Find<RenderHeads.Media.AVProVideo.MediaPlayer>("MediaScreen");
        // The second player, RadioPlayer, is created as a child of the manager, while the stream
        // player is the separate MediaScreen object.
        screens.scenesatMediaPlayer = Add<RenderHeads.Media.AVProVideo.MediaPlayer>("RadioPlayer", screens.transform);
        screens.streamMaterial = new Material((Shader)null) { name = "Stream" };
        screens.streamLightSourceMaterial = new Material((Shader)null) { name = "StreamLight" };
        screens.slideMaterial = new Material((Shader)null) { name = "Slides" };
        screens.slideLightSourceMaterial = new Material((Shader)null) { name = "SlidesLight" };
    }

    static T Find<T>(string name) where T : Component => GameObject.Find(name).GetComponent<T>();

    static void Hud()
    {
        var hud = Obj("HUD").transform;
        // Each HUD text is a TextMeshProUGUI with its behaviour added on the same object, so
        // Program prints whatever that behaviour writes into it.
        Tmp("Announcement", hud).gameObject.AddComponent<Announcement>();
        Tmp("MessageOfTheDay", hud).gameObject.AddComponent<MessageOfTheDay>();
        Tmp("Version", hud).gameObject.AddComponent<ShowVersion>();
        var clock = Add<Text>("Clock", hud);
        // The clock uses a legacy Text and is given its own Text component as a reference.
        clock.gameObject.AddComponent<Clock>().text = clock;
        var fps = Tmp("FPS", hud);
        fps.gameObject.AddComponent<fpsCounter>()._fpsText = fps;
        var crosshair = Obj("Crosshair", hud);

        // The help panel starts hidden; HelpToggle sits outside it, so it stays active and can
        // show the panel again.
        var help = Panel("HelpPanel", hud);
        Tmp("HelpText", help.transform, "WASD walk, Shift run, Space jump, E use, R drink, 1-0 emotes, Tab chat, F1 help");
        Add<HelpToggle>("Help", hud).helpPanel = help;

        var chat = Panel("ChatPanel", hud);
        // The tag is set along with the hidden panel that ChatToggle gets.
        chat.tag = "ChatPanelTag";
        Add<ChatToggle>("ChatToggle", hud).chatPanel = chat;
        var background = Add<RectTransform>("ChatBackground", chat.transform);
        // The starting sizes are 400x300 for the background, 380x280 for the text and 360x20 for
        // the text width; Program prints any later change of these sizes.
        background.sizeDelta = new Vector2(400, 300);
        background.gameObject.AddComponent<IgnoreUiRaycastWhenInactive>();
        var chatTab = Obj("ChatTab", chat.transform);
        var chatText = Add<RectTransform>("ChatText", chat.transform);
        chatText.sizeDelta = new Vector2(380, 280);
        var chatTextWidth = Add<RectTransform>("ChatTextWidth", chat.transform);
        chatTextWidth.sizeDelta = new Vector2(360, 20);
        // The resize handle gets all three rectangles, and Program's drag command drives its
        // EventTrigger by name.
        var resize = Add<ChatResize>("ResizeHandle", chat.transform);
        resize.ChatBackground = background.gameObject; resize.ChatText = chatText.gameObject; resize.ChatTextWidth = chatTextWidth.gameObject;
        // SettingsTab is nested in the chat panel, so it is only active in the hierarchy while the
        // chat panel is also shown.
        var settingsTab = Panel("SettingsTab", chat.transform);
        var tabs = chat.AddComponent<ChatSettings>();
        tabs.chatTab = chatTab; tabs.settingsTab = settingsTab; tabs.chatText = chatText.gameObject;
        ButtonFor("ChatTabButton", chat.transform, tabs.SetChatTab);
        ButtonFor("SettingsTabButton", chat.transform, tabs.SetSettingsTab);
        // The same crosshair object and FPS text object are handed on to the SettingsManager.
        Settings(settingsTab.transform, crosshair, fps.gameObject);
        var quit = Add<Quit>("QuitGame", settingsTab.transform);
        ButtonFor("QuitButton", quit.transform, quit.QuitApplication);
    }

    // The settings panel: each child is one setting named as SettingsManager.Callback reads it.
    static void Settings(Transform parent, GameObject crosshair, GameObject fps)
    {
        var manager = Add<SettingsManager>("Settings", parent);
        manager.crosshair = crosshair;
        manager.fps = fps;
        // PartyLeben is a root object, so it stays active when the settings tab is hidden; its
        // clip is 180 seconds long and loops.
        manager.partyLeben = Add<AudioSource>("PartyLeben");
        manager.partyLeben.clip = AudioClip.Create("party", 44100 * 180, 2, 44100, false);
        manager.partyLeben.loop = true;
        foreach (var (name, on) in new[] { ("ToggleCrosshair", true), ("TogglePartyLeben", true), ("ToggleAmbient", true), ("ToggleFPS", false),
            ("ToggleFullscreen", false), ("ToggleVSync", true), ("ToggleFXAA", true), ("ToggleFSSAA", false), ("ToggleMouseYInvert", false) })
        {
            var toggle = Add<Toggle>(name, manager.transform);
            // isOn is set before the listener is added, so the starting values do not call
            // Callback.
            toggle.isOn = on;
            // The lambda captures the toggle declared in this iteration, so each toggle passes its
            // own GameObject to Callback.
            toggle.onValueChanged.AddListener(_ => manager.Callback(toggle.gameObject));
        }
        foreach (var (name, min, max, value, whole) in new[] { ("Quality", 0f, 4f, 2f, true), ("Bloom", 0f, 2f, 1f, false), ("Gamma", 0.5f, 2f, 1f, false),
            ("MouseX", 0.5f, 8f, 4f, false), ("MouseY", 0.5f, 8f, 4f, false), ("SuperSampling", 0f, 3f, 1f, true) })
        {
            var slider = Add<Slider>(name, manager.transform);
            // minValue, maxValue and wholeNumbers are set before value, so a start value such as
            // Gamma 1 is not clamped to the slider's default 0 to 1 range or rounded wrongly.
            slider.minValue = min; slider.maxValue = max; slider.wholeNumbers = whole; slider.value = value;
            // Each slider has a child Text named Value.
            Add<Text>("Value", slider.transform);
            // The listener is added after the start value is set, so building the panel makes no
            // Callback calls.
            slider.onValueChanged.AddListener(_ => manager.Callback(slider.gameObject));
        }
    }

    static void Sky()
    {
        var moon = Add<Light>("Moon");
        var sun = Add<Light>("Sun");
        var cycle = sun.gameObject.AddComponent<DayNightCycle>();
        cycle.moon = moon;
        // Both volumes sit on root objects at the origin, so their centres are world positions:
        // InsideVolume spans x 25 to 35, y 0 to 4, z -5 to 5.
        cycle.insideVolume = Add<BoxCollider>("InsideVolume");
        cycle.insideVolume.center = new Vector3(30, 2, 0);
        cycle.insideVolume.size = new Vector3(10, 4, 10);
        cycle.insideVolume.isTrigger = true;
        // ToiletTunnel spans x 39 to 41, y 0 to 2 and z -3 to 3.
        cycle.toiletTunnelVolume = Add<BoxCollider>("ToiletTunnel");
        cycle.toiletTunnelVolume.center = new Vector3(40, 1, 0);
        cycle.toiletTunnelVolume.size = new Vector3(2, 2, 6);
        cycle.toiletTunnelVolume.isTrigger = true;
        // Fog settings for three cases: day, night and indoors.
        cycle.dayFogDensity = 0.005f; cycle.nightFogDensity = 0.02f; cycle.indoorFogDensity = 0.05f;
        cycle.dayFogColor = new Color(0.7f, 0.8f, 0.9f); cycle.nightFogColor = new Color(0.05f, 0.05f, 0.1f); cycle.indoorFogColor = new Color(0.2f, 0.1f, 0.1f);
    }

    static void Decor()
    {
        var door = Obj("Door", null, 20, 0, 0).transform;
        var hinge = door.gameObject.AddComponent<DoorHingeScript>();
        // The hinge's fields may be non-public, so they are set through Set; the door attachment
        // sits 1.5 along the door's local z.
        Set(hinge, "frameAttachment", Obj("FrameAttachment", door).transform);
        Set(hinge, "doorAttachment", Obj("DoorAttachment", door, 0, 0, 1.5f).transform);
        Set(hinge, "elbow", Obj("Elbow", door).transform);
        Set(hinge, "elbowFrame", 1f); Set(hinge, "elbowDoorMin", 0.5f); Set(hinge, "elbowDoorMax", 1f);

        var sign = Add<Text>("Lichtkrant", null, 0, 5, 20);
        sign.gameObject.AddComponent<Lichtkrant>().text = sign;

        var lights = Obj("BoozedromeLights", null, -20, 4, 0).AddComponent<BoozedromeLights>();
        lights.Color1 = Add<Light>("Color1", lights.transform); lights.Color2 = Add<Light>("Color2", lights.transform);
        lights.Color3 = Add<Light>("Color3", lights.transform); lights.Strobe = Add<Light>("Strobe", lights.transform);
        var bulb = Add<MeshRenderer>("Bulb", null, 5, 3, 5);
        bulb.sharedMaterial = new Material((Shader)null) { name = "Bulb" };
        var flicker = Add<Light>("FlickerLight", null, 5, 3, 5).gameObject.AddComponent<LightFlicker>();
        // The flicker is given the bulb's renderer as emissiveMesh along with its intensity range
        // and speed.
        flicker.intensityMin = 0.5f; flicker.intensityMax = 1.5f; flicker.speed = 2f; flicker.emissiveMesh = bulb;
        Add<Light>("SpeakerLight", null, -20, 1, 5).gameObject.AddComponent<partySpeakerLight>().colors =
            new[] { Color.magenta, new Color(0, 1, 1), new Color(1, 1, 0) };
        // The fan turns about the vertical axis, with speed set to 90.
        var fan = Add<RotateOverTime>("Fan", null, 0, 4, -10);
        fan.axis = Vector3.up; fan.speed = 90f;
        var speaker = Add<SpeakerProcAnim>("SpeakerCone", Obj("Speaker", null, -20, 0, 5).transform);
        // SpeakerCone is a child of a separate Speaker object; sMin and sMax run from scale 1 to
        // 1.2.
        speaker.y = 0.1f; speaker.sMin = Vector3.one; speaker.sMax = Vector3.one * 1.2f; speaker.r = 5f; speaker.b = 1.5f;
    }

    // The player prefab, registered for PhotonNetwork.Instantiate under its name.
    static GameObject PlayerPrefab()
    {
        var player = Obj("Player");
        // LayerMask.NameToLayer looks the layer up by name, as with SecretOkkie above.
        player.layer = LayerMask.NameToLayer("Player");
        var view = player.AddComponent<PhotonView>();
        var cc = player.AddComponent<CharacterController>();
        // With its centre at 0.9 and a height of 1.8, the capsule runs from the feet at y 0 up to
        // 1.8; the disabled box has the same centre and a matching size.
        cc.center = new Vector3(0, 0.9f, 0); cc.height = 1.8f; cc.radius = 0.3f;
        var networkCollider = player.AddComponent<BoxCollider>();
        networkCollider.center = cc.center; networkCollider.size = new Vector3(0.6f, 1.8f, 0.6f);
        networkCollider.enabled = false;
        var audio = player.AddComponent<AudioSource>();
        audio.playOnAwake = false;

        // Yaw sits at eye height 1.6 and pitch below it; the FPS target is 0.1 ahead and the TPS
        // target is 3 behind and 0.5 above, both turning with pitch and yaw.
        var yaw = Obj("CameraYaw", player.transform, 0, 1.6f, 0).transform;
        var pitch = Obj("CameraPitch", yaw).transform;
        var fpsTarget = Obj("FPSTarget", pitch, 0, 0, 0.1f).transform;
        var tpsTarget = Obj("TPSTarget", pitch, 0, 0.5f, -3f).transform;
        // The camera is a direct child of the player, not of the pitch transform, and
        // TTCameraLogic is given it together with both targets.
        var cameraGo = Obj("Camera", player.transform, 0, 1.6f, 0);
        cameraGo.tag = "MainCamera";
        cameraGo.AddComponent<Camera>();
        var listener = cameraGo.AddComponent<AudioListener>();
        // Program reads the drunkenness value from this layer's property sheets; the volume's
        // profile carries Bloom, ColorGrading and DrunkenEffects.
        cameraGo.AddComponent<PostProcessLayer>();
        var volume = cameraGo.AddComponent<PostProcessVolume>();
        volume.sharedProfile = ScriptableObject.CreateInstance<PostProcessProfile>();
        volume.sharedProfile.AddSettings<Bloom>();
        volume.sharedProfile.AddSettings<ColorGrading>();
        volume.sharedProfile.AddSettings<DrunkenEffects>();
        cameraGo.AddComponent<MadGoatSSAA>();

        var model = Obj("Model", player.transform);
        var animator = model.AddComponent<Animator>();
        var models = new Transform[2];
        var snorren = new GameObject[2];
        var hair = new MeshRenderer[4];
        for (int i = 0; i < 2; i++)
        {
            var body = Obj(i == 0 ? "Female" : "Male", model.transform);
            models[i] = body.transform;
            snorren[i] = Obj("Moustache", body.transform, 0, 1.55f, 0.1f);
            snorren[i].SetActive(false);
            for (int h = 0; h < 2; h++)
            {
                // Hair renderers are stored at i*2+h: indices 0 and 1 belong to Female, and 2 and
                // 3 to Male.
                hair[i * 2 + h] = Add<MeshRenderer>("Hair" + h, body.transform, 0, 1.7f, 0);
                hair[i * 2 + h].sharedMaterial = new Material((Shader)null) { name = "Hair" };
            }
        }
        // As the prefab holds it: the female body shown, with her controller.
        models[1].gameObject.SetActive(false);
        // Hand is the parent that TTDrunk gets as beerBottleParent, and Program reads the drink's
        // name from its first child.
        var hand = Obj("Hand", model.transform, 0.3f, 1.1f, 0.3f).transform;
        var flashlight = Obj("Flashlight", model.transform, 0, 1.5f, 0.2f).AddComponent<Flashlight>();
        flashlight.key = KeyCode.F;
        flashlight.lightSource = flashlight.gameObject.AddComponent<Light>();
        flashlight.lightSource.enabled = false;

        var functions = Obj("BodilyFunctions", player.transform, 0, 1.5f, 0.2f);
        var vomit = Add<ParticleSystem>("Vomit", functions.transform);
        functions.AddComponent<AudioSource>().playOnAwake = false;
        var bodily = functions.AddComponent<TTBodilyFunction>();
        // Function is a non-public nested type, so a one-element array of it is built and filled
        // through reflection and Set.
        var functionType = typeof(TTBodilyFunction).GetNestedType("Function", BindingFlags.NonPublic);
        var list = Array.CreateInstance(functionType, 1);
        var vomitFunction = Activator.CreateInstance(functionType);
        Set(vomitFunction, "fluid", vomit); Set(vomitFunction, "inputName", "Vomit");
        Set(vomitFunction, "maxDuration", 3f); Set(vomitFunction, "timeout", 5f);
        Set(vomitFunction, "sfxLoop", AudioClip.Create("vomit", 44100 * 3, 1, 44100, false));
        list.SetValue(vomitFunction, 0);
        Set(bodily, "functions", list);

        var label = Tmp("Label", Obj("LabelCanvas", player.transform, 0, 2.1f, 0).transform);
        // The label is a TextMeshProUGUI 2.1 above the player's feet.
        player.AddComponent<Second.Poo.PlayerLabel>().label = label;

        var logic = player.AddComponent<TTPlayerLogic>();
        logic.cameraYaw = yaw; logic.modelTransform = model.transform; logic.photonView = view;
        logic.audioListener = listener; logic.networkCollider = networkCollider;
        var cam = player.AddComponent<TTCameraLogic>();
        cam.cameraTransform = cameraGo.transform; cam.FPStarget = fpsTarget; cam.TPStarget = tpsTarget;
        cam.cameraPitch = pitch; cam.cameraYaw = yaw; cam.modelTransforms = models;
        var drunk = player.AddComponent<TTDrunk>();
        drunk.vomit = vomit; drunk.post = volume; drunk.beerBottleParent = hand; drunk.cameraTransform = cameraGo.transform;
        drunk.animator = animator; drunk.saturationTime = 10f; drunk.soberRate = 120f;
        drunk.slurpSounds = new[] { AudioClip.Create("slurp", 22050, 1, 44100, false) };
        player.AddComponent<TTRespawn>().messages = new[] { "Oops, back to the start." };
        var alive = player.AddComponent<TTStayinAlive>();
        alive.photonView = view; alive.snorren = snorren; alive.hairMaterials = hair; alive.animator = animator;
        alive.maleAnimator = new RuntimeAnimatorController { name = "Male" };
        alive.femaleAnimator = new RuntimeAnimatorController { name = "Female" };
        // The animator starts with the female controller, matching the female body that is left
        // active.
        animator.runtimeAnimatorController = alive.femaleAnimator;
        var transformView = player.AddComponent<CustomTransformView>();
        // The local player and every remote copy are built from this one prefab, so all of them
        // list the same three observed components in the same order.
        view.ObservedComponents.AddRange(new Component[] { alive, transformView, bodily });
        return player;
    }
}

/*
 * Checks the game's core scripts, one behaviour per case: announcement and message texts, the
 * version label, clock and frame counter, help and chat panels, day-night lighting, the door
 * hinge, the scrolling sign, party lights, spinning props and the angle and rotation helpers. Each
 * case builds its objects with World's Add helper or plain GameObjects, sets the script's fields
 * in Add's callback, then advances time with Host.Frame, Frames or Seconds and feeds keys and
 * mouse positions through Host. The asserts read back what the scripts wrote into texts, lights,
 * RenderSettings and transforms, often against numbers derived from the fields set just before.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CoreTests : World
{
    [Fact]
    public void J6_WelcomeTextThenPostedMessageForItsDuration()
    {
        // The welcome text stays through the first second; a posted message then replaces it at
        // once and keeps the text enabled until the script's duration runs out, checked 0.1 s
        // before and 0.1 s after that point.
        var text = Add<TextMeshProUGUI>("Announcement", t => t.gameObject.AddComponent<Announcement>());
        var announcement = text.GetComponent<Announcement>();
        Host.Frame();
        Assert.StartsWith("Welcome Home!", text.text);
        Host.Seconds(1f);
        Assert.StartsWith("Welcome Home!", text.text);
        Assert.True(text.enabled);

        Announcement.announcement = "Hello";
        Host.Frame();
        Assert.Equal("Hello", text.text);
        Host.Seconds(announcement.duration - 0.1f);
        Assert.True(text.enabled);
        Host.Seconds(0.2f);
        Assert.False(text.enabled);
    }

    [Fact]
    public void J7_MessageOfTheDayFromPlayerPrefs()
    {
        PlayerPrefs.SetString("messageOfTheDay", "Party on");
        var text = Add<TextMeshProUGUI>("Motd", t => t.gameObject.AddComponent<MessageOfTheDay>());
        Host.Frame();
        Assert.Equal("Party on", text.text);
    }

    [Fact]
    public void J8_VersionLabelFromBundleVersion()
    {
        var text = Add<TextMeshProUGUI>("Version", t => t.gameObject.AddComponent<ShowVersion>());
        Host.Frame();
        Assert.Equal("v1.2.0", text.text);
    }

    [Fact]
    public void J9_ClockShowsUtcPlusTwo()
    {
        var text = Add<Text>("ClockText");
        Add<Clock>("Clock", c => c.text = text);
        // Reading the expected time on both sides of the frame lets the check pass even when the
        // minute changes during it; for example, 21:05 UTC must show as 23:05.
        string before = DateTime.UtcNow.AddHours(2).ToString("HH:mm");
        Host.Frame();
        string after = DateTime.UtcNow.AddHours(2).ToString("HH:mm");
        Assert.Contains(text.text, new[] { before, after });
    }

    [Fact]
    public void J10_FpsCounterCountsFramesPerWindow()
    {
        // Each frame then lasts 1/32 s, so an update rate of 8 gives a window of 1/8 s, four
        // frames long; after four frames nothing has been shown yet, and the fifth shows 4 frames
        // / 0.125 s = 32.
        Time.captureDeltaTime = 1f / 32f;
        var text = Add<TextMeshProUGUI>("Fps");
        Add<fpsCounter>("Counter", c => { c._fpsText = text; c.updateRate = 8f; });
        Host.Frames(4);
        Assert.Equal("0 FPS", text.text);
        Host.Frame();
        Assert.Equal("32 FPS", text.text);
        // The next window counts its own frames over its own time.
        Host.Frames(5);
        // The second window also holds four frames of 1/32 s, so it again shows 32.
        Assert.Equal("32 FPS", text.text);
    }

    [Fact]
    public void J11_F1TogglesTheHelpPanel()
    {
        var panel = new GameObject("HelpPanel");
        panel.SetActive(false);
        Add<HelpToggle>("Help", h => h.helpPanel = panel);
        Host.Press(KeyCode.F1);
        Host.Frame();
        Assert.True(panel.activeSelf);
        // This frame keeps the two presses on separate frames, so the second press turns the panel
        // back off.
        Host.Frame();
        Host.Press(KeyCode.F1);
        Host.Frame();
        Assert.False(panel.activeSelf);
    }

    [Fact]
    public void J13_ChatAndSettingsTabs()
    {
        var chatTab = new GameObject("ChatTab");
        var settingsTab = new GameObject("SettingsTab");
        var chatText = new GameObject("ChatText");
        var tabs = Add<ChatSettings>("Tabs", t => { t.chatTab = chatTab; t.settingsTab = settingsTab; t.chatText = chatText; });
        // The tab methods are called directly, so no frame is needed before the asserts.
        tabs.SetSettingsTab();
        Assert.False(chatTab.activeSelf);
        Assert.False(chatText.activeSelf);
        Assert.True(settingsTab.activeSelf);
        tabs.SetChatTab();
        Assert.True(chatTab.activeSelf);
        Assert.True(chatText.activeSelf);
        Assert.False(settingsTab.activeSelf);
    }

    [Fact]
    public void J14_DraggingResizesAndTooSmallSnapsBack()
    {
        RectTransform Rect(string name, float w, float h)
        {
            var r = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            r.sizeDelta = new Vector2(w, h);
            return r;
        }
        var background = Rect("ChatBackground", 400, 300);
        var text = Rect("ChatText", 380, 280);
        var width = Rect("ChatTextWidth", 360, 20);
        var handle = Add<ChatResize>("Handle", c => { c.ChatBackground = background.gameObject; c.ChatText = text.gameObject; c.ChatTextWidth = width.gameObject; });
        Host.Frame();

        // First drag: the mouse moves by -100 in x and +50 in y, and all three rects grow by 100
        // in width and 50 in height; for example, the background goes from 400 by 300 to 500 by
        // 350.
        Host.SetMousePosition(new Vector3(500, 300, 0));
        handle.OnPointerDown(null);
        Host.SetMousePosition(new Vector3(400, 350, 0));
        Host.Frame();
        handle.OnPointerUp(null);
        Assert.Equal(new Vector2(500, 350), background.sizeDelta);
        Assert.Equal(new Vector2(480, 330), text.sizeDelta);
        Assert.Equal(new Vector2(460, 70), width.sizeDelta);

        // Second drag: moving 400 right, from x = 400 to 800, shrinks the background's width from
        // 500 to 100 while dragging; on release, all three rects return to their sizes at
        // pointer-down.
        handle.OnPointerDown(null);
        Host.SetMousePosition(new Vector3(800, 350, 0));
        Host.Frame();
        Assert.Equal(new Vector2(100, 350), background.sizeDelta);
        handle.OnPointerUp(null);
        Assert.Equal(new Vector2(500, 350), background.sizeDelta);
        Assert.Equal(new Vector2(480, 330), text.sizeDelta);
        Assert.Equal(new Vector2(460, 70), width.sizeDelta);
    }

    [Fact]
    public void J15_InactiveUiIgnoresRaycasts()
    {
        var filter = Add<IgnoreUiRaycastWhenInactive>("Panel");
        var parent = new GameObject("Canvas");
        filter.transform.SetParent(parent.transform);
        // The filter passes a raycast while its parent is active and refuses it once the parent is
        // deactivated, even though the panel itself stays active.
        Assert.True(filter.IsRaycastLocationValid(Vector2.zero, null));
        parent.SetActive(false);
        Assert.False(filter.IsRaycastLocationValid(Vector2.zero, null));
    }

    /// <summary>
    /// Current UTC time in fractional hours; for example, 14:30:36 gives 14 + 0.5 + 0.01 = 14.51.
    /// </summary>
    static float UtcHours()
    {
        var now = DateTime.UtcNow;
        return now.Hour + now.Minute / 60f + now.Second / 3600f;
    }

    [Fact]
    public void J38_SunMoonFogAndAmbientFollowTheTimeOfDayAndTheIndoorFade()
    {
        var moon = Add<Light>("Moon");
        var inside = Add<BoxCollider>("Inside", b => { b.center = new Vector3(100, 0, 0); b.size = new Vector3(10, 10, 10); });
        var tunnel = Add<BoxCollider>("Tunnel", b => { b.center = new Vector3(-100, 0, 0); b.size = new Vector3(2, 2, 2); });
        var sun = Add<Light>("Sun", l =>
        {
            var cycle = l.gameObject.AddComponent<DayNightCycle>();
            cycle.moon = moon; cycle.insideVolume = inside; cycle.toiletTunnelVolume = tunnel;
            cycle.dayFogDensity = 0.01f; cycle.nightFogDensity = 0.05f; cycle.indoorFogDensity = 0.2f;
            cycle.dayFogColor = Color.white; cycle.nightFogColor = Color.black; cycle.indoorFogColor = Color.magenta;
            cycle.nightTimeAmbient = 0.1f; cycle.fadeRange = 10f;
        });
        var cycle = sun.GetComponent<DayNightCycle>();

        // Setting the timezone to the wanted hour minus the UTC hours makes timeOfDay come out as
        // that hour, here 13.5; the 0.01 tolerance allows 36 s of drift.
        cycle.timezone = 13.5f - UtcHours();
        Host.Frame();
        AssertNear(13.5f, cycle.timeOfDay, 0.01f);
        Assert.Equal(1f, sun.intensity);
        Assert.Equal(0f, moon.intensity);
        AssertNear(0.01f, RenderSettings.fogDensity);
        Assert.Equal(1f, RenderSettings.ambientIntensity);

        // At 2.0 it is night: the sun is off, the moon is at full, and fog and ambient take their
        // night values, with black fog giving red 0.
        cycle.timezone = 2f - UtcHours();
        Host.Frame();
        Assert.Equal(0f, sun.intensity);
        Assert.Equal(1f, moon.intensity);
        AssertNear(0.05f, RenderSettings.fogDensity);
        Assert.Equal(0f, RenderSettings.fogColor.r);
        AssertNear(0.1f, RenderSettings.ambientIntensity);

        // Five units outside the indoor box fades half way to the indoor values.
        var player = new GameObject("Player");
        TTStayinAlive.LocalPlayerInstance = player;
        // The box spans x from 95 to 105, so x = 110 lies 5 outside it; with fadeRange 10 that is
        // half, so ambient goes from 0.1 to 0.05 and fog from 0.05 to 0.125.
        player.transform.position = new Vector3(110, 0, 0);
        Host.Frame();
        AssertNear(0.05f, RenderSettings.ambientIntensity);
        AssertNear(0.125f, RenderSettings.fogDensity);
        player.transform.position = new Vector3(100, 0, 0);
        Host.Frame();
        Assert.Equal(0f, RenderSettings.ambientIntensity);
        AssertNear(0.2f, RenderSettings.fogDensity);
        Assert.Equal(0f, RenderSettings.reflectionIntensity);
        // The box is where its object puts it, not at the world origin.
        inside.transform.position = new Vector3(0, 0, 50);
        // With the box now centred at (100, 0, 50), this spot is inside it again, so ambient stays
        // 0.
        player.transform.position = new Vector3(100, 0, 50);
        Host.Frame();
        Assert.Equal(0f, RenderSettings.ambientIntensity);
    }

    [Fact]
    public void J40_DoorHingeKeepsTheElbowOnItsArm()
    {
        var frame = new GameObject("Frame").transform;
        var door = new GameObject("Door").transform;
        var elbow = new GameObject("Elbow").transform;
        door.position = new Vector3(0, 0, 1.5f);
        Add<DoorHingeScript>("Hinge", h =>
        {
            Set(h, "frameAttachment", frame); Set(h, "doorAttachment", door); Set(h, "elbow", elbow);
            Set(h, "elbowFrame", 1f); Set(h, "elbowDoorMin", 0.5f); Set(h, "elbowDoorMax", 1f);
        });
        Host.Frame();
        // Door closed: both arms are 1 long, so the elbow sits half way along and 0.66 off the line.
        AssertNear(1f, Vector3.Distance(frame.position, elbow.position));
        // With both arms 1 long and their ends 1.5 apart, the elbow sits at z = 0.75 and x = -√(1
        // − 0.5625) ≈ -0.661.
        AssertNear(0.75f, elbow.position.z);
        AssertNear(-Mathf.Sqrt(1f - 0.75f * 0.75f), elbow.position.x);
        Assert.Equal(elbow.rotation, door.rotation);
    }

    [Fact]
    public void J41_SignScrollsAndLoopsBackAtTheEnd()
    {
        var text = Add<Text>("Text");
        Add<Lichtkrant>("Sign", s => s.text = text);
        Host.Seconds(1f);
        Assert.Equal("Where we're going, we don't need roads.", text.text);
        // After 1 s the text has moved 50 to the left, so the sign scrolls at 50 units per second.
        AssertNear(-50f, text.rectTransform.anchoredPosition.x, 0.01f);
        // 38 characters end the scroll at -3400.
        text.rectTransform.anchoredPosition = new Vector2(-3399.5f, 0);
        // One frame carries the text past -3400, so it jumps back to 0 instead of going on.
        Host.Frame();
        Assert.Equal(0f, text.rectTransform.anchoredPosition.x);
    }

    [Fact]
    public void J42_PartyLightsStrobeRampFlickerAndChangeColour()
    {
        Light L(string n) => Add<Light>(n);
        var c1 = L("C1"); var c2 = L("C2"); var c3 = L("C3"); var strobe = L("Strobe");
        Add<BoozedromeLights>("Lights", b => { b.Color1 = c1; b.Color2 = c2; b.Color3 = c3; b.Strobe = strobe; });
        var mesh = Add<MeshRenderer>("Bulb", m => m.sharedMaterial = new Material((Shader)null));
        var flicker = Add<Light>("Flicker", l => { var f = l.gameObject.AddComponent<LightFlicker>(); f.intensityMin = 2; f.intensityMax = 4; f.speed = 3; f.emissiveMesh = mesh; });
        var speaker = Add<Light>("Speaker", l => { var p = l.gameObject.AddComponent<partySpeakerLight>(); p.colors = new[] { Color.magenta }; p.colorChangeSpeed = 0.5f; });

        Host.Frames(3);
        // At t = 3/60 = 0.05 s the colour lights, offset by 0.33 and 0.66, read 0.5, 3.8 and 7.1
        // mod 5 = 2.1.
        float t = 3f / 60f;
        Assert.Equal(10f, strobe.intensity);
        AssertNear(t * 10f % 5f, c1.intensity);
        AssertNear((t + 0.33f) * 10f % 5f, c2.intensity);
        AssertNear((t + 0.66f) * 10f % 5f, c3.intensity);
        Assert.InRange(flicker.intensity, 2f, 4f);
        // The bulb's material carries the flicker intensity in its red channel.
        Assert.Equal(flicker.intensity, mesh.material.color.r);
        Host.Frames(5);
        // After eight frames in all, about 0.133 s, the strobe is off.
        Assert.Equal(0f, strobe.intensity);
        Assert.Equal(Color.white, speaker.color);
        Host.Seconds(0.5f);
        Assert.Equal(Color.magenta, speaker.color);
    }

    [Fact]
    public void J43_RotatingMeshesSpinnerAndSpeakerPump()
    {
        var mesh = Add<RotateOverTime>("Mesh", r => { r.axis = Vector3.up; r.speed = 90f; });
        var spinner = Add<WorldSelectionRotate>("Spinner");
        var speaker = Add<SpeakerProcAnim>("Speaker", s => { s.y = 0.2f; s.sMin = Vector3.one; s.sMax = Vector3.one * 2; s.r = 10f; s.b = 1f; });
        Host.Seconds(0.5f);
        // Turning 90 degrees per second for 0.5 s gives 45 about y; the spinner's 50 about z means
        // it turns 100 degrees per second.
        AssertNear(45f, mesh.transform.rotation.eulerAngles.y, 0.01f);
        AssertNear(50f, spinner.transform.localRotation.eulerAngles.z, 0.01f);
        // At t = 0.5 s the wave sin(1.5 * 6.28 * t + 3.1415) is at its peak half: raised and grown.
        float wave = Mathf.Sin(Time.time * 1.5f * 6.28f + 3.1415f);
        // Here 1.5 × 6.28 × 0.5 + 3.1415 ≈ 7.85, about 2π + π/2, so the wave is near 1 and the
        // speaker sits near 0.2 up at about twice its size.
        AssertNear(0.2f * Mathf.Sqrt(Mathf.Clamp01(wave)), speaker.transform.localPosition.y);
        AssertNear(1f + Mathf.Sqrt(Mathf.Clamp01(wave)), speaker.transform.localScale.x);
    }

    [Fact]
    public void MathUtil_WrapsBeforeClamping()
    {
        // Angles wrap into the range around zero: 270 becomes -90, -190 becomes 170 and 720
        // becomes 0.
        Assert.Equal(-90f, MathUtil.ModAngle(270f));
        Assert.Equal(170f, MathUtil.ModAngle(-190f));
        Assert.Equal(0f, MathUtil.ModAngle(720f));
        // 350 degrees is -10, inside the pitch limits: it is not clamped to 75.
        Assert.Equal(-10f, MathUtil.ClampAngle(350f, new Vector2(-45f, 75f)));
        // 300 wraps to -60, which is below the lower limit of -45, so it is clamped to -45.
        Assert.Equal(-45f, MathUtil.ClampAngle(300f, new Vector2(-45f, 75f)));
    }

    [Fact]
    public void QuaternionUtil_SmoothDampTakesTheShortArc()
    {
        var target = Quaternion.Euler(0f, 20f, 0f);
        // The same rotation on the other hemisphere.
        var flipped = new Quaternion(-target.x, -target.y, -target.z, -target.w);
        var velocity = new Quaternion(0, 0, 0, 0);
        var result = QuaternionUtil.SmoothDamp(Quaternion.identity, flipped, ref velocity, 0.1f);
        // After one step the result lies between identity and the 20 degree target and has not
        // reached it, so it moved the short way rather than round the 340 degree arc.
        Assert.True(Quaternion.Angle(Quaternion.identity, result) < 20f);
        Assert.True(Quaternion.Angle(result, target) < 20f);
        Assert.True(Quaternion.Angle(result, target) > 0.1f);
        // 120 more steps bring it within half a degree of the target.
        for (int i = 0; i < 120; i++) result = QuaternionUtil.SmoothDamp(result, flipped, ref velocity, 0.1f);
        Assert.True(Quaternion.Angle(result, target) < 0.5f);
    }
}

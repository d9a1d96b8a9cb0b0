/*
 * Plays the engine's part for a text console: it registers the two scenes, loads Login and then
 * reads one command per line from standard input until input ends or the host reports a quit. Run
 * turns each command into simulated input, a UI action or elapsed time, and then runs a few frames
 * through Host. Report runs after every command. It compares what the scene now shows against the
 * shown dictionary and the last-value fields, and prints only what changed, so the output reads as
 * a log of visible changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The host: plays the engine's part. It loads the login scene, runs frames and reads one command a
// line from standard input, printing what the scripts log and the texts they show.
public static class Program
{
    /// <summary>
    /// Matched against GameObject names, the same names Scenes gives its Panel objects; each one is
    /// printed only when its active-in-hierarchy state flips.
    /// </summary>
    static readonly string[] watched = { "LoginToSceneID", "Loading", "ChooseWorld", "LoginWithoutSceneID", "Notification", "HelpPanel", "ChatPanel", "SettingsTab" };
    /// <summary>
    /// The last reported state per key, with mixed keys: panel name strings, Graphic, MediaPlayer,
    /// RectTransform and texture objects all share this one dictionary.
    /// </summary>
    static readonly Dictionary<object, string> shown = new Dictionary<object, string>();
    /// <summary>
    /// The last player values Report printed; lastCursor starts true, so a cursor that is visible
    /// at start prints nothing.
    /// </summary>
    static Vector3 lastPosition;
    static float lastDrunkenness;
    static string lastHand = "";
    static bool lastCursor = true;

    public static void Main(string[] args)
    {
        // The word --portal anywhere among the arguments selects the SceneID login path instead of
        // the name-only one.
        Scenes.Register(args.Contains("--portal"));
        UnityEngine.SceneManagement.SceneManager.LoadScene("Login");
        // Two frames run before the first report, so it shows the scene after its scripts have had
        // frames to run.
        Host.Frames(2);
        Console.WriteLine("Commands: press KEY | hold KEY | release KEY | mouse DX DY [SCROLL] | wait SECONDS | click BUTTON | set SLIDER VALUE | type TEXT | drag NAME DX DY | remote | quit");
        Report();
        string line;
        // Host.QuitRequested is checked before each read, so a quit during the previous command
        // ends the loop without waiting for more input.
        while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
        {
            try { Run(line.Trim()); }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException) { Console.WriteLine("? " + e.Message); }
            Report();
        }
        Application.Quit();
    }

    static void Run(string line)
    {
        // For "mouse 3 -2", command is "mouse", rest is "3 -2" and words is ["3","-2"]; a bare
        // word gives an empty rest and no words.
        int space = line.IndexOf(' ');
        string command = space < 0 ? line : line.Substring(0, space);
        string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
        string[] words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (command)
        {
            // An empty line just lets six frames of time pass.
            case "": Host.Frames(6); break;
            case "press": Host.Press(Host.KeyFromName(rest)); Host.Frames(2); break;
            case "hold": Host.Hold(Host.KeyFromName(rest)); Host.Frames(1); break;
            case "release": Host.Release(Host.KeyFromName(rest)); Host.Frames(1); break;
            case "mouse":
                // The scroll amount is optional and defaults to 0; fewer than two numbers throws
                // IndexOutOfRangeException, which Main reports.
                Host.MoveMouse(Number(words[0]), Number(words[1]), words.Length > 2 ? Number(words[2]) : 0f);
                Host.Frames(1);
                break;
            case "wait": Host.Seconds(Number(rest)); break;
            case "click":
                var button = Shown<Button>(rest);
                var toggle = Shown<Toggle>(rest);
                if (button == null && toggle == null) { Console.WriteLine("? no button or toggle " + rest + " is shown"); return; }
                // A Button wins over a Toggle of the same name; the toggle is flipped through
                // isOn, which makes Unity raise its onValueChanged listeners when the value
                // changes.
                if (button != null) button.onClick.Invoke();
                else toggle.isOn = !toggle.isOn;
                Host.Frames(2);
                break;
            case "set":
                // As when the slider's handle is dragged: its own clamp and rounding apply.
                var slider = Shown<Slider>(words[0]);
                if (slider == null) { Console.WriteLine("? no slider " + words[0] + " is shown"); return; }
                slider.value = Number(words[1]);
                Host.Frames(2);
                break;
            case "type":
                // FindObjectOfType skips inactive objects, so this is the first active field; no
                // frames run, and the text is read later, for example when Login is clicked.
                var field = UnityEngine.Object.FindObjectOfType<InputField>();
                if (field == null) { Console.WriteLine("? no text field is shown"); return; }
                field.text = rest;
                break;
            case "remote":
                if (!TTStayinAlive.LocalPlayerInstance) { Console.WriteLine("? no local player yet"); return; }
                // The copy is made from the local player's PhotonView, and its position is printed
                // after twelve frames have run.
                var copy = Host.RemoteCopy(TTStayinAlive.LocalPlayerInstance.GetComponent<PhotonView>());
                Host.Frames(12);
                Console.WriteLine("remote copy of " + PhotonNetwork.NickName + " at " + copy.transform.position);
                break;
            case "drag":
                // The event system's part: pointer down on the object, the mouse moved, pointer up.
                var trigger = Shown<UnityEngine.EventSystems.EventTrigger>(words[0]);
                if (trigger == null) { Console.WriteLine("? no " + words[0] + " is shown"); return; }
                var start = Input.mousePosition;
                var pointer = new UnityEngine.EventSystems.PointerEventData(null);
                trigger.OnPointerDown(pointer);
                // Five equal steps, each followed by a frame; "drag ResizeHandle 50 -20" moves the
                // mouse by (10,-4), (20,-8) and so on until it reaches start plus (50,-20).
                for (int i = 1; i <= 5; i++)
                {
                    Host.SetMousePosition(start + new Vector3(Number(words[1]), Number(words[2]), 0) * (i / 5f));
                    Host.Frame();
                }
                trigger.OnPointerUp(pointer);
                Host.Frame();
                break;
            case "quit": Application.Quit(); break;
            default: Console.WriteLine("? unknown command " + command); break;
        }
    }

    /// <summary>
    /// Invariant culture, so "0.5" parses and "0,5" throws FormatException, which Main reports.
    /// </summary>
    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>
    /// FindObjectsOfTypeAll also returns inactive objects, so the isActiveAndEnabled test keeps
    /// only what is shown; the first match by name wins.
    /// </summary>
    static T Shown<T>(string name) where T : Behaviour =>
        Resources.FindObjectsOfTypeAll(typeof(T)).Cast<T>().FirstOrDefault(b => b.name == name && b.isActiveAndEnabled);

    // Prints the panels shown or hidden, the texts that changed, the player's moves and the cursor.
    static void Report()
    {
        foreach (var name in watched)
        {
            var panel = Resources.FindObjectsOfTypeAll(typeof(GameObject)).Cast<GameObject>().FirstOrDefault(g => g.name == name);
            string state = panel != null && panel.activeInHierarchy ? "shown" : "hidden";
            // A panel with no earlier entry counts as hidden, so panels that start hidden print
            // nothing until they are first shown.
            if (panel != null && (shown.TryGetValue(name, out var before) ? before : "hidden") != state) Console.WriteLine("[" + name + " " + state + "]");
            shown[name] = state;
        }
        foreach (var o in Resources.FindObjectsOfTypeAll(typeof(Graphic)))
        {
            var g = (Graphic)o;
            string text = g is TextMeshProUGUI t ? t.text : g is Text u ? u.text : null;
            // Empty or hidden texts are skipped without updating their entry, so a text hidden and
            // shown again with the same value is not printed again.
            if (text == null || text == "" || !g.isActiveAndEnabled) continue;
            if (!shown.TryGetValue(g, out var before) || before != text) Console.WriteLine(g.name + ": " + text);
            shown[g] = text;
        }
        foreach (var o in Resources.FindObjectsOfTypeAll(typeof(RenderHeads.Media.AVProVideo.MediaPlayer)))
        {
            var media = (RenderHeads.Media.AVProVideo.MediaPlayer)o;
            string playing = media.IsPlaying ? media.OpenedPath : null;
            // A stopped player stores null, so the same path starting again later prints once
            // more.
            if (playing != null && (!shown.TryGetValue(media, out var before) || before != playing)) Console.WriteLine(media.name + " plays " + playing);
            shown[media] = playing;
        }
        foreach (var o in Resources.FindObjectsOfTypeAll(typeof(RectTransform)))
        {
            var rect = (RectTransform)o;
            string size = rect.sizeDelta.x + "x" + rect.sizeDelta.y;
            // The first sighting of a RectTransform only records its size; only later changes
            // print, such as a resize handle changing ChatBackground.
            if (shown.TryGetValue(rect, out var before) && before != size) Console.WriteLine(rect.name + " is " + size);
            shown[rect] = size;
        }
        var flag = GameObject.Find("BoozedromeFlag");
        var image = flag ? flag.GetComponent<MeshRenderer>().sharedMaterial.mainTexture : null;
        // This prints once per texture object, because the texture itself is the key, so a newly
        // assigned texture prints again.
        if (image != null && !shown.ContainsKey(image)) Console.WriteLine("BoozedromeFlag shows a " + image.width + "x" + image.height + " image");
        if (image != null) shown[image] = "";
        var player = TTStayinAlive.LocalPlayerInstance;
        if (player && (player.transform.position - lastPosition).magnitude > 0.05f)
        {
            lastPosition = player.transform.position;
            Console.WriteLine("player at " + lastPosition);
        }
        if (player)
        {
            var drunk = player.GetComponent<TTDrunk>();
            // The name of the first child of the hand, with "(Clone)" removed; an empty hand gives
            // "", which prints as the bottle thrown.
            string hand = drunk.beerBottleParent.childCount > 0 ? drunk.beerBottleParent.GetChild(0).name.Replace("(Clone)", "") : "";
            if (hand != lastHand) Console.WriteLine(hand != "" ? "in hand: " + hand : "the empty bottle is thrown");
            lastHand = hand;
            // What the drunken post effect was last given.
            var sheet = drunk.cameraTransform.GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessLayer>().context.propertySheets.All.FirstOrDefault();
            // With no property sheet yet, the strength reads 0; changes below 0.01 are not
            // printed, and the value is shown with two decimals.
            float strength = sheet == null ? 0f : sheet.properties.GetFloat("uDrunkenness");
            if (Mathf.Abs(strength - lastDrunkenness) >= 0.01f) Console.WriteLine("drunkenness " + strength.ToString("0.00"));
            lastDrunkenness = strength;
        }
        // Prints only on a change of Cursor.visible since the last report.
        if (Cursor.visible != lastCursor)
        {
            lastCursor = Cursor.visible;
            Console.WriteLine(lastCursor ? "cursor free" : "cursor locked for mouse look");
        }
    }
}

// Stand-in for Unity's Input (UnityEngine): keys, and buttons and axes named in
// ProjectSettings/InputManager.asset; an axis that is not there throws, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, CapsLock, LeftShift, RightShift, LeftControl,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Mouse0, Mouse1, Mouse2,
    }

    public static class Input
    {
        class Axis { public string name; public KeyCode pos, neg, altPos, altNeg; public float sensitivity = 1; public int type, axis; }

        static List<Axis> axes;
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> pending = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>(), releasing = new HashSet<KeyCode>();
        internal static Vector3 mouseDelta, frameMouse, mousePositionValue;

        internal static void BeginFrame()
        {
            down.Clear();
            foreach (var k in pending.Concat(pressed)) if (held.Add(k)) down.Add(k);
            foreach (var k in releasing) held.Remove(k);
            pending.Clear(); releasing.Clear();
            foreach (var k in pressed) releasing.Add(k);
            pressed.Clear();
            frameMouse = mouseDelta;
            mouseDelta = Vector3.zero;
        }
        internal static void EndFrame() { }
        internal static void Clear()
        {
            held.Clear(); down.Clear(); pending.Clear(); pressed.Clear(); releasing.Clear();
            mouseDelta = frameMouse = mousePositionValue = Vector3.zero;
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static Vector3 mousePosition => mousePositionValue;

        public static bool GetButton(string name) => Find(name).Any(a => Keys(a).Any(GetKey));
        public static bool GetButtonDown(string name) => Find(name).Any(a => Keys(a).Any(GetKeyDown));

        public static float GetAxis(string name)
        {
            float best = 0;
            foreach (var a in Find(name))
            {
                // Key axes here jump straight to -1, 0 or 1 and ignore sensitivity, gravity, dead
                // zone, snap and invert, where Unity's GetAxis eases toward its target. Any type
                // other than 1, the joystick type 2 included, is read from its buttons.
                float v = a.type == 1
                    ? (a.axis == 0 ? frameMouse.x : a.axis == 1 ? frameMouse.y : frameMouse.z) * a.sensitivity
                    : (GetKey(a.pos) || GetKey(a.altPos) ? 1 : 0) - (GetKey(a.neg) || GetKey(a.altNeg) ? 1 : 0);
                if (Math.Abs(v) > Math.Abs(best)) best = v;
            }
            return best;
        }

        static IEnumerable<KeyCode> Keys(Axis a) => new[] { a.pos, a.neg, a.altPos, a.altNeg }.Where(k => k != KeyCode.None);

        static List<Axis> Find(string name)
        {
            axes ??= Load();
            var found = axes.Where(a => a.name == name).ToList();
            if (found.Count == 0) throw new ArgumentException("Input Axis " + name + " is not setup.\n To change the input settings use: Edit -> Settings -> Input");
            return found;
        }

        static List<Axis> Load()
        {
            var list = new List<Axis>();
            foreach (var (key, value) in ProjectSettings.Read("InputManager.asset"))
            {
                if (key == "m_Name") { list.Add(new Axis { name = value }); continue; }
                if (list.Count == 0) continue;
                var a = list[list.Count - 1];
                switch (key)
                {
                    case "positiveButton": a.pos = KeyFromName(value); break;
                    case "negativeButton": a.neg = KeyFromName(value); break;
                    case "altPositiveButton": a.altPos = KeyFromName(value); break;
                    case "altNegativeButton": a.altNeg = KeyFromName(value); break;
                    case "sensitivity": a.sensitivity = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture); break;
                    case "type": a.type = int.Parse(value); break;
                    case "axis": a.axis = int.Parse(value); break;
                }
            }
            return list;
        }

        // Unity's key names: "a", "1", "left shift", "up", "f1", "mouse 0", "[1]" for the keypad.
        internal static KeyCode KeyFromName(string name)
        {
            name = name.Trim().ToLowerInvariant();
            if (name == "") return KeyCode.None;
            if (name.Length == 1 && char.IsDigit(name[0])) return KeyCode.Alpha0 + (name[0] - '0');
            if (name.Length == 3 && name[0] == '[' && char.IsDigit(name[1])) return KeyCode.Keypad0 + (name[1] - '0');
            if (name == "up" || name == "down" || name == "left" || name == "right") name += "arrow";
            return Enum.Parse<KeyCode>(name.Replace(" ", ""), true);
        }
    }
}

// The host's members, not Unity's: what the example and the tests call to play the engine's part
// (run frames, build scenes and prefabs, press keys, move the mouse, reset between tests).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Host
    {
        // Runs one frame of the player loop.
        public static void Frame() => Engine.Frame();

        public static void Frames(int count) { for (int i = 0; i < count; i++) Engine.Frame(); }

        public static void Seconds(float seconds) => Frames((int)Math.Ceiling(seconds / Time.captureDeltaTime - 1e-4));

        // Builds objects as a loaded scene holds them: Awake and OnEnable run once all are built.
        public static void Build(Action build)
        {
            Engine.loading = true;
            try { build(); }
            finally { Engine.FinishLoading(); }
        }

        // Builds a prefab: its objects stay outside the scene until instantiated.
        public static GameObject Prefab(Func<GameObject> build)
        {
            Engine.buildingPrefab = true;
            try { return build(); }
            finally { Engine.buildingPrefab = false; }
        }

        // A scene that SceneManager.LoadScene (and PhotonNetwork.LoadLevel) can load.
        public static void AddScene(string name, Action build) => SceneManagement.SceneManager.scenes[name] = build;

        // Down on the next frame, up on the one after.
        public static void Press(KeyCode key) { Input.pressed.Add(key); }
        public static void Hold(KeyCode key) { Input.pending.Add(key); }
        public static void Release(KeyCode key) { Input.releasing.Add(key); }
        // Unity's key names, as InputManager.asset writes them: "e", "left shift", "f1", "tab".
        public static KeyCode KeyFromName(string name) => Input.KeyFromName(name);

        // Mouse movement (Mouse X, Mouse Y) and scroll for the next frame.
        public static void MoveMouse(float x, float y, float scroll = 0f) { Input.mouseDelta = new Vector3(x, y, scroll); }
        public static void SetMousePosition(Vector3 position) { Input.mousePositionValue = position; }

        // A copy of a networked object as another client holds it: same ViewID, not mine, and
        // reading what the original writes.
        public static GameObject RemoteCopy(Photon.Pun.PhotonView view) => Photon.Pun.PhotonNetwork.RemoteCopy(view);

        public static bool QuitRequested => Application.quitRequested;

        // Clears the scene, the clock, input, the screen, scenes and PlayerPrefs, for a fresh run; a
        // restart keeps the saved PlayerPrefs, as a new run of the game would.
        public static void Reset(bool restart = false)
        {
            Engine.Clear();
            Input.Clear();
            Screen.Reset();
            SceneManagement.SceneManager.scenes.Clear();
            Application.quitRequested = false;
            if (restart) PlayerPrefs.Reload(); else PlayerPrefs.DeleteAll();
            Photon.Pun.PhotonNetwork.Clear();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static string active = "";

        public static Scene GetActiveScene() => new Scene { name = active };

        // Loads at the end of the current frame, replacing every object not kept on load.
        public static void LoadScene(string name)
        {
            if (!scenes.ContainsKey(name)) throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
            Engine.sceneToLoad = name;
        }

        internal static void Load()
        {
            string name = Engine.sceneToLoad;
            Engine.sceneToLoad = null;
            Engine.DestroyScene();
            active = name;
            Host.Build(scenes[name]);
        }
    }
}

using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Every test starts from a fresh run: an empty scene, clock at zero, no PlayerPrefs, and the
// scripts' static fields as a new process has them.
public abstract class World : IDisposable
{
    protected World()
    {
        Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", Path.Combine(Path.GetTempPath(), "playerprefs-tests.json"));
        NewRun(false);
    }

    // A new run of the game; a restart keeps what PlayerPrefs saved.
    protected static void NewRun(bool restart)
    {
        Host.Reset(restart);
        Time.captureDeltaTime = 1f / 60f;
        UnityEngine.Random.InitState(1);
        foreach (var type in typeof(TTPlayerLogic).Assembly.GetTypes())
            if (!type.ContainsGenericParameters) type.TypeInitializer?.Invoke(null, null);
    }

    public virtual void Dispose() => Host.Reset();

    // A scene object carrying T, set up before its Awake as a loaded scene would have it.
    protected static T Add<T>(string name, Action<T> setUp = null, Transform parent = null) where T : Component
    {
        T c = null;
        Host.Build(() =>
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            c = go.AddComponent<T>();
            setUp?.Invoke(c);
        });
        return c;
    }

    // Loads a scene of the example, as the game does, and runs its first frame.
    protected static void Load(string scene, bool usePortal = false)
    {
        Scenes.Register(usePortal);
        UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
        Host.Frame();
    }

    protected static GameObject Find(string name) =>
        Array.Find((GameObject[])Array.ConvertAll(Resources.FindObjectsOfTypeAll(typeof(GameObject)), o => (GameObject)o), g => g.name == name);

    protected static T Find<T>() where T : UnityEngine.Object => (T)Resources.FindObjectsOfTypeAll(typeof(T))[0];

    // Clicks a shown button, which calls the method its scene wires to it.
    protected static void Click(string name)
    {
        var button = (UnityEngine.UI.Button)Array.Find(Resources.FindObjectsOfTypeAll(typeof(UnityEngine.UI.Button)), b => b.name == name);
        Assert.True(button.isActiveAndEnabled, name + " is not shown");
        button.onClick.Invoke();
        Host.Frames(2);
    }

    // Signs in with a typed name and joins the world.
    protected static GameObject EnterWorld(string name = "Alice")
    {
        Load("Login");
        Host.Frames(2);
        Find<UnityEngine.UI.InputField>().text = name;
        Click("Login");
        Click("JoinWorld");
        Host.Frames(3);
        return TTStayinAlive.LocalPlayerInstance;
    }

    // Sets a serialized private field, as the inspector would.
    protected static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);

    protected static void AssertNear(float expected, float actual, float tolerance = 1e-3f) =>
        Assert.True(Math.Abs(expected - actual) <= tolerance, $"expected {expected}, got {actual}");

    protected static void AssertNear(Vector3 expected, Vector3 actual, float tolerance = 1e-3f) =>
        Assert.True((expected - actual).magnitude <= tolerance, $"expected {expected}, got {actual}");
}

using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

/// <summary>
/// Sits beside ServerSettings and LoginUIScript: once the settings are saved it checks the version
/// and shows a login panel, then connects to the region and joins the room named after the level.
/// </summary>
public class Launcher : MonoBehaviourPunCallbacks
{
    private bool loginShown;
    private bool isConnecting;

    void Update()
    {
        if (loginShown || !GetComponent<ServerSettings>().ServerSettingsFinished)
        {
            return;
        }
        loginShown = true;

        LoginUIScript loginUI = GetComponent<LoginUIScript>();
        string minimalVersion = PlayerPrefs.GetString("minimalVersion");
        if (minimalVersion != "" && IsOlder(Application.version, minimalVersion))
        {
            loginUI.SetNotification("Your version " + Application.version + " is too old, please update to " + minimalVersion);
        }
        else if (loginUI.useSceneID)
        {
            loginUI.SetLogintoSceneID();
        }
        else
        {
            loginUI.SetLoginWithoutSceneID();
        }
    }

    /// <summary>
    /// Compares dotted versions part by part; a missing part counts as 0, so 1.2 equals 1.2.0.
    /// </summary>
    static bool IsOlder(string version, string minimalVersion)
    {
        string[] have = version.Split('.');
        string[] need = minimalVersion.Split('.');
        for (int i = 0; i < Mathf.Max(have.Length, need.Length); i++)
        {
            int h = 0, n = 0;
            if (i < have.Length) int.TryParse(have[i], out h);
            if (i < need.Length) int.TryParse(need[i], out n);
            if (h != n) return h < n;
        }
        return false;
    }

    // The login panel without SceneID: the typed name becomes the nickname.
    public void LoginWithName(string playerName)
    {
        PhotonNetwork.NickName = playerName;
        GetComponent<LoginUIScript>().SetChooseWorld();
    }

    // The world choice's button.
    public void JoinWorld()
    {
        GetComponent<LoginUIScript>().SetLoading();
        isConnecting = true;
        if (PhotonNetwork.IsConnected)
        {
            OnConnectedToMaster();
            return;
        }
        LoadingText.loadingText = "Connecting to " + PlayerPrefs.GetString("region");
        PhotonNetwork.ConnectToRegion(PlayerPrefs.GetString("region"));
    }

    public override void OnConnectedToMaster()
    {
        if (!isConnecting) return;
        string level = PlayerPrefs.GetString("level");
        LoadingText.loadingText = "Joining " + level;
        RoomOptions options = new RoomOptions();
        options.MaxPlayers = (byte)PlayerPrefs.GetInt("maxNrOfPlayers");
        PhotonNetwork.JoinOrCreateRoom(level, options, TypedLobby.Default);
    }

    public override void OnJoinedRoom()
    {
        isConnecting = false;
        LoadingText.loadingText = "Loading " + PlayerPrefs.GetString("level");
        PhotonNetwork.LoadLevel(PlayerPrefs.GetString("level"));
    }

    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        isConnecting = false;
        GetComponent<LoginUIScript>().SetNotification("Could not join the world: " + message);
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        if (!isConnecting) return;
        isConnecting = false;
        GetComponent<LoginUIScript>().SetNotification("Could not connect to the server: " + cause);
    }
}

/*
 * Covers the way into the game and what other players see: the login screen, the version check,
 * notifications, quitting and joining the room of the World scene. It also checks that the chat
 * holds game keys back, and that a remote copy takes the owner's look, name and pose. Tests start
 * from the Login scene loaded with Load, or from EnterWorld, and drive the game through Host steps
 * and Click on named buttons.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests : World
{
    [Fact]
    public void J3_TypedNameThenWorldChoice()
    {
        // Typing a name and clicking Login sets the Photon nickname and swaps the login panel for
        // the world choice.
        Load("Login");
        Host.Frames(2);
        Assert.True(Find("LoginWithoutSceneID").activeSelf);
        Find<UnityEngine.UI.InputField>().text = "Alice";
        Click("Login");
        Assert.Equal("Alice", PhotonNetwork.NickName);
        Assert.True(Find("ChooseWorld").activeSelf);
        Assert.False(Find("LoginWithoutSceneID").activeSelf);
    }

    [Fact]
    public void J4_JoiningSpawnsThePlayerAtTheStartInTheRoomOfTheLevel()
    {
        var player = EnterWorld();
        // Joining lands in the World scene and a room named World for 20 players. There is exactly
        // one TTStayinAlive, and the owned player stands at PlayerStartPos in x and z.
        Assert.Equal("World", SceneManager.GetActiveScene().name);
        Assert.Equal("World", PhotonNetwork.CurrentRoom.Name);
        Assert.Equal(20, PhotonNetwork.CurrentRoom.MaxPlayers);
        Assert.NotNull(player);
        Assert.True(player.GetComponent<PhotonView>().IsMine);
        var start = GameObject.Find("PlayerStartPos").transform.position;
        AssertNear(new Vector3(start.x, 0, start.z), new Vector3(player.transform.position.x, 0, player.transform.position.z));
        Assert.Single(Resources.FindObjectsOfTypeAll(typeof(TTStayinAlive)));
    }

    [Fact]
    public void J1_OlderVersionsAreRefusedAndTheSameGoesOn()
    {
        Load("Login");
        // "1.10" is refused while "1.2" passes, so versions must compare number by number. As
        // plain strings "1.10" sorts before "1.2" and would pass too.
        Find<ServerSettings>().minimalVersion = "1.10";
        Host.Frames(2);
        Assert.True(Find("Notification").activeSelf);
        Assert.Contains("too old", Find("NotificationText").GetComponent<TextMeshProUGUI>().text);

        Load("Login");
        Find<ServerSettings>().minimalVersion = "1.2";
        Host.Frames(2);
        Assert.False(Find("Notification").activeSelf);
        Assert.True(Find("LoginWithoutSceneID").activeSelf);
    }

    [Fact]
    public void J5_NotificationPanelAndQuitting()
    {
        Load("Login");
        Host.Frames(2);
        // A notification hides the login panel and shows its text; Quit then sets QuitRequested.
        Find<LoginUIScript>().SetNotification("Something happened");
        Assert.True(Find("Notification").activeSelf);
        Assert.False(Find("LoginWithoutSceneID").activeSelf);
        Assert.Equal("Something happened", Find("NotificationText").GetComponent<TextMeshProUGUI>().text);
        Click("Quit");
        Assert.True(Host.QuitRequested);

        // In the world, Tab and then the settings tab give a second quit button with the same
        // effect.
        NewRun(false);
        EnterWorld();
        Host.Press(KeyCode.Tab);
        Host.Frames(2);
        Click("SettingsTabButton");
        Click("QuitButton");
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void FailedConnectionEndsInTheNotification()
    {
        Load("Login");
        // With the region cleared, the join has to end in the notification and outside any room.
        Find<ServerSettings>().region = "";
        Host.Frames(2);
        Click("Login");
        Click("JoinWorld");
        Assert.True(Find("Notification").activeSelf);
        Assert.Contains("Could not connect", Find("NotificationText").GetComponent<TextMeshProUGUI>().text);
        Assert.False(PhotonNetwork.InRoom);
    }

    [Fact]
    public void J12_TabOpensTheChatFreesTheCursorAndGameKeysWait()
    {
        var player = EnterWorld();
        Host.Press(KeyCode.Tab);
        Host.Frames(2);
        Assert.True(Find("ChatPanel").activeSelf);
        Assert.True(Cursor.visible);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);

        // While the chat is open, Backspace, 1 and Space do nothing: the player stays at (3, 0, 3)
        // and Emote stays 0.
        player.transform.position = new Vector3(3, 0, 3);
        foreach (var key in new[] { KeyCode.Backspace, KeyCode.Alpha1, KeyCode.Space })
        {
            Host.Press(key);
            Host.Frames(2);
        }
        AssertNear(new Vector3(3, 0, 3), player.transform.position);
        Assert.Equal(0f, player.transform.Find("Model").GetComponent<Animator>().GetFloat("Emote"));

        // Closing the chat locks the cursor again, and Backspace resets z to 0.
        Host.Press(KeyCode.Tab);
        Host.Frames(2);
        Assert.False(Find("ChatPanel").activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Host.Press(KeyCode.Backspace);
        Host.Frames(2);
        AssertNear(0f, player.transform.position.z, 0.01f);
    }

    [Fact]
    public void J21_J22_RemoteCopyTakesTheOwnersLookNameAndPose()
    {
        var player = EnterWorld("Bob");
        var owner = player.GetComponent<TTStayinAlive>();
        // ActivateSnor on the owner has to show on the copy as the female model's moustache.
        owner.ActivateSnor();
        var copy = Host.RemoteCopy(player.GetComponent<PhotonView>());
        Host.Seconds(0.2f);
        var remote = copy.GetComponent<TTStayinAlive>();
        // After 0.2 s the copy is not owned and matches the owner's bMale and active model. It
        // shows "Bob" on its label while the own label is empty.
        Assert.False(copy.GetComponent<PhotonView>().IsMine);
        Assert.Equal(owner.bMale, remote.bMale);
        Assert.Equal(owner.bMale, copy.transform.Find("Model/Male").gameObject.activeSelf);
        Assert.True(copy.transform.Find("Model/Female/Moustache").gameObject.activeSelf);
        Assert.Equal("Bob", copy.transform.Find("LabelCanvas/Label").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("", player.transform.Find("LabelCanvas/Label").GetComponent<TextMeshProUGUI>().text);
        Assert.Same(player, TTStayinAlive.LocalPlayerInstance);

        AssertNear(player.transform.position, copy.transform.position);
        // After a 1 unit move of the owner, the loop waits up to 12 frames for the copy to start
        // moving. By 0.2 s later it has caught up within 0.01.
        player.transform.position += new Vector3(1, 0, 0);
        float x0 = copy.transform.position.x;
        for (int i = 0; i < 12 && copy.transform.position.x == x0; i++) Host.Frame();
        // It moves toward the owner's pose rather than jumping to it.
        Assert.InRange(copy.transform.position.x, x0 + 0.01f, x0 + 0.99f);
        Host.Seconds(0.2f);
        AssertNear(player.transform.position, copy.transform.position, 0.01f);
        // The copy stands for the player on another client and does not shove it.
        float z = player.transform.position.z;
        // Holding W for a second must move the player more than 1 unit forward.
        Host.Hold(KeyCode.W);
        Host.Seconds(1f);
        Assert.True(player.transform.position.z > z + 1f);

        // Seeded so the owner picks a female player.
        NewRun(false);
        UnityEngine.Random.InitState(3);
        player = EnterWorld("Eve");
        copy = Host.RemoteCopy(player.GetComponent<PhotonView>());
        Host.Seconds(0.2f);
        // Both the player and its copy show the Female model and use the animator controller named
        // Female.
        foreach (var shown in new[] { player, copy })
        {
            Assert.Equal((true, false), (shown.transform.Find("Model/Female").gameObject.activeSelf, shown.transform.Find("Model/Male").gameObject.activeSelf));
            Assert.Equal("Female", shown.GetComponent<TTStayinAlive>().animator.runtimeAnimatorController.name);
        }
    }
}

/*
 * Switches between five login panels. Each Set method first hides all of them through DisableAllUI
 * and then shows one, so at most one panel is visible afterwards. Start hides every panel and
 * unlocks and shows the cursor.
 */
using UnityEngine;

public class LoginUIScript : MonoBehaviour
{
    public bool useSceneID = true;
    public GameObject LoginToSceneID, Loading, ChooseWorld, LoginWithoutSceneID, Notification;
    void Start()
    {
        DisableAllUI();
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    public void SetLogintoSceneID()
    {
        DisableAllUI();
        LoginToSceneID.SetActive(true);
    }
    public void SetLoading()
    {
        DisableAllUI();
        Loading.SetActive(true);
    }

    public void SetChooseWorld()
    {
        DisableAllUI();
        ChooseWorld.SetActive(true);
    }

    public void SetLoginWithoutSceneID()
    {
        DisableAllUI();
        LoginWithoutSceneID.SetActive(true);
    }
    public void SetNotification(string message)
    {
        DisableAllUI();
        // The text is set before the panel is activated, so the panel shows the new message from
        // its first visible frame.
        Notification.GetComponent<LoginNotification>().SetText(message);
        Notification.SetActive(true);
    }

    /// <summary>
    /// Every one of the five panel references must be assigned; a missing one makes this call, and
    /// every Set method that uses it, throw.
    /// </summary>
    public void DisableAllUI()
    {
        LoginWithoutSceneID.SetActive(false);
        LoginToSceneID.SetActive(false);
        Loading.SetActive(false);
        ChooseWorld.SetActive(false);
        Notification.SetActive(false);
    }
}

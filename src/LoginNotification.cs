/*
 * Shows a message on a TextMeshPro text object and lets the user quit the application.
 */
using UnityEngine;
using TMPro;

public class LoginNotification : MonoBehaviour
{
    public GameObject text;
    public void SetText(string notificationText)
    {
        text.GetComponent<TextMeshProUGUI> ().text = notificationText;
    }
    public void Quit()
    {
        Application.Quit();
    }
}

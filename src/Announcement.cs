/*
 * Shows short on-screen messages through the TextMeshPro text on this object. Any code can set the
 * static announcement, and Update then displays it for duration seconds before hiding the text;
 * Start shows a welcome line for 30 s and clears the static field before the first Update compares
 * it.
 */
using UnityEngine;

public class Announcement : MonoBehaviour
{
    public static string announcement;
    public float duration = 4f;
    private float timeLeft;
    private bool showing;
    private bool done;

    void Start()
    {
        ShowAnnouncement("Welcome Home! \n <b>F1</b> for help, <b>TAB</b> for chat", 30f);

    }

    void Update()
    {
        // ShowAnnouncement clears the static field, so each message is shown once; a newer one
        // replaces the current text and restarts the timer.
        if (announcement != "") {
            ShowAnnouncement(announcement, duration);
        }

        if (showing)
        {
            timeLeft -= Time.deltaTime;
            if (timeLeft < 0f)
            {
                done = true;
            }
        }

        if (done)
        {
            GetComponent<TMPro.TextMeshProUGUI>().enabled = false;
            showing = false;
            done = false;
        }

    }

    void ShowAnnouncement(string message, float time)
    {
        GetComponent<TMPro.TextMeshProUGUI>().text = message;
        announcement = "";
        timeLeft = time;
        GetComponent<TMPro.TextMeshProUGUI>().enabled = true;
        showing = true;
    }
}

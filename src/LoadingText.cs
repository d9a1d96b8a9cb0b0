/*
 * Shows the static loadingText on this object's TextMeshPro text, writing it only when it differs
 * from the last shown value. Enabling or disabling the object clears both the static string and
 * the display, so earlier text is not carried over.
 */
using UnityEngine;
using TMPro;

public class LoadingText : MonoBehaviour
{

    private string previousText = "";

    public static string loadingText = "";


    // Update is called once per frame
    void Update()
    {
        if (loadingText != previousText)
        {
            GetComponent<TextMeshProUGUI>().text = loadingText;
            previousText = loadingText;
        }
    }

    void OnDisable()
    {
        ResetText();
    }

    void OnEnable()
    {
        ResetText();
    }

    private void ResetText()
    {
        LoadingText.loadingText = "";
        this.previousText = GetComponent<TextMeshProUGUI>().text = LoadingText.loadingText;
    }
}

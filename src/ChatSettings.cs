using UnityEngine;

public class ChatSettings : MonoBehaviour
{
  public GameObject chatTab, settingsTab, chatText;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

  /// <summary>
  /// The chat text is shown and hidden together with the chat tab, so the settings tab is never
  /// drawn under it.
  /// </summary>
  public void SetChatTab()
  {
    chatTab.SetActive(true);
    chatText.SetActive(true);
    settingsTab.SetActive(false);
  }

  public void SetSettingsTab()
  {
    chatTab.SetActive(false);
    chatText.SetActive(false);
    settingsTab.SetActive(true);

  }
}

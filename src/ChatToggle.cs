using UnityEngine;

public class ChatToggle : MonoBehaviour
{
    public GameObject chatPanel;

    void Update()
    {
        // "ToggleChat" must be defined as an input axis, like ToggleHelp.
        if(Input.GetButtonDown("ToggleChat"))
        {
            chatPanel.SetActive(!chatPanel.activeSelf);
        }
    }
}

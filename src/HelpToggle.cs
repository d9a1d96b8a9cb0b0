using UnityEngine;

public class HelpToggle : MonoBehaviour
{
    public GameObject helpPanel;
    
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // "ToggleHelp" must be defined as an input axis, or this call throws.
        if(Input.GetButtonDown("ToggleHelp")) 
        {
            helpPanel.SetActive(!helpPanel.activeSelf);
        }
    }
}

/*
 * Toggles lightSource with key, only on the local player's own copy (the grandparent of this
 * object) and never while the chat panel is open.
 */
using UnityEngine;

public class Flashlight : MonoBehaviour
{
    public KeyCode key;
    public Light lightSource;

    void Update()
    {
      if(TTStayinAlive.LocalPlayerInstance != transform.parent.parent.gameObject) return;

      if(!TTCameraLogic.IsChatPanelActive())
      {
        if (Input.GetKeyDown(key))
        {
          lightSource.enabled = !lightSource.enabled;
        }
      }
    }
}

/*
 * Lets the user resize a chat panel by dragging. Pointer down records the mouse position and the
 * sizes of three RectTransforms. While dragging, Update adds the mouse offset to each recorded
 * size, with the horizontal part mirrored. Pointer up puts all three back to their start sizes if
 * the background ended below 150 on either axis or larger than the screen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ChatResize : EventTrigger
{
    public GameObject ChatBackground, ChatText, ChatTextWidth;
    public void Start()
    {
    }

    
    // Drag stuff 
    Vector3 mouseStart;
    /// <summary>
    /// Sizes captured at pointer down; every frame of a drag is measured from these, not added to
    /// the previous frame.
    /// </summary>
    Vector2 chatBackgroundStart, chatTextStart, chatTextWidthStart;
    bool resizing;
    public override void OnPointerDown(PointerEventData eventData)
    {
        Debug.Log("Mouse down");
        resizing = true;
        mouseStart = Input.mousePosition;
        chatBackgroundStart = ChatBackground.GetComponent<RectTransform>().sizeDelta;
        chatTextStart = ChatText.GetComponent<RectTransform>().sizeDelta;
        chatTextWidthStart = ChatTextWidth.GetComponent<RectTransform>().sizeDelta;
    }
    public override void OnPointerUp(PointerEventData eventData)
    {
        Debug.Log("Mouse up");
        resizing = false;
        // Only the background size is checked, but all three sizes are reverted together so they
        // stay consistent.
        if(ChatBackground.GetComponent<RectTransform>().sizeDelta.x < 150 || ChatBackground.GetComponent<RectTransform>().sizeDelta.y < 150 || ChatBackground.GetComponent<RectTransform>().sizeDelta.x > Screen.width || ChatBackground.GetComponent<RectTransform>().sizeDelta.y > Screen.height)
        {
            ChatText.GetComponent<RectTransform>().sizeDelta = chatTextStart;
            ChatBackground.GetComponent<RectTransform>().sizeDelta = chatBackgroundStart;
            ChatTextWidth.GetComponent<RectTransform>().sizeDelta = chatTextWidthStart;
        }
    }
    private void Update()
    {
        if (resizing)
        {
            Vector3 pos = Input.mousePosition - mouseStart;
            // Mirroring x makes a leftward drag widen the panel: moving the mouse 40 pixels left
            // gives pos.x = 40, so each width grows by 40.
            pos.x = -pos.x;
            ChatText.GetComponent<RectTransform>().sizeDelta = chatTextStart + (Vector2)pos;
            ChatBackground.GetComponent<RectTransform>().sizeDelta = chatBackgroundStart + (Vector2)pos;
            ChatTextWidth.GetComponent<RectTransform>().sizeDelta = chatTextWidthStart + (Vector2)pos;
        }
    }
}

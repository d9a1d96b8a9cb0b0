/*
 * Makes this graphic accept UI raycasts only while it is active in the hierarchy.
 */
using UnityEngine;

public class IgnoreUiRaycastWhenInactive : MonoBehaviour, ICanvasRaycastFilter
{
    public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
    {
        return gameObject.activeInHierarchy;
    }
}

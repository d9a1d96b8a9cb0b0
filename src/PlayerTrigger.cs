/*
 * Sets active while the local player's object is inside this trigger; PickupItem reads it through
 * theTrigger.
 */
using UnityEngine;

public class PlayerTrigger : MonoBehaviour
{
    public bool active;

    void OnTriggerEnter(Collider other) {
         if (other.gameObject == TTStayinAlive.LocalPlayerInstance) {
            active = true;
        }
    }

    void OnTriggerExit(Collider other) {
        if(other.gameObject == TTStayinAlive.LocalPlayerInstance) {
            active = false;
        }
    }
}

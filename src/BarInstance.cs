/*
 * Lets the local player get a beer while standing in this bar's trigger. Entering and leaving the
 * collider toggles active, and pressing E with the chat panel closed hands a random bottle prefab
 * to the player's TTDrunk.SpawnBeer. Every live instance sits in the static instances list, and
 * subclasses reuse Init, active and the prefab array and may override Update.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Realtime;

public class BarInstance : MonoBehaviour
{
	[SerializeField]
	protected GameObject[] beerBottlePrefabs;

	protected TTDrunk localPlayerDrunk;

	protected bool active;

	[HideInInspector]
	public static List<BarInstance> instances = new List<BarInstance>();

	void Awake() {
		// Instances are added to a static list and removed again in OnDestroy.
		instances.Add(this);
        if (beerBottlePrefabs.Length == 0) {
        	Debug.Log("Warning: " + this + " has no beer bottle prefabs and is automatically disabled.");
        }
    }

    void OnDestroy() {
        instances.Remove(this);
    }

    protected void Init() {
    	localPlayerDrunk = TTStayinAlive.LocalPlayerInstance.GetComponent<TTDrunk>();
    }

    void OnTriggerEnter(Collider obj) {
		if (obj.gameObject == TTStayinAlive.LocalPlayerInstance) {
			active = true;
		}
	}

	void OnTriggerExit(Collider obj) {
		if(obj.gameObject == TTStayinAlive.LocalPlayerInstance) {
			active = false;
		}
	}

	// Our custom Update logic.
	protected virtual void Update () {
		// With an empty prefab array the bar never serves, which is what the Awake warning means
		// by disabled.
		if (!active || beerBottlePrefabs.Length == 0) {return;}
		bool chatActive = TTCameraLogic.IsChatPanelActive();
		if (!chatActive && Input.GetKeyDown(KeyCode.E)) {
			if (!localPlayerDrunk) {
				Init ();
			}
			localPlayerDrunk.SpawnBeer(beerBottlePrefabs[Random.Range(0, beerBottlePrefabs.Length)]);
		}
	}

}

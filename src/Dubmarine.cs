/*
 * A bar that also serves schnapps: pressing E in the trigger spawns a bottle as BarInstance does
 * and starts PepperSchnapps, which blocks further orders until it ends. The coroutine announces,
 * calls Drink, waits schnappsTime seconds, then lowers drunkenness and announces again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Dubmarine : BarInstance
{
	public float schnappsTime = 10f;
    public float strafPotency = 0.1f;
	
	private bool schnappsActive;

	// Our custom Update logic.
	protected override void Update () {
		if (!active || beerBottlePrefabs.Length == 0) {return;}
		bool chatActive = TTCameraLogic.IsChatPanelActive();
		if (!schnappsActive && !chatActive && Input.GetKeyDown(KeyCode.E))
		{
			if (!localPlayerDrunk) {
				Init ();
			}
			localPlayerDrunk.SpawnBeer(beerBottlePrefabs[Random.Range(0, beerBottlePrefabs.Length)]);
			StartCoroutine (PepperSchnapps ());
		}
	}

	IEnumerator PepperSchnapps()
	{
		schnappsActive = true;
		Announcement.announcement = "PePpeRsChNaPps...";
		TTDrunk drank = TTStayinAlive.LocalPlayerInstance.GetComponent<TTDrunk>();
		drank.Drink();
        // let them have their moment
		yield return new WaitForSeconds(schnappsTime);
		// but also sober them up
        drank.drunkenness -= Mathf.Clamp01(1f - drank.drunkenness) * strafPotency * 1.2f;
		drank.drunkenness = Mathf.Clamp01(drank.drunkenness);
        Announcement.announcement = "Again! Again! Again!...";
		schnappsActive = false;
	}
}

/*
 * Adds this bottle to the front of BarManager's list when it starts, so the newest bottles come
 * first.
 */
using UnityEngine;

public class BeerBottleManager : MonoBehaviour
{

    void Start()
    {
        BarManager.knownBeerBottles.Insert(0, gameObject);
    }

}

/*
 * Caps the number of beer bottles in the shared static list: once the count reaches
 * maxRigidBodies, Update destroys bottles from the end of the list, skipping myBeerBottle.
 */
using System.Collections.Generic;
using UnityEngine;

public class BarManager : MonoBehaviour
{
   
    public int maxRigidBodies = 50;

    public static List<GameObject> knownBeerBottles = new List<GameObject>();
    public static GameObject myBeerBottle = null;

    void Update()
    {
        int indexOfMyBottle = -1;
        // Trimming runs once the count reaches maxRigidBodies, and stops once it falls below that.
        if (knownBeerBottles.Count >= maxRigidBodies) {
            if (myBeerBottle != null) {
                indexOfMyBottle = knownBeerBottles.IndexOf(myBeerBottle);
            }
            // Bottles are inserted at index 0, so the tail holds the oldest; with the default cap
            // of 50 and 52 bottles, indices 51, 50 and 49 go, leaving 49, if none of them is
            // myBeerBottle.
            for (int i = knownBeerBottles.Count-1; i >= 0; i--) {
                if (i != indexOfMyBottle) { 
                    if (knownBeerBottles.Count < maxRigidBodies) {
                        break;
                    }
                    Destroy(knownBeerBottles[i]);
                    knownBeerBottles.RemoveAt(i);
                }
            }
        }
    }
}

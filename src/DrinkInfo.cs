/*
 * Plain data component holding a per-swig drunkenness amount and a swig count, set in the
 * inspector.
 */
using UnityEngine;

public class DrinkInfo : MonoBehaviour
{
    public float drunkenPerSwig;
    public int numSwigs;
}

/*
 * Component whose only method, Start, is empty.
 */
using UnityEngine;

public class HaloHandler : MonoBehaviour {
	void Start () {
	}
}

/*
 * At start, fills this object's TextMeshPro text with the stored message of the day.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MessageOfTheDay : MonoBehaviour {

    void Start () {
        this.GetComponent<TextMeshProUGUI> ().text = PlayerPrefs.GetString("messageOfTheDay");
    }
	
	void Update () {
		
	}
}

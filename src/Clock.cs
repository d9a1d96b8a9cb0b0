/*
 * Writes the current UTC time plus two hours as HH:mm every frame, also in edit mode; 22:30 UTC
 * shows as 00:30.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class Clock : MonoBehaviour
{
    public Text text;

    void Update()
    {
        System.DateTime time = System.DateTime.UtcNow;
        time = time.AddHours(2);
        text.text = string.Format("{0:00}:{1:00}", time.Hour, time.Minute);
    }
}

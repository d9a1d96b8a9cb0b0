/*
 * Every colorChangeSpeed seconds, sets this object's Light to a random entry of colors; the timer
 * resets to zero, dropping any overshoot.
 */
using UnityEngine;

public class partySpeakerLight : MonoBehaviour
{
    public float colorChangeSpeed = 1.0f;
    private float timer;
    public Color[] colors;
    // Update is called once per frame
    void Update()
    {
        if(colors == null || colors.Length == 0)
        {
            return;
        }

        timer += Time.deltaTime;
        if(timer > colorChangeSpeed)
        {
            timer = 0.0f;
            GetComponent<Light>().color = colors[Random.Range(0,colors.Length)];
        }
    }
}

/*
 * Animates club lights from one running timer: the strobe flashes at 10 for strobeLength at the
 * start of every 0.3333 s, and three colour lights ramp up and wrap as sawtooth waves offset by
 * 0.33 s.
 */
using UnityEngine;

public class BoozedromeLights : MonoBehaviour
{
	public Light Color1;
	public Light Color2;
	public Light Color3;
    public Light Strobe;

	public float intensity = 5.0f;
	public float rate = 10f;
    public float strobeLength = 0.1f;

	private float counter = 0;

	void Update()
	{
		counter += Time.deltaTime;
        if (counter % 0.3333 < strobeLength)
        {
            Strobe.intensity = 10f;
        } else { Strobe.intensity = 0f; }
		Color1.intensity = (((counter) * rate) % intensity);
		Color2.intensity = (((counter + 0.33f) * rate) % intensity );
		Color3.intensity = (((counter + 0.66f) * rate) % intensity );
	}
}

/*
 * Each frame sets the light's intensity between intensityMin and intensityMax from Perlin noise
 * sampled along time. It also tints an optional emissive mesh white, scaled by that intensity.
 */
using UnityEngine;

public class LightFlicker : MonoBehaviour
{
    public float intensityMin;
    public float intensityMax;
    public float speed;
    public float offset;
    public MeshRenderer emissiveMesh;

    Light lightSource;

    void Start()
    {
        lightSource = GetComponent<Light>();
    }
    void Update()
    {
        // offset shifts the noise sample, so lights with different offsets flicker out of step.
        lightSource.intensity = Mathf.Lerp(intensityMin,intensityMax,Mathf.PerlinNoise(Time.time * speed + offset,0f));
        if (emissiveMesh != null)
            emissiveMesh.material.color = Color.white * lightSource.intensity;
    }
}

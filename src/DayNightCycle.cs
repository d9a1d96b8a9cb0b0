using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Rendering;
using Random = System.Random;
using RenderHeads.Media.AVProVideo;

public class DayNightCycle : MonoBehaviour
{
    /// <summary>
    /// Keyframes must stay sorted by time; the Slerp loop picks the first entry later than
    /// timeOfDay and blends from the one before it.
    /// </summary>
    private SunPosition[] sunPositions = 
    {
        new SunPosition( 0.10f, -90f,   0f),
        new SunPosition( 6.2833333f, -6.07f, 70.17f),   //Sunrise 6:17
        new SunPosition( 6.8166666f, -0.36f, 76.32f),   //Sunrise 6:49
        new SunPosition(13.55f,  49f, 179.88f),         //Noon
        new SunPosition(20.3f,  -0.15f,283.69f),        //Sunset 20:18
        new SunPosition(20.85f, -5.95f,290.04f),        //Sunset 20:51
        new SunPosition(23.9f,  -90f,  360f),           //loop
    };

    public float timeOfDay = 12f;
    public float timezone = 2f;
    public float fadeRange = 10f;
    public float nightTimeAmbient = 0.1f;
    public BoxCollider insideVolume;
    public BoxCollider toiletTunnelVolume;
    private Transform playerInstance;
    public float fadeBias;

    public Light moon;
    public float dayFogDensity;
    public float nightFogDensity;
    public float indoorFogDensity;
    public Color dayFogColor;
    public Color nightFogColor;
    public Color indoorFogColor;

    private struct SunPosition
    {
        public float time;
        public Quaternion rotation;

        public SunPosition(float hours, float altitude, float azimuth)
        {
            time = hours;
            rotation = Quaternion.Euler(altitude, azimuth, 0f);
        }
    }

    private Light L;
    void Start()
    {
        L = GetComponent<Light>();
    }

    void Update()
    {
        //calculate the current UTC time of day and add timezone to display game in the correct timezone time
        var now = System.DateTime.UtcNow;
        // Hours come from UTC plus timezone, so every client shows the same sky whatever its local
        // clock; 14:30:00 UTC with timezone 2 gives 16.5.
        timeOfDay = (float)(now.Hour + (now.Minute / 60.0) + (now.Second / (60.0 * 60.0)) + (now.Millisecond / (60.0 * 60.0 * 1000.0))) + timezone;
        
        // if no player instance, set it now.
        if (!playerInstance && TTStayinAlive.LocalPlayerInstance)
            playerInstance = TTStayinAlive.LocalPlayerInstance.GetComponent<Transform>();

        // A negative timezone can push the sum below zero; adding 24 before the modulo keeps
        // timeOfDay in [0, 24).
        while (timeOfDay < 0f)
        {
            timeOfDay += 24f;
        }
        timeOfDay %= 24f;

        //Align sun with time of day (required sun in zero orientation)
        if (timeOfDay < sunPositions[0].time)
        {
            transform.localRotation = sunPositions[0].rotation;

        }
        else if (timeOfDay > sunPositions[sunPositions.Length - 1].time)
        {
            transform.localRotation = sunPositions[sunPositions.Length - 1].rotation;
        }
        else
        {
            //Lerp sun axis between sun states
            for (int i = 1; i < sunPositions.Length; ++i)
            {
                // Between the first and last keyframes some later entry always exists, so the loop
                // always sets a rotation.
                if (sunPositions[i].time > timeOfDay)
                {
                    // Example: at 10.0 between 6.8166666 and 13.55, f is about 0.47 of the way
                    // toward noon.
                    float f = Mathf.Clamp01((timeOfDay - sunPositions[i - 1].time) / (sunPositions[i].time - sunPositions[i - 1].time));
                    transform.localRotation = Quaternion.Slerp(sunPositions[i - 1].rotation, sunPositions[i].rotation, f);
                    break;
                }
            }

        }

        //Lerp intensity of sun-Light based on angle sun has towards flor plane
        L.intensity = Mathf.Clamp01(-transform.forward.y * 1000f - 1f);

        // The moon is lit only while the sun's forward vector points upward, so it fades in as the
        // sun sinks below the horizon.
        moon.intensity = Mathf.Clamp01(transform.forward.y*10);

        //Set fog settings as game time changes
        RenderSettings.fogDensity = Mathf.Lerp(dayFogDensity,nightFogDensity,moon.intensity);

        RenderSettings.fogColor = Color.Lerp(dayFogColor,nightFogColor,moon.intensity);
        

        //ambient intensity is determined by the angle that the sun/moon faces the Y axis
        RenderSettings.ambientIntensity = Mathf.Clamp(-transform.forward.y*10f, nightTimeAmbient, 1f);

        // fade ambient and fog towards the indoor values depending on where the player is
        if(playerInstance != null)
        {
            // Zero means fully indoor values; it stays zero inside the tunnel box, with a 0.1
            // margin.
            float v = 0;
            // check whether the player is inside the toilet tunnel
            Vector3 playerToBoxCenter =  playerInstance.position - toiletTunnelVolume.bounds.center;
            playerToBoxCenter.x = Mathf.Abs(playerToBoxCenter.x); playerToBoxCenter.y = Mathf.Abs(playerToBoxCenter.y); playerToBoxCenter.z = Mathf.Abs(playerToBoxCenter.z);
            playerToBoxCenter -=  toiletTunnelVolume.bounds.extents;
            if (Mathf.Max(Mathf.Max(playerToBoxCenter.x, playerToBoxCenter.y), playerToBoxCenter.z) > 0.1f)
            {
                // Outside the tunnel, fade by distance to the inside volume
                Vector3 t = playerInstance.position - insideVolume.bounds.center;
                t.x = Mathf.Abs(t.x); t.y = Mathf.Abs(t.y); t.z = Mathf.Abs(t.z);
                t -=  insideVolume.bounds.extents;
                // Distance outside the inside box, divided by fadeRange, plus fadeBias; at
                // distance 5 with range 10 and bias 0, v is 0.5.
                v = Mathf.Clamp01(Mathf.Max(Mathf.Max(t.x,t.y),t.z)/fadeRange + fadeBias);
            }
            // This runs after the outdoor values are set, so the indoor blend scales the values
            // for the current time of day.
            RenderSettings.ambientIntensity *=v;
            RenderSettings.fogDensity = Mathf.Lerp(indoorFogDensity, RenderSettings.fogDensity, v);
            RenderSettings.fogColor = Color.Lerp(indoorFogColor, RenderSettings.fogColor,v);
        }
        // Reflections follow the final ambient value, indoor fade included.
        RenderSettings.reflectionIntensity = RenderSettings.ambientIntensity;
    }
}

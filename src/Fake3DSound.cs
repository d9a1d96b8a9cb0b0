/*
 * Fakes distance attenuation for a video player's audio. Volume falls linearly with distance to
 * the local player, and the result is lowered by (1 - volume).
 */
using UnityEngine;

public class Fake3dSound : MonoBehaviour
{
    public RenderHeads.Media.AVProVideo.MediaPlayer mp;
    public float falloffPerUnit = 0.015f;
    public float volume = 0.8f;
    void Update()
    {
        if(mp == null)
        {
            mp = GetComponent<RenderHeads.Media.AVProVideo.MediaPlayer>();
        }
        if(mp == null || TTStayinAlive.LocalPlayerInstance == null)
        {
            Debug.LogWarning("Fake 3D sound could not find player transform or destination media player.");
            return;
        }
        float str = 1f - Vector3.Distance(this.transform.position, TTStayinAlive.LocalPlayerInstance.transform.position) * falloffPerUnit;
        str = Mathf.Clamp(str, 0f, 1f);
        // Example: distance 20 with falloff 0.015 gives 0.7; with volume 0.8 this becomes 0.7 -
        // 0.2 = 0.5.
        str = Mathf.Clamp(str - (1f - volume), 0f, 1f);
        mp.Control.SetVolume(str);
    }
}

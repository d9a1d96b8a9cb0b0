/*
 * Plays a random clip from myMusic now and then: while the source is silent a timer counts down,
 * and at zero a clip fades in and the timer restarts at timeBetweenClips, 15 minutes by default.
 * Since the timer only runs during silence, the gap is measured from the end of one clip to the
 * start of the next.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayRandomSound : MonoBehaviour
{
    public AudioClip[] myMusic;
    public float fadeDuration = 3f;
    public float timeBetweenClips = 15f * 60f;
    float timer;
    private bool fadingOut = false;
    int playingTrackIndex;
    AudioSource src;

    public IEnumerator FadeIn()
    {
        src.volume = 0.001f;
        src.Play();
        while (src.volume < 1)
        {
            src.volume += Time.deltaTime / fadeDuration;
            yield return null;
        }
    }

    public IEnumerator FadeOut()
    {
        src.volume = 1f;
        while (src.volume > 0.01f)
        {
            src.volume -= Time.deltaTime / fadeDuration;
            yield return null;
        }
        src.volume = 0f;
        src.Stop();
        fadingOut = false;
    }

    void Awake()
    {
        // Starting at a random fraction of the interval puts the first clip anywhere from 0 to 900
        // s in with the defaults.
        timer = timeBetweenClips * UnityEngine.Random.Range(0f, 1f);
        src = GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        if (!GetComponent<AudioSource>().isPlaying)
        {
            if (timer > 0f)
            {
                timer -= Time.deltaTime;
                return;
            }
            PlayRandomMusic();
            timer = timeBetweenClips;
        } else
        {
            // Fade-out begins 3 s before the clip ends, for example at 177 s of a 180 s clip.
            if (!fadingOut && src.time > myMusic[playingTrackIndex].length-3)
            {
                fadingOut = true;
                StartCoroutine(FadeOut());
            }
        }
    }

    void PlayRandomMusic()
    {
        playingTrackIndex = UnityEngine.Random.Range(0, myMusic.Length);
        GetComponent<AudioSource>().clip = myMusic[playingTrackIndex];
        StartCoroutine(FadeIn());
    }
}

/*
 * Plays a random clip from myMusic when the local player presses E inside this trigger and nothing
 * is playing. The clip fades in over fadeDuration seconds and fades out over the same time as it
 * nears its end. The active flag follows the trigger, and fadingOut keeps a second FadeOut from
 * starting while one runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OnEPlaySound : MonoBehaviour
{
    public AudioClip[] myMusic;
    public float fadeDuration = 1f;
    private bool fadingOut = false;
    private bool active;
    int playingTrackIndex;
    AudioSource src;

    public IEnumerator FadeIn()
    {
        src.volume = 0.001f;
        src.Play();
        // Volume rises by deltaTime / fadeDuration each frame, so with fadeDuration 1 it reaches
        // full after about one second.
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
        src = GetComponent<AudioSource>();
    }

    private void OnTriggerEnter(Collider e)
    {
        if (e.gameObject == TTStayinAlive.LocalPlayerInstance) {
            active = true;
        }
    }

    private void OnTriggerExit(Collider e)
    {
        if (e.gameObject == TTStayinAlive.LocalPlayerInstance) {
            active = false;
        }
    }

    // Use this for initialization
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (active && Input.GetKeyDown(KeyCode.E))
        {
            if (!GetComponent<AudioSource>().isPlaying)
            {
                PlayRandomMusic();
            }
        } else
        {
            // This check runs on every frame without an E press; with fadeDuration 1 and a 180 s
            // clip it starts the fade at 179 s.
            if (!fadingOut && src.time > myMusic[playingTrackIndex].length-fadeDuration)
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

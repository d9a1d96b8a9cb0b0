/*
 * Plays the track list as one endless loop tied to the wall clock, so any instance started at the
 * same moment picks the same track and offset. Start sums the clip lengths, and Kick is called
 * again whenever the source stops.
 */
using System;
using UnityEngine;

public class Boozedrome : MonoBehaviour
{
    public AudioClip[] tracks;
    private AudioSource audioSource;
    private double totalLength;

    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        foreach(var track in tracks) {
            totalLength += track.length;
        }
        Kick();
    }

    void Kick() {
        // Example: tracks of 100 s and 200 s give a 300 s loop; at 250 s into it the search lands
        // on track 1 and starts it at 150 s.
        double elapsedSeconds = (new DateTimeOffset(DateTime.UtcNow)).ToUnixTimeMilliseconds()*0.001 % totalLength;

        double cumulative = 0;
        int track = 0;
        for(int i = 0; i < tracks.Length; i++) {
            if(cumulative + tracks[i].length > elapsedSeconds) {
                track = i; break;
            }
            cumulative += tracks[i].length;

        }

        audioSource.loop = false;
        audioSource.playOnAwake = false;
        audioSource.clip = tracks[track];
        audioSource.time = (float)(elapsedSeconds-cumulative);
        audioSource.Play();
        Debug.Log("Boozedrome: " + tracks[track] + "Time: " + (elapsedSeconds-cumulative));
    }

    void Update()
    {
        if(!audioSource.isPlaying) {
            Kick();
        }
    }
}

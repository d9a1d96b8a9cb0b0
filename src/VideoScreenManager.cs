/*
 * Switches a set of screen objects and a light source between two modes: live video from a stream
 * list, or a timed slideshow of downloaded textures with a second player opening scenesatURL.
 * Start reads slideCount and streamEnabled from PlayerPrefs, then starts GetSlides,
 * GetTwitchStreams and SetMode. SetMode polls slidesRetrieved and refreshingStreams and switches
 * only once slides are loaded and no stream refresh runs. Update turns three input buttons into
 * mode toggles, stream refreshes and stream switches, and advances slides through NextSlide.
 * Twitch entries are resolved to playable URLs through an info service at play time, while format
 * entries play directly.
 */
using RenderHeads.Media.AVProVideo;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using SimpleJSON;

public class VideoScreenManager : MonoBehaviour
{
    public enum StreamType { url, twitch };
    public enum ScreenMode { pending, stream, slide };

    /// <summary>
    /// type chooses how StartStream plays the entry: url plays url as is, twitch treats url as a
    /// channel name that must be resolved first.
    /// </summary>
    public struct WebStream
    {
        public StreamType type;
        public string name;
        public string url;
        public bool enabled;
    }

    [Header("General")]
    public GameObject[] screens;
    public MeshRenderer lightSource;

    [Header("Stream")]
    public MediaPlayer streamMediaPlayer;
    public Material streamMaterial;
    public Material streamLightSourceMaterial;

    [Header("Slideshow")]
    public MediaPlayer scenesatMediaPlayer;
    public Material slideMaterial;
    public Material slideLightSourceMaterial;
    public int slideTransitionInterval = 5;
    public float slideTransitionTime = 0.01f;
    public string scenesatURL = "https://scenesat.com/listen/normal/max.m3u";
    /// <summary>
    /// Sized to slideCount when GetSlides starts; any index never downloaded holds null.
    /// </summary>
    private Texture[] slides;
    private bool slidesRetrieved;
    /// <summary>
    /// Read from PlayerPrefs in Start; bounds the slide cycle in NextSlide.
    /// </summary>
    private int slideCount;
    /// <summary>
    /// Index of the slide on screen; NextSlide advances it before showing, so with two or more
    /// slides the first one drawn is index 1.
    /// </summary>
    private int slideNr;
    /// <summary>
    /// True while NextSlide waits, so Update runs at most one slide coroutine at a time.
    /// </summary>
    private bool transitioning;

    [Header("Network")]
    public int retries = 5;
    public int retryInterval = 3;

    private List<WebStream> streams;
    private ScreenMode mode;
    /// <summary>
    /// Kept equal to streams.Count: both start at one default entry and grow together.
    /// </summary>
    private int streamCount;
    private int streamNr;
    /// <summary>
    /// True while GetTwitchStreams rebuilds the list; it blocks the input buttons and makes SetMode
    /// wait.
    /// </summary>
    private bool refreshingStreams;
    private bool firsttime = true;
    private bool onBoot = true;
    private void Start()
    {
        streams = new List<WebStream>();

        slideCount = PlayerPrefs.GetInt("slideCount");
        // Any stored value other than 1, including a missing key, starts in slide mode.
        mode = (PlayerPrefs.GetInt("streamEnabled", 0) == 1) ? ScreenMode.stream : ScreenMode.slide;

        // Order matters: each coroutine runs until its first yield here, so GetSlides has set
        // slidesRetrieved and GetTwitchStreams has set refreshingStreams before SetMode first
        // checks them.
        StartCoroutine(GetSlides());
        StartCoroutine(GetTwitchStreams("RevisionParty"));
        StartCoroutine(SetMode(mode));
    }

    private void Update()
    {
        // All three buttons are ignored while refreshingStreams is set.
        if(Input.GetButtonDown("ToggleSlides") && !refreshingStreams)
        {

            if(mode == ScreenMode.stream)
            {
                mode = ScreenMode.slide;
            }
            else
            {
                mode = ScreenMode.stream;
            }
            StartCoroutine(SetMode(mode));
        }

        // GetTwitchStreams is started before SetMode so refreshingStreams is already true and
        // SetMode waits for the new list.
        if(mode == ScreenMode.stream && Input.GetButtonDown("RefreshStream") && !refreshingStreams)
        {
            Announcement.announcement = "Refreshing all stream URL's";
            StopStream();
            StartCoroutine(GetTwitchStreams("RevisionParty"));
            StartCoroutine(SetMode(ScreenMode.stream));
        }

        if(Input.GetButtonDown("SwitchStream") && !refreshingStreams)
        {
            if(mode == ScreenMode.slide)
            {
                mode = ScreenMode.stream;
            }
            // Cycles through the list: with three entries, index 2 moves to 3 and wraps to 0. From
            // slide mode a press switches to streams and advances one entry.
            streamNr++;

            if(streamNr >= streamCount)
            {
                streamNr = 0;
            }
            StopStream();
            StartCoroutine(SetMode(ScreenMode.stream));
        }

        // Starts one NextSlide per slideTransitionInterval, since transitioning stays true for the
        // whole wait.
        if(mode == ScreenMode.slide && !transitioning && slidesRetrieved)
        {
            StartCoroutine(NextSlide());
        }
    }

    /// <summary>
    /// Waits in one-second steps until slides are loaded and no refresh runs, then moves screens,
    /// materials and players to the requested mode.
    /// </summary>
    private IEnumerator SetMode (ScreenMode mode)
    {
        Debug.Log("SetMode");
        ScreenMode nextMode = mode;
        mode = ScreenMode.pending;
        while(!slidesRetrieved || refreshingStreams)
        {
            yield return new WaitForSeconds(1);
        }
        Debug.Log("Done waiting for streams, lets start stream now");
        switch(nextMode)
        {
            case ScreenMode.stream:
                // Index 0 is the default entry added at the start of every refresh, so it exists
                // even when the format lookup failed.
                Debug.Log("Starting stream: " + streams[streamNr].name + " " + streams[streamNr].url);
                // The first SetMode comes from Start and announces neither mode.
                if(!firsttime)
                {
                    Announcement.announcement = "Stream: " + streams[streamNr].name;
                }
                // The other player is stopped before this one starts, so only one of the two
                // plays.
                StopSlides();
                StartStream(streams[streamNr]);
                mode = ScreenMode.stream;
                break;
            case ScreenMode.slide:
                if(!firsttime)
                {
                    Announcement.announcement = "Beamslides";
                }
                StopStream();
                StartSlides();
                mode = ScreenMode.slide;
                break;
        }
        firsttime = false;
    }

    private void StopSlides()
    {
        // Stops playback and hides the player's object; StartSlides opens scenesatURL again from
        // the start.
        scenesatMediaPlayer.GetComponent<MediaPlayer>().Stop();
        scenesatMediaPlayer.gameObject.SetActive(false);
    }

    private void StartSlides()
    {
        // Reactivates the player before opening the URL, then gives every screen and the light
        // source the slide materials whose textures NextSlide swaps.
        scenesatMediaPlayer.gameObject.SetActive(true);
        scenesatMediaPlayer.m_VideoLocation = MediaPlayer.FileLocation.AbsolutePathOrURL;
        scenesatMediaPlayer.m_VideoPath = scenesatURL;
        scenesatMediaPlayer.OpenVideoFromFile(scenesatMediaPlayer.m_VideoLocation, scenesatMediaPlayer.m_VideoPath, scenesatMediaPlayer.m_AutoStart);

        foreach (GameObject screen in screens)
        {
            screen.GetComponent<Renderer>().material = slideMaterial;
        }

        lightSource.material = slideLightSourceMaterial;
    }

    private void StopStream()
    {
        // Closing as well as stopping means each StartStream opens its source anew.
        streamMediaPlayer.GetComponent<MediaPlayer>().Stop();
        streamMediaPlayer.GetComponent<MediaPlayer>().CloseVideo();
        streamMediaPlayer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sets the screens up before playback starts; a twitch entry plays only once StartTwitchStream
    /// resolves its URL, which may take several requests.
    /// </summary>
    private void StartStream(WebStream stream)
    {
        streamMediaPlayer.gameObject.SetActive(true);

        foreach (GameObject screen in screens)
        {
            screen.GetComponent<Renderer>().material = streamMaterial;
        }
        lightSource.material = streamLightSourceMaterial;

        switch (stream.type)
        {
            case StreamType.url:
                PlayStream(stream.url);
                break;
            case StreamType.twitch:
                StartCoroutine(StartTwitchStream(stream));
                break;
        }
    }

    /// <summary>
    /// Rebuilds the list from scratch: the default twitch entry for the channel first, then one url
    /// entry per format the info service returns. A parsed response ends the retries however many
    /// formats it lists; a failed or unparsable one waits half a second and tries again, up to
    /// retries times. If all fail, only the default entry remains.
    /// </summary>
    private IEnumerator GetTwitchStreams(string username)
    {
        refreshingStreams = true;
        streams.Clear();
        streamCount = 1;
        WebStream defaultStream;
        defaultStream.enabled = true;
        defaultStream.name = "RevisionParty (default)";
        defaultStream.type = StreamType.twitch;
        defaultStream.url = "RevisionParty";
        streams.Add (defaultStream);

        string serverURI = "https://video-info.example/api/info?url=https://www.twitch.tv/";
        string formatURI = "&format=best&flatten=true";

        for (int i = 0; i < retries; i++)
        {
            using (UnityWebRequest www = UnityWebRequest.Get(serverURI + username + formatURI))
            {
                yield return www.SendWebRequest();

                if (www.isNetworkError || www.isHttpError)
                {
                    Debug.LogWarning("Twitch URL could not be retrieved: " + www.error);
                }
                else
                {
                    JSONNode requestData = JSON.Parse(www.downloadHandler.text);
                    if (requestData == null)
                    {
                        Debug.LogError("requestData was null");
                    }
                    else
                    {
                        int j = 0;
                        // Reads formats at increasing j until an index has no entry; each one
                        // found adds a url stream named with its position and format_id.
                        while (requestData["videos"][0]["formats"][j] != null)
                        {
                            WebStream stream;
                            stream.enabled = true;
                            stream.name = j + " - RevisionParty " + (string)requestData["videos"][0]["formats"][j]["format_id"];
                            stream.url = (string)requestData["videos"][0]["formats"][j]["url"];
                            stream.type = StreamType.url;
                            streams.Add(stream);
                            j++;
                            streamCount++;
                            Debug.Log(j + " " + stream.name + " " + stream.type + " " + stream.url);
                        }
                        break;
                    }
                }
            }

            yield return new WaitForSeconds(0.5f);
        }
        // A rebuilt list may be shorter than the one streamNr was chosen from.
        if (streamNr >= streamCount)
        {
            streamNr = 0;
        }
        refreshingStreams = false;
    }

    /// <summary>
    /// Resolves a twitch entry's channel name to the url of the first video in the service response
    /// and plays it. Tries up to retries times with half-second pauses, and plays nothing if no
    /// attempt yields a url.
    /// </summary>
    private IEnumerator StartTwitchStream(WebStream stream)
    {
        string serverURI = "https://video-info.example/api/info?url=https://www.twitch.tv/";
        string formatURI = "&format=best&flatten=true";

        for (int i = 0; i < retries; i++)
        {
            using (UnityWebRequest www = UnityWebRequest.Get(serverURI + stream.url + formatURI))
            {
                yield return www.SendWebRequest();

                if (www.isNetworkError || www.isHttpError)
                {
                    Debug.LogWarning("Twitch URL could not be retrieved: " + www.error);
                }
                else
                {
                    JSONNode requestData = JSON.Parse(www.downloadHandler.text);
                    if (requestData == null)
                    {
                        Debug.LogError("requestData was null");
                    }
                    else
                    {
                        string url = (string)requestData["videos"][0]["url"];
                        
                        if (url != null)
                        {
                            PlayStream(url);
                            break;
                        }
                    }
                }
            }
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Shared by both stream types: opens url as an absolute path or URL on the stream player, with
    /// autostart as set on the player.
    /// </summary>
    private void PlayStream(string url)
    {
        streamMediaPlayer.m_VideoLocation = MediaPlayer.FileLocation.AbsolutePathOrURL;
        streamMediaPlayer.m_VideoPath = url;
        streamMediaPlayer.OpenVideoFromFile(streamMediaPlayer.m_VideoLocation, streamMediaPlayer.m_VideoPath, streamMediaPlayer.m_AutoStart);
    }

    /// <summary>
    /// Advances before showing: with slideCount 3, slideNr 2 becomes 3 and wraps to 0. Both the
    /// screen and light-source materials get the same texture.
    /// </summary>
    private IEnumerator NextSlide()
    {
        transitioning = true;

        slideNr++;

        if(slideNr >= slideCount)
        {
            slideNr = 0;
        }

        slideMaterial.mainTexture = slides[slideNr];
        slideLightSourceMaterial.mainTexture = slides[slideNr];

        yield return new WaitForSeconds(slideTransitionInterval);
        transitioning = false;
    }

    /// <summary>
    /// Each failed pass downloads every slide again, not only the failed ones; textures from
    /// earlier passes stay in the array until replaced. Slide URLs come from the slide_ keys in
    /// PlayerPrefs.
    /// </summary>
    private IEnumerator GetSlides()
    {
        slidesRetrieved = false;
        slides = new Texture[slideCount];

        for (int r = 0; r < retries; r++)
        {
            bool result = true;
            // Bounded by the stored slideCount, the same key that sized slides in Start.
            for (int i = 0; i < PlayerPrefs.GetInt("slideCount"); i++)
            {
                using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(PlayerPrefs.GetString("slide_" + i)))
                {
                    yield return www.SendWebRequest();

                    if (www.isNetworkError || www.isHttpError)
                    {
                        Debug.LogError("Error retrieving beamslides: " + www.error);
                        result = false;
                    }
                    else
                    {
                        slides[i] = ((DownloadHandlerTexture)www.downloadHandler).texture;
                    }
                }
            }
            // Waits retryInterval after a failed pass, including the last one, before the flag is
            // set below.
            if (result) { slidesRetrieved = true; break; } else { yield return new WaitForSeconds(retryInterval); }
        }
        // Also set when every attempt failed, so SetMode stops waiting; slides that failed stay empty.
        slidesRetrieved = true;
       
    }
}
